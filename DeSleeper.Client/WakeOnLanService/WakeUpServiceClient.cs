using System.ServiceModel;

namespace DeSleeper.Client.WakeOnLanService
{
    /// <summary>
    /// Client of a proxy's wake up service. The default constructor reads the client endpoint of
    /// contract "DeSleeper.WakeUpService" from App.config.
    /// </summary>
    public class WakeUpServiceClient : ClientBase<IWakeUpService>
    {
        public void WakeUp(string macAddress)
        {
            Channel.WakeUp(macAddress);
        }

        public void WakeUpByHostName(string hostName)
        {
            Channel.WakeUpByHostName(hostName);
        }
    }
}
