using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;//for Regex
using Microsoft.Win32;//for delete rule from registry

namespace SoldeRia
{
    public class AppRevocation
    {
        public enum CFGFlags : uint
        {
            Process = 0x00000001,   // Process configuration XML
            Metadata = 0x00000002,   // Send compliance and configuration status back via metadata
        }

        public enum CONFIG_E : uint
        {
            Ok = 0x0,
            ObjectBusy = 0x80040421,
            CancelTimeout = 0x80040422,
            EntryNotFound = 0x80040424,
            ProcessingCanceled = 0x42005,
            CspException = 0x80040427,
            TransactioningFailure = 0x80040428,
            BadXml = 0x80040429,
            GenericError = 0x80004005
        }

        [DllImport("aygshell.dll", EntryPoint = "DMProcessConfigXML", CharSet = CharSet.Unicode)]
        private static extern unsafe CONFIG_E DMProcessConfigXML(
            string pszWXMLin,
            CFGFlags dwFlags,
            out char* ppszwXMLout
            );

        [DllImport("coredll.dll", EntryPoint = "??_V@YAXPAXABUnothrow_t@std@@@Z")]
        private static extern void DeleteArray(IntPtr ptr, IntPtr junk);

        /// <summary>
        /// Gets the app name from the body of the SMS
        /// </summary>
        /// <param name="body">The body of the SMS</param>
        /// <returns>The app name</returns>
        public static string ExtractAppName(string body)
        {
            string appName = string.Empty;

            // With a colon the name is everything after the first colon; without one, everything
            // from character index 41 on, or empty if the body is that short.
            int startOfName = body.IndexOf(":");
            if (startOfName >= 0)
            {
                appName = body.Substring(startOfName + 1);
            }
            else
            {
                startOfName = 41;
                if (body.Length > startOfName)
                    appName = body.Substring(startOfName);
            }
            return appName;
        }

        /// <summary>
        /// Uninstalls the app
        /// </summary>
        /// <param name="appName">The name of the app to unistall</param>
        public static void Uninstall(string appName)
        {
            // An empty name does nothing rather than sending an uninstall request with an empty
            // type.
            if (appName.Length == 0)
                return;

            string configXml = GenerateXML(appName);
            CFGFlags flags = CFGFlags.Process;
            string result;

            CONFIG_E c = DMProcessConfigXML(configXml, flags, out result);

            // Registry entries are removed only after the configuration manager reports success.
            if (c == CONFIG_E.Ok)
                RemoveRegistry(appName);
        }

        /// <summary>
        /// Processes the configuration XML and frees the returned result buffer
        /// </summary>
        /// <param name="xml">configuration xml</param>
        /// <param name="flags">processing flags</param>
        /// <param name="resultXml">xml returned by the configuration manager</param>
        /// <returns>the result code</returns>
        private static unsafe CONFIG_E DMProcessConfigXML(string xml, CFGFlags flags, out string resultXml)
        {
            CONFIG_E configE;
            char* resultPtr;

            configE = DMProcessConfigXML(xml, flags, out resultPtr);

            // The result buffer belongs to the configuration manager; it is copied into a managed
            // string before being freed with DeleteArray.
            resultXml = new string(resultPtr);
            DeleteArray(new IntPtr(resultPtr), IntPtr.Zero);

            return configE;
        }

        /// <summary>
        /// Generate the XML to uninstall
        /// </summary>
        /// <param name="appName">The name of the app to uninstall</param>
        /// <returns>the provisioning xml</returns>
        private static string GenerateXML(string appName)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(512);

            sb.Append("<wap-provisioningdoc>" +
                "<characteristic type=\"UnInstall\">" +
                "<characteristic type=\"");
            // The name is escaped for XML so quotes or angle brackets cannot break the attribute
            // value.
            sb.Append(appName.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;"));
            sb.Append("\">");
            sb.Append("<parm name=\"uninstall\" value=\"1\"/>");
            sb.Append("</characteristic></characteristic></wap-provisioningdoc>");

            return sb.ToString();
        }


        /// <summary>
        /// After the app is uninstalled
        /// Remove it from the registry
        /// </summary>
        /// <param name="name">The name of the app to remove</param>
        private static void RemoveRegistry(string name)
        {
            string regName = string.Format("Security\\AppInstall\\{0}", name);
            bool success = false;

            // Deleting the whole key is tried first; if that throws, only the InstallDir value is
            // removed from the key. Failures are swallowed.
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(regName);
                success = true;
            }
            catch (Exception e)
            {
                string msg = e.GetType().ToString();
                msg += e.Message;
            }

            if (!success)
            {
                //try get the key, then delete the subkey needed
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(regName, true);
                    key.DeleteValue("InstallDir", false);
                    key.Close();
                    success = true;
                }
                catch (Exception e)
                {
                    string msg = e.GetType().ToString();
                    msg += e.Message;
                }
            }

            // The same two-step removal is applied to the second key path.
            regName = string.Format("Software\\Apps\\{0}", name);
            success = false;

            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(regName);
                success = true;
            }
            catch (Exception e)
            {
                string msg = e.GetType().ToString();
                msg += e.Message;
            }

            if (!success)
            {

                //try get the key, then delete the subkey needed
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(regName, true);
                    key.DeleteValue("InstallDir", false);
                    key.Close();
                    success = true;
                }
                catch (Exception e)
                {
                    string msg = e.GetType().ToString();
                    msg += e.Message;
                }
            }
        }

    }

}
