namespace WakeOnLanClient.WakeOnLanService {
    /// <summary>
    /// Client of the proxy's WakeUp service. The default constructor reads the client endpoint
    /// of contract "WakeOnLanService.IWakeUpService" from the application configuration.
    /// </summary>
    public class WakeUpServiceClient : System.ServiceModel.ClientBase<IWakeUpService> {

        public void WakeUp(string macAddress) {
            base.Channel.WakeUp(macAddress);
        }

        public void WakeUpByHostName(string hostName) {
            base.Channel.WakeUpByHostName(hostName);
        }
    }
}
