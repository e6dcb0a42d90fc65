using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text;
using AlriDor.AS.ASClasses;
using AlriDor.AS.WCF;
using Xunit;

namespace Backend.Tests.WebApi
{
    public class CyviLorServiceTests
    {
        private const string Soap = "http://127.0.0.1:8733/ASServer/CyviLor";
        private const string Rest = "http://127.0.0.1:8733/ASServer/CyviLorRest/GetData";

        /// <summary>
        /// The web API (task 73) opened the way the server opens it, new ServiceHost(type) with the endpoints of
        /// ASServer.exe.config, in an application domain of its own: the task itself is held back by the WEBAPI
        /// licence, so the services are opened past that check. The calls come over HTTP from outside that
        /// domain; the licence check inside the service still answers.
        /// </summary>
        [Fact(Skip = "ASServer.exe builds once the core library 003_AlriDor compiles (Globals, SqlPrikaz, Zakaznik)")]
        public void Soap_and_rest_calls_reach_the_web_api_and_a_wrong_password_is_refused()
        {
            TestDatabase.Fresh("mzdy_t013");
            string salt = HashAndCryptoPwd.GetSaltBase64();
            TestDatabase.Execute("mzdy_t013", "INSERT INTO webapi_users (uzivatel, heslo, pws) VALUES ('api', '"
                + HashAndCryptoPwd.GenerateSaltedHashBase64("tajne", salt) + "', '" + salt + "')");
            string dir = Backend.Tests.ASServer.AsWinServiceTests.ServerCopy("mzdy_t013");
            AppDomain domain = AppDomain.CreateDomain("asserver_t013", null, new AppDomainSetup
            {
                ApplicationBase = dir,
                ConfigurationFile = Path.Combine(dir, "ASServer.exe.config"),
            });
            try
            {
                ((WebApiHost)domain.CreateInstanceFromAndUnwrap(typeof(WebApiHost).Assembly.Location, typeof(WebApiHost).FullName)).Open();

                string envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                    + "<GetData xmlns=\"http://AlriDor/KSAsServer/WebService\"><aParam><ItemGroup>KmenoveUdaje</ItemGroup></aParam></GetData>"
                    + "</s:Body></s:Envelope>";
                Assert.Equal(HttpStatusCode.Unauthorized, _Post(Soap, "text/xml; charset=utf-8", envelope, "api", "spatne", out _));
                // past the password check the service answers with its own SOAP message
                Assert.NotEqual(HttpStatusCode.Unauthorized, _Post(Soap, "text/xml; charset=utf-8", envelope, "api", "tajne", out string soapAnswer));
                Assert.Contains("Envelope", soapAnswer);

                string json = "{\"ItemGroup\":\"KmenoveUdaje\"}";
                Assert.NotEqual(HttpStatusCode.OK, _Post(Rest, "application/json", json, "api", "spatne", out string refused));
                Assert.DoesNotContain("StatusCode", refused);
                Assert.Equal(HttpStatusCode.OK, _Post(Rest, "application/json", json, "api", "tajne", out string restAnswer));
                // no WEBAPI key in the database: the request is refused by the licence check
                Assert.Contains("\"StatusCode\":\"500\"", restAnswer);
                Assert.Contains("KS webAPI Free", restAnswer);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static HttpStatusCode _Post(string url, string contentType, string body, string user, string password, out string answer)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            request.Headers["SOAPAction"] = "\"http://AlriDor/KSAsServer/WebService/ICyviLor/GetData\"";
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            byte[] data = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                answer = reader.ReadToEnd();
                return response.StatusCode;
            }
        }

        /// <summary>Opens the SOAP and REST web API in the domain that reads ASServer.exe.config.</summary>
        public class WebApiHost : MarshalByRefObject
        {
            public void Open()
            {
                ASDatabase.CreateDatabase();
                new ServiceHost(typeof(CyviLor)).Open();
                new ServiceHost(typeof(WCFLib.CyviLor.RESTApi.CyviLorRest)).Open();
            }
        }
    }
}
