/*
 * Pairs a response body text with an optional HTTP status, also readable as an integer.
 */
using System.Net;

namespace AlriDor.Prenosy.TriviESO9
{
  public class Response
  {
    public string Text { get; set; }

    public HttpStatusCode? StatusCode { get; set; }

    public int StatusCodeNumber
    {
      get {
        // Stays 0 when no status is set; NotFound gives 404.
        int iRes = 0;
        if (StatusCode.HasValue)
        {
          iRes = (int)StatusCode.Value;
        }
        return iRes;
      }
    }
  }
}
