using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace DeSleeper.Client.WakeOnLanService
{
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [ServiceContract(ConfigurationName = "DeSleeper.WakeUpService")]
    public interface IWakeUpService
    {
        #region Synchronous Service methods

        [OperationContract(
            Action = "http://tempuri.org/IWakeUpService/WakeUp",
            ReplyAction = "http://tempuri.org/IWakeUpService/WakeUpResponse")]
        void WakeUp(string macAddress);

        [OperationContract(
            Action = "http://tempuri.org/IWakeUpService/WakeUpByHostName",
            ReplyAction = "http://tempuri.org/IWakeUpService/WakeUpByHostNameResponse")]
        void WakeUpByHostName(string hostName);

        #endregion

        #region Asynchronous Service methods

        [OperationContract(
            Action = "http://tempuri.org/IWakeUpService/WakeUp",
            ReplyAction = "http://tempuri.org/IWakeUpService/WakeUpResponse",
            AsyncPattern = true)]
        IAsyncResult BeginWakeUp(string macAddress, AsyncCallback callback, object asyncState);

        void EndWakeUp(IAsyncResult result);

        [OperationContract(
            Action = "http://tempuri.org/IWakeUpService/WakeUpByHostName",
            ReplyAction = "http://tempuri.org/IWakeUpService/WakeUpByHostNameResponse",
            AsyncPattern = true)]
        IAsyncResult BeginWakeUpByHostName(string hostName, AsyncCallback callback, object asyncState);

        void EndWakeUpByHostName(IAsyncResult result);

        #endregion
    }
}
