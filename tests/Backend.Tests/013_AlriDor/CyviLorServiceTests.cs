using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using AlriDor.AS.ASClasses;
using AlriDor.AS.WCF;
using Xunit;

namespace Backend.Tests.WebApi
{
    [Collection("Database")]
    public class CyviLorServiceTests
    {
        /// <summary>
        /// The web API (task 73), the mobile application's service (task 83) and the server's own service, opened the
        /// way the server opens them, new ServiceHost(type) with the endpoints of ASServer.exe.config, in an
        /// application domain of its own in this process: the server opens none of them without the customer's
        /// licence (WEBAPI, MOBI_APP, features 7-9), so they are opened past those checks. The calls come over HTTP;
        /// the licence check inside the web API still answers.
        /// </summary>
        [Fact]
        public void Soap_and_rest_calls_reach_the_services_and_a_wrong_password_is_refused()
        {
            TestDatabase.Fresh("mzdy_t013");
            string salt = HashAndCryptoPwd.GetSaltBase64();
            TestDatabase.Execute("mzdy_t013", "INSERT INTO webapi_users (uzivatel, heslo, pws) VALUES ('api', '"
                + HashAndCryptoPwd.GenerateSaltedHashBase64("tajne", salt) + "', '" + salt + "')");
            string dir = Backend.Tests.ASServer.AsWinServiceTests.ServerCopy("mzdy_t013");
            // a free port instead of the configured one; the service's own exception text in its faults
            string config = Path.Combine(dir, "ASServer.exe.config");
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/ASServer/";
            free.Stop();
            File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:8733/ASServer/", url)
                .Replace("includeExceptionDetailInFaults=\"false\"", "includeExceptionDetailInFaults=\"true\""));
            AppDomain domain = AppDomain.CreateDomain("asserver_t013", null, new AppDomainSetup
            {
                ApplicationBase = dir,
                ConfigurationFile = config,
            });
            var host = (WebApiHost)domain.CreateInstanceFromAndUnwrap(typeof(WebApiHost).Assembly.Location, typeof(WebApiHost).FullName);
            try
            {
                host.Open();

                string envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                    + "<GetData xmlns=\"http://AlriDor/KSAsServer/WebService\"><aParam xmlns:a=\"http://schemas.datacontract.org/2004/07/AlriDor.AS.WCF\">"
                    + "<a:ItemGroup>KmenoveUdaje</a:ItemGroup><a:Items>os_cislo</a:Items></aParam></GetData></s:Body></s:Envelope>";
                const string getData = "\"http://AlriDor/KSAsServer/WebService/ICyviLor/GetData\"";
                Assert.Equal(HttpStatusCode.Unauthorized, _Post(url + "CyviLor", envelope, getData, "api", "spatne", out _));
                // past PasswordValidator the service itself answers; Mono's WCF never names the caller to it
                // (ServiceSecurityContext.Current stays null), so it answers that no user was found
                Assert.Equal(HttpStatusCode.InternalServerError, _Post(url + "CyviLor", envelope, getData, "api", "tajne", out string soapAnswer));
                Assert.Contains("<faultstring xml:lang=\"\">Nebyl zjištěn uživatel!</faultstring>", soapAnswer);
                Assert.Equal(HttpStatusCode.OK, _Post(url + "WCFService", "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                    + "<TestDecimal xmlns=\"http://AlriDor.AS.WCF\"/></s:Body></s:Envelope>", "\"http://AlriDor.AS.WCF/IWCFService/TestDecimal\"", null, null, out string decimalAnswer));
                Assert.Contains("<TestDecimalResult>1234567.891</TestDecimalResult>", decimalAnswer);

                string json = "{\"ItemGroup\":\"KmenoveUdaje\",\"Items\":\"os_cislo\"}";
                Assert.Equal(HttpStatusCode.Unauthorized, _Post(url + "CyviLorRest/GetData", json, null, "api", "spatne", out string refused));
                Assert.DoesNotContain("StatusCode", refused);
                Assert.Equal(HttpStatusCode.OK, _Post(url + "CyviLorRest/GetData", json, null, "api", "tajne", out string restAnswer));
                // no WEBAPI key in the database: the request is refused by the licence check
                Assert.Contains("\"StatusCode\":\"500\"", restAnswer);
                Assert.Contains("Není aktivováno některé z rozšíření aplikace: 'KS webAPI Free'", restAnswer);

                // the mobile application's service, with the reply headers of its CustomHeaderMessageInspector, on a
                // fault too (a login without user name), after which the service still answers
                Assert.Equal(HttpStatusCode.InternalServerError, _Post(url + "CyviLorMob/login", "{}", null, null, null, out _, out string origin));
                Assert.Equal("*", origin);
                var request = (HttpWebRequest)WebRequest.Create(url + "CyviLorMob/test");
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    Assert.Equal("*", response.Headers["Access-Control-Allow-Origin"]);
                    Assert.Contains("Služba funguje.", reader.ReadToEnd());
                }
            }
            finally
            {
                host.Close();
                AppDomain.Unload(domain);
            }
        }

        private static HttpStatusCode _Post(string url, string body, string soapAction, string user, string password, out string answer)
        {
            return _Post(url, body, soapAction, user, password, out answer, out _);
        }

        private static HttpStatusCode _Post(string url, string body, string soapAction, string user, string password, out string answer, out string origin)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = soapAction == null ? "application/json" : "text/xml; charset=utf-8";
            if (soapAction != null)
            {
                request.Headers["SOAPAction"] = soapAction;
            }
            if (user != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            }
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
                origin = response.Headers["Access-Control-Allow-Origin"];
                return response.StatusCode;
            }
        }

        /// <summary>
        /// Opens the services, as AsWinService does, in the domain that reads ASServer.exe.config. Once the database
        /// is opened, Mono's System.Web takes over the configuration and reads the entry assembly's .config, which a
        /// domain created like this one has not: the hosts read their endpoints before.
        /// </summary>
        public class WebApiHost : MarshalByRefObject
        {
            private readonly System.Collections.Generic.List<ServiceHost> _hosts = new System.Collections.Generic.List<ServiceHost>();

            public void Open()
            {
                foreach (Type service in new[] { typeof(CyviLor), typeof(WCFLib.CyviLor.RESTApi.CyviLorRest), typeof(CyviLorMob), typeof(WCFService) })
                {
                    _hosts.Add(new ServiceHost(service));
                }
                ASDatabase.CreateDatabase();
                _hosts.ForEach(host => host.Open());
            }

            public void Close()
            {
                _hosts.ForEach(host => host.Close());
            }
        }
    }
}
