/*
 * Keeps a process-wide map from host name to HostInfo and uses it to send Wake-on-LAN packets.
 * Instance loads the map and the unregistered-wake flag from user settings once, and every
 * AddHostInfo writes the whole map back through Save. TryGetValue can fill a miss by resolving the
 * name through DNS and reading the MAC through ARP. WakeUpRegisteredHost relies on that, then
 * sends a magic packet only when the target shares a subnet with an up local interface. The map
 * round-trips through XML as Entry elements that nest HostInfo's own format.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using NLog;

using WakeOnLan;

namespace DeSleeper.Service.Model
{
    public class TargetCache : IXmlSerializable, IEquatable<TargetCache>
    {
        /// <summary>
        /// Keyed by host name with the dictionary's default case-sensitive string comparison;
        /// AddHostInfo locks on this object.
        /// </summary>
        private readonly Dictionary<string, HostInfo> _cache = new Dictionary<string, HostInfo>();
        private static TargetCache _instance;
        private static readonly object _instanceLock = new object();

        /// <summary>
        /// Created on first access under _instanceLock, so concurrent first callers share one
        /// instance. A null stored setting falls back to an empty cache, and the flag is copied
        /// from settings either way.
        /// </summary>
        public static TargetCache Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = Properties.Settings.Default.TargetCache ?? new TargetCache();
                        _instance.WakeUpUnregisteredDestinations = Properties.Settings.Default.WakeUpUnregisteredDestinations;
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Copies the singleton and its flag into user settings and persists them. Because Instance
        /// is read first, a call before any other use loads the stored cache and saves it back.
        /// </summary>
        public static void Save()
        {
            Properties.Settings.Default.TargetCache = Instance;
            Properties.Settings.Default.WakeUpUnregisteredDestinations = _instance.WakeUpUnregisteredDestinations;
            Properties.Settings.Default.Save();
        }

        // ReSharper disable InconsistentNaming
        [DllImport("iphlpapi.dll", EntryPoint = "SendARP", ExactSpelling = true)]
        private static extern int SendARP(int destIP, int srcIP, [Out] byte[] pMacAddr, ref uint phyAddrLen);

        // ReSharper restore InconsistentNaming

        public bool WakeUpUnregisteredDestinations { get; set; }

        public TargetCache()
        {
        }

        /// <summary>
        /// Uses the given dictionary itself as the backing map, so later changes through either
        /// reference are shared.
        /// </summary>
        public TargetCache(Dictionary<string, HostInfo> cache)
        {
            _cache = cache;
        }

        /// <summary>
        /// Finds a registered host. Unless registeredOnly, an unregistered host is resolved through
        /// DNS and ARP, and cached, when WakeUpUnregisteredDestinations allows it.
        /// </summary>
        public bool TryGetValue(string hostName, bool registeredOnly, out HostInfo info)
        {
            // Looks the host up through DNS and ARP only on a cache miss, when the caller allows
            // unregistered hosts and the flag is on; otherwise the result is just whether the name
            // was cached.
            if (!_cache.TryGetValue(hostName, out info) && !registeredOnly && WakeUpUnregisteredDestinations)
            {
                // Wake up host if not registered, but caller has permission.
                var entry = Dns.GetHostEntry(hostName);
                // Takes the first address DNS returns for the name.
                var address = entry.AddressList[0];

                var mac = new byte[6];
                uint len = (uint)mac.Length;

                // SendARP returns 0 on success and fills mac and len, and a source address of 0
                // lets the system choose. Any nonzero result reports the host as not found, and
                // nothing is cached.
                if (SendARP((int)address.Address, 0, mac, ref len) != 0)
                {
                    // Destination not found, quit.
                    return false;
                }

                // Cache computer for future wake ups.
                info = new HostInfo { Current = address, Subnet = IPAddress.Any, MacAddress = new PhysicalAddress(mac) };
                // A host found this way is cached with IPAddress.Any as its subnet and persisted
                // by AddHostInfo.
                AddHostInfo(hostName, info);
            }

            return info != null;
        }

        public void AddHostInfo(string host, IPAddress current, string macAddress, IPAddress subnet)
        {
            AddHostInfo(host, new HostInfo { Current = current, MacAddress = PhysicalAddress.Parse(macAddress), Subnet = subnet });
        }

        /// <summary>
        /// Replaces any existing entry for host, logging the old and new values, then saves the
        /// whole cache. The lock keeps the remove and add together.
        /// </summary>
        public void AddHostInfo(string host, HostInfo hostInfo)
        {
            HostInfo oldHostInfo;

            lock (_cache)
            {
                if (_cache.TryGetValue(host, out oldHostInfo))
                {
                    _cache.Remove(host);
                    _logger.Info("Host information is being updated.  Old data: {0}, {1}, {2}/{3}", host, oldHostInfo.MacAddress, oldHostInfo.Current, oldHostInfo.Subnet);
                }

                _cache.Add(host, hostInfo);
                _logger.Info("Host information has been added or updated.  New data: {0}, {1}, {2}/{3}", host, hostInfo.MacAddress, hostInfo.Current, hostInfo.Subnet);
                Save();
            }
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public void WakeUpRegisteredHost(string hostName)
        {
            // Pairs each unicast address with its interface so the up check can use the interface;
            // the query runs only when Any enumerates it.
            var interfaceAddresses = from item in
                                         NetworkInterface.GetAllNetworkInterfaces().SelectMany(intf =>
                                                                                                 intf.GetIPProperties().UnicastAddresses,
                                                                                               (intf, address) => new { intf, address })
                                     // Verify interface is enabled
                                     where item.intf.OperationalStatus == OperationalStatus.Up
                                     select item.address;

            HostInfo hostInfo;

            if (!TryGetValue(hostName, false, out hostInfo))
            {
                throw new InvalidOperationException("Unregistered host, wake up failed.");
            }

            var onLocalSubnet = interfaceAddresses.Any(address => address.Address.AddressFamily == AddressFamily.InterNetwork && address.IPv4Mask != null && (address.Address.Address & address.IPv4Mask.Address) == (hostInfo.Current.Address & address.IPv4Mask.Address));
            if (onLocalSubnet)
            {
                WakeOnLanHelper.WakeUp(hostInfo.MacAddress);
            }

            // Cannot unicast multicast to remote subnet, admin must configure routers to
            // direct traffic to wake the destination.
        }

        #region IXmlSerializable

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the whole cache element at once and adds one entry per Entry child, passing the
        /// Value child to HostInfo.ReadXml. A repeated HostName makes Dictionary.Add throw.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            var root = XNode.ReadFrom(reader) as XElement;
            foreach (var element in root.Elements("Entry"))
            {
                var key = element.Element("HostName");
                var hostInfo = new HostInfo();
                ((IXmlSerializable)hostInfo).ReadXml(element.Element("Value").CreateReader());

                _cache.Add(key.Value, hostInfo);
            }
        }

        /// <summary>
        /// Writes each pair as an Entry holding HostName and a Value element that wraps HostInfo's
        /// three fields, the shape ReadXml expects.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            foreach (var keyValuePair in _cache)
            {
                writer.WriteStartElement("Entry");
                writer.WriteElementString("HostName", keyValuePair.Key);
                var host = (IXmlSerializable)keyValuePair.Value;
                writer.WriteStartElement("Value");
                host.WriteXml(writer);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

        #endregion

        #region IEquatable<TargetCache>

        public bool Equals(TargetCache other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Compares entries pairwise in enumeration order, using HostInfo equality for the
            // values.
            return other._cache.SequenceEqual(_cache);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(TargetCache)) return false;
            return Equals((TargetCache)obj);
        }

        public override int GetHashCode()
        {
            // XORs the key hashes, so the result does not depend on entry order.
            return _cache != null ? _cache.Keys.Aggregate(0, (hash, key) => hash ^ key.GetHashCode()) : 0;
        }

        #endregion
    }
}
