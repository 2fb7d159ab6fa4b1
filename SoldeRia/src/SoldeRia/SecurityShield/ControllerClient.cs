using System;
using System.Text;
using System.Collections;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Forms;
using SoldeRia.Customization;

namespace SoldeRia.SecurityShield
{
    public sealed class ControllerClient
    {
        /// <summary>
        /// Created once, the first time the class is used; the constructor checks the licence and
        /// loads the customization before any caller gets the instance.
        /// </summary>
        private static readonly ControllerClient instance = new ControllerClient();

        private string m_licenseValue = string.Empty;
        private LicenseStates m_licenseState;
        private string m_appName = string.Empty;
        private string m_brand = string.Empty;
        private string m_company = string.Empty;
        private AsynchronousClient socket = new AsynchronousClient();
        private ICustomization custom = null;
        private Queue m_msgQueue = new Queue();
        private ManualResetEvent m_messageBlocker = new ManualResetEvent(true);
        private Mutex m_queueMutex = new Mutex();
        private bool m_isProcessingMsgs;
        private TriggerListener tlist;
        private ProfileManager profman;
        private System.Windows.Forms.Timer abortTimer;
        private bool m_doNotAbort;
        private UpdateResult m_result;

        private ControllerClient()
        {
            // Runs before custom is loaded, so it must not depend on the customization.
            m_licenseState = CheckLicense();
            custom = CustomizationUtility.LoadCustomizationDll();
            custom.ErrorHandler = new ErrorHandler(ErrorProcessor);
            custom.MessageHandler = new MessageHandler(MessageProcessor);
            tlist = new TriggerListener();
            tlist.IPCNotify += new IPCNotificationEventHandler(tlist_IPCNotify);
            profman = ProfileManager.GetProfile();
        }

        private void tlist_IPCNotify(object sender, IPCNotifyEventArgs e)
        {
            if (e.Notification == IPCNotifications.UnlockProfile)
            {
                profman.LoadProfileFromFile();
            }
        }

        public static ControllerClient GetController()
        {
            return instance;
        }

        public bool SendCommand(ExtensionAPI.Commands command)
        {
            // Wire format is "com:" followed by the numeric command value, e.g. "com:3".
            if (socket.SendMessage(("com:" + ((int)command).ToString())))
                return true;
            else
                return false;
        }

        public bool SendFilePath(string path)
        {
            if (socket.SendMessage("restore:" + path))
                return true;
            else
                return false;
        }

        public int GetStatus(ExtensionAPI.Filters filter)
        {
            // Returns 0 when the send fails or the reply is not a number, so 0 cannot be told
            // apart from a real status of 0.
            if (socket.SendMessage(("status:" + ((int)filter).ToString())))
            {
                string response = socket.GetResponse();
                int ret = 0;

                try
                {
                    ret = Convert.ToInt32(response);
                }
                catch (FormatException)
                {
                    ret = 0;
                }

                return ret;
            }

            return 0;
        }

        public LicenseStates CheckLicense(out string license)
        {
            license = string.Empty;
            try
            {
                // always check, just to be sure.
                string lic = Utility.GetRegistryValue(@"License", "");
                license = lic;
                // Validation runs only when the registry value differs from the cached one.
                // Clearing the cache on error makes the next call validate again.
                if (!m_licenseValue.Equals(lic))
                {
                    try
                    {
                        m_licenseState = Utility.Validate(new StringBuilder(lic));
                        m_licenseValue = lic;
                    }
                    catch (Exception)
                    {
                        // some error occured, this just will irritate
                        m_licenseState = LicenseStates.ErrorInvalidLicense;
                        m_licenseValue = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                // some error occured, this just will irritate
                m_licenseState = LicenseStates.ErrorInvalidLicense;
                m_licenseValue = string.Empty;
            }

            return m_licenseState;
        }

        public LicenseStates CheckLicense()
        {
            string lic;
            return this.CheckLicense(out lic);
        }

        /// <summary>
        /// This name will be consinstent with solderia.exe title bar
        /// </summary>
        public string AppName
        {
            get
            {
                // Each name is fetched once and cached. An empty result is not cached, so it is
                // looked up again on the next read.
                if (m_appName.Length == 0)
                {
                    m_appName = GetAppName();
                }

                return m_appName;
            }
        }

        public string Company
        {
            get
            {
                if (m_company.Length == 0)
                {
                    m_company = GetCompany();
                }

                return m_company;
            }
        }

        /// <summary>
        /// This name will be consinstent with solderia.exe title bar
        /// </summary>
        public string Brand
        {
            get
            {
                if (m_brand.Length == 0)
                {
                    m_brand = GetBrand();
                }

                return m_brand;
            }
        }

        #region Update routine code
        private string GetBrand()
        {
            if (custom == null)
                custom = CustomizationUtility.LoadCustomizationDll();

            // Errors from the customization yield an empty name instead of an exception.
            try
            {
                return custom.BrandName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private string GetCompany()
        {
            if (custom == null)
                custom = CustomizationUtility.LoadCustomizationDll();

            try
            {
                return custom.CompanyName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private string GetAppName()
        {
            if (custom == null)
                custom = CustomizationUtility.LoadCustomizationDll();

            try
            {
                return custom.ApplicationName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        #region update profile functions

        // Lets the UI note the attempt to contact the server for an update.
        // If the server does not respond, the abort timer notifies the UI.
        public bool UpdateNow(UpdateResult result)
        {
            //This function begins update routine.
            //the user can expect an update message after the update is complete.

            bool ret = true;

            try
            {
                // Subscribed on every call, so reusing one UpdateResult for several updates adds
                // UpdateCompleted again each time.
                result.UpdateCompleted += new Shared.UpdateResultCompleteDelegate(UpdateCompleted);
                profman.GetUpdateAllSettings(result);
            }
            catch(Exception)
            {
                ret = false;
            }

            // Started even when starting the update threw, so the UI is always told the outcome
            // within 45 seconds.
            StartAbortTimer(result);

            return ret;
        }
        private void StartAbortTimer(UpdateResult ur)
        {
            // If Update process takes longer than 45 seconds, we don't want the UI to be 
            // indefinitely waiting for a signal that is never going to come.

            if (abortTimer != null)
            {
                // Only one abort timer is live; a new update replaces the previous one.
                abortTimer.Enabled = false;
            }

            abortTimer = new System.Windows.Forms.Timer();
            // Interval is in milliseconds: 45000 ms = 45 s.
            abortTimer.Interval = 45000;
            abortTimer.Tick += new EventHandler(TimerTick_Abort);
            abortTimer.Enabled = true;
            m_doNotAbort = false;
            m_result = ur;
        }
        private void TimerTick_Abort(object sender, EventArgs e)
        {
            // kill this timer so that it doesn't fire again.

            abortTimer.Enabled = false;

            try
            {
                if (!m_doNotAbort)
                {
                    // Signals failed to be received from server
                    // Clean up all pending soap calls
                    // Notify UI and further UI will notify its subscribers.
                    profman.AbortSOAPCalls();
                    // AbortAll gets the translated connection message that the UI shows.
                    m_result.AbortAll(Xlation.Instance.Get("XLtheconnectiont"));
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Avoid memory leaks
                abortTimer = null;
                // Cleared in every case so a late tick cannot act on a finished update.
                m_result = null;
            }
        }

        private void UpdateCompleted(UpdateResult res)
        {
            //time to reload the profile if the update was successful
            //otherwise, we would keep the old setting as is.
            //I will notify the ui.....
            // The update has ended, so the abort timer must not report it as a failure later.
            m_doNotAbort = true;
            if (res.success)
            {
                //Notify the extension that profile has been updated...
                SendCommand(ExtensionAPI.Commands.ReloadProfileFromFile);

                if (profman.AVLoadAllowed == true)
                {
                    SendCommand(ExtensionAPI.Commands.ReloadAVDatabase);
                }

                if (profman.PGLoadAllowed == true)
                {
                    SendCommand(ExtensionAPI.Commands.ReloadFilterLists);
                }

                if (profman.FWLoadAllowed == true)
                {
                    //no need to construct rules call from here, as the ext do it automatically, after reading the profile
                    SendCommand(ExtensionAPI.Commands.SetFireWall);
                }
            }
            // The UI callback runs whether the update succeeded or not.
            if (res.d_Completed != null)
            {
                res.d_Completed(res);
            }
        }

        private void GetFirewallRulesCompleted(bool success)
        {
            if (success)
            {
                SendCommand(ExtensionAPI.Commands.SetFireWall);
            }
        }

        private void GetVirusGuardDefinitionCompleted(bool success)
        {
            if (success)
            {
                SendCommand(ExtensionAPI.Commands.ReloadAVDatabase);
            }
        }

        private void UpdateProfileFromServerCompleted(bool success)
        {
            if (success)
            {
                SendCommand(ExtensionAPI.Commands.ReloadProfileFromFile);
            }
        }

        private void GetPointGuardRulesCompleted(bool success)
        {
            if (success)
            {
                SendCommand(ExtensionAPI.Commands.ReloadFilterLists);
            }
        }

        private void MessageProcessor(string body, string caption, System.Windows.Forms.MessageBoxButtons buttons,
            DialogResultDelegate resultCallback, params object[] args)
        {
            this.EnqueueSimpleMessage(body, caption, buttons, MessageType.Message, resultCallback, args);
        }

        private void ErrorProcessor(object err, string type)
        {
            // Exact type match: types derived from Exception take the else branch, where the type
            // string becomes the body.
            if (err.GetType() == typeof(Exception))
            {
                string errStr = (err as Exception).Message;
                if ((err as Exception).InnerException != null)
                {
                    // Checking for the error message that is due to extra assembly missing from the plugins folder
                    // in the event the localized version of the error xlation string fails
                    if (((err as Exception).InnerException.Message.IndexOf("Could not find resource assembly") != -1)
                        || ((err as Exception).InnerException.Message.IndexOf("optional resource assembly") != -1))
                    {
                        // The inner message and type name are appended so the cause can still be
                        // seen if the translated text is missing.
                        errStr += string.Format(" ({0} Error type: {1})", (err as Exception).InnerException.Message,
                            (err as Exception).InnerException.GetType().ToString());
                    }
                }

                // if the type is an exception, we need to translate the error string we get
                this.EnqueueSimpleMessage(errStr, type, System.Windows.Forms.MessageBoxButtons.OK,
                    MessageType.Error, null, new object[] { });
            }
            else
            {
                // the error is also the caption
                this.EnqueueSimpleMessage(type, "Exception Handled", System.Windows.Forms.MessageBoxButtons.OK,
                    MessageType.Error, null, new object[] { });
            }
        }

        private void EnqueueSimpleMessage(string body, string caption, System.Windows.Forms.MessageBoxButtons buttons,
            MessageType type, DialogResultDelegate resultCallback, params object[] args)
        {
            // enqueue the message and be done with it
            m_queueMutex.WaitOne();
            m_msgQueue.Enqueue(new MessageEx(body, caption, buttons, type, resultCallback, args));
            bool startWorker = !this.m_isProcessingMsgs;
            this.m_isProcessingMsgs = true;
            m_queueMutex.ReleaseMutex();

            // The flag is set here under the mutex and cleared by the worker when it finds the
            // queue empty, so one worker shows the messages, one after another.
            if (startWorker)
            {
                Thread msgThread = new Thread(ProcessMessageQueue);
                msgThread.Start();
            }
        }

        private void ProcessMessageQueue()
        {
            // Waits until the blocker event is signalled; it starts signalled.
            this.m_messageBlocker.WaitOne(); // blocking
            this.m_isProcessingMsgs = true;
            this.m_queueMutex.WaitOne();

            while (this.m_msgQueue.Count > 0)
            {
                MessageEx curMsg = (MessageEx)this.m_msgQueue.Dequeue();
                // The dialog and its callback run without the mutex, so callers can queue more
                // messages meanwhile.
                this.m_queueMutex.ReleaseMutex();

                MessageBoxIcon icon = MessageBoxIcon.Information;
                // Errors get an exclamation icon, questions with more than an OK button get a
                // question icon, and everything else gets information.
                if (curMsg.Type == MessageType.Error)
                    icon = MessageBoxIcon.Exclamation;
                else if (curMsg.Buttons != MessageBoxButtons.OK)
                    icon = MessageBoxIcon.Question;

                DialogResult dr = System.Windows.Forms.MessageBox.Show(curMsg.Body, curMsg.Caption, curMsg.Buttons, 
                    icon, MessageBoxDefaultButton.Button1);
                if (curMsg.ResultCallback != null)
                {
                    // The callback runs on this worker thread, not on the UI thread.
                    curMsg.ResultCallback(dr, curMsg.CallbackArguments);
                }
                this.m_queueMutex.WaitOne();
            }

            this.m_isProcessingMsgs = false;
            this.m_queueMutex.ReleaseMutex();
        }

        private struct MessageEx
        {
            public MessageEx(string body, string caption, System.Windows.Forms.MessageBoxButtons buttons, MessageType type, DialogResultDelegate resultCallback, params object[] args)
            {
                this.body = body;
                this.caption = caption;
                this.buttons = buttons;
                this.type = type;
                this.resultCallback = resultCallback;
                this.args = args;
            }

            public string Display
            {
                get { return caption; }
            }

            public override string ToString()
            {
                return caption;
            }

            public string Body
            {
                get { return body; }
                set { body = value; }
            }

            public string Caption
            {
                get { return caption; }
                set { caption = value; }
            }

            public MessageBoxButtons Buttons
            {
                get { return buttons; }
                set { buttons = value; }
            }

            public MessageType Type
            {
                get { return type; }
                set { type = value; }
            }

            public DialogResultDelegate ResultCallback
            {
                get { return resultCallback; }
            }

            public object[] CallbackArguments
            {
                get { return args; }
            }

            private string body, caption;
            private System.Windows.Forms.MessageBoxButtons buttons;
            private MessageType type;
            private DialogResultDelegate resultCallback;
            private object[] args;
        }

        public enum MessageType : int
        {
            Message = 1,
            Error
        }

        #endregion

        public void ReportVirusRestoration(string filename, string virusname)
        {
            // Only the file path is sent, as "restore:" followed by the path; the virus name is
            // not used.
            SendFilePath(filename);
        }
        #endregion
    }
}
