/*
 * Reads application settings through AppConfiguration to run a SAML2 login: the user is first sent
 * to the identity provider's login page, then the posted SAMLResponse is checked and turned into a
 * username. RedirectToAuthorizationService starts the exchange, RequestHasResponse detects the
 * provider's postback, and GetUsername checks status and signature before reading the identity.
 * TempLogging appends trace lines to a file whenever the SAMLTrace setting is "1", and every step
 * calls it.
 */
using System;
using System.IO;
using System.Web;
using AlriDor.Funkce;
using AlriDor.Exceptions;

namespace AlriDor.Prava
{
    public class SAMLAutentizace
    {
        /// <summary>
        /// Zda SAML je zapnut v konfiguraci web.config
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                // A missing ExternalLogin setting falls back to an empty string, so SAML stays off
                // unless the value is exactly "SAML2".
                bool isEnabled = AppConfiguration.GetAppSetting<string>("ExternalLogin", String.Empty) == "SAML2";
                // With no database connection the configuration alone decides; with one, the
                // feature flag or one of the two named customers must also match, so the result
                // can be false even when ExternalLogin is "SAML2".
                if (isEnabled && Globals.IsDbConected)
                {
                    isEnabled = Globals.RAActive("EXTERNI_PRIHLASOVANI") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR");
                }
                return isEnabled;
            }
        }

        /// <summary>
        /// Vyžádá si od SAML2 IdP adresu pro přesměrovaní, kam se má uživatel dostavit. 
        /// </summary>
        public static void RedirectToAuthorizationService(HttpResponse Response)
        {
            String loginUrl = AppConfiguration.GetRequiredAppSetting<string>("SAML2LoginUrl");
            // An empty login URL skips the redirect entirely and the current response goes on as
            // normal.
            if (!String.IsNullOrEmpty(loginUrl))
            {
                String entityID = AppConfiguration.GetRequiredAppSetting<string>("SAML2EntityID");
                String redirectUri = AppConfiguration.GetRequiredAppSetting<string>("SAML2RedirectURI");
                // Surrounding whitespace in the configured entity ID and redirect URI is trimmed
                // so it does not end up in the AuthRequest.
                String entityIDTrim = entityID.Trim();
                redirectUri = redirectUri.Trim();
                AuthRequest authReq = new AuthRequest(entityIDTrim, redirectUri);
                TempLogging("Redirect na login page");
                Response.Redirect(authReq.GetRedirectUrl(loginUrl, null));
            }
        }

        /// <summary>
        /// Zjistí, zda požadavek obsahuje odpověď z Authorization Service uloženou v SAMLResponse. 
        /// </summary>
        public static bool RequestHasResponse(HttpRequest Request)
        {
            bool isResponse = false;
            // Only the posted form is inspected, so a SAMLResponse passed in the query string is
            // not detected.
            if (!String.IsNullOrEmpty(Request.Form["SAMLResponse"])) {
               TempLogging("Příchod opovědi");
               isResponse = true;
            }
            return isResponse;
            
        }

        /// <summary>
        /// Metoda získá ze Samlu záznam
        /// Platí to o config, kde je uveden unikátní název záznamu
        /// </summary>
        public static string GetUsername(HttpRequest Request)
        {
            string Username = null;

            String message = Request.Form["SAMLResponse"];
            if (!String.IsNullOrEmpty(message))
            {
                TempLogging("Příchod opovědi");
                String cert = AppConfiguration.GetRequiredAppSetting<string>("SAML2Cert");

                TempLogging("Načtení certfikátu");

                Response samlResponse = new Response(cert, message);
                TempLogging("SAML Response vytvořena a načtena");
                TempLogging("Validace SAML Response");
                String statusCode = samlResponse.GetStatusCode();
                TempLogging("StatusCode " + statusCode);
                // The status is checked before the signature; a non-successful status throws a
                // NoticeException carrying the provider's status message.
                if (!samlResponse.IsSuccessful())
                {
                    throw new NoticeException(samlResponse.GetStatusMessage(statusCode));
                }
                int isValid = samlResponse.IsValid();

                // IsValid reports success as 0; any other code is turned into a message by
                // GetValidMessage, logged and thrown.
                if (isValid != 0)
                {
                    string resultMessage = samlResponse.GetValidMessage(isValid);
                    TempLogging("Chyba signatury " + resultMessage);
                    throw new NoticeException(resultMessage);
                }
                Username = samlResponse.GetNameID();
                // When SAML2CustomAttr is set, the named attribute replaces the NameID as the
                // username; without a posted SAMLResponse the method returns null.
                String CustomAttr = AppConfiguration.GetAppSetting<String>("SAML2CustomAttr", "");
                if (!string.IsNullOrEmpty(CustomAttr)) { 
                   Username = samlResponse.GetCustomAttribute(CustomAttr);
                }
            }
            return Username;
        }

        public static void Logout(HttpResponse Response)
        {

        }

        public static void TempLogging(string textChyby)
        {
            // Zapis do log souboru pouze je-li SAMLTrace = 1
            try
            {
                // Any failure here, such as a missing Logs folder or a locked file, is swallowed,
                // so tracing can never interrupt login; lines are appended to Logs\SAMLTrace.txt
                // under the application base directory.
                if (Funkce.AppConfiguration.GetAppSetting<string>("SAMLTrace", "").Trim() == "1")
                {
                    string strLogFile = AppDomain.CurrentDomain.BaseDirectory + "Logs\\" + "SAMLTrace.txt";

                    using (System.IO.StreamWriter fw = new StreamWriter(strLogFile, true))
                    {
                        fw.WriteLine(DateTime.Now.ToString() + ": " + textChyby);
                        fw.Flush();
                    }
                }
            }
            catch
            {
            }
        }
    }
}
