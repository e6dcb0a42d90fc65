/*
 * Carries a single AuthKey string as a SOAP header on web service messages that declare it.
 */
using System.Net.Http;
using System.Web.Http;
using System.Web;
using Newtonsoft.Json;
using ObveRia.WebServices;
using System.Web.Services;
using static System.Net.Mime.MediaTypeNames;

namespace ObveRia.WebServices
{
    public class AuthKeyHeader : System.Web.Services.Protocols.SoapHeader
    {
        public string AuthKey;
    }
}
