/*
 * Shows a firewall level picker (Off, Low, High) with a translated description beside it. The
 * constructor loads the rule file and selects the level stored in the profile. It attaches the
 * change handler only after that, so the starting selection applies nothing and raises no events.
 * When the user changes the level, the handler raises ChangingLevel and calls the matching
 * ManagedFWAPI setter, falling back to Off if that fails. On success it appends a line to
 * firewall.log, raises LevelChanged, and stores the level in the profile and the registry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SoldeRia.FW;
using SoldeRia.SecurityShield;

namespace SoldeRia.CustomControls
{
	public enum SelectedItemType {None, Local, Server};

	public class FWMainSettings : System.Windows.Forms.Control
	{
		private System.Windows.Forms.Label lblSecurity;
		private System.Windows.Forms.ComboBox cmbSecurity;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label lblHeading;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.PictureBox pictureBox1;
		
		private const string logPath = "logs\\";
		/// <summary>
		/// Static, so it is shared by every instance of this control. It is set only while the
		/// handler resets the box itself, so the nested SelectedIndexChanged returns at once.
		/// </summary>
		private static bool ignoreChange = false;

		/// <summary>
		/// These longer texts go into lblDescription, while sOff, sLow and sHigh are the short item
		/// labels in the combo box.
		/// </summary>
		private string strOff = Xlation.Instance.Get("XLoffalltraffici");
		private string strLow = Xlation.Instance.Get("XLlowtrafficisal");
		private string strHigh = Xlation.Instance.Get("XLhightrafficisb");

		private string sOff;
		private string sLow;
		private string sHigh;

		public FWMainSettings()
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			// Insert translated string..
			localizeStrings();

			// The item order fixes the index: 0 is Off, 1 is Low and 2 is High. The switch below
			// and the enum cast in the handler both depend on this order.
			cmbSecurity.Items.Add(sOff);
			cmbSecurity.Items.Add(sLow);
			cmbSecurity.Items.Add(sHigh);

			// A result of 2 loads the 44x44 icon. Any other positive result moves the labels down
			// but keeps the 22x22 icon, and zero or below leaves the designer layout.
			int hidpi = SoldeRia.Utility.IsHiDPI(Screen.PrimaryScreen.Bounds.Height, Screen.PrimaryScreen.Bounds.Width);
			if (hidpi > 0)
			{
				lblSecurity.Location = new System.Drawing.Point(3,52);
				lblSecurity.Size = new System.Drawing.Size(120,25);
				lblDescription.Location = new System.Drawing.Point(3,90);
				
				if(hidpi == 2)
				{
					pictureBox1.Image = new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FWModule.fw_44x44.png") );
				}
				else
				{
					pictureBox1.Image = new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FWModule.fw_22x22.png") );
				}
			}
			else
			{
				pictureBox1.Image = new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FWModule.fw_22x22.png") );
			}
			// The profile is read outside the try block so the FWLocked check below still runs if
			// loading the rule file throws.
			ProfileManager pm = ProfileManager.GetProfile();
			try
			{
				// If loading throws, the outer catch shows Off in the box and the description but
				// leaves the stored profile level unchanged.
				SoldeRia.FW.FwRuleController.LoadFirewallRulesFromFile(FileManagement.GetAbsolutePath("smfwrules"));
				
				FirewallLevels firewallLevel = pm.FWLevel;
				try
				{
					// Any level not listed here is shown as Off through the default case.
					switch(firewallLevel)
					{
						case FirewallLevels.Low:
							lblDescription.Text = strLow;
							cmbSecurity.SelectedIndex = 1;
							break;
						case FirewallLevels.High:
							lblDescription.Text = strHigh;
							cmbSecurity.SelectedIndex = 2;
							break;
						case FirewallLevels.Off:
						default:
							lblDescription.Text = strOff;
							cmbSecurity.SelectedIndex = 0;
							break;
					}
				}
				catch(Exception)
				{
				}
			}
			catch
			{
				cmbSecurity.SelectedIndex = 0;
				lblDescription.Text= strOff;
			}
			// A locked profile disables the box, so the level cannot be changed from this control.
			if (pm.FWLocked)
			{
				this.cmbSecurity.Enabled = false;
			}
			// Attached last, so the SelectedIndex assignments above reach no firewall API, log
			// entry or event.
			this.cmbSecurity.SelectedIndexChanged += new EventHandler(cmbSecurity_SelectedIndexChanged);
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FWMainSettings));
			this.lblSecurity = new System.Windows.Forms.Label();
			this.cmbSecurity = new System.Windows.Forms.ComboBox();
			this.lblHeading = new System.Windows.Forms.Label();
			this.lblDescription = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lblSecurity.Location = new System.Drawing.Point(3,48);
			this.lblSecurity.Size = new System.Drawing.Size(100,25);
			this.lblSecurity.Text = "Security level:";
			this.cmbSecurity.Location = new System.Drawing.Point(142, 51);
			this.cmbSecurity.Size = new System.Drawing.Size(100,22);
			this.cmbSecurity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lblHeading.Font = new System.Drawing.Font("Tahoma", 15F, System.Drawing.FontStyle.Bold);
			this.lblHeading.Location = new System.Drawing.Point(0, 1);
			this.lblHeading.Size = new System.Drawing.Size(240, 34);
			this.lblHeading.Text = "Firewall";
			this.lblHeading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.lblDescription.Location = new System.Drawing.Point(3,80);
			this.lblDescription.Size = new System.Drawing.Size(100,65);
			this.pictureBox1.Location = new System.Drawing.Point(4,4);
			this.pictureBox1.Size = new System.Drawing.Size(22,22);
			// 
			// frmFWMain
			// 
			this.ClientSize = new System.Drawing.Size(176, 200);
			this.Controls.Add(this.lblHeading);
			this.Controls.Add(this.cmbSecurity);
			this.Controls.Add(this.lblSecurity);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.pictureBox1);
			this.Text = "frmFWMain";
			this.Resize += new System.EventHandler(this.frmFWMain_Resize);
			this.GotFocus += new System.EventHandler(this.FWMainForm_GotFocus);
		}
		#endregion

		/// <summary>
		/// The heading and description stretch to the control's width, and the box is aligned to
		/// the right edge. For example, a width of 240 with a box 100 wide gives Left = 140.
		/// </summary>
		private void frmFWMain_Resize(object sender, System.EventArgs e)
		{			
			lblHeading.Width = this.Width;
			cmbSecurity.Left = this.Width - cmbSecurity.Width;
			lblDescription.Width = this.Width;
			lblDescription.Height = this.Height;
			// The icon lies inside the heading's area, so the heading goes to the back and the
			// icon to the front to keep the icon visible.
			lblHeading.SendToBack();
			pictureBox1.BringToFront();

			// Adjust Gui for low resolation..
			int hidpi = SoldeRia.Utility.IsHiDPI(Screen.PrimaryScreen.Bounds.Height, Screen.PrimaryScreen.Bounds.Width);

			// Only a result of 1 stacks the label and box directly under the heading, with the
			// description under the label.
			if (hidpi == 1)
			{
				lblSecurity.Top = lblHeading.Bottom;
				cmbSecurity.Top = lblHeading.Bottom;
				lblDescription.Top = lblSecurity.Bottom;
			}
		}
		
		private void cmbSecurity_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (ignoreChange)
				return;

			// Raised before any API call. LevelChanged is raised only if didSucceed is still true
			// at the end.
			OnChangingLevel(new EventArgs());
			bool didSucceed = true;

			switch (cmbSecurity.SelectedIndex)
			{
				// Off	
				case 0:
					didSucceed = ManagedFWAPI.SetOff();
					lblDescription.Text = strOff;
					break;
				// Low
				case 1:
					didSucceed = ManagedFWAPI.SetLow();
					// If Low cannot be applied the box falls back to Off, and Off is applied; its
					// result decides what is logged and saved.
					if(didSucceed == false)
					{
						// Without this flag, resetting the index would run this handler again,
						// raising ChangingLevel a second time and applying Off twice.
						ignoreChange = true;
						cmbSecurity.SelectedIndex = 0;
						ignoreChange = false;
						lblDescription.Text = strOff;
						didSucceed = ManagedFWAPI.SetOff();
					}
					else
					{
						lblDescription.Text = strLow;
					}
					
					break;
				case 2:
					didSucceed = ManagedFWAPI.SetHigh();
					if(didSucceed == false)
					{
						ignoreChange = true;
						cmbSecurity.SelectedIndex = 0;
						ignoreChange = false;
						lblDescription.Text = strOff;
						didSucceed = ManagedFWAPI.SetOff();
					}
					else
					{
						lblDescription.Text = strHigh;
					}
					break;
				default:
					break;
			}
			if (didSucceed)
			{
				// Log event
				FW.ShowFwLog.SaveFile(FileManagement.GetAbsolutePath(logPath+"firewall.log"),
					Xlation.Instance.Get("XLmodechangedto")+" "+this.cmbSecurity.Items[this.cmbSecurity.SelectedIndex]+"\r\n"
					,System.IO.FileMode.Append);

				OnLevelChanged(new EventArgs());
				ProfileManager pm = ProfileManager.GetProfile();
				// The index is cast straight to FirewallLevels, which assumes the item order
				// matches the enum's numeric values. The level is saved to the profile and as the
				// integer registry value "FWState".
				pm.FWLevel = (FirewallLevels)cmbSecurity.SelectedIndex;
				Utility.SetRegistryValue("FWState", (int)pm.FWLevel); 
			}
		}

		/// <summary>
		/// Gaining focus passes it on to the box; any exception from Focus is ignored.
		/// </summary>
		private void FWMainForm_GotFocus(object sender, System.EventArgs e)
		{
			try
			{
				this.cmbSecurity.Focus();
			}
			catch(System.ObjectDisposedException)
			{ }
			catch(Exception)
			{}
		}

		public event EventHandler ChangingLevel;
		protected virtual void OnChangingLevel(EventArgs e)
		{
			if (ChangingLevel != null)
				ChangingLevel(this, e);
		}

		public event EventHandler LevelChanged;
		protected virtual void OnLevelChanged(EventArgs e)
		{
			if (LevelChanged != null)
				LevelChanged(this, e);
		}

		/// <summary>
		/// Must run before the items are added in the constructor, because it sets sOff, sLow and
		/// sHigh.
		/// </summary>
		private void localizeStrings()
		{
			Xlation xlation = Xlation.Instance;
			this.lblSecurity.Text = xlation.Get("XLsecuritylevel");
			this.sOff = xlation.Get("XLoff");
			this.sLow = xlation.Get("XLlow");
			this.sHigh = xlation.Get("XLhigh");
			this.lblHeading.Text = xlation.Get("XLfirewall");
		}
	}
}
