/*
 * A Windows Forms control that runs a virus scan on a background thread and shows its progress.
 * Before StartScan, GetFileCountForIterative must fill the directory queue, because the worker
 * reads only that queue, and SetTotalFiles sets the progress range. StartScan loads the native
 * database under a mutex and starts ThreadScan. ThreadScan waits on the supplied event, then scans
 * each queued directory through the native ScanFile while holding the same mutex. Counters, the
 * cancel flag and the current path are shared between the worker and the UI thread. Label and
 * progress-bar updates are marshalled with Invoke, and detections, log text and completion go out
 * through delegates.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Text;

using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using SoldeRia;
using SoldeRia.SecurityShield;

namespace SoldeRia.CustomControls
{
	/// <summary>
	/// Summary description for ScanningControl.
	/// </summary>
	public class ScanningControl : System.Windows.Forms.Control
	{
		#region Windows Elements

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label labelPath;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label labelFileCount;
		private System.Windows.Forms.Label labelVirusCount;
		private System.Windows.Forms.Label labelScanning;

		#endregion

		/// <summary>
		/// The worker thread updates these counters, and UpdateProgress and UpdateVirus read them
		/// on the UI thread.
		/// </summary>
		private int m_totalFiles,m_filesScanned,m_virusesFound;
		private StringBuilder temp = new StringBuilder(32);
		private string m_initialPath = "\\";
		private LoggingDelegate m_logging;
		private VirusReportDelegate m_virusReport;
		private Shared.VoidDelegate m_completion, d_update,d_virus;
		private SetStringDelegate d_dir;

		/// <summary>
		/// Supplied by the owner. The scan thread blocks on it before doing any work.
		/// </summary>
		private ManualResetEvent m_mre;
		private bool cancelScan;
		private Shared.BlockScan d_block;

		// Declarations for mutex/shield interaction
		private Mutex m_nativeMutex = new Mutex();
		/// <summary>
		/// Holds only directories that contain at least one file, in parent-before-child order.
		/// CountAndQueueFolders fills it and IterativeScan drains it.
		/// </summary>
		private Queue m_dirQ = new Queue();

		private SoldeRia.SecurityShield.Xlation xl = SoldeRia.SecurityShield.Xlation.Instance;

		/// <summary>
		/// Adding a handler combines it into m_logging, which the LogDelegate setter overwrites, so
		/// setting the property drops handlers added here.
		/// </summary>
		public event LoggingDelegate d_logging
		{
			add{
				m_logging = (LoggingDelegate) Delegate.Combine(m_logging, value);
			}
			remove{
				m_logging = (LoggingDelegate) Delegate.Remove(m_logging, value);
			}
		}

		public event Shared.VoidDelegate d_complete
		{
			add{
				m_completion = (Shared.VoidDelegate) Delegate.Combine(m_completion, value);
			}
			remove{
				m_completion = (Shared.VoidDelegate) Delegate.Remove(m_completion, value);
			}
		}

		public event VirusReportDelegate d_reportDetection
		{
			add{
				m_virusReport = (VirusReportDelegate) Delegate.Combine(m_virusReport, value);
			}
			remove{
				m_virusReport = (VirusReportDelegate) Delegate.Remove(m_virusReport, value);
			}
		}

		// From AVWrap.dll
		//
		[DllImport("AVWrap.dll", EntryPoint="ScanFile", SetLastError=true, CharSet=CharSet.Unicode)] 
		static extern int ScanFile(string message, StringBuilder returnMessage);
		[DllImport("AVWrap.dll")]
		static extern int InitializePath(string dbdir) ;
		[DllImport("AVWrap.dll")]
		public static extern int InitializeKey(string dbkey);
		private readonly System.Threading.Thread formThread = System.Threading.Thread.CurrentThread; //get a reference to the current thread

		// Constructor to initialize the progress form
		//
		public ScanningControl(ManualResetEvent mre)
		{
			m_mre = mre;
			InitializeComponent();
			LocalizeStrings();
			d_update = new Shared.VoidDelegate(UpdateProgress);
			d_virus = new Shared.VoidDelegate(UpdateVirus);		
			d_dir = new SetStringDelegate(this.SetFilePath);
			Reset();
		}

		#region Public members

		// Property to retrieve the number of files to be scanned in home.
		//
		public int TotalFiles{
			get {
				return m_totalFiles;
			}
		}

		// Invokable function to update total file count.
		//
		int m_invokeTotal = 0;
		/// <summary>
		/// The total is parked in a field because the marshalled VoidDelegate takes no arguments.
		/// Exceptions from Invoke are swallowed.
		/// </summary>
		public void SetTotalFiles(int total)
		{
			m_invokeTotal = total;
			try {
				if (InvokeRequired) {
					Invoke(new Shared.VoidDelegate(InvokeSetTotalFiles));
				} else {
					this.InvokeSetTotalFiles();
				}
			}
			catch(Exception e) {}
		}

		// Actual function to set scan file count - internal.
		//
		private void InvokeSetTotalFiles()
		{
			// A negative count is made positive. Value is lowered before Maximum so that it never
			// exceeds the new range; for example, with Value 120 and a total of 100, Value becomes
			// 100 and then Maximum becomes 100.
			m_totalFiles =Math.Abs(m_invokeTotal);
			if(progressBar1.Value > m_totalFiles)
				progressBar1.Value = m_totalFiles;
			progressBar1.Maximum = m_totalFiles;
		}


		// Property to retrieve the virus count		
		public int VirusesFound{
			get {
				return m_virusesFound;
			}
			set {
				m_virusesFound = value;
			}
		}

		// Property to set the current file name
		//
		public string CurrentFile{
			set {
				this.labelFileCount.Text = value;
			}
		}

		public LoggingDelegate LogDelegate{
			get {
				return m_logging;
			}
			// Replaces every handler, including those added through the d_logging event.
			set {
				m_logging = value;
			}	
		}

		public Shared.VoidDelegate CompletionCallback{
			get {
				return m_completion;
			}
			set {
				m_completion = value;
			}
		}
		
		// Start scanning files 
		//
		public void StartScan(string path)
		{
			string dbPath = FileManagement.GetAbsolutePath("viruses.db");
            if (System.IO.File.Exists(dbPath))
			{
				// Held across key and database setup so that no ScanFile call runs halfway through
				// initialization. It is released in both branches.
				m_nativeMutex.WaitOne();
				InitializeKey(Utility.GetCryptKey());
				if(InitializePath(dbPath) == AVCore.DBLoaded)
				{
					m_nativeMutex.ReleaseMutex();

					string str = xl.Get("XLstartedscannin")+"\t{0}";// "Started scanning \t{0}";
					LogInfo(string.Format(str, path));
					// Counters and the cancel flag are cleared before the thread starts. The
					// directory queue is not cleared and must already be filled.
					Reset();
					m_initialPath = path;
					Thread thread=new Thread(new ThreadStart(ThreadScan));
			
					// Runs one priority step below the calling thread so the UI stays responsive.
					thread.Priority = thread.Priority - 1;
					thread.Start();
				}
				else
				{
					m_nativeMutex.ReleaseMutex();
					string str = xl.Get("XLvirusdatabasec");// Virus database corrupt
					throw new Exception(str);
				}
			}
			else
			{
				string msg = xl.Get("XLpleaseupdateyo");//Please update your Virus Database.";
				string caption = xl.Get("XLmissingvirusda");//Missing Virus Database";
				MessageBox.Show(msg, caption);
                
				// With no database, no thread is started; completion is signalled directly on the
				// calling thread.
				cancelScan = true;
				if(m_completion != null)
					m_completion();
			}			
		}

		#endregion

		#region Local functions
		private void Reset()
		{
			// Re-invokes itself on the UI thread and returns, so the body runs only on that
			// thread.
			if (this.InvokeRequired) {
				Invoke(new Shared.VoidDelegate(Reset));
				return;
			}
			m_filesScanned = 0;
			m_virusesFound = 0;
			progressBar1.Value = 0;
			labelFileCount.Text = "0";
			labelVirusCount.Text = "0";
			labelPath.Text = "";
			cancelScan = false;
		}

		// Main scanning thread
		//
		delegate void SetIntDelegate(int i);
		delegate void SetStringDelegate(string s);
		delegate void UpdateControl(object sender, EventArgs e);
		
		/// <summary>
		/// Waits on the event, blocks background scans, scans, and then re-allows them in finally,
		/// so they are allowed again even after an exception. It then logs either completion or
		/// cancellation.
		/// </summary>
		private void ThreadScan()
		{
			// Wait for the event - to allow other scans
			m_mre.WaitOne();
			try 
			{	
				BlockBackgroundScans();
				IterativeScan();
			} 
			catch(Exception e){
				// A scan that failed is logged as cancelled, not as completed.
				cancelScan = true;
			}
			finally
			{
				AllowBackgroundScans();
			}
			// Set physical file count
			m_filesScanned = TotalFiles;
			this.UpdateProgress();

			// The profile timestamp and the completion delegate are used only when the scan was
			// not cancelled. Both log formats fill {0} with the virus count.
			if(cancelScan == false)
			{
				ProfileManager prof = ProfileManager.GetProfile();
				prof.SetLastValue(LastUpdateTypes.Scanned);
				string str = xl.Get("XLscancompleted2");//"Scan completed - \n";
				str += xl.Get("XLvirusesdetecte2");//"Viruses detected: {0}";
				LogInfo(string.Format(str, m_virusesFound.ToString()));
				if(m_completion != null)
					m_completion.Invoke();
				else
					throw new Exception("Completion delegate not set");
			}
			else
			{
				string str = xl.Get("XLscancancelled");
				str += xl.Get("XLvirusesdetecte2");//"Viruses detected: {0}";
				LogInfo(string.Format(str, m_virusesFound.ToString()));
			}
		}
		
		// Iterative scanning. Uses a queue and iterative calls.
		private void IterativeScan()
		{
			StringBuilder sb = new StringBuilder(64);
			int scanResults = 0;
			while(m_dirQ.Count > 0)
			{
				string dir = m_dirQ.Dequeue().ToString();
				if(Directory.Exists(dir))
				{
					if(cancelScan)
						return;
					d_dir(dir);
					m_nativeMutex.WaitOne();
					try
					{
						foreach(string s in Directory.GetFiles(dir))
						{
							if(cancelScan)
							{
								return ;
							}						
							// Increments on every file but refreshes the UI only on every fifth,
							// for example on files 5, 10 and 15.
							if(((++m_filesScanned) % 5) == 0)
							{
								UpdateProgress();
							}
							if(File.Exists(s))
							{
								try
								{
									// A positive result means a detection. The reused builder then
									// holds the text passed to ReportVirus and ParseVirus.
									scanResults = ScanFile(s, sb);
								}
								catch(Exception e)
								{
								}
								if(scanResults > 0)
								{
									m_virusesFound ++;
									UpdateVirus();
									UpdateProgress();

									ReportVirus(sb.ToString(), s);
									VirusDetection.ParseVirus(s, sb.ToString());
								}
							}
						}
					}
					finally
					{
						m_nativeMutex.ReleaseMutex();
					}
				}
			}
		}

        /// <summary>
        /// Only sets the flag; the worker notices it at its next directory or file check.
        /// </summary>
        public void CancelScan() 
        {
            cancelScan = true;
        }

		// Get total file count in a directory and it's subdirectories
		// EXpensive
		public static int GetFileCount(string path)
		{
			int count = 0;
			if(Directory.Exists(path))
			{
				count = Directory.GetFiles(path).Length;
				foreach(string s in Directory.GetDirectories(path))
				{
					count += GetFileCount(s);
				}
			}
			return count;
		}

		// Count fnc required by the new iterative file count method
		// 
		public int GetFileCountForIterative(string path)
		{
			m_dirQ.Clear();
			return CountAndQueueFolders(path);
		}
		/// <summary>
		/// IO and access errors are caught in each recursive call, so an unreadable subtree adds
		/// only what was counted before the failure and its siblings are still visited.
		/// </summary>
		private int CountAndQueueFolders(string path)
		{
			int count = 0;
			try {
				if(Directory.Exists(path))
				{
					count = Directory.GetFiles(path).Length;
					if(count > 0)
						m_dirQ.Enqueue(path);
					foreach(string s in Directory.GetDirectories(path))
					{
						count += CountAndQueueFolders(s);
					}
				}
			}
			catch(System.IO.IOException e) {}
			catch(UnauthorizedAccessException e) {}
			return count;
		}

		// Functions to add a virus to the report control, 
		// to log a message, and to update the progress.
		//
		private void ReportVirus(string virus, string file)
		{
			if(m_virusReport != null)
                m_virusReport(virus, file);
			else
				throw new Exception("Virus Reporting delegate not set");
		}

		private void LogInfo(string text)
		{
			if(m_logging != null)
				m_logging(text);
			else
				throw new Exception("Logging delegate not set");
		}

		/// <summary>
		/// Clamps to Maximum; with Maximum 100 and 103 files scanned, Value is set to 100 only if
		/// it is not already 100. All exceptions are swallowed, including those raised when the
		/// control has been disposed while the worker is still running.
		/// </summary>
		private void UpdateProgress()
		{
			try {
				if(this.InvokeRequired)
				{
					Invoke(new Shared.VoidDelegate(UpdateProgress));
				}
				else 
				{
					labelFileCount.Text = m_filesScanned.ToString();
					if(m_filesScanned <= progressBar1.Maximum)
					{
						progressBar1.Value = m_filesScanned;
					}
					else if(progressBar1.Maximum != progressBar1.Value)
					{
						progressBar1.Value = progressBar1.Maximum;
					}
					labelPath.Text = m_invokedPath;
				}
			}
			catch(System.ObjectDisposedException e) { return; }
			catch(System.ArgumentException e) { return; }
			catch(Exception e) { return; }
		}

		private void UpdateVirus()
		{
			if(this.InvokeRequired)
			{
				Invoke(new Shared.VoidDelegate(UpdateVirus));
			}
			else 
			{
				labelVirusCount.Text = m_virusesFound.ToString();
			}
		}

		// Sets the current path
		//
		string m_invokedPath;
		private void SetFilePath(string path)
		{
			m_invokedPath = path;
			try {
				UpdateProgress();
			}
			catch(Exception e){}
		}
        #endregion

		// Block background scans during the scan and allow them again afterwards
		//
		private void BlockBackgroundScans()
		{
			// Does nothing unless ScanBlockDelegate has been set; it is called with true before
			// the scan and false after it.
			if(d_block != null)
				d_block(true);
		}
		private void AllowBackgroundScans()
		{
			if(d_block != null)
				d_block(false);
		}

		public Shared.BlockScan ScanBlockDelegate{
			set{
				d_block  = value;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.labelPath = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.labelFileCount = new System.Windows.Forms.Label();
			this.labelVirusCount = new System.Windows.Forms.Label();
			this.labelScanning = new System.Windows.Forms.Label();
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(4, 83);
			this.progressBar1.Size = new System.Drawing.Size(143, 22);
			// 
			// labelPath
			// 
			this.labelPath.Font = new System.Drawing.Font("Segoe Condensed", 9F, System.Drawing.FontStyle.Regular);
			this.labelPath.Location = new System.Drawing.Point(4, 27);
			this.labelPath.Size = new System.Drawing.Size(143, 53);
			this.labelPath.Text = "Scanning location";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(4, 111);
			this.label2.Size = new System.Drawing.Size(112, 16);
			this.label2.Text = "Files scanned:";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(4, 127);
			this.label3.Size = new System.Drawing.Size(97, 15);
			this.label3.Text = "Viruses found:";
			// 
			// labelFileCount
			// 
			this.labelFileCount.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Regular);
			this.labelFileCount.Location = new System.Drawing.Point(107, 111);
			this.labelFileCount.Size = new System.Drawing.Size(80, 16);
			this.labelFileCount.Text = "0";
			this.labelFileCount.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelVirusCount
			// 
			this.labelVirusCount.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Regular);
			this.labelVirusCount.Location = new System.Drawing.Point(107, 126);
			this.labelVirusCount.Size = new System.Drawing.Size(40, 16);
			this.labelVirusCount.Text = "0";
			this.labelVirusCount.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelScanning
			// 
			this.labelScanning.Location = new System.Drawing.Point(4, 4);
			this.labelScanning.Size = new System.Drawing.Size(143, 23);
			this.labelScanning.Text = "Scanning:";
			// 
			// ScanningControl
			// 
			this.Controls.Add(this.labelScanning);
			this.Controls.Add(this.labelVirusCount);
			this.Controls.Add(this.labelFileCount);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.labelPath);
			this.Controls.Add(this.progressBar1);
			this.Size = new System.Drawing.Size(150, 147);
			this.Resize += new System.EventHandler(this.ScanningControl_Resize);
		}
		#endregion

		// Stretch the controls to the width and adapt them to high resolution screens
		//
		private void ScanningControl_Resize(object sender, System.EventArgs e)
		{
			// Widths keep equal left and right margins; for example, Width 150 with Left 4 gives
			// 142. The count labels are right-aligned with the same margin as label2.
			labelScanning.Width = Width - labelScanning.Left * 2;
			labelPath.Width = Width - labelPath.Left * 2;
			progressBar1.Width = Width - progressBar1.Left * 2;
			labelFileCount.Left = Width - (labelFileCount.Width + label2.Left);
			labelVirusCount.Left = Width - (labelVirusCount.Width + label3.Left);
			int dpiFactor, margin;
			Rectangle bounds = Screen.PrimaryScreen.Bounds;
			// Only a factor of 2 changes the layout, stacking taller rows and using 9-point fonts
			// on the count labels.
			dpiFactor = Utility.IsHiDPI(bounds.Height, Screen.PrimaryScreen.Bounds.Width);
			if(dpiFactor == 2)
			{
				margin = 5;
				labelScanning.Height = 40;
				labelPath.Top = labelScanning.Bottom + margin;
				labelPath.Height = 80;
				progressBar1.Top = labelPath.Bottom;
				label2.Height = 40;
				label2.Font = new Font(label2.Font.Name, 9F, label2.Font.Style);
				label2.Top = progressBar1.Bottom;
				label2.Width = Width - labelFileCount.Width - margin;
				labelFileCount.Height = 40;
				labelFileCount.Font = new Font(labelFileCount.Font.Name, 9F, labelFileCount.Font.Style);
				labelFileCount.Top = progressBar1.Bottom;
				label3.Height = 40;
				label3.Font = new Font(label3.Font.Name, 9F, label3.Font.Style);
				label3.Top = label2.Bottom;
				label3.Width = Width - labelVirusCount.Width - margin;
				labelVirusCount.Height = 40;
				labelVirusCount.Font = new Font(labelVirusCount.Font.Name, 9F, labelVirusCount.Font.Style);
				labelVirusCount.Top = labelFileCount.Bottom;
			}
		}

		// Load the translated texts of the labels
		//
		private void LocalizeStrings()
		{
			// Replaces the designer texts with translated strings.
			labelPath.Text = xl.Get("XLscanninglocati");
			label2.Text = xl.Get("XLfilesscanned");
			label3.Text = xl.Get("XLvirusesfound");
			labelScanning.Text = xl.Get("XLscanning2");
		}
	}
}
