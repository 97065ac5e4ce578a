/*
 * Sends a Wake-on-LAN magic packet: a MAC given as text, as a PhysicalAddress or as bytes is
 * reduced to six bytes and sent as one UDP datagram of six 0xFF bytes followed by sixteen copies
 * of the address. The destination address comes from application configuration, or is the limited
 * broadcast address when that setting is absent.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace WakeOnLan
{
	public static class WakeOnLanHelper
	{
		const int _macSize = 6;

		const int _recordSize = _macSize;

		const int _macRepetitionCount = 16;

		public static void WakeUp(string mac)
		{
			WakeUp(Mac2Byte(mac));
		}

		public static void WakeUp(PhysicalAddress mac)
		{
			WakeUp(mac.GetAddressBytes());
		}

		public static void WakeUp(byte[] mac)
		{
			using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			{
				// appSettings key WakeOnLanAddress of the running program's .config; broadcast when unset.
				IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["WakeOnLanAddress"] ?? IPAddress.Broadcast.ToString()), 40000);

				// A socket may connect to the broadcast address only with SO_BROADCAST set.
				socket.EnableBroadcast = true;
				socket.Connect(endPoint);

				// 6 + 16 * 6 = 102 bytes: one leading record of 0xFF, then sixteen records each
				// holding the MAC.
				byte[] buffer = new byte[_recordSize + (_macRepetitionCount * _recordSize)];

				for (int i = 0; i < _recordSize; i++)
				{
					buffer[i] = 0xFF;
				}

				// Starts at 1 because record 0 is the 0xFF header; copy i lands at offset i * 6,
				// so the last copy fills bytes 96 to 101. The array must have at least six bytes,
				// and only the first six are used.
				for (int i = 1; i <= _macRepetitionCount; i++)
				{
					Array.Copy(mac, 0, buffer, i * _recordSize, _macSize);
				}

				socket.Send(buffer);
			}
		}

		public static bool ValidateMacAddress(string macAddress)
		{
			// Separators of any kind are dropped, so "00-11-22-33-44-55", "00:11:22:33:44:55" and
			// "001122334455" all pass with 12 digits.
			var destination = Regex.Replace(macAddress, "[^0-9A-Fa-f]", "");

			return destination.Length == _macSize * 2;
		}

		private static byte[] Mac2Byte(string macAddress)
		{
			var destination = Regex.Replace(macAddress, "[^0-9A-Fa-f]", "");

			if (!ValidateMacAddress(macAddress))
				throw new ArgumentException("Mac Adress must be " + (2 * _macSize) + " digits of 0-9, A-F, a-f characters in length.");

			var mac = new byte[_macSize];

			// Each pair of hex digits is one byte, for example "A1" gives 161.
			for (var i = 0; i < mac.Length; i++)
				mac[i] = byte.Parse(destination.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);

			return mac;
		}

	}
}
