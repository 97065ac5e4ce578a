/*
 * One-way duplex contract that is its own callback, so peers announce and answer with the same
 * operation.
 */
using System.ServiceModel;

namespace DeSleeper.Service
{
    using System.Net;

    [ServiceContract(CallbackContract = typeof(IProxyRegister))]
    public interface IProxyRegister
    {
        [OperationContract(IsOneWay = true)]
        void RegisterForSubnet(string host, IPAddress current, IPAddress subnet, string macAddress);
    }
}
