// Stand-in host for the outside services of BelnoTro / BelnoTroCommand: the VIV Core WCF service and the
// OKbase, CA Clarity PPM and ISIR SOAP services, all on 127.0.0.1. Usage:
//   mono BelnoTro.Services.exe [port] [isir-register.xml]
// Core listens on http://127.0.0.1:port/Core, the others on http://127.0.0.1:(port+1)/okbase/..., /clarity, /isir.
// The ISIR register file holds <data> elements (namespace http://isirws.cca.cz/types/) of insolvent persons.
using System;
using System.ServiceModel;
using System.Xml.Linq;
using VelreLia.VIV.Core.Service;

namespace BelnoTro.Services
{
    public class Program
    {
        public static ServiceHost StartCore(CoreService core, int port)
        {
            var host = new ServiceHost(core);
            host.AddServiceEndpoint(typeof(ICore), new BasicHttpBinding(), new Uri("http://127.0.0.1:" + port + "/Core"));
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8731;
            var core = new CoreService();
            ServiceHost host = StartCore(core, port);
            var soap = new SoapServices("http://127.0.0.1:" + (port + 1) + "/", Console.Out);
            if (args.Length > 1)
                soap.IsirRegister.AddRange(XDocument.Load(args[1]).Root.Elements());
            soap.Start();
            Console.WriteLine("Core on http://127.0.0.1:" + port + "/Core, OKbase/Clarity/ISIR on http://127.0.0.1:" + (port + 1) + "/. Enter ends.");
            Console.ReadLine();
            soap.Dispose();
            host.Close();
        }
    }
}
