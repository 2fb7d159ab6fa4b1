/*
 * Drives the antivirus screen and collects scan detections. AVGUI shows the last-update time, the
 * last-scan time and the monitor status, and starts full scans, custom scans and definition
 * updates through the controller client and profile manager. VirusManager gathers detections into
 * a ScanResultsForm, quarantining what it can. Scans run as modal Scanning dialogs with background
 * scanning paused around them. Updates run asynchronously and report back through
 * UpdateResult.UpdateCompleted, and the menu's text doubles as a cancel control while one runs.
 * Profile events and the scanning dialog both refresh the labels through UpdateLabels, which moves
 * the work onto the UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Shared;
using CustomControls=SoldeRia.CustomControls;
using SecurityShield=SoldeRia.SecurityShield;
using Xlation=SoldeRia.SecurityShield.Xlation;
using System.Runtime.InteropServices;
using SoldeRia.CustomControls;

namespace SoldeRia.AV
{
	public class AVGUI : System.Windows.Forms.Form
	{
		/// <summary>
		/// Windows CE window functions from coredll.dll. Every modal dialog opened here saves the
		/// foreground window before it opens and restores it after it closes.
		/// </summary>
		[DllImport("coredll.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("coredll.dll")]
		private static extern IntPtr GetForegroundWindow();

		private MenuItem mnuBack;
		private MenuItem mnuMenu;
		private MenuItem mnuMenu_Logs;
		private MenuItem mnuMenu_Settings;
		private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>
		/// Holds the most recent scan dialog. ScanNow and CustomScan replace it on each run and
		/// dispose it after it closes.
		/// </summary>
		private Scanning m_scanningForm;

		private SecurityShield.Xlation xl = SecurityShield.Xlation.Instance;
		/// <summary>
		/// Last raw profile string shown on the last-update label, so UpdateLabel can skip
		/// reparsing an unchanged value; m_lastScan plays the same role for the last-scan label.
		/// </summary>
		private string m_lastUpdate;
		private string m_lastScan;
		private const int _FullScan_Index = 0;
		private const int _CustomScan_Index = 1;
		private const int _UpdateNow_Index = 2;
		/// <summary>
		/// Guards UpdateNow against starting a second update. It is cleared on completion, on a
		/// failed start and on cancel from the menu.
		/// </summary>
		private bool m_updateInProgress = false;

		private SecurityShield.ControllerClient m_control;
		private System.Windows.Forms.PictureBox pictureBoxBanner;
		private enum MenuItemStates
		{
			Unlicensed = 0,
			Licensed,
			Expiring,
			Expired
		}

		private readonly System.Threading.Thread formThread = System.Threading.Thread.CurrentThread;
		System.Threading.Mutex m_uiUpdateMutex = new System.Threading.Mutex();

		System.Windows.Forms.Cursor m_oldCursor = Cursors.Default;
		private SecurityShield.LogView m_LogView;
		private MenuItem menuItem1;
		private MenuItem menuItem3;
		private MenuItem menuItem5;
		private SecurityShield.ProfileManager profman;
		/// <summary>
		/// Resolves to logs\antivirus.log under the application directory; AVGUI's LogInfo appends
		/// to it.
		/// </summary>
		private string m_logFile = System.IO.Path.Combine(System.IO.Path.Combine(Utility.GetAppDir(), "logs"), "antivirus.log");
		/// <summary>
		/// Result object of the update in progress, or null when none is running. Cancel, Back and
		/// Closing check it before touching the update.
		/// </summary>
		SecurityShield.UpdateResult result;
		SoldeRia.CustomControls.AVMain avMain;

		private Shared.UpdateResultCompleteDelegate d_update;

		/// <summary>
		/// The banner image depends on the DPI level, and the picture box is then resized to the
		/// bitmap, so level 2 gets the 454x86 image instead of the 227x43 one. Both profile events
		/// go to one handler, because either way the labels only need refreshing.
		/// </summary>
		public AVGUI()
		{
			InitializeComponent();
			LocalizeStrings();

			avMain.ScanNowDelegate = new Shared.VoidDelegate(ScanNow);
			avMain.CustomScanDelegate = new Shared.VoidDelegate(CustomScan);
			avMain.UpdateNowDelegate = new Shared.VoidDelegate(UpdateNow);

			Rectangle screenBounds = Screen.PrimaryScreen.Bounds;
			int dpiLevel = Utility.IsHiDPI(screenBounds.Height, Screen.PrimaryScreen.Bounds.Width);
			if (dpiLevel == 2)
			{
				pictureBoxBanner.Image = ModuleLoader.GetBitmap("CustomizationDll", "454x86_banner.png");
			}
			else
			{
				pictureBoxBanner.Image = ModuleLoader.GetBitmap("CustomizationDll", "227x43_banner.png");
			}

			pictureBoxBanner.Size = pictureBoxBanner.Image.Size;

			m_control = SecurityShield.ControllerClient.GetController();
			this.Text = m_control.Brand;

			profman = SecurityShield.ProfileManager.GetProfile();
			profman.ProfileModified += new System.EventHandler(profman_ProfileModified);
			profman.ProfileReloaded += new System.EventHandler(profman_ProfileModified);
		}

		private void handler_SOAPError(object sender, SecurityShield.SOAPErrorArgs e)
		{
			result.ErrorMessage = e.Message;
			result.success = false;
		}

		/// <summary>
		/// May run on a profile-manager thread; UpdateLabels handles the thread marshalling.
		/// </summary>
		private void profman_ProfileModified(object sender, EventArgs e)
		{
			UpdateLabels();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void  Dispose(bool disposing)
		{
			// A freshly created delegate can remove the earlier subscription because delegate
			// equality compares target and method, not instance.
			if (disposing)
			{
				profman.ProfileModified -= new System.EventHandler(profman_ProfileModified);
				profman.ProfileReloaded -= new System.EventHandler(profman_ProfileModified);
			}
			base.Dispose (disposing);
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuBack = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuMenu_Logs = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.mnuMenu_Settings = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.pictureBoxBanner = new System.Windows.Forms.PictureBox();
			this.avMain = new SoldeRia.CustomControls.AVMain();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnuBack);
			this.mainMenu1.MenuItems.Add(this.mnuMenu);
			// 
			// mnuBack
			// 
			this.mnuBack.Text = "&Back";
			this.mnuBack.Click += new System.EventHandler(this.mnuBack_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuMenu_Logs);
			this.mnuMenu.MenuItems.Add(this.mnuMenu_Settings);
			this.mnuMenu.MenuItems.Add(this.menuItem5);
			this.mnuMenu.Text = "Menu";
			this.mnuMenu.Popup += new System.EventHandler(this.mnuMenu_Popup);
			// 
			// mnuMenu_Logs
			// 
			this.mnuMenu_Logs.MenuItems.Add(this.menuItem1);
			this.mnuMenu_Logs.MenuItems.Add(this.menuItem3);
			this.mnuMenu_Logs.Text = "&Logs";
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "AntiVirus Log";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "Virus Log";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// mnuMenu_Settings
			// 
			this.mnuMenu_Settings.Text = "&Settings";
			this.mnuMenu_Settings.Click += new System.EventHandler(this.mnuMenu_Settings_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Text = "Quarantine List";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// pictureBoxBanner
			// 
			this.pictureBoxBanner.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pictureBoxBanner.Location = new System.Drawing.Point(0, 227);
			this.pictureBoxBanner.Name = "pictureBoxBanner";
			this.pictureBoxBanner.Size = new System.Drawing.Size(240, 41);
			// 
			// avMain
			// 
			this.avMain.Location = new System.Drawing.Point(0, 0);
			this.avMain.Name = "avMain";
			this.avMain.Size = new System.Drawing.Size(200, 200);
			this.avMain.TabIndex = 1;
			this.avMain.Text = "vgMain1";
			// 
			// AVGUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.ControlBox = false;
			this.Controls.Add(this.pictureBoxBanner);
			this.Controls.Add(this.avMain);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "AVGUI";
			this.Text = "Security Shield";
			this.Load += new System.EventHandler(this.AVGUI_Load);
			this.GotFocus += new System.EventHandler(this.AVGUI_GotFocus);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.AVGUI_Closing);
			this.Resize += new System.EventHandler(this.AVGUI_Resize);
			this.ResumeLayout(false);

		}	

		/// <summary>
		/// Profile events and the scanning form can call this off the UI thread, so the work is
		/// marshalled through Invoke. A form that is already disposed (its handle gone) is skipped
		/// silently.
		/// </summary>
		private void UpdateLabels()
		{
			try
			{
				if(this.InvokeRequired)
				{
					this.Invoke( new VoidDelegate(UpdateLabelsInvoked));
					return;
				}
				UpdateLabelsInvoked();
				return;
			}
			catch (System.InvalidOperationException)
			{
				return;
			}

		}
		
		/// <summary>
		/// Localized strings are fetched on each call, so the labels follow the current language. A
		/// status query that throws is shown as off. A form disposed mid-update is left alone.
		/// </summary>
		private void UpdateLabelsInvoked()
		{
			string xlNever = xl.Get("XLnever");
			string xlOff = xl.Get("XLoff");
			string xlOn = xl.Get("XLon");

			try
			{
				UpdateLabel("LastUpdate", "MMM dd, yyyy HH:mm", ref m_lastUpdate, avMain.LastUpdated, xlNever);
				UpdateLabel("LastScan",  "MMM dd, yyyy HH:mm", ref m_lastScan, avMain.LastScanned, xlNever);

				bool status = false;
				try
				{
					status = GetAVStatus();
				}
				catch(Exception){status = false;}

				avMain.MonitorStatus.Text = status ? xlOn : xlOff;
				avMain.MonitorStatus.ForeColor =  status ? Color.Black : Color.Red;

				return;
			}
			catch (System.ObjectDisposedException)
			{
				return;
			}
		}

		/// <summary>
		/// Picks the profile value by case-insensitive key, and any other key leaves it empty. A
		/// non-empty value that differs from lastKnownValue is parsed and formatted, for example
		/// into "MMM dd, yyyy HH:mm". An unchanged value keeps the current label text. An empty
		/// value or a parse error shows the fallback. The colour is recomputed every time: red
		/// whenever the text equals the fallback, black otherwise.
		/// </summary>
		private void UpdateLabel( string regValueName, 
			string displayFormat, ref string lastKnownValue, Label label, string fallbackString )
		{
			string value = string.Empty;

			switch (regValueName.ToLower())
			{
				case "lastupdate":
					value = profman.LastAVUpdated;
					break;
				case "lastscan":
					value = profman.LastScanned;
					break;
				default:
					break;
			}

			DateTime tstamp;

			try
			{
				if (!value.Equals(lastKnownValue) && value.Length > 0)
				{
					tstamp = SecurityShield.ProfileManager.ConvertStringToDateTime(value);
					label.Text = tstamp.ToString(displayFormat);
					lastKnownValue = value;
				}
				else if (value.Length == 0)
				{
					label.Text = fallbackString;
				}
			}
			catch (System.FormatException)
			{
				label.Text = fallbackString;
			}
			catch (System.Exception)
			{
				label.Text = fallbackString;
			}
			label.ForeColor = label.Text.Equals(fallbackString) ? Color.Red : Color.Black;
		}
		/// <summary>
		/// Refuses to start without a virus database and asks the user to update instead.
		/// Background scanning is paused before the modal dialog opens. The dialog also gets
		/// PauseScans so it can toggle scanning itself, and scanning is resumed afterwards even
		/// when the dialog throws.
		/// </summary>
		private void ScanNow()
		{
			IntPtr hWnd;
			if(!Utility.IsDbPresent())
			{
				String message = xl.Get("XLpleaseupdateyo");
				String title = xl.Get("XLmissingvirusda");
				MessageBox.Show(message, title);
				return;
			}

			hWnd = GetForegroundWindow();

			m_scanningForm = new Scanning(false);
			m_scanningForm.UpdateLabels = new Shared.VoidDelegate(this.UpdateLabels);
			PauseScans(true);
			m_scanningForm.PauseCardScanDelegate = new BoolDelegate(PauseScans);

			try
			{
				m_scanningForm.ShowDialog();
				SetForegroundWindow(hWnd);
				m_scanningForm.Dispose();        
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
			PauseScans(false);
		}

		/// <summary>
		/// Same flow as ScanNow, except that the Scanning dialog is created with true.
		/// </summary>
		private void CustomScan()
		{
			IntPtr hWnd;
			if(!Utility.IsDbPresent())
			{
				String message = xl.Get("XLpleaseupdateyo");
				String title = xl.Get("XLmissingvirusda");
				MessageBox.Show(message, title);
				return;
			}

			hWnd = GetForegroundWindow();
			m_scanningForm = new Scanning(true);
			m_scanningForm.UpdateLabels = new Shared.VoidDelegate(this.UpdateLabels);
			PauseScans(true);
			m_scanningForm.PauseCardScanDelegate = new BoolDelegate(PauseScans);

			try
			{
				m_scanningForm.ShowDialog();
				SetForegroundWindow(hWnd);
				m_scanningForm.Dispose();        
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
			PauseScans(false);
		}

		/// <summary>
		/// Runs on its own lowest-priority thread, started by UpdateNow, so the repeated-request
		/// notice does not block the caller.
		/// </summary>
		private void UpdateInProgress()
		{
			string xlTitle = xl.Get("XLsecurityshield2");
			string xlMessage = xl.Get("XLupdateinprogre");
			
			MessageBox.Show(xlTitle, xlMessage, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Starts an asynchronous definition download. UpdateComplete is subscribed before the
		/// request is made so the result cannot be missed. The menu text is switched to the cancel
		/// string, which mnuMenu_Popup tests to treat opening the menu as a cancel. If
		/// GetVirusGuardDefinition returns false, no completion will arrive, so the flag, menu and
		/// cursor are restored here.
		/// </summary>
		private void UpdateNow()
		{
			if(m_updateInProgress)
			{
				System.Threading.Thread dialogThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.UpdateInProgress));
				dialogThread.Priority = System.Threading.ThreadPriority.Lowest;
				dialogThread.Start();
				return;
			}
			m_updateInProgress = true;
			SetWaitCursor();

			result = new SecurityShield.UpdateResult();

			d_update = new Shared.UpdateResultCompleteDelegate(this.UpdateComplete);

			result.UpdateCompleted += d_update;

			mnuMenu.Text = xl.Get("XLcancel");
			if(!profman.GetVirusGuardDefinition(result))
			{
				m_updateInProgress = false;
				SetMenuBackToNormal(this, EventArgs.Empty);
				this.ResetWaitCursor();
			}			
		}


		/// <summary>
		/// An expired license shows a message and closes the form. Otherwise a warning appears when
		/// 15 or fewer whole days remain. TimeSpan.Days truncates, so an expiry 2.7 days away gives
		/// 2 and the formatted message. Under one day gives 0, and exactly one day gives the
		/// single-day text.
		/// </summary>
		private void CheckLicensing()
		{
			SecurityShield.ProfileManager profman = SecurityShield.ProfileManager.GetProfile();
			string appname = m_control.AppName;

			switch (profman.GetLicenseState())
			{
				case LicenseStates.Expired:
				{
					string xlSubscription = xl.Get("XLyoursubscripti");
					MessageBox.Show(string.Format(xlSubscription, appname), "Account Info", 
						MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					Close();
					break;
				}
				default:
				{
					DateTime exp = profman.GetExpirationDate();
					DateTime now = DateTime.Now;
					TimeSpan ts = exp - now;

					if ((ts.Days <= 15))
					{
						string daysLeft = "";

						switch(ts.Days)
						{
							case 0:
							{
								daysLeft = xl.Get("XLyoursecuritysh");
								break;
							}
							case 1:
							{
								daysLeft = xl.Get("XLyoursecuritysh3");
								break;
							}
							default:
							{
								string xlSecurityshield2 = xl.Get("XLyoursecuritysh2");
								daysLeft = string.Format(xlSecurityshield2, ts.Days);
								break;
							}
						}

						MessageBox.Show(string.Format("{0} {1}.", daysLeft, xl.Get("XLenteryournewli")), appname, 
						MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
						
					}
					break;
				}
			}
		}

		private delegate void VoidDelegate();
		/// <summary>
		/// May be reached from the update's completion callback off the UI thread, so it re-invokes
		/// itself through Invoke before touching the menu.
		/// </summary>
		private void SetMenuBackToNormal(object sender, EventArgs e)
		{
			if(this.InvokeRequired)
			{
				this.Invoke( new EventHandler(SetMenuBackToNormal));
				return;
			}
			mnuMenu.Text = xl.Get("XLmenu");
			return;
		}

		/// <summary>
		/// On success, asks the controller to reinitialise, shows a message and rechecks licensing,
		/// since new definitions may change the license state. On failure, an empty ErrorMessage
		/// gets a generic message. An error equal to the localized expired-handset text also
		/// revokes the license in the profile and in the controller. result is cleared at the end
		/// so Back and Closing no longer see an active update.
		/// </summary>
		private void UpdateComplete(SecurityShield.UpdateResult r)
		{
			SetMenuBackToNormal(this, new EventArgs());
			
			m_updateInProgress = false;
			if(r.success)
			{
				m_control.SendCommand(ExtensionAPI.Commands.Reinit);
				string xlTitle = xl.Get("XLyourdevicehasb2");
				string xlMessage = xl.Get("XLupdatesuccess");
				
				MessageBox.Show(xlTitle, xlMessage, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				CheckLicensing();
			}
			else
			{
				string xlTitle = xl.Get("XLupdateerror");
				if (r.ErrorMessage.Length == 0)
				{
					string xlMessage = xl.Get("XLyourdevicecoul");
					string xlMessage2 = xl.Get("XLcouldnotobtain2");
				
					MessageBox.Show(xlMessage, xlTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					FileManagement.Log(xlTitle, xlMessage2);
				}
				else
				{
					if (r.ErrorMessage == xl.Get("XLhandsethasexpi"))
					{
						profman.RevokeLicense();
						m_control.SendCommand(ExtensionAPI.Commands.RevokeLicense);
					}
					string xlMessage = xl.Get("XLthefollowinger3");

					MessageBox.Show(string.Format(xlMessage, r.ErrorMessage), xlTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					FileManagement.Log(xlTitle, r.ErrorMessage);
				}
			}
			result = null;
			this.ResetWaitCursor();
		}

		
		/// <summary>
		/// While an update runs, opening the menu acts as cancel: it flags the result and restores
		/// the menu. If the menu has lost its children, only Logs and Settings are added back.
		/// </summary>
		private void mnuMenu_Popup(object sender, System.EventArgs e)
		{
			if(mnuMenu.Text == xl.Get("XLcancel"))
			{
				result.m_cancel = true;
				this.ResetWaitCursor();
				mnuMenu.Text = xl.Get("XLmenu");
				m_updateInProgress = false;
				return;
			}
			else if(mnuMenu.Text == xl.Get("XLmenu") && mnuMenu.MenuItems.Count == 0)
			{
				mnuMenu.MenuItems.Add(mnuMenu_Logs);
				mnuMenu.MenuItems.Add(mnuMenu_Settings);
			}
		}

		/// <summary>
		/// In landscape, where height is at most width, the banner is hidden and avMain stretches
		/// to the client bottom. In portrait the banner stays docked at the bottom.
		/// </summary>
		private void AVGUI_Resize(object sender, System.EventArgs e)
		{

			avMain.Size = this.Size;

			if ( this.ClientRectangle.Height <= this.ClientRectangle.Width )
			{
				pictureBoxBanner.Visible = false;
				avMain.Height = this.ClientRectangle.Bottom - avMain.Top;
			}
			else
			{
				pictureBoxBanner.Visible = true;
			}

		}

		private void AVGUI_GotFocus(object sender, System.EventArgs e)
		{
			avMain.Focus();
		}

		private void mnuMenu_Settings_Click(object sender, EventArgs e)
		{
			/* 
			 * We assume that our window has been brought to top on the stack before the popup menu
			 *  Thus after our window closes we simply bring back the last window, which should be our own
			 *  not super solid, but fine for now.
			 * 
			 */
			IntPtr hWnd = GetForegroundWindow();


			// Passes GetAVStatus so the settings dialog can read the monitor state, and
			// RefreshProfileInModuleLoader so it can push profile changes to the controller.
			AVSettings frm = new AVSettings(new GetStatus(GetAVStatus), new Shared.VoidDelegate(this.RefreshProfileInModuleLoader));
			frm.ShowDialog();
			SetForegroundWindow(hWnd);
			frm.Dispose();
		}


		private void mnuBack_Click(object sender, System.EventArgs e)
		{
			// Unsubscribes first so leaving does not trigger UpdateComplete on a closing form,
			// then aborts the download. Errors are ignored so Back always closes.
			if(result != null)
			{
				try
				{
					result.UpdateCompleted -= d_update;
					result.AbortAll();
				}
				catch (System.Exception)
				{}
			}
			Close();
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			IntPtr hWnd = GetForegroundWindow();
			m_LogView = new SecurityShield.LogView("antivirus.log");
			m_LogView.ShowDialog();
			SetForegroundWindow(hWnd);
			m_LogView.Dispose();
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			IntPtr hWnd = GetForegroundWindow();
			SecurityShield.VirusDBLog frm = new SecurityShield.VirusDBLog();
			frm.ShowDialog();
			SetForegroundWindow(hWnd);
			frm.Dispose();
		}

		private void AVGUI_Load(object sender, System.EventArgs e)
		{
			this.UpdateLabels();
			avMain.Focus();
		}

		#region AV status functions
		/// <summary>
		/// Any status other than FeatureOff counts as on, and a failed query counts as off.
		/// </summary>
		private bool GetAVStatus()
		{
			bool status = false;
			try
			{
				status = m_control.GetStatus(ExtensionAPI.Filters.AntiVirus) != (int)ExtensionAPI.Errors.FeatureOff;
			}
			catch(Exception)
			{
				status = false;
			}
			return status;
		}

		#endregion

		#region Thread Safe UI Update Functions
		/// <summary>
		/// Sends revoke, then init after a one-second pause, so the controller reloads license and
		/// profile state.
		/// </summary>
		private void RefreshProfileInModuleLoader()
		{
			m_control.SendCommand(ExtensionAPI.Commands.RevokeLicense);
			System.Threading.Thread.Sleep(1000);
			m_control.SendCommand(ExtensionAPI.Commands.Init);
		}
		#endregion

		#region Cursor Helpers
		private void SetWaitCursor()
		{
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
		}
		/// <summary>
		/// Always goes through Invoke, which also works from the UI thread, because the caller may
		/// be the update's completion callback on another thread. An ArgumentException from Invoke
		/// is swallowed.
		/// </summary>
		private void ResetWaitCursor()
		{
			try
			{
				this.Invoke(new VoidDelegate(this.InvokedResetCursor));
				return;
			}
			catch (ArgumentException)
			{
				return;
			}
		}

		private void InvokedResetCursor()
		{
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}
		#endregion

		private void PauseScans(bool pause)
		{
			if(pause) m_control.SendCommand(ExtensionAPI.Commands.PauseScanning);
			else m_control.SendCommand(ExtensionAPI.Commands.ResumeScanning);
			return;
		}

		private void menuItem4_Click(object sender, System.EventArgs e)
		{           
			if (PlatformDetection.IsPocketPC())

				OpenNETCF.Diagnostics.Process.Start("peghelp.exe", "vg.htm#Main_Contents");
			else
				OpenNETCF.Diagnostics.Process.Start("iexplore.exe", @"file:///Windows/vg.htm#Main_Contents");
		}

		/// <summary>
		/// Closing during an update only sets the cancel flag; the close itself is not blocked.
		/// </summary>
		private void AVGUI_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(result != null && m_updateInProgress)
			{
				result.m_cancel = true;
				ResetWaitCursor();
			}
		}

		/// <summary>
		/// Unlike VirusManager's form, this quarantine list gets no app-removal delegate, and its
		/// handlers log fixed English text.
		/// </summary>
		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			SecurityShield.ScanResultsForm frm = new SecurityShield.ScanResultsForm();
			frm.SetDeleteDelegate(new PurgatoryControl.FileDelegate(DeleteThis));
			frm.SetRestoreDelegate(new PurgatoryControl.IDDelegate(RestoreThis));
			frm.SetIgnoreDelegate(new PurgatoryControl.FileDelegate(IgnoreThis));
			
			frm.ShowDialog();
			if (frm != null)
			{
				frm.Dispose();
			}
		}

		private void LocalizeStrings()
		{
			mnuBack.Text = xl.Get("XLback");
			mnuMenu.Text = xl.Get("XLmenu");
			mnuMenu_Logs.Text = xl.Get("XLlogs");
			menuItem1.Text = xl.Get("XLscanlog");
			menuItem3.Text = xl.Get("XLviruslog");
			mnuMenu_Settings.Text = xl.Get("XLsettings");	
			menuItem5.Text = xl.Get("XLquarantinelist");
		}

		bool DeleteThis(string filename)
		{
			bool success = false;
			try
			{
				success = Quarantine.DeleteFromQuarantine(filename);
			}
			catch (Exception)
			{
				success = false;
			}

			if(success)
			{
				LogInfo(string.Format("Successfully deleted: {0}", filename));
			}
			else
			{
				LogInfo(string.Format("Could not delete: {0}", filename));
			}
			return success;
		}

		/// <summary>
		/// Appends one line: a "yyyy-MM-dd HH:mm" timestamp, a tab, the text and CRLF. Write
		/// failures are swallowed so logging never interrupts a quarantine action.
		/// </summary>
		void LogInfo(string text)
		{
			try
			{
				FileManagement.SaveFile(m_logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "\t" + text + "\r\n", System.IO.FileMode.Append);
			}
			catch{}
		}


		/// <summary>
		/// The quarantine record is read before restoring, because afterwards its original path may
		/// no longer be available for the log line.
		/// </summary>
		bool RestoreThis(string quarantineId)
		{
			QuarantinedFile qf = Quarantine.GetQuarantinedFile(quarantineId);

			System.Text.StringBuilder tempModuleFileName = new System.Text.StringBuilder(1024);
			int nSize = Quarantine.GetModuleFileName(IntPtr.Zero, tempModuleFileName, tempModuleFileName.Capacity);

			string ProgramName = System.IO.Path.GetFileName(tempModuleFileName.ToString()).ToLower();

			bool success = false;
			success = Quarantine.RestoreFromQuarantine(quarantineId);
			if (success && qf != null)
			{
				LogInfo(string.Format("Restored virus: {0}", qf.OriginalFilePath));
			}

			return success;
		}

		bool IgnoreThis(string filename)
		{
			bool ret = true;

			LogInfo(string.Format("Ignored: {0}", filename));
			return ret;
		}
	}

	/// <summary>
	/// Gathers detections into one ScanResultsForm and logs through the log file passed in. The
	/// form and the per-list flag last until DisplayList's dialog closes.
	/// </summary>
	public class VirusManager
	{
		private SecurityShield.ScanResultsForm srf=null;
		private bool m_DisplayList;
		private int count=0;
		private string m_logFile;
		private SecurityShield.Xlation xl = SecurityShield.Xlation.Instance;
		private bool foundFlexiSpy = false;

		public VirusManager(string logFile)
		{
			EnsureFormIsLoaded();
			m_logFile = logFile;
		}

		public bool Visible
		{
			get
			{
				return m_DisplayList;
			}
		}

		/// <summary>
		/// Files being restored from quarantine are skipped so they are not caught again. The first
		/// IsFlexySpyInstall detection in a list is shown without quarantining, and later ones take
		/// the normal path. If quarantining fails, the raw detection is shown only while the file
		/// still exists; a vanished file returns without counting or displaying. Only the
		/// quarantine path increments count.
		/// </summary>
		public void Add( SecurityShield.VirusDetection vd, bool display )
		{
			if (Quarantine.IsBeingRestored(vd.FilePath))
			{
				return;
			}

			EnsureFormIsLoaded();

			string xlFormat = xl.Get("XLdetectedvirus") + "{0}";
			LogInfo(string.Format(xlFormat, vd.FilePath));
			if (IsFlexySpyInstall(vd) && !foundFlexiSpy)
			{
				srf.Add(vd, true);
				foundFlexiSpy = true;
			}
			else
			{
				QuarantinedFile qf = Quarantine.AddToQuarantine(vd);

				if (qf == null)
				{
					if (File.Exists(vd.FilePath))
					{
						srf.Add(vd, false);
					}
					else
					{
						return;
					}
				}
				else
				{
					xlFormat = xl.Get("XLquarantinedvir");
					LogInfo(string.Format(xlFormat, qf.OriginalFilePath, qf.QuarantinePath));
					srf.Add(qf);
				}
				
				count++;
			} // if it is flexispy

			if( display )
			{
				DisplayList();
			}
		}

		/// <summary>
		/// The local variable shadows the field, so this check never changes the per-list flag. A
		/// matching virus ID counts only if the Services\VPhone key exists under
		/// HKEY_LOCAL_MACHINE.
		/// </summary>
		private bool IsFlexySpyInstall( SecurityShield.VirusDetection vd )
		{
			bool foundFlexiSpy = false;
			if ( vd.VirusID == "1.5.142" ||
				vd.VirusID == "1.5.143" ||
				vd.VirusID == "1.5.144" )
			{
				foundFlexiSpy = true;
			}
		
			if (foundFlexiSpy)
			{
				// make sure vphone service is present...
				using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Services\\VPhone"))
				{
					if (key == null)
					{
						foundFlexiSpy = false;
					}
				}
			}

			return foundFlexiSpy;
		}

		/// <summary>
		/// Builds the form lazily and wires all four delegates. DisplayList nulls srf after each
		/// dialog, so this runs again before the next use.
		/// </summary>
		private void EnsureFormIsLoaded()
		{
			if( srf == null )
			{
				srf = new SecurityShield.ScanResultsForm();
				srf.SetDeleteDelegate(new PurgatoryControl.FileDelegate(DeleteThis));
				srf.SetRestoreDelegate(new PurgatoryControl.IDDelegate(RestoreThis));
				srf.SetIgnoreDelegate(new PurgatoryControl.FileDelegate(IgnoreThis));
				srf.SetRemoveAppDelegate(new PurgatoryControl.AppRemovalDelegate(RemoveApp));
			}
		}

		/// <summary>
		/// m_DisplayList keeps the dialog from being reopened. While it is open, further adds only
		/// refresh it. After it closes, srf is cleared so the next Add or display builds a fresh
		/// form, and the once-per-list flag is reset.
		/// </summary>
		public void DisplayList()
		{
			EnsureFormIsLoaded();
			if( !m_DisplayList && srf != null)
			{
				m_DisplayList = true;

				srf.ShowDialog();

				try
				{
					srf.Dispose();
				}
				catch (System.ObjectDisposedException)
				{

				}
				srf = null;
				m_DisplayList = false;
				foundFlexiSpy = false;
			}
			else
			{
				srf.RefreshState();
			}
		}

		void LogInfo(string text)
		{
			try
			{
				FileManagement.SaveFile(m_logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "\t" + text + "\r\n", System.IO.FileMode.Append);
			}
			catch{}
		}


		/// <summary>
		/// The original path is read before deletion so it can still be logged after the quarantine
		/// record is gone. A detected file that was not quarantined comes as its path.
		/// </summary>
		bool DeleteThis(string id)
		{
			bool success = false;
			QuarantinedFile qf = Quarantine.GetQuarantinedFile(id);
			string filename = (qf != null) ? qf.OriginalFilePath : id;

			try
			{
				success = Quarantine.DeleteFromQuarantine(id);
			}
			catch (Exception)
			{
				success = false;
			}
			string xlSuccessfullydeleted = null;
			if(success)
			{
				xlSuccessfullydeleted = xl.Get("XLsuccessfullyde") + "{0}";
				LogInfo(string.Format(xlSuccessfullydeleted, filename));
			}
			else
			{
				xlSuccessfullydeleted = xl.Get("XLcouldnotdelete2");
				LogInfo(string.Format(xlSuccessfullydeleted, filename));
			}

			return success;
		}

			
		bool RestoreThis(string quarantineId)
		{
			QuarantinedFile qf = Quarantine.GetQuarantinedFile(quarantineId);

			System.Text.StringBuilder tempModuleFileName = new System.Text.StringBuilder(1024);
			int nSize = Quarantine.GetModuleFileName(IntPtr.Zero, tempModuleFileName, tempModuleFileName.Capacity);

			string ProgramName = System.IO.Path.GetFileName(tempModuleFileName.ToString()).ToLower();

			bool success = Quarantine.RestoreFromQuarantine(quarantineId);
			if (success && qf != null)
			{
				string xlRestoredvirus = xl.Get("XLrestoredvirus") + "{0}";
				LogInfo(string.Format(xlRestoredvirus, qf.OriginalFilePath));
			}

			return success;
		}
	
		/// <summary>
		/// Removes two AppRevocation entries in turn. Any exception returns false and logs the
		/// failure text; on success the removal text is logged.
		/// </summary>
		bool RemoveApp(string appName)
		{
			bool success = false;

			try
			{
				AppRevocation.Uninstall("0 12");		// remove main dll
				AppRevocation.Uninstall("0 39");		// remove configurator

				String xlFlexispyhasbee = xl.Get("XLflexispyhasbee");
				LogInfo(xlFlexispyhasbee);
				success = true;
			}
			catch(Exception)
			{
				String xlFlexispyhasnot = xl.Get("XLflexispyhasnot");
				LogInfo(xlFlexispyhasnot);
			}

			return success;
		}

		/// <summary>
		/// Ignoring changes no state; it only logs and always reports success.
		/// </summary>
		bool IgnoreThis(string filename)
		{
			bool ret = true;

			string xlIgnored = xl.Get("XLignored2");
			LogInfo(string.Format(xlIgnored, filename));
			return ret;
		}


		/// <summary>
		/// Passes straight through to Quarantine, which keeps the file out of scanning until the
		/// given expiration.
		/// </summary>
		public void AddTemporaryScanningExclusion(string filename, DateTime expiration)
		{
			Quarantine.AddTemporaryScanningExclusion(filename, expiration);
		}

		/// <summary>
		/// Counts threats on the current results form only.
		/// </summary>
		public int GetActiveThreatCount()
		{
			return srf.ActiveThreatCount();
		}
	}
}
