using System;
using System.IO;
using Shared;
using SoldeRia.SecurityShield;

namespace SoldeRia.FW
{
	/// <summary>
	/// Summary description for FWModule.
	/// </summary>
	public class FWModule : IFWModule, ICommandPasser
	{
		private const string logPath = "logs\\";

		private SendCommandDelegate m_comDel;

		public FWModule()
		{
        }
		
		private int oldFWSettings = -1;

		/// <summary>
		/// Loads the driver on the first call, reloads the rules from file, and applies the
		/// profile's level. Without a valid licence, or with loading not allowed, the level is
		/// Allow (off).
		/// </summary>
		public void SetFirewall()
		{
			ProfileManager profile = ProfileManager.GetProfile();
			int firewallLevel = (int)profile.FWLevel;
			if (profile.GetLicenseState() != LicenseStates.Ok)
			{
				// User is without a valid access pass, so zero out the firewall and leave.
				firewallLevel = (int)FIREWALL_SETTING.Allow;//we don't applay rules, and if any logging is off, we will not log
			}
			else if (!profile.FWLoadAllowed)
			{
				// The configuration has said no to firewall (probably XScale)
				firewallLevel = (int)FIREWALL_SETTING.Allow;//we don't applay rules, and if any logging is off, we will not log
			}
			// if not already loaded load it
            if (oldFWSettings == -1)
            {
			    // oldFWSettings is -1 only before the first call, so the driver is activated once
			    // per module instance.
			    ManagedFWAPI.ActivateDeviceEx("\\Drivers\\BuiltIn\\FW6", IntPtr.Zero, 0, IntPtr.Zero); 
            }

            FwRuleController.LoadFirewallRulesFromFile(FileManagement.GetAbsolutePath("smfwrules"));

			// The level last written to the registry, used to log only real mode changes.
			oldFWSettings = Utility.GetRegistryValue("FWState", 0);

			// Apply the new settings
			bool result = false;
			String modeString = String.Empty;
			switch (firewallLevel)
			{
				case (int)FIREWALL_SETTING.Low:
					result = ManagedFWAPI.SetLow();
					modeString = "Low";
					break;

				case (int)FIREWALL_SETTING.High:
					result = ManagedFWAPI.SetHigh();
					modeString = "High";
					break;

				case (int)FIREWALL_SETTING.Allow:
				default:
					result = ManagedFWAPI.SetOff();
					modeString = "Off";
					break;
			}

			// If applying the level fails, the firewall is forced off and the profile is changed
			// to match.
			if (!result)
			{
				ManagedFWAPI.SetOff();
				modeString = "Off";
				firewallLevel = (int)FIREWALL_SETTING.Allow;
                profile.FWLevel = SoldeRia.SecurityShield.FirewallLevels.FARM_FWOFF;
			}

			// Logs and stores the level only when it differs from the stored one and was applied.
			// A fallback to Off is neither logged nor stored.
			if (oldFWSettings != firewallLevel)
			{
				// Write to the status log
				if (result)
				{
                    ShowFwLog.SaveFile(FileManagement.GetAbsolutePath(logPath + "firewall.log"), "Mode changed to " + modeString + "\r\n", FileMode.Append);
					Utility.SetRegistryValue("FWState", firewallLevel);
				}
			}
		}

		#region IFWModule Members

		public SendCommandDelegate CommandDelegate
		{
			set { m_comDel = value; }
		}

		private void SendCommand(ExtensionAPI.Commands command)
		{
			if (m_comDel != null)
			{
				m_comDel(command);
			}
		}

		public string Name
		{
			get { return "Firewall"; }
		}
		#endregion
	}
}
