using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ExtensionAPI;
using SoldeRia;
using SoldeRia.CustomControls;
using SoldeRia.Customization;
using SoldeRia.SecurityShield;
using Xunit;

namespace Tests
{
	public class SharedTests
	{
		[Fact]
		public void ACommandWhoseReplyIsCutOffFailsInsteadOfWaitingForever()
		{
			Listener.UsePort();
			TcpListener service = new TcpListener(IPAddress.Loopback, Listener.Port);
			service.Start();
			try
			{
				// the service reads the command, then resets the connection instead of replying
				service.BeginAcceptSocket(delegate(IAsyncResult ar)
				{
					Socket s = service.EndAcceptSocket(ar);
					s.Receive(new byte[256]);
					s.LingerState = new LingerOption(true, 0);
					s.Close();
				}, null);
				bool sent = true;
				Thread caller = new Thread(delegate() { sent = ControllerClient.GetController().SendCommand(Commands.SetFireWall); });
				caller.IsBackground = true;
				caller.Start();
				Assert.True(caller.Join(10000));
				Assert.False(sent);
			}
			finally
			{
				service.Stop();
			}
		}

		[Fact]
		public void CreateProcessTellsWhetherTheProgramStarted()
		{
			Assert.True(AsynchronousClient.CreateProcess("true", "", null));
			Assert.False(AsynchronousClient.CreateProcess("no-such-program.exe", "", null));
		}

		[Fact]
		public void AFinishedSettingsUpdateIsNotAbortedLater()
		{
			ControllerClient control = ControllerClient.GetController();
			UpdateResult result = new UpdateResult();
			ManualResetEvent done = new ManualResetEvent(false);
			result.d_Completed = delegate { done.Set(); };
			using (new Server(8007))
			{
				Assert.True(control.UpdateNow(result));
				Assert.True(done.WaitOne(40000));
			}
			// the 45 s guard ticks after the update has ended
			Ui.Call(control, "TimerTick_Abort", null, EventArgs.Empty);
			Assert.Equal("handset not registered", result.ErrorMessage.Trim());
		}

		[Fact]
		public void AProfileResultAfterAFailedRequestStillEndsTheBatch()
		{
			UpdateResult result = new UpdateResult();
			bool completed = false;
			result.Counter = 2;
			result.FirewallRulesCallback += delegate { throw new WebException("handset not registered"); };
			result.UpdateProfileCompleted += delegate { };
			result.UpdateCompleted += delegate { completed = true; };
			result.FirewallRulesResultCompleted(null);
			result.UpdateProfileFromServerResultCompleted(null);
			Assert.True(completed);
			Assert.Equal(0, result.Counter);
		}

		[Fact]
		public void AMessageQueuedWhileAnotherIsShownDoesNotWaitForIt()
		{
			ICustomization custom = Ui.Field<ICustomization>(ControllerClient.GetController(), "custom");
			int answered = 0;
			DialogResultDelegate count = delegate { Interlocked.Increment(ref answered); };
			bool queued = false;
			// while the first message is up, a second is queued from another thread
			Ui.RunUntil(delegate { custom.MessageHandler("first", "Shared test", MessageBoxButtons.OK, count); },
				delegate { return answered == 2; },
				Ui.With(delegate(Form first)
				{
					Thread second = new Thread(delegate() { custom.MessageHandler("second", "Shared test", MessageBoxButtons.OK, count); });
					second.Start();
					queued = second.Join(3000);
					first.DialogResult = DialogResult.OK;
				}));
			Assert.True(queued);
			Assert.Equal(new[] { "Shared test: first", "Shared test: second" }, Ui.Shown.ToArray());
		}

		[Fact]
		public void TriggerListenerIsDisposedOnShutdown()
		{
			TriggerListener listener = new TriggerListener();
			bool shutdown = false, disposed = false;
			listener.ShutdownReceived += delegate { shutdown = true; };
			listener.Disposed += delegate { disposed = true; };
			listener.OnShutdownReceived(EventArgs.Empty);
			Assert.True(shutdown);
			Assert.True(disposed);
		}

		[Fact]
		public void ControllerClientSendsCommandsStatusAndRestoreToTheService()
		{
			ControllerClient control = ControllerClient.GetController();
			using (Listener service = new Listener())
			{
				service.Reply = "7";
				Assert.True(control.SendCommand(Commands.SetFireWall));
				Assert.Equal(7, control.GetStatus(Filters.Calls));
				Assert.True(control.SendFilePath("/tmp/restored.txt"));
				Assert.Equal(new[] { "com:" + (int)Commands.SetFireWall, "status:" + (int)Filters.Calls, "restore:/tmp/restored.txt" },
					service.Received.ToArray());
			}
			Assert.False(control.SendCommand(Commands.doNothing));
			Assert.Equal(0, control.GetStatus(Filters.AntiVirus));
			Assert.Equal("Security Shield", control.Brand);
		}

		[Fact]
		public void ModuleLoaderFindsModulesReadsTheirNameAndIconAndLeavesUnloadedOnesAlone()
		{
			ModuleLoader loader = new ModuleLoader();
			Assert.True(loader.FindModules());
			Assert.Contains("fwmodule", loader.GetFoundModules());
			Assert.DoesNotContain("scmodule", loader.GetFoundModules());
			Assert.Equal("Firewall", ModuleLoader.GetDescriptiveName("FWModule"));
			Assert.Equal("Firewall", ModuleLoader.GetDescriptiveName("fwmodule"));
			Assert.Equal(32, loader.GetBitmap("pgmodule").Width);
			Assert.Equal(454, ModuleLoader.GetBitmap("CustomizationDll", "454x86_banner.png").Width);
			Assert.False(loader.StartForm("SCModule"));
			loader.ScanFolder("/tmp");
			loader.ReloadPGData();
			Assert.Equal(0, loader.LoadedModules);
			Assert.Equal(0, loader.GetFileScanningStatus());
		}

		[Fact]
		public void XlationGivesEnglishTheDefaultSetUnderAnotherCultureAndEmptyForUnknownKeys()
		{
			Assert.Equal("Back", Xlation.Instance.Get("XLback"));
			Assert.Equal(string.Empty, Xlation.Instance.Get("XLnosuchkey"));
			CultureInfo old = Thread.CurrentThread.CurrentUICulture;
			try
			{
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
				Xlation french = (Xlation)Activator.CreateInstance(typeof(Xlation), true);
				Assert.Equal("Back", french.Get("XLback"));
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = old;
			}
		}

		[Fact]
		public void WithoutAValidLicenceNothingIsLicensed()
		{
			ControllerClient control = ControllerClient.GetController();
			ProfileManager profile = ProfileManager.GetProfile();
			Utility.SetRegistryValue("License", string.Empty);
			Assert.Equal(LicenseStates.Unknown, control.CheckLicense());
			Assert.Equal(LicenseStates.Unknown, profile.GetLicenseState());
			foreach (string forged in new[] { "ABCD-1234", "other-device:key", Utility.GetUniqueID() + ":" })
			{
				Utility.SetRegistryValue("License", forged);
				Assert.Equal(LicenseStates.NotRegistered, control.CheckLicense());
				Assert.Equal(LicenseStates.NotRegistered, profile.GetLicenseState());
			}
			Utility.SetRegistryValue("License", string.Empty);
		}

		[Fact]
		public void ProfileIsSavedReloadedAndStamped()
		{
			ProfileManager profile = ProfileManager.GetProfile();
			Profile.ForgetClosedForms();
			int reloaded = 0;
			EventHandler counter = delegate { reloaded++; };
			profile.ProfileReloaded += counter;
			try
			{
				profile.UpdatePeriodHours = 12;
				profile.Username = "user@example.com";
				profile.SetLastValue(LastUpdateTypes.Scanned);
				File.Copy(FileManagement.GetAbsolutePath("profile.dat"), FileManagement.GetAbsolutePath("profile.saved"), true);
				profile.UpdatePeriodHours = 48;
				File.Copy(FileManagement.GetAbsolutePath("profile.saved"), FileManagement.GetAbsolutePath("profile.dat"), true);
				profile.LoadProfileFromFile();
				Assert.Equal(1, reloaded);
				Assert.Equal(12, profile.UpdatePeriodHours);
				Assert.Equal("user@example.com", profile.Username);
				DateTime scanned = ProfileManager.ConvertStringToDateTime(profile.LastScanned);
				Assert.True(Math.Abs((DateTime.Now - scanned).TotalMinutes) < 2);
				Assert.Equal(DateTime.MinValue, ProfileManager.ConvertStringToDateTime(profile.LastAVUpdated));
			}
			finally
			{
				profile.ProfileReloaded -= counter;
				File.Delete(FileManagement.GetAbsolutePath("profile.saved"));
				profile.UpdatePeriodHours = 24;
				profile.Username = string.Empty;
			}
		}

		[Fact]
		public void SettingsUpdateEndsWithTheServersErrorOrTheConnectionError()
		{
			ProfileManager profile = ProfileManager.GetProfile();
			using (new Server(8007))
			{
				UpdateResult refused = Update(profile);
				Assert.False(refused.success);
				Assert.Contains("handset not registered", refused.ErrorMessage);
			}
			UpdateResult unreachable = Update(profile);
			Assert.False(unreachable.success);
			Assert.NotEqual(string.Empty, unreachable.ErrorMessage);
		}

		private static UpdateResult Update(ProfileManager profile)
		{
			UpdateResult result = new UpdateResult();
			ManualResetEvent done = new ManualResetEvent(false);
			result.UpdateCompleted += delegate { done.Set(); };
			profile.GetUpdateAllSettings(result);
			Assert.True(done.WaitOne(40000));
			return result;
		}

		[Fact]
		public void FilesAreReadWrittenAppendedAndLogged()
		{
			string path = @"logs\shared-test.log";
			Assert.True(FileManagement.SaveFile(path, "first\r\n", FileMode.Create));
			Assert.True(FileManagement.SaveFile(path, "second\r\n", FileMode.Append));
			StringBuilder text = new StringBuilder();
			Assert.True(FileManagement.ReadFile(path, ref text));
			Assert.Equal("first\r\nsecond\r\n", text.ToString());
			StringBuilder again = new StringBuilder();
			Assert.True(FileManagement.ReadFile(@"logs\Shared-Test.LOG", ref again));
			Assert.Equal(text.ToString(), again.ToString());
			byte[] missing = null;
			Assert.False(FileManagement.ReadFile("no-such-file", ref missing));
			Assert.Equal(1, FileManagement.Log("Shared test", "a logged line"));
			Assert.Contains("Shared test\ta logged line", File.ReadAllText(FileManagement.GetAbsolutePath(@"logs\error.log")));

			LogView view = new LogView("shared-test.log");
			ListView lines = Ui.Field<ListView>(view, "userListBox1");
			Assert.Equal(new[] { "first", "second" }, new[] { lines.Items[0].Text, lines.Items[1].Text });
			Assert.Equal(2, lines.Items.Count);
			// laid out on opening: the list below the title, as wide as the window
			view.Show();
			Label title = Ui.Field<Label>(view, "labelTitle");
			Assert.Equal(new Rectangle(0, title.Bottom, view.ClientSize.Width, view.ClientSize.Height - title.Bottom), lines.Bounds);
			Ui.Run(delegate { Ui.Call(view, "menuItem2_Click", null, EventArgs.Empty); }, Ui.Reply(DialogResult.Yes));
			Assert.False(File.Exists(FileManagement.GetAbsolutePath(path)));
			view.Dispose();
		}
	}
}
