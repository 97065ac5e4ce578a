/*
 * Runs the actions the parser chose, in a fixed order: apply power limits, enable Wake-on-LAN,
 * list schemes, query a scheme, then report Wake-on-LAN. Because applying comes before querying, a
 * query shows the scheme just changed. Power settings go through PowerScheme, and network cards
 * through WakeOnLanNetworkInterface.
 */
using System;
using System.Globalization;
using System.Linq;
using DeSleeper.Library.PowerManagement;
using DeSleeper.XPowerCfg.Properties;
using WakeOnLan;

namespace DeSleeper.XPowerCfg
{
	internal class Program
	{
		private static void Main(string[] args)
		{
			var parser = new ArgumentParser(args);
			// Same rule as the parser's: only an explicit false skips applying settings.
			if (parser.ShouldCreate == null || parser.ShouldCreate.Value)
			{
				applySettings(parser);
			}
			if (parser.EnableWakeOnLan)
			{
				enableWakeOnLan();
			}

			if (parser.ShouldList)
			{
				Console.WriteLine();
				foreach (var scheme in PowerScheme.GetPowerSchemes())
				{
					writeSchemeHeadline(scheme);
				}
			}

			if (parser.ShouldQuery)
			{
				performQuery(parser.QueryScheme);
			}

			if (parser.ShouldQueryWakeOnLan)
			{
				performEnableWakeOnLanQuery();
			}
		}

		private static void performEnableWakeOnLanQuery()
		{
			foreach (var nic in WakeOnLanNetworkInterface.GetAllRelevantInterfaces())
			{
				Console.WriteLine();
				Console.WriteLine("{0}:", nic.BaseInterface.Description);
				Console.WriteLine();
				Console.WriteLine("   Wake-On-Lan enabled         : {0}", nic.WakeOnLanConfiguration.WakeOnLanEnabled);
				Console.WriteLine("   Wake only for magic packets : {0}", nic.WakeOnLanConfiguration.MagicPacketEnabled);
			}
		}

		/// <summary>
		/// The identifier is tried in order as a GUID, then as a scheme index, then as a name
		/// compared case-insensitively; an empty identifier means the active scheme.
		/// SingleOrDefault throws if two schemes match, for example two sharing a name.
		/// </summary>
		private static void performQuery(string schemeIdentifier)
		{
			PowerScheme schemeToQuery;
			if (string.IsNullOrEmpty(schemeIdentifier))
			{
				schemeToQuery = PowerScheme.GetCurrent();
			}
			else
			{
				Guid schemeGuid;
				int schemeIndex;

				if (tryParseGuid(schemeIdentifier, out schemeGuid))
				{
					schemeToQuery = PowerScheme.GetPowerSchemes()
						.SingleOrDefault(scheme => scheme.Guid == schemeGuid);
				}
				else if (int.TryParse(schemeIdentifier, out schemeIndex))
				{
					schemeToQuery = PowerScheme.GetPowerSchemes()
						.SingleOrDefault(scheme => scheme.Index == schemeIndex);
				}
				else
				{
					schemeToQuery = PowerScheme.GetPowerSchemes()
						.SingleOrDefault(scheme => string.Equals(scheme.Name, schemeIdentifier, StringComparison.CurrentCultureIgnoreCase));
				}
			}

			if(schemeToQuery == null)
			{
				Console.WriteLine("Scheme '{0}' does not exist.", schemeIdentifier);
				return;
			}

			Console.WriteLine();
			writeSchemeHeadline(schemeToQuery);
			Console.WriteLine("                                      AC              DC");
			Console.WriteLine("Processor Power Setting State: {0, 15} {1,15}",
				schemeToQuery.ACSettings.ProcessorPowerSettings, schemeToQuery.DCSettings.ProcessorPowerSettings);
			Console.WriteLine("Monitor Timeout              : {0, 15} {1,15}",
				schemeToQuery.ACSettings.VideoTimeout, schemeToQuery.DCSettings.VideoTimeout);
			Console.WriteLine("Hard Disk Timeout            : {0, 15} {1,15}",
				schemeToQuery.ACSettings.HardDriveTimeout, schemeToQuery.DCSettings.HardDriveTimeout);
			Console.WriteLine("Standby Timeout              : {0, 15} {1,15}",
				schemeToQuery.ACSettings.IdleTimeout, schemeToQuery.DCSettings.IdleTimeout);
		}

		private static void writeSchemeHeadline(PowerScheme scheme)
		{
			// The index goes in brackets and '*' marks the active scheme, then the GUID and name,
			// with the description on its own line.
			Console.WriteLine("[{3}]{4}Scheme GUID: {0}, ({1})\n{2}\n",
				scheme.Guid, scheme.Name, scheme.Description.TrimEnd(), scheme.Index,
					scheme.Equals(PowerScheme.GetCurrent()) ? "*" : " ");
		}

		/// <summary>
		/// The Guid constructor throws on text that is not a GUID; both exceptions map to false, so
		/// "2" falls through to the index lookup.
		/// </summary>
		private static bool tryParseGuid(string input, out Guid guid)
		{
			try
			{
				guid = new Guid(input);
				return true;
			}
			catch (FormatException)
			{
				guid = Guid.Empty;
				return false;
			}
			catch(OverflowException)
			{
				guid = Guid.Empty;
				return false;
			}
		}

		private const string NEWSCHEMENAME = "Optimized Power Scheme";

		private static void applySettings(ArgumentParser parsedArguments)
		{
			var scheme = PowerScheme.GetCurrent();
			// If no scheme has this name, the active scheme is copied under it; otherwise the
			// active scheme itself is changed.
			if (!PowerScheme.GetPowerSchemes().Any(existingScheme =>
					string.Equals(existingScheme.Name, NEWSCHEMENAME, StringComparison.InvariantCultureIgnoreCase)))
			{
				scheme = scheme.Duplicate(NEWSCHEMENAME,
					string.Format(CultureInfo.CurrentUICulture, "A optimized version of '{0}' created by XPowerCfg.", scheme.Name));
			}
			applySettings(scheme.ACSettings,
				parsedArguments.MaximumIdleTimeout.Ac,
				parsedArguments.MaximumVideoTimeout.Ac,
				parsedArguments.MaximumHardDriveTimeout.Ac);
			applySettings(scheme.DCSettings,
				parsedArguments.MaximumIdleTimeout.Dc,
				parsedArguments.MaximumVideoTimeout.Dc,
				parsedArguments.MaximumHardDriveTimeout.Dc);
			// The scheme is saved with Update and then made active.
			scheme.Update();
			PowerScheme.SetCurrent(scheme);
		}

		private static void enableWakeOnLan()
		{
			// Only cards with Wake-on-LAN or magic-packet wake disabled are changed.
			foreach(var nic in WakeOnLanNetworkInterface.GetAllRelevantInterfaces()
				.Where(intf => intf.WakeOnLanConfiguration.WakeOnLanEnabled == ConfigurationState.Disabled
					|| intf.WakeOnLanConfiguration.MagicPacketEnabled == ConfigurationState.Disabled))
			{
				nic.EnableWakeOnLan();
			}
		}

		/// <summary>
		/// Limits only ever shorten timeouts: with a 15 min standby limit, 30 min becomes 15, 10
		/// min stays 10, and 0 (no timeout) becomes 15. A zero limit leaves that setting alone, and
		/// a disabled processor power setting is switched to efficient CPU usage.
		/// </summary>
		private static void applySettings(PowerSettings settings,
			TimeSpan maximumIdleTimeout, TimeSpan maximumVideoTimeout, TimeSpan maximumHardDriveTimeout)
		{
			if (settings.ProcessorPowerSettings == ProcessorPowerSettings.Disabled)
			{
				settings.ProcessorPowerSettings = ProcessorPowerSettings.EfficientCpuUsage;
			}
			if (maximumIdleTimeout != TimeSpan.Zero)
			{
				if (settings.IdleTimeout == TimeSpan.Zero
					|| settings.IdleTimeout > maximumIdleTimeout)
				{
					settings.IdleTimeout = maximumIdleTimeout;
				}
			}
			if (maximumVideoTimeout != TimeSpan.Zero)
			{
				if (settings.VideoTimeout == TimeSpan.Zero
					|| settings.VideoTimeout > maximumVideoTimeout)
				{
					settings.VideoTimeout = maximumVideoTimeout;
				}
			}
			if (maximumHardDriveTimeout != TimeSpan.Zero)
			{
				if (settings.HardDriveTimeout == TimeSpan.Zero
					|| settings.HardDriveTimeout > maximumHardDriveTimeout)
				{
					settings.HardDriveTimeout = maximumHardDriveTimeout;
				}
			}
		}
	}
}
