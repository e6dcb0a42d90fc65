using System.Collections.Generic;
using System.Web.Script.Serialization;
using AlriDor;
using AlriDor.Prava;
using AlriDor.AS.WCF;

namespace WCFLib.CyviLor.MobileApp
{
    /// <summary>
    /// Sign-in of the mobile application against the web API users (webapi_users).
    /// </summary>
    public class Authentication
    {
        /// <summary>
        /// Checks the name and password (a wrong pair throws) and makes the user's personal number
        /// the current one. Returns "name/personal number".
        /// </summary>
        public string Authenticate(string aUserName, string aPassword)
        {
            Security.Authenticate(aUserName, aPassword);
            decimal? osCislo = PortalUsers.LoginToOsCislo(aUserName);
            if (osCislo.HasValue)
            {
                Globals.OsCislo = osCislo.Value;
            }
            return aUserName + "/" + osCislo;
        }

        /// <summary>
        /// Answer to a request whose token is missing, forged or expired.
        /// </summary>
        public class TokenExpired
        {
            public string JSON()
            {
                var result = new Dictionary<string, string>
                {
                    { "error", "token_expired" },
                    { "error_description", "Platnost přihlášení vypršela, přihlaste se znovu." }
                };
                return new JavaScriptSerializer().Serialize(result);
            }
        }
    }
}
