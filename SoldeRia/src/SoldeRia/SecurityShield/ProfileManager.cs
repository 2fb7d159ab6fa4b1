using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections;
using Shared.ProfileAccess;

namespace SoldeRia.SecurityShield
{
	/// <summary>
	/// The device's profile: the ProfileSettings record kept in profile.dat in the app folder, and
	/// the calls to the management server that change it.
	/// </summary>
	public class ProfileManager
	{
		private const string ProfileFile = "profile.dat";
		/// <summary>
		/// Built when the type is first used, so the first GetProfile() call also reads the profile
		/// file from disk.
		/// </summary>
		private static readonly ProfileManager instance = new ProfileManager();
		private ProfileSettings m_settings = new ProfileSettings();
		private ArrayList m_proxies = new ArrayList();

		public event EventHandler ProfileModified;
		public event EventHandler ProfileReloaded;

		private ProfileManager()
		{
			ReadProfile();
		}

		public static ProfileManager GetProfile()
		{
			return instance;
		}

		#region Profile file
		private void ReadProfile()
		{
			byte[] data = null;
			ProfileSettings settings = new ProfileSettings();
			// The file is accepted only when its length matches the serialized length of a fresh
			// record. A missing file, a short file or one of another layout leaves every setting
			// at its default. The length check is skipped when ReadFile fails, so a null buffer is
			// never touched.
			if (FileManagement.ReadFile(ProfileFile, ref data) && data.Length == settings.ByteArray.Length)
			{
				settings.ByteArray = data;
				settings.Deserialize();
			}
			// The record is built and filled on its own, then swapped in whole, so readers see
			// either the old record or the complete new one.
			m_settings = settings;
		}

		public void LoadProfileFromFile()
		{
			lock (this)
			{
				ReadProfile();
			}
			// Raised outside the lock, so a handler can read or change settings without
			// deadlocking.
			if (ProfileReloaded != null)
			{
				ProfileReloaded(this, EventArgs.Empty);
			}
		}

		private void Save()
		{
			lock (this)
			{
				// Every setter below ends here and rewrites the whole file. Changing several
				// values writes the file once per value.
				m_settings.Serialize();
				FileManagement.SaveFile(ProfileFile, m_settings.ByteArray, FileMode.Create);
			}
			if (ProfileModified != null)
			{
				ProfileModified(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Settings
		/// <summary>
		/// These have no setters. They change only through ApplyProfile, when the server sends a
		/// profile.
		/// </summary>
		public bool AVLoadAllowed { get { return m_settings.m_avEnabled; } }
		public bool FWLoadAllowed { get { return m_settings.m_fwEnabled; } }
		public bool PGLoadAllowed { get { return m_settings.m_pgEnabled; } }
		public bool SCLoadAllowed { get { return m_settings.m_scEnabled; } }
		public bool BRLoadAllowed { get { return m_settings.m_brEnabled; } }
		public bool SIMLoadAllowed { get { return m_settings.SIMCheckEnabled; } }
		public bool SIMWipeAllowed { get { return m_settings.SIMWipeEnabled; } }
		public bool AVLocked { get { return m_settings.m_avLocked; } }
		public bool FWLocked { get { return m_settings.m_fwLocked; } }
		public bool PGLocked { get { return m_settings.m_pgLocked; } }
		public bool DeviceLocked { get { return m_settings.DeviceLocked; } }
		public string DatabaseVersion { get { return m_settings.VirusDBVersion; } }
		public string SOAPURL { get { return GetServerUrl(); } }
		public string LastAVUpdated { get { return m_settings.LastUpdated; } }
		public string LastScanned { get { return m_settings.LastScanned; } }

		public bool FileScanning
		{
			get { return m_settings.m_fileScanning; }
			set { m_settings.m_fileScanning = value; Save(); }
		}

		public bool CardScanning
		{
			get { return m_settings.m_cardScanning; }
			set { m_settings.m_cardScanning = value; Save(); }
		}

		public ushort UpdatePeriodHours
		{
			get { return m_settings.m_updatePeriod; }
			set { m_settings.m_updatePeriod = value; Save(); }
		}

		public FirewallLevels FWLevel
		{
			get { return (FirewallLevels)m_settings.m_firewallLevel; }
			// Stored as a ushort, and the cast back is unchecked, so a level the server sends
			// outside the enum still round-trips as a number.
			set { m_settings.m_firewallLevel = (ushort)value; Save(); }
		}

		public bool CallBlocking
		{
			get { return m_settings.CallBlocking; }
			set { m_settings.CallBlocking = value; Save(); }
		}

		public bool MessageBlocking
		{
			get { return m_settings.MessageBlocking; }
			set { m_settings.MessageBlocking = value; Save(); }
		}

		public bool ShortcodeBlocking
		{
			get { return m_settings.ShortcodeBlocking; }
			set { m_settings.ShortcodeBlocking = value; Save(); }
		}

		public bool AllowRoamingData
		{
			get { return m_settings.DataRoamingEnabled; }
			set { m_settings.DataRoamingEnabled = value; Save(); }
		}

		public ushort SendLogsEventCount
		{
			get { return m_settings.m_sendLogsEventCount; }
			set { m_settings.m_sendLogsEventCount = value; Save(); }
		}

		public ushort SendLogsFilesizeThresholdKB
		{
			get { return m_settings.m_sendLogsTheshold; }
			set { m_settings.m_sendLogsTheshold = value; Save(); }
		}

		public string Username
		{
			get { return m_settings.Username; }
			set { m_settings.Username = value; Save(); }
		}

		public string Password
		{
			get { return m_settings.Password; }
			set { m_settings.Password = value; Save(); }
		}

		public string RegistrationCode
		{
			get { return m_settings.RegistrationCode; }
			set { m_settings.RegistrationCode = value; Save(); }
		}

		public bool IsRegistrationCodeConstant()
		{
			return m_settings.FixedRegistrationCode;
		}

		public int GetPeriod(Periods period)
		{
			switch (period)
			{
				case Periods.AVUpdate:
					return m_settings.m_updatePeriod;
				case Periods.AVScan:
					return m_settings.m_scanPeriod;
				// Any other period reads as 0.
				default:
					return 0;
			}
		}

		/// <summary>
		/// Stamps the time of the event, as seconds since 1970 (UTC), into its field.
		/// </summary>
		public void SetLastValue(LastUpdateTypes type)
		{
			// The stamp is whole seconds since the epoch, as text. One day after the epoch gives
			// "86400".
			string now = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
			switch (type)
			{
				case LastUpdateTypes.UpdatedAV:
					m_settings.LastUpdated = now;
					break;
				case LastUpdateTypes.Scanned:
					m_settings.LastScanned = now;
					break;
				case LastUpdateTypes.Reminder:
					m_settings.LastReminder = now;
					break;
				case LastUpdateTypes.GPSLocate:
					m_settings.LastGPSLocate = now;
					break;
				// An unknown type changes nothing and skips the save.
				default:
					return;
			}
			Save();
		}

		/// <summary>
		/// A stamp written by SetLastValue as local time; DateTime.MinValue when there is none.
		/// </summary>
		public static DateTime ConvertStringToDateTime(string value)
		{
			long seconds;
			if (!long.TryParse(value, out seconds))
			{
				return DateTime.MinValue;
			}
			// This reverses SetLastValue: "86400" becomes one day after the epoch, converted to
			// local time. Empty or non-numeric text, such as a field never stamped, gives
			// MinValue.
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
		}

		public void ResetVirusDBVersion()
		{
			m_settings.VirusDBVersion = "0";
			Save();
		}
		#endregion

		#region Licence
		public LicenseStates GetLicenseState()
		{
			// Re-read and re-validated from the registry on every call. Nothing is cached.
			return Utility.Validate(new StringBuilder(Utility.GetRegistryValue("License", string.Empty)));
		}

		/// <summary>
		/// The expiry date the server gave (yyMMdd); DateTime.MaxValue when it gave none.
		/// </summary>
		public DateTime GetExpirationDate()
		{
			DateTime date;
			// A null provider means the current culture is used. Empty or malformed text counts as
			// no expiry.
			if (!DateTime.TryParseExact(m_settings.Expiration, "yyMMdd", null, System.Globalization.DateTimeStyles.None, out date))
			{
				return DateTime.MaxValue;
			}
			return date;
		}

		public void RevokeLicense()
		{
			Utility.SetRegistryValue("License", string.Empty);
			// After this, GetExpirationDate returns MaxValue. The licence state comes from the
			// cleared registry value, not from this field.
			m_settings.Expiration = string.Empty;
			Save();
		}

		public bool CanAutoRegister()
		{
			// All three must be non-empty. These are the values Register stores.
			return RegistrationCode.Length > 0 && Username.Length > 0 && Password.Length > 0;
		}

		public static string GetRegistrationId()
		{
			return Utility.GetRegistryValue("RegistrationId", string.Empty);
		}

		/// <summary>
		/// Registers the device with the server. A refusal reaches the caller as the server's
		/// exception; a granted registration stores the profile and the licence it carries.
		/// </summary>
		public LicenseStates Register(string code, string username, string password, string deviceId)
		{
			string imei = string.Empty, imsi = string.Empty;
			Utility.GetIMEIIMSI(ref imei, ref imsi);
			deviceProfile profile = CreateProxy().registerHandset(code, imei, imsi, Utility.GetUniqueID(), deviceId,
				Utility.GetMSISDN(), "false", username, password);
			// Stored only after the server call returns. If registerHandset throws, the previous
			// credentials stay. Each assignment saves the file separately.
			RegistrationCode = code;
			Username = username;
			Password = password;
			return StoreLicense(profile);
		}

		public LicenseStates RenewPinLicense(string pin)
		{
			string imei = string.Empty, imsi = string.Empty;
			Utility.GetIMEIIMSI(ref imei, ref imsi);
			deviceProfile profile = CreateProxy().updateLicensePin(pin, RegistrationCode, imei, imsi, Utility.GetUniqueID(), "0",
				Utility.GetMSISDN(), GetRegistrationId(), "false", Username, Password, string.Empty);
			return StoreLicense(profile);
		}

		private LicenseStates StoreLicense(deviceProfile profile)
		{
			// Without a server key, neither the profile nor the registry is touched, and the state
			// returned reflects the licence already held.
			if (profile != null && profile.device != null && !string.IsNullOrEmpty(profile.device.serverKey))
			{
				ApplyProfile(profile);
				// The stored value has the form "<unique id>:<server key>", which GetLicenseState
				// validates.
				Utility.SetRegistryValue("License", Utility.GetUniqueID() + ":" + profile.device.serverKey);
			}
			return GetLicenseState();
		}

		public string GetErrorMessage(string message)
		{
			return message;
		}
		#endregion

		#region Server
		private string GetServerUrl()
		{
			// A URL in the stored profile takes precedence. Otherwise the SHIELD_SOAP_URL setting
			// is used, falling back to a loopback address.
			return m_settings.SoapURL.Length > 0 ? m_settings.SoapURL
				: Utility.GetSetting("SHIELD_SOAP_URL", "http://127.0.0.1/solderia/services/smservice");
		}

		public string GetShortServerUrl()
		{
			try
			{
				// The Uri constructor throws on a missing or malformed URL. In that case the host
				// reads as empty.
				return new Uri(GetServerUrl()).Host;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		public string GetApplicationVersion()
		{
			return typeof(ProfileManager).Assembly.GetName().Version.ToString();
		}

		public string GetBuildID()
		{
			// The build id is the assembly file's last write time in UTC, formatted to the minute
			// as yyyyMMddHHmm.
			return File.GetLastWriteTimeUtc(typeof(ProfileManager).Assembly.Location).ToString("yyyyMMddHHmm");
		}

		private solderia_profileManagement CreateProxy()
		{
			solderia_profileManagement proxy = new solderia_profileManagement();
			proxy.Url = GetServerUrl();
			// The timeout is 30 000 ms, that is 30 seconds per call.
			proxy.Timeout = 30000;
			lock (m_proxies)
			{
				// Kept so AbortSOAPCalls can reach calls still in flight. Only AbortSOAPCalls
				// empties this list.
				m_proxies.Add(proxy);
			}
			return proxy;
		}

		public void AbortSOAPCalls()
		{
			lock (m_proxies)
			{
				foreach (solderia_profileManagement proxy in m_proxies)
				{
					proxy.Abort();
				}
				m_proxies.Clear();
			}
		}

		/// <summary>
		/// The address of the newer application version, or empty when there is none.
		/// </summary>
		public string CheckForUpdates()
		{
			string imei = string.Empty, imsi = string.Empty;
			Utility.GetIMEIIMSI(ref imei, ref imsi);
			productUpdate update = CreateProxy().getProductUpdate(imei, imsi, Utility.GetUniqueID(), "0", Utility.GetMSISDN(),
				GetRegistrationId(), GetBuildID(), GetApplicationVersion());
			return (update == null || update.url == null) ? string.Empty : update.url;
		}

		/// <summary>
		/// Fetches every setting from the server; the result is told when it ends, with the
		/// server's error when it fails.
		/// </summary>
		public void GetUpdateAllSettings(UpdateResult result)
		{
			string imei = string.Empty, imsi = string.Empty;
			Utility.GetIMEIIMSI(ref imei, ref imsi);
			solderia_profileManagement proxy = CreateProxy();
			result.Counter = 1;
			// The callback is attached before the call begins, so it is in place however quickly
			// the reply arrives.
			result.UpdateAllSettingsCallback += delegate(IAsyncResult ar)
			{
				allSettings all = proxy.EndgetAllSettings(ar);
				if (all.handsetProfile != null)
				{
					ApplyProfile(all.handsetProfile);
				}
				if (all.handsetData != null && all.handsetData.virusguardData != null)
				{
					WriteVirusDatabase(all.handsetData.virusguardData);
				}
			};
			BeginCall(result, delegate { proxy.BegingetAllSettings(imei, imsi, Utility.GetUniqueID(), "0", Utility.GetMSISDN(),
				GetRegistrationId(), result.GetUpdateAllSettingsCallback(), null); });
		}

		/// <summary>
		/// Fetches the virus signatures and writes them to viruses.db.
		/// </summary>
		public bool GetVirusGuardDefinition(UpdateResult result)
		{
			string imei = string.Empty, imsi = string.Empty;
			Utility.GetIMEIIMSI(ref imei, ref imsi);
			solderia_profileManagement proxy = CreateProxy();
			result.Counter = 1;
			result.VirusGuardDefinitionCallback += delegate(IAsyncResult ar)
			{
				WriteVirusDatabase(proxy.EndgetVirusSignatures(ar));
			};
			return BeginCall(result, delegate { proxy.BegingetVirusSignatures(imei, imsi, Utility.GetUniqueID(), "0",
				Utility.GetMSISDN(), GetRegistrationId(), result.GetVirusGuardCallback(), null); });
		}

		/// <summary>
		/// A call that cannot even start ends the result with its error.
		/// </summary>
		private bool BeginCall(UpdateResult result, Shared.VoidDelegate begin)
		{
			try
			{
				begin();
				return true;
			}
			catch (Exception ex)
			{
				result.AbortAll(ex.Message);
				return false;
			}
		}

		private void WriteVirusDatabase(virusSignature[] signatures)
		{
			StringBuilder text = new StringBuilder();
			string version = m_settings.VirusDBVersion;
			// Entries are numbered from 1, for example "1:name=signature;\r\n". The version is
			// taken from the last signature that carries one. If none does, the old version is
			// kept. An empty array still writes an empty file and stamps the update time.
			for (int i = 0; i < signatures.Length; i++)
			{
				text.AppendFormat("{0}:{1}={2};\r\n", i + 1, signatures[i].name, signatures[i].signature);
				if (!string.IsNullOrEmpty(signatures[i].version))
				{
					version = signatures[i].version;
				}
			}
			FileManagement.SaveFile("viruses.db", Utility.Encrypt(text.ToString()), FileMode.Create);
			// Set after the file is written, so a failed write leaves the old version recorded.
			// The SetLastValue call below saves both the version and the stamp.
			m_settings.VirusDBVersion = version;
			SetLastValue(LastUpdateTypes.UpdatedAV);
		}

		private void ApplyProfile(deviceProfile profile)
		{
			// Only the sections the server sent overwrite settings. A null section keeps the
			// current values.
			if (profile.device != null && profile.device.expireDate != null)
			{
				m_settings.Expiration = profile.device.expireDate;
			}
			if (profile.virusguard != null)
			{
				m_settings.m_avEnabled = profile.virusguard.active;
				m_settings.m_fileScanning = profile.virusguard.scanfile;
				m_settings.m_cardScanning = profile.virusguard.scancard;
				m_settings.m_avLocked = profile.virusguard.lockout;
			}
			if (profile.firewall != null)
			{
				m_settings.m_fwEnabled = profile.firewall.active;
				// The level is cast to ushort without a range check.
				m_settings.m_firewallLevel = (ushort)profile.firewall.securityLevel;
				m_settings.m_fwLocked = profile.firewall.lockout;
			}
			if (profile.pointguard != null)
			{
				m_settings.m_pgEnabled = profile.pointguard.active;
				m_settings.m_shortcodeBlock = profile.pointguard.blockShortCodes;
				m_settings.m_pgLocked = profile.pointguard.lockout;
			}
			Save();
		}

		/// <summary>
		/// Reports a detection to the server; a failure is only logged.
		/// </summary>
		public void ReportVirus(VirusDetection vd)
		{
			try
			{
				string imei = string.Empty, imsi = string.Empty;
				Utility.GetIMEIIMSI(ref imei, ref imsi);
				CreateProxy().reportHandsetVirus(imei, imsi, Utility.GetUniqueID(), "0", Utility.GetMSISDN(), GetRegistrationId(),
					m_settings.VirusDBVersion, vd.FilePath, Environment.OSVersion.ToString(), vd.Timestamp, vd.VirusName);
			}
			catch (Exception ex)
			{
				FileManagement.Log("ReportVirus", ex.Message);
			}
		}

		/// <summary>
		/// Sends the backup to the server; true when the server accepted it.
		/// </summary>
		public bool SendBackupData(byte[] data)
		{
			try
			{
				string imei = string.Empty, imsi = string.Empty;
				Utility.GetIMEIIMSI(ref imei, ref imsi);
				CreateProxy().sendBackupFile(imei, imsi, Utility.GetUniqueID(), "0", Utility.GetMSISDN(), GetRegistrationId(), data);
				return true;
			}
			catch (Exception ex)
			{
				FileManagement.Log("SendBackupData", ex.Message);
				return false;
			}
		}
		#endregion
	}
}
