// Stand-in for the three outside SOAP services that ServiceUtils posts to over HTTP: the OKbase import
// services (zaměstnanci, organizační struktura, PPV), the CA Clarity PPM XOG endpoint and the ISIR CUZK
// insolvency register. One HttpListener on 127.0.0.1 answers each request from what it receives and keeps
// the received records, so a run or a test can see what the code sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace BelnoTro.Services
{
    public class SoapServices : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace OK = "http://www.okbase.cz/XMLschema";
        static readonly XNamespace Isir = "http://isirws.cca.cz/types/";
        static readonly XNamespace Xog = "http://www.niku.com/xog/Object";

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();

        /// <summary>OKbase records as received: employees (with their PPV), units, job positions.</summary>
        public readonly List<XElement> Zamestnanci = new List<XElement>();
        public readonly List<XElement> OrganizacniJednotky = new List<XElement>();
        public readonly List<XElement> PracovniMista = new List<XElement>();
        public readonly List<string> SmazanePpv = new List<string>();
        /// <summary>Clarity resources written, and the users that logged in.</summary>
        public readonly List<XElement> ClarityResources = new List<XElement>();
        public readonly List<string> ClarityLogins = new List<string>();
        /// <summary>ISIR: the register's proceedings (one "data" element each) and every query asked.</summary>
        public readonly List<XElement> IsirRegister = new List<XElement>();
        public readonly List<XElement> IsirQueries = new List<XElement>();

        private readonly HashSet<string> _sessions = new HashSet<string>();
        private readonly TextWriter _log;

        public SoapServices(string prefix, TextWriter log)
        {
            _log = log;
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        private void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                string answer;
                int status = 200;
                try
                {
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (_lock) answer = Answer(ctx.Request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant(), XDocument.Parse(body));
                }
                catch (Exception ex)
                {
                    status = 500;
                    answer = Envelope("soapenv", new XElement(Soap + "Fault", new XElement("faultcode", "soapenv:Server"), new XElement("faultstring", ex.Message)));
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        private string Answer(string path, XDocument request)
        {
            XElement body = request.Root.Element(Soap + "Body");
            XElement call = body.Elements().First();
            if (_log != null) _log.WriteLine(path + " " + call.Name.LocalName);
            switch (path)
            {
                case "/okbase/zamestnanec": return OkbaseImport(call, "zamestnanciImportResponse", Zamestnanci, "osobniCislo");
                case "/okbase/organizacnistruktura":
                    return OkbaseImport(call, "organizacniStrukturaImportResponse", null, null);
                case "/okbase/ppv": return PpvDelete(call);
                case "/clarity": return Clarity(request, call);
                case "/isir": return IsirQuery(call);
            }
            throw new InvalidOperationException("No service at " + path);
        }

        private static string Envelope(string prefix, XElement content)
        {
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + prefix, Soap.NamespaceName),
                new XElement(Soap + "Body", content)).ToString(SaveOptions.DisableFormatting);
        }

        private static XElement Error(string name, string message)
        {
            return new XElement(OK + "error", new XElement(OK + "name", name), new XElement(OK + "message", message));
        }

        /// <summary>Every record must carry its key; records are kept, others are answered as errors.</summary>
        private string OkbaseImport(XElement call, string responseName, List<XElement> store, string key)
        {
            var result = new XElement(OK + responseName);
            foreach (XElement record in call.Elements())
            {
                string name = record.Name.LocalName;
                List<XElement> target = store ?? (name == "pracovniMisto" ? PracovniMista : OrganizacniJednotky);
                string keyName = key ?? (name == "pracovniMisto" ? "kodMista" : "kodJednotky");
                string value = (string)record.Element(OK + keyName);
                if (string.IsNullOrEmpty(value))
                {
                    result.Add(Error(name, "Chybí " + keyName + "."));
                    continue;
                }
                target.RemoveAll(r => (string)r.Element(OK + keyName) == value && store == null);
                target.Add(record);
            }
            return Envelope("soapenv", result);
        }

        /// <summary>Deletes a PPV that an earlier employee import sent; an unknown one gets "Nenalezeno PPV.".</summary>
        private string PpvDelete(XElement call)
        {
            var result = new XElement(OK + "ppvDeleteResponse");
            foreach (XElement ppv in call.Elements())
            {
                string osobniCislo = (string)ppv.Element(OK + "osobniCislo");
                string cisloPpv = (string)ppv.Element(OK + "cisloPpv");
                bool known = Zamestnanci.Any(z => (string)z.Element(OK + "osobniCislo") == osobniCislo
                    && z.Elements(OK + "ppv").Any(p => (string)p.Element(OK + "cisloPpv") == cisloPpv));
                if (known) SmazanePpv.Add(osobniCislo + "/" + cisloPpv);
                else result.Add(Error("ppv", "Nenalezeno PPV."));
            }
            return Envelope("soapenv", result);
        }

        /// <summary>XOG: Login opens a session; a write needs a known session and a resourceId.</summary>
        private string Clarity(XDocument request, XElement call)
        {
            if (call.Name == Xog + "Login")
            {
                // Only an empty Username is refused, and no password is ever read. Clarity itself
                // checks the credentials before it issues a session.
                string user = (string)call.Element(Xog + "Username");
                if (string.IsNullOrEmpty(user))
                    return Envelope("soapenv", new XElement("Fault", "No user"));
                string session = Guid.NewGuid().ToString("N");
                _sessions.Add(session);
                ClarityLogins.Add(user);
                return Envelope("soapenv", new XElement("SessionID", session));
            }
            string sessionId = (string)request.Root.Descendants(Xog + "SessionID").FirstOrDefault();
            bool ok = sessionId != null && _sessions.Contains(sessionId);
            var resources = call.Descendants("Resource").ToList();
            if (ok && resources.All(r => !string.IsNullOrEmpty((string)r.Attribute("resourceId"))))
                ClarityResources.AddRange(resources);
            else
                ok = false;
            // XOG writes empty elements without a space before "/>", and callers look for that text.
            return Envelope("soapenv", new XElement("XOGOutput",
                new XElement("Status", new XAttribute("state", ok ? "SUCCESS" : "FAILURE")),
                new XElement("Statistics", new XAttribute("totalNumberOfRecords", resources.Count)))).Replace(" />", "/>");
        }

        /// <summary>Finds the proceedings of a person by birth number, or by name and birth date.</summary>
        private string IsirQuery(XElement call)
        {
            IsirQueries.Add(call);
            string rc = ((string)call.Element(Isir + "rc") ?? "").Replace("/", "");
            string prijmeni = (string)call.Element(Isir + "nazevOsoby") ?? "";
            string jmeno = (string)call.Element(Isir + "jmeno") ?? "";
            string narozen = ((string)call.Element(Isir + "datumNarozeni") ?? "");
            narozen = narozen.Length >= 10 ? narozen.Substring(0, 10) : narozen;
            var found = IsirRegister.Where(d => rc != ""
                    ? ((string)d.Element(Isir + "rc") ?? "").Replace("/", "") == rc
                    : string.Equals((string)d.Element(Isir + "nazevOsoby"), prijmeni, StringComparison.OrdinalIgnoreCase)
                      && string.Equals((string)d.Element(Isir + "jmeno"), jmeno, StringComparison.OrdinalIgnoreCase)
                      && ((string)d.Element(Isir + "datumNarozeni") ?? "").StartsWith(narozen)).ToList();
            var stav = new XElement(Isir + "stav",
                new XElement(Isir + "pocetVysledku", found.Count),
                new XElement(Isir + "relevanceVysledku", found.Count == 0 ? 0 : rc != "" ? 1 : 2));
            if (found.Count == 0)
                stav.Add(new XElement(Isir + "kodChyby", "WS2"), new XElement(Isir + "textChyby", "Nenalezen žádný záznam."));
            stav.Add(new XElement(Isir + "casSynchronizace", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")));
            return Envelope("soapenv", new XElement(Isir + "getIsirWsCuzkDataResponse",
                found.Select(d => new XElement(Isir + "data", d.Elements())), stav));
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
