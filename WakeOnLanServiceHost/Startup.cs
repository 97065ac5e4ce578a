/*
 * Process entry point that hands one WakeOnLanProxyService instance to the Windows service control
 * manager.
 */
using System.ServiceProcess;

namespace WakeOnLanServiceHost
{
    static class Startup
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] { new WakeOnLanProxyService() };
            // Blocks until the service stops.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
