/*
 * Finds Ethernet adapters by joining WMI Win32_NetworkAdapter rows to .NET NetworkInterface
 * objects on the adapter GUID, then reads and writes each adapter's wake settings through the
 * root/wmi classes MSPower_DeviceWakeEnable and MSNdis_DeviceWakeOnMagicPacketOnly. Those rows are
 * matched to an adapter because their InstanceName begins with its PNP device ID. Each setting's
 * state is reported as Enabled, Disabled or Unsupported, and the pair is read once per instance
 * and then cached behind a reader-writer lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Management;
using System.Threading;

namespace WakeOnLan
{
	/// <summary>
	/// Three shared instances stand in for the enum values, and IsSupported and IsEnabled compare
	/// by reference, so only these instances give meaningful results.
	/// </summary>
	public class ConfigurationState
	{
		private enum ConfigurationStateEnum
		{
			Disabled, Enabled, Unsupported
		}

		private readonly ConfigurationStateEnum _value;

		private ConfigurationState(ConfigurationStateEnum value)
		{
			_value = value;
		}

		public static ConfigurationState Disabled =
			new ConfigurationState(ConfigurationStateEnum.Disabled);

		public static ConfigurationState Enabled =
			new ConfigurationState(ConfigurationStateEnum.Enabled);

		public static ConfigurationState Unsupported =
			new ConfigurationState(ConfigurationStateEnum.Unsupported);

		public bool IsSupported 
		{
			get { return (this != Unsupported); }
		}

		public bool IsEnabled
		{
			get { return (this == Enabled); }
		}

		public override string ToString()
		{
			return _value.ToString();
		}
	}

	public class WakeOnLanConfiguration
	{
		public ConfigurationState WakeOnLanEnabled { get; internal set; }

		public ConfigurationState MagicPacketEnabled { get; internal set; }
	}

	public class WakeOnLanNetworkInterface
	{
		public NetworkInterface BaseInterface { get; private set; }
		
		public string DeviceID { get; private set; }

		/// <summary>
		/// BaseInterface is null when no interface has the GUID, and SingleOrDefault throws if more
		/// than one does.
		/// </summary>
		public WakeOnLanNetworkInterface(string deviceID, string guid)
		{
			DeviceID = deviceID;

			var adapters =
				from adapter in NetworkInterface.GetAllNetworkInterfaces()
				where string.Equals(adapter.Id, guid, StringComparison.OrdinalIgnoreCase)
				select adapter;

			BaseInterface =
				adapters.SingleOrDefault();
		}

		public WakeOnLanNetworkInterface(string deviceID, NetworkInterface baseInterface)
		{
			DeviceID = deviceID;
			BaseInterface = baseInterface;
		}

		/// <summary>
		/// Runs lazily: the WMI query starts when the result is first enumerated. Adapters whose
		/// GUID matches no .NET interface are skipped.
		/// </summary>
		public static IEnumerable<WakeOnLanNetworkInterface> GetAllRelevantInterfaces()
		{
			// Ethernet!

			var interfaces =
				NetworkInterface.GetAllNetworkInterfaces();

			var managementObjects =
				new ManagementObjectSearcher(new ManagementScope(@"root/Cimv2"), new ObjectQuery("SELECT * FROM Win32_NetworkAdapter WHERE AdapterTypeId=0"));

			foreach (var adapter in managementObjects.Get())
			{
				var matchingInterface =
					(from baseInterface in interfaces
					 where string.Equals(baseInterface.Id, adapter["GUID"] as string, StringComparison.OrdinalIgnoreCase)
					 select baseInterface).SingleOrDefault();

				if (matchingInterface != null)
				{
					yield return new WakeOnLanNetworkInterface(
						adapter["PNPDeviceID"] as string,
						matchingInterface);
				}
			}
		}
			

		public void EnableWakeOnLan()
		{
			setWakeOnLan(true);
		}

		public void DisableWakeOnLan()
		{
			setWakeOnLan(false);
		}

		/// <summary>
		/// Each setting is written and committed with Put only if a matching WMI row exists; a
		/// missing one is passed over without error. The cached WakeOnLanConfiguration is not
		/// cleared here, so it keeps the values read before this call.
		/// </summary>
		private void setWakeOnLan(bool enable)
		{
			var wakeEnableSetting =
				getWakeEnableSetting();

			if (wakeEnableSetting != null)
			{
				wakeEnableSetting.SetPropertyValue("Enable", enable);
				wakeEnableSetting.Put();
			}

			var magicPacketSetting =
				getMagicPacketSetting();

			if (magicPacketSetting != null)
			{
				magicPacketSetting.SetPropertyValue("EnableWakeOnMagicPacketOnly", enable);
				magicPacketSetting.Put();
			}
		}

		private WakeOnLanConfiguration _wakeOnLanConfiguration;

		private readonly ReaderWriterLock _initConfigLock = new ReaderWriterLock();

		public WakeOnLanConfiguration WakeOnLanConfiguration
		{
			get
			{
				// A timeout of -1 waits indefinitely.
				_initConfigLock.AcquireReaderLock(-1);

				try
				{
					if (null == _wakeOnLanConfiguration)
					{
						var writerLockCookie = _initConfigLock.UpgradeToWriterLock(-1);

						try
						{
							// Checked again because upgrading to the writer lock can release the
							// reader lock briefly, letting another thread fill the field first.
							if (null == _wakeOnLanConfiguration)
							{
								_wakeOnLanConfiguration = new WakeOnLanConfiguration()
								{
									WakeOnLanEnabled =
										getSettingState(getWakeEnableSetting(), "Enable"),
									MagicPacketEnabled =
										getSettingState(getMagicPacketSetting(), "EnableWakeOnMagicPacketOnly")
								};
							}
						}
						finally
						{
							// Downgrading restores the reader lock, so the outer ReleaseReaderLock
							// stays balanced.
							_initConfigLock.DowngradeFromWriterLock(ref writerLockCookie);
						}
					}
				}
				finally
				{
					_initConfigLock.ReleaseReaderLock();
				}

				return _wakeOnLanConfiguration;
			}
		}

		/// <summary>
		/// Gets the MAC address in the canonical format xx-xx-xx-xx-xx-xx.
		/// </summary>
		public string MacAddress
		{
			get
			{
				if (null == _macAddress)
				{
					// PhysicalAddress.ToString gives bare hex digits, so "001122334455" becomes
					// "00-11-22-33-44-55"; a string of any other length, such as an empty one, is
					// cached unchanged.
					var macString = BaseInterface.GetPhysicalAddress().ToString();

					if (macString.Length == 12)
					{
						var builder = new StringBuilder();

						for (var i = 0; i < 6; ++i)
						{
							builder.Append(macString[i * 2]);
							builder.Append(macString[i * 2 + 1]);

							if (i != 5)
							{
								builder.Append("-");
							}
						}

						_macAddress = builder.ToString();
					}
					else
					{
						_macAddress = macString;
					}
				}

				return _macAddress;
			}
		}

		private string _macAddress;

		/// <summary>
		/// Unsupported when the WMI row is missing or the property is not a boolean; otherwise the
		/// boolean chooses Disabled or Enabled.
		/// </summary>
		private static ConfigurationState getSettingState(
			ManagementBaseObject setting,
			string propertyName)
		{
			if (null == setting)
			{
				return ConfigurationState.Unsupported;
			}

			var state = setting[propertyName] as bool?;

			if (!state.HasValue)
			{
				return ConfigurationState.Unsupported;
			}
			else
			{
				if (state.Value == false)
				{
					return ConfigurationState.Disabled;
				}
				else
				{
					return ConfigurationState.Enabled;
				}
			}
		}

		private ManagementObject getWakeEnableSetting()
		{
			// The searcher and its results hold WMI objects, released here; the row returned
			// stays usable.
			using (var searcher =
				new ManagementObjectSearcher(
					new ManagementScope("root/wmi"),
					new ObjectQuery("SELECT * FROM MSPower_DeviceWakeEnable")))
			using (var rows = searcher.Get())
			{
				foreach (var row in rows)
				{
					var instanceName = row["InstanceName"] as string;

					// InstanceName begins with the device ID, matched without regard to case; the
					// first matching row is returned and null when there is none.
					if (instanceName.StartsWith(DeviceID, StringComparison.InvariantCultureIgnoreCase))
					{
						return row as ManagementObject;
					}
				}
			}

			return null;
		}

		private ManagementObject getMagicPacketSetting()
		{
			using (var searcher =
				new ManagementObjectSearcher(
					new ManagementScope("root/wmi"),
					new ObjectQuery("SELECT * FROM MSNdis_DeviceWakeOnMagicPacketOnly")))
			using (var rows = searcher.Get())
			{
				foreach (var row in rows)
				{
					var instanceName = row["InstanceName"] as string;

					// Same matching as the wake-enable lookup, applied to the magic-packet-only
					// setting.
					if (instanceName.StartsWith(DeviceID, StringComparison.InvariantCultureIgnoreCase))
					{
						return row as ManagementObject;
					}
				}
			}

			return null;
		}
	}
}
