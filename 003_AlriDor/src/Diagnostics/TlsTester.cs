/*
 * Requests a URL once after enabling TLS 1.0 to 1.2 and returns the outcome, or the reason for
 * failure, as a Czech status text instead of throwing.
 */
using System;
using System.Net;

namespace AlriDor.Diagnostics
{
    public class TlsTester
    {
        public static string TestTls(string url)
        {
            try
            {
                // ServicePointManager is static, so this setting also applies to every later
                // request in the AppDomain.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                       SecurityProtocolType.Tls11 |
                                                       SecurityProtocolType.Tls12;

                // ProtocolVersion is the HTTP version, not the TLS version. The response is
                // disposed after the text is built.
                using (HttpWebResponse resp = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(url)).GetResponse())
                    return "OK (" + resp.ProtocolVersion + ") – " + resp.StatusCode;
            }
            catch (System.Security.Authentication.AuthenticationException ex)
            {
                return "Chyba TLS: " + ex.Message;
            }
            catch (WebException ex)
            {
                // A SecureChannelFailure gets its own message; every other WebException returns
                // its own message.
                if (ex.Status == WebExceptionStatus.SecureChannelFailure)
                    return "Chyba: SecureChannelFailure – klient pravděpodobně nepodporuje TLS 1.2";
                return "WebException: " + ex.Message;
            }
            catch (Exception ex)
            {
                return "Jiná chyba: " + ex.Message;
            }
        }
    }
}
