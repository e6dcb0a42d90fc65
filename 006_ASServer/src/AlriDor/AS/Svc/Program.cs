using System;
using System.Linq;
using System.ServiceProcess;

namespace AlriDor.AS.Svc
{
    static class Program
    {
        /// <summary>
        /// Hands the service to the service host (the Service Control Manager, or mono-service).
        /// With the argument /debug the service runs in the console through its debug hooks
        /// until Enter is pressed.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Contains("/debug"))
            {
                AsWinService service = new AsWinService();
                service.OnDebugMode_Start();
                Console.ReadLine();
                service.OnDebugMode_Stop();
                return;
            }
            ServiceBase.Run(new AsWinService());
        }
    }
}
