/*
 * Hosts one shared service object that announces this machine's IPv4 addresses to peers on a
 * password-protected peer mesh, and records the hosts that peers announce into TargetCache.
 * StartLocally must run before Instance is read. It opens the host, then builds a duplex channel
 * factory with the same mesh password and sends this machine's registrations through that factory.
 * An incoming RegisterForSubnet stores the peer and, for a peer not seen before, answers over the
 * caller's callback channel. RegisterWithLiveMesh separately routes cloud wake-up requests to
 * TargetCache or Wake-on-LAN. Stop closes the factory and host that StartLocally created.
 */
namespace DeSleeper.Service
{
    using System;
    using System.Configuration;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.ServiceModel;
    using System.ServiceModel.Security;

    using DeSleeper.Library;
    using DeSleeper.Service.Model;
    using DeSleeper.Service.Properties;

    using NLog;

    using WakeOnLan;

    /// <summary>
    /// Single instance mode means every call, whether from the mesh or through the callback
    /// channel, reaches the one object passed to ServiceHost in StartLocally.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ProxyRegister : IProxyRegister
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static ServiceHost _host;
        private static ProxyRegister _instance;
        private static DuplexChannelFactory<IProxyRegister> _channelFactory;

        public static ProxyRegister Instance
        {
            get
            {
                // Reading Instance before StartLocally has run throws instead of returning null.
                if (_instance == null)
                {
                    throw new InvalidOperationException("Proxy Register host must be initialized before being used.");
                }
                return _instance;
            }
        }

        public static void StartLocally()
        {
            // Stop never clears _instance, so a Stop followed by another StartLocally hosts the
            // same object again.
            if (_instance == null)
            {
                _instance = new ProxyRegister();
            }
            _host = new ServiceHost(_instance);
            // appSettings key MeshPassword of the host's .config; every peer of the mesh uses the same.
            _host.Credentials.Peer.MeshPassword = ConfigurationManager.AppSettings["MeshPassword"];
            // PeerOrChainTrust accepts a sender certificate that is either in the trusted people
            // store or chains to a trusted root.
            _host.Credentials.Peer.MessageSenderAuthentication.CertificateValidationMode =
                X509CertificateValidationMode.PeerOrChainTrust;
            _host.Open();
            // The base addresses are concatenated with no separator into a single log line.
            _logger.Info(
                "ProxyRegisterService started at {0}",
                _host.BaseAddresses.Aggregate(string.Empty, (outString, address) => outString + address));

            // The factory's callback object is this same instance, so peers answering over this
            // channel land in RegisterForSubnet here.
            _channelFactory = new DuplexChannelFactory<IProxyRegister>(_instance, ConfigurationBuilder.PeerClientEndpointName);
            // The client side needs the host's mesh password to join the same mesh.
            _channelFactory.Credentials.Peer.MeshPassword = _host.Credentials.Peer.MeshPassword;
            IProxyRegister proxy = _channelFactory.CreateChannel();
            registerMyMachineWithEndpoint(proxy);
            _logger.Info("Machine registered with mesh");
        }

        public static void RegisterWithLiveMesh()
        {
            var data = MeshData.GetFromCloud(Settings.Default.CloudSettings);
            // A request is accepted by setting Cancel to false only when TargetCache knows the
            // host name; otherwise Cancel keeps the value it arrived with.
            data.ProcessingRequest +=
                delegate(object sender, CancelDataEventArgs<WakeUpRequest> args)
                {
                    HostInfo info;
                    if (TargetCache.Instance.TryGetValue(args.Data.HostName, true, out info))
                    {
                        args.Cancel = false;
                    }
                };
            data.ProcessRequest +=
                delegate(object sender, DataEventArgs<WakeUpRequest> args)
                {
                    // A request with no MAC address is resolved by host name through the cache,
                    // while one that carries a MAC is woken directly.
                    if(args.Data.MacAddress == null)
                    {
                        TargetCache.Instance.WakeUpRegisteredHost(args.Data.HostName);
                    }
                    else
                    {
                        WakeOnLanHelper.WakeUp(args.Data.MacAddress);
                    }
                };
            data.RegisterWithLiveMesh();
        }

        public static void Stop()
        {
            // Without a started host there is nothing to close, so calling Stop twice, or before
            // StartLocally, returns without effect.
            if (_host == null)
            {
                return;
            }
            // Closing the factory also closes the channel that announced this machine.
            if (_channelFactory != null)
            {
                _channelFactory.Close();
                _channelFactory = null;
            }
            _host.Close();
            _host = null;
        }

        protected static IProxyRegister Callback
        {
            // OperationContext.Current is only set while an incoming operation runs, so this is
            // only usable inside a service call such as RegisterForSubnet.
            get { return OperationContext.Current.GetCallbackChannel<IProxyRegister>(); }
        }

        /// <summary>
        /// Records the announcing peer. A peer not known before is answered over its callback
        /// channel so the sender learns about this machine too; the answer to an answer is not
        /// sent, since that sender is known by then.
        /// </summary>
        public void RegisterForSubnet(string host, IPAddress current, IPAddress subnet, string macAddress)
        {
            HostInfo known;
            // The lookup must come before AddHostInfo so that it reflects the cache as it stood
            // before this announcement.
            var isNew = !TargetCache.Instance.TryGetValue(host, true, out known);
            // Known hosts are written too, with the address, mask and MAC from the latest
            // announcement.
            TargetCache.Instance.AddHostInfo(host, current, macAddress, subnet);
            if (isNew)
            {
                registerMyMachineWithEndpoint(ProxyRegister.Callback);
            }
        }

        /// <summary>
        /// Sends one registration per IPv4 unicast address on every interface that is up, so a
        /// machine with two adapters and three such addresses sends three messages.
        /// </summary>
        private static void registerMyMachineWithEndpoint(IProxyRegister proxy)
        {
            // Each interface is paired with each of its unicast addresses before any filtering
            // happens.
            var local = from networkInterface in NetworkInterface.GetAllNetworkInterfaces()
                        from address in networkInterface.GetIPProperties().UnicastAddresses
                        select new { networkInterface = networkInterface, address = address };
            // Only interfaces that are up and addresses that are IPv4 pass, which matches sending
            // IPv4Mask as the subnet; with none left, nothing is sent.
            var selected = from pair in local
                           where pair.networkInterface.OperationalStatus == OperationalStatus.Up
                                 && pair.address.Address.AddressFamily == AddressFamily.InterNetwork
                           select pair;
            foreach (var item in selected)
            {
                // The MAC is sent as PhysicalAddress.ToString gives it, as hex digits with no
                // separators.
                proxy.RegisterForSubnet(Dns.GetHostName(),
                                        item.address.Address,
                                        item.address.IPv4Mask,
                                        item.networkInterface.GetPhysicalAddress().ToString());
            }
        }

        public static bool IsConfigured()
        {
            // A new builder is created on each call, and no result is kept between calls.
            var builder = new ConfigurationBuilder();
            return builder.IsRegisterServiceConfigured();
        }

        /// <summary>
        /// True when the settings name a cloud account whose wake-up requests RegisterWithLiveMesh takes.
        /// </summary>
        public static bool IsCloudConfigured()
        {
            return Settings.Default.CloudSettings != null;
        }
    }
}
