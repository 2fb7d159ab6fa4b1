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
					// The command is read before the reset, so the client's send succeeds and only
					// the wait for the reply can fail.
					s.Receive(new byte[256]);
					// A zero linger timeout makes Close reset the connection instead of closing it
					// normally, so the client's reply read fails rather than seeing a clean end of
					// stream.
					s.LingerState = new LingerOption(true, 0);
					s.Close();
				}, null);
				// This starts as true, so the assertion below passes only if SendCommand actually
				// returned false.
				bool sent = true;
				Thread caller = new Thread(delegate() { sent = ControllerClient.GetController().SendCommand(Commands.SetFireWall); });
				// If SendCommand hangs, a background thread cannot keep the test process alive
				// after the test fails.
				caller.IsBackground = true;
				caller.Start();
				// A hung reply wait shows up as a failed join within 10 s rather than a test that
				// never ends.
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
			// The abort tick must leave the finished update's result alone, so the server's error
			// is still the message.
			Assert.Equal("handset not registered", result.ErrorMessage.Trim());
		}

		[Fact]
		public void AProfileResultAfterAFailedRequestStillEndsTheBatch()
		{
			UpdateResult result = new UpdateResult();
			bool completed = false;
			// Two results are expected; each completion handler counts one down, and the batch
			// ends at zero.
			result.Counter = 2;
			result.FirewallRulesCallback += delegate { throw new WebException("handset not registered"); };
			result.UpdateProfileCompleted += delegate { };
			result.UpdateCompleted += delegate { completed = true; };
			// The firewall callback throws here, yet this result must still count down, or the
			// profile result would leave the counter at 1.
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
					// The second call must return within 3 s while the first message is still
					// open, so queuing must not block on the shown message.
					queued = second.Join(3000);
					// The first message is closed only after the second was queued, which proves
					// the queuing did not wait for it.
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
			// The listener is disposed by now, so with no service the command fails and the status
			// reads as 0.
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
			// Module names are matched without regard to case.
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
				// The constructor is non-public, so reflection is used to build a fresh instance
				// that reads the current UI culture instead of reusing Instance.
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
			// A value without the device part, one for another device, and this device's ID with
			// an empty key must all be rejected.
			foreach (string forged in new[] { "ABCD-1234", "other-device:key", Utility.GetUniqueID() + ":" })
			{
				Utility.SetRegistryValue("License", forged);
				Assert.Equal(LicenseStates.NotRegistered, control.CheckLicense());
				Assert.Equal(LicenseStates.NotRegistered, profile.GetLicenseState());
			}
			// The licence is cleared again so later tests do not start with a forged value.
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
				// The file holding 12 hours is copied before the change to 48 rewrites it.
				File.Copy(FileManagement.GetAbsolutePath("profile.dat"), FileManagement.GetAbsolutePath("profile.saved"), true);
				profile.UpdatePeriodHours = 48;
				File.Copy(FileManagement.GetAbsolutePath("profile.saved"), FileManagement.GetAbsolutePath("profile.dat"), true);
				// Reloading the old copy must restore 12 and raise ProfileReloaded exactly once.
				profile.LoadProfileFromFile();
				Assert.Equal(1, reloaded);
				Assert.Equal(12, profile.UpdatePeriodHours);
				Assert.Equal("user@example.com", profile.Username);
				DateTime scanned = ProfileManager.ConvertStringToDateTime(profile.LastScanned);
				// The scan stamp must be within 2 minutes of now, which allows for clock and test
				// delays.
				Assert.True(Math.Abs((DateTime.Now - scanned).TotalMinutes) < 2);
				// A stamp that was never set converts to DateTime.MinValue.
				Assert.Equal(DateTime.MinValue, ProfileManager.ConvertStringToDateTime(profile.LastAVUpdated));
			}
			finally
			{
				profile.ProfileReloaded -= counter;
				File.Delete(FileManagement.GetAbsolutePath("profile.saved"));
				// The shared profile is reset so other tests do not see this test's values.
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
			// With no server, the connection failure must still end the update with a non-empty
			// error.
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
			// Paths are resolved without regard to case.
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
			// Answering Yes to the delete prompt must remove the log file.
			Ui.Run(delegate { Ui.Call(view, "menuItem2_Click", null, EventArgs.Empty); }, Ui.Reply(DialogResult.Yes));
			Assert.False(File.Exists(FileManagement.GetAbsolutePath(path)));
			view.Dispose();
		}

		[Fact]
		public void XlationLoadsUnderTheInvariantCultureAndNeutralSpanishAndChinese()
		{
			CultureInfo old = Thread.CurrentThread.CurrentUICulture;
			try
			{
				// These cultures have no region, and some are neutral, so the lookup must still
				// fall back to the English set.
				foreach (CultureInfo culture in new[] { CultureInfo.InvariantCulture, new CultureInfo("es"), new CultureInfo("zh") })
				{
					Thread.CurrentThread.CurrentUICulture = culture;
					Xlation xlation = (Xlation)Activator.CreateInstance(typeof(Xlation), true);
					Assert.Equal("Back", xlation.Get("XLback"));
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = old;
			}
		}

		static void Until(Func<bool> done)
		{
			// Polls for at most 500 × 10 ms = 5 s and returns quietly; the assertions that follow
			// decide the outcome.
			for (int i = 0; i < 500 && !done(); i++)
				Thread.Sleep(10);
		}

		[Fact]
		public void VirusQueueKeepsWorkingAfterTwoProcessorsRaceForTheLastDetection()
		{
			VirusDetectionQueue queue = VirusDetectionQueue.GetInstance();
			Mutex mutex = Ui.Field<Mutex>(queue, "vdQueueMutex");
			System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
			ReportVirusDetectionDelegate report = vd => { lock (names) names.Add(vd.VirusName); };
			// The queue is held while two processors start, so that both find its one detection.
			mutex.WaitOne();
			Assert.True(queue.EnqueueDetection(new VirusDetection("/a", "First", "", "2401010000")));
			queue.StartProcessing(report);
			queue.StartProcessing(report);
			// 200 ms gives both processors time to block on the mutex before it is released.
			Thread.Sleep(200);
			mutex.ReleaseMutex();
			Until(() => names.Count == 1);
			// After the race, a new detection must still be processed, so the queue must not be
			// left stuck in its processing state.
			Assert.True(queue.EnqueueDetection(new VirusDetection("/b", "Second", "", "2401010000")));
			queue.StartProcessing(report);
			Until(() => names.Count == 2);
			Assert.Equal(new[] { "First", "Second" }, names);
		}

		[Fact]
		public void VirusQueueKeepsADetectionWhoseReportFailedForTheNextRun()
		{
			VirusDetectionQueue queue = VirusDetectionQueue.GetInstance();
			System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
			ManualResetEvent tried = new ManualResetEvent(false);
			Assert.True(queue.EnqueueDetection(new VirusDetection("/a", "Kept", "", "2401010000")));
			queue.StartProcessing(vd => { tried.Set(); throw new IOException("server unreachable"); });
			Assert.True(tried.WaitOne(5000));
			// The failed run must have ended before the next one starts, so the kept detection is
			// picked up by a new run.
			Until(() => !queue.IsProcessing);
			queue.StartProcessing(vd => { lock (names) names.Add(vd.VirusName); });
			Until(() => names.Count == 1);
			Assert.Equal(new[] { "Kept" }, names);
		}

		[Fact]
		public void RsaPublicKeyOf1024BitsIsDecoded()
		{
			// RSAUtil is a private nested type, so its decoder is reached through reflection.
			MethodInfo decode = typeof(RSAManager).GetNestedType("RSAUtil", BindingFlags.NonPublic).GetMethod("DecodePublicPEMKey");
			System.Security.Cryptography.RSACryptoServiceProvider key = (System.Security.Cryptography.RSACryptoServiceProvider)decode.Invoke(null, new object[] {
				"MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQC7nBLC8E1nO/ibo8GeC15V+8KAc2FK3mf5g0OxYpExi4GMZYJWYgcRAbrJ4dorqeV2plJWAz4QBsjbUtZI2pXTl0P5rH/jVLf4h/xihXiffWLhIuS0XegWJUaaPKlhkP9o6VWiLC2fW69Yvs+s76iMxdY5UfsX0OeCB5VH2FIX5QIDAQAB" });
			Assert.NotNull(key);
			// Passing false exports only the public parameters, the modulus and the exponent.
			System.Security.Cryptography.RSAParameters p = key.ExportParameters(false);
			Assert.Equal("BB9C12C2F04D673BF89BA3C19E0B5E55FBC28073614ADE67F98343B16291318B818C65825662071101BAC9E1DA2BA9E576A65256033E1006C8DB52D648DA95D39743F9AC7FE354B7F887FC6285789F7D62E122E4B45DE81625469A3CA96190FF68E955A22C2D9F5BAF58BECFACEFA88CC5D63951FB17D0E782079547D85217E5",
				BitConverter.ToString(p.Modulus).Replace("-", ""));
			Assert.Equal(new byte[] { 1, 0, 1 }, p.Exponent);
		}
	}
}
