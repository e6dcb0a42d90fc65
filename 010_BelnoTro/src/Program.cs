/*
 * Entry point that hands a single BelnoTro instance to ServiceBase.Run, which runs it under the
 * service control manager.
 */
using System.ServiceProcess;

namespace BelnoTro
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                          
                new BelnoTro()                
            };
            ServiceBase.Run(ServicesToRun);
        }

    }
}
