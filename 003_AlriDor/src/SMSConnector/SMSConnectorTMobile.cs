/*
 * Sends one SMS through an HTTPS gateway that takes the application id and password as one auth
 * query parameter, together with the receiver number and text, in a single GET request. The static
 * Send overloads fill missing credentials from Parametry, build a configuration and message, and
 * block on SendSmsAsync; the employee overload first looks up a mobile number among the contacts.
 * HandleErrorResponse turns non-success responses into exceptions, using a three-digit code read
 * from the first line of a text/plain body.
 */
using AlriDor.Exceptions;
using AlriDor.Personal;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace AlriDor.SMSConnector {
    public class SMSConnectorTMobile {
        public SMSConnectorTMobile(SMSConnectorConfiguration smsConnectorConfiguration) {
            if(smsConnectorConfiguration == null) {
                throw new ArgumentNullException(nameof(smsConnectorConfiguration));
            }
            SmsConnectorConfiguration = smsConnectorConfiguration;
        }
        public SMSConnectorConfiguration SmsConnectorConfiguration { get; }
        /// <summary>
        /// The id and password are URL-encoded separately and joined by a literal colon, so a colon
        /// inside either value is encoded and cannot shift the split.
        /// </summary>
        private Uri ComposeUrl(SMSZprava message) {
            string applicationId = WebUtility.UrlEncode(SmsConnectorConfiguration.ApplicationId);
            string password = WebUtility.UrlEncode(SmsConnectorConfiguration.Password);
            string tocislo = WebUtility.UrlEncode(message.PhoneNumber.FullPhoneNumber);
            string textzpravy = WebUtility.UrlEncode(message.Text);
            return new Uri(string.Format("https://aweg.t-mobile.cz/?auth={0}:{1}&receiver={2}&smstext={3}", applicationId, password, tocislo, textzpravy));
        }
        public async Task SendSmsAsync(SMSZprava message) {
            if(message == null) {
                throw new ArgumentNullException(nameof(message));
            }
            var messageUri = ComposeUrl(message);
            // No client certificate or custom server validation is set, so the default certificate
            // check applies; disposing the client also disposes this handler.
            var handler = new WebRequestHandler();
            using(var client = new HttpClient(handler)) {
                await HandleErrorResponse(await client.GetAsync(messageUri).ConfigureAwait(false)).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// An empty appID or password falls back to the ApplicationIDSMS and AppPasswordSMS
        /// parameters, and a NoticeException is thrown if either is still empty. The configuration
        /// gets no certificate. Setting SecurityProtocol to TLS 1.2 applies process-wide.
        /// </summary>
        public static void Send(string cislo, string text_zpravy, string appID, string password) {
            if(string.IsNullOrEmpty(appID)) {
                appID = Parametry.ParametrCti("ApplicationIDSMS").Trim();
            }
            if(string.IsNullOrEmpty(password)) {
                password = Parametry.ParametrCti("AppPasswordSMS").Trim();
            }
            if(string.IsNullOrEmpty(appID) || string.IsNullOrEmpty(password)) {
                throw new NoticeException("Nejsou vyplněny parametry pro odesílání SMS.");
            }
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            SMSConnectorConfiguration smsConnectorConfiguration = new SMSConnectorConfiguration(appID, null, password);
            SMSConnectorTMobile connOut = new SMSConnectorTMobile(smsConnectorConfiguration);
            SMSZprava messageOut = new SMSZprava(new TelefonniCislo(cislo), text_zpravy);
            try {
                connOut.SendSmsAsync(messageOut).GetAwaiter().GetResult();
            }
            catch(Exception ex) { throw ex; }
        }
        // Odeslání SMS zaměstnanci na mobilní telefon uvedený v jeho kontaktech
        public static bool Send(decimal os_cislo, string text_zpravy, string appID, string password) {
            var zam = new Zamestnanec(os_cislo);
            var tabKont = zam.Kontakty();
            string telef_mob = "";
            foreach(System.Data.DataRow r in tabKont.Rows) {
                if(r.ItemArray[1].ToString().Trim() == "Mobilní telefon") { telef_mob = r.ItemArray[0].ToString().Trim(); }
            }
            if(string.IsNullOrEmpty(telef_mob)) {
                return false;
            }
            Send(telef_mob, text_zpravy, appID, password);
            return true;
        }

        /// <summary>
        /// For a non-success status with a text/plain body, the first three characters of the first
        /// line are parsed as a code. A code from 300 to 600, such as a line starting "500", throws
        /// an exception quoting that line. Other codes and other media types reach
        /// EnsureSuccessStatusCode, which throws HttpRequestException.
        /// </summary>
        private static async Task HandleErrorResponse(HttpResponseMessage response) {
            if(!response.IsSuccessStatusCode) {
                if(response.Content?.Headers?.ContentType?.MediaType != null && response.Content.Headers.ContentType.MediaType.Equals("text/plain")) {
                    var message = (await response.Content.ReadAsStringAsync().ConfigureAwait(false))?
                                            .Split('\n').FirstOrDefault();
                    var responseCode = int.Parse(message.Substring(0, 3));
                    if(responseCode >= 300 && responseCode <= 600) {
                        throw new Exception("Obdržena chybová zpráva od TMobile SMS connector: " + message);
                    }
                }
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
