namespace WakeOnLanClient.WakeOnLanService {
    using System;

    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WakeOnLanService.IWakeUpService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public interface IWakeUpService {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWakeUpService/WakeUp", ReplyAction="http://tempuri.org/IWakeUpService/WakeUpResponse")]
        void WakeUp(string macAddress);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IWakeUpService/WakeUp", ReplyAction="http://tempuri.org/IWakeUpService/WakeUpResponse")]
        System.IAsyncResult BeginWakeUp(string macAddress, System.AsyncCallback callback, object asyncState);
        
        void EndWakeUp(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWakeUpService/WakeUpByHostName", ReplyAction="http://tempuri.org/IWakeUpService/WakeUpByHostNameResponse")]
        void WakeUpByHostName(string hostName);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IWakeUpService/WakeUpByHostName", ReplyAction="http://tempuri.org/IWakeUpService/WakeUpByHostNameResponse")]
        System.IAsyncResult BeginWakeUpByHostName(string hostName, System.AsyncCallback callback, object asyncState);
        
        void EndWakeUpByHostName(System.IAsyncResult result);
    }
}
