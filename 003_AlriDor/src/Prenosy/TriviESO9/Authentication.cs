/*
 * Holds an app ID and secret, which DataContract serialization writes under the member names appId
 * and appSecret.
 */
using System.Runtime.Serialization;

namespace AlriDor.Prenosy.TriviESO9
{
  [DataContract]
  public class Authentication
  {
    /// <summary>App ID</summary>
    [DataMember(Name = "appId")]
    public string AppId { get; set; }

    /// <summary>
    /// App Secret
    /// </summary>
    [DataMember(Name = "appSecret")]
    public string AppSecret { get; set; }
  }
}
