using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.Serialization;
using DeSleeper.Library;
using DeSleeper.Service;
using DeSleeper.Service.Model;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Listens where WakeOnLanHelper sends (WakeOnLanAddress 127.0.0.1, UDP 40000) and knows the
	/// service's settings and an address on a local subnet.
	/// </summary>
	static class Loopback
	{
		public static UdpClient Listen()
		{
			// The 3000 ms timeout bounds how long Receive waits, so a test that expects no packet
			// ends after three seconds.
			return new UdpClient(new IPEndPoint(IPAddress.Loopback, 40000)) { Client = { ReceiveTimeout = 3000 } };
		}

		/// <summary>
		/// The hardware address in the magic packet, or null when none arrives.
		/// </summary>
		public static PhysicalAddress Receive(UdpClient listener)
		{
			try
			{
				var remote = new IPEndPoint(IPAddress.Any, 0);
				// A magic packet starts with six 0xFF bytes, so bytes 6 to 11 are the first copy
				// of the hardware address. A timeout surfaces as SocketException and is reported
				// as null.
				return new PhysicalAddress(listener.Receive(ref remote).Skip(6).Take(6).ToArray());
			}
			catch (SocketException)
			{
				return null;
			}
		}

		public static ApplicationSettingsBase Settings
		{
			get { return (ApplicationSettingsBase)typeof(TargetCache).Assembly.GetType("DeSleeper.Service.Properties.Settings").GetProperty("Default").GetValue(null, null); }
		}

		/// <summary>
		/// This machine's address on an interface that is up, so a host registered there counts
		/// as on a local subnet.
		/// </summary>
		public static IPAddress LocalSubnetAddress()
		{
			// First throws InvalidOperationException when no interface that is up has an IPv4
			// address with a mask.
			return NetworkInterface.GetAllNetworkInterfaces()
				.Where(intf => intf.OperationalStatus == OperationalStatus.Up)
				.SelectMany(intf => intf.GetIPProperties().UnicastAddresses)
				.First(address => address.Address.AddressFamily == AddressFamily.InterNetwork && address.IPv4Mask != null)
				.Address;
		}
	}

	[Collection("Loopback packet")]
	public class TargetCacheTests
	{
		[Fact]
		public void AddedAndUpdatedHostIsReadBackFromItsXml()
		{
			TargetCache.Instance.AddHostInfo("saved-host", IPAddress.Parse("10.0.0.5"), "00-11-22-33-44-55", IPAddress.Parse("255.255.255.0"));
			// A second add under the same name replaces the entry, so the later address, MAC and
			// mask are what is read back.
			TargetCache.Instance.AddHostInfo("saved-host", IPAddress.Parse("10.0.0.6"), "00-11-22-33-44-66", IPAddress.Parse("255.255.0.0"));

			var serializer = new XmlSerializer(typeof(TargetCache));
			var xml = new StringWriter();
			serializer.Serialize(xml, TargetCache.Instance);
			var read = (TargetCache)serializer.Deserialize(new StringReader(xml.ToString()));
			Assert.Equal(TargetCache.Instance, read);
			HostInfo info;
			Assert.True(read.TryGetValue("saved-host", true, out info));
			Assert.Equal(new HostInfo { Current = IPAddress.Parse("10.0.0.6"), MacAddress = PhysicalAddress.Parse("00-11-22-33-44-66"), Subnet = IPAddress.Parse("255.255.0.0") }, info);
		}

		[Fact]
		public void RegisteredHostOnLocalSubnetIsWokenOnLoopback()
		{
			// The host sits at this machine's own address, so it counts as local and its packet is
			// expected on the loopback listener.
			TargetCache.Instance.AddHostInfo("near-host", Loopback.LocalSubnetAddress(), "02-00-00-00-00-01", IPAddress.Parse("255.255.255.0"));
			using (var listener = Loopback.Listen())
			{
				TargetCache.Instance.WakeUpRegisteredHost("near-host");
				Assert.Equal(PhysicalAddress.Parse("02-00-00-00-00-01"), Loopback.Receive(listener));
			}
		}

		[Fact]
		public void UnregisteredHostIsRefusedOrResolvedThroughArpAndCached()
		{
			// localhost resolves from the hosts file, so no name query leaves this machine.
			var table = Path.GetTempFileName();
			File.WriteAllText(table, "IP address       HW type     Flags       HW address            Mask     Device\n" +
			                         "127.0.0.1        0x1         0x2         02:00:00:00:00:07     *        lo\n");
			Environment.SetEnvironmentVariable("IPHLPAPI_ARP_TABLE", table);
			try
			{
				var cache = new TargetCache { WakeUpUnregisteredDestinations = false };
				Assert.Throws<InvalidOperationException>(() => cache.WakeUpRegisteredHost("localhost"));

				cache.WakeUpUnregisteredDestinations = true;
				cache.WakeUpRegisteredHost("localhost");
				HostInfo info;
				Assert.True(cache.TryGetValue("localhost", true, out info));
				Assert.Equal(PhysicalAddress.Parse("02-00-00-00-00-07"), info.MacAddress);
			}
			finally
			{
				// The variable is cleared in finally, so no later test reads the fake table, even
				// after a failed assertion.
				Environment.SetEnvironmentVariable("IPHLPAPI_ARP_TABLE", null);
				File.Delete(table);
			}
		}
	}

	public class ConfigurationBuilderTests
	{
		[Fact]
		public void WritesWakeUpAndRegisterServicesIntoTheConfig()
		{
			var file = Path.GetTempFileName();
			File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration />");
			var map = new ExeConfigurationFileMap { ExeConfigFilename = file };
			var builder = new ConfigurationBuilder(ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None));
			builder.SetupWakeUpService(new Uri("http://127.0.0.1:8731/"));
			builder.SetupPeerService(new Uri("net.p2p://WakeOnLanProxyMesh/"));
			builder.Save();

			var written = File.ReadAllText(file);
			Assert.Contains("name=\"DeSleeper.Service.WakeUpService\"", written);
			Assert.Contains("baseAddress=\"http://127.0.0.1:8731/WakeUpService\"", written);
			Assert.Contains("name=\"" + ConfigurationBuilder.PeerClientEndpointName + "\"", written);
			// Opening the file again checks that Save wrote the register service to disk, not just
			// to the in-memory configuration.
			Assert.True(new ConfigurationBuilder(ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None)).IsRegisterServiceConfigured());
			File.Delete(file);
		}

		[Fact]
		public void RegisterServiceWithoutAnAddressGoesOnTheDefaultMesh()
		{
			var file = Path.GetTempFileName();
			File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration />");
			var builder = new ConfigurationBuilder(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None));
			builder.SetupPeerService(null);
			builder.Save();

			// A null address falls back to the net.p2p mesh address with RegisterService appended.
			Assert.Contains("baseAddress=\"net.p2p://wakeonlanproxymesh/RegisterService\"", File.ReadAllText(file));
			File.Delete(file);
		}
	}

	[Collection("Loopback packet")]
	public class ProxyRegisterTests
	{
		[Fact]
		public void KnownPeerIsUpdatedAndNotAnswered()
		{
			TargetCache.Instance.AddHostInfo("mesh-peer", IPAddress.Parse("10.0.0.7"), "02-00-00-00-00-05", IPAddress.Parse("255.255.255.0"));

			// Outside a call there is no callback channel, so an answer would throw.
			new ProxyRegister().RegisterForSubnet("mesh-peer", IPAddress.Parse("10.0.0.8"), IPAddress.Parse("255.255.255.0"), "02-00-00-00-00-05");
			HostInfo info;
			Assert.True(TargetCache.Instance.TryGetValue("mesh-peer", true, out info));
			Assert.Equal(IPAddress.Parse("10.0.0.8"), info.Current);
		}
	}

	/// <summary>
	/// Requests go into the cloud stand-in's folder for the account (appSettings CloudFolder).
	/// </summary>
	[Collection("Loopback packet")]
	public class CloudWakeUpRequestTests
	{
		/// <summary>
		/// A fresh account name for each run gives a folder that holds no files from earlier runs.
		/// </summary>
		static readonly string _account = "tests-" + Guid.NewGuid().ToString("N");
		/// <summary>
		/// Runs once for the class: it sets the account in the service settings and calls
		/// RegisterWithLiveMesh before the first request is written, then returns the account's
		/// folder, which is the same path CloudAccount builds.
		/// </summary>
		static readonly Lazy<string> _folder = new Lazy<string>(() =>
		{
			Loopback.Settings["CloudSettings"] = new CloudSettings { UserID = _account };
			ProxyRegister.RegisterWithLiveMesh();
			return Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["CloudFolder"]), _account);
		});

		static PhysicalAddress request(string text)
		{
			using (var listener = Loopback.Listen())
			{
				var file = Path.Combine(_folder.Value, Guid.NewGuid().ToString("N"));
				// The request is written beside the folder and then moved in, so it never appears
				// in the folder half written. CloudAccount reads and deletes whatever it finds
				// there.
				File.WriteAllText(_folder.Value + ".tmp", text);
				File.Move(_folder.Value + ".tmp", file);
				var mac = Loopback.Receive(listener);
				// CloudAccount deletes each file it takes, so a missing file shows the request was
				// taken, whether or not a packet came.
				Assert.False(File.Exists(file));
				return mac;
			}
		}

		[Fact]
		public void RequestForCachedHostWakesIt()
		{
			TargetCache.Instance.AddHostInfo("cloud-host", Loopback.LocalSubnetAddress(), "02-00-00-00-00-02", IPAddress.Parse("255.255.255.0"));
			Assert.Equal(PhysicalAddress.Parse("02-00-00-00-00-02"), request("cloud-host\n"));
		}

		[Fact]
		public void RequestForUnknownHostIsDropped()
		{
			// An unknown host gets no packet, so Receive times out and returns null.
			Assert.Null(request("unknown-host\n"));
		}

		[Fact]
		public void RequestWithMacForCachedHostWakesThatMac()
		{
			TargetCache.Instance.AddHostInfo("cloud-host-2", IPAddress.Parse("198.51.100.9"), "02-00-00-00-00-03", IPAddress.Parse("255.255.255.0"));
			// The cached MAC ends in 03, but the request names 02:00:00:00:00:04, and that is the
			// address expected in the packet.
			Assert.Equal(PhysicalAddress.Parse("02-00-00-00-00-04"), request("cloud-host-2\n02:00:00:00:00:04\n"));
		}
	}
}
