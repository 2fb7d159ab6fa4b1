/*
 * Shows and edits the antivirus settings held in the shared profile: whether file scanning is on,
 * whether memory cards are scanned on insert, and the auto-update period. The constructor
 * localizes the controls, fills the period list and then copies the profile into the controls. It
 * copies the profile again whenever ProfileManager raises ProfileReloaded, until Dispose
 * unsubscribes. Save writes the values back, calls the refresh delegate and closes the form, while
 * Cancel only closes it. The period list and its label are created hidden and disabled, yet the
 * period still goes from the profile through the list and back.
 */
namespace SoldeRia.AV {
	using System;
 	using System.Drawing;
 	using System.Windows.Forms;
 	using System.Net.Sockets;

	using Shared;
	using SoldeRia.CustomControls;
	using SoldeRia.SecurityShield;

	/// <summary>
	/// Creates the AVSettings form.
	/// </summary>
	public class AVSettings : System.Windows.Forms.Form {
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.ComboBox periodBox;
		private System.Windows.Forms.CheckBox checkBoxCardScan;
		private Label label1;
		private Label label2;
		private Label lblAVStatus;
		private ComboBox cmbAVStatus;		
		private System.Windows.Forms.MainMenu mainMenu1;
		private GetStatus m_getDel;
		/// <summary>
		/// Called after every save attempt, whether or not it succeeded; a null value is skipped.
		/// </summary>
		private VoidDelegate m_refreshProfileDel;
		/// <summary>
		/// Profile instance fetched once here and read by LoadSettings, while SaveSettings asks
		/// ProfileManager.GetProfile for the profile again.
		/// </summary>
		private ProfileManager profman;
        private Xlation xl = Xlation.Instance;

		public AVSettings (Shared.GetStatus getDel,
						   Shared.VoidDelegate refreshProfileDel) {
			m_getDel = getDel;
			m_refreshProfileDel = refreshProfileDel;
			InitializeComponent();
            LocalizeStrings();

			// Replaces the "Security Shield" title set in InitializeComponent with the
			// controller's brand.
			this.Text = SecurityShield.ControllerClient.GetController().Brand;
			profman = ProfileManager.GetProfile();
			profman.ProfileReloaded += new EventHandler(profman_ProfileReloaded);
			// Must run before LoadSettings, which selects the period by searching the list's
			// items; with an empty list no period would be selected.
			LoadPeriodOptions();
			LoadSettings();

			// When the profile is locked, every top-level control except plain labels becomes
			// read-only or disabled. Menu items are not in Controls; LoadSettings disables Save
			// instead.
			if (profman.AVLocked) {
				foreach (Control c in this.Controls) {
					DisableControl(c);
				}
			}
		}

		void profman_ProfileReloaded(object sender, EventArgs e) {
			LoadSettings();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing) {
			// A new delegate for the same target and method compares equal, so this removes the
			// handler added in the constructor and the profile stops calling LoadSettings on this
			// form.
			if (disposing)
				profman.ProfileReloaded -= new EventHandler(profman_ProfileReloaded);
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent () {
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.periodBox = new System.Windows.Forms.ComboBox();
			this.checkBoxCardScan = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lblAVStatus = new Label();
			this.cmbAVStatus = new ComboBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Save";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "Cancel";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// periodBox
			// 
			this.periodBox.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.periodBox.Enabled = false;
			this.periodBox.Location = new System.Drawing.Point(74, 123);
			this.periodBox.Name = "periodBox";
			this.periodBox.Size = new System.Drawing.Size(99, 22);
			this.periodBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.periodBox.TabIndex = 5;
			this.periodBox.Visible = false;
			// 
			// checkBoxCardScan
			// 
			this.checkBoxCardScan.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBoxCardScan.Location = new System.Drawing.Point(3, 73);
			this.checkBoxCardScan.Name = "checkBoxCardScan";
			this.checkBoxCardScan.Size = new System.Drawing.Size(176, 20);
			this.checkBoxCardScan.TabIndex = 4;
			this.checkBoxCardScan.Text = "Scan memory cards on insert";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 96);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(170, 24);
			this.label1.Text = "Auto update polling period:";
			this.label1.Visible = false;
			// 
			// label2
			// 
			this.label2.Dock = DockStyle.Top;
			this.label2.Font = new Font("Tahoma", 15F, FontStyle.Bold);
			this.label2.Location = new Point(0, 0);
			this.label2.Name = "label2";
			this.label2.Size = new Size(176, 40);
			this.label2.Text = "Settings";
			this.label2.TextAlign = ContentAlignment.TopCenter;
			// 
			// lblAVStatus
			// 
			this.lblAVStatus.Location = new Point(3, 49);
			this.lblAVStatus.Name = "lblAVStatus";
			this.lblAVStatus.Size = new Size(100, 20);
			this.lblAVStatus.Text = "AV Status:";			
			// 
			// cmbAVStatus
			// 
			this.cmbAVStatus.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right));
			// Index 0 means on and index 1 means off; both SaveSettings and LoadSettings depend on
			// this order.
			this.cmbAVStatus.Items.Add(this.xl.Get("XLon"));
			this.cmbAVStatus.Items.Add(this.xl.Get("XLoff"));
			this.cmbAVStatus.Location = new Point(107, 48);
			this.cmbAVStatus.Name = "cmbAVStatus";
			this.cmbAVStatus.Size = new Size(69, 22);
			this.cmbAVStatus.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbAVStatus.TabIndex = 0;								
			// 
			// AVSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.cmbAVStatus);
			this.Controls.Add(this.lblAVStatus);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.checkBoxCardScan);
			this.Controls.Add(this.periodBox);
			this.Menu = this.mainMenu1;
			this.Name = "AVSettings";
			this.Text = "Security Shield";
			this.Resize += new EventHandler(AVSettings_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The form closes whether or not the save succeeded.
		/// </summary>
		private void menuItem1_Click(object sender, System.EventArgs e) {
			SaveSettings();
			Close();
		}

		private void menuItem2_Click(object sender, System.EventArgs e) {
			Close();
		}

		/// <summary>
		/// Builds nine periods, counted in hours, from localized unit words. If a lookup throws,
		/// that word and all later ones become empty strings, so a failure at "XLday" gives entries
		/// such as "1 " for 24 hours. The entry with 0 hours is the "never" choice.
		/// </summary>
		private void LoadPeriodOptions() {
			const int count = 8;
			string[] xl_time = new string[count];
			try {
				xl_time[0] = xl.Get("XLhour");
				xl_time[1] = xl.Get("XLhours");
				xl_time[2] = xl.Get("XLday");
				xl_time[3] = xl.Get("XLdays");
				xl_time[4] = xl.Get("XLweek");
				xl_time[5] = xl.Get("XLweeks");
				xl_time[6] = xl.Get("XLmonth");
				xl_time[7] = xl.Get("XLnever");
			}
			catch {
				for (int ii = 0; ii < count; ii++) {
					if (xl_time[ii] == null)
						xl_time[ii] = "";
				}
			}
			
			try {
				periodBox.DisplayMember = xl.Get("XLdisplay");
				periodBox.ValueMember = xl.Get("XLvalue");

				periodBox.Items.Add(new TimePeriod("1 " + xl_time[0], 1));
				periodBox.Items.Add(new TimePeriod("4 " + xl_time[1], 4));
				periodBox.Items.Add(new TimePeriod("12 " + xl_time[1], 12));
				periodBox.Items.Add(new TimePeriod("1 " + xl_time[2], 24));
				periodBox.Items.Add(new TimePeriod("2 " + xl_time[3], 48));
				periodBox.Items.Add(new TimePeriod("1 " + xl_time[4], 168));
				periodBox.Items.Add(new TimePeriod("2 " + xl_time[5], 336));
				periodBox.Items.Add(new TimePeriod("3 " + xl_time[5], 504));
				periodBox.Items.Add(new TimePeriod(xl_time[7], 0));
				// One hour is the default; if the profile's period matches no entry, LoadSettings
				// leaves this selection, so a later save writes 1.
				periodBox.SelectedIndex = 0;
			}
			catch {}
		}

		/// <summary>
		/// Reads all three values from the controls before touching the profile. Returns false if a
		/// profile setter or the conversion throws; settings assigned before the throw stay
		/// changed.
		/// </summary>
		public bool SaveSettings() {
			bool success = false;
			bool scan_file = (cmbAVStatus.SelectedIndex == 0);
			bool scan_card = checkBoxCardScan.Checked;
			TimePeriod tp = (TimePeriod) periodBox.SelectedItem;
			int time = tp.Hours;

			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
            
			try {
				ProfileManager pm = ProfileManager.GetProfile();
				pm.FileScanning = scan_file;
				pm.CardScanning = scan_card;
				// The listed periods (0 to 504) all fit in an unsigned 16-bit value; a value out
				// of that range would throw OverflowException and make the method return false.
				pm.UpdatePeriodHours = Convert.ToUInt16(time);				
				success = true;
			}
			catch (Exception) {
				success = false;
			}
			finally {
				// Runs in finally, so the refresh happens even after a failed save.
				if (m_refreshProfileDel != null)
					m_refreshProfileDel();
				// The cursor is set back to the default only when it was the default before the
				// save began.
				if (oldCursor == Cursors.Default)
					Cursor.Current = Cursors.Default;
			}

			return success;
		}

		public void LoadSettings() {			
			// File scanning on selects index 0 ("on"), off selects index 1.
			this.cmbAVStatus.SelectedIndex = (profman.FileScanning) ? 0 : 1;
			this.checkBoxCardScan.Checked = profman.CardScanning;
			// Selects the first entry with the same hours; for example 48 selects index 4, "2
			// days". With no match the current selection stays.
			int time = profman.GetPeriod(Periods.AVUpdate);
			for (int ii = 0; ii < periodBox.Items.Count; ii++) {
				if (((TimePeriod) periodBox.Items[ii]).Hours == time) {
					periodBox.SelectedIndex = ii;
					break;
				}
			}
            // This runs on every reload, so only Save follows later lock changes; the controls
            // disabled in the constructor stay disabled.
            menuItem1.Enabled = !profman.AVLocked;
		}

		/// <summary>
		/// Keeps both combo boxes right-aligned and stretches the heading and the checkbox to the
		/// form's width.
		/// </summary>
		void AVSettings_Resize(object sender, EventArgs e) {
			this.label2.Width = this.Width;
			this.cmbAVStatus.Left = this.Width - this.cmbAVStatus.Width;
			this.periodBox.Left = this.Width - this.periodBox.Width;
			this.checkBoxCardScan.Width = this.Width;
		}

		/// <summary>
		/// Compares exact types, so subclasses of Label or TextBox fall to the last branch and are
		/// disabled. It does not descend into child controls.
		/// </summary>
		private void DisableControl(Control c) {
			Type t = c.GetType();
			if (t == typeof(Label))
				return;
			if (t == typeof(TextBox))
				((TextBox) c).ReadOnly = true;
			else if (t == typeof(CheckBox))
				((CheckBox) c).Enabled = false;
			else
				c.Enabled = false;
		}

        /// <summary>
        /// Must run after InitializeComponent, which creates these controls; the on/off combo items
        /// were already localized there.
        /// </summary>
        private void LocalizeStrings() {
            menuItem1.Text = xl.Get("XLsave");
            menuItem2.Text = xl.Get("XLcancel");
            checkBoxCardScan.Text = xl.Get("XLscanmemorycard");
            label1.Text = xl.Get("XLautoupdatepoll");
            label2.Text = xl.Get("XLsettings");
            lblAVStatus.Text = "AV " + xl.Get("XLstatus2");
        }
	}

	/// <summary>
	/// Pairs a display text with a period in hours; ToString returns the text, which the combo box
	/// shows. An hours value of 0 stands for the "never" entry.
	/// </summary>
	public struct TimePeriod {
		private string tname;
		private int hours;

		public TimePeriod(string tn, int h) {
			tname = tn; hours = h;
		}
		public string Display { get {return tname;}}
		public override string ToString() {return tname;}
		public int Hours { get {return hours;} set {hours = value;}}
		public string Name { get {return tname;} set {tname = value;}}
	}
}
