/*
 * Shows the progress of a backup or restore in a two-row list of contacts and calendars, and runs
 * the work on a BackgroundWorker. The constructor sets the heading and binds doWork to BackupData
 * or RestoreData according to the mode. On load, a backup starts at once. A restore first shows a
 * token panel: its Enter handler checks the token's format, probes the server with it, and only on
 * success stores it and starts the worker. DeviceUtility events arrive on the worker thread and
 * are marshalled with Invoke to update the rows.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using SoldeRia.SecurityShield;

namespace SoldeRia.BR
{
    /// <summary>
    /// Backup/Restore Status.
    /// </summary>
    public class Status : System.Windows.Forms.Form
    {
        /// <summary>
        /// Parameterless operation chosen by AssignWork and run by work_DoWork on the worker
        /// thread.
        /// </summary>
        private delegate void DoWork();

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel pnlStatus;
        private System.Windows.Forms.MainMenu mnuToken;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.Panel pnlToken;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label3;

        private BackgroundWorker work;
        private DoWork doWork;

        private Xlation loc = Xlation.Instance;
        private StatusMode m_mode = StatusMode.Restore;
        /// <summary>
        /// Token accepted by mnuEnter_Click. RestoreData reads it and clears it, so each accepted
        /// token is used for one run only.
        /// </summary>
        private string m_inputToken = string.Empty;

        /// <summary>
        /// Outcome of ValidateToken. None means the server returned a non-empty body, Network means
        /// any WebException, and Generic covers everything else, including an empty body.
        /// </summary>
        enum Error { None, Network, Generic };

        public enum StatusMode : int
        {
            Backup,
            Restore,
            ClearData
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="mode">Status Mode of backup or restore</param>
        public Status(StatusMode mode)
        {
            // InitializeComponent must run first because localizeStrings writes to the controls it
            // creates. The localized heading is then replaced by the mode-specific text below.
            InitializeComponent();
            localizeStrings();

            // Replaces the localized caption that localizeStrings just set.
            this.Text = ControllerClient.GetController().Brand;
            Xlation xlate = Xlation.Instance;

            m_mode = mode;

            switch (m_mode)
            {
                case StatusMode.Backup:
                    label1.Text = xlate.Get("XLbackupdata");
                    break;
                case StatusMode.Restore:
                    label1.Text = xlate.Get("XLrestoredata");
                    break;
                case StatusMode.ClearData:
                    label1.Text = xlate.Get("XLclearprivateda");
                    break;

            }

            // The worker and doWork must both exist before Status_Load can start the work.
            InitBackWork();
            AssignWork();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places two panels at the same spot below the heading: pnlStatus holds the list and
        /// pnlToken holds the token box. DisplayToken and DisplayStatus switch between them and
        /// swap the main menu. Each list row has two empty subitems. Index 1 takes the status text
        /// and index 2 the error text that listView1_ItemActivate shows.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem();
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlStatus = new System.Windows.Forms.Panel();
            this.mnuToken = new System.Windows.Forms.MainMenu();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.pnlToken = new System.Windows.Forms.Panel();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.pnlStatus.SuspendLayout();
            this.pnlToken.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Done";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // listView1
            // 
            this.listView1.Columns.Add(this.columnHeader1);
            this.listView1.Columns.Add(this.columnHeader2);
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            listViewItem1.Text = "Contacts";
            listViewItem1.SubItems.Add("");
            listViewItem1.SubItems.Add("");
            listViewItem2.Text = "Calendars";
            listViewItem2.SubItems.Add("");
            listViewItem2.SubItems.Add("");
            this.listView1.Items.Add(listViewItem1);
            this.listView1.Items.Add(listViewItem2);
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(240, 243);
            this.listView1.TabIndex = 0;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Process";
            this.columnHeader1.Width = 67;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Status";
            this.columnHeader2.Width = 140;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(253, 22);
            this.label1.Text = "Backup and Restore";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pnlStatus
            // 
            this.pnlStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlStatus.BackColor = System.Drawing.SystemColors.Info;
            this.pnlStatus.Controls.Add(this.listView1);
            this.pnlStatus.Location = new System.Drawing.Point(0, 25);
            this.pnlStatus.Name = "pnlStatus";
            this.pnlStatus.Size = new System.Drawing.Size(240, 243);
            // 
            // mnuToken
            // 
            this.mnuToken.MenuItems.Add(this.menuItem4);
            this.mnuToken.MenuItems.Add(this.menuItem5);
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Enter";
            this.menuItem4.Click += new System.EventHandler(this.mnuEnter_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Text = "Cancel";
            this.menuItem5.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // pnlToken
            // 
            this.pnlToken.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlToken.Controls.Add(this.textBox2);
            this.pnlToken.Controls.Add(this.label3);
            this.pnlToken.Location = new System.Drawing.Point(0, 25);
            this.pnlToken.Name = "pnlToken";
            this.pnlToken.Size = new System.Drawing.Size(243, 240);
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(4, 28);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(219, 21);
            this.textBox2.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(4, 5);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(227, 20);
            this.label3.Text = "Please enter your token confirmation:";
            // 
            // Status
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pnlToken);
            this.Controls.Add(this.pnlStatus);
            this.Menu = this.mainMenu1;
            this.Name = "Status";
            this.Text = "Status";
            this.Load += new System.EventHandler(this.Status_Load);
            this.pnlStatus.ResumeLayout(false);
            this.pnlToken.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void InitBackWork()
        {
            work = new BackgroundWorker();
            work.DoWork += new DoWorkEventHandler(work_DoWork);
            work.WorkerSupportsCancellation = false;
        }

        /// <summary>
        /// For ClearData no case matches, so doWork stays null.
        /// </summary>
        private void AssignWork()
        {
            switch (m_mode)
            {
                case StatusMode.Backup:
                    doWork = new DoWork(BackupData);
                    break;
                case StatusMode.Restore:
                    doWork = new DoWork(RestoreData);
                    break;


            }
        }

        /// <summary>
        /// Restore Data.
        /// </summary>
        private void RestoreData()
        {
            // Taken and cleared before the network work starts, so the stored token cannot be
            // reused by a later run.
            string token = m_inputToken;
            m_inputToken = string.Empty;

            // A new DeviceUtility for each run, so its error text starts empty.
            DeviceUtility util = new DeviceUtility();

            util.ProgressChanged += new EventHandler<DeviceUtility.ProgressChangedEventArgs>(utility_ProgressChanged);
            util.CompletedWork += new EventHandler<DeviceUtility.CompleteEventArgs>(utility_CompletedWork);

            util.Restore(token);
        }

        /// <summary>
        /// Backup Data.
        /// </summary>
        private void BackupData()
        {
            DeviceUtility util = new DeviceUtility();

            util.ProgressChanged += new EventHandler<DeviceUtility.ProgressChangedEventArgs>(utility_ProgressChanged);
            util.CompletedWork += new EventHandler<DeviceUtility.CompleteEventArgs>(utility_CompletedWork);

            util.Backup();
        }

        /// <summary>
        /// Calls itself again on the UI thread when raised from the worker. An
        /// ObjectDisposedException from Invoke is ignored, so closing the form mid-run does not
        /// fail the worker. The message box is shown from the thread pool, so this call returns at
        /// once instead of waiting for the user to dismiss it.
        /// </summary>
        private void utility_CompletedWork(object sender, DeviceUtility.CompleteEventArgs e)
        {
            if (this.InvokeRequired)
            {
                try
                {
                    this.Invoke(new EventHandler<DeviceUtility.CompleteEventArgs>(utility_CompletedWork), new object[] { sender, e });
                }
                catch (ObjectDisposedException) { }
            }
            else
            {
                EndWaitCursor();
                ThreadPool.QueueUserWorkItem(ShowMessageBox, e.Result);
            }
        }

        private void ShowMessageBox(object state)
        {
            Xlation loc = Xlation.Instance;
            MessageBox.Show((string)state, loc.Get("XLbackupandresto"));
            
        }

        /// <summary>
        /// Linear search for an exact match on row text. Returns -1 when no row text equals Item,
        /// and UpdateUI then ignores the event.
        /// </summary>
        private int GetIndex(string Item)
        {
            int idx = -1;

            for (int i = 0; i < listView1.Items.Count; i++)
            {
                if (listView1.Items[i].Text == Item)
                {
                    idx = i;
                    break;
                }
            }

            return idx;
        }

        private void DisplayToken()
        {
            Menu = mnuToken;
            pnlToken.Visible = true;
            pnlStatus.Visible = false;

            textBox2.Focus();
        }

        private void DisplayStatus()
        {
            pnlToken.Visible = false;
            pnlStatus.Visible = true;

            Menu = mainMenu1;
        }

        /// <summary>
        /// Calls the same restore URL, with the same parameters, that DeviceUtility.Restore calls
        /// later, and checks only whether the response has any body. An accepted token therefore
        /// reaches the server twice. Closing the error response of a WebException releases its
        /// connection.
        /// </summary>
        private Error ValidateToken(string token)
        {
            Error err = Error.Generic;

            try
            {
                string url = DeviceUtility.GetTokenUrl();

                string imei = null;
                string imsi = "";
                string msisd = Utility.GetMSISDN();
                string uniqueId = Utility.GetUniqueID();

                string regId = ProfileManager.GetRegistrationId();

                Utility.GetIMEIIMSI(ref imei, ref imsi);

                string tmpUrl = string.Format(url, token, imei, imsi, uniqueId, "", msisd, regId);

                System.Net.HttpWebRequest httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(tmpUrl);

                using (System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)httpRequest.GetResponse())
                using (System.IO.Stream recvStream = httpResponse.GetResponseStream())
                using (System.IO.StreamReader reader = new System.IO.StreamReader(recvStream))
                {
                    if (!reader.EndOfStream)
                    {
                        err = Error.None;
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                if (ex.Response != null)
                    ex.Response.Close();
                err = Error.Network;
            }
            catch (Exception)
            {
            }

            return err;
        }

        /// <summary>
        /// Saved by StartWaitCursor and put back by EndWaitCursor, so the two calls must come in
        /// that order.
        /// </summary>
        private Cursor lastCursor;

        private void StartWaitCursor()
        {
            lastCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        private void EndWaitCursor()
        {
            Cursor.Current = lastCursor;
        }

        private void utility_ProgressChanged(object sender, DeviceUtility.ProgressChangedEventArgs e)
        {
            // Unlike utility_CompletedWork, this marshals straight to UpdateUI rather than to
            // itself.
            if (this.InvokeRequired)
            {
                try
                {
                    this.Invoke(new EventHandler<DeviceUtility.ProgressChangedEventArgs>(UpdateUI), new object[] { sender, e });
                }
                catch (ObjectDisposedException) { }
            }
            else
            {
                UpdateUI(this, e);
            }
        }

        /// <summary>
        /// On success, Status goes into column 1. On failure, column 1 gets the localized error
        /// label, the row turns red, Error goes into subitem 2 (which has no column of its own) and
        /// the row is tagged, so activating it shows that text.
        /// </summary>
        private void UpdateUI(object sender, DeviceUtility.ProgressChangedEventArgs e)
        {
            int idx = GetIndex(e.Item);

            if (idx == -1)
                return;

            if (e.Success)
            {
                listView1.Items[idx].SubItems[1].Text = e.Status;
            }
            else
            {
                listView1.Items[idx].SubItems[1].Text = loc.Get("XLerrorencounter");
                listView1.Items[idx].ForeColor = System.Drawing.Color.Red;

                listView1.Items[idx].SubItems[2].Text = e.Error;
                listView1.Items[idx].Tag = "Error";
            }
        }

        private void work_DoWork(object sender, DoWorkEventArgs e)
        {
            doWork();
        }

        /// <summary>
        /// Handle done button.
        /// </summary>
        private void menuItem1_Click(object sender, System.EventArgs e)
        {
            // Resets the cursor because the wait cursor stays on until completion, and Done can be
            // pressed before then.
            Cursor.Current = Cursors.Default;
            Close();
        }

        private void Status_Load(object sender, System.EventArgs e)
        {
            // A restore waits for a token. A backup starts here. ClearData matches neither test,
            // so nothing is started.
            if (m_mode == StatusMode.Restore)
            {
                DisplayToken();
            }
            else if (m_mode == StatusMode.Backup)
            {
                DisplayStatus();
                StartWaitCursor();
                work.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Show Error.
        /// </summary>
        private void listView1_ItemActivate(object sender, System.EventArgs e)
        {
            int idx = listView1.SelectedIndices[0];
            ListViewItem item = listView1.Items[idx];

            // Only rows tagged by UpdateUI's failure branch have details to show.
            if ((string)listView1.Items[idx].Tag == "Error")
            {
                MessageBox.Show(item.SubItems[2].Text, loc.Get("XLerrorinfo"));
            }
        }

        private void mnuEnter_Click(object sender, EventArgs e)
        {
            // The format is checked locally, so a malformed token never reaches the server.
            if (!ProperlyFormattedToken(textBox2.Text))
            {
                MessageBox.Show(loc.Get("XLinvalidtokenen"), loc.Get("XLtokenerror"),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }
            
            StartWaitCursor();

            // Validation runs synchronously on the UI thread, so the form waits for the server
            // under the wait cursor.
            switch (ValidateToken(textBox2.Text))
            {
                case Error.None:
                    // Stored before the worker starts, so RestoreData can read it.
                    m_inputToken = textBox2.Text;

                    // On success the wait cursor stays on until utility_CompletedWork puts it
                    // back.
                    DisplayStatus();

                    work.RunWorkerAsync();

                    break;
                case Error.Generic:
                    EndWaitCursor();

                    MessageBox.Show(loc.Get("XLinvalidorexpir"), loc.Get("XLtokenerror"),
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    break;
                case Error.Network:
                    EndWaitCursor();

                    MessageBox.Show(loc.Get("XLconnectiontose"), loc.Get("XLnetworktimeout"),
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    break;
            }
        }

        /// <summary>
        /// Check for 9 to 10 hexadecimal chars.
        /// </summary>
        private bool ProperlyFormattedToken(string token)
        {
            // Example: 'a1b2c3d4e' (9 characters) and 'A1B2C3D4E5' (10) pass. 8 or 11 characters,
            // or any non-hex letter such as 'g', fail.
            return System.Text.RegularExpressions.Regex.Match(token, "^[A-Fa-f0-9]{9,10}$").Success;
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            // Closes the form without starting a restore.
            Close();
        }

        /// <summary>
        /// Renames the list rows, so GetIndex matches a progress event only if its Item equals
        /// these localized texts.
        /// </summary>
        private void localizeStrings()
        {
            Xlation xlate = Xlation.Instance;

            menuItem1.Text = xlate.Get("XLdone");
            listView1.Items[0].Text = xlate.Get("XLcontacts");
            listView1.Items[1].Text = xlate.Get("XLcalendars");
            columnHeader1.Text = xlate.Get("XLprocess");
            columnHeader2.Text = xlate.Get("XLstatus");
            label1.Text = xlate.Get("XLbackupandresto");
            menuItem4.Text = xlate.Get("XLenter");
            menuItem5.Text = xlate.Get("XLcancel");
            label3.Text = xlate.Get("XLpleaseenteryou");
            this.Name = xlate.Get("XLstatus");
            this.Text = xlate.Get("XLstatus");
        }




    }
}
