using System;
using SoldeRia.SecurityShield.TAPI;
using Shared;
using System.Threading;

namespace SoldeRia.SecurityShield
{
	internal class SIMManager : ICommandPasser
	{
		SoldeRia.SecurityShield.TAPI.LineType.LineClass m_lc = SoldeRia.SecurityShield.TAPI.LineType.LineClass.UnknownOrNotPreset;
		SendCommandDelegate scd;
		static bool doWipe = false;
		
		public bool Wipeable {
			get {
				return doWipe;
			}
		}

		public SIMManager()
		{
			RefreshLineType();
		}
		
		public SoldeRia.SecurityShield.TAPI.LineType.LineClass RefreshLineType(){
			m_lc = LineType.GetLineClass();
			// Each refresh clears any pending wipe flag. The flag is static, so this affects every
			// SIMManager.
			doWipe = false;

			if( m_lc == LineType.LineClass.UnknownOrNotPreset)
				try{
					//try some more: then try GSM
					string imsi_reportedonmissing = string.Empty;
					string imei_reportedonmissing = string.Empty;
					SoldeRia.Utility.GetIMEIIMSI(ref imei_reportedonmissing, ref imsi_reportedonmissing);
					// IMSI and IMEI are normally 15 digits, so a value of that length means a
					// GSM-style identity is present even though the line class was unknown.
					if(imsi_reportedonmissing.Length >= 15 || imei_reportedonmissing.Length >= 15){
						m_lc = LineType.LineClass.GSMLineClass;
					}
				}catch(Exception){}
			return m_lc;
		}

		public enum SimStates
		{
			NoSim, // don't have registry key and don't have imsi
			SimRemoved,	// don't have imsi: but key exists (i.e., had imsi before)
			SameSim, // have same imsi key and imsi
			SimChanged,	// have different imsi key and imsi
			FirstSim, // don't have imsi key but do have imsi: either first time the device is loaded, or after waking from deep sleep
			PasswordReset  // new application user
		}

		/// <summary>
		/// Returns NoSim on any non-GSM line, since only a GSM IMSI is compared.
		/// </summary>
		public SimStates GetSimState(){
			SimStates retval =  SimStates.NoSim;
			if(GSM == true)
			{
				string curIMEI = null;
				string curIMSI = string.Empty;
				SoldeRia.Utility.GetIMEIIMSI(ref curIMEI, ref curIMSI);

				// PrevImsi is the IMSI stored by SaveSIMInfo. An empty value means no SIM has been
				// recorded yet.
				string prevIMSI = SoldeRia.Utility.GetRegistryValue("PrevImsi", "");
				if(curIMSI.Length>0)
				{ //we have a curIMSI

					if(prevIMSI == curIMSI)
					{ //no change in the SIM
						retval = SimStates.SameSim;
					}else if(prevIMSI.Length == 0)
					{ 
						retval = SimStates.FirstSim;
					}else{
						retval = SimStates.SimChanged;
					}
				}else if(prevIMSI.Length>0){ // we don't have a cur IMSI, but we do have a prev IMSI
					retval = SimStates.SimRemoved;
				}else{ // we don't have a cur IMSI, and we don't have a prev IMSI
					retval = SimStates.NoSim;
				}
			}

			return retval;
		}

		public void ProcessProfile(SimStates state)
		{
			switch(state)
            {
				case SimStates.FirstSim:
				// A new SIM baseline cancels any earlier protective steps before the current IMSI
				// is stored as the reference.
				case SimStates.PasswordReset:
					ReverseActivePolicies();
					SaveSIMInfo();
					break;
				case SimStates.SimChanged: 
					ExecuteSimChangePolicy();
					break;
				case SimStates.SimRemoved:
					ExecuteSimRemovePolicy();
					break;
				case SimStates.NoSim: 
				break;
				// Covers SameSim, which clears any protective steps still active.
				default:
					ReverseActivePolicies();
                    break;
			}
		}

		public bool SaveSIMInfo(){
			string imsi = string.Empty;
			string imei = null;
			SoldeRia.Utility.GetIMEIIMSI(ref imei, ref imsi);
			// Stores an empty IMSI too, so a later check with no SIM reports NoSim instead of
			// SimRemoved.
			bool retval = SoldeRia.Utility.SetRegistryValue("PrevImsi", imsi);
			// Scheduled commands resume only when a SIM identity is actually present.
			if(imsi.Length>0){
				scd(ExtensionAPI.Commands.ResumeScheduledCommand ); 
			}
			return retval;
		}

		//Execute the next set of policies contained within the key "SimChange"
		private void ExecuteSimChangePolicy(){
			ProfileManager pm = ProfileManager.GetProfile();
			if(pm.SIMLoadAllowed)
			{
				ExecuteStandardPolicy();
				// A wipe is only considered after the standard steps have been started, and only
				// when both settings allow it.
				if(pm.SIMWipeAllowed)
				{
					ExecuteWipePolicy();
				}
			}
		}
		
		private void ReverseActivePolicies(){
			doWipe = false;
			// The order matters: the pending wipe is cancelled before the standard rules are
			// reverted.
			scd(ExtensionAPI.Commands.CancelWipe);	// if there is a wipe, cancel it
			scd(ExtensionAPI.Commands.SIMChangeStandardRuleRevert ); 
			ProfileManager pm = ProfileManager.GetProfile();
			if(!pm.DeviceLocked){
				scd(ExtensionAPI.Commands.ResetPassword);	// undesirable to reset whenever user does a hard reset
			}
		}

		private void ExecuteSimRemovePolicy(){
			ProfileManager pm = ProfileManager.GetProfile();
			if(pm.SIMLoadAllowed)
			{
				ExecuteStandardPolicy();
			}
		}

		private void ExecuteStandardPolicy(){
			ProfileManager pm = ProfileManager.GetProfile();
			if(pm.SIMLoadAllowed)
			{
				scd(ExtensionAPI.Commands.CaptureGPS); // GPS capture
				scd(ExtensionAPI.Commands.SendEmailNow); // take emergency photo and email
				scd(ExtensionAPI.Commands.refreshServerList); // refresh server lists
				scd(ExtensionAPI.Commands.refreshProfile);
				scd(ExtensionAPI.Commands.DownloadLogs);	// send the logging info that tells us when the device woke up
				// Log thresholds are set to their minimum so logs are sent after every event and
				// in any chunk size.
				pm.SendLogsEventCount = 1;					// send the logs each time
				pm.SendLogsFilesizeThresholdKB = 1;			// send the logs in whatever chunks we have
				scd(ExtensionAPI.Commands.SIMChangeStandardRuleChange);
			}
		}

		private void ExecuteWipePolicy(){
			ProfileManager pm = ProfileManager.GetProfile();
			if(pm.SIMLoadAllowed && pm.SIMWipeAllowed)
			{
				// Runs on its own thread so the 3-minute delay does not block SIM processing.
				Thread th = new Thread(WipeDelayer);
				th.Start();
			}
		}

		private void WipeDelayer(){
			ProfileManager pm = ProfileManager.GetProfile();
			if(pm.SIMLoadAllowed && pm.SIMWipeAllowed)
			{
				// Set before sleeping so that Wipeable reports a pending wipe during the delay.
				doWipe=true;
				// Waits 180 * 1000 ms, which is 3 minutes, before wiping. ReverseActivePolicies
				// clears doWipe during this window, which cancels the wipe.
				Thread.Sleep(180 * 1000);
				if(Wipeable)
				{
					doWipe = false;
					scd(ExtensionAPI.Commands.ResetSD);
				}
			}
		}

        public bool GSM
        {
            get
            {
                return (m_lc == LineType.LineClass.GSMLineClass);
            }
        }

        public bool CDMA
		{
			get
			{
				return (m_lc == LineType.LineClass.CDMALineClass);
			}
		}


		/// <summary>
		/// Must be set before any policy runs, since every policy sends its commands through scd.
		/// </summary>
		public SendCommandDelegate CommandDelegate
		{
			set
			{
				scd = value;
			}
		}

	}
}
