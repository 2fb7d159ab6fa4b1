/*
 * Form that hosts the firewall level control above a bottom banner, with a menu to go back, view
 * the rule list or view the activity log. The constructor translates the menu, takes the window
 * title from the controller's Brand, and subscribes to the control's level events. Those events
 * show a wait cursor and disable Rule List while a level is applied. Both list views open as modal
 * dialogs, and afterwards the window that was in the foreground is brought back. Resizing shows
 * the banner only when the client area is taller than it is wide.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using SoldeRia.SecurityShield;
using SoldeRia.CustomControls;

namespace SoldeRia.FW
{
	/// <summary>
	/// FWGUI - the form for controlling the Firewall feature
	/// </summary>
	public class FWGUI : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuItem mnuBack;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.MenuItem mnuMenu_PortList;
		private System.Windows.Forms.MenuItem mnuMenu_ActivityLog;
		private SoldeRia.CustomControls.FWMainSettings fwMainSettings1;
		private System.Windows.Forms.PictureBox pictureBoxBanner;
		private System.Windows.Forms.MainMenu mainMenu1;
		private const int _Security_Index_Off = 0;

		/// <summary>
		/// Saved by the ChangingLevel handler and restored by the LevelChanged handler.
		/// </summary>
		Cursor m_prevCursor;
		/// <summary>
		/// Obtained from GetController in the constructor and replaceable through ParentController.
		/// </summary>
		SoldeRia.SecurityShield.ControllerClient m_control;

		/// <summary>
		/// Each import takes an interface name; the toggle method treats a return of 1 from
		/// IsEnabledFwInterface as enabled.
		/// </summary>
		[DllImport("FwCtrl.dll")] static extern int IsEnabledFwInterface(string InterfaceName);
		[DllImport("FwCtrl.dll")] static extern int EnableFwInterface (string InterfaceName);
		[DllImport("FwCtrl.dll")] static extern int DisableFwInterface (string InterfaceName);
		/// <summary>
		/// Used to note the foreground window before a modal dialog and restore it afterwards.
		/// </summary>
		[DllImport("coredll.dll")] extern static bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("coredll.dll")] extern static IntPtr GetForegroundWindow();

		public FWGUI()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			localizeStrings();

			m_control = SoldeRia.SecurityShield.ControllerClient.GetController();
			this.Text = m_control.Brand;

			// Attached before the combo box can change, so every level change reaches them.
			fwMainSettings1.ChangingLevel += new EventHandler(fwMainSettings1_ChangingLevel);
			fwMainSettings1.LevelChanged  += new EventHandler(fwMainSettings1_LevelChanged);

			int hidpi = SoldeRia.Utility.IsHiDPI(Screen.PrimaryScreen.Bounds.Height, Screen.PrimaryScreen.Bounds.Width);

			// A result of 2 selects the 454x86 banner; any other value selects the 227x43 one.
			if (hidpi == 2)
			{
				pictureBoxBanner.Image = SoldeRia.ModuleLoader.GetBitmap("CustomizationDll", "454x86_banner.png");
			}
			else
			{
				pictureBoxBanner.Image = SoldeRia.ModuleLoader.GetBitmap("CustomizationDll", "227x43_banner.png");
			}

			// The box takes the bitmap's own size, and its Dock setting keeps it along the bottom
			// edge.
			pictureBoxBanner.Size = pictureBoxBanner.Image.Size;
		}

		private void fwMainSettings1_LevelChanged(object sender, EventArgs e)
		{
			mnuMenu_PortList.Enabled = true;
			Cursor.Current = m_prevCursor;
		}

		/// <summary>
		/// Saves the cursor so LevelChanged can restore it, and blocks the rule list while the
		/// level is being applied. When the change fails, the box falls back to Off and
		/// LevelChanged follows once Off is applied.
		/// </summary>
		private void fwMainSettings1_ChangingLevel(object sender, EventArgs e)
		{
			m_prevCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			mnuMenu_PortList.Enabled = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuBack = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuMenu_PortList = new System.Windows.Forms.MenuItem();
			this.mnuMenu_ActivityLog = new System.Windows.Forms.MenuItem();
			this.pictureBoxBanner = new System.Windows.Forms.PictureBox();
			this.fwMainSettings1 = new SoldeRia.CustomControls.FWMainSettings();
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
			this.mnuMenu.MenuItems.Add(this.mnuMenu_PortList);
			this.mnuMenu.MenuItems.Add(this.mnuMenu_ActivityLog);
            this.mnuMenu.Text = "&Menu";
			// 
			// mnuMenu_PortList
			// 
			this.mnuMenu_PortList.Text = "&Rule List";
			this.mnuMenu_PortList.Click += new System.EventHandler(this.mnuMenu_PortList_Click);
			// 
			// mnuMenu_ActivityLog
			// 
			this.mnuMenu_ActivityLog.Text = "&Activity Log";
			this.mnuMenu_ActivityLog.Click += new System.EventHandler(this.mnuMenu_ActivityLog_Click);
			// 
			// pictureBoxBanner
			// 
			this.pictureBoxBanner.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pictureBoxBanner.Location = new System.Drawing.Point(0, 146);
			this.pictureBoxBanner.Name = "pictureBoxBanner";
			this.pictureBoxBanner.Size = new System.Drawing.Size(176, 34);
			// 
			// fwMainSettings1
			// 
			this.fwMainSettings1.Location = new System.Drawing.Point(0, 0);
			this.fwMainSettings1.Name = "fwMainSettings1";
			this.fwMainSettings1.Size = new System.Drawing.Size(190, 155);
			this.fwMainSettings1.TabIndex = 0;
			this.fwMainSettings1.Text = "fwMainSettings1";
			// 
			// FWGUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.fwMainSettings1);
            this.Controls.Add(this.pictureBoxBanner);
			this.Menu = this.mainMenu1;
			this.Name = "FWGUI";
            this.Text = "Security Shield";
			this.Resize += new System.EventHandler(this.FWGUI_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The rule list receives the profile's lock flag.
		/// </summary>
		private void mnuMenu_PortList_Click(object sender, System.EventArgs e)
		{
			IntPtr wHandle = GetForegroundWindow();
			frmFWRuleList form = new frmFWRuleList(ProfileManager.GetProfile().FWLocked);
			form.ShowDialog();
			form.Dispose();
			SetForegroundWindow(wHandle);
		}

		private void mnuMenu_ActivityLog_Click(object sender, System.EventArgs e)
		{
			IntPtr wHandle = GetForegroundWindow();
			// The view is given only the log's file name.
			LogView form = new LogView("firewall.log");
			form.ShowDialog();
			SetForegroundWindow(wHandle);
			form.Dispose();
		}

		/// <summary>
		/// Each named interface is switched twice, so it ends in its starting state. An enabled
		/// interface is disabled and then re-enabled, and any other is enabled and then disabled.
		/// </summary>
		private void mnuMenu_Workaround_Click(object sender, System.EventArgs e)
		{
			if (IsEnabledFwInterface("RNDISFN1") == 1)
			{
				DisableFwInterface("RNDISFN1");
				EnableFwInterface("RNDISFN1");
			}
			else
			{
				EnableFwInterface("RNDISFN1");  
				DisableFwInterface("RNDISFN1");  
			}

			if (IsEnabledFwInterface("L2TP1") == 1)
			{
				DisableFwInterface("L2TP1");
				EnableFwInterface("L2TP1");  
			}
			else
			{
				EnableFwInterface("L2TP1");  
				DisableFwInterface("L2TP1");  
			}
		}

		/// <summary>
		/// The settings control fills the form and is sent to the back, so the banner draws on top
		/// of it. For example, a 240x320 client shows the banner, while 320x240 or 240x240 hides
		/// it.
		/// </summary>
		private void FWGUI_Resize(object sender, System.EventArgs e)
		{
			fwMainSettings1.Size = this.Size;
			fwMainSettings1.SendToBack();

			if (ClientRectangle.Height <= ClientRectangle.Width)
			{
				pictureBoxBanner.Visible = false;
			}
			else
			{
				pictureBoxBanner.Visible = true;
				pictureBoxBanner.BringToFront();
			}
		}

		private void mnuBack_Click(object sender, System.EventArgs e)
		{
			Close();
		}		

		/// <summary>
		/// Setting a new controller does not update the title, because Brand is read only in the
		/// constructor.
		/// </summary>
		public SoldeRia.SecurityShield.ControllerClient ParentController
		{
			get
			{
				return m_control;
			}
			set
			{
				m_control = value;
			}
		}

		/// <summary>
		/// Opens the fw.htm help topic with peghelp.exe on Pocket PC and with iexplore.exe on other
		/// platforms.
		/// </summary>
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			if (SoldeRia.PlatformDetection.IsPocketPC())
			{
				OpenNETCF.Diagnostics.Process.Start("peghelp.exe", "fw.htm#Main_Contents");
			}
			else
			{
				OpenNETCF.Diagnostics.Process.Start("iexplore.exe", @"file:///Windows/fw.htm#Main_Contents");
			}
		}

		/// <summary>
		/// Replaces the designer's menu captions with translations, so it must run after
		/// InitializeComponent has created the items.
		/// </summary>
		private void localizeStrings()
		{
			SoldeRia.SecurityShield.Xlation xlation = SoldeRia.SecurityShield.Xlation.Instance;

			mnuBack.Text = xlation.Get("XLback");
			mnuMenu.Text = xlation.Get("XLmenu");
			mnuMenu_PortList.Text = xlation.Get("XLrulelist");
			mnuMenu_ActivityLog.Text = xlation.Get("XLactivitylog");
		}
	}
}
