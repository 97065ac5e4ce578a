/*
 * WCF contract for waking a machine by MAC address or host name.
 */
using System.ServiceModel;

namespace WakeOnLanService
{
    [ServiceContract]
    public interface IWakeUpService
    {
        [OperationContract]
        void WakeUp(string macAddress);

        [OperationContract]
        void WakeUpByHostName(string hostName);
    }
}
