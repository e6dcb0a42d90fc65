/*
 * Sends one SMS through an HTTPS gateway that identifies the caller by a TLS client certificate
 * and takes the application id, number and text as query parameters of a single GET request. The
 * static Send overloads fill in missing settings from Parametry, find the certificate by
 * thumbprint, build a configuration and a message, and block on SendSmsAsync. During the handshake
 * the server-certificate callback writes a readable description of any validation failure into a
 * static field. SendSmsAsync clears that field before each request, and Send uses its text as the
 * message of the exception it throws.
 */
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.Personal;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace AlriDor.SMSConnector {
    /// <summary>
    /// Instances hold only the configuration; the certificate-failure text lives in a static field
    /// shared by every instance.
    /// </summary>
    public class SMSConnectorO2 {
        /// <summary>
        /// Rejects a null configuration so the other members can use it without checks.
        /// </summary>
        public SMSConnectorO2(SMSConnectorConfiguration smsConnectorConfiguration) {
            if(smsConnectorConfiguration == null) {
                throw new ArgumentNullException(nameof(smsConnectorConfiguration));
            }
            SmsConnectorConfiguration = smsConnectorConfiguration;
        }
        public SMSConnectorConfiguration SmsConnectorConfiguration { get; }
        public async Task SendSmsAsync(SMSZprava message) {
            if(message == null) {
                throw new ArgumentNullException(nameof(message));
            }
            var messageUri = ComposeUrl(message);
            var handler = new WebRequestHandler();
            // The configured certificate is presented as the TLS client certificate; the URL
            // carries no password, so the id in the query and this certificate are what the
            // request sends.
            handler.ClientCertificates.Add(SmsConnectorConfiguration.Certificate);
            // Replaces the default server check with the callback below, which accepts only when
            // there are no policy errors and otherwise records details before rejecting.
            handler.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(MyServerCertificateValidationCallback);
            // Cleared before the request so text from an earlier failed handshake is not reported
            // for this call; the callback may set it again during GetAsync.
            lastCertificateValidationException = null;
            using (var client = new System.Net.Http.HttpClient(handler)) {
                // Disposing the client also disposes the handler, which is why a new handler is
                // built per call; HandleErrorResponse throws for any non-success status.
                await HandleErrorResponse(await client.GetAsync(messageUri).ConfigureAwait(false)).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Values from the configuration and the message are URL-encoded, so a text such as
        /// "A&amp;B" becomes "A%26B" and cannot start a new parameter; the other options are fixed
        /// in the format string.
        /// </summary>
        private Uri ComposeUrl(SMSZprava message) {
            string applicationId = WebUtility.UrlEncode(SmsConnectorConfiguration.ApplicationId);
            string tocislo = WebUtility.UrlEncode(message.PhoneNumber.FullPhoneNumber);
            string textzpravy = WebUtility.UrlEncode(message.Text);
            string multipart = message.Multipart.ToString();
            return new Uri(string.Format("https://smsconnector.o2.cz/smsconnector/getpost/GP?action=send&baID={0}&toNumber={1}&text={2}&intruder=FALSE&multipart={3}&deliveryReport=FALSE&validityPeriod=10000&priority=1", applicationId, tocislo, textzpravy, multipart));
        }
        /// <summary>
        /// Prefixes matched case-insensitively against the start of each trimmed body line; only
        /// matching lines go into the exception text.
        /// </summary>
        private static readonly IEnumerable<string> ErrorResponseKeysToIncludeInExceptionDetails = new List<string> { "responseType", "responseCode", "responseDescription" };
        /// <summary>
        /// For a non-success status with a text/plain body, the matching lines are joined with "; "
        /// after the numeric status and reason phrase, e.g. two lines A and B on a 400 Bad Request
        /// give "(400 Bad Request) A; B". A body without such lines, or another media type, falls
        /// through to EnsureSuccessStatusCode, which throws HttpRequestException.
        /// </summary>
        private static async Task HandleErrorResponse(HttpResponseMessage response) {
            if(!response.IsSuccessStatusCode) {
                // Equals here is ordinal and case-sensitive, so a media type written in another
                // case skips the line extraction.
                if(response.Content?.Headers?.ContentType?.MediaType != null && response.Content.Headers.ContentType.MediaType.Equals("text/plain")) {
                    var messages = (await response.Content.ReadAsStringAsync().ConfigureAwait(false))?
                                            .Split('\n').Select(s => s.Trim()).Where(s => s.Length > 0)
                                            .Where(v => ErrorResponseKeysToIncludeInExceptionDetails.Any(key => v.StartsWith(key, StringComparison.OrdinalIgnoreCase)))
                                            .ToList();
                    if(messages?.Count > 0) {
                        var messageTxt = string.Join("; ", messages);
                        throw new Exception(string.Format("Obdržena chybová zpráva od O2 SMS connector ({0} {1}). {2}", (int)response.StatusCode, response.ReasonPhrase, messageTxt));
                    }
                }
                response.EnsureSuccessStatusCode();
            }
        }
        /// <summary>
        /// Returns true only when there are no SSL policy errors. Otherwise it builds a text from
        /// the certificate's subject, issuer, validity dates and serial number, the chain status
        /// entries and the serialized policy-error flags, stores it in
        /// lastCertificateValidationException and returns false so the handshake fails.
        /// </summary>
        private bool MyServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            if((sslPolicyErrors == SslPolicyErrors.None)) {
                return true;
            }
            // StringEnumConverter makes the policy-error flags serialize as their names rather
            // than as a number.
            JsonSerializerSettings json = new JsonSerializerSettings {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = Formatting.Indented,
                Converters = new List<JsonConverter>() { new Newtonsoft.Json.Converters.StringEnumConverter() }
            };
            var detailCertificate = ""
                + "\r\n[%Název%]: " + certificate.Subject
                + "\r\n[%Vydavatel%]: " + certificate.Issuer
                + "\r\n[%Platnost od%]: " + certificate.GetEffectiveDateString()
                + "\r\n[%Platnost do%]: " + certificate.GetExpirationDateString()
                + "\r\nSerialNumber: " + certificate.GetSerialNumberString();
            var rawData = certificate.ToString(true);
            var delimiter = "";
            // Each chain status becomes a line break, its status name, a line break and its
            // information text; when there is no chain, a single placeholder line is used instead.
            var detailsOfErrors = chain?.ChainStatus?.ToList().Select(x =>
                                          "\r\n" + x.Status.ToString() + "\r\n" +
                                           x.StatusInformation) ??
                                           new List<string>()
                                           { "[%Podrobné informace o chybě nejsou k dispozici%]" };
            var detail = string.Join(delimiter, detailsOfErrors) ?? "";
            detail = detail.CutFromRight(2);
            var errod = JsonConvert.SerializeObject(sslPolicyErrors, json);
            // The bracketed markers and each inserted piece go through
            // ReadGlobalResource.ZmenaTextu, while the raw certificate dump is inserted unchanged
            // inside a div with class KScert.
            lastCertificateValidationException = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Nepodařilo se ověřit důvěryhodnost certifikátu%] '{0}'" +
                              "\r\n\r\n" +
                              "SslPolicyErrors: {1} {2}" +
                              "\r\n\r\n" +
                              "[%Podrobné informace o ověřovaném certifikátu%]:" +
                              "{3}<div class=\"KScert\">{4}</div>",
               AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(certificate.Subject),
               AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(errod),
               AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(string.IsNullOrEmpty(detail) ? "" : "\r\n\r\n[%Podrobné informace%]:\r\n" + detail),
               AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(detailCertificate),
               rawData);
            return false;
        }
        /// <summary>
        /// An empty appID or certThumbprint falls back to the ApplicationIDSMS and CertOtiskSMS
        /// parameters, and the thumbprint is trimmed and upper-cased. If either is still empty, a
        /// NoticeException is thrown before any network work. Setting
        /// ServicePointManager.SecurityProtocol affects every later connection in the process.
        /// </summary>
        public static void Send(string cislo, string text_zpravy, string appID, string certThumbprint) {
            if(string.IsNullOrEmpty(appID)) {
                appID = Parametry.ParametrCti("ApplicationIDSMS").Trim();
            }
            if(string.IsNullOrEmpty(certThumbprint)) {
                certThumbprint = Parametry.ParametrCti("CertOtiskSMS").Trim().ToUpper();
            }
            if(string.IsNullOrEmpty(appID) || string.IsNullOrEmpty(certThumbprint)) {
                throw new NoticeException("Nejsou vyplněny parametry pro odesílání SMS.");
            }
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            var cert = GetCertificateFromStore(certThumbprint);
            SMSConnectorConfiguration smsConnectorConfiguration = new SMSConnectorConfiguration(appID, cert, null);
            SMSConnectorO2 connOut = new SMSConnectorO2(smsConnectorConfiguration);
            SMSZprava messageOut = new SMSZprava(new TelefonniCislo(cislo), text_zpravy);
            try {
                // Blocks the caller until the asynchronous send finishes; ConfigureAwait(false)
                // inside SendSmsAsync keeps its continuations off the caller's context.
                connOut.SendSmsAsync(messageOut).GetAwaiter().GetResult();
            }
            catch(Exception ex) {
                // When the certificate callback recorded a failure, that text becomes the message
                // of a new exception wrapping the original; otherwise the original exception is
                // rethrown.
                if(string.IsNullOrEmpty(lastCertificateValidationException)) { throw ex; }
                throw new Exception(lastCertificateValidationException, ex);
            }
        }
        // Odeslání SMS zaměstnanci na mobilní telefon uvedený v jeho kontaktech
        public static bool Send(decimal os_cislo, string text_zpravy, string appID, string certThumbprint) {
            var zam = new Zamestnanec(os_cislo);
            var tabKont = zam.Kontakty();
            string telef_mob = "";
            foreach(System.Data.DataRow r in tabKont.Rows) {
                if(r.ItemArray[1].ToString().Trim() == "Mobilní telefon") { telef_mob = r.ItemArray[0].ToString().Trim(); }
            }
            if(string.IsNullOrEmpty(telef_mob)) {
                return false;
            }
            Send(telef_mob, text_zpravy, appID, certThumbprint);
            return true;
        }
        /// <summary>
        /// Written by the certificate callback and read by Send; being static, it is shared across
        /// instances and calls.
        /// </summary>
        private static string lastCertificateValidationException = null;
        /// <summary>
        /// Searches LocalMachine first; any exception there, including the index error when nothing
        /// matches, moves the search to CurrentUser, where no match throws an exception naming the
        /// thumbprint. Find is called with validOnly false, so certificates that fail validity
        /// checks are still returned.
        /// </summary>
        private static X509Certificate2 GetCertificateFromStore(string thumbprint) {
            try {
                X509Store certStore = new X509Store(StoreLocation.LocalMachine);
                certStore.Open(OpenFlags.ReadOnly);
                var foundDomain = certStore.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                return foundDomain[0];
            }
            catch {
                try {
                    X509Store certStoreCU = new X509Store(StoreLocation.CurrentUser);
                    certStoreCU.Open(OpenFlags.ReadOnly);
                    var foundDomainCU = certStoreCU.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                    if(foundDomainCU.Count == 0) {
                        throw new Exception("Certifikát s otiskem " + thumbprint + " nebyl nalezen");
                    }
                    return foundDomainCU[0];
                }
                catch(Exception ex) { throw ex; }
            }
        }
    }
}
