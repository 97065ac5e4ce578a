/*
 * WCF contract for subnet registration, and it serves as its own callback contract, so calls can
 * go either way.
 */
using System.Net;
using System.ServiceModel;

namespace WakeOnLanService
{
    [ServiceContract(CallbackContract = typeof (IProxyRegister))]
    public interface IProxyRegister
    {
        /// <summary>
        /// One-way, so the caller gets no reply or fault.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RegisterForSubnet(string host, IPAddress current, IPAddress subnet, string macAddress);
    }
}
