using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using System.IO;

using Shared;
using SoldeRia;
using SoldeRia.AV;
using SoldeRia.SecurityShield;

namespace SoldeRia.CustomControls
{
	public delegate void IntDelegate(int num);
	public delegate void VirusReportDelegate(string virus, string file);

	/// <summary>
	/// This is the main class that takes care of scanning.
	/// </summary>
	public class Scanning : Form
	{
		#region Constants and variables
		const string logPath = "logs\\";

		private MenuItem m_left;
		DirectoryPicker directoryPicker;
		ScanningControl m_scanning;
		string m_logFile;
		string m_scanPath = Utility.GetRootFolder();

		ManualResetEvent m_mre = new ManualResetEvent(true);
		ManualResetEvent m_reportGatheration = new ManualResetEvent(true);
		ScanState m_currentState = ScanState.CloseForm;
		ScanState m_prevState = ScanState.CloseForm;
		ScanState m_tempState = ScanState.CloseForm;
		private MenuItem m_right;
		VoidDelegate updateLabels;
		private MainMenu mainMenu1;

		readonly Thread formThread = Thread.CurrentThread;

		Mutex m_invokeMutex = new Mutex();
		Queue m_virusDetections = new Queue();

		/// <summary>
		/// The different states that help determine what should be displayed
		/// </summary>
		public enum ScanState {CloseForm = 1, SelectDir, Scanning, DoneScanning, FoundNone, Results};

		private delegate void d_show();
		#endregion

		#region Form initialization
		/// <summary>
		/// Constructor for Scanning window
		/// Initializes components
		/// Reformats form to fit window
		/// Sets up functionality and status
		/// </summary>
		/// <param name="showDirectoryPicker">Enables or disables directory picker</param>
		public Scanning(bool showDirectoryPicker)
		{
			InitializeComponent();
			LocalizeStrings();
			this.Text = ControllerClient.GetController().Brand;

			// disable close, maximize/minimize buttons
			ControlBox = false;
			MinimizeBox = false;

			m_logFile = FileManagement.GetAbsolutePath(logPath+"antivirus.log");
			vm = new VirusManager(m_logFile);

			// initialize scanning label
			m_scanning = new ScanningControl(m_mre);
			m_scanning.Parent = this;
			m_scanning.Size = new Size(Width, Height);
			m_scanning.Location = new Point(0,0);

			// initialize on the right event
			if (showDirectoryPicker)
				ChangeState(ScanState.SelectDir);
			else
				ChangeState(ScanState.Scanning);
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.m_left = new System.Windows.Forms.MenuItem();
			this.m_right = new System.Windows.Forms.MenuItem();
			this.directoryPicker = new SoldeRia.CustomControls.DirectoryPicker();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.m_left);
			this.mainMenu1.MenuItems.Add(this.m_right);
			// 
			// m_left
			// 
			this.m_left.Text = "Back";
			this.m_left.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// m_right
			// 
			this.m_right.Text = "Right";
			this.m_right.Click += new System.EventHandler(this.m_right_Click);
			// 
			// directoryPicker
			// 
			this.directoryPicker.Location = new System.Drawing.Point(0, 0);
			this.directoryPicker.Name = "directoryPicker";
			this.directoryPicker.Size = new System.Drawing.Size(143, 106);
			this.directoryPicker.TabIndex = 0;
			this.directoryPicker.Text = "directoryPicker1";
			this.directoryPicker.Visible = false;
			// 
			// Scanning
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.ControlBox = false;
			this.Controls.Add(this.directoryPicker);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "Scanning";
			this.Text = "Security Shield";
			this.Resize += new System.EventHandler(this.Scanning_Resize);
			this.ResumeLayout(false);
		}
		#endregion

		#region Set and get
		/// <summary>
		/// Sets the delegate that updates the labels after scanning
		/// </summary>
		public VoidDelegate UpdateLabels
		{
			set {updateLabels = value;}
		}

		/// <summary>
		/// Gets the current state of the scanning client
		/// </summary>
		public ScanState State {get {return m_currentState;}}

		/// <summary>
		/// Sets what state the client should be in.  All state changes should always
		/// be handled through this function
		/// </summary>
		/// <param name="state">The desired state that the client will try to switch to</param>
		public void ChangeState(ScanState state)
		{
			// ChangeState passes the target state through m_tempState rather than a delegate
			// argument, so the invoked part reads it back on the form thread; two overlapping
			// calls from different threads could overwrite it before it is read.
			m_tempState = state;

			// check if we have to invoke on a different thread
			if (this.InvokeRequired)
				this.Invoke(new VoidDelegate(ChangeStateInvoked));
			else
				ChangeStateInvoked();
		}

		/// <summary>
		/// Invoked part of ChangeState
		/// </summary>
		private void ChangeStateInvoked()
		{
			// Copy once so every check below sees the same target even if m_tempState is written
			// again while this runs.
			ScanState state = m_tempState;

			// Re-entering the current state does nothing, so repeated Cancel or Close clicks do
			// not run the switch twice.
			if (state == m_currentState)
				return;

			// m_prevState must be set before the switch, because CloseForm uses it to decide
			// whether a running scan has to be cancelled.
			m_prevState = m_currentState;
			m_currentState = state;

			switch (state)
			{
				case ScanState.CloseForm:
					if (m_prevState == ScanState.Scanning)
						m_scanning.CancelScan();
					// Card scans are resumed on every close, including closes that never started a
					// scan.
					PauseCardScans(false);
					Close();
					break;
				case ScanState.SelectDir:
					m_left.Enabled = true;
					m_left.Text = xl.Get("XLscan");
					m_right.Text = xl.Get("XLcancel");
					ShowDirPicker();
					break;
				case ScanState.Results:
					m_left.Enabled = true;
					m_left.Text = xl.Get("XLdelete");
					m_right.Text = xl.Get("XLdone");
					ShowResults();
					break;
				case ScanState.Scanning:
					Cursor previousCursor = Cursor.Current;
					Cursor.Current = Cursors.WaitCursor;
					m_left.Enabled = false;
					m_left.Text = xl.Get("XLviruses");
					m_right.Text = xl.Get("XLcancel");
					ShowScanning();

					Focus();
					try
					{
						m_scanning.SetTotalFiles(m_scanning.GetFileCountForIterative(ScanPath));
					}
					catch (ArgumentException)
					{
                        // When the file count cannot be taken, an estimate of 1000 files is used
                        // so the progress display still has a total to work against.
                        m_scanning.SetTotalFiles(1000);

                        // Restore the cursor before the message box so the user is not shown a
                        // wait cursor while reading the error.
                        Cursor.Current = previousCursor;
                        string message = xl.Get("XLtherewasanerro4");
                        string caption = xl.Get("XLfilelisterror");

                        MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }
					// add functionality
					if (m_scanning.CompletionCallback == null)
					{
						m_scanning.d_complete += new VoidDelegate(DoneScanning);
						m_scanning.d_reportDetection += new VirusReportDelegate(this.ReportVirus);
						m_scanning.d_logging += new LoggingDelegate(this.LogInfo);
					}
                    
                    Cursor.Current = previousCursor;

					m_scanning.StartScan(ScanPath);
					// The control was created with this event; setting it after StartScan leaves
					// the scan free to proceed.
					m_mre.Set();
					break;

				case ScanState.DoneScanning:
                    m_left.Enabled = true;
					break;
				case ScanState.FoundNone:
					m_left.Text = xl.Get("XLdone");
					m_left.Enabled = true;
					break;
			}
		}

		/// <summary>
		/// Hides the scanning screen if it is visible
		/// Shows the directory picker.
		/// </summary>
		private void ShowDirPicker()
		{
			if (m_scanning != null)
				m_scanning.Visible = false;
			if (directoryPicker == null)
			{
				directoryPicker = new DirectoryPicker();
				directoryPicker.Parent = this;
				directoryPicker.Size = new Size(Width, Height);
			}
			else
				directoryPicker.Visible = true;
			directoryPicker.Focus();
		}

		/// <summary>
		/// Hides the directory picker if it is visible.
		/// Shows scanning
		/// </summary>
		private void ShowScanning()
		{
			m_mre.Set();
			if (directoryPicker != null)
				directoryPicker.Visible = false;
			if (m_scanning == null)
			{
				m_scanning = new ScanningControl(m_mre);
				m_scanning.Size = new Size(Width, Height);
				m_scanning.Location = new Point(0,0);
				m_scanning.Parent = this;
			}
			if (!m_scanning.Visible)
				m_scanning.Visible = true;
			m_scanning.Focus();
		}

		/// <summary>
		/// Hides the directory picker if it is visible.
		/// Hides the scanning screen if it is visible.
		/// Shows the virus list.
		/// </summary>
		private void ShowResults()
		{
			if (m_scanning != null)
				m_scanning.Visible = false;
			if (directoryPicker != null)
				directoryPicker.Visible = false;
			
            // DisplayList runs before Close, so the result list comes up as this form shuts down.
            vm.DisplayList(); 
            Close();
        }

		/// <summary>
		/// Gets and sets the current scanning path
		/// </summary>
		public string ScanPath
		{
			get {return m_scanPath;}
			set
			{
				// check for valid path
				if (Directory.Exists(value))
					m_scanPath = value;
			}
		}

		/// <summary>
		/// Runs through the control's completion delegate, which may be on the scan thread; state
		/// changes go through ChangeState, which marshals them to the form thread.
		/// </summary>
		private void DoneScanning()
		{
			PauseCardScans(false);

			// Only a scan that is still running reports results, so a scan cancelled by closing
			// the form shows no message box.
			if (State == ScanState.Scanning)
			{
				string caption = xl.Get("XLscancompleted");

				if (m_scanning.VirusesFound > 0)
				{
					// Reset then WaitOne blocks this thread until SendCSReport has started running
					// and sets the event; the upload itself continues without this thread waiting
					// for it.
					m_reportGatheration.Reset();
					Thread t = new Thread(new ThreadStart(SendCSReport));
					t.Start();
					m_reportGatheration.WaitOne();

					string virus = xl.Get("XL1viruswasfound");
					string viruses = xl.Get("XLviruseswerefou");
					// One detection uses its own string; otherwise the count fills the format
					// slot, for example 3 gives the plural message with 3 inserted.
					string message = (m_scanning.VirusesFound == 1)
						?  virus : string.Format(viruses, m_scanning.VirusesFound.ToString());

					MessageBox.Show(message, caption
							, MessageBoxButtons.OK, MessageBoxIcon.Warning
							, MessageBoxDefaultButton.Button1);
					// done scanning, change state
					ChangeState(ScanState.DoneScanning);
				}
				else
				{
					// The state changes before the message box so the left menu already reads Done
					// while the box is shown.
					ChangeState(ScanState.FoundNone);
					string message = xl.Get("XLnovirusesweref");
					MessageBox.Show(message, caption
							, MessageBoxButtons.OK, MessageBoxIcon.Asterisk
							, MessageBoxDefaultButton.Button1);
				}
			}

			// updateLabels is called without a null check, so UpdateLabels must be set before any
			// scan completes.
			updateLabels();
		}

		/// <summary>
		/// Used by State=SelectDir to select the directory for scanning
		/// Changes the state after obtaining the information.
		/// </summary>
		public void SelectCurrentDirectory()
		{
			if (State == ScanState.SelectDir)
			{
				// The picked directory is assigned straight to the field, bypassing the
				// Directory.Exists check in ScanPath.
				m_scanPath = directoryPicker.SelectedDirectory;
				ChangeState(ScanState.Scanning);
			}
		}
		#endregion

		#region Misc
		/// <summary>
		/// Logging Delegate
		/// </summary>
		/// <param name="text">Text to log with a current timestamp</param>
		private void LogInfo(string text)
		{
			// Each entry is one line, for example a timestamp like "2000-01-31 14:05", a tab, the
			// text, then CRLF, appended to antivirus.log.
			FileManagement.SaveFile(m_logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm")
				+ "\t" + text + "\r\n", FileMode.Append);

		}

		private void SendCSReport()
		{
			// Signals DoneScanning first so it can go on to show the message box while the reports
			// are sent here.
			m_reportGatheration.Set();
			ProfileManager pm = ProfileManager.GetProfile();
			// Drains every detection queued by ReportVirus; each one is reported once and then
			// removed.
			while (m_virusDetections.Count > 0)
			{
				VirusDetection vd = (VirusDetection)m_virusDetections.Dequeue();
				pm.ReportVirus(vd);
			}
		}

		/// <summary>
		/// VirusReportDelegate
		/// </summary>
		/// <param name="virus"></param>
		/// <param name="file"></param>
		private void ReportVirus(string virus, string file)
		{
			VirusDetection vd = VirusDetection.ParseVirus(file, virus);
			// Queued for SendCSReport and also handed to vm, so detections are both reported and
			// listed.
			m_virusDetections.Enqueue(vd);

			// The mutex only guards the two fields that hold the latest detection for cross-thread
			// debugging.
			m_invokeMutex.WaitOne();
			// for cross-thread debugging
			m_invokeVirus = vd.VirusName;
			m_invokeFilename = vd.FilePath;
			m_invokeMutex.ReleaseMutex();
			vm.Add(vd,false);
		}
		#endregion

		#region Event handlers

		/// <summary>
		/// this event handler handles all the menu items
		/// </summary>
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			switch (m_currentState)
			{
				case ScanState.SelectDir:
					SelectCurrentDirectory();
					break;
				case ScanState.DoneScanning:
					ChangeState(ScanState.Results);
					break;
				case ScanState.FoundNone:
				case ScanState.CloseForm:
					ChangeState(ScanState.CloseForm);
					break;
				// Cancelling here runs before CloseForm, so the scan stops even though CloseForm
				// would also cancel it.
				case ScanState.Scanning:
					m_scanning.CancelScan();
					ChangeState(ScanState.CloseForm);
					break;
			}
		}
		private void Scanning_Resize(object sender, System.EventArgs e)
		{
			if (directoryPicker != null)
				directoryPicker.Size = new Size(Width, Height);
			if (m_scanning != null)
				m_scanning.Size = new Size(Width, Height);
		}

		private void m_right_Click(object sender, System.EventArgs e)
		{
			ChangeState(ScanState.CloseForm);
		}
		#endregion

		#region Cross-thread debugging
		string m_invokeVirus;
		string m_invokeFilename;
		#endregion

        private VirusManager vm;
        public BoolDelegate PauseCardScanDelegate
        {
            set { d_pauseCardScan = value; }
            get { return d_pauseCardScan; }
        }

        private BoolDelegate d_pauseCardScan;

        /// <summary>
        /// Does nothing when no pause delegate was supplied.
        /// </summary>
        private void PauseCardScans(bool pause)
        {
            if (d_pauseCardScan != null)
                d_pauseCardScan(pause);
        }

        private SoldeRia.SecurityShield.Xlation xl = SoldeRia.SecurityShield.Xlation.Instance;

        private void LocalizeStrings()
        {
            this.m_left.Text = xl.Get("XLback");
            this.m_right.Text = xl.Get("XLright");
        }
    }
}
