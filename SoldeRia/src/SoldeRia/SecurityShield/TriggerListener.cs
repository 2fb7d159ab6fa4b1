/*
 * Turns named window messages into .NET events, and separately registers or unregisters a MAPI SMS
 * component in smsmsint.dll. The constructor creates a hidden MessageWindow sink that registers
 * each message name. Its WndProc matches the incoming id and calls OnDMCommand, OnIPCNotify or
 * OnShutdownReceived on the owning listener, and each of those raises its event while holding a
 * lock on the listener. Either shutdown message disposes the listener after the event, and that
 * disposes the sink. RegisterMapiRule loads the DLL and keeps its handle in hLibModule, which
 * UnRegisterMapiRule frees after a successful unregister.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;
using OpenNETCF.Win32;

namespace SoldeRia.SecurityShield
{
    public class TriggerListener : System.ComponentModel.Component, IDisposable 
    {
        private string[] m_windowTitles = new string[] {"moduleloader.exe", "launcher.exe" };

        public event DeviceManagementEventHandler DMCommand;
        public event IPCNotificationEventHandler IPCNotify;
        public event EventHandler ShutdownReceived;

        /// <summary>
        /// Owned by this listener and disposed in Dispose(bool). It is created in the constructor,
        /// so messages can arrive as soon as the listener exists.
        /// </summary>
        private WindowSink windowSink;

        public TriggerListener()
        {
            // Ctor
            windowSink = new WindowSink(this);
        }

        /// <summary>
        /// RegisterMapiRule treats a return of 0 from this export as successful registration.
        /// </summary>
        [DllImportAttribute("smsmsint.dll", EntryPoint="MapiDllRegisterServer")]
        public static extern int MapiDllRegisterServer();

        /// <summary>
        /// UnRegisterMapiRule treats a zero return from this export as success.
        /// </summary>
        [DllImportAttribute("smsmsint.dll", EntryPoint="MapiDllUnRegisterServer")]
        public static extern IntPtr MapiDllUnRegisterServer();

        [DllImportAttribute("smsmsint.dll", EntryPoint="SetShortcodeBlocking")]
        public static extern void SetShortcodeBlocking(bool enableShortcodeBlocking);

        [DllImportAttribute("coredll.dll", EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(string libName);

        [DllImportAttribute("coredll.dll", EntryPoint = "FreeLibrary")]
        public static extern bool FreeLibrary(IntPtr hLibModule);

        /// <summary>
        /// Declared with SetLastError so the code read here belongs to the LoadLibrary call just
        /// before it.
        /// </summary>
        [DllImport("coredll.dll",EntryPoint ="GetLastError", SetLastError=true)]
            private static extern UInt32 GetLastErrorCe();

        /// <summary>
        /// Module handle kept between calls: RegisterMapiRule loads only while it is zero, and
        /// UnRegisterMapiRule frees it and resets it to zero.
        /// </summary>
        IntPtr hLibModule;

        /// <summary>
        /// Returns true only when the DLL is loaded and its registration export returns 0. A load
        /// failure, a nonzero return or a missing export all give false.
        /// </summary>
        public bool RegisterMapiRule()
        {
            bool returnVal = false;
            
            // Loading only while the handle is zero keeps repeated calls from adding further
            // references to the module.
            if (hLibModule == IntPtr.Zero)
            {
                hLibModule = LoadLibrary("smsmsint.dll");
            }

            if (hLibModule == IntPtr.Zero)
            {
                // Read at once, before any other native call can overwrite the thread's last
                // error.
                UInt32 err = GetLastErrorCe();
                GetErrorMessage((int)err);
            }
            else
            {
            

                try
                {
                    if( MapiDllRegisterServer() == 0 )
                    {
                        returnVal = true;
                    }
                }
                catch (MissingMethodException)
                {
                    // The P/Invoke layer throws MissingMethodException when the loaded DLL lacks
                    // the named export, and that counts as a failed registration.
                    returnVal = false;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Returns true without calling into the DLL when the registry check below finds its CLSID
        /// key, and also when the DLL file is absent. Otherwise it returns true only if the
        /// unregister export returns zero.
        /// </summary>
        public bool UnRegisterMapiRule()
        {
            if (TelronexMapiRegistered()) return true;

            bool isUnregistered = false;

            // Without the file there is nothing to unregister, so that case counts as already
            // unregistered.
            if (System.IO.File.Exists(@"\Windows\smsmsint.dll"))
            {
                IntPtr hErr = IntPtr.Zero;
                try
                {
                    hErr = MapiDllUnRegisterServer();
                }
                catch (MissingMethodException)
                {
                    return false;
                }

                if (hErr == IntPtr.Zero)
                {
                    // The handle is released only if RegisterMapiRule loaded it. Resetting it to
                    // zero lets a later RegisterMapiRule load the DLL again.
                    if (hLibModule != IntPtr.Zero)
                    {
                        isUnregistered = FreeLibrary(hLibModule);
                        hLibModule = IntPtr.Zero;
                    }
                    isUnregistered = true;
                }
            }
            else
            {
                isUnregistered = true;
            }

            return isUnregistered;

        }

        /// <summary>
        /// Reports whether an InprocServer32 subkey exists for the fixed CLSID under
        /// HKEY_CLASSES_ROOT. Any exception while opening the key yields false.
        /// </summary>
        private bool TelronexMapiRegistered()
        {
            RegistryKey classKey;

            bool bRegistered;

            bRegistered = false;

            try
            {
                // Open the CLSID\{InprocServer32} for the GUID for the 
                // Telronex SMS in-process (.dll) SMS adapter.
                classKey = Registry.ClassesRoot.OpenSubKey(
                    @"CLSID\{3AB4C10E-673C-494c-98A2-CC2E91A48115}\InprocServer32");

                // Only whether the key exists matters; no value under it is read.
                bRegistered = (classKey != null);
            
                // An opened registry key must be closed
                try
                {
                    // Errors while closing are swallowed so they cannot change the answer already
                    // computed.
                    if (classKey != null) classKey.Close();
                }
                catch (Exception)
                {
                }
            }
            catch
            {
                bRegistered = false;
            }

            return bRegistered;
        }

        #region Message Windows

        /// <summary>
        /// Hidden message window tied to one listener. RegisterWindowMessage hands out its ids at
        /// run time, so they are kept in fields rather than constants.
        /// </summary>
        internal class WindowSink : MessageWindow 
        {
            private uint msgAVStart;
            private uint msgAVStop;
            private uint msgUnload;
            private uint msgScanDev;
            private uint msgScanCard;
            private uint msgUpdateProf;
            private uint msgUpdateAV;
            private uint msgUpdateFW;
            private uint msgUpdatePG;
            private uint msgShutDownFW;
            private uint msgProfLock;
            private uint msgProfUnlock;
            private uint msgSendLogs;
            private uint msgUpdateSystemSettings;
            private uint msgRealLog;
            private uint msgContactLog;
            private uint msgAppLog;
            private uint msgUnlockedByPassword;
            
            private System.Collections.Hashtable registeredWindowMessages = new System.Collections.Hashtable();
            [DllImport("coredll.dll", EntryPoint = "RegisterWindowMessage")]
            internal static extern UInt32 RegisterWindowMessage(StringBuilder input);

            TriggerListener trigger;
      
            /// <summary>
            /// RegisterWindowMessage returns the same id to every process that registers the same
            /// name, which is how outside senders reach this window.
            /// </summary>
            public WindowSink(TriggerListener t)
            {
                trigger = t;

                // Start AV Emgine
                msgAVStart = RegisterWindowMessage(new StringBuilder("SoldeRiaDMStart"));
                // Stop AV Engine
                msgAVStop = RegisterWindowMessage(new StringBuilder("SoldeRiaDMStop"));
                // Command to Unload Program
                msgUnload = RegisterWindowMessage(new StringBuilder("SoldeRiaDMUnload"));
                // Scan Device
                msgScanDev = RegisterWindowMessage(new StringBuilder("SoldeRiaDMScanDev"));
                // Scan Card
                msgScanCard = RegisterWindowMessage(new StringBuilder("SoldeRiaDMScanCard"));
                // Update Configuration Settings
                msgUpdateProf = RegisterWindowMessage(new StringBuilder("SoldeRiaDMUpdateProfile"));
                // These three ids map, in WndProc, to the AV database, firewall rule and PG rule
                // update commands.
                msgUpdateAV = RegisterWindowMessage(new StringBuilder("SoldeRiaDMUpdateAV"));
                msgUpdateFW = RegisterWindowMessage(new StringBuilder("SoldeRiaDMUpdateFW"));
                msgUpdatePG = RegisterWindowMessage(new StringBuilder("SoldeRiaDMUpdatePG"));
                // Send all logs
                msgSendLogs = RegisterWindowMessage(new StringBuilder("SoldeRiaDMSendLogs"));
                // Shut down Firewall
                msgShutDownFW = RegisterWindowMessage(new StringBuilder("SoldeRiaDMShutDown"));
                // Update System Settings
                msgUpdateSystemSettings = RegisterWindowMessage(new StringBuilder("SoldeRiaDMUpdateSystemSettings"));
                // Lock Profile
                msgProfLock = RegisterWindowMessage(new StringBuilder("SoldeRiaIPCLockingProfile"));
                // Unlock Profile
                msgProfUnlock = RegisterWindowMessage(new StringBuilder("SoldeRiaIPCUnlockingProfile"));
                // Send App logs
                msgAppLog = RegisterWindowMessage(new StringBuilder("SoldeRiaDMSendAppLog"));
                // Send Contact logs
                msgContactLog = RegisterWindowMessage(new StringBuilder("SoldeRiaDMSendContactLog"));
                // Send Real-time logs
                msgRealLog = RegisterWindowMessage(new StringBuilder("SoldeRiaDMSendRealLog"));
                // On Unlocked
                msgUnlockedByPassword = RegisterWindowMessage(new StringBuilder("SoldeRiaDMUnlocked"));
            }

            /// <summary>
            /// Compares the id against each registered message in turn and raises at most one event
            /// per message. A message that matches none only gets Result set before reaching the
            /// base handler.
            /// </summary>
            protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message msg)
            {
                if (msg.Msg == msgAVStart)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.EnableAV));
                }
                else if(msg.Msg == msgAVStop)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.DisableAV));
                }
                else if(msg.Msg == msgUnload)
                {
                    // Unload and firewall shutdown both end in OnShutdownReceived, which disposes
                    // the listener and, through it, this window.
                    trigger.OnShutdownReceived(new EventArgs());
                }
                else if(msg.Msg == msgScanDev)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.ScanDevice));
                }
                else if(msg.Msg == msgScanCard)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.ScanCard));
                }
                else if(msg.Msg == msgUpdateProf)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.UpdateProfile));
                }
                else if(msg.Msg == msgUpdateAV)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.UpdateAVDatabase));
                }
                else if (msg.Msg == msgUpdateFW)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.UpdateFWRules));
                }
                else if (msg.Msg == msgUpdatePG)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.UpdatePGRules));
                }
                else if (msg.Msg == msgAppLog)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.SendAppLog));
                }
                else if (msg.Msg == msgContactLog)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.SendContactLog));
                }
                else if (msg.Msg == msgRealLog)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.SendRealTimeLog));
                }
                else if(msg.Msg == msgSendLogs)
                {
                    SoldeRia.FileManagement.Log("DM-SendLog","'Send Logs' command not implemented");
                }
                else if(msg.Msg == msgShutDownFW)
                {
                    trigger.OnShutdownReceived(new EventArgs());
                }
                else if(msg.Msg == msgProfLock)
                {
                    // The lock and unlock profile pair goes to IPCNotify rather than DMCommand.
                    trigger.OnIPCNotify(new IPCNotifyEventArgs(IPCNotifications.LockProfile));
                }
                else if(msg.Msg == msgProfUnlock)
                {
                    trigger.OnIPCNotify(new IPCNotifyEventArgs(IPCNotifications.UnlockProfile));
                }
                else if(msg.Msg == msgUpdateSystemSettings)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.UpdateSystemSettings));
                }
                else if (msg.Msg == msgUnlockedByPassword)
                {
                    trigger.OnDMCommand(new DMEventArgs(DMEventTypes.UnlockedByPassword));
                }

                // Result is set to zero for every message, matched or not, before the base handler
                // runs.
                msg.Result = (IntPtr)0;
                base.WndProc (ref msg);
            }
        }
        #endregion


        #region ShutDown

       
        /// <summary>
        /// Handlers run synchronously on the thread that pumps the message window while the lock is
        /// held, so a slow handler delays the handling of later messages.
        /// </summary>
        public virtual void OnDMCommand(DMEventArgs e)
        {
            // Locking on the instance keeps the three raise methods from running handlers at the
            // same time.
            lock (this)
            {
                if (DMCommand != null) DMCommand(this, e);
            }
        }

        public virtual void OnIPCNotify(IPCNotifyEventArgs e)
        {
            lock (this)
            {
                if (IPCNotify != null) IPCNotify(this, e);
            }
        }

        /// <summary>
        /// Handlers run while the listener is still alive, and it is disposed only afterwards. A
        /// second shutdown message does no more work, because Dispose(bool) checks the disposed
        /// flag.
        /// </summary>
        public virtual void OnShutdownReceived(EventArgs e)
        {
            lock (this)
            {
                if (ShutdownReceived != null) ShutdownReceived(this, e);
            }
            Dispose();
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Finalization is suppressed because the explicit path has already released the sink.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        /// <summary>
        /// The disposed flag makes repeated calls harmless, including the one from
        /// OnShutdownReceived. The sink is disposed only on the explicit path (disposing true).
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed) return;
            disposed = true;
            if (disposing) windowSink.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Bit flags combined with OR. GetErrorMessage uses AllocateBuffer together with
        /// FromSystem.
        /// </summary>
        [Flags]
            public enum FormatMessageFlags
            {
                AllocateBuffer = 0x00000100,
                IgnoreInserts  = 0x00000200, 
                FromString     = 0x00000400, 
                FromHModule    = 0x00000800,
                FromSystem     = 0x00001000, 
                ArgumentArray  = 0x00002000,
                MaxWidthMask   = 0x000000FF
            }

            /// <summary>
            /// With AllocateBuffer the system allocates lpBuffer itself and returns the number of
            /// characters written, or 0 on failure.
            /// </summary>
            [DllImport("coredll", EntryPoint = "FormatMessageW")]
            internal static extern int FormatMessage(FormatMessageFlags dwFlags, 
                int lpSource, int dwMessageId, int dwLanguageId, out IntPtr lpBuffer, int nSize, int[] Arguments);

            /// <summary>
            /// Returns the system text for a Windows error code. When FormatMessage returns 0 it
            /// falls back to the number in decimal and hex, e.g. 126 gives "Error 126 (0x7E)".
            /// </summary>
            internal static string GetErrorMessage(int ErrNo)
            {
                IntPtr lpBuffer;
                int len = FormatMessage(FormatMessageFlags.AllocateBuffer|FormatMessageFlags.FromSystem, 
                    0, ErrNo, 0, out lpBuffer, 0, null);
                if(len==0) return string.Format("Error {0} (0x{0:X})", ErrNo);

                // Copies exactly len characters from the native buffer, which FormatMessage
                // filled.
                string Msg = OpenNETCF.Runtime.InteropServices.MarshalEx.PtrToStringUni(lpBuffer, 0, len);
                // The native buffer is released only after its text has been copied into the
                // managed string.
                OpenNETCF.Runtime.InteropServices.MarshalEx.FreeHGlobal(lpBuffer);
                return Msg;
            }

            public delegate void VirusRestoreEventHandler(object sender, RestoreEventArgs e);

            /// <summary>
            /// Carries a file name and a virus name. With the parameterless constructor both stay
            /// empty strings rather than null.
            /// </summary>
            public class RestoreEventArgs : EventArgs
            {
		        internal string m_file = string.Empty;
                internal string m_virus =string.Empty;

                public RestoreEventArgs(string filename, string virusname)
                {
                    m_file = filename;
                    m_virus = virusname;
                }
                public RestoreEventArgs()
                {
                }	

                public string FileName
                {
                    get { return m_file; }
                }

                public string VirusName
                {
                    get { return m_virus; }
                }
            }

    }

}
