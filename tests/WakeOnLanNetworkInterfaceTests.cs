using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using WakeOnLan;
using Xunit;

namespace Tests
{
	[Collection("WMI stand-in state")]
	public class WakeOnLanNetworkInterfaceTests
	{
		public WakeOnLanNetworkInterfaceTests()
		{
			// The WMI stand-in keeps what the settings are set to in this folder.
			Environment.SetEnvironmentVariable("WMI_STUB_STATE", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
		}

		[Fact]
		public void ListsTheEthernetAdaptersAndSetsTheirWakeSettings()
		{
			var adapters = WakeOnLanNetworkInterface.GetAllRelevantInterfaces().ToList();

			Assert.Equal(
				NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet).Select(nic => nic.Id).OrderBy(id => id),
				adapters.Select(adapter => adapter.BaseInterface.Id).OrderBy(id => id));

			var seen = adapters.SelectMany(adapter =>
			{
				var before = Reread(adapter);
				adapter.EnableWakeOnLan();
				var enabled = Reread(adapter);
				adapter.DisableWakeOnLan();
				var disabled = Reread(adapter);

				// A setting that the adapter lacks stays Unsupported.
				return new[]
				{
					Tuple.Create(before.WakeOnLanEnabled, enabled.WakeOnLanEnabled, disabled.WakeOnLanEnabled),
					Tuple.Create(before.MagicPacketEnabled, enabled.MagicPacketEnabled, disabled.MagicPacketEnabled),
				};
			}).ToList();

			foreach (var setting in seen)
			{
				Assert.Same(setting.Item1.IsSupported ? ConfigurationState.Enabled : ConfigurationState.Unsupported, setting.Item2);
				Assert.Same(setting.Item1.IsSupported ? ConfigurationState.Disabled : ConfigurationState.Unsupported, setting.Item3);
			}

			// At least one setting must be supported; on a machine with none, the test fails.
			Assert.Contains(seen, setting => setting.Item2 == ConfigurationState.Enabled);
		}

		private static WakeOnLanConfiguration Reread(WakeOnLanNetworkInterface adapter)
		{
			return new WakeOnLanNetworkInterface(adapter.DeviceID, adapter.BaseInterface).WakeOnLanConfiguration;
		}
	}
}
