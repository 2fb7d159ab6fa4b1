/*
 * Declares the contracts the host uses to drive independently loaded modules: file, directory and
 * storage-card scanning with progress callbacks and quarantine counts, device wiping,
 * per-interface monitoring switches and log sending, call and message blocking toggles, firewall
 * setup, an enable switch, and backup and restore. Six of the seven interfaces expose a read-only
 * Name.
 */
using System;

using ExtensionAPI;
using SoldeRia;
using SoldeRia.SecurityShield;

namespace Shared
{
	#region IModule
	public interface IAVModule
	{
		bool ScanCards { get; set; }
		bool ScanFiles { get; set; }
		void ReinitDB();
		void PauseCardScans(bool pause);
		void ScanDirectory(string path);
		void ScanFile(string path);
		void ScanStorageCards();
		string Name { get; }
		void AddTemporaryScanningExclusion(string filename, DateTime expiration);
		/// <summary>
		/// The id passed here is the one CancelScan takes and the one echoed back through every
		/// ScanEventCallback invocation, alongside the current path and percent complete.
		/// </summary>
		void StartScan(int id, String path, ScanEventCallback sec);
		void CancelScan(int id);
		int GetActiveThreatVirusCount();
		int GetQuarantineVirusCount();
		void ShowQuarantineUI();
	}

	public interface IWLModule
	{
		void WipeDevice();
	}

	public interface ISCModule 
	{
		string Name { get; }
		bool EmailEnabled { get; }
		bool SMSEnabled { get; }
		bool MMSEnabled { get; }
		bool VoiceEnabled { get; }
		bool PictureEnabled { get; }
		bool BrowserPicMonEnabled { get; }
		void SetInterfaceState(ControlInterfaces i, bool enable);
		void SendAppControlLog(LogTypes logType);
	}

	public interface IPGModule 
	{
		bool CallBlock { get; }
		bool MessageBlock { get; }
		bool ShortcodeBlock { get; }
		int  LoadLists();
		bool SetMessageBlock(bool enable);
		bool SetCallBlock(bool enable);
		bool SetShortcodeBlock(bool enable);
		string Name { get; }
	}

	public interface IFWModule
	{
		void SetFirewall();
		string Name { get; }
	}

	public interface IPMModule
	{
		string Name { get; }
		/// <summary>
		/// Write-only, so callers cannot read the current state back.
		/// </summary>
		bool Enable { set; }
	}

	public interface IBRModule
	{
		bool BackupData();
		bool RestoreData(string token);
		string Name { get; }
	}
	#endregion
}
