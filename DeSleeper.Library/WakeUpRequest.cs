namespace DeSleeper.Library
{
	/// <summary>
	/// A wake-up request left in the cloud account: the host to wake and, if known, its hardware
	/// address.
	/// </summary>
	public class WakeUpRequest
	{
		public string HostName { get; set; }

		/// <summary>
		/// Null when the request names the host only.
		/// </summary>
		public string MacAddress { get; set; }
	}
}
