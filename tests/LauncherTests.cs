using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SoldeRia;
using SoldeRia.CustomControls;
using SoldeRia.SecurityShield;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Launcher.exe: the main window and its jobs, on a device that is not registered (the server
	/// stand-in refuses every registration) and with no service listening.
	/// </summary>
	public class LauncherTests : IDisposable
	{
		private const int Port = 8003;
		private readonly ProfileManager profile = ProfileManager.GetProfile();
		/// <summary>
		/// Read before the constructor blanks or changes them, so Dispose can put them back.
		/// </summary>
		private readonly string code, user, pass;
		private readonly ushort period;
		private readonly bool roaming;
		private readonly Xlation t = Xlation.Instance;

		public LauncherTests()
		{
			// agreed to the licence, no licence, no phone number, no service on the port
			DeleteValue("License");
			// With no stored number the registration dialog includes the Phone Number field, which
			// Fill's fourth value needs.
			DeleteValue("TempPhone");
			// An odd value counts as agreed, so Start does not open the agreement first; the test
			// that needs it deletes the value.
			Utility.SetRegistryValue("Agree", 539);
			Utility.SetRegistryValue("Syncval", 11193);
			code = profile.RegistrationCode;
			user = profile.Username;
			pass = profile.Password;
			period = profile.UpdatePeriodHours;
			roaming = profile.AllowRoamingData;
			// Blank credentials make the start-up licence check open the registration dialog
			// instead of registering silently, so every Start here passes an answer for it.
			SetCredentials("", "", "");
		}

		public void Dispose()
		{
			SetCredentials(code, user, pass);
			profile.UpdatePeriodHours = period;
			profile.AllowRoamingData = roaming;
			// Removed again so a number stored by one test does not hide the phone field from the
			// next.
			DeleteValue("TempPhone");
			// the 45 s guard of a settings update would abort later tests' server calls
			System.Windows.Forms.Timer abort = Ui.Field<System.Windows.Forms.Timer>(ControllerClient.GetController(), "abortTimer");
			if (abort != null)
			{
				abort.Enabled = false;
			}
		}

		private static void DeleteValue(string name)
		{
			// CreateSubKey also creates the key when it is not there yet, so the first run does
			// not fail on a null key.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\SoldeRia\SecurityShield"))
			{
				// Passing false makes a missing value no error, so the constructor and Dispose
				// work on a key that lacks it.
				key.DeleteValue(name, false);
			}
		}

		private void SetCredentials(string c, string u, string p)
		{
			profile.RegistrationCode = c;
			profile.Username = u;
			profile.Password = p;
		}

		/// <summary>
		/// Closes the next window with Cancel; mostly the registration dialog that Start's licence
		/// check opens.
		/// </summary>
		private static Func<Form, bool> Cancel = Ui.Reply(DialogResult.Cancel);

		/// <summary>
		/// Starts the launcher as Main does; the answers take the windows its start opens.
		/// </summary>
		private static LauncherForm Start(params Func<Form, bool>[] answers)
		{
			LauncherForm form = null;
			Ui.Run(delegate { form = new LauncherForm(); form.Show(); }, answers);
			return form;
		}

		/// <summary>
		/// Acts on a dialog after the answer has returned, so that the windows the act opens are
		/// answered too (the answers take the next windows in turn).
		/// </summary>
		private static Func<Form, bool> Later(Action<Form> act)
		{
			return Ui.With(delegate(Form f) { f.BeginInvoke((MethodInvoker)delegate { act(f); }); });
		}

		private static void Click(object owner, string handler)
		{
			Ui.Call(owner, handler, null, EventArgs.Empty);
		}

		private static string ErrorLog()
		{
			string path = FileManagement.GetAbsolutePath(@"logs\error.log");
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}

		private static void Fill(Form registration, params string[] values)
		{
			// Values fill the fields in the order of names; fewer values leave the later fields as
			// they are. A name absent from containers, such as the phone field once the number is
			// known, gives null and setting Text then throws.
			Hashtable fields = Ui.Field<Hashtable>(registration, "containers");
			string[] names = { "License Key", "Email Address", "Password", "Phone Number" };
			for (int i = 0; i < values.Length; i++)
			{
				((Control)fields[names[i]]).Text = values[i];
			}
		}

		[Fact]
		public void StartShowsTheWindowAndAsksForTheAgreementOnce()
		{
			// Without the value the agreement window opens first.
			DeleteValue("Agree");
			string agreement = null;
			LauncherForm form = Start(
				Ui.With(delegate(Form f) { agreement = Ui.Field<Label>(f, "labelEula").Text; Click(f, "menuItem1_Click"); }),
				Cancel);
			Assert.Equal("EULA", Ui.Shown[0]);
			Assert.Contains("End User License Agreement", agreement);
			Assert.Equal(539, Utility.GetRegistryValue("Agree", 0));

			ControllerClient c = ControllerClient.GetController();
			Assert.True(form.Visible);
			Assert.Equal(c.Brand, form.Text);
			Assert.Equal("SoldeRia Security Shield", Ui.Field<Label>(form, "labelHeading").Text);
			Assert.NotNull(Ui.Field<PictureBox>(form, "pictureBoxLogo").Image);
			PictureBox banner = Ui.Field<PictureBox>(form, "pictureBoxBanner");
			Assert.True(banner.Visible);
			Assert.Equal(banner.Image.Size, banner.Size);
			Assert.Equal(form.ClientSize.Height, banner.Bottom);
			ListView list = Ui.Field<ListView>(Ui.Field<LauncherControl>(form, "launcher1"), "listSecurityShield");
			Assert.Empty(list.Items);

			Click(form, "mnuExit_Click");
			Assert.True(form.IsDisposed);

			// accepted once (odd): not asked again
			form = Start(Cancel);
			Assert.DoesNotContain("EULA", Ui.Shown);
			form.Close();

			// an even value is not an agreement: declining closes the program before the licence check
			Utility.SetRegistryValue("Agree", 540);
			form = Start(Ui.With(delegate(Form f) { Click(f, "menuItem2_Click"); }));
			// The close goes through the message loop, so pump it for up to a second (50 × 20 ms).
			for (int i = 0; i < 50 && !form.IsDisposed; i++)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			// Only the agreement was shown: declining ends the program before any registration
			// dialog.
			Assert.Equal(new[] { "EULA" }, Ui.Shown.ToArray());
			Assert.True(form.IsDisposed);
			Assert.Equal(540, Utility.GetRegistryValue("Agree", 0));
		}

		[Fact]
		public void LicenceCheckAtStartRegistersANewDevice()
		{
			// no stored credentials: the registration dialog opens
			bool dialog = false, laidOut = false;
			LauncherForm form = Start(Ui.With(delegate(Form f)
			{
				dialog = f is EnterpriseRegistration;
				// The registration control must sit right under the heading.
				laidOut = Ui.Field<Control>(f, "registrationControl1").Top == Ui.Field<Label>(f, "labelHeading").Bottom;
				f.Close();
			}));
			Assert.True(dialog);
			Assert.True(laidOut);
			form.Close();

			// stored credentials: registers silently, the server refuses and the reason is shown and logged
			SetCredentials("ABC123", "user{0}@example.com", "secret1");
			using (new Server(Port))
			{
				form = Start();
			}
			// One message only, the refusal; no registration dialog is opened.
			Assert.Single(Ui.Shown);
			Assert.StartsWith(t.Get("XLregistrationer") + ": " + t.Get("XLthefollowinger"), Ui.Shown[0]);
			Assert.Contains("refused", Ui.Shown[0]);
			Assert.Contains("Registration Error\tRegistration refused", ErrorLog());
			Assert.Equal(LicenseStates.Unknown, profile.GetLicenseState());
			// A null result means the registration job has finished.
			Assert.Null(Ui.Field<UpdateResult>(form, "m_registrationUpdateResult"));
			form.Close();
		}

		[Fact]
		public void RegistrationIsSentAndTheRefusalShown()
		{
			LauncherForm form;
			bool open = false;
			using (new Server(Port))
			{
				// Later lets the refusal that Registration_Click opens be answered too.
				form = Start(Later(delegate(Form f)
				{
					Fill(f, "ABC123", "user@example.com", "secret1", "5551234567");
					Click(f, "Registration_Click");
					// Read before Close: a refusal leaves the dialog open.
					open = !f.IsDisposed && f.Visible;
					f.Close();
				}));
			}
			Assert.True(open);
			Assert.Contains(Ui.Shown, s => s.StartsWith(t.Get("XLregistrationer") + ": ") && s.Contains("refused"));
			Assert.Contains("Registration Error\tRegistration refused", ErrorLog());
			// The phone number is stored even though the registration was refused.
			Assert.Equal("5551234567", Utility.GetMSISDN());
			Assert.Equal(LicenseStates.Unknown, profile.GetLicenseState());
			Assert.Equal("", profile.RegistrationCode);
			Assert.Equal(t.Get("XLregistration"), Ui.Field<MenuItem>(form, "mnuMenu_ApplicationUpdate").Text);
			form.Close();
		}

		[Fact]
		public void RegistrationFieldsAreChecked()
		{
			bool accept = false;
			ArrayList sent = new ArrayList();
			// Records the e-mail of each call that reaches registration and answers with accept.
			Shared.RegisterDevice register = delegate(Hashtable h) { sent.Add(((Control)h["Email Address"]).Text); return accept; };
			string key = t.Get("XLtheregistratio2"), email = t.Get("XLtheusernamecod"),
				password = t.Get("XLthepasswordmus"), phone = t.Get("XLthephonenumber2");
			// Each case holds key, e-mail, password, phone and the end of the expected message; a
			// 26-character key, a hyphen, a short or dotless address, a five-character or spaced
			// password and a six-digit phone are all refused.
			string[][] cases = {
				new[] { "", "user@example.com", "secret1", "5551234567", key },
				new[] { new string('A', 26), "user@example.com", "secret1", "5551234567", key },
				new[] { "ABC-123", "user@example.com", "secret1", "5551234567", key },
				new[] { "ABC123", "a@b", "secret1", "5551234567", email },
				new[] { "ABC123", "user.example.com", "secret1", "5551234567", email },
				new[] { "ABC123", "user@example.com", "secre", "5551234567", password },
				new[] { "ABC123", "user@example.com", "secret 1", "5551234567", password },
				new[] { "ABC123", "user@example.com", "secret1", "555123", phone },
				// good input is handed on; a refusal keeps the dialog open and the profile as it was
				new[] { "ABC123", "user@example.com", "secret1", "5551234567", null },
			};
			ArrayList messages = new ArrayList();
			string username = null;
			bool open = false;
			EnterpriseRegistration form = new EnterpriseRegistration(register);
			Ui.Run(delegate { form.ShowDialog(); }, Later(delegate(Form f)
			{
				foreach (string[] c in cases)
				{
					int shown = Ui.Shown.Count;
					Fill(f, c[0], c[1], c[2], c[3]);
					Click(f, "Registration_Click");
					// Null when the click showed no message.
					messages.Add(Ui.Shown.Count == shown ? null : Ui.Shown[Ui.Shown.Count - 1]);
				}
				open = f.Visible;
				username = profile.Username;
				// success closes it and keeps the credentials
				accept = true;
				Click(f, "Registration_Click");
			}));
			for (int i = 0; i < cases.Length - 1; i++)
			{
				Assert.EndsWith(cases[i][4], (string)messages[i]);
			}
			Assert.Null(messages[cases.Length - 1]);
			// The eight refused cases never reach register; only the good case and the final
			// accepted click do.
			Assert.Equal(new[] { "user@example.com", "user@example.com" }, sent.ToArray());
			Assert.True(open);
			// Still blank: a refused registration leaves the profile as it was.
			Assert.Equal("", username);
			Assert.False(form.Visible);
			Assert.Equal("ABC123", profile.RegistrationCode);
			Assert.Equal("user@example.com", profile.Username);
			Assert.Equal("secret1", profile.Password);
			Assert.Equal("5551234567", Utility.GetMSISDN());

			// with the phone's number known, no phone field is asked for
			bool phoneField = true;
			// The first dialog stored the phone number, so this one has no phone field.
			form = new EnterpriseRegistration(register);
			Ui.Run(delegate { form.ShowDialog(); },
				Ui.With(delegate(Form f) { phoneField = Ui.Field<Hashtable>(f, "containers").ContainsKey("Phone Number"); f.Close(); }));
			Assert.False(phoneField);
		}

		[Fact]
		public void UpdateLicenseSendsThePinAndShowsTheRefusal()
		{
			Utility.SetRegistryValue("TempPhone", "5551234567");
			LauncherForm form = Start(Cancel);
			MenuItem item = Ui.Field<MenuItem>(form, "menuItem8");
			Assert.Contains(item, Ui.Field<MenuItem>(form, "mnuMenu").MenuItems.Cast<MenuItem>());
			Assert.Equal(t.Get("XLupdatelicense"), item.Text);

			bool open = false;
			using (new Server(Port))
			{
				Ui.Run(delegate { item.PerformClick(); }, Later(delegate(Form f)
				{
					Ui.Field<TextBox>(f, "textBoxPinNumber").Text = "1234";
					Click(f, "menuItem1_Click");
					open = !f.IsDisposed && f.Visible;
					f.Close();
				}));
			}
			Assert.True(open);
			Assert.Contains(Ui.Shown, s => s.StartsWith(t.Get("XLregistrationer") + ": ") && s.Contains("refused"));
			// A null field means the renewal job has finished.
			Assert.Null(Ui.Field<UpdateResult>(form, "m_renewPin"));
			Assert.Equal(t.Get("XLrenewlicense"), item.Text);
			Assert.Equal(LicenseStates.Unknown, profile.GetLicenseState());
			form.Close();
		}

		[Fact]
		public void AccountAboutAndSupportInfo()
		{
			// Stored so the support info lists it in its phone line.
			Utility.SetRegistryValue("TempPhone", "5551234567");
			LauncherForm form = Start(Cancel);
			ControllerClient c = ControllerClient.GetController();

			Ui.Run(delegate { Click(form, "mnuMenu_AccountInfo_Click"); });
			Assert.Equal(new[] { t.Get("XLaccountinfo") + ": " + t.Get("XLthisproductisn") }, Ui.Shown.ToArray());

			// Version "a.b.c" shows as "va.b (build c)"; 1.2.345 gives "v1.2 (build 345)".
			string[] v = profile.GetApplicationVersion().Split('.');
			Ui.Run(delegate { Click(form, "menuItem1_Click"); });
			Assert.StartsWith(t.Get("XLabout") + ": " + c.Company + " " + c.AppName + "\r\nv" + v[0] + "." + v[1] + " (" + t.Get("XLbuild") + " " + v[2] + ")\r\n", Ui.Shown[0]);

			string lines = null;
			Ui.Run(delegate { Click(form, "menuItem2_Click"); }, Ui.With(delegate(Form f)
			{
				foreach (ListViewItem i in Ui.Field<ListView>(f, "listView1").Items)
				{
					lines += i.Text + "\n";
				}
				Click(f, "menuItem1_Click");
			}));
			Assert.Contains(t.Get("XLdeviceid") + ": " + Utility.GetUniqueID() + "\n", lines);
			Assert.Contains(t.Get("XLbuildid") + ": " + profile.GetBuildID() + "\n", lines);
			Assert.Contains(t.Get("XLapplicationver") + ": " + profile.GetApplicationVersion() + "\n", lines);
			Assert.Contains(String.Format(t.Get("XLphone"), "5551234567"), lines);
			Assert.Contains(t.Get("XLserver") + ": 127.0.0.1\n", lines);
			Assert.Contains("OS Version: " + Environment.OSVersion, lines);
			Assert.Contains("CF Version: " + Environment.Version, lines);
			form.Close();
		}

		[Fact]
		public void AccountInfoFollowsTheLicenceState()
		{
			LauncherForm form = Start(Cancel);
			// Unlicensed, Unknown and ErrorInvalidLicense all map to the same Unlicensed state.
			Assert.Equal("Licensed", Ui.Call(form, "CheckRegistrationMenuState", LicenseStates.Licensed).ToString());
			Assert.Equal("Expired", Ui.Call(form, "CheckRegistrationMenuState", LicenseStates.Expired).ToString());
			foreach (LicenseStates s in new[] { LicenseStates.Unlicensed, LicenseStates.Unknown, LicenseStates.ErrorInvalidLicense })
			{
				Assert.Equal("Unlicensed", Ui.Call(form, "CheckRegistrationMenuState", s).ToString());
			}
			form.Close();
		}

		[Fact]
		public void HelpOpensThePageInTheHelpViewer()
		{
			string log = Path.GetTempFileName();
			string path = Environment.GetEnvironmentVariable("PATH");
			// The stubs help directory goes ahead of the rest of PATH so its viewer is found
			// first; it writes the page it is given to HELP_VIEWER_LOG.
			string viewer = Path.GetFullPath(Path.Combine(Utility.GetAppDir(), "..", "stubs", "help"));
			Environment.SetEnvironmentVariable("PATH", viewer + ":" + path);
			Environment.SetEnvironmentVariable("HELP_VIEWER_LOG", log);
			LauncherForm form = Start(Cancel);
			try
			{
				Click(form, "menuItem3_Click");
				// The viewer runs as its own process; wait up to 10 s (100 × 100 ms) for it to
				// write.
				for (int i = 0; i < 100 && new FileInfo(log).Length == 0; i++)
				{
					Thread.Sleep(100);
				}
				Assert.Equal("file:///Windows/shield.htm#Main_Contents\n", File.ReadAllText(log));
				Assert.True(form.Visible);
			}
			finally
			{
				// Restored in finally so a failure does not leave the stub on PATH for later
				// tests.
				Environment.SetEnvironmentVariable("PATH", path);
				Environment.SetEnvironmentVariable("HELP_VIEWER_LOG", null);
				File.Delete(log);
				form.Close();
			}
		}

		[Fact]
		public void CheckForUpdatesShowsTheServersAnswer()
		{
			LauncherForm form = Start(Cancel);
			MenuItem settings = Ui.Field<MenuItem>(form, "menuItem5");
			// The job is over once m_updateSettings is null again.
			Func<bool> finished = delegate { return Ui.Field<UpdateResult>(form, "m_updateSettings") == null; };
			using (new Server(Port))
			{
				Ui.Run(delegate { Click(form, "menuItem4_Click"); });
				Assert.Equal(new[] { t.Get("XLupdateerror") + ": " + t.Get("XLcouldnotcheckf") + "\r\nhandset not registered" }, Ui.Shown.ToArray());

				// the update fails; the licence check after it offers registration, then the reason is
				// shown, both by the launcher's thread
				bool elsewhere = false;
				// Wraps an answer and records whether its window came on another thread than the
				// test's.
				Func<Func<Form, bool>, Func<Form, bool>> here = a => f => { elsewhere |= f.InvokeRequired; return a(f); };
				// Cancel answers the registration offer, OK the error that follows.
				Ui.RunUntil(delegate { settings.PerformClick(); }, finished, here(Cancel), here(Ui.Reply(DialogResult.OK)));
				Assert.Equal(2, Ui.Shown.Count);
				Assert.False(elsewhere);
				Assert.Equal(t.Get("XLupdateerror") + ": " + t.Get("XLthefollowinger2") + " handset not registered\r\n\r\n" + t.Get("XLpleasetryagain"), Ui.Shown[1]);
				Assert.Contains("Update Error\thandset not registered", ErrorLog());

			}
			using (new SlowServer(Port + 10))
			{
				// a second click while it runs cancels it
				string during = null;
				// The item's text is read between the two clicks, while the update runs.
				Ui.RunUntil(delegate { settings.PerformClick(); during = settings.Text; settings.PerformClick(); }, finished, Cancel);
				Assert.Equal(t.Get("XLcancelupdatese"), during);
				Assert.Contains("Update Cancelled", Ui.Shown[1]);
				Assert.Equal(t.Get("XLsettingsanddat"), settings.Text);
			}
			form.Close();
		}

		[Fact]
		public void ApplicationSettingsAreSavedToTheProfile()
		{
			// Values other than the later choice, so the screen's reading and the save can both be
			// seen.
			profile.UpdatePeriodHours = 48;
			profile.AllowRoamingData = true;
			LauncherForm form = Start(Cancel);
			int shownHours = 0;
			bool shownRoaming = false;
			Ui.Run(delegate { Click(form, "mnuMenu_AppSettings_Click"); }, Ui.With(delegate(Form f)
			{
				ComboBox box = Ui.Field<ComboBox>(f, "periodBox");
				shownHours = ((TimePeriod)box.SelectedItem).Hours;
				CheckBox check = Ui.Field<CheckBox>(f, "checkBox1");
				shownRoaming = check.Checked;
				// Index 5 of the period list is 168 hours.
				box.SelectedIndex = 5;
				// A click toggles the box, so roaming goes from on to off.
				Ui.Call(check, "OnClick", EventArgs.Empty);
				Click(f, "menuItem1_Click");
			}));
			Assert.Equal(48, shownHours);
			Assert.True(shownRoaming);
			Assert.Equal(168, profile.UpdatePeriodHours);
			Assert.False(profile.AllowRoamingData);

			// the next open reads them back
			Ui.Run(delegate { Click(form, "mnuMenu_AppSettings_Click"); }, Ui.With(delegate(Form f)
			{
				shownHours = ((TimePeriod)Ui.Field<ComboBox>(f, "periodBox").SelectedItem).Hours;
				shownRoaming = Ui.Field<CheckBox>(f, "checkBox1").Checked;
				// Closes without saving; the launcher must be enabled again afterwards.
				Click(f, "menuItem2_Click");
			}));
			Assert.Equal(168, shownHours);
			Assert.False(shownRoaming);
			Assert.True(form.Enabled);

			// the closed screen no longer listens for profile reloads
			Assert.DoesNotContain(Ui.Field<EventHandler>(profile, "ProfileReloaded").GetInvocationList(), d => d.Target is AppSettings);
			form.Close();
		}

		[Fact]
		public void ModulesAreListedAndStartedOnlyBehindTheLicence()
		{
			// not licensed: the list stays empty, and a click offers registration
			LauncherForm form = Start(Cancel);
			LauncherControl launcher = Ui.Field<LauncherControl>(form, "launcher1");
			Assert.Empty(Ui.Field<ListView>(launcher, "listSecurityShield").Items);
			bool dialog = false;
			Ui.Run(delegate { Click(launcher, "listSecurityShield_ItemActivate"); },
				Ui.Reply(DialogResult.Yes), Ui.With(delegate(Form f) { dialog = f is EnterpriseRegistration; f.Close(); }));
			Assert.StartsWith("Not Registered: ", Ui.Shown[0]);
			Assert.True(dialog);
			form.Close();

			// what the list calls for a licensed device
			ModuleLoader loader = new ModuleLoader();
			Assert.True(loader.FindModules());
			Assert.Contains("brmodule", loader.GetFoundModules());
			Assert.Equal("Backup and Restore", ModuleLoader.GetDescriptiveName("brmodule"));
			Assert.Equal(32, loader.GetBitmap("brmodule").Width);
			string shown = null;
			bool started = false;
			// Found names are lower case; StartForm takes the mixed-case name as well.
			Ui.Run(delegate { started = loader.StartForm("BRModule"); },
				Ui.With(delegate(Form f) { shown = f.GetType().FullName; f.Close(); }));
			Assert.True(started);
			Assert.Equal("SoldeRia.BR.BRGUI", shown);
		}
	}
}
