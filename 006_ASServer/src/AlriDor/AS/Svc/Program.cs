using System.ServiceProcess;

namespace AlriDor.AS.Svc
{
    static class Program
    {
        /// <summary>Hands the service to the service host (the Service Control Manager, or mono-service).</summary>
        static void Main()
        {
            ServiceBase.Run(new AsWinService());
        }
    }
}
