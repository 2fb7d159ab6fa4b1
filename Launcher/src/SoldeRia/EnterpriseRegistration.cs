/*
 * Shows a registration form whose text fields are built at load time from the stored profile and
 * the device's unique ID, then checked and submitted when Register is chosen. The constructor
 * translates captions and sets per-field length limits. Load lays out the custom registration
 * control, adds the fields and keeps each returned control in a hashtable under a fixed key.
 * Registration_Click validates the fields present in that table in order and stops at the first
 * failure with a message box. It then hands the whole table to the RegisterDevice delegate given
 * to the constructor. Only when that delegate returns true are the entered license key, email
 * address and password written back to the profile and the form closed.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using SoldeRia.SecurityShield;
using SoldeRia.CustomControls;
using Shared;

namespace SoldeRia
{
	public class EnterpriseRegistration : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelHeading;

		private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>
		/// Maps fixed field keys to the controls returned by registrationControl1.Add;
		/// Registration_Click reads values back by key and passes the same table to the register
		/// delegate. Hashtable.Add throws on a repeated key, so the fields can be added only once
		/// per instance.
		/// </summary>
		private Hashtable containers = null;
		private SoldeRia.CustomControls.RegistrationControl registrationControl1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;

		/// <summary>
		/// Called with the containers table on Register; its bool result decides whether the
		/// profile is updated and the form closes.
		/// </summary>
		private RegisterDevice d_register;

		/// <summary>
		/// Maximum input length per field, passed to registrationControl1.Add; the email field
		/// reuses the 50-character "Username" entry, which matches the upper bound checked in
		/// Registration_Click.
		/// </summary>
		private System.Collections.Hashtable HashMaxLength;

		/// <summary>
		/// Translated captions filled by localizeStrings and used as field labels;
		/// Registration_Click declares locals with the same names for the entered values, and those
		/// hide these fields inside that method.
		/// </summary>
		string strUsername;
		string strPassword;
		string strPhoneNumber;
		string strRegistrationCode;

		string strLicenseKey;
		string strEmailAddress;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.registrationControl1 = new SoldeRia.CustomControls.RegistrationControl();
			this.labelHeading = new System.Windows.Forms.Label();
			this.SuspendLayout();

			// menuItem1
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);

			this.menuItem1.Text = "Register";
			this.menuItem1.Click += new System.EventHandler(this.Registration_Click);

			this.menuItem2.Text = "Cancel";
			this.menuItem2.Click += new System.EventHandler(this.CancelMenu_Click);

			// 
			// registrationControl1
			// 
			this.registrationControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.registrationControl1.Location = new System.Drawing.Point(0, 26);
			this.registrationControl1.Name = "registrationControl1";
			this.registrationControl1.Size = new System.Drawing.Size(240, 242);
			this.registrationControl1.TabIndex = 1;
			this.registrationControl1.Text = "registrationControl1";

			// 
			// labelHeading
			// 
			this.labelHeading.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelHeading.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.labelHeading.Location = new System.Drawing.Point(0, 0);
			this.labelHeading.Name = "labelHeading";
			this.labelHeading.Size = new System.Drawing.Size(240, 23);
			this.labelHeading.Text = "Account Registration";
			this.labelHeading.TextAlign = System.Drawing.ContentAlignment.TopCenter;

			// 
			// EnterpriseRegistration
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.labelHeading);
			this.Controls.Add(this.registrationControl1);

			this.Menu = this.mainMenu1;
			this.Name = "EnterpriseRegistration";
			this.Text = "Form1";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);

			this.ResumeLayout(false);
		}
		#endregion

		public EnterpriseRegistration( RegisterDevice updateDelegate )
		{
			InitializeComponent();

			// Runs after InitializeComponent so the translated texts replace the designer
			// defaults, and before Load so the caption fields are set when AddRegistrationControls
			// uses them as labels.
			localizeStrings();

			d_register = updateDelegate;

			// Initial bounds only; Form1_Resize later places the control below the heading.
			this.registrationControl1.Bounds = new Rectangle(0, 0, this.Width, this.Height);
			Resize += new EventHandler(Form1_Resize);

			Load += new EventHandler(Form1_Load);
			Closing += new CancelEventHandler(Form1_Closing);

			// Replaces the designer title with the brand name from the controller.
			this.Text = ControllerClient.GetController().Brand;

			containers = new Hashtable();

			HashMaxLength = new System.Collections.Hashtable();
			HashMaxLength.Add("Username", 50);
			HashMaxLength.Add("License Key", 25);
			HashMaxLength.Add("Password", 25);
			HashMaxLength.Add("Phone Number", 20);
		}

		private void Form1_Closing(object sender, CancelEventArgs e)
		{
			registrationControl1.UnregisterInputPanel();
		}

		private void Form1_Load(object sender, EventArgs e)
		{
			// A desktop shows the form at its designed size and raises no Resize: lay it out once
			Form1_Resize(this, EventArgs.Empty);
			AddRegistrationControls();
			this.registrationControl1.Focus();
		}

		/// <summary>
		/// Fills the form width and the height left below the heading. Example: a form height of
		/// 268 with the 23-pixel heading gives the control 245 pixels, starting at y = 23.
		/// </summary>
		private void Form1_Resize(object sender, EventArgs e)
		{
			registrationControl1.Width = this.Width;
			registrationControl1.Height = this.Size.Height - this.labelHeading.Height;
			registrationControl1.Top = this.labelHeading.Bottom;
		}

		/// <summary>
		/// Username and password in the profile may be templates holding a {0} placeholder, filled
		/// with the device's unique ID cut to at most 16 characters. The phone field is added only
		/// when Utility.GetMSISDN returns an empty string.
		/// </summary>
		private void AddRegistrationControls()
		{
			ProfileManager profile = ProfileManager.GetProfile();

			string username = profile.Username;
			string password = profile.Password;

			string uniqueID = Utility.GetUniqueID();

			if ( uniqueID.Length > 16 )
			{
				uniqueID = uniqueID.Substring( 0, 16 );
			}

			// replace {0} with device unique ID
			if ( username.IndexOf( "{0}" ) != -1 )
			{
				string truncatedUniqueID = uniqueID;
				// Length after formatting is the template minus the three characters of {0}, plus
				// the ID. Example: a 43-character template leaves 40 fixed characters; with a
				// 16-character ID that makes 56, above 50, so the ID is cut to 50 - 40 = 10
				// characters and the result is exactly 50, the Username limit.
				int longUserName = (username.Length - 3) + truncatedUniqueID.Length;
				int maxUserNameLength = 50;

				if ( longUserName > maxUserNameLength )
				{
					truncatedUniqueID = truncatedUniqueID.Substring( 0, (maxUserNameLength - (username.Length - 3)) );
				}

				username = String.Format( username, truncatedUniqueID );
			}

			// The password takes the full ID of up to 16 characters, with no length check here.
			if ( password.IndexOf( "{0}" ) != -1 )
			{
				password = String.Format( password, uniqueID );
			}

			// The license key starts from the profile's registration code, and the filled-in
			// username and password become the starting text of the email and password fields.
			this.containers.Add( "License Key", this.registrationControl1.Add( strLicenseKey, typeof( TextBox ), false, profile.RegistrationCode, (int)HashMaxLength["License Key"] ) );
			this.containers.Add( "Email Address", this.registrationControl1.Add( strEmailAddress, typeof( TextBox ), false, username, (int)HashMaxLength["Username"] ) );
			this.containers.Add( "Password", this.registrationControl1.Add( strPassword, typeof( TextBox ), true, password, (int)HashMaxLength["Password"] ) );

			if ( Utility.GetMSISDN().Length == 0 )
			{
				Xlation strings = Xlation.Instance;

				this.containers.Add( "Phone Number", this.registrationControl1.Add( strings.Get("XLenterphonenumb"), typeof( TextBox ), false, (int)HashMaxLength["Phone Number"] ) );
			}
		}

		/// <summary>
		/// Builds a different field set with Registration Code and Username keys, using the same
		/// placeholder filling as AddRegistrationControls.
		/// </summary>
		private void AddAutomaticRegistrationControl()
		{
			ProfileManager profile = ProfileManager.GetProfile();

			string username = profile.Username;
			string password = profile.Password;

			string uniqueID = Utility.GetUniqueID();

			if ( uniqueID.Length > 16 )
			{
				uniqueID = uniqueID.Substring( 0, 16 );
			}

			// replace {0} with device unique ID
			if ( username.IndexOf( "{0}" ) != -1 )
			{
				string truncatedUniqueID = uniqueID;
				int longUserName = (username.Length - 3) + truncatedUniqueID.Length;
				int maxUserNameLength = 50;

				if ( longUserName > maxUserNameLength )
				{
					truncatedUniqueID = truncatedUniqueID.Substring( 0, (maxUserNameLength - (username.Length - 3)) );
				}

				username = String.Format( username, truncatedUniqueID );
			}

			if ( password.IndexOf( "{0}" ) != -1 )
			{
				password = String.Format( password, uniqueID );
			}

			this.containers.Add( "Registration Code", this.registrationControl1.Add( strRegistrationCode, typeof( TextBox ), false, profile.RegistrationCode, (int)HashMaxLength["Registration Code"] ) );

			// When the profile reports a constant registration code, its field is made read-only
			// so the shown value is submitted unchanged.
			if ( profile.IsRegistrationCodeConstant() == true )
			{
				TextBox textbox = containers["Registration Code"] as TextBox;
				textbox.ReadOnly = true;
			}

			this.containers.Add( "Username", this.registrationControl1.Add( strUsername, typeof( TextBox ), false, username, (int)HashMaxLength["Username"] ) );
			this.containers.Add( "Password", this.registrationControl1.Add( strPassword, typeof( TextBox ), true, password, (int)HashMaxLength["Password"] ) );

			if ( Utility.GetMSISDN().Length == 0 )
			{
				this.containers.Add( "Phone Number", this.registrationControl1.Add( strPhoneNumber, typeof( TextBox ), false, (int)HashMaxLength["Phone Number"] ) );
			}
		}

		private void CancelMenu_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Checks each field present in the table in a fixed order: license key, email address,
		/// password, phone number. The first failure shows a translated message and returns, so
		/// nothing is stored or submitted until every present field passes.
		/// </summary>
		private void Registration_Click(object sender, EventArgs e)
		{
			Xlation strings = Xlation.Instance;

			// parse all of control entries into local variables
			string strLicenseKey = "";
			string strEmailAddress = "";
			string strPassword = "";

			// registration code
			if ( this.containers.ContainsKey( "License Key" ) == true )
			{
				Control control = this.containers["License Key"] as Control;
				// Accepts 1 to 25 characters with no \W match, meaning only letters, digits and
				// underscore; for example "AB12-CD" fails on the hyphen.
				if ( control.Text.Length < 1 || control.Text.Length > 25 || Regex.IsMatch(control.Text, "\\W") )
				{
					MessageBox.Show( strings.Get("XLtheregistratio2"), strings.Get("XLregistrationco2"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					return;
				}

				strLicenseKey = control.Text;
			}

			if ( this.containers.ContainsKey( "Email Address" ) == true )
			{
				Control control = this.containers["Email Address"] as Control;
				// Requires 5 to 50 characters, and Utility.ValidEmail must also accept the text.
				if ( control.Text.Length < 5 || control.Text.Length > 50 || Utility.ValidEmail(control.Text) == false )
				{
					MessageBox.Show( strings.Get("XLtheusernamecod"), strings.Get("XLusernameerror"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					return;
				}

				strEmailAddress = control.Text;
			}

			if ( this.containers.ContainsKey( "Password" ) == true )
			{
				Control control = this.containers["Password"] as Control;
				// Same character rule as the license key, with a length of 6 to 25.
				if ( control.Text.Length < 6 || control.Text.Length > 25 || Regex.IsMatch(control.Text, "\\W") )
				{
					MessageBox.Show( strings.Get("XLthepasswordmus"), strings.Get("XLpassworderror"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					return;
				}

				strPassword = control.Text;
			}

			// This field exists only when no MSISDN was found at load. A number of 7 to 20
			// characters is saved to the "TempPhone" registry value before the delegate runs, so
			// it is written even if registration then returns false.
			if ( this.containers.ContainsKey("Phone Number") == true )
			{
				Control control = this.containers["Phone Number"] as Control;

				if ( control.Text.Length < 7 || control.Text.Length > 20)
				{
					MessageBox.Show( strings.Get("XLthephonenumber2"), strings.Get("XLphonenumbererr"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					return;
				}

				Utility.SetRegistryValue("TempPhone", control.Text);
			}

			// The delegate receives the controls themselves, not the checked strings.
			bool retVal = d_register(this.containers);

			// The profile is overwritten only after a successful registration; on false the form
			// stays open with the entries intact.
			if ( retVal == true )
			{
				ProfileManager profile = ProfileManager.GetProfile();

				// populate new portal registration settings
				profile.RegistrationCode = strLicenseKey;
				profile.Username = strEmailAddress;
				profile.Password = strPassword;

				Close();
			}
		}

		/// <summary>
		/// Loads translated menu, heading and field captions.
		/// </summary>
		private void localizeStrings()
		{
			Xlation strings = Xlation.Instance;

			menuItem1.Text = strings.Get("XLregister");
			menuItem2.Text = strings.Get("XLcancel");

			labelHeading.Text = strings.Get("XLaccountregistr");

			strUsername = strings.Get("XLusername");
			strPassword = strings.Get("XLpassword");
			strPhoneNumber = strings.Get("XLphonenumber");
			strRegistrationCode = strings.Get("XLregistrationco");

			strLicenseKey = strings.Get("XLlicensekey");
			strEmailAddress = strings.Get("XLemailaddress");
		}
	}
}
