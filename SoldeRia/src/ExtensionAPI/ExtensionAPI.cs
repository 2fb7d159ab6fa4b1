using System;

namespace ExtensionAPI
{
	/// <summary>
	/// Commands that the launcher and the modules send to the service ("com:" + the value).
	/// The service and its clients share this one list; MaxEnum stays last.
	/// </summary>
	public enum Commands
	{
		doNothing,
		Init,
		Reinit,
		RevokeLicense,
		ReloadProfileFromFile,
		ReloadAVDatabase,
		ReloadFilterLists,
		ReloadSettings,
		PassPGEvent,
		SetFireWall,
		PauseScanning,
		ResumeScanning,
		ResumeScheduledCommand,
		refreshProfile,
		refreshServerList,
		sh_get_profile,
		sh_get_settings,
		sh_reload_profile,
		sh_reload_modules,
		sh_download_licensed_images,
		SendEmailNow,
		CaptureGPS,
		DownloadLogs,
		CancelWipe,
		ResetPassword,
		ResetSD,
		SIMChangeStandardRuleChange,
		SIMChangeStandardRuleRevert,
		MaxEnum
	}

	/// <summary>
	/// Filters whose state the service reports ("status:" + the value).
	/// </summary>
	public enum Filters
	{
		AntiVirus,
		Calls,
		Messages
	}

	public enum RequestType
	{
	}

	/// <summary>
	/// Control modules, as flags that can be added together.
	/// </summary>
	[Flags]
	public enum ControlInterfaces
	{
		Email = 1,
		SMS = 2,
		MMS = 4,
		Voice = 8,
		Pictures = 16,
		BrowserPicMonitoring = 32
	}

	public enum LogTypes
	{
	}

	/// <summary>
	/// Status answers that are not a state of the filter.
	/// </summary>
	public enum Errors
	{
		FeatureOff = -1
	}

	public delegate void CallFeedBack(object sender, FeedbackArgs e);
}
