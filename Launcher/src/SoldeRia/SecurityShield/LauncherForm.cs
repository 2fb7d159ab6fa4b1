/*
 * Runs the launcher's main window: it builds the menu, lays out the logo, heading, module list and
 * banner, and on load checks the end-user agreement and then the license state. Registration, PIN
 * renewal and the settings refresh each keep an UpdateResult in a field.
 * PrepareGUIForRegistrationUpdate marks that result in progress and swaps the matching menu text
 * to a cancel label; CancelGUIRegistrationUpdate reverses both, so a second click on the same item
 * cancels instead of starting again. Slow work goes to the controller through UpdateNow, and its
 * completion callbacks re-enter through Invoke before touching controls, recheck licensing, reload
 * module icons, report the outcome and clear the field.
 */
namespace SoldeRia.SecurityShield
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Threading;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using ExtensionAPI;

	/// <summary>
	/// Main form of the launcher; its constructor wires the controller, module loader and profile
	/// together and Main runs it as the application's message loop.
	/// </summary>
	public class LauncherForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.MenuItem mnuMenu_AccountInfo;
		private System.Windows.Forms.MenuItem mnuMenu_ApplicationUpdate;
		private SoldeRia.CustomControls.LauncherControl launcher1;
		/// <summary>
		/// Created on demand by the Application Settings click and disposed and set back to null
		/// after each dialog closes, so it is non-null only while that dialog is open.
		/// </summary>
		private AppSettings m_appSettings;
		/// <summary>
		/// Shared controller returned by ControllerClient.GetController; supplies the brand,
		/// company and application name, and receives SendCommand and UpdateNow requests.
		/// </summary>
		private ControllerClient m_control;
		/// <summary>
		/// Module loader that launcher1 reads when it fills its module list; its ParentController
		/// is set to m_control before any module is listed.
		/// </summary>
		private SoldeRia.ModuleLoader m_loader;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.PictureBox pictureBoxLogo;
		private System.Windows.Forms.Label labelHeading;
		private System.Windows.Forms.PictureBox pictureBoxBanner;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem8;
		/// <summary>
		/// Profile singleton whose ProfileReloaded event triggers a reload of the launcher icons.
		/// </summary>
		private ProfileManager profman;
		private System.Windows.Forms.MainMenu mainMenu1;
		/// <summary>
		/// Set the first time UpdateContextMenu appends the extra menu items, so later calls add
		/// nothing.
		/// </summary>
		private bool mnuUpdated;

		/// <summary>
		/// Keeps track of the registration menu item state (used for swapping out menu item texts)
		/// </summary>
		private MenuItemStates m_regMenuState;

		/// <summary>
		/// Used for communicating with the application 
		/// about the status of a GUI driven license update
		/// </summary>
		private UpdateResult m_registrationUpdateResult;

		/// <summary>
		/// Used for communicating with the application when
		/// user does an update settings/data from the GUI
		/// </summary>
		private UpdateResult m_updateSettings;

		/// <summary>
		/// Use to communicate with the application when a user does a GUI
		/// request to update their license
		/// </summary>
		private UpdateResult m_renewPin;

		/// <summary>
		/// Represents the states that the registration
		/// menu sequence can be in.
		/// </summary>
		private enum MenuItemStates
		{
			/// <summary>
			/// Starts at Unlicensed, the enum's first member, because a field of enum type defaults
			/// to zero; CheckRegistrationMenuState never produces Expiring.
			/// </summary>
			Unlicensed, Licensed, Expiring, Expired
		};

		/// <summary>
		/// Allows cross-thread synchronization to enfore a one
		/// registration at a time policy; in attempt to avoid
		/// all of the wait cursor issues
		/// </summary>
		private Mutex m_uiUpdateMutex = new Mutex();

		/// <summary>
		/// Gets the thread on which the form is executing, used
		/// for bringing this form to the foreground if another thread sends
		/// a bring to foreground
		/// </summary>
		private readonly Thread formThread = Thread.CurrentThread;

		/// <summary>
		///  Used to store the form's cursor if we change it around
		/// </summary>
		private Cursor m_oldCursor = Cursors.Default;
		
		/// <summary>
		/// Order matters: the controller and loader must exist before InitializeComponent builds
		/// launcher1, and InitializeComponent must run before localizeStrings and the image and
		/// text assignments touch its controls.
		/// </summary>
		public LauncherForm()
		{
			// Gets the shared controller that the loader, menu handlers and completion callbacks
			// all use.
			m_control = ControllerClient.GetController();
			m_loader = new SoldeRia.ModuleLoader();
			// The loader needs its controller before launcher1.AddModulesToList asks it for
			// modules further down.
			m_loader.ParentController = m_control;
			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Replaces the designer's fixed menu texts with translated ones; the heading and title
			// it sets are overwritten again below with controller values.
			localizeStrings();

			profman = ProfileManager.GetProfile();
			// The handler marshals the icon reload through Invoke, so this event can be raised
			// from any thread.
			profman.ProfileReloaded += new EventHandler(profman_ProfileReloaded);

			int hidpiFactor;

            // Only the primary screen's size decides the asset set; a factor of 2 selects the
            // double-size logo and banner, any other value the standard ones.
            System.Drawing.Rectangle bounds = Screen.PrimaryScreen.Bounds;
			// set DPI mode
            hidpiFactor = SoldeRia.Utility.IsHiDPI(bounds.Height, Screen.PrimaryScreen.Bounds.Width);

			if (hidpiFactor == 2) {
				/// load resources
				pictureBoxLogo.Image = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Launcher.res.shield_44x44.png"));
			} else {
				/// load resources
				pictureBoxLogo.Image = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Launcher.res.shield.png"));
			}
			
			// Overrides the title and heading that localizeStrings just set, so the controller's
			// brand and names are what the user sees.
			this.Text = m_control.Brand;
			this.labelHeading.Text = m_control.Company + " " + m_control.AppName;

			// add extension modules
			launcher1.ReadyToRegister += new EventHandler(this.mnuMenu_ApplicationUpdate_Click);
			// Must be set before AddModulesToList, which fills the list from this loader.
			launcher1.ParentLoader = m_loader;
			// The ReadyToRegister subscription above makes the launcher control able to open the
			// same registration dialog as the Registration menu item.
			launcher1.AddModulesToList();

			if (hidpiFactor == 2) {
				// Banner bitmaps are fetched by name from the customization module; a null result
				// leaves the banner hidden by LauncherForm_Resize.
				pictureBoxBanner.Image = SoldeRia.ModuleLoader.GetBitmap("CustomizationDll", "454x86_banner.png");
			} else {
				pictureBoxBanner.Image = SoldeRia.ModuleLoader.GetBitmap("CustomizationDll", "227x43_banner.png");
			}
			// Appends the licence-related menu items once the designer menu exists.
			this.UpdateContextMenu();
		}

		/// <summary>
		/// Uses launcher1.Invoke so ReloadLauncherIcons runs on the thread that owns the control,
		/// whatever thread raised ProfileReloaded.
		/// </summary>
		private void profman_ProfileReloaded(object sender, EventArgs e)
		{
			this.launcher1.Invoke(new EventHandler(ReloadLauncherIcons));
		}

		/// <summary>
		/// Appends the Check for Updates submenu (Settings and Data, Application Upgrade),
		/// Registration, Update License and Application Settings after the designer's About item;
		/// any exception from the additions is caught and discarded.
		/// </summary>
		private void UpdateContextMenu()
		{
			LicenseStates lic = ProfileManager.GetProfile().GetLicenseState();
			try
			{
				// NEW: add menu item to license
				if (!mnuUpdated) {
					// Set before the additions, so a failure part way through still prevents a
					// second attempt from appending items again.
					mnuUpdated	= true;

					mnuMenu.MenuItems.Add(menuItem6);	// Applications
					mnuMenu.MenuItems.Add(mnuMenu_ApplicationUpdate);
					mnuMenu.MenuItems.Add(menuItem8);	// update license (PIN renewal)
					menuItem6.MenuItems.Add(menuItem5);	// check for updates
					menuItem6.MenuItems.Add(menuItem4);	// application update
					mnuMenu.MenuItems.Add(menuItem7);	// Application settings menu
				}
			} 
			catch (Exception ex)
			{
				string s = ex.Message;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only delegates to the base form disposal.
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuMenu_AccountInfo = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.mnuMenu_ApplicationUpdate = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
			this.labelHeading = new System.Windows.Forms.Label();
			this.pictureBoxBanner = new System.Windows.Forms.PictureBox();
			this.launcher1 = new SoldeRia.CustomControls.LauncherControl();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnuExit);
			this.mainMenu1.MenuItems.Add(this.mnuMenu);
			// 
			// mnuExit
			// 
			this.mnuExit.Text = "&Exit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuMenu_AccountInfo);
			this.mnuMenu.MenuItems.Add(this.menuItem2);
			this.mnuMenu.MenuItems.Add(this.menuItem3);
			this.mnuMenu.MenuItems.Add(this.menuItem1);
			this.mnuMenu.Text = "&Menu";
			// 
			// mnuMenu_AccountInfo
			// 
			this.mnuMenu_AccountInfo.Text = "Account &Info";
			this.mnuMenu_AccountInfo.Click += new System.EventHandler(this.mnuMenu_AccountInfo_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "&Support Info";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "Help";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "About";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem6 ( moved to within Menu for alpha sorting )
			// 
			this.menuItem6.Text = "Check for Updates";
			// 
			// menuItem5
			// 
			this.menuItem5.Text = "Settings and Data";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "&Application Upgrade";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Text = "Application Settings";
			this.menuItem7.Click += new System.EventHandler(this.mnuMenu_AppSettings_Click);
			// 
			// mnuMenu_ApplicationUpdate
			// 
			this.mnuMenu_ApplicationUpdate.Text = "&Registration";
			this.mnuMenu_ApplicationUpdate.Click += new System.EventHandler(this.mnuMenu_ApplicationUpdate_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Text = "Update License";
			this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
			// 
			// pictureBoxLogo
			// 
			this.pictureBoxLogo.Location = new System.Drawing.Point(2, 2);
			this.pictureBoxLogo.Name = "pictureBoxLogo";
			this.pictureBoxLogo.Size = new System.Drawing.Size(22, 22);
			// 
			// labelHeading
			// 
			this.labelHeading.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.labelHeading.Location = new System.Drawing.Point(23, 3);
			this.labelHeading.Name = "labelHeading";
			this.labelHeading.Size = new System.Drawing.Size(199, 23);
			this.labelHeading.Text = "SoldeRia Security Shield";
			this.labelHeading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// pictureBoxBanner
			// 
			this.pictureBoxBanner.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.pictureBoxBanner.Location = new System.Drawing.Point(0, 227);
			this.pictureBoxBanner.Name = "pictureBoxBanner";
			this.pictureBoxBanner.Size = new System.Drawing.Size(222, 43);
			// 
			// launcher1
			// 
			this.launcher1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top 
				| System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.launcher1.Location = new System.Drawing.Point(0, 47);
			this.launcher1.Name = "launcher1";
			this.launcher1.Size = new System.Drawing.Size(200, 153);
			this.launcher1.TabIndex = 1;
			this.launcher1.Text = "launcher1";
			// 
			// LauncherForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.labelHeading);
			this.Controls.Add(this.launcher1);
			this.Controls.Add(this.pictureBoxBanner);
			this.Controls.Add(this.pictureBoxLogo);
			this.Menu = this.mainMenu1;
			this.Name = "LauncherForm";
			this.Text = "Security Shield";
			this.Load += new System.EventHandler(this.LauncherForm_Load);
			this.GotFocus += new System.EventHandler(this.LauncherForm_GotFocus);
			this.Resize += new System.EventHandler(this.LauncherForm_Resize);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main() 
		{
			// Blocks until the form closes; closing the form ends the message loop and the
			// application.
			Application.Run(new LauncherForm());
		}

		/// <summary>
		/// Lays out the form by hand: launcher1 fills the space between the heading and the banner,
		/// and the banner is hidden when there is no image or too little room. At the designed size
		/// the heading's bottom is 26 and the client area is 240 by 268, so with a 43-pixel banner
		/// launcher1 gets 268 - 26 - 43 = 199 pixels and the banner sits at y = 225.
		/// </summary>
		private void LauncherForm_Resize(object sender, System.EventArgs e)
		{
			pictureBoxLogo.Location = new System.Drawing.Point(2, 2);
						
			// Held at zero, so launcher1 starts directly under the heading and nothing is
			// subtracted for a header.
			int nHeaderHeight = 0;
			// A missing banner image counts as zero height, which sends layout into the branch
			// that hides the banner.
			int nBannerHeight = this.pictureBoxBanner.Image == null ? 0 : this.pictureBoxBanner.Image.Height;

			launcher1.Bounds = new Rectangle(0, this.labelHeading.Bottom + nHeaderHeight, ClientRectangle.Width, ClientRectangle.Height - nHeaderHeight*2 - labelHeading.Bottom - nBannerHeight );

			// Fewer than 42 pixels left for the module list means the banner is dropped to give
			// the list the room instead.
			if ((nBannerHeight == 0) || (this.launcher1.Height < 42))
			{
				labelHeading.Width = ClientRectangle.Right - pictureBoxLogo.Width;
				
				pictureBoxBanner.Visible = false;
				
				// Without a banner the list stretches to the bottom of the client area.
				this.launcher1.Height = ClientRectangle.Height - launcher1.Top;
			
			}
			else
			{
				labelHeading.Width = ClientRectangle.Right - pictureBoxLogo.Width; 

				pictureBoxBanner.Visible = true;

				// Layering keeps the banner drawn on top where the two controls overlap.
				launcher1.SendToBack();
				pictureBoxBanner.BringToFront();
				
				// The picture box takes the image's own size rather than the designer's 222 by 43.
				pictureBoxBanner.Size = pictureBoxBanner.Image.Size;
			}

			// Pins the banner to the bottom edge whenever an image exists, including when it was
			// just hidden.
			if (pictureBoxBanner.Image != null)
				pictureBoxBanner.Location = new System.Drawing.Point(0, this.ClientSize.Height - pictureBoxBanner.Image.Height);
		}

		/// <summary>
		/// Closing the main form ends Application.Run; an ObjectDisposedException raised while
		/// closing is caught and ignored.
		/// </summary>
		private void mnuExit_Click(object sender, System.EventArgs e)
		{
            // Close now puts all child forms in the shield into
            // a suspend state; this gets them all out of their transition
            // state whether they are closing, are opening, or are already open
            try
            {
                this.Close();
            }
            catch (ObjectDisposedException ode)
            {
                ode.Message.ToString();
            }
		}

		private delegate void VoidDelegate();

		/// <summary>
		/// Shows any object's ToString text with the application name as caption.
		/// </summary>
		private void ShowMessageBox(object o)
		{
			System.Windows.Forms.MessageBox.Show(o.ToString(), m_control.AppName);
		}

		/// <summary>
		/// Remembers the foreground window before the modal settings dialog and restores it
		/// afterwards in the finally block, which also disposes the dialog and clears the field, so
		/// each click shows a fresh dialog.
		/// </summary>
		private void mnuMenu_AppSettings_Click(object sender, EventArgs e)
		{
			IntPtr wnd = GetForegroundWindow();

			try
			{
				if (m_appSettings == null)
				{
					// The dialog is handed RefreshProfileInModuleLoader so it can ask the
					// controller to reload the profile and modules after settings change.
					m_appSettings = new AppSettings(new Shared.VoidDelegate(this.RefreshProfileInModuleLoader));
				}

				m_appSettings.ShowDialog();
			}
			catch (ObjectDisposedException ode)
			{
				ode.Message.ToString();
				// A disposed dialog left in the field is replaced by a new one and shown once
				// more.
				m_appSettings = new AppSettings(new Shared.VoidDelegate(this.RefreshProfileInModuleLoader));

				m_appSettings.ShowDialog();
			}
			finally
			{
				SetForegroundWindow(wnd);
				m_appSettings.Dispose();
				m_appSettings = null;
			}
		}

		/// <summary>
		/// Runs the agreement check before licensing, and skips licensing entirely when the user
		/// does not accept.
		/// </summary>
		private void LauncherForm_Load(object sender, System.EventArgs e)
		{
			// A desktop shows the form at its designed size and raises no Resize: lay it out once
			LauncherForm_Resize(this, EventArgs.Empty);

			// Give focus to the launcher control so user has better usability
			this.launcher1.Focus();

            // Does a eula file exist? If yes, then check registry to see if user has already agreed to EULA
			if (EulaForm.EulaPresent("Launcher"))
			{
				bool bAgreeToEULA = false;

				int	nAgreeStatus = 0;
				// The stored value's parity records agreement: even means not yet agreed, odd
				// means agreed, so 539 % 2 == 1 skips the dialog on later starts.
				nAgreeStatus = SoldeRia.Utility.GetRegistryValue("Agree", 336);
				if (nAgreeStatus % 2 == 0)
				{				
					// bring up EULA
					EulaForm frmEULA = new EulaForm("Launcher");
					// Only DialogResult.OK counts as acceptance; any other result leaves
					// bAgreeToEULA false.
					DialogResult dlgResult = frmEULA.ShowDialog();			
					if (dlgResult == DialogResult.OK)
					{
						bAgreeToEULA = true;
						SoldeRia.Utility.SetRegistryValue("Agree", 539); // store an odd number to mark the EULA as agreed to
					}
				}
				else
				{					
					// otherwise it's already been agreed to, no need to ask again
					bAgreeToEULA = true;  
				}

				// Closing ends the application when the agreement is declined or dismissed, and
				// returning here keeps the licence check from running for a user who did not agree.
				// The close is posted: Mono cannot close a form inside its Load.
				if (bAgreeToEULA == false)
				{
					this.BeginInvoke(new MethodInvoker(this.Close));
					return;
				}
			}

			// Reached only when there is no agreement file or the user has agreed.
			CheckLicensing();
		}

		/// <summary>
		/// Sends two commands to the controller with a one-second pause between them; the Sleep
		/// blocks whichever thread calls this, including the UI thread.
		/// </summary>
		private void RefreshProfileInModuleLoader()
		{
			m_control.SendCommand(Commands.sh_get_profile); 
			Thread.Sleep(1000);
			m_control.SendCommand(Commands.sh_reload_modules);
		}

		/// <summary>
		/// Acts on the profile's license state: Unknown starts registration, Expired revokes the
		/// license and tells the user, and every other state, Licensed included, checks how close
		/// expiry is.
		/// </summary>
		private void CheckLicensing()
		{
			ProfileManager profMan = ProfileManager.GetProfile();

			Xlation t = Xlation.Instance;

			string productName = m_control.AppName;

			LicenseStates licState = profMan.GetLicenseState() ;
			switch (licState)
			{
				default:
				{
					// check for expiration
					DateTime dtExpire = profMan.GetExpirationDate();
					// Difference between the expiration date and now; ts.Days counts whole days
					// and truncates toward zero.
					TimeSpan ts = new TimeSpan(dtExpire.Ticks - DateTime.Now.Ticks);

					// Warns when 15 or fewer whole days remain; for example 10 days picks the
					// XLwillexpireinda text formatted with 10, while 0 and 1 pick the today and
					// tomorrow texts.
					if (ts.Days <= 15) 
					{
						string msg = "";
						switch (ts.Days) 
						{
							case 0:
							{
								msg = t.Get("XLexpirestoday");
							}break;
							case 1:
							{
								msg = t.Get("XLwillexpiretomo");								
							}break;
							default:
							{
								msg = String.Format(t.Get("XLwillexpireinda"),ts.Days);
							}break;
						}

						// let the user know the license is about to expire
						System.Windows.Forms.MessageBox.Show(String.Format(t.Get("XLyourlicenseent"),msg,productName),
							productName,
							System.Windows.Forms.MessageBoxButtons.OK,
							System.Windows.Forms.MessageBoxIcon.Asterisk,
							System.Windows.Forms.MessageBoxDefaultButton.Button1);
					}
				}
					break;
				// Registers without asking when the profile holds enough stored data, otherwise
				// opens the registration dialog.
				case LicenseStates.Unknown:
				{
					// update license if we can
					if (profMan.CanAutoRegister()) 
					{
						AutoRegister(this, System.EventArgs.Empty);
					}
					else
					{
						mnuMenu_ApplicationUpdate_Click(this, System.EventArgs.Empty);
					}
				}
					break;
				case LicenseStates.Expired:
				{
					// Launch Subscription Renewal 
					profMan.RevokeLicense();
					m_control.SendCommand(Commands.sh_get_profile); 


					System.Windows.Forms.MessageBox.Show(t.Get("XLyoursecuritysh4"), 
						t.Get("XLaccountinfo"),
						System.Windows.Forms.MessageBoxButtons.OK,
						System.Windows.Forms.MessageBoxIcon.Exclamation,
						System.Windows.Forms.MessageBoxDefaultButton.Button1);
				}
					break;
			}
		}

		/// <summary>
		/// Hands focus on to the module list whenever the form receives focus.
		/// </summary>
		private void LauncherForm_GotFocus(object sender, System.EventArgs e)
		{
			this.launcher1.Focus();
		}

		/// <summary>
		/// Used when the user has clicked either the account info menu item 
		/// or the registration menu item, used to determine which of the
		/// various menu items apply to the user at the time they click
		/// the menu items; the menu items will change once a user has become
		/// licensed.
		/// </summary>
		private MenuItemStates CheckRegistrationMenuState(LicenseStates licState)
		{
			MenuItemStates type = MenuItemStates.Unlicensed;

			switch (licState)
			{
				case LicenseStates.Licensed:
				{
					type = MenuItemStates.Licensed;
				}break;
				case LicenseStates.Expired:
				{
					type = MenuItemStates.Expired;
				}break;
				case LicenseStates.Unlicensed:
				// intentionally fall through
				default:
				{
					type = MenuItemStates.Unlicensed;
				}break;
			}

			// All code that changes the menu appearance should go below here:
			// if we changed types, swap out the menu item types as necessary
			if (m_regMenuState != type)
			{
				m_regMenuState = type; // update menu item state

			}

			return type;
		}


		/// <summary>
		/// Shows one of three account messages chosen from the mapped menu state: expiry date when
		/// licensed, renewal notice when expired, not licensed otherwise.
		/// </summary>
		private void mnuMenu_AccountInfo_Click(object sender, System.EventArgs e)
		{
			ProfileManager profMan = ProfileManager.GetProfile();

			LicenseStates licState = profMan.GetLicenseState();
			string productName = m_control.AppName;	
			MenuItemStates type = CheckRegistrationMenuState(licState);

			Xlation t = Xlation.Instance;

			switch (type) 
			{
				case MenuItemStates.Licensed:
				{					
					string message = t.Get("XLyoursoftwareis");

					try
					{
						// Month abbreviation, day without a leading zero, and four-digit year; the
						// translated template receives the result as its first argument.
						string dateFormat = "MMM d, yyyy";
						string expire = profMan.GetExpirationDate().ToString(dateFormat);
					
						message = String.Format(message, expire);
					}
					catch (Exception)
					{
						// Any failure reading or formatting the date falls back to a message
						// without a date.
						message = t.Get("XLyoursoftwareis2");
					}

					MessageBox.Show(message, 
						t.Get("XLaccountinfo"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Asterisk,
						MessageBoxDefaultButton.Button1);
				}break;
				case MenuItemStates.Expired:
				{
					MessageBox.Show(String.Format(t.Get("XLyoursubscripti"), productName), 
						t.Get("XLaccountinfo"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Exclamation,
						MessageBoxDefaultButton.Button1);
				}
					break;
				default:
				{
					MessageBox.Show(t.Get("XLthisproductisn"),
						t.Get("XLaccountinfo"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Exclamation,
						MessageBoxDefaultButton.Button1);
				}break;
			}
		}

		/// <summary>
		/// Registers silently using the credentials stored in the profile, or cancels a
		/// registration already in progress.
		/// </summary>
		private void AutoRegister(object sender, System.EventArgs e)
		{

			if (m_registrationUpdateResult == null)
			{
				m_registrationUpdateResult = new UpdateResult();
			}

			if (m_registrationUpdateResult.m_inProgress)
			{
                try
                {
                    // Receives the event sender rather than an UpdateResult, so
                    // CancelGUIRegistrationUpdate changes nothing unless sender is itself an
                    // UpdateResult.
                    CancelGUIRegistrationUpdate(true, sender);
                }
                catch (ObjectDisposedException ode)
                {
                }
			}
			else
			{
				ProfileManager profMan = ProfileManager.GetProfile();

				string username   = profMan.Username; 
				string	password   = profMan.Password;
				string	code	   = profMan.RegistrationCode;	
				string	deviceId   = SoldeRia.Utility.GetUniqueID(); 

				// The device id is cut to at most 16 characters before it is substituted into the
				// username or password.
				if (deviceId.Length > 16)
				{
					deviceId = deviceId.Substring(0,16);
				}

				// Build the new request
				if (username.IndexOf("{0}") != -1)
				{
					string uid = deviceId;
					if ((username.Length - 3 + uid.Length) > 50)
						uid = uid.Substring(0,50 - (username.Length - 3));
					username = String.Format(username, uid);
				}
			
				// The password substitution has no length limit and uses the full, at most
				// 16-character, id.
				if (password.IndexOf("{0}") != -1)
				{
					password = String.Format(password, deviceId);
				}

				RegisterEnterprise(code, username, password);
			}
		}

		/// <summary>
		/// Toggles: while a registration is in progress the menu item shows the cancel label and a
		/// click cancels it; otherwise it opens the registration dialog, which calls back into
		/// RegisterDevice.
		/// </summary>
		private void mnuMenu_ApplicationUpdate_Click(object sender, System.EventArgs e)
		{
			if ((this.m_registrationUpdateResult != null) && this.m_registrationUpdateResult.m_inProgress)
			{
				// back out of the update
                try
                {
                    CancelGUIRegistrationUpdate(true, this.m_registrationUpdateResult);
                }
                catch (ObjectDisposedException ode)
                {
                }				
			}
			else
			{
				// Foreground window is captured before the modal dialog and restored after it
				// closes.
				IntPtr activeWnd = GetForegroundWindow();
				
				SoldeRia.EnterpriseRegistration regEnterprise = new SoldeRia.EnterpriseRegistration(new Shared.RegisterDevice(RegisterDevice));
				regEnterprise.ShowDialog();
				SetForegroundWindow(activeWnd);

				regEnterprise.Dispose();
			}
		}


		/// <summary>
		/// Called by the registration dialog with its input controls keyed by field name; registers
		/// with the entered key, email and password, then on success hands the follow-up update to
		/// the controller. Returns true whenever Register returns without throwing, whatever
		/// license state it reports.
		/// </summary>
		private bool RegisterDevice(Hashtable hash) 
		{
			if (m_registrationUpdateResult == null)
			{
				m_registrationUpdateResult = new UpdateResult();
			}

			// Marks the shared result in progress and shows the wait cursor and cancel label
			// before the possibly slow Register call.
			PrepareGUIForRegistrationUpdate(this.m_registrationUpdateResult);

			bool result = false;
			ProfileManager profMan = ProfileManager.GetProfile();
			
			string error = null;
			try 
			{
				string code;
				// The license key field is optional; without it the code stored in the profile is
				// used.
				if (((Hashtable)hash).ContainsKey("License Key"))
				{
					code = ((Control)hash["License Key"]).Text;
				}
				else
				{
					code = profMan.RegistrationCode;
				}
				// These entries must exist and be Controls, otherwise the cast or lookup throws
				// and the catch below handles it.
				string username = ((Control)hash["Email Address"]).Text;
				string	password = ((Control)hash["Password"]).Text;
				string	deviceId = "0";
				
				LicenseStates lic = profMan.Register(code, username, password, deviceId);

				result = true;

				if (lic == LicenseStates.Licensed)
				{
					// reload the profile again, and load the modules
					this.m_registrationUpdateResult.d_Completed = new Shared.UpdateResultCompleteDelegate(this.RegisterEnterpriseCompleted);

					// UpdateNow returning false means the update was not started, so the
					// in-progress state is undone immediately as a cancel.
					if (!this.m_control.UpdateNow(this.m_registrationUpdateResult))
					{
                        this.CancelGUIRegistrationUpdate(true, this.m_registrationUpdateResult);
					}

					this.m_control.SendCommand(Commands.sh_reload_profile);
					this.m_control.SendCommand(Commands.sh_download_licensed_images);
					this.m_control.SendCommand(Commands.sh_get_settings);
				}
				else
				{
                    // Not licensed: the GUI is reset as a cancel and the result dropped before
                    // CheckLicensing, which may open the registration dialog again for an unknown
                    // state.
                    this.CancelGUIRegistrationUpdate(true, this.m_registrationUpdateResult);
					if (this.m_registrationUpdateResult != null)
					{
						this.m_registrationUpdateResult = null;
					}
					this.CheckLicensing();
                    this.launcher1.Invoke(new EventHandler(ReloadLauncherIcons));
				}
			}
			catch (System.Exception ex) 
			{
				Xlation t = Xlation.Instance;
				// The profile translates the raw exception text; a null translation shows nothing
				// and leaves the GUI state as it is.
				error = profMan.GetErrorMessage(ex.Message);
				if (error != null)
				{
					// Missing resource assembly errors are replaced by a translated generic
					// registration message.
					if (error.IndexOf("Could not find resource assembly") != -1 ||
						error.IndexOf("optional resource assembly") !=  -1)
					{
						error = t.Get("XLregistrationwi2");
					}

					SoldeRia.FileManagement.Log("Registration Error", error);
					// Passed false because this is a failure rather than a user cancel; it must
					// run before the field is cleared, since CancelGUIRegistrationUpdate finds the
					// menu item by comparing against that field.
					this.CancelGUIRegistrationUpdate(false, this.m_registrationUpdateResult);

                    this.m_registrationUpdateResult = null;

					System.Windows.Forms.MessageBox.Show(t.Get("XLthefollowinger") + "\r\n" + error,
						t.Get("XLregistrationer"),
						System.Windows.Forms.MessageBoxButtons.OK,
						System.Windows.Forms.MessageBoxIcon.Exclamation,
						System.Windows.Forms.MessageBoxDefaultButton.Button1);
				}
			}

			// Has no effect after the first call because mnuUpdated is already set.
			this.UpdateContextMenu();

			return result;
		}

		/// <summary>
		/// Same flow as RegisterDevice for credentials supplied in code, used by AutoRegister; it
		/// does not send the image and settings commands, and it revokes the license when Register
		/// reports Expired.
		/// </summary>
		private bool RegisterEnterprise(string code, string username, string password)
		{
            if (m_registrationUpdateResult == null)
            {
                m_registrationUpdateResult = new UpdateResult();
            }

            PrepareGUIForRegistrationUpdate(m_registrationUpdateResult);

			bool result = false;
			ProfileManager profMan = ProfileManager.GetProfile();
			
			string error = null;
			try 
			{
				// The device id sent is always "0"; the substituted device id only travels inside
				// the username and password.
				LicenseStates lic = profMan.Register(code, username, password, "0");

				result = true;

				if (lic == LicenseStates.Licensed)
				{
					// reload the profile again, and load the modules
                    this.m_registrationUpdateResult.d_Completed = new Shared.UpdateResultCompleteDelegate(this.RegisterEnterpriseCompleted);
					if (!this.m_control.UpdateNow(this.m_registrationUpdateResult))
					{
                        this.CancelGUIRegistrationUpdate(true, this.m_registrationUpdateResult);
					}

					this.m_control.SendCommand(Commands.sh_reload_profile);
				}
				else
				{
                    this.CancelGUIRegistrationUpdate(true, this.m_registrationUpdateResult);
					// Runs after the GUI reset but before the result is cleared; for an expired
					// state CheckLicensing itself revokes and reports.
					this.CheckLicensing();
                    // reset the update result
                    if (this.m_registrationUpdateResult != null)
                    {
                        this.m_registrationUpdateResult = null;
                    }

					if (lic == LicenseStates.Expired)
					{
						profMan.RevokeLicense();
						m_control.SendCommand(Commands.sh_get_profile); 
					}

					// Returns true here even though the device is not licensed, because Register
					// completed without throwing.
					return result;
				}
			}
			catch (System.Exception ex) 
			{
                // The raw message is used as is, without the profile's GetErrorMessage translation
                // used in RegisterDevice.
                error = ex.Message;
			}

			Xlation t = Xlation.Instance;
			if (error != null)
			{
				if (error.IndexOf("Could not find resource assembly") != -1 ||
					error.IndexOf("optional resource assembly") !=  -1)
				{
					error = t.Get("XLregistrationwi2");
				}

				SoldeRia.FileManagement.Log("Registration Error", error);
				// Passed false to mark a failure rather than a cancel, and done before clearing
				// the field so the right menu text is restored.
				this.CancelGUIRegistrationUpdate(false, this.m_registrationUpdateResult);
                if (m_registrationUpdateResult != null)
                {
                    this.m_registrationUpdateResult = null;
                }

				System.Windows.Forms.MessageBox.Show(t.Get("XLthefollowinger") + "\r\n" + error,
					t.Get("XLregistrationer"),
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Exclamation,
					System.Windows.Forms.MessageBoxDefaultButton.Button1);
			}

			return result;
		}

        /// <summary>
        /// Signature used to marshal completion callbacks back onto the form's thread.
        /// </summary>
        private delegate void CompletedDelegate(UpdateResult r);

        /// <summary>
        /// Completion callback shared by registration and PIN renewal; it may be called off the UI
        /// thread, so it re-invokes itself synchronously on the form's thread before touching
        /// controls.
        /// </summary>
        private void RegisterEnterpriseCompleted(UpdateResult r)
        {
            if (this.InvokeRequired)
            {
                CompletedDelegate cd = new CompletedDelegate(this.RegisterEnterpriseCompleted);
                this.Invoke(cd, new object[] { r });
            }
            else
            {
                // Rechecks licensing and reloads icons before the result is reported, so the list
                // already reflects the new license when the message appears.
                this.CheckLicensing();
                this.launcher1.Invoke(new EventHandler(this.ReloadLauncherIcons));

                // Restores the cursor and whichever menu text belongs to r; it must come before
                // the fields are cleared below because it locates the menu item by comparing r
                // with those fields.
                CancelGUIRegistrationUpdate(false, r);

                Xlation t = Xlation.Instance;
                if (!r.success)
                {
                    string error = r.ErrorMessage;
                    // An empty error or a missing resource assembly message is replaced with the
                    // translated XLregistrationwi text.
                    if (error.IndexOf("Could not find resource assembly") != -1 ||
                        error.IndexOf("optional resource assembly") != -1 ||
                        error.Length == 0)
                    {
                        r.ErrorMessage = t.Get("XLregistrationwi");
                    }

                    System.Windows.Forms.MessageBox.Show(t.Get("XLthefollowinger") + "\r\n" + r.ErrorMessage,
                        t.Get("XLregistrationer"),
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1);
                }
                else
                {
                    // Enables Update License after a successful update.
                    this.menuItem8.Enabled = true;
                    System.Windows.Forms.MessageBox.Show(t.Get("XLyourdevicewasr"), t.Get("XLregistrationsu"));
                }

                // Release global result holder
                if (r == this.m_registrationUpdateResult)
                {
                    this.m_registrationUpdateResult = null;
                }
                else if (r == this.m_renewPin)
                {
                    this.m_renewPin = null;
                }
            }
        }

		/// <summary>
		/// Rebuilds the module list under a wait cursor and restores whatever cursor was current
		/// before.
		/// </summary>
		private void ReloadLauncherIcons(object sender, EventArgs e)
		{
			Cursor currentCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			launcher1.AddModulesToList();

			Cursor.Current = currentCursor;
		}

        /// <summary>
        /// Marks the result in progress and shows the wait cursor and cancel label on the menu item
        /// that owns it, found by comparing the reference with the three result fields; any
        /// exception is caught and ignored. A sender that is not an UpdateResult changes nothing.
        /// </summary>
        private void PrepareGUIForRegistrationUpdate(object sender)
        {
            try
            {
                if (sender is UpdateResult)
                {
                    (sender as UpdateResult).m_inProgress = true;

                    if ((this.m_registrationUpdateResult != null) && (sender == this.m_registrationUpdateResult))
                    {
                        if (this.InvokeRequired)
                        {
                            // Invoke runs the handler synchronously on the form's thread when
                            // called from another thread.
                            this.Invoke(new EventHandler(this.PrepareGUIForRegistrationHandler));
                        }
                        else
                        {
                            this.PrepareGUIForRegistrationHandler(sender, EventArgs.Empty);
                        }
                    }
                    else if ((this.m_updateSettings != null) && (sender == this.m_updateSettings))
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new EventHandler(this.PrepareGUIForUpdateSettingsHandler));
                        }
                        else
                        {
                            this.PrepareGUIForUpdateSettingsHandler(sender, EventArgs.Empty);
                        }
                    }
                    else if ((this.m_renewPin != null) && (sender == this.m_renewPin))
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new EventHandler(this.PrepareGUIForRenewPinHandler));
                        }
                        else
                        {
                            this.PrepareGUIForRenewPinHandler(sender, EventArgs.Empty);
                        }
                    }
                }
            }
            catch (ObjectDisposedException ode)
            {
            }
            catch (Exception e)
            {
            }
        }

		/// <summary>
		/// Sets the wait cursor and renames Registration to its cancel label; exceptions are caught
		/// and discarded.
		/// </summary>
		private void PrepareGUIForRegistrationHandler(object sender, EventArgs e)
		{
			try
			{
				this.SetWaitCursor();

				Xlation t = Xlation.Instance;

				this.mnuMenu_ApplicationUpdate.Text = t.Get("XLcancelregistra");
			}
			catch (Exception ex)
			{
				string s = ex.ToString();
			}
		}

		/// <summary>
		/// Sets the wait cursor and renames Update License to its cancel label.
		/// </summary>
		private void PrepareGUIForRenewPinHandler(object sender, EventArgs e)
		{
			try
			{
				this.SetWaitCursor();

				Xlation t = Xlation.Instance;

				this.menuItem8.Text = t.Get("XLcancelrenewlic");
			}
			catch (Exception ex)
			{
				string s = ex.ToString();
			}
		}

		/// <summary>
		/// Sets the wait cursor and renames Settings and Data to its cancel label.
		/// </summary>
		private void PrepareGUIForUpdateSettingsHandler(object sender, EventArgs e)
		{
			try
			{
				this.SetWaitCursor();

				Xlation t = Xlation.Instance;

				this.menuItem5.Text = t.Get("XLcancelupdatese");
			}
			catch (Exception ex)
			{
				string s = ex.ToString();
			}
		}


		/// <summary>
		/// Reverses PrepareGUIForRegistrationUpdate: records in m_cancel whether this is a cancel
		/// (true) or a normal finish or failure (false), clears m_inProgress, and restores the
		/// owner's menu text and cursor. The field must still reference the result when this runs,
		/// or no menu text is restored.
		/// </summary>
		private void CancelGUIRegistrationUpdate(bool isCancelling, object sender)
		{
            try
            {
                if (sender is UpdateResult)
                {
                    (sender as UpdateResult).m_cancel = isCancelling;
                    (sender as UpdateResult).m_inProgress = false;

                    if ((this.m_registrationUpdateResult != null) && (sender == this.m_registrationUpdateResult))
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new EventHandler(this.CancelGUIRegistrationHandler));
                        }
                        else
                        {
                            this.CancelGUIRegistrationHandler(sender, EventArgs.Empty);
                        }
                    }
                    else if ((this.m_updateSettings != null) && (sender == this.m_updateSettings))
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new EventHandler(this.CancelUpdateSettingsHandler));
                        }
                        else
                        {
                            this.CancelUpdateSettingsHandler(sender, EventArgs.Empty);
                        }
                    }
                    else if ((this.m_renewPin != null) && (sender == this.m_renewPin))
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new EventHandler(this.CancelGUIRenewPinHandler));
                        }
                        else
                        {
                            this.CancelGUIRenewPinHandler(sender, EventArgs.Empty);
                        }
                    }
                }
            }
            catch (ObjectDisposedException ode)
            {
            }
            catch (Exception e)
            {
            }
		}

		/// <summary>
		/// Restores the default cursor and the Registration text.
		/// </summary>
		private void CancelGUIRegistrationHandler(object sender, EventArgs e)
		{
            try
            {
                this.ResetWaitCursor();

                Xlation t = Xlation.Instance;

                this.mnuMenu_ApplicationUpdate.Text = t.Get("XLregistration");
            }
            catch (ObjectDisposedException ode)
            {
            }
		}


		/// <summary>
		/// Restores the default cursor; the text set here comes from XLrenewlicense, a different
		/// key from the XLupdatelicense text localizeStrings gives this item.
		/// </summary>
		private void CancelGUIRenewPinHandler(object sender, EventArgs e)
		{
            try
            {
                this.ResetWaitCursor();

                Xlation t = Xlation.Instance;

                this.menuItem8.Text = t.Get("XLrenewlicense");
            }
            catch (ObjectDisposedException ode)
            {
            }
		}

		/// <summary>
		/// Restores the default cursor and the Settings and Data text.
		/// </summary>
		private void CancelUpdateSettingsHandler(object sender, EventArgs e)
		{
            try
            {
                this.ResetWaitCursor();

                Xlation t = Xlation.Instance;

                this.menuItem5.Text = t.Get("XLsettingsanddat");
            }
            catch (ObjectDisposedException ode)
            {
            }
		}

		/// <summary>
		/// Cursor.Current is application-wide, so this affects every window of the process.
		/// </summary>
		private void SetWaitCursor()
		{
			Cursor.Current = Cursors.WaitCursor;
		}
		/// <summary>
		/// Control.Invoke runs the reset on the form's thread, directly when already there;
		/// Sleep(0) then gives up the rest of the time slice.
		/// </summary>
		private void ResetWaitCursor()
		{
			this.Invoke(new EventHandler(this.InvokedResetCursor));
			Thread.Sleep(0);
		}
		private void InvokedResetCursor(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.Default;
		}

		private void menuItem1_Click(object sender, System.EventArgs e) 
		{
			string company = m_control.Company;
			string productName = m_control.AppName;
			string message = "{1} {2}\r\n{0}\r\n{3} {1}, 2007-11";

			MessageBox.Show(String.Format(message, GetFormattedVersion(), company, productName, Xlation.Instance.Get("XLcopyright")), 
				Xlation.Instance.Get("XLabout"), 
				MessageBoxButtons.OK, 
				MessageBoxIcon.Asterisk, 
				MessageBoxDefaultButton.Button1);
		}

		private string GetFormattedVersion() 
		{
			ProfileManager profMan = ProfileManager.GetProfile();
			string version = profMan.GetApplicationVersion();

			string formatted = "v8";
			if (version.Length > 0) {
				string[] parts = version.Split('.');

				if (parts.Length >= 3) {
					formatted = String.Format("v{0}.{1} ({3} {2})", 
						parts[0], parts[1], parts[2], Xlation.Instance.Get("XLbuild"));
				}
			}

			return formatted;
		}

		/// <summary>
		/// Shows the support dialog modally and restores the previously active window afterwards.
		/// </summary>
		private void menuItem2_Click(object sender, EventArgs e)
		{
			IntPtr activeWnd = GetForegroundWindow();

			SupportInfo info = new SupportInfo();
			info.ShowDialog();

			SetForegroundWindow(activeWnd);
			info.Dispose();
		}

		/// <summary>
		/// Pocket PC opens the help file in its help viewer; other platforms open it through
		/// Internet Explorer as a file URL.
		/// </summary>
		private void menuItem3_Click(object sender, EventArgs e)
		{
			if (SoldeRia.PlatformDetection.IsPocketPC()) {
				System.Diagnostics.Process.Start("peghelp.exe", "shield.htm#Main_Contents");
			}
			else {
				System.Diagnostics.Process.Start("iexplore.exe", "file:///Windows/shield.htm#Main_Contents");
			}
		}

		/// <summary>
		/// coredll.dll is the Windows CE system library, so these two imports only resolve on that
		/// platform.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint="SetForegroundWindow")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("coredll.dll", EntryPoint="GetForegroundWindow")]
		private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Asks the profile for an update URL; an empty string means none is available, otherwise
        /// the user is asked and a Yes opens the URL. Each failure type gets its own message, and
        /// the finally block always restores the cursor.
        /// </summary>
        private void CheckForUpdates()
        {
            ProfileManager profMan = ProfileManager.GetProfile();
            Xlation t = Xlation.Instance;
            string productName = m_control.AppName;

            try
            {
                SetWaitCursor();

                // check for updates
                string urlUp = profMan.CheckForUpdates();

                // Restores the cursor before any message box so the question is not shown under a
                // wait cursor.
                ResetWaitCursor();
                if (urlUp.Length != 0)
                {
                    DialogResult result = System.Windows.Forms.MessageBox.Show(t.Get("XLanupdateforthe"),
                        productName + " " + t.Get("XLupdate"),
                        System.Windows.Forms.MessageBoxButtons.YesNo,
                        System.Windows.Forms.MessageBoxIcon.Question,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1);

                    Uri updateUri;
                    // Only an absolute http or https URL is launched; anything else is silently
                    // skipped after a Yes.
                    if (result == DialogResult.Yes &&
                        Uri.TryCreate(urlUp, UriKind.Absolute, out updateUri) &&
                        (updateUri.Scheme == Uri.UriSchemeHttp || updateUri.Scheme == Uri.UriSchemeHttps))
                    {
                        // Passing the URL as the file name lets the shell open it with the default
                        // handler.
                        Process.Start(new ProcessStartInfo(updateUri.AbsoluteUri, string.Empty));
                    }
                }
                else
                {
                    MessageBox.Show(t.Get("XLnoupdatesweref"), productName);
                }
            }
            catch (SOAPMessageException mailError)
            {
                // SOAP faults are translated through the profile before display.
                String msg = profMan.GetErrorMessage(mailError.Message);
                System.Windows.Forms.MessageBox.Show(msg,
                    productName + " " + t.Get("XLupdate"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Asterisk,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            catch (System.Net.WebException webError)
            {
                System.Windows.Forms.MessageBox.Show(t.Get(""),
                    t.Get(""),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Exclamation,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(t.Get("XLcouldnotcheckf") + "\r\n" + ex.Message,
                    t.Get("XLupdateerror"));
            }
            finally
            {
                ResetWaitCursor();
            }
        }

		private void menuItem4_Click(object sender, EventArgs e)
		{
			CheckForUpdates();
		}

		/// <summary>
		/// Toggles the settings refresh: a click while one is in progress cancels it, otherwise the
		/// result is marked in progress and handed to the controller with
		/// UpdateAllSettingsCompleted as its callback.
		/// </summary>
		private void menuItem5_Click(object sender, EventArgs e)
		{
            // create a new sync result
			if (m_updateSettings == null)
			{
				m_updateSettings = new UpdateResult();
			}

			// attempt to cancel the update
			if (m_updateSettings.m_inProgress == true)
			{
                this.CancelGUIRegistrationUpdate(true, m_updateSettings);
                return;
			}

            this.PrepareGUIForRegistrationUpdate(m_updateSettings);
            // Now we go off to the command handler and ask it for an update.
			this.m_updateSettings.d_Completed = new Shared.UpdateResultCompleteDelegate(this.UpdateAllSettingsCompleted);

			// A refused UpdateNow is treated as a cancel so the menu text and cursor are restored
			// at once.
			if (!this.m_control.UpdateNow(this.m_updateSettings))
			{
                this.CancelGUIRegistrationUpdate(true, this.m_updateSettings);
			}
		}

        private void m_control_UpdateNowComplete(UpdateResult result)
        {
            result = null;
        }

		/// <summary>
		/// This runs once the settings update finishes; called from a thread other than the UI
		/// thread, it re-enters itself through Invoke so that all UI work runs on the form's thread.
		/// </summary>
		private void UpdateAllSettingsCompleted(UpdateResult r)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new CompletedDelegate(this.UpdateAllSettingsCompleted), new object[] { r });
				return;
			}
			// Same order as the registration callback: recheck licensing, reload icons, then
			// restore the menu while m_updateSettings still references r.
			this.CheckLicensing();
			this.launcher1.Invoke(new EventHandler(this.ReloadLauncherIcons));
			this.CancelGUIRegistrationUpdate(false, r);

			Xlation t = Xlation.Instance;

			if (r.success)
			{
				MessageBox.Show(t.Get("XLyourdevicehasb"), 
					t.Get("XLupdatesuccess"),
					MessageBoxButtons.OK, 
					MessageBoxIcon.Asterisk, 
					MessageBoxDefaultButton.Button1);
			}
			else
			{
				// An empty error message gets a generic text and a fixed log line; otherwise the
				// server's message is shown and logged.
				if (r.ErrorMessage.Length == 0)
				{
					MessageBox.Show(t.Get("XLyourdevicecoul"), 
						t.Get("XLupdateerror"), 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Exclamation, 
			   			MessageBoxDefaultButton.Button1);

					SoldeRia.FileManagement.Log("Update Error", "Could not obtain updates from the server");
				}
				else
				{
					MessageBox.Show(String.Format("{0} {1}\r\n{2}", 
                        t.Get("XLthefollowinger2"), r.ErrorMessage, t.Get("XLpleasetryagain")),
						t.Get("XLupdateerror"), 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Exclamation, 
			   			MessageBoxDefaultButton.Button1);

					SoldeRia.FileManagement.Log("Update Error", r.ErrorMessage);
				}
			}

            // release global reference to the result holder
            this.m_updateSettings = null;
		}

		/// <summary>
		/// Toggles PIN renewal: while one is in progress the click cancels it, otherwise the
		/// renewal dialog opens and calls RenewPinLicense.
		/// </summary>
		private void menuItem8_Click(object sender, EventArgs e)
		{
            if ((this.m_renewPin != null) && this.m_renewPin.m_inProgress)
            {
                // cancel out of the update
                try
                {
                    this.CancelGUIRegistrationUpdate(true, this.m_renewPin);
                }
                catch (ObjectDisposedException ode)
                {
                    // ignore if window is being closed
                }
            }
            else
            {
                IntPtr activeWnd = GetForegroundWindow();

                PinRenewal renewalWindow = new PinRenewal(new Shared.RenewPin(RenewPinLicense));
                renewalWindow.ShowDialog();
                SetForegroundWindow(activeWnd);

                renewalWindow.Dispose();
            }
		}

        /// <summary>
        /// Renews the license with the entered PIN and, when the result is Licensed, starts a
        /// controller update whose completion runs RegisterEnterpriseCompleted. Returns true only
        /// for Licensed, unlike the registration methods.
        /// </summary>
        private bool RenewPinLicense(string pin)
        {
            if (m_renewPin == null)
            {
                m_renewPin = new UpdateResult();
            }

            // Shows the wait cursor and cancel label on Update License before the renewal request.
            this.PrepareGUIForRegistrationUpdate(this.m_renewPin);

            bool bSuccess = false;
            ProfileManager profMan = ProfileManager.GetProfile();

            string error = null;

            try
            {
                LicenseStates lic = profMan.RenewPinLicense(pin);

                if (lic == LicenseStates.Licensed)
                {
                    bSuccess = true;

                    this.m_renewPin.d_Completed = new Shared.UpdateResultCompleteDelegate(this.RegisterEnterpriseCompleted);
                    // reload the profile again, and load the modules
                    if (!this.m_control.UpdateNow(this.m_renewPin))
                    {
                        this.CancelGUIRegistrationUpdate(true, this.m_renewPin);
                    }

                }
                else
                {
                    // A non-licensed result is only logged; no message box is shown for it.
                    SoldeRia.FileManagement.Log("Registration Error", "Could not register with the server");
                }
            }
            catch (System.Net.WebException ex)
            {
                error = ex.Message;
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
            }

            Xlation t = Xlation.Instance;
            if (error != null)
            {
                // Missing resource assembly errors are replaced by the translated generic
                // registration message.
                if (error.IndexOf("Could not find resource assembly") != -1 ||
                    error.IndexOf("optional resource assembly") != -1)
                {
                    error = t.Get("XLregistrationwi2");
                }

                SoldeRia.FileManagement.Log("Registration Error", error);
                // Passed false to mark a failure, and called before m_renewPin is cleared so the
                // Update License text is restored.
                this.CancelGUIRegistrationUpdate(false, this.m_renewPin);
                this.m_renewPin = null;

                System.Windows.Forms.MessageBox.Show(t.Get("XLthefollowinger") + "\r\n" + error,
                    t.Get("XLregistrationer"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Exclamation,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }

            return bSuccess;
        }

		/// <summary>
		/// localize any of the texts that are presented to the user
		/// </summary>
		private void localizeStrings()
		{
			Xlation t = Xlation.Instance;

			this.mnuExit.Text = t.Get("XLexit");
			this.mnuMenu.Text = t.Get("XLmenu");
			this.mnuMenu_AccountInfo.Text = t.Get("XLaccountinfo");
			this.menuItem2.Text = t.Get("XLsupportinfo");
			this.menuItem3.Text = t.Get("XLhelp");
			this.menuItem1.Text = t.Get("XLabout");
			this.menuItem6.Text = t.Get("XLcheckforupdate");
			this.menuItem5.Text = t.Get("XLsettingsanddat");
			this.menuItem4.Text = t.Get("XLapplicationupg");
			this.menuItem7.Text = t.Get("XLapplicationset");
			this.mnuMenu_ApplicationUpdate.Text = t.Get("XLregistration");
			this.menuItem8.Text = t.Get("XLupdatelicense");
			// Fixed heading and title; the constructor replaces both with controller values right
			// after this call.
			this.labelHeading.Text = "SoldeRia Security Shield";
			this.Text = "Security Shield";
		}
	}
}
