/*
 * Holds a token reply whose DataContract member names are access_token, expires_in and token_type;
 * expires_in is kept as a string.
 */
using System.Runtime.Serialization;

namespace AlriDor.Prenosy.TriviESO9
{
  [DataContract]
  public class TokenData
  {
    [DataMember(Name = "access_token")]
    public string AccessToken { get; set; }

    [DataMember(Name = "expires_in")]
    public string ExpiresIn { get; set; }

    [DataMember(Name = "token_type")]
    public string TokenType { get; set; }
  }
}
