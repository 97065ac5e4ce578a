namespace DeSleeper.Library
{
	/// <summary>
	/// The cloud account whose wake-up requests are taken; kept in the user settings as XML.
	/// </summary>
	public class CloudSettings
	{
		public string UserID { get; set; }
	}
}
