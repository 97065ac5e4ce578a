using System;

namespace DeSleeper.Library.PowerManagement
{
	/// <summary>
	/// Introduces an object that defines a custom state of a computer's power control settings.
	/// </summary>
	public class PowerSettings
	{
		// these are the settings that Windows keeps track of
		/// <summary>
		/// Gets or sets the amout of time waiting to initiate a power action if the <see cref="IdleThreshold"/> is low.
		/// </summary>
		public TimeSpan IdleTimeout { get; set; }
		/// <summary>
		/// Gets or sets a percentage of CPU time that determines when the system is considered "idle."
		/// </summary>
		public Decimal IdleThreshold { get; set; }
		/// <summary>
		/// Gets or sets the processor power setting for this computer system.
		/// </summary>
		public ProcessorPowerSettings ProcessorPowerSettings { get; set; }
		/// <summary>
		/// Gets or sets a minimum acceptable system state when performing system ideling actions.
		/// </summary>
		public SystemPowerState SleepTargetState { get; set; }
		/// <summary>
		/// Gets or sets the index of the timeout value to use after the computer has been idle for a specified amount of time.
		/// </summary>
		public TimeSpan VideoTimeout { get; set; }
		/// <summary>
		/// Gets or sets the index of the system timeout value to use after the hard disk has been idle for a specified amount of time.
		/// </summary>
		public TimeSpan HardDriveTimeout { get; set; }
		// these settings are only supported in Vista
		public Boolean FavorFanOverThrottle { get; set; }
		/// <summary>
		/// Only meaningful on Vista; the processor throttle values are percentages.
		/// </summary>
		public Decimal ThrottleBeforeFan { get; set; }
		public Decimal ForcedThrottle { get; set; }
		/// <summary>
		/// The action taken for each hardware event.
		/// </summary>
		public PowerActionPolicy PowerButtonAction { get; set; }
		public PowerActionPolicy SleepButtonAction { get; set; }
		public PowerActionPolicy LidAction { get; set; }
	}
}
