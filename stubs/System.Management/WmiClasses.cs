// Stand-in for the .NET Framework's System.Management (WMI), which Mono does not implement: the
// WMI classes it serves, and the one query form the parts send:
// SELECT * FROM Class [WHERE Property=value].
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
	internal static class WmiClasses
	{
		/// <summary>
		/// Every class served, as "namespace:class", with what lists its instances on this machine.
		/// </summary>
		private static readonly Dictionary<string, Func<IEnumerable<ManagementObject>>> _classes =
			new Dictionary<string, Func<IEnumerable<ManagementObject>>>(StringComparer.OrdinalIgnoreCase)
			{
				{ @"root\cimv2:Win32_NetworkAdapter", NetworkAdapterClasses.GetNetworkAdapters },
				{ @"root\wmi:MSPower_DeviceWakeEnable", NetworkAdapterClasses.GetDeviceWakeEnable },
				{ @"root\wmi:MSNdis_DeviceWakeOnMagicPacketOnly", NetworkAdapterClasses.GetDeviceWakeOnMagicPacketOnly },
			};

		private static readonly Regex _select =
			new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'?([^']*?)'?)?\s*$", RegexOptions.IgnoreCase);

		internal static List<ManagementBaseObject> Query(string scopePath, string queryString)
		{
			var query = _select.Match(queryString);

			if (!query.Success)
				throw new NotSupportedException("Query not served by the WMI stand-in: " + queryString);

			// "root/Cimv2", @"\\.\root\cimv2" and the like name the same namespace.
			var wmiNamespace = Regex.Match(scopePath.Replace('/', '\\'), @"root\\.*$", RegexOptions.IgnoreCase).Value;

			Func<IEnumerable<ManagementObject>> getInstances;

			if (!_classes.TryGetValue(wmiNamespace + ":" + query.Groups[1].Value, out getInstances))
				throw new NotSupportedException("Class not served by the WMI stand-in: " + scopePath + ":" + query.Groups[1].Value);

			var instances = getInstances().Cast<ManagementBaseObject>().ToList();

			WmiState.Apply(instances);

			if (!query.Groups[2].Success)
				return instances;

			return instances.Where(instance => string.Equals(
				Convert.ToString(instance[query.Groups[2].Value], CultureInfo.InvariantCulture),
				query.Groups[3].Value,
				StringComparison.OrdinalIgnoreCase)).ToList();
		}
	}
}
