/*
 * Joins this machine to a peer mesh and keeps a cache of the hosts announced there. StartLocally
 * opens a service host around one shared instance, then opens a duplex channel to the mesh with
 * that same instance as the callback, and announces each up IPv4 address of this machine with its
 * mask and MAC. Announcements arriving from the mesh reach RegisterForSubnet, which stores them in
 * DestinationCache and, for a host not seen before, answers through the caller's callback channel
 * with this machine's own announcements. Stop closes the channel factory before the host.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;

using NLog;

namespace WakeOnLanService
{
    /// <summary>
    /// Single mode is required because the host is built around an existing object instance rather
    /// than a service type.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ProxyRegister : IProxyRegister
    {
        private static ServiceHost _host;

        private static ProxyRegister _instance;

        private static DuplexChannelFactory<IProxyRegister> _channelFactory;

        protected static IProxyRegister Callback
        {
            // Valid only while an incoming operation is running, because OperationContext.Current
            // is set only then.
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
                // Until StartLocally has run, this getter throws.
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
            _host.Credentials.Peer.MeshPassword = ConfigurationManager.AppSettings["MeshPassword"];
            _host.Credentials.Peer.MessageSenderAuthentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.PeerOrChainTrust;
            _host.Open();

            _logger.Info("ProxyRegisterService started at {0}", _host.BaseAddresses.Aggregate(string.Empty, (outString, address) => outString + address));

            // The shared instance also serves as the callback object, so messages coming back over
            // this channel reach RegisterForSubnet.
            _channelFactory = new DuplexChannelFactory<IProxyRegister>(_instance, ConfigurationBuilder.PeerClientEndpointName);
            // The factory takes the host's mesh password, so the outgoing channel joins the same
            // mesh that the host accepts.
            _channelFactory.Credentials.Peer.MeshPassword = _host.Credentials.Peer.MeshPassword;
            var client = _channelFactory.CreateChannel();
            registerMyMachineWithEndpoint(client);
            _logger.Info("Machine registered with mesh");
        }

        public static void Stop()
        {
            if (_channelFactory != null)
            {
                _channelFactory.Close();
                _channelFactory = null;
            }
            _host.Close();
            _host = null;
        }

        #region IProxyRegister

        public void RegisterForSubnet(string host, IPAddress current, IPAddress subnet, string macAddress)
        {
            // Only a host not known before is answered, so an answer to an answer is not sent.
            HostInfo known;
            var isNew = !DestinationCache.Instance.TryGetValue(host, out known);
            DestinationCache.Instance.AddHostInfo(host, current, macAddress, subnet);
            if (isNew)
            {
                registerMyMachineWithEndpoint(Callback);
            }
        }

        #endregion

        private static void registerMyMachineWithEndpoint(IProxyRegister proxy)
        {
            // Each unicast address is paired with its interface, and only IPv4 addresses on
            // interfaces that are up are kept; the IPv4 mask becomes the subnet that is sent.
            var interfaceAddresses = from networkInterface in NetworkInterface.GetAllNetworkInterfaces().SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses, (networkInterface, address) => new { networkInterface, address }) where networkInterface.networkInterface.OperationalStatus == OperationalStatus.Up && networkInterface.address.Address.AddressFamily == AddressFamily.InterNetwork select new { networkInterface.networkInterface, networkInterface.address };
            foreach (var pair in interfaceAddresses)
            {
                // The same host name goes with every address, so a machine with two active
                // adapters sends two announcements under one key.
                proxy.RegisterForSubnet(Dns.GetHostName(), pair.address.Address, pair.address.IPv4Mask, pair.networkInterface.GetPhysicalAddress().ToString());
            }
        }

        public static bool IsConfigured()
        {
            return new ConfigurationBuilder().IsRegisterServiceConfigured();
        }
    }
}
