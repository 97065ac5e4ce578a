using System;
using System.ComponentModel;

namespace DeSleeper.Library.PowerManagement
{
    #region DesktopPowerHelper enums
    // this is from http://msdn.microsoft.com/en-us/library/aa373177(VS.85).aspx
	public enum PowerAction : uint
	{
		/// <summary>No action.</summary>
		PowerActionNone		= 0x00000000,
		/// <summary>The system sleeps. System sleep features priority over hibernation.</summary>
		PowerActionSleep	= 0x00000002,
		/// <summary>Hibernate the system.</summary>
		PowerActionHibernate= 0x00000003,
		/// <summary>Shut down the system. If necessary, this parameter forces an unconditional shutdown.</summary>
		PowerActionShutdown	= 0x00000004,
		/// <summary>Shut down and restart the system.</summary>
		PowerActionShutdownReset = 0x00000005,
		/// <summary>Shut down and power off the system.</summary>
		PowerActionShutdownOff = 0x00000006,
		/// <summary>Warm ejection of the eject media during an eject operation.</summary>
		PowerActionWarmEject = 0x00000007,
	}

	/// <summary>
	/// Flag values are combined bitwise. ForceTriggerReset takes the high bit.
	/// </summary>
	[Flags]
	public enum PowerActionEventLevels : uint
	{
		/// <summary>The OS displays text in system notifications to indicate that the system is going to shut down.</summary>
		UserNotifyText = 0x00000001,
		/// <summary>The OS plays a sound to indicate that the system is going to shut down.</summary>
		UserNotifySound = 0x00000002,
		/// <summary>The OS executes a file to indicate that the system is going to shut down.</summary>
		UserNotifyExecutable = 0x00000004,
        /// <summary>The OS displays UI to indicate that the system is going to shut down.</summary>
		UserNotifyButton = 0x00000008,
		/// <summary>The OS forces a shutdown without user notification.</summary>
		UserNotifyShutdown = 0x00000010,
		/// <summary>Indicates that the OS should reset its idle timeout count.</summary>
		ForceTriggerReset = 0x80000000,
	}
	
	/// <summary>
	/// The low bits ask for behaviour and the high bits change how the transition runs; values can
	/// be combined.
	/// </summary>
	[Flags]
	public enum PowerActionFlags : uint
	{
		/// <summary>The OS queries the loaded applications for permission to initiate the power event.</summary>
		[Obsolete]
		QueryAllowed = 0x00000001,
		/// <summary>The OS displays a sound and a visual warning of the pending power event.</summary>
		UIAllowed = 0x00000002,
		/// <summary>The OS transitions the system state regardless of the response from applications to the event notification.</summary>
		[Obsolete]
		OverrideApplications = 0x00000004,
		/// <summary>The OS uses the lightest AC sleep state that can be supported even if an explicity sleep state was requested.</summary>
		LightestFirst = 0x10000000,
		/// <summary>The OS locks the console session during the transition from working to the low-power state.
		/// This parameter prompts the user for logon credentials upon wakeup. If the wakeup is not triggered by a Windows user,
		/// the lock will also occur immediately after wakeup, but before the return to the working state.</summary>
		/// <remarks>Lock occurs only if other criteria are met. For more information, see Session Lock during Power Transitions.</remarks>
		LockConsole = 0x20000000,
		/// <summary>The OS prevents any and all sources of wakeup from resuming the system from low-power state.
		/// This parameter is supported only if the system firmware supports wakeup disable.</summary>
		DisableWakes = 0x40000000,
		/// <summary>The power action flags take effect even if the system firmware cannot meet security requirements.
		/// Do not use this parameter in applications.</summary>
		Critical = 0x80000000
	}

	// this is from http://msdn.microsoft.com/en-us/library/aa373179(VS.85).aspx
	/// <summary>
	/// The action taken for a power event, with its flags and the notifications that go with it.
	/// </summary>
	public struct PowerActionPolicy
	{
		public PowerAction Action;
		public PowerActionFlags Flags;
		public PowerActionEventLevels EventCode;
	}

    // this is from http://msdn.microsoft.com/en-us/library/aa372708(VS.85).aspx
	/// <summary>
	/// Describes the power state the battery meter is displaying.
	/// </summary>
	[Flags]
	public enum GlobalPowerPolicyFlags : uint
	{
		/// <summary>
		/// The OS enables the display of the battery meter in the notification area of the taskbar (system tray).
		/// </summary>
		EnableSysTrayBatteryMeter = 0x00000001,
		/// <summary>
		/// The OS enables display of multiple battery meters for multibattery configurations.
		/// EnableSysTrayBatteryMeter must be selected for this flag to have any effect.
		/// </summary>
		EnableMultiBatteryDisplay = 0x00000002,
		/// <summary>
		/// The OS forces the user to specify a password before the computer performs a wake action or an automatic action.
		/// </summary>
		EnablePasswordAtLogon = 0x00000004,
		/// <summary>
		/// The OS enables wake timers and resumes the computer from standby or hibernate. 
		/// (Windows supports wake timers since Windows 2000.) 
		/// </summary>
		EnableWakeOnRing = 0x00000008,
		/// <summary>
		/// The OS dims the screen display. This setting can be configured in Video in Control Panel. 
		/// If this flag is set, VideoPowerDown and VideoPowerTimeout cannot be zero.
		/// </summary>
		EnableVideoDimDisplay = 0x00000010
	}
	#endregion
    #region VistaPowerHelper enums
	/// <summary>
	/// Determines the type of flags to use when performing a power operation.
	/// </summary>
	[Flags]
	internal enum POWER_DATA_ACCESSOR
	{
		/// <summary>Access AC power index setting</summary>
		ACCESS_AC_POWER_SETTING_INDEX = 0x00,
		/// <summary>Access DC power index setting</summary>
		ACCESS_DC_POWER_SETTING_INDEX = 0x01,
		/// <summary>Access scheme (power scheme data)</summary>
		ACCESS_SCHEME = 0x10,
		/// <summary>Access Subgroup (list of settings for a subgroup)</summary>
		ACCESS_SUBGROUP = 0x11,
		/// <summary>Access individual setting</summary>
		ACCESS_INDIVIDUAL_SETTING = 0x12,
		/// <summary>
		/// Values here are not single bits despite [Flags]. 0x13 overlaps 0x11 and 0x12, so test
		/// them for equality, never with HasFlag-style masks.
		/// </summary>
		ACCESS_ACTIVE_SCHEME = 0x13,
		ACCESS_CREATE_SCHEME = 0x14
	}
	
	/// <summary>
	/// Describes which power value an operation should work with.
	/// </summary>
	internal enum PowerValueType
	{
		/// <summary>The actual value on AC power</summary>
		AC = 0,
		/// <summary>The index value on AC power</summary>
		ACIndex = 1,
		/// <summary>The actual value on DC power</summary>
		DC = 2,
		/// <summary>The index value on DC power</summary>
		DCIndex = 3,
		/// <summary>The friendly name for the setting</summary>
		FriendlyName = 4,
		/// <summary>The description for the setting</summary>
		Description = 5
	}

	// this is from http://msdn.microsoft.com/en-us/library/aa373169(VS.85).aspx
	/// <summary>
	/// Describes the processor power setting for this computer system.
	/// </summary>
	public enum ProcessorPowerSettings
	{
		/// <summary>
		/// The processor does not perform any specific processing.
		/// </summary>
		None	= 0,
		/// <summary>
		/// Performance is maintained at 100 percent, regardless of the AC or
		/// battery power status.
		/// </summary>
		Constant= 1,
		/// <summary>
		/// Performance is degraded if the computer switches to battery power.
		/// </summary>
		Degrade	= 2,
		/// <summary>
		/// Performance is adaptive (the degree of degradation is specified though
		/// the processor throttle property).
		/// </summary>
		Adaptive= 3,
		// the names XPowerCfg uses: processor power management off, and adaptive throttling
		Disabled = None,
		EfficientCpuUsage = Adaptive
	}

	// this is from http://msdn.microsoft.com/en-us/library/aa373203(VS.85).aspx
	/// <summary>
	/// Describes the minimum system state in which the computer should enter
	/// when placing the system in a low-power state
	/// </summary>
	public enum SystemPowerState
	{
		/// <summary>
		/// No system power state.
		/// </summary>
		Unspecified	= 0,
		/// <summary>
		/// Full power, with user presence detected.
		/// </summary>
		Working		= 1,
		/// <summary>
		/// Some support for latency-sensitive, user-interactive activity.
		/// </summary>
		Sleeping1	= 2,
		/// <summary>
		/// Lowered clocks, extensive device inactivity, CPU maximum latency.
		/// </summary>
		Sleeping2	= 3,
		/// <summary>
		/// CPU context lost, system memory preserved.
		/// </summary>
		Sleeping3	= 4,
		/// <summary>
		/// System context, memory context preserved.
		/// </summary>
		Hibernate	= 5,
		/// <summary>
		/// Off state
		/// </summary>
		Shutdown	= 6,
		/// <summary>
		/// Not a valid system power state.
		/// </summary>
		Maximum		= 7
		
	}
	#endregion VistaPowerHelper enums
}
