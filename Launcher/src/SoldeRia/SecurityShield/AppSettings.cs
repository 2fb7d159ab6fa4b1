/*
 * Lets the user pick an automatic update polling period and whether data may be used while
 * roaming; both settings live on the shared profile. The constructor fills the period list once
 * with TimePeriod items. LoadSettings selects the item matching the profile each time the form
 * loads or the profile raises ProfileReloaded. The roaming checkbox writes to the profile as soon
 * as it changes. The period is written only by Save, which then calls the optional refresh
 * delegate before closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SoldeRia.SecurityShield
{
	public class AppSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;

		private ProfileManager profman;

		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox periodBox;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.CheckBox checkBox1;

		private Shared.VoidDelegate m_refreshProfileDel;

		public AppSettings( Shared.VoidDelegate refreshProfileDel )
		{
			InitializeComponent();
			localizeStrings();

			profman = ProfileManager.GetProfile();
			profman.ProfileReloaded += new EventHandler( profman_ProfileReloaded );
			LoadPeriodOptions();

			m_refreshProfileDel = refreshProfileDel;

			this.Text = ControllerClient.GetController().Brand;

			// Adjust based on screen size
			label2.Width = this.Width;

			profman = ProfileManager.GetProfile();
		}

		protected override void Dispose( bool disposing )
		{
			// Removes the reload handler; a new delegate instance matches the one added because
			// delegate equality compares target and method.
			profman.ProfileReloaded -= new EventHandler( profman_ProfileReloaded );
			base.Dispose( disposing );
		}

		private void InitializeComponent() 
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.periodBox = new System.Windows.Forms.ComboBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();

			// mainMenu1
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);

			// menuItem1
			this.menuItem1.Text = "Save";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);

			// menuItem2
			this.menuItem2.Text = "Cancel";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);

			// label1
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(176, 25);
			this.label1.Text = "Application Settings";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;

			// label2
			this.label2.Font = new System.Drawing.Font("Nina", 9F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(3, 25);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(152, 22);
			this.label2.Text = "Auto update polling period:";

			// periodBox
			this.periodBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.periodBox.Location = new System.Drawing.Point(74, 50);
			this.periodBox.Name = "periodBox";
			this.periodBox.Size = new System.Drawing.Size(99, 22);
			this.periodBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.periodBox.TabIndex = 2;

			// checkBox1
			this.checkBox1.Font = new System.Drawing.Font("Nina", 9F, System.Drawing.FontStyle.Regular);
			this.checkBox1.Location = new System.Drawing.Point(4, 82);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(169, 25);
			this.checkBox1.TabIndex = 3;
			this.checkBox1.Text = "Allow Data Connection While Roaming";
			this.checkBox1.CheckStateChanged += new System.EventHandler(this.checkBox1_CheckStateChanged);

			// AppSettings
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.periodBox);

			this.Menu = this.mainMenu1;
			this.Name = "AppSettings";
			this.Text = "Security Shield";
			this.Load += new System.EventHandler(this.AppSettings_Load);
			this.Resize += new System.EventHandler(this.AppSettings_Resize);

			this.ResumeLayout(false);
		}

		private void LoadSettings()
		{
			// set period to user defined value
			int upd = profman.UpdatePeriodHours;

			// Selects the first item whose hour count equals the profile value; if none matches,
			// the earlier selection stays, which is index 0 after LoadPeriodOptions.
			for( int i = 0; i < periodBox.Items.Count; ++i )
			{
				if( ((TimePeriod)periodBox.Items[i]).Hours == upd )
				{
					periodBox.SelectedIndex = i;
					break;
				}
			}

			// Setting Checked raises CheckStateChanged when the state changes, and that handler
			// writes the same value back to the profile.
			bool roam = profman.AllowRoamingData;

			// set roam to user defined value
			if ( roam == true )
			{
				checkBox1.Checked = true;
			}
			else
			{
				checkBox1.Checked = false;
			}
		}

		private void profman_ProfileReloaded(object sender, EventArgs e)
		{
			LoadSettings();
		} // profman_ProfileReloaded

		private void SaveSettings()
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			// Unboxes the selected struct; hour values range from 0 to 720, which fits the ushort
			// cast below.
			TimePeriod t = (TimePeriod)periodBox.SelectedItem;
			int hours = t.Hours;

			// update profile
			profman.UpdatePeriodHours = (ushort)hours;

			// The constructor accepts null here, so the refresh call is optional.
			if( m_refreshProfileDel != null )
			{
				m_refreshProfileDel();
			}

			System.Windows.Forms.Cursor.Current = Cursors.Default;
		} // SaveSettings

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			SaveSettings();
			Close();
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void AppSettings_Load(object sender, System.EventArgs e)
		{
			LoadSettings();
		}

		private void AppSettings_Resize(object sender, System.EventArgs e)
		{
			checkBox1.Width = this.Width;

			// Only a long translated heading gets the taller layout on high-DPI screens, with
			// label2 and periodBox stacked below it.
			if ( label1.Text.Length > 25 )
			{
				int high_dpi = Utility.IsHiDPI(Screen.PrimaryScreen.Bounds.Height, Screen.PrimaryScreen.Bounds.Width);
				
				if (high_dpi > 0)
				{
					label1.Height = 80;
					label2.Top = label1.Bottom;
					periodBox.Top = label2.Bottom;
				}
			}
		}

		private void LoadPeriodOptions()
		{
			Xlation strings = Xlation.Instance;
			// load choices from xlation class
			int arrayCount = 8;
			string[] times = new string[arrayCount];
			try
			{
				times[0] = strings.Get("XLhour");
				times[1] = strings.Get("XLhours");
				times[2] = strings.Get("XLday");
				times[3] = strings.Get("XLdays");
				times[4] = strings.Get("XLweek");
				times[5] = strings.Get("XLweeks");
				times[6] = strings.Get("XLmonth");
				times[7] = strings.Get("XLnever");
			}
			catch
			{
				// If a lookup throws, the slots not yet filled become empty strings so the items
				// below still build; four hours would then read "4 ".
				for(int i=0; i<arrayCount; i++)
				{
					if(times[i]==null)
						times[i] = "";
				}
			}

			try
			{
				// Display names come from the Display property. Hour values run 1, 4, 12, 24, 48,
				// 168, 336 and 720, with 0 for never, and the plural unit in times[1] serves both
				// 4 and 12 hours.
				periodBox.DisplayMember = "Display";
				periodBox.ValueMember = "Value";
				periodBox.Items.Add(new TimePeriod("1 " + times[0], 1));
				periodBox.Items.Add(new TimePeriod("4 " + times[1], 4));
				periodBox.Items.Add(new TimePeriod("12 " + times[1], 12));
				periodBox.Items.Add(new TimePeriod("1 " + times[2], 24));
				periodBox.Items.Add(new TimePeriod("2 " + times[3], 48));
				periodBox.Items.Add(new TimePeriod("1 " + times[4], 168));
				periodBox.Items.Add(new TimePeriod("2 " + times[5], 336));
				periodBox.Items.Add(new TimePeriod("1 " + times[6], 720));
				periodBox.Items.Add(new TimePeriod(times[7], 0));
				periodBox.SelectedIndex = 0;
			}
			catch{}
		}

		private void localizeStrings()
		{
			Xlation strings = Xlation.Instance;
			// Localize strings...
			menuItem1.Text = strings.Get("XLsave");
			menuItem2.Text = strings.Get("XLcancel");

			label1.Text = strings.Get("XLapplicationset");
			label2.Text = strings.Get("XLautoupdatepoll");

			// Overwritten by the brand name later in the constructor.
			this.Text = "Security Shield";
		}

		/// <summary>
		/// Takes effect at once; Cancel does not undo it.
		/// </summary>
		private void checkBox1_CheckStateChanged(object sender, System.EventArgs e)
		{
			if ( checkBox1.Checked == true )
			{
				profman.AllowRoamingData = true;
			}
			else
			{
				profman.AllowRoamingData = false;
			}
		}
	}

	/// <summary>
	/// A value type: reading it from Items unboxes a copy, so setting Hours or Name on that copy
	/// leaves the listed item unchanged.
	/// </summary>
	public struct TimePeriod
	{
		public TimePeriod(string tn, int h)
		{ tname=tn; hours=h; }
		public string Display
		{ get { return tname; } }
		public override string ToString()
		{ return tname; }
		public int Hours
		{ get { return hours; } set { hours=value; } }
		public string Name
		{ get { return tname; } set { tname=value; } }

		private string tname;
		private int hours;
	}
}
