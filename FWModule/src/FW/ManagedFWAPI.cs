/*
 * Applies the firewall policy to a native driver through P/Invoke into FwCtrl.dll and CoreDll.dll.
 * ReDoRules reads the profile's FWLevel and picks a setter: level 0, or a profile that is
 * unlicensed or has FWLoadAllowed false, turns the firewall off; level 1 applies rules without
 * blocking by default; level 2 applies them with blocking by default. Both rule setters first
 * clear the user rules, then push each selected FwRule from FwRuleController once per direction,
 * and finally enable the firewall and report whether it reads back as enabled. Activate and
 * Deactivate load and unload the FW6 built-in driver, and Deactivate finds the driver's handle in
 * the registry's list of active drivers.
 */
using System;
using System.Runtime.InteropServices;
 
using System.Collections.Generic;
using OpenNETCF.Win32;
using SoldeRia;
using SoldeRia.SecurityShield;

namespace SoldeRia.FW
{
	/// <summary>
	/// All members are static and the class keeps no fields, so the state lives in the native
	/// driver and the profile.
	/// </summary>
	public class ManagedFWAPI
	{
		#region DllImports

        [DllImport("FwCtrl.dll")]
        private static extern int EnableFw();

        [DllImport("FwCtrl.dll")]
        private static extern int DisableFw();

        /// <summary>
        /// Read only through ManagedIsEnabledFw, which turns a failed call into 0.
        /// </summary>
        [DllImport("FwCtrl.dll")]
        private static extern int IsEnabledFw();

        [DllImport("CoreDll.dll")]
        public static extern int ActivateDeviceEx(string regPath, IntPtr regEnts, int numRegEnts, IntPtr param);

        [DllImport("CoreDll.dll")]
        public static extern bool DeactivateDevice(IntPtr handle);

		/// <summary>
		/// The flag is the default that SetHigh (true) and SetLow (false) pass before the rules are
		/// added again.
		/// </summary>
		[DllImport("FwCtrl.dll")]
		private static extern int ClearUserRules(bool blockByDefault);

		/// <summary>
		/// One call adds one rule for one direction, covering ports lowPort..highPort and an
		/// address with mask; SetRule forwards to it.
		/// </summary>
		[DllImport("FwCtrl.dll")]
		private static extern int SetUserRulePortIP(bool block, bool outbound,
			uint lowPort, uint highPort, uint IpAddress, uint IpMask);

		[DllImport("fwapi.dll")]
		private static extern void FirewallEnable(int family, bool enable, 
			bool persist);
		#endregion

		/// <summary>
		/// Value ActivateDeviceEx returns on failure; Activate compares against it.
		/// </summary>
		private const int INVALID_HANDLE_VALUE = -1;

        private const int AF_INET = 2;
        private const int AF_INET6 = 23;
        private const int AF_UNSPEC = 0;

        public static void ReDoRules()
        {
            ProfileManager profile = ProfileManager.GetProfile();
            // The enum is cast to int so the switch compares against 0, 1 and 2; any other value
            // matches no case and leaves the firewall as it is.
            int level = (int)profile.FWLevel;
            // Any license state other than Licensed forces level 0 even when FWLevel is higher,
            // and FWLoadAllowed being false does the same; for example, FWLevel 2 on an unlicensed
            // profile calls SetOff.
            if (profile.GetLicenseState() != LicenseStates.Licensed)
            {	        
              level = 0;
            }            
            else if (!profile.FWLoadAllowed)
            {
                level = 0;
            }
            
            switch (level)
            {
                case 0: // off
                    SetOff();
                    break;
                    
                case 1: // low
                    SetLow();
                    break;
                    
                case 2: // high
                    SetHigh();
                    break;
            }
        }
		#region Policies setters

		/// <summary>
		/// Apply the configured rules, blocking by default, and enable the
		/// firewall.
		/// </summary>
		static public bool SetHigh()
		{
            try
            {
                // Clearing first means rules from an earlier call are not left behind; true is the
                // block-by-default flag that sets this apart from SetLow.
                ClearUserRules(true);
                List<FwRule> ruleList = FwRuleController.GetRules();
                int count = ruleList.Count;
                for (int i = 0; i < count; i++)
                {
                    FwRule rule = ruleList[i];
                    bool applyRule = false;
                    // On a locked profile only server rules apply, whatever their disable flag;
                    // otherwise every rule not marked disable applies, server or local. The
                    // profile is fetched again for each rule.
                    if (ProfileManager.GetProfile().FWLocked)
                    {
                        applyRule = rule.serverRule;
                    }
                    else
                    {
                        applyRule = !rule.disable;
                    }

                    if (applyRule)
                    {
                        // A rule marked both outbound and inbound yields two driver rules, one per
                        // direction; a rule marked neither yields none.
                        if (rule.outbound)
                        {
                            SetRule(rule.description,
                                rule.block,
                                true,
                                rule.minPort,
                                rule.maxPort,
                                rule.ipAddress,
                                rule.ipMask);
                        }

                        if (rule.inbound)
                        {
                            SetRule(rule.description,
                                rule.block,
                                false,
                                rule.minPort,
                                rule.maxPort,
                                rule.ipAddress,
                                rule.ipMask);
                        }
                    }
                }
            }
            catch
            {
                // An exception while reading or pushing rules returns false before EnableFirewall
                // runs, so rules already pushed stay and the enabled state is not touched.
                return false;
            }
            // The result reflects only whether the driver reads as enabled afterwards; the codes
            // returned by SetRule are not checked.
            return EnableFirewall();
		}

		static public bool SetLow()
		{
            try
            {
                // don't block anything by default
                ClearUserRules(false);

                // Selection and per-direction logic are the same as in SetHigh; only the default
                // passed to ClearUserRules differs.
                List<FwRule> ruleList = FwRuleController.GetRules();
                int count = ruleList.Count;
                for (int i = 0; i < count; i++)
                {
                    FwRule rule = ruleList[i];
                    bool applyRule = false;
                    if (ProfileManager.GetProfile().FWLocked)
                    {
                        applyRule = rule.serverRule;
                    }
                    else
                    {
                        applyRule = !rule.disable;
                    }
                    if (applyRule)
                    {
                        if (rule.outbound)
                        {
                            SetRule(rule.description,
                                rule.block,
                                true,
                                rule.minPort,
                                rule.maxPort,
                                rule.ipAddress,
                                rule.ipMask);
                        }
                        if (rule.inbound)
                        {
                            SetRule(rule.description,
                                rule.block,
                                false,
                                rule.minPort,
                                rule.maxPort,
                                rule.ipAddress,
                                rule.ipMask);
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return EnableFirewall();
		}

		static public bool SetOff()
		{
            DisableFw();
            // Success means the driver now reads 0; because a throwing IsEnabledFw also reads as
            // 0, that case reports true as well.
            return ManagedIsEnabledFw() == 0 ? true : false;
		}

		/// <summary>
		/// EnableFw is called whenever the state is not exactly 1, and the method returns true for
		/// any nonzero reading afterwards.
		/// </summary>
		static private bool EnableFirewall()
		{
			// Turn on firewall policy.
            if (ManagedIsEnabledFw() != 1)
				EnableFw();

            return ManagedIsEnabledFw() != 0 ? true : false;
        }
		#endregion

		#region Public get/set Methods
		/// <summary>
		/// ActivateDeviceEx loads the driver described under \Drivers\BuiltIn\FW6; the result is
		/// false only when it returns INVALID_HANDLE_VALUE.
		/// </summary>
		static public bool Activate()
		{
			// Activate driver.
			return ActivateDeviceEx("\\Drivers\\BuiltIn\\FW6", 
                IntPtr.Zero, 0, IntPtr.Zero) == INVALID_HANDLE_VALUE ? 
                false : true;
		}

        static public bool Deactivate()
		{

			bool retValue = false;
			// Get our driver's handle
			try
			{
                // Get the list of active drivers from the registry.
                using (OpenNETCF.Win32.RegistryKey active = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("Drivers\\Active"))
                {

                    // Find our driver and look up its handle
                    bool found = false;
                    // Each entry under HKLM\Drivers\Active is checked for a Key value containing
                    // drivers\builtin\fw6, ignoring case through ToLower; the loop stops after the
                    // first match.
                    foreach (string subkey in active.GetSubKeyNames())
                    {
                        OpenNETCF.Win32.RegistryKey activeDriver = active.OpenSubKey(subkey);
                        string driverKey = activeDriver.GetValue("Key", string.Empty).ToString();
                        if (driverKey.ToLower().IndexOf("drivers\\builtin\\fw6") >= 0)
                        {
                            found = true;
                            try
                            {
                                // A missing Hnd defaults to 0 and is skipped; a value of another
                                // type fails the int cast and is caught below as false.
                                int driverHandle = (int)activeDriver.GetValue("Hnd", 0);
                                if (driverHandle != 0)
                                {
                                    IntPtr driverHandleIntPtr = new IntPtr(driverHandle);

                                    // Deactivate it
                                    retValue = ManagedFWAPI.DeactivateDevice(driverHandleIntPtr);
                                }
                            }
                            catch (Exception)
                            {
                                retValue = false;
                            }
                        }
                        activeDriver.Close();
                        if (found)
                            break;
                    }
                }
			}
			catch
			{
				retValue = false;
			}
			// False when no matching driver is found, it has no handle, DeactivateDevice fails, or
			// the registry read throws.
			return retValue;
		}

		#endregion

		/// <summary>
		/// The description is accepted but not passed to the driver.
		/// </summary>
		private static int SetRule(string description,
			bool block, bool outbound, uint lowPort, uint highPort,
			uint IpAddress, uint IpMask)
		{
			return  SetUserRulePortIP(block, outbound,
				lowPort, highPort, IpAddress, IpMask);
		}

        /// <summary>
        /// A failure of the native call, such as a missing DLL, reads as 0, the same as disabled.
        /// </summary>
        private static int ManagedIsEnabledFw()
        {
            try
            {
                return IsEnabledFw();
            }
            catch
            {
                return 0;
            }
        }
    }
}
