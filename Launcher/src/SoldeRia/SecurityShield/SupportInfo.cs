/*
 * Builds a support-details form: a one-column list of contact text, device and build identifiers,
 * licence and server details, and OS, device model and CF details. The constructor fills it in
 * three steps whose order matters: layout first, then the data rows, then localized texts.
 * Activating a row repeats its text in a message box, and the menu closes the form or starts an
 * external utility. SaveLogsToFile turns the rows into a text file.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

using SoldeRia;

namespace SoldeRia.SecurityShield
{
	/// <summary>
	/// Description of SupportInfo.
	/// </summary>
	public class SupportInfo : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MainMenu mainMenu1;
		private string strSupportInfo;
		
		public SupportInfo()
		{
			InitializeComponent();
			// This must follow InitializeComponent because it sizes listView1. localizeStrings
			// runs last, so its title replaces the Company and AppName title set here.
			MyInitializeComponent();
			localizeStrings();
		}

		/// <summary>
		/// IMEI, IMSI and phone rows appear only when their values are non-empty, and the server
		/// row only when its short URL is longer than three characters. The column takes 97% of the
		/// form width, so a width of 176 gives 170 (176 * 97 / 100 with integer division).
		/// </summary>
		private void MyInitializeComponent()
		{
			ControllerClient c = ControllerClient.GetController();
			this.Text = c.Company + " " + c.AppName;

			
			this.listView1.Bounds = this.ClientRectangle;
			this.listView1.Columns[0].Width = this.Width * 97 / 100;


			ProfileManager p = ProfileManager.GetProfile();
			string imei = string.Empty;
			string imsi = string.Empty;
			string msisdn = SoldeRia.Utility.GetMSISDN();
			SoldeRia.Utility.GetIMEIIMSI(ref imei, ref imsi);
			
			listView1.Items.Add(new ListViewItem("To contact technical support, email"));
			listView1.Items.Add(new ListViewItem("mobile_support@vendor.example"));
			
			Xlation xl = Xlation.Instance;
			listView1.Items.Add(new ListViewItem(xl.Get("XLforsupportplea")));
			listView1.Items.Add(new ListViewItem(String.Format("{0}: {1}", xl.Get("XLdeviceid"), SoldeRia.Utility.GetUniqueID())));
			listView1.Items.Add(new ListViewItem(String.Format("{0}: {1}", xl.Get("XLbuildid"), p.GetBuildID())));
			if (imei.Length > 0)
			{
				listView1.Items.Add(new ListViewItem(String.Format("IMEI: {0}", imei)));	
			}
			if (imsi.Length > 0)
			{
				listView1.Items.Add(new ListViewItem(String.Format("IMSI: {0}", imsi)));				
			}
			if (msisdn.Length > 0)
			{
				listView1.Items.Add(new ListViewItem(String.Format(xl.Get("XLphone"), msisdn)));
			}
			listView1.Items.Add(new ListViewItem(String.Format("{0}: {1}", xl.Get("XLapplicationver"), p.GetApplicationVersion())));
			listView1.Items.Add(new ListViewItem(String.Format("{0}: {1}", xl.Get("XLdatabaseversio"), p.DatabaseVersion)));
			listView1.Items.Add(new ListViewItem(String.Format("{0}: {1}", xl.Get("XLlicensekey"), p.RegistrationCode)));
			string server = p.GetShortServerUrl();
			if (server.Length > 3)
			{
				listView1.Items.Add(new ListViewItem(String.Format("{0}: {1}", xl.Get("XLserver"), server)));
			}
			DeviceInfo d = new DeviceInfo();
            listView1.Items.Add(new ListViewItem(String.Format("{0}: {1}", "OS Version", d.OSVersion)));
            listView1.Items.Add(new ListViewItem(String.Format("{0}: {1}", "Device Model", d.MakeModel)));
            listView1.Items.Add(new ListViewItem(String.Format("{0}: {1}", "CF Version", d.CFVersion())));
            listView1.Items.Add(new ListViewItem(String.Format("{0}: {1}", "CF Release", d.CFReleaseName())));
		}
 
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			
			base.Dispose( disposing );
		}
		   
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Close";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			
			// 
			// listView1
			// 
			this.listView1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			            | System.Windows.Forms.AnchorStyles.Left)
			            | System.Windows.Forms.AnchorStyles.Right);
			this.listView1.Columns.Add(this.columnHeader1);
			this.listView1.FullRowSelect = true;
			this.listView1.Location = new System.Drawing.Point(0, 3);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(173, 174);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
			
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Support Info";
			this.columnHeader1.Width = 160;
			
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "CF Info";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			
			// 
			// SupportInfo
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.listView1);
			this.Menu = this.mainMenu1;
			this.Name = "SupportInfo";
			this.Text = "SupportInfo";
			this.Resize += new System.EventHandler(this.SupportInfo_Resize);
			this.ResumeLayout(false);
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		
		private void listView1_ItemActivate(object sender, System.EventArgs e)
		{
			// This shows the full text of a line the column may clip. The title comes from
			// localizeStrings.
			MessageBox.Show(listView1.Items[listView1.SelectedIndices[0]].Text, 
			                this.strSupportInfo,
			                MessageBoxButtons.OK,
			                MessageBoxIcon.Asterisk,
			                MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Keeps the column at 97% as the form resizes: a width of 240 gives 232.
		/// </summary>
		private void SupportInfo_Resize(object sender, System.EventArgs e)
		{
			this.listView1.Columns[0].Width = this.Width * 97 / 100;
		}
		/// <summary>
		/// FileMode.Create replaces any earlier supportinfo.txt in the application folder. The
		/// message box shown afterwards reports whether the save worked.
		/// </summary>
		private void SaveLogsToFile()
		{
			string logs = String.Empty;
			
			foreach (ListViewItem i in this.listView1.Items)
			{
				// Each list item becomes one CRLF-terminated line.
				logs += i.Text + "\r\n";
			}

			string path = Path.Combine(SoldeRia.Utility.GetAppDir(), "supportinfo.txt");
			bool success = FileManagement.SaveFile(path, logs, FileMode.Create);
			if (success)
			{
				MessageBox.Show(String.Format("The support info was saved to \"{0}\"", path),
				                "Support Info Error",
				                MessageBoxButtons.OK,
				                MessageBoxIcon.Exclamation,
				                MessageBoxDefaultButton.Button1);
			}
			else
			{
				MessageBox.Show("There was an error saving the supportinfo.txt file. You may need to copy this information manually when contacting support.",
				                "Support Info Error",
				                MessageBoxButtons.OK,
				                MessageBoxIcon.Exclamation,
				                MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// These texts replace the Close caption, column header and form title set in
		/// InitializeComponent.
		/// </summary>
		private void localizeStrings()
		{
			Xlation xl = Xlation.Instance;
			this.menuItem1.Text = xl.Get("XLclose");
			
			this.strSupportInfo = xl.Get("XLsupportinfo");
			this.columnHeader1.Text = strSupportInfo;
			this.Text = strSupportInfo;
		}
		
		/// <summary>
		/// The utility's path is fixed and it is started with no arguments.
		/// </summary>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
            string cgautil = "\\Windows\\cgacutil.exe";
            
            // If the utility is absent, the menu item does nothing.
            if (File.Exists(cgautil))
            {
                Process.Start(cgautil, string.Empty);
            }
		}
	}
}
