using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceModel;

using NLog;

namespace WakeOnLanService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ProxyRegister : IProxyRegister
    {
        private static ServiceHost _host;

        private static ProxyRegister _instance;

        protected static IProxyRegister Callback
        {
            get { return OperationContext.Current.GetCallbackChannel<IProxyRegister>(); }
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public ProxyRegister()
        {
        }

        public static ProxyRegister Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new InvalidOperationException("Proxy Register host must be initialized before being used.");
                }

                return _instance;
            }
        }

        public static void StartLocally()
        {
            if (_instance == null)
            {
                _instance = new ProxyRegister();
            }

            _host = new ServiceHost(_instance);
            _host.Credentials.Peer.MeshPassword = "Test";
            _host.Credentials.Peer.MessageSenderAuthentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.PeerOrChainTrust;
            _host.Open();

            _logger.Info("ProxyRegisterService started at {0}", _host.BaseAddresses.Aggregate(string.Empty, (outString, address) => outString + address));

            var channel = new DuplexChannelFactory<IProxyRegister>(_instance, ConfigurationBuilder.PeerClientEndpointName);
            var client = channel.CreateChannel();
            registerMyMachineWithEndpoint(client);
            _logger.Info("Machine registered with mesh");
        }

        public static void Stop()
        {
            _host.Close();
            _host = null;
        }

        #region IProxyRegister

        public void RegisterForSubnet(string host, IPAddress current, IPAddress subnet, string macAddress)
        {
            DestinationCache.Instance.AddHostInfo(host, current, macAddress, subnet);
            registerMyMachineWithEndpoint(Callback);
        }

        #endregion

        private static void registerMyMachineWithEndpoint(IProxyRegister proxy)
        {
            var interfaceAddresses = from networkInterface in NetworkInterface.GetAllNetworkInterfaces().SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses, (networkInterface, address) => new { networkInterface, address }) where networkInterface.networkInterface.OperationalStatus == OperationalStatus.Up select new { networkInterface.networkInterface, networkInterface.address };
            foreach (var pair in interfaceAddresses)
            {
                proxy.RegisterForSubnet(Dns.GetHostName(), pair.address.Address, pair.address.IPv4Mask, pair.networkInterface.GetPhysicalAddress().ToString());
            }
        }

        public static bool IsConfigured()
        {
            return new ConfigurationBuilder().IsRegisterServiceConfigured();
        }
    }
}
