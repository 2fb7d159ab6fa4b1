// Stand-in for the phone (Windows Mobile API): the device classes the code expects beside its own:
// SimWrap (the SIM card's phonebook), TAPI.LineType (the kind of phone line, IMEI and IMSI) and
// DeviceInfo (OS, model and runtime). This machine has no radio and no SIM: the line class is
// unknown, there is no IMEI or IMSI, and the SIM phonebook holds no entries. DeviceInfo reports
// this machine's real values. A test may put a SIM in (LineType.SetTestSim) and entries on its
// phonebook (SimWrap.SimulateSimEntries).
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace SoldeRia.SecurityShield
{
    public static class SimWrap
    {
        public struct SimPhoneBookEntry
        {
            public string lpszAddress;
            public string lpszText;
        }

        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        // No SIM, so the phonebook has no entries until SimulateSimEntries puts some on it.
        private static SimPhoneBookEntry[] phonebook = new SimPhoneBookEntry[0];

        /// <summary>
        /// Opens the SIM: lphSim gets a handle for the other calls.
        /// </summary>
        public static int SimInitialize(uint dwFlags, int lpfnCallback, uint dwParam, ref int lphSim)
        {
            lphSim = 1;
            return S_OK;
        }

        public static int SimGetPhonebookStatus(int hSim, uint dwLocation, ref uint numEntries, ref uint usedEntries)
        {
            numEntries = (uint)phonebook.Length;
            usedEntries = (uint)phonebook.Length;
            return S_OK;
        }

        /// <summary>
        /// Entries are numbered from 1; asking for one that is not there, or for an empty slot, fails
        /// and leaves entry as is.
        /// </summary>
        public static int SimReadPhonebookEntry(int hSim, uint dwLocation, uint dwIndex, ref SimPhoneBookEntry entry)
        {
            if (dwIndex < 1 || dwIndex > phonebook.Length || phonebook[dwIndex - 1].lpszAddress == null)
                return E_FAIL;
            entry = phonebook[dwIndex - 1];
            return S_OK;
        }

        /// <summary>
        /// Test hook: the SIM's phonebook holds these entries from now on (none: no entries again); an
        /// entry with no address is an empty slot.
        /// </summary>
        public static void SimulateSimEntries(params SimPhoneBookEntry[] entries)
        {
            phonebook = entries ?? new SimPhoneBookEntry[0];
        }

        public static int SimDeinitialize(int hSim)
        {
            return S_OK;
        }
    }

    /// <summary>
    /// What this machine is and runs.
    /// </summary>
    public class DeviceInfo
    {
        public string OSVersion
        {
            get { return Environment.OSVersion.ToString(); }
        }

        /// <summary>
        /// The maker and product from the firmware tables, or the machine type from uname where
        /// there are none.
        /// </summary>
        public string MakeModel
        {
            get
            {
                string make = ReadDmi("sys_vendor");
                string model = ReadDmi("product_name");
                if (model.Length > 0)
                    return (make + " " + model).Trim();
                try
                {
                    ProcessStartInfo psi = new ProcessStartInfo("uname", "-m");
                    psi.UseShellExecute = false;
                    psi.RedirectStandardOutput = true;
                    using (Process p = Process.Start(psi))
                    {
                        string machine = p.StandardOutput.ReadToEnd().Trim();
                        p.WaitForExit();
                        return machine;
                    }
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The version of the runtime the code runs on.
        /// </summary>
        public string CFVersion()
        {
            return Environment.Version.ToString();
        }

        /// <summary>
        /// The name and release of the runtime, e.g. "Mono 6.8.0.105 (...)".
        /// </summary>
        public string CFReleaseName()
        {
            return RuntimeInformation.FrameworkDescription;
        }

        private static string ReadDmi(string name)
        {
            string path = Path.Combine("/sys/devices/virtual/dmi/id", name);
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}

namespace SoldeRia.SecurityShield.TAPI
{
    public static class LineType
    {
        public enum LineClass
        {
            UnknownOrNotPreset,
            GSMLineClass,
            CDMALineClass
        }

        private static LineClass lineClass = LineClass.UnknownOrNotPreset;
        private static string simImsi = string.Empty;

        /// <summary>
        /// This machine has no phone line and no SIM, so the class is unknown (unless a test set one).
        /// </summary>
        public static LineClass GetLineClass()
        {
            return lineClass;
        }

        /// <summary>
        /// The radio's serial number (IMEI): there is no radio, so "".
        /// </summary>
        public static string GetIMEI()
        {
            return string.Empty;
        }

        /// <summary>
        /// The SIM's subscriber number (IMSI): there is no SIM, so "" (unless a test put one in).
        /// </summary>
        public static string GetIMSI()
        {
            return simImsi;
        }

        /// <summary>
        /// Test hook: the phone's line class and the IMSI of the SIM in it ("" or null: no SIM).
        /// SetTestSim(LineClass.UnknownOrNotPreset, "") gives back the phone with no SIM.
        /// </summary>
        public static void SetTestSim(LineClass line, string imsi)
        {
            lineClass = line;
            simImsi = imsi ?? string.Empty;
        }
    }
}
