/*
 * Finds optional feature DLLs next to the application and loads them by reflection. It keeps one
 * instance per lowercase module name, so the rest of the app can reach scanning, firewall, call
 * and message blocking, device control, wipe and backup features without referencing those DLLs
 * directly. FindModules must run first: StartModule and StartForm act only on names it recorded.
 * Every feature method acts only on a module that StartModule stored, and otherwise does nothing
 * or returns 0 or false. Each started module is given this loader's SendCommand, so its commands
 * are passed on to the delegate the owner set through CommandDelegate.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Drawing;
using System.Collections.Generic;
using System.Xml;
using Shared;

namespace SoldeRia
{
    public class ModuleLoader : ICommandPasser
    {
        #region Imports
        /// <summary>
        /// Foreground-window calls from coredll.dll, the Windows CE system library. StartForm uses
        /// them to give focus back to the window that was in front before a module's modal form
        /// opened.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        static extern IntPtr GetForegroundWindow();
        #endregion

        /// <summary>
        /// Profile fetched once, when the loader is constructed. ScanFolder records a completed
        /// folder scan on it.
        /// </summary>
        private SoldeRia.SecurityShield.ProfileManager profman = SoldeRia.SecurityShield.ProfileManager.GetProfile();

        /// <summary>
        /// Lowercase names of the module DLLs that FindModules found, such as "avmodule". StartForm
        /// and StartModule refuse any name not in this list.
        /// </summary>
        List<string> m_foundModules;
        Hashtable m_loadedForms;
        /// <summary>
        /// Maps a lowercase module name to the instance StartModule created. Every feature method
        /// looks up its module by a fixed lowercase key and skips the work when the key is absent.
        /// Starting the same name again replaces the stored instance.
        /// </summary>
        Hashtable m_loadedModules;
        /// <summary>
        /// The owner's command delegate. SendCommand reads it at call time, so it may be set before
        /// or after modules are started.
        /// </summary>
        SendCommandDelegate m_comDel;
        SoldeRia.SecurityShield.ControllerClient m_control;

        public ModuleLoader()
        {
            m_foundModules = new List<string>();
            m_loadedForms = new Hashtable();
            m_loadedModules = new Hashtable();
        }

        /// <summary>
        /// Does nothing unless the AV module is loaded. Otherwise the profile's Scanned value is
        /// recorded only after ScanDirectory returns.
        /// </summary>
        public void ScanFolder(string path)
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                (m_loadedModules["avmodule"] as IAVModule).ScanDirectory(path);
                profman.SetLastValue(SecurityShield.LastUpdateTypes.Scanned);
            }
        }

        /// <summary>
        /// Like the other AV wrappers, this is silently skipped when the AV module has not been
        /// started.
        /// </summary>
        public void ScanFile(string path)
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                (m_loadedModules["avmodule"] as IAVModule).ScanFile(path);
            }
        }

        /// <summary>
        /// Writes a line to event.log before handing the exclusion to the AV module.
        /// ToShortTimeString keeps only the time of the expiration, so a file excluded until
        /// mid-afternoon is logged with only that time and no date.
        /// </summary>
        public void SetTemporaryScanningExclusion(string filename, DateTime expiration)
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                LogInfo("Adding temp exclusion:", filename + " until " + expiration.ToShortTimeString(), "event.log");
                (m_loadedModules["avmodule"] as IAVModule).AddTemporaryScanningExclusion(filename, expiration);
            }
        }

        /// <summary>
        /// The scanId given here is the value CancelScan later needs to stop this scan. The
        /// callback sec is passed through unchanged to the AV module.
        /// </summary>
        public void ScanWithFeedback(int scanId, string path, ScanEventCallback sec)
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                (m_loadedModules["avmodule"] as IAVModule).StartScan(scanId, path, sec);
            }
        }
        /// <summary>
        /// Logs "Storage Card" to antivirus.log before starting, and only when the AV module is
        /// loaded.
        /// </summary>
        public void ScanCards()
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                LogInfo("Started scanning:", "Storage Card", "antivirus.log");
                (m_loadedModules["avmodule"] as IAVModule).ScanStorageCards();
            }
        }

        /// <summary>
        /// Appends one line to the relative path "logs\" plus logFile. The line holds the current
        /// time in yyyy-MM-dd HH:mm form, a tab, param and a CRLF, and FileMode.Append keeps
        /// earlier entries.
        /// </summary>
        private void LogInfo(string text, string param, string logFile)
        {
            //The file we want to save to
            string filepath = "logs\\" + logFile;
            FileManagement.SaveFile(filepath, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "\t" + param + "\r\n", FileMode.Append);
        }

        /// <summary>
        /// Clears the list and rebuilds it by checking six fixed DLL names in a fixed order,
        /// storing each found name in lowercase. It returns true when at least one DLL exists. For
        /// example, if only AVModule.dll and BRModule.dll are present, the list becomes "avmodule"
        /// and "brmodule" and the method returns true.
        /// </summary>
        public bool FindModules()
        {
            m_foundModules.Clear();
            if (ModuleExists("AVModule")) { m_foundModules.Add("AVModule".ToLower()); }
            if (ModuleExists("FWModule")) { m_foundModules.Add("FWModule".ToLower()); }
            if (ModuleExists("PGModule")) { m_foundModules.Add("PGModule".ToLower()); }
            if (ModuleExists("SCModule")) { m_foundModules.Add("SCModule".ToLower()); }
            if (ModuleExists("WLModule")) { m_foundModules.Add("WLModule".ToLower()); }
            if (ModuleExists("BRModule")) { m_foundModules.Add("BRModule".ToLower()); }
            return (m_foundModules.Count > 0);
        }

        /// <summary>
        /// Gets the number of modules found
        /// </summary>
        public int FoundModules
        {
            get { return m_foundModules.Count; }
        }

        /// <summary>
        /// Returns the loader's own list rather than a copy, so a later FindModules call changes
        /// what the caller is holding.
        /// </summary>
        public List<string> GetFoundModules()
        {
            return m_foundModules;
        }

        /// <summary>
        /// Gets the number of modules loaded
        /// </summary>
        public int LoadedModules
        {
            get { return m_loadedModules.Count; }
        }

        /// <summary>
        /// Gets the loaded module of the given name, or null when it is not loaded
        /// </summary>
        public object GetModule(string moduleName)
        {
            // The name is lowercased to match how StartModule stores keys, so "AVModule" and
            // "avmodule" return the same instance.
            return m_loadedModules[moduleName.ToLower()];
        }

        /// <summary>
        /// Gets the number of forms loaded
        /// </summary>
        public int LoadedForms
        {
            get { return m_loadedForms.Count; }
        }

        /// <summary>
        /// Load and start the GUI portion of the given module
        /// </summary>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        public bool StartForm(string moduleName)
        {
            // Shows the module's form modally and returns only after that form is closed. The
            // result is true only when a form instance was created and shown.
            bool success = false;
            if (m_foundModules.Contains(moduleName.ToLower()))
            {
                string fullClassname = string.Empty;
                // Maps the lowercase module name to the form class inside that module's assembly.
                // A found "wlmodule" has no case here, so it reaches the default branch, which
                // shows the load error and returns false.
                switch (moduleName.ToLower())
                {
                    case "avmodule":
                        fullClassname = "SoldeRia.AV.AVGUI";
                        break;
                    case "fwmodule":
                        fullClassname = "SoldeRia.FW.FWGUI";
                        break;
                    case "pgmodule":
                        fullClassname = "SoldeRia.PG.PGGUI";
                        break;
                    case "scmodule":
                        fullClassname = "SoldeRia.SC.SCGUI";
                        break;
                    case "brmodule":
                        fullClassname = "SoldeRia.BR.BRGUI";
                        break;
                    default:
                        MessageBox.Show("Invalid module selected. Please reinstall the application.", "Load Error");
                        return false;
                }

                // Saves the current cursor and shows the wait cursor while the assembly loads and
                // the form is created. It is put back before the dialog opens, and again in the
                // catch.
                Cursor tempCur = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;

                // Loads by assembly name, for example "AVModule", through the runtime's normal
                // resolution rather than through the path GetFullPath builds.
                Assembly assembly = Assembly.Load(moduleName);
                object obj;
                try
                {
                    // CreateInstance returns null when the type is not in the assembly. An
                    // exception thrown by the form's constructor is caught below, and the method
                    // then returns false.
                    obj = assembly.CreateInstance(fullClassname);

                    Type o = obj.GetType();
                    Cursor.Current = tempCur;
                    if (obj != null)
                    {
                        // Records the foreground window before ShowDialog, which blocks until the
                        // form closes. Focus is then restored to that window, and the form is
                        // disposed.
                        IntPtr hWnd = GetForegroundWindow();
                        (obj as Form).ShowDialog();
                        SetForegroundWindow(hWnd);
                        (obj as Form).Dispose();
                        success = true;
                    }
                }
                catch (Exception)
                {
                    Cursor.Current = tempCur;
                    success = false;
                }
            }
            return success;
        }
        /// <summary>
        /// True when "&lt;moduleName&gt;.dll" exists in the folder from GetFullPath. FindModules
        /// relies on this check.
        /// </summary>
        public bool ModuleExists(string moduleName)
        {
            string path = GetFullPath(moduleName);
            return File.Exists(path);
        }

        /// <summary>
        /// Return the 32x32 icons from the given module
        /// </summary>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        public Icon GetIcon(string moduleName)
        {
            // Loads the DLL from the path FileManagement gives and takes the first manifest
            // resource whose name ends in ".icon.ico". It throws when none exists. The Icon
            // constructor asks for the 32x32 image from that resource.
            string dllPath = FileManagement.GetAbsolutePath(moduleName + ".dll");
            Assembly assembly = Assembly.LoadFrom(dllPath);
            string[] names = assembly.GetManifestResourceNames();
            string resourceName = string.Empty;
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] != null && names[i] != string.Empty && names[i].EndsWith(".icon.ico"))
                {
                    resourceName = names[i];
                    break;
                }
            }
            if (resourceName.Length == 0)
            {
                throw new Exception("Could not find icon resource.");
            }
            return new Icon(assembly.GetManifestResourceStream(resourceName), 32, 32);
        }

        /// <summary>
        /// Return the 32x32 icons from the given module
        /// </summary>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        public Bitmap GetBitmap(string moduleName)
        {
            string dllPath = FileManagement.GetAbsolutePath(moduleName + ".dll");
            Assembly assembly = Assembly.LoadFrom(dllPath);
            string[] names = assembly.GetManifestResourceNames();
            string resourceName = string.Empty;
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] != null && names[i] != string.Empty)
                {
                    //Good enough, because we're not loading all the designer resources
                    int dpi = Utility.IsHiDPI(Screen.PrimaryScreen.Bounds.Height, Screen.PrimaryScreen.Bounds.Width);
                    if (dpi == 2)
                    {
                        if (names[i].EndsWith("64x64.icon.png"))
                        {
                            //if name matches the requested icon, we're done.
                            resourceName = names[i];
                            break;
                        }
                    }
                    else
                    {
                        if (names[i].EndsWith("32x32.icon.png"))
                        {
                            //if name matches the requested icon, we're done.
                            resourceName = names[i];
                            break;
                        }
                    }
                }
            }
            if (resourceName.Length == 0)
            {
                throw new Exception("Could not find logo bitmap resource.");
            }
            return new Bitmap(assembly.GetManifestResourceStream(resourceName));
        }

        /// <summary>
        /// Returns the first embedded resource whose name ends with imageName, or null when none
        /// does, instead of throwing. Because this is a suffix match, "logo.png" would also match a
        /// resource ending in "biglogo.png".
        /// </summary>
        public static Bitmap GetBitmap(string moduleName, string imageName)
        {
            string dllPath = FileManagement.GetAbsolutePath(moduleName + ".dll");
            Assembly assembly = Assembly.LoadFrom(dllPath);
            string[] names = assembly.GetManifestResourceNames();
            string resourceName = string.Empty;
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] != null && names[i] != string.Empty && names[i].EndsWith(imageName))
                {
                    //if name matches the requested icon, we're done.
                    resourceName = names[i];
                    break;
                }
            }
            if (resourceName.Length == 0)
            {
                return null;
            }
            return new Bitmap(assembly.GetManifestResourceStream(resourceName));
        }

        /// <summary>
        /// Return the descriptive name from the given module.
        /// This is read from strings.xml.
        /// </summary>
        /// <param name="moduleName">The module file name</param>
        /// <returns>String containing the name</returns>
        public static string GetDescriptiveName(string moduleName)
        {
            // Returns an empty string when the text cannot be read. A failure in Assembly.LoadFrom
            // happens outside the try and reaches the caller.
            string retVal = string.Empty;
            //load descriptive name from strings.xml
            string typePath = FileManagement.GetAbsolutePath(moduleName + ".dll");
            Assembly assembly = Assembly.LoadFrom(typePath);
            try
            {
                // The resource name is built from the assembly's simple name; for an assembly
                // named AVModule it is "AVModule.strings.xml". A missing resource gives a null
                // stream, the StreamReader constructor then throws, and the catch returns an empty
                // string.
                using (StreamReader read = new StreamReader(assembly.GetManifestResourceStream(string.Format("{0}.strings.xml", assembly.GetName().Name))))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(read);
                    // SelectSingleNode("strings") on the document selects the root element only if
                    // it is named strings. InnerText joins all the text inside it. With any other
                    // root name the node is null, and the resulting exception also yields an empty
                    // string.
                    retVal = doc.SelectSingleNode("strings").InnerText;
                }
            }
            catch (Exception)
            {
                retVal = string.Empty;
            }
            return retVal;
        }

        /// <summary>
        /// Load and return the module specified.
        /// </summary>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        public bool StartModule(string moduleName)
        {
            // Creates the module's main object and stores it in m_loadedModules. It returns true
            // only when that happened, and false for unfound or unknown names, a load failure, or
            // an object that does not implement the expected interface.
            bool success = false;

            if (m_foundModules.Contains(moduleName.ToLower()))
            {
                Assembly assembly = null;
                // A load failure leaves assembly null, so the method returns false without
                // reaching the switch.
                try
                {
                    assembly = Assembly.Load(moduleName);
                }
                catch (Exception)
                {
                    success = false;
                }
                if (assembly == null)
                {
                    return success;
                }
                // Every case follows the same steps: create the class by its full name, cast it
                // with as, which gives null for a missing type or a wrong interface, then wire
                // SendCommand and store the instance under the lowercase name. A name without a
                // case leaves success false.
                switch (moduleName.ToLower())
                {
                    case "avmodule":
                        IAVModule m_module = null;
                        try
                        {
                            object obj_av = assembly.CreateInstance("SoldeRia.AV.AVModule");
                            m_module = obj_av as IAVModule;
                        }
                        catch (Exception)
                        {
                            m_module = null;
                            success = false;
                        }
                        if (m_module != null)
                        {
                            (m_module as ICommandPasser).CommandDelegate = new SendCommandDelegate(SendCommand);
                            m_loadedModules[moduleName.ToLower()] = m_module;
                            success = true;
                        }
                        break;
                    case "fwmodule":
                        IFWModule m_fwModule = null;
                        try
                        {
                            object obj_fw = assembly.CreateInstance("SoldeRia.FW.FWModule");
                            m_fwModule = obj_fw as IFWModule;
                        }
                        catch (Exception)
                        {
                            m_fwModule = null;
                            success = false;
                        }
                        if (m_fwModule != null)
                        {
                            (m_fwModule as ICommandPasser).CommandDelegate = new SendCommandDelegate(SendCommand);
                            m_loadedModules[moduleName.ToLower()] = m_fwModule;
                            success = true;
                        }
                        break;
                    case "pgmodule":
                        IPGModule m_pgImpl = null;
                        try
                        {
                            object obj_pg = assembly.CreateInstance("SoldeRia.PG.PGModule");
                            m_pgImpl = obj_pg as IPGModule;
                        }
                        catch (Exception)
                        {
                            m_pgImpl = null;
                            success = false;
                        }
                        if (m_pgImpl != null)
                        {
                            (m_pgImpl as ICommandPasser).CommandDelegate = new SendCommandDelegate(SendCommand);
                            m_loadedModules[moduleName.ToLower()] = m_pgImpl;
                            success = true;
                        }
                        break;
                    case "scmodule":
                        ISCModule m_scImpl = null;
                        try
                        {
                            object obj_sc = assembly.CreateInstance("SoldeRia.SC.SCModule");
                            m_scImpl = obj_sc as ISCModule;
                        }
                        catch (Exception)
                        {
                            m_scImpl = null;
                            success = false;
                        }
                        if (m_scImpl != null)
                        {
                            (m_scImpl as ICommandPasser).CommandDelegate = new SendCommandDelegate(SendCommand);
                            m_loadedModules[moduleName.ToLower()] = m_scImpl;
                            success = true;
                        }
                        break;
                    case "wlmodule":
                        IWLModule m_wlImpl = null;
                        try
                        {
                            object obj_wl = assembly.CreateInstance("SoldeRia.WL.WLModule");
                            m_wlImpl = obj_wl as IWLModule;
                        }
                        catch (Exception)
                        {
                            m_wlImpl = null;
                            success = false;
                        }
                        if (m_wlImpl != null)
                        {
                            (m_wlImpl as ICommandPasser).CommandDelegate = new SendCommandDelegate(SendCommand);
                            m_loadedModules[moduleName.ToLower()] = m_wlImpl;
                            success = true;
                        }
                        break;
                    case "brmodule":
                        IBRModule m_brImpl = null;
                        try
                        {
                            object obj_br = assembly.CreateInstance("SoldeRia.BR.BRModule");
                            m_brImpl = obj_br as IBRModule;
                        }
                        catch (Exception)
                        {
                            m_brImpl = null;
                            success = false;
                        }
                        if (m_brImpl != null)
                        {
                            (m_brImpl as ICommandPasser).CommandDelegate = new SendCommandDelegate(SendCommand);
                            m_loadedModules[moduleName.ToLower()] = m_brImpl;
                            success = true;
                        }
                        break;
                }
            }

            return success;
        }

        /// <summary>
        /// Tells the AV module to reinitialise its database. It is skipped when that module is not
        /// loaded.
        /// </summary>
        public void ReloadAVDB()
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                (m_loadedModules["avmodule"] as IAVModule).ReinitDB();
            }
        }

        /// <summary>
        /// Turn file scanning on or off
        /// </summary>
        /// <param name="enable"></param>
        public void SetFileScanning(bool enable)
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                (m_loadedModules["avmodule"] as IAVModule).ScanFiles = enable;
            }
        }

        /// <summary>
        /// Turn folder scanning on or off
        /// </summary>
        /// <param name="enable"></param>
        public void SetCardScanning(bool enable)
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                (m_loadedModules["avmodule"] as IAVModule).ScanCards = enable;
            }
        }

        /// <summary>
        /// Return if file scanning is enabled or not
        /// </summary>
        /// <returns>1 if enabled, 0 if disabled</returns>
        public int GetFileScanningStatus()
        {
            // Returns 0 both when scanning is off and when the AV module is not loaded, so the two
            // cases cannot be told apart.
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                if ((m_loadedModules["avmodule"] as IAVModule).ScanFiles == true)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Get which interfaces are enabled for further work.
        /// </summary>
        /// <returns>1 is email, 2 is sms, 4 is mms, 8 is voice, 16 is pics file ops (move, copy, etc), 32 is LBS</returns>
        public int GetControlAppStatus()
        {
            // Adds one flag value for each interface the SC module reports as enabled. For
            // example, email and MMS enabled give 1 + 4 = 5, and all six give 63. The result is 0
            // when the SC module is not loaded.
            int ret = 0;
            string modname = "scmodule";
            if (m_loadedModules.ContainsKey(modname))
            {
                if ((m_loadedModules[modname] as ISCModule).EmailEnabled == true)
                {
                    ret += 1;
                }
                if ((m_loadedModules[modname] as ISCModule).SMSEnabled == true)
                {
                    ret += 2;
                }
                if ((m_loadedModules[modname] as ISCModule).MMSEnabled == true)
                {
                    ret += 4;
                }
                if ((m_loadedModules[modname] as ISCModule).VoiceEnabled == true)
                {
                    ret += 8;
                }
                if ((m_loadedModules[modname] as ISCModule).PictureEnabled == true)
                {
                    ret += 16;
                }
                if ((m_loadedModules[modname] as ISCModule).BrowserPicMonEnabled == true)
                {
                    ret += 32;
                }
            }
            return ret;
        }

        /// <summary>
        /// Set one of the control modules to enable or disable. This will attempt to update
        /// the resource, but if that fails the setting won't be changed.
        /// Email = 1
        /// SMS = 2
        /// MMS = 4
        /// Voice = 8
        /// Pictures = 16
        /// BrowserPicMonitoring = 32
        /// </summary>
        /// <param name="i">Value signifying the module to change. Add them each together and set each via it's value to set multiple modules.</param>
        /// <param name="enable">Value to set enable or disable.</param>
        /// <returns>True if successful, false if not.</returns>
        public bool SetControlAppStatus(ExtensionAPI.ControlInterfaces i, bool enable)
        {
            // True means the SC module was loaded and SetInterfaceState returned without throwing.
            // False covers both a missing module and an exception.
            bool ret = false;
            try
            {
                string modname = "scmodule";
                if (m_loadedModules.ContainsKey(modname))
                {
                    (m_loadedModules[modname] as ISCModule).SetInterfaceState(i, enable);
                    ret = true;
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Same result rule as SetControlAppStatus: true only when the SC module is loaded and the
        /// call returns without throwing.
        /// </summary>
        public bool SendAppControlLog(ExtensionAPI.LogTypes logType)
        {
            bool ret = false;
            try
            {
                string modname = "scmodule";
                if (m_loadedModules.ContainsKey(modname))
                {
                    (m_loadedModules[modname] as ISCModule).SendAppControlLog(logType);
                    ret = true;
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns false when the module is not loaded or fails, so the caller learns that the wipe
        /// did not happen. BackupData and RestoreData behave the same way.
        /// </summary>
        public bool WipeDevice()
        {
            bool ret = false;
            try
            {
                if (m_loadedModules.ContainsKey("wlmodule"))
                {
                    (m_loadedModules["wlmodule"] as IWLModule).WipeDevice();
                    ret = true;
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Passes on the BR module's own result. It returns false when that module is not loaded or
        /// when the call throws.
        /// </summary>
        public bool BackupData()
        {
            bool ret = false;
            try
            {
                if (m_loadedModules.ContainsKey("brmodule"))
                {
                    ret = (m_loadedModules["brmodule"] as IBRModule).BackupData();
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// The token is handed unchanged to the BR module. The result follows the same rule as
        /// BackupData.
        /// </summary>
        public bool RestoreData(string token)
        {
            bool ret = false;
            try
            {
                if (m_loadedModules.ContainsKey("brmodule"))
                {
                    ret = (m_loadedModules["brmodule"] as IBRModule).RestoreData(token);
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Does nothing when the firewall module is not loaded, and reports nothing back to the
        /// caller.
        /// </summary>
        public void SetFireWall()
        {
            if (m_loadedModules.ContainsKey("fwmodule"))
            {
                (m_loadedModules["fwmodule"] as IFWModule).SetFirewall();
            }
        }

        /// <summary>
        /// Temporarily stop file system events
        /// </summary>
        public void PauseCardScans(bool pause)
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                (m_loadedModules["avmodule"] as IAVModule).PauseCardScans(pause);
            }
        }

        /// <summary>
        /// Combines the application folder with "&lt;moduleName&gt;.dll". If that throws, it falls
        /// back to a relative path such as ".\AVModule.dll", which is resolved against the current
        /// directory.
        /// </summary>
        private string GetFullPath(string moduleName)
        {
            try
            {
                return Path.Combine(Utility.GetAppDir(), moduleName + ".dll");
            }
            catch (Exception)
            {
                return string.Format(@".\{0}.dll", moduleName);
            }
        }

        /// <summary>
        /// The three PG filtering setters and ReloadPGData each pass their call through only when
        /// the PG module is loaded, and are silently skipped otherwise.
        /// </summary>
        public void SetCallFiltering(bool enable)
        {
            if (m_loadedModules.ContainsKey("pgmodule"))
            {
                (m_loadedModules["pgmodule"] as IPGModule).SetCallBlock(enable);
            }
        }

        public void SetMessageFiltering(bool enable)
        {
            if (m_loadedModules.ContainsKey("pgmodule"))
            {
                (m_loadedModules["pgmodule"] as IPGModule).SetMessageBlock(enable);
            }
        }

        public void SetShortcodeFiltering(bool enable)
        {
            if (m_loadedModules.ContainsKey("pgmodule"))
            {
                (m_loadedModules["pgmodule"] as IPGModule).SetShortcodeBlock(enable);
            }
        }

        public void ReloadPGData()
        {
            if (m_loadedModules.ContainsKey("pgmodule"))
            {
                (m_loadedModules["pgmodule"] as IPGModule).LoadLists();
            }
        }

        #region ICommandPasser Members

        /// <summary>
        /// Write-only. Setting null makes SendCommand drop commands without error.
        /// </summary>
        public SendCommandDelegate CommandDelegate
        {
            set
            {
                this.m_comDel = value;
            }
        }

        /// <summary>
        /// Every loaded module holds this method as its command delegate. Commands are forwarded
        /// only when the owner has set m_comDel, and are otherwise discarded.
        /// </summary>
        private void SendCommand(ExtensionAPI.Commands command)
        {
            if (m_comDel != null)
            {
                m_comDel(command);
            }
        }

        #endregion

        #region ICommandPasser Members

        public SoldeRia.SecurityShield.ControllerClient ParentController
        {
            set
            {
                m_control = value;
            }
        }

        #endregion

        /// <summary>
        /// Expects the scanId that was passed to ScanWithFeedback.
        /// </summary>
        public void CancelScan(int id)
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                (m_loadedModules["avmodule"] as IAVModule).CancelScan(id);
            }
        }

        #region ICommandPasser Members

        /// <summary>
        /// Returns 0 when the AV module is not loaded. Like GetQuarantineCount, this value cannot
        /// be told apart from a real count of zero.
        /// </summary>
        public int GetActiveThreatCount()
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                return (m_loadedModules["avmodule"] as IAVModule).GetActiveThreatVirusCount();
            }
            return 0;
        }

        public int GetQuarantineCount()
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                return (m_loadedModules["avmodule"] as IAVModule).GetQuarantineVirusCount();
            }
            return 0;
        }

        /// <summary>
        /// Skipped when the AV module is not loaded.
        /// </summary>
        public void ShowQuarantineUI()
        {
            if (m_loadedModules.ContainsKey("avmodule"))
            {
                (m_loadedModules["avmodule"] as IAVModule).ShowQuarantineUI();
            }
        }

        #endregion
    }
}
