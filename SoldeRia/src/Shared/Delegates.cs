using System;
using System.Windows.Forms;

using SoldeRia;

namespace Shared
{
	#region ModuleLoaderDelegate
	// used to hold the interface reference
	public delegate ModuleLoader ModuleLoaderAccessDelegate();

	/// <summary>
	/// delegate used to share the send command with each of the modules
	/// </summary>
	public delegate void SendCommandDelegate(ExtensionAPI.Commands command);	
	/// <summary>
	/// Modules implementing this get the shared send-command delegate assigned; the property is
	/// write-only, so a module must keep its own copy.
	/// </summary>
	public interface ICommandPasser
	{
		SendCommandDelegate CommandDelegate { set; }
	}
	#endregion

	#region BlockScan
	/// <summary>
	/// delegate to pause/restart the scanning of the storage cards
	/// enumartion of the storage card happens when a new card is inserted
	/// this becomes a problem when a card is inserted for sync and new files are being added
	/// to the file system by the sync operation and the filewatcher gets invalid event (Windows Mobile doesn't clean up its events in this situation)
	/// so we have to pause card scanning.
	/// </summary>
	public delegate void BlockScan(bool blockScans);
	#endregion

	#region RequestDelegate
	/// <summary>
	/// delegate used to pass to the Anti theft and Parental control modules
	/// them use the same signature
	/// </summary>
	public delegate void RequestDelegate(ExtensionAPI.RequestType type);
	#endregion

	#region RegisterDelegates
	/// <summary>
	/// Returns whether registration with the code and credentials succeeded.
	/// </summary>
	public delegate bool RegisterCode(String code, String username, String password);
	/// <summary>
	/// Same as RegisterCode with a PIN added in front.
	/// </summary>
	public delegate bool RegisterCodePin(String pin, String code, String username, String password);
	public delegate bool RenewPin(String pin);
	public delegate bool RegisterDevice(System.Collections.Hashtable table);
	#endregion

	#region VoidDelegate
	public delegate void VoidDelegate();
	#endregion

	#region ScanEventCallback
	/// <summary>
	/// Callback from a running scan; percentComplete is a float and the scan is identified by the
	/// scanId given to StartScan.
	/// </summary>
	public delegate void ScanEventCallback(int scanId, String currentPath, bool completed, float percentComplete);
	#endregion

	#region StartScanDelegate
	/// <summary>
	/// Signature matches IAVModule.StartScan, so that method can be passed where this delegate is
	/// expected.
	/// </summary>
	public delegate void StartScanDelegate(int scanId, string path, ScanEventCallback sec);
	#endregion

	#region SuccessDelegate
	public delegate void SuccessDelegate(bool success);
	#endregion

	#region UpdateCompletionDelegate
	/// <summary>
	/// Reports the licence state reached once an update finishes.
	/// </summary>
	public delegate void UpdateCompletionDelegate(LicenseStates state);
	#endregion

	#region delegate void UpdateResultCompleteDelegate(SoldeRia.SecurityShield.UpdateResult result)
	public delegate void UpdateResultCompleteDelegate(SoldeRia.SecurityShield.UpdateResult result);
	#endregion

	#region BoolDelegate
	public delegate void BoolDelegate(bool affirmative);
	#endregion

	#region ShowFormDelegate
	public delegate void ShowFormDelegate();
	#endregion

	#region SetStatus
	/// <summary>
	/// Takes the requested status and returns a bool result to the caller.
	/// </summary>
	public delegate bool SetStatus(bool status);
	#endregion

	#region GetStatus
	public delegate bool GetStatus();
	#endregion
}
