using System.ServiceProcess;
 
namespace DeSleeper.ServiceHost
{
    static class Startup
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            // ServiceName here must match the name the installer registers, WakeOnLanProxyService.
            ServicesToRun = new ServiceBase[] { new WakeOnLanProxyService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
