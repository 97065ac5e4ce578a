// Stand-in for the .NET Framework's System.Management (WMI), which Mono does not implement: the
// network adapter classes, read from this machine's interfaces and /sys/class/net.
// Win32_NetworkAdapter lists every interface but loopback (as Windows does), GUID being the
// interface's NetworkInterface.Id. An adapter with a device below it (not a virtual one) has both
// wake settings, MSPower_DeviceWakeEnable (Enable: true where its device/power/wakeup says
// "enabled") and MSNdis_DeviceWakeOnMagicPacketOnly (false until set); a virtual one has neither.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
	internal static class NetworkAdapterClasses
	{
		internal static IEnumerable<ManagementObject> GetNetworkAdapters()
		{
			var interfaces =
				NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback);

			return interfaces.Select((nic, index) => new ManagementObject("Win32_NetworkAdapter", "DeviceID", new Dictionary<string, object>
			{
				{ "DeviceID", index.ToString() },
				{ "GUID", nic.Id },
				{ "PNPDeviceID", GetPnpDeviceId(nic.Id) },
				// 0 is Ethernet 802.3, 9 Wireless; other kinds are given 3, Wide Area Network.
				{ "AdapterTypeId", (ushort)(nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? 0 : nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? 9 : 3) },
			}));
		}

		internal static IEnumerable<ManagementObject> GetDeviceWakeEnable()
		{
			return GetDeviceAdapters().Select(id => new ManagementObject("MSPower_DeviceWakeEnable", "InstanceName", new Dictionary<string, object>
			{
				{ "InstanceName", GetPnpDeviceId(id) + "_0" },
				{ "Enable", ReadSys(id, "device/power/wakeup") == "enabled" },
			}));
		}

		internal static IEnumerable<ManagementObject> GetDeviceWakeOnMagicPacketOnly()
		{
			return GetDeviceAdapters().Select(id => new ManagementObject("MSNdis_DeviceWakeOnMagicPacketOnly", "InstanceName", new Dictionary<string, object>
			{
				{ "InstanceName", GetPnpDeviceId(id) + "_0" },
				{ "EnableWakeOnMagicPacketOnly", false },
			}));
		}

		private static IEnumerable<string> GetDeviceAdapters()
		{
			return
				from nic in NetworkInterface.GetAllNetworkInterfaces()
				where Directory.Exists(Path.Combine("/sys/class/net", nic.Id, "device"))
				select nic.Id;
		}

		private static string ReadSys(string id, string file)
		{
			var path = Path.Combine("/sys/class/net", id, file);

			return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
		}

		/// <summary>
		/// The path of the adapter's device (of the interface itself where it has none) below
		/// /sys/devices, with backslashes, e.g. pci0000:00\0000:00:03.0\virtio2.
		/// </summary>
		private static string GetPnpDeviceId(string id)
		{
			var path = Path.Combine("/sys/class/net", id);
			var resolved = realpath(Directory.Exists(Path.Combine(path, "device")) ? Path.Combine(path, "device") : path, IntPtr.Zero);

			if (resolved == IntPtr.Zero)
				return id;

			var devicePath = Marshal.PtrToStringAnsi(resolved);
			free(resolved);

			return Regex.Replace(devicePath, "^/sys/devices/", "").Replace('/', '\\');
		}

		[DllImport("libc")]
		private static extern IntPtr realpath(string path, IntPtr resolvedPath);

		[DllImport("libc")]
		private static extern void free(IntPtr pointer);
	}
}
