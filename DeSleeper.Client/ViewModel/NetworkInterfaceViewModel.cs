using System.Collections.Generic;
using System.Linq;
using WakeOnLan;

namespace DeSleeper.Client.ViewModel
{
    /// <summary>
    /// An adapter as SystemPage shows it. The two wake settings are read once, when the list is
    /// read; the page's check boxes set them here, and EnableWakeOnLanCommand then writes
    /// WakeOnLanEnabled to the adapter. The page reads the list again after each command.
    /// </summary>
    public class NetworkInterfaceViewModel
    {
        /// <summary>
        /// Private, so that SystemPage's ObjectDataProvider makes no instance of this type and
        /// only calls GetAllRelevantInterfaces.
        /// </summary>
        private NetworkInterfaceViewModel(WakeOnLanNetworkInterface networkInterface)
        {
            NetworkInterface = networkInterface;
            WakeOnLanEnabled = networkInterface.WakeOnLanConfiguration.WakeOnLanEnabled.IsEnabled;
            WakeOnlyForMagicPacket = networkInterface.WakeOnLanConfiguration.MagicPacketEnabled.IsEnabled;
        }

        public static IList<NetworkInterfaceViewModel> GetAllRelevantInterfaces()
        {
            return WakeOnLanNetworkInterface.GetAllRelevantInterfaces()
                .Select(networkInterface => new NetworkInterfaceViewModel(networkInterface))
                .ToList();
        }

        public WakeOnLanNetworkInterface NetworkInterface { get; private set; }

        public string MacAddress
        {
            get { return NetworkInterface.MacAddress; }
        }

        public bool WakeOnLanEnabled { get; set; }

        public bool WakeOnlyForMagicPacket { get; set; }

        /// <summary>
        /// What the adapter list shows.
        /// </summary>
        public override string ToString()
        {
            return NetworkInterface.BaseInterface.Description;
        }
    }
}
