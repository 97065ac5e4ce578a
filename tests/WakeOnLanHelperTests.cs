using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using WakeOnLan;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Classes in one xUnit collection never run in parallel, so only one of them binds UDP port
	/// 40000 at a time.
	/// </summary>
	[Collection("Loopback packet")]
	public class WakeOnLanHelperTests
	{
		[Fact]
		public void ValidateMacAddressIgnoresSeparatorsAndNeedsTwelveHexDigits()
		{
			Assert.True(WakeOnLanHelper.ValidateMacAddress("00:11:22:aa:bb:cc"));
			Assert.True(WakeOnLanHelper.ValidateMacAddress("0011.22AA.BBCC"));
			Assert.False(WakeOnLanHelper.ValidateMacAddress("00-11-22-AA-BB"));
		}

		[Fact]
		public void WakeUpSendsSixFFBytesThenTheMacSixteenTimes()
		{
			// Tests.dll.config points the packet at this machine; never let it go to the broadcast address.
			Assert.Equal("127.0.0.1", ConfigurationManager.AppSettings["WakeOnLanAddress"]);

			var mac = new byte[] { 0x00, 0x11, 0x22, 0xAA, 0xBB, 0xCC };
			// Six 0xFF bytes followed by sixteen copies of the six-byte address, so the packet is
			// 6 + 16 × 6 = 102 bytes.
			var expected = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(b => b)).ToArray();

			using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 40000)))
			{
				// After 5000 ms without a packet, Receive throws instead of blocking the test.
				listener.Client.ReceiveTimeout = 5000;
				var sender = new IPEndPoint(IPAddress.Any, 0);

				WakeOnLanHelper.WakeUp("00:11:22:aa:bb:cc");
				Assert.Equal(expected, listener.Receive(ref sender));

				WakeOnLanHelper.WakeUp(new PhysicalAddress(mac));
				Assert.Equal(expected, listener.Receive(ref sender));
			}
		}

		[Fact]
		public void WakeUpRefusesAMacThatIsNotTwelveHexDigits()
		{
			Assert.Throws<ArgumentException>(() => WakeOnLanHelper.WakeUp("00-11-22-AA-BB"));
		}
	}
}
