using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using SoldeRia.SecurityShield;

namespace SoldeRia.BR
{
	/// <summary>
	/// BRGUI - the form for backing up and restoring the contacts and calendar
	/// </summary>
	public class BRGUI : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuItem mnuBack;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.MenuItem mnuMenu_Backup;
		private System.Windows.Forms.MenuItem mnuMenu_Restore;
		private System.Windows.Forms.Label lblHeading;
		private System.Windows.Forms.PictureBox pictureBoxBanner;
		private System.Windows.Forms.MainMenu mainMenu1;

		[DllImport("coredll.dll")] extern static bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("coredll.dll")] extern static IntPtr GetForegroundWindow();

		public BRGUI()
		{
			InitializeComponent();

			localizeStrings();

			// The brand title and the module heading replace the designer's text.
			this.Text = ControllerClient.GetController().Brand;
			lblHeading.Text = ModuleLoader.GetDescriptiveName("brmodule");

			// A factor of 2 picks the double-size banner. The box then takes the image size, so
			// the bottom dock fits it.
			if (Utility.IsHiDPI(Screen.PrimaryScreen.Bounds.Height, Screen.PrimaryScreen.Bounds.Width) == 2)
			{
				pictureBoxBanner.Image = ModuleLoader.GetBitmap("CustomizationDll", "454x86_banner.png");
			}
			else
			{
				pictureBoxBanner.Image = ModuleLoader.GetBitmap("CustomizationDll", "227x43_banner.png");
			}
			pictureBoxBanner.Size = pictureBoxBanner.Image.Size;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuBack = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuMenu_Backup = new System.Windows.Forms.MenuItem();
			this.mnuMenu_Restore = new System.Windows.Forms.MenuItem();
			this.lblHeading = new System.Windows.Forms.Label();
			this.pictureBoxBanner = new System.Windows.Forms.PictureBox();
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
			this.mnuMenu.MenuItems.Add(this.mnuMenu_Backup);
			this.mnuMenu.MenuItems.Add(this.mnuMenu_Restore);
			this.mnuMenu.Text = "&Menu";
			// 
			// mnuMenu_Backup
			// 
			this.mnuMenu_Backup.Text = "&Backup Data";
			this.mnuMenu_Backup.Click += new System.EventHandler(this.mnuMenu_Backup_Click);
			// 
			// mnuMenu_Restore
			// 
			this.mnuMenu_Restore.Text = "&Restore Data";
			this.mnuMenu_Restore.Click += new System.EventHandler(this.mnuMenu_Restore_Click);
			// 
			// lblHeading
			// 
			this.lblHeading.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblHeading.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.lblHeading.Name = "lblHeading";
			this.lblHeading.Size = new System.Drawing.Size(176, 22);
			this.lblHeading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// pictureBoxBanner
			// 
			this.pictureBoxBanner.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pictureBoxBanner.Name = "pictureBoxBanner";
			this.pictureBoxBanner.Size = new System.Drawing.Size(176, 34);
			// 
			// BRGUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.lblHeading);
			this.Controls.Add(this.pictureBoxBanner);
			this.Menu = this.mainMenu1;
			this.Name = "BRGUI";
			this.Text = "Security Shield";
			this.ResumeLayout(false);
		}
		#endregion

		private void mnuMenu_Backup_Click(object sender, System.EventArgs e)
		{
			ShowStatus(Status.StatusMode.Backup);
		}

		private void mnuMenu_Restore_Click(object sender, System.EventArgs e)
		{
			ShowStatus(Status.StatusMode.Restore);
		}

		/// <summary>
		/// The foreground window is saved before the modal dialog and restored afterwards. A form
		/// shown with ShowDialog is not disposed when it closes, hence the explicit Dispose.
		/// </summary>
		private void ShowStatus(Status.StatusMode mode)
		{
			IntPtr wHandle = GetForegroundWindow();
			Status form = new Status(mode);
			form.ShowDialog();
			form.Dispose();
			SetForegroundWindow(wHandle);
		}

		private void mnuBack_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void localizeStrings()
		{
			Xlation xlation = Xlation.Instance;

			// Localized texts replace the designer's menu captions.
			mnuBack.Text = xlation.Get("XLback");
			mnuMenu.Text = xlation.Get("XLmenu");
			mnuMenu_Backup.Text = xlation.Get("XLbackupdata");
			mnuMenu_Restore.Text = xlation.Get("XLrestoredata");
		}
	}
}
