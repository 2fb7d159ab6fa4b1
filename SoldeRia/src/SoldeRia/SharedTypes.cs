using System;

namespace SoldeRia
{
	/// <summary>
	/// Licence state of the device. Several names the parts use stand for one state.
	/// </summary>
	public enum LicenseStates
	{
		Unknown = 0,
		Valid,
		Ok = Valid,
		Licensed = Valid,
		NotRegistered,
		Unlicensed = NotRegistered,
		Expired,
		ErrorInvalidLicense
	}

	public delegate void FileDetectedEventHandler(object sender, ScanRequestEventArgs e);
	public delegate void LoggingDelegate(string text);

	namespace SecurityShield
	{
		/// <summary>
		/// Commands that the device management server triggers through window messages.
		/// </summary>
		public enum DMEventTypes
		{
			Empty,
			EnableAV,
			DisableAV,
			ScanDevice,
			ScanCard,
			UpdateProfile,
			UpdateAVDatabase,
			UpdateFWRules,
			UpdatePGRules,
			SendAppLog,
			SendContactLog,
			SendRealTimeLog,
			UpdateSystemSettings,
			UnlockedByPassword
		}

		public enum IPCNotifications
		{
			LockProfile,
			UnlockProfile
		}

		/// <summary>
		/// Firewall security level, stored in the profile as a number.
		/// </summary>
		public enum FirewallLevels
		{
			Off = 0,
			FARM_FWOFF = Off,
			Low = 1,
			High = 2
		}

		public delegate void DeviceManagementEventHandler(object sender, DMEventArgs e);
		public delegate void IPCNotificationEventHandler(object sender, IPCNotifyEventArgs e);
		public delegate void CommandDelegate(ExtensionAPI.Commands command);
	}
}
