/*
 * Request-reply contract for waking a machine either by MAC address or by host name.
 */
using System.ServiceModel;

namespace DeSleeper.Service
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
