using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace SoldeRia
{
	/// <summary>
	/// Device, registry and crypto helpers shared by the launcher, the service and the modules.
	/// </summary>
	public class Utility
	{
		/// <summary>
		/// The key under which the launcher and the service keep their registry values.
		/// </summary>
		private const string RegistryPath = @"Software\SoldeRia\SecurityShield";
		private const string CryptKey = "SoldeRia.viruses.db";

		public enum InputMode
		{
			Number,
			TelephoneNumber
		}

		public static string GetAppDir()
		{
			return Path.GetDirectoryName(typeof(Utility).Assembly.Location);
		}

		/// <summary>
		/// A setting of this machine: the environment variable of that name, else the default.
		/// </summary>
		internal static string GetSetting(string name, string defaultValue)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? defaultValue : value;
		}

		#region Registry
		private static RegistryKey OpenKey()
		{
			return Registry.CurrentUser.CreateSubKey(RegistryPath);
		}

		public static string GetRegistryValue(string name, string defaultValue)
		{
			using (RegistryKey key = OpenKey())
			{
				object value = key.GetValue(name);
				return value == null ? defaultValue : value.ToString();
			}
		}

		public static int GetRegistryValue(string name, int defaultValue)
		{
			using (RegistryKey key = OpenKey())
			{
				object value = key.GetValue(name);
				int result;
				return (value != null && int.TryParse(value.ToString(), out result)) ? result : defaultValue;
			}
		}

		public static bool SetRegistryValue(string name, string value)
		{
			return SetValue(name, value);
		}

		public static bool SetRegistryValue(string name, int value)
		{
			return SetValue(name, value);
		}

		private static bool SetValue(string name, object value)
		{
			try
			{
				using (RegistryKey key = OpenKey())
				{
					key.SetValue(name, value);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static void FlushRegistry()
		{
			using (RegistryKey key = OpenKey())
			{
				key.Flush();
			}
		}
		#endregion

		#region Device
		/// <summary>
		/// The device ID: this machine's ID where it has one, else its name.
		/// </summary>
		public static string GetUniqueID()
		{
			try
			{
				if (File.Exists("/etc/machine-id"))
				{
					return File.ReadAllText("/etc/machine-id").Trim();
				}
			}
			catch (Exception)
			{
			}
			return Environment.MachineName;
		}

		/// <summary>
		/// The phone number: the SIM holds none here, so it is the one the user entered at registration.
		/// </summary>
		public static string GetMSISDN()
		{
			return GetRegistryValue("TempPhone", string.Empty);
		}

		public static void GetIMEIIMSI(ref string imei, ref string imsi)
		{
			imei = SecurityShield.TAPI.LineType.GetIMEI();
			imsi = SecurityShield.TAPI.LineType.GetIMSI();
		}

		public static bool ValidEmail(string email)
		{
			return Regex.IsMatch(email, @"^[\w\.\-+]+@[\w\-]+(\.[\w\-]+)+$");
		}

		/// <summary>
		/// Only the licence stored by a registration that the server granted for this device is
		/// valid: the device ID followed by the key the server issued.
		/// </summary>
		public static LicenseStates Validate(StringBuilder license)
		{
			string lic = license.ToString();
			if (lic.Length == 0)
			{
				return LicenseStates.Unknown;
			}
			string prefix = GetUniqueID() + ":";
			if (!lic.StartsWith(prefix) || lic.Length == prefix.Length)
			{
				return LicenseStates.NotRegistered;
			}
			if (SecurityShield.ProfileManager.GetProfile().GetExpirationDate() < DateTime.Today)
			{
				return LicenseStates.Expired;
			}
			return LicenseStates.Valid;
		}

		/// <summary>
		/// 0 on this desktop: the screen is never a high-DPI phone screen.
		/// </summary>
		public static int IsHiDPI(int height, int width)
		{
			return 0;
		}

		/// <summary>
		/// The numeric keypad of the phone; a desktop keyboard has no input modes.
		/// </summary>
		public static void SetInputMode(Control control, InputMode mode)
		{
		}

		/// <summary>
		/// The phone's root folder "\" is the folder named by the setting SHIELD_ROOT, default the
		/// user's home.
		/// </summary>
		public static string GetRootFolder()
		{
			return GetSetting("SHIELD_ROOT", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
		}

		/// <summary>
		/// Storage cards are the folders under the folder named by the setting SHIELD_CARDS.
		/// </summary>
		public static string[] GetStorageCardNames()
		{
			string cards = GetSetting("SHIELD_CARDS", "/media");
			return Directory.Exists(cards) ? Directory.GetDirectories(cards) : new string[0];
		}
		#endregion

		#region Virus database
		public static bool IsDbPresent()
		{
			return File.Exists(FileManagement.GetAbsolutePath("viruses.db"));
		}

		public static string GetCryptKey()
		{
			return CryptKey;
		}

		/// <summary>
		/// viruses.db is Base64 text of the RC4 cipher of its UTF-8 text under the key of GetCryptKey.
		/// </summary>
		public static string Decrypt(string data)
		{
			// a missing file reads as "": no ciphertext
			if (data.Trim().Length == 0)
			{
				throw new FormatException("No ciphertext");
			}
			return Encoding.UTF8.GetString(RC4(Encoding.UTF8.GetBytes(CryptKey), Convert.FromBase64String(data.Trim())));
		}

		public static string Encrypt(string text)
		{
			return Convert.ToBase64String(RC4(Encoding.UTF8.GetBytes(CryptKey), Encoding.UTF8.GetBytes(text)));
		}

		private static byte[] RC4(byte[] key, byte[] data)
		{
			byte[] s = new byte[256];
			for (int i = 0; i < 256; i++)
			{
				s[i] = (byte)i;
			}
			for (int i = 0, j = 0; i < 256; i++)
			{
				j = (j + s[i] + key[i % key.Length]) & 255;
				byte t = s[i]; s[i] = s[j]; s[j] = t;
			}
			byte[] result = new byte[data.Length];
			for (int n = 0, i = 0, j = 0; n < data.Length; n++)
			{
				i = (i + 1) & 255;
				j = (j + s[i]) & 255;
				byte t = s[i]; s[i] = s[j]; s[j] = t;
				result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 255]);
			}
			return result;
		}
		#endregion
	}

	public class PlatformDetection
	{
		public static bool IsPocketPC()
		{
			return false;
		}

		public static bool IsSmartphone()
		{
			return false;
		}
	}
}
