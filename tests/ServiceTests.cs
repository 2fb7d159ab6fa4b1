using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ExtensionAPI;
using Microsoft.Win32;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;
using SoldeRia;
using SoldeRia.AV;
using SoldeRia.BR;
using SoldeRia.CustomControls;
using SoldeRia.FW;
using SoldeRia.PG;
using SoldeRia.SecurityShield;
using SoldeRia.SecurityShield.TAPI;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The background service with the real modules of bin/ as it finds and starts them. Each test
	/// has its own folder as the phone's root and storage cards, and puts back the data files,
	/// registry values and profile it changes.
	/// </summary>
	public class ServiceTests : IDisposable
	{
		private const int TestPort = 11457;
		// Test.Worm for the engine stand-in: "AVTE", any run of bytes, "SIGN"
		private const string Infected = "head AVTE middle SIGN tail";
		private const string Spammer = "5550107777", Texter = "5550108888";
		private static readonly string App = Utility.GetAppDir();
		private static readonly string Db = Path.Combine(App, "viruses.db");
		private static readonly string FwState = Path.Combine(App, "fwctrl.state");
		private static readonly string FwLog = Path.Combine(App, "logs", "firewall.log");
		private static readonly string[] KeptFiles = { "profile.dat", "viruses.db", "q.dat", "pg.dat", "fwctrl.state",
			"logs/antivirus.log", "logs/antispam.log", "logs/firewall.log" };
		private static readonly string[] KeptValues = { "Syncval", "FWState", "Scode", "IgnoreCallFiltering" };

		private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();
		private readonly List<ModuleLoaderService> services = new List<ModuleLoaderService>();
		// the phone's root (watched while file scanning is on) and, beside it, the storage cards
		private readonly string root = Path.Combine(Path.GetTempPath(), "servicetests-" + Guid.NewGuid().ToString("N"), "root");
		private readonly string previousRoot = Environment.GetEnvironmentVariable("SHIELD_ROOT");
		private readonly string previousCards = Environment.GetEnvironmentVariable("SHIELD_CARDS");

		public ServiceTests()
		{
			Profile.ForgetClosedForms();
			DeleteValue("License");
			foreach (string path in Array.ConvertAll(KeptFiles, name => Path.Combine(App, name)))
				files[path] = File.Exists(path) ? File.ReadAllBytes(path) : null;
			using (RegistryKey key = Key())
				foreach (string name in KeptValues)
					values[name] = key.GetValue(name);
			ClearFilters();
			Directory.CreateDirectory(Path.Combine(root, "..", "cards", "card1"));
			Directory.CreateDirectory(root);
			Environment.SetEnvironmentVariable("SHIELD_ROOT", root);
			Environment.SetEnvironmentVariable("SHIELD_CARDS", Path.Combine(root, "..", "cards"));
		}

		public void Dispose()
		{
			foreach (ModuleLoaderService service in services)
			{
				// every filter, watcher and timer of the test's services off, a paused card scan let go
				service.Dispatch(Commands.RevokeLicense);
				service.Dispatch(Commands.ResumeScanning);
				Scheduler.GetInstance().TimerHit -= service.Dispatch;
			}
			// no settings polling left from a start or a profile reload
			Scheduler.GetInstance().UnregisterRecurringEvent(Commands.sh_get_settings, true);
			ClearFilters();
			foreach (QuarantinedFile qf in Quarantine.GetQuarantineList())
				if (qf.OriginalFilePath.StartsWith(root))
					Quarantine.DeleteFromQuarantine(qf.ID);
			foreach (KeyValuePair<string, byte[]> file in files)
			{
				if (file.Value == null)
					File.Delete(file.Key);
				else
					File.WriteAllBytes(file.Key, file.Value);
			}
			using (RegistryKey key = Key())
			{
				foreach (KeyValuePair<string, object> value in values)
				{
					if (value.Value == null)
						key.DeleteValue(value.Key, false);
					else
						key.SetValue(value.Key, value.Value);
				}
			}
			Profile.ForgetClosedForms();
			ProfileManager.GetProfile().LoadProfileFromFile();
			ForgetPort();
			Environment.SetEnvironmentVariable("SHIELD_ROOT", previousRoot);
			Environment.SetEnvironmentVariable("SHIELD_CARDS", previousCards);
			Directory.Delete(Path.GetDirectoryName(root), true);
		}

		// The blocking lists are singletons shared with the PG tests: emptied.
		private static void ClearFilters()
		{
			CallFilter.GetInstance().ClearList();
			MessageFilter.GetInstance().ClearList();
		}

		// ControllerClient keeps the port it used last: it reads registry Syncval again.
		private static void ForgetPort()
		{
			object socket = Ui.Field<object>(ControllerClient.GetController(), "socket");
			socket.GetType().GetField("knownPort", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(socket, 0);
		}

		private static RegistryKey Key()
		{
			return Registry.CurrentUser.CreateSubKey(@"Software\SoldeRia\SecurityShield");
		}

		private static void DeleteValue(string name)
		{
			using (RegistryKey key = Key())
				key.DeleteValue(name, false);
		}

		private static void SetProfile(string field, object value)
		{
			object settings = Ui.Field<object>(ProfileManager.GetProfile(), "m_settings");
			settings.GetType().GetField(field).SetValue(settings, value);
		}

		private static void SaveProfile()
		{
			ProfileManager pm = ProfileManager.GetProfile();
			pm.FileScanning = pm.FileScanning;
		}

		// A service as Main makes it (not started), with a profile that allows every module and turns on
		// file scanning, call and message blocking and the high firewall; no virus database, no block
		// list, and a firewall left running (High) from before.
		private ModuleLoaderService NewService(out ModuleLoader loader)
		{
			foreach (string field in new[] { "m_avEnabled", "m_fwEnabled", "m_pgEnabled", "m_brEnabled", "m_fileScanning", "m_callBlock", "m_messageBlock" })
				SetProfile(field, true);
			foreach (string field in new[] { "m_scEnabled", "m_cardScanning", "m_shortcodeBlock" })
				SetProfile(field, false);
			SetProfile("m_firewallLevel", (ushort)FirewallLevels.High);
			SaveProfile();
			File.Delete(Db);
			File.Delete(FileManagement.GetAbsolutePath("pg.dat"));
			FirewallOn();
			ModuleLoaderService service = new ModuleLoaderService();
			services.Add(service);
			loader = Ui.Field<ModuleLoader>(service, "m_loader");
			return service;
		}

		private static void FirewallOn()
		{
			File.WriteAllText(FwState, "enabled=1\ndefault=block\n");
			Utility.SetRegistryValue("FWState", (int)FirewallLevels.High);
			File.Delete(FwLog);
		}

		// The driver's switch as the stand-in keeps it, the level stored, and whether the change to Off
		// was logged.
		private static string Firewall()
		{
			bool logged = File.Exists(FwLog) && File.ReadAllText(FwLog).Contains("Mode changed to Off");
			return File.ReadAllText(FwState).Split('\n')[0] + " FWState=" + Utility.GetRegistryValue("FWState", -1) + (logged ? " logged" : "");
		}

		private static void WriteDb()
		{
			File.WriteAllText(Db, Utility.Encrypt("7:Test.Worm=41565445*5349474e;\r\n"));
		}

		private string Plant(string relative)
		{
			string path = Path.Combine(root, relative);
			File.WriteAllText(path, Infected);
			return path;
		}

		// Scans the file with the service's AV module and waits for the end: true when the file is still
		// there (not found infected, so not quarantined).
		private static bool Survives(ModuleLoader loader, string file)
		{
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				loader.ScanWithFeedback(7, file, (id, path, finished, percent) => { if (finished) done.Set(); });
				Assert.True(done.WaitOne(10000));
			}
			return File.Exists(file);
		}

		private static void SaveList(params string[] numbers)
		{
			NumberItem.SaveLists(Array.ConvertAll(numbers, n => new NumberItem((ushort)(Array.IndexOf(numbers, n) + 1), n, n, true, true, false)));
		}

		// True when the SMS from the number is deleted by the blocking.
		private static bool Blocked(string from)
		{
			return MessageInterceptor.DeliverSms(new SmsMessage { From = new Recipient("+1" + from), Body = "Win a prize" });
		}

		private static bool WaitFor(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!done() && DateTime.Now < end)
				Thread.Sleep(50);
			return done();
		}

		// The launcher's call, on a thread of its own: ControllerClient waits for the service's close
		// without a time limit.
		private static T Launcher<T>(Func<T> call)
		{
			T result = default(T);
			Thread thread = new Thread(() => result = call());
			thread.IsBackground = true;
			thread.Start();
			Assert.True(thread.Join(10000));
			return result;
		}

		private static string ErrorLog()
		{
			string path = FileManagement.GetAbsolutePath(@"logs\error.log");
			return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
		}

		[Fact]
		public void ServiceStartsStoresItsPortAndAnswersTheLauncher()
		{
			DeleteValue("Syncval");
			Assert.Equal(11100, ModuleLoaderService.GetPort());
			Assert.Equal(11100, Utility.GetRegistryValue("Syncval", 0));
			Utility.SetRegistryValue("Syncval", TestPort);

			// The recurring settings update comes from the profile: 0 hours is never.
			Scheduler scheduler = Scheduler.GetInstance();
			ProfileManager pm = ProfileManager.GetProfile();
			ModuleLoader loader;
			ModuleLoaderService service = NewService(out loader);
			pm.UpdatePeriodHours = 0;
			ModuleLoader other;
			NewService(out other).Start();
			Assert.Throws<TimerNotSetException>(() => scheduler.GetRecurringEventPeriod(Commands.sh_get_settings));
			pm.UpdatePeriodHours = 3;
			service.Start();
			Assert.Equal(TimeSpan.FromHours(3), scheduler.GetRecurringEventPeriod(Commands.sh_get_settings));
			service.Listen(ModuleLoaderService.GetPort());
			ControllerClient cc = ControllerClient.GetController();
			ForgetPort();

			// status: started without licence, no module runs
			Assert.Equal(new[] { (int)Errors.FeatureOff, (int)Errors.FeatureOff }, Launcher(() => new[] { cc.GetStatus(Filters.AntiVirus), cc.GetStatus(Filters.Calls) }));

			// behind the check: the states of the modules' filters
			SetProfile("m_messageBlock", false);
			service.LoadModules();
			Assert.Equal(new[] { 1, 1, 0 }, Launcher(() => new[] { cc.GetStatus(Filters.AntiVirus), cc.GetStatus(Filters.Calls), cc.GetStatus(Filters.Messages) }));

			// com: the reply closes the connection before the command runs: with the engine busy
			// (its lock held) the AV screen's Reinit is answered, and the database loads after.
			WriteDb();
			object engine = typeof(AVCore).GetField("engineLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			lock (engine)
			{
				Assert.True(Launcher(() => cc.SendCommand(Commands.Reinit)));
			}
			string probe = Plant("probe.exe");
			Assert.True(WaitFor(() => !Survives(loader, probe)));

			// restore: the file the AV screen puts back is left alone by the service's scans (and
			// its watcher) for a few minutes
			string restored = Path.Combine(root, "restored file.exe");
			Assert.True(Launcher(() => cc.SendFilePath(restored)));
			File.WriteAllText(restored, Infected);
			Assert.True(Survives(loader, restored));
			Dictionary<string, DateTime> exclusions = (Dictionary<string, DateTime>)typeof(Quarantine)
				.GetField("m_exclusions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.InRange(exclusions[restored], DateTime.Now.AddMinutes(4), DateTime.Now.AddMinutes(6));

			// Every connection is closed after its reply.
			using (TcpClient raw = new TcpClient("127.0.0.1", TestPort))
			{
				raw.ReceiveTimeout = 5000;
				byte[] msg = Encoding.ASCII.GetBytes("status:" + (int)Filters.Calls + "<EOF>");
				raw.GetStream().Write(msg, 0, msg.Length);
				Assert.Equal("1", new StreamReader(raw.GetStream(), Encoding.ASCII).ReadToEnd());
			}
		}

		[Fact]
		public void ModulesStartOnlyWithAValidLicence()
		{
			ModuleLoader loader;
			ModuleLoaderService service = NewService(out loader);
			SaveList(Spammer);
			string logged = ErrorLog();
			foreach (Commands command in new Commands[] { Commands.Init, Commands.sh_reload_modules })
			{
				service.Dispatch(command);
				Assert.Equal(0, loader.LoadedModules);
			}
			Assert.Contains("Modules not started, licence: ", ErrorLog().Substring(logged.Length));
			Assert.False(Blocked(Spammer));
			Assert.Equal("enabled=1 FWState=2", Firewall());

			// behind the check: the modules found are started (there is no SC module file), and the
			// profile applied to them
			service.LoadModules();
			AVModule av = Assert.IsType<AVModule>(loader.GetModule("AVModule"));
			PGModule pg = Assert.IsType<PGModule>(loader.GetModule("PGModule"));
			Assert.IsType<FWModule>(loader.GetModule("FWModule"));
			Assert.IsType<BRModule>(loader.GetModule("BRModule"));
			Assert.Null(loader.GetModule("SCModule"));
			Assert.True(av.ScanFiles);
			Assert.False(av.ScanCards);
			Assert.True(pg.CallBlock && pg.MessageBlock);
			Assert.False(pg.ShortcodeBlock);
			Assert.Equal(0, Utility.GetRegistryValue("Scode", -1));
			Assert.True(Blocked(Spammer));
			// unlicensed, the firewall module turns the driver off whatever the profile's level
			Assert.Equal("enabled=0 FWState=0 logged", Firewall());

			// a start without licence stops what runs
			FirewallOn();
			service.Dispatch(Commands.Init);
			Assert.False(av.ScanFiles || pg.CallBlock || pg.MessageBlock);
			Assert.False(Blocked(Spammer));
			Assert.Equal("enabled=0 FWState=0 logged", Firewall());
		}

		[Fact]
		public void AntivirusCommandsReachTheModule()
		{
			ModuleLoader loader;
			ModuleLoaderService service = NewService(out loader);
			service.LoadModules();
			string probe = Plant("probe.exe");
			Assert.True(Survives(loader, probe));

			// ReloadAVDatabase, Reinit: the engine takes viruses.db as it is now
			WriteDb();
			service.Dispatch(Commands.ReloadAVDatabase);
			Assert.False(Survives(loader, probe));

			// PauseScanning holds the storage card scans until ResumeScanning
			string onCard = Plant(Path.Combine("..", "cards", "card1", "game.exe"));
			service.Dispatch(Commands.PauseScanning);
			loader.ScanCards();
			Thread.Sleep(500);
			Assert.True(File.Exists(onCard));
			service.Dispatch(Commands.ResumeScanning);
			Assert.True(WaitFor(() => !File.Exists(onCard)));

			File.Delete(Db);
			service.Dispatch(Commands.Reinit);
			probe = Plant("probe.exe");
			Assert.True(Survives(loader, probe));
		}

		[Fact]
		public void FilterFirewallAndLicenceCommandsReachTheirModules()
		{
			ModuleLoader loader;
			ModuleLoaderService service = NewService(out loader);
			service.LoadModules();
			Assert.False(Blocked(Spammer));

			// ReloadFilterLists, PassPGEvent: the PG module takes pg.dat as it is now
			SaveList(Spammer);
			service.Dispatch(Commands.ReloadFilterLists);
			Assert.True(Blocked(Spammer));
			Assert.False(Blocked(Texter));
			SaveList(Spammer, Texter);
			service.Dispatch(Commands.PassPGEvent);
			Assert.True(Blocked(Texter));

			// SetFireWall: applied again, so without licence the driver goes off
			FirewallOn();
			service.Dispatch(Commands.SetFireWall);
			Assert.Equal("enabled=0 FWState=0 logged", Firewall());

			// RevokeLicense: every filter off
			FirewallOn();
			Utility.SetRegistryValue("Scode", 42);
			service.Dispatch(Commands.RevokeLicense);
			Assert.Equal(0, loader.GetFileScanningStatus());
			PGModule pg = (PGModule)loader.GetModule("PGModule");
			Assert.False(pg.CallBlock || pg.MessageBlock || pg.ShortcodeBlock);
			Assert.Equal(0, Utility.GetRegistryValue("Scode", -1));
			Assert.False(Blocked(Spammer));
			Assert.Equal("enabled=0 FWState=0 logged", Firewall());
		}

		[Fact]
		public void ProfileCommandsReloadTheProfileAndOthersDoNothingWithoutLicence()
		{
			ModuleLoader loader;
			ModuleLoaderService service = NewService(out loader);
			service.LoadModules();
			PGModule pg = (PGModule)loader.GetModule("PGModule");
			// the file says no call blocking, the profile in memory still does
			SetProfile("m_callBlock", false);
			SaveProfile();
			SetProfile("m_callBlock", true);
			ProfileManager pm = ProfileManager.GetProfile();
			int reloads = 0;
			pm.ProfileReloaded += delegate { reloads++; };
			string logged = ErrorLog();
			foreach (Commands command in new Commands[] { Commands.ReloadProfileFromFile, Commands.sh_reload_profile,
				Commands.sh_get_profile, Commands.refreshProfile, Commands.ReloadSettings,
				Commands.doNothing, Commands.CaptureGPS, Commands.ResetSD })
			{
				service.Dispatch(command);
			}
			Assert.Equal(5, reloads);
			Assert.False(pm.CallBlocking);
			// nothing applied to the modules
			Assert.True(pg.CallBlock && pg.MessageBlock);
			Assert.Equal(1, loader.GetFileScanningStatus());
			foreach (Commands command in new Commands[] { Commands.doNothing, Commands.CaptureGPS, Commands.ResetSD })
				Assert.Contains("Command not served: " + command, ErrorLog().Substring(logged.Length));
		}

		[Fact]
		public void ProfileReloadFollowsANewUpdatePeriod()
		{
			Scheduler scheduler = Scheduler.GetInstance();
			ProfileManager pm = ProfileManager.GetProfile();
			pm.UpdatePeriodHours = 24;
			ModuleLoader loader;
			ModuleLoaderService service = NewService(out loader);
			service.Start();

			// Application Settings saves a new period, then has the service reload the profile.
			pm.UpdatePeriodHours = 12;
			service.Dispatch(Commands.sh_get_profile);
			Dictionary<Commands, TimeSpan> recurring = Ui.Field<Dictionary<Commands, TimeSpan>>(scheduler, "m_recurring");
			Assert.Equal(new Dictionary<Commands, TimeSpan> { { Commands.sh_get_settings, TimeSpan.FromHours(12) } }, recurring);
			Assert.InRange(Ui.Field<Dictionary<Commands, DateTime>>(scheduler, "m_events")[Commands.sh_get_settings],
				DateTime.Now.AddHours(11.9), DateTime.Now.AddHours(12));

			// Never: no more polling
			pm.UpdatePeriodHours = 0;
			service.Dispatch(Commands.sh_get_profile);
			Assert.Empty(recurring);
			Assert.False(scheduler.IsEnqueued(Commands.sh_get_settings));
		}

		[Fact]
		public void SettingsCommandAsksTheServer()
		{
			SetProfile("m_soapUrl", "");
			string logged = ErrorLog();
			using (new Server(8457))
			{
				new ModuleLoaderService().Dispatch(Commands.sh_get_settings);
				Assert.True(WaitFor(() => ErrorLog().Substring(logged.Length).Contains("sh_get_settings\thandset not registered")), ErrorLog().Substring(logged.Length));
			}
		}

		[Fact]
		public void SchedulerFiresCommandsAtTheirTimes()
		{
			Scheduler scheduler = Scheduler.GetInstance();
			List<KeyValuePair<Commands, DateTime>> hits = new List<KeyValuePair<Commands, DateTime>>();
			CommandDelegate hit = delegate(Commands c) { lock (hits) hits.Add(new KeyValuePair<Commands, DateTime>(c, DateTime.Now)); };
			Func<Commands, List<DateTime>> times = delegate(Commands c)
			{
				lock (hits) return hits.FindAll(h => h.Key == c).ConvertAll(h => h.Value);
			};
			scheduler.TimerHit += hit;
			try
			{
				DateTime start = DateTime.Now;
				Assert.True(scheduler.RegisterRecurringEvent(TimeSpan.FromMilliseconds(200), Commands.ReloadFilterLists));
				Assert.True(scheduler.Enqueue(TimeSpan.FromMilliseconds(500), Commands.Reinit));
				Assert.True(scheduler.Enqueue(TimeSpan.FromMilliseconds(100), Commands.doNothing));
				Thread.Sleep(1100);
				Assert.True(scheduler.UnregisterRecurringEvent(Commands.ReloadFilterLists, true));
				int recurring = times(Commands.ReloadFilterLists).Count;
				Thread.Sleep(500);

				List<DateTime> once = times(Commands.Reinit);
				Assert.Single(once);
				Assert.InRange(once[0], start.AddMilliseconds(480), start.AddMilliseconds(900));
				Assert.InRange(recurring, 3, 6);
				Assert.True(times(Commands.ReloadFilterLists)[0] >= start.AddMilliseconds(180));
				Assert.Equal(recurring, times(Commands.ReloadFilterLists).Count);
				Assert.Empty(times(Commands.doNothing));
				Assert.Equal(0, scheduler.QueuedCommands);

				// ResumeScheduledCommand: QuickTimerCheck runs the next event that fell due while
				// the device slept.
				scheduler.Enqueue(TimeSpan.FromHours(1), Commands.SetFireWall);
				Ui.Field<Dictionary<Commands, DateTime>>(scheduler, "m_events")[Commands.SetFireWall] = DateTime.Now.AddSeconds(-1);
				new ModuleLoaderService().Dispatch(Commands.ResumeScheduledCommand);
				Assert.Single(times(Commands.SetFireWall));
				Assert.False(scheduler.IsEnqueued(Commands.SetFireWall));

				// A recurring command found overdue there runs and is queued again one period on.
				Dictionary<Commands, DateTime> events = Ui.Field<Dictionary<Commands, DateTime>>(scheduler, "m_events");
				scheduler.RegisterRecurringEvent(TimeSpan.FromHours(1), Commands.SetFireWall);
				events[Commands.SetFireWall] = DateTime.Now.AddSeconds(-1);
				new ModuleLoaderService().Dispatch(Commands.ResumeScheduledCommand);
				Assert.Equal(2, times(Commands.SetFireWall).Count);
				Assert.True(scheduler.IsEnqueued(Commands.SetFireWall));
				Assert.InRange(events[Commands.SetFireWall], DateTime.Now.AddMinutes(59), DateTime.Now.AddHours(1));
				scheduler.UnregisterRecurringEvent(Commands.SetFireWall, true);

				// An event 30 days ahead stays queued when the timer's longest wait, 21 days, ends.
				scheduler.Enqueue(TimeSpan.FromDays(30), Commands.Reinit);
				Timer capped = Ui.Field<Timer>(scheduler, "m_timer");
				capped.Change(0, -1);
				WaitFor(() => times(Commands.Reinit).Count > 1 || Ui.Field<Timer>(scheduler, "m_timer") != capped);
				Assert.Single(times(Commands.Reinit));
				Assert.True(scheduler.IsEnqueued(Commands.Reinit));
			}
			finally
			{
				scheduler.TimerHit -= hit;
				scheduler.UnregisterRecurringEvent(Commands.ReloadFilterLists, true);
				scheduler.UnregisterRecurringEvent(Commands.SetFireWall, true);
				scheduler.UnregisterRecurringEvent(Commands.Reinit, true);
			}

			// The wake-up time handed to the device: file time to local file time to SYSTEMTIME.
			DateTime when = new DateTime(2028, 2, 29, 13, 45, 30, 250, DateTimeKind.Local);
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
			object[] local = { when.ToFileTime(), 0L };
			typeof(Scheduler).GetMethod("FileTimeToLocalFileTime", flags).Invoke(null, local);
			Type systemTime = typeof(Scheduler).GetNestedType("SYSTEMTIME", BindingFlags.NonPublic);
			object[] converted = { local[1], Activator.CreateInstance(systemTime) };
			Assert.True((bool)typeof(Scheduler).GetMethod("FileTimeToSystemTime", flags).Invoke(null, converted));
			Func<string, int> part = name => (ushort)systemTime.GetField(name).GetValue(converted[1]);
			Assert.Equal(new int[] { 2028, 2, 29, 13, 45, 30, 250, (int)DayOfWeek.Tuesday },
				new int[] { part("wYear"), part("wMonth"), part("wDay"), part("wHour"), part("wMinute"), part("wSecond"), part("wMilliseconds"), part("wDayOfWeek") });
		}

		[Fact]
		public void SimStatesLeadToTheirCommands()
		{
			ProfileManager pm = ProfileManager.GetProfile();
			List<Commands> sent = new List<Commands>();
			Func<SIMManager> newSim = delegate
			{
				SIMManager s = new SIMManager();
				s.CommandDelegate = delegate(Commands c) { sent.Add(c); };
				return s;
			};
			Func<SIMManager.SimStates, string> process = delegate(SIMManager.SimStates state)
			{
				sent.Clear();
				newSim().ProcessProfile(state);
				return string.Join(",", sent.ConvertAll(c => c.ToString()).ToArray());
			};
			const string standard = "CaptureGPS,SendEmailNow,refreshServerList,refreshProfile,DownloadLogs,SIMChangeStandardRuleChange";
			SetProfile("m_simCheckEnabled", true);
			SetProfile("m_simCheckWipeEnabled", false);
			SetProfile("m_locked", false);
			SetProfile("m_sendLogsEventCount", (ushort)20);
			SetProfile("m_sendLogsTheshold", (ushort)64);
			DeleteValue("PrevImsi");
			try
			{
				// no SIM in the phone, none before: nothing happens
				Assert.Equal(SIMManager.SimStates.NoSim, newSim().GetSimState());
				Assert.Equal("", process(SIMManager.SimStates.NoSim));

				// An unknown line with an IMSI counts as GSM. The first SIM is stored and earlier
				// steps are reversed.
				LineType.SetTestSim(LineType.LineClass.UnknownOrNotPreset, "310150123456789");
				Assert.Equal(SIMManager.SimStates.FirstSim, newSim().GetSimState());
				Assert.Equal("CancelWipe,SIMChangeStandardRuleRevert,ResetPassword,ResumeScheduledCommand", process(SIMManager.SimStates.FirstSim));
				Assert.Equal("310150123456789", Utility.GetRegistryValue("PrevImsi", ""));

				// same SIM: reversed again; a locked device keeps its password
				SetProfile("m_locked", true);
				Assert.Equal(SIMManager.SimStates.SameSim, newSim().GetSimState());
				Assert.Equal("CancelWipe,SIMChangeStandardRuleRevert", process(SIMManager.SimStates.SameSim));

				// another SIM: the standard steps, and the logs go out after every event
				LineType.SetTestSim(LineType.LineClass.GSMLineClass, "310150987654321");
				Assert.Equal(SIMManager.SimStates.SimChanged, newSim().GetSimState());
				Assert.Equal(standard, process(SIMManager.SimStates.SimChanged));
				Assert.Equal(1, pm.SendLogsEventCount);
				Assert.Equal(1, pm.SendLogsFilesizeThresholdKB);

				// SIM taken out
				LineType.SetTestSim(LineType.LineClass.GSMLineClass, "");
				Assert.Equal(SIMManager.SimStates.SimRemoved, newSim().GetSimState());
				Assert.Equal(standard, process(SIMManager.SimStates.SimRemoved));

				// with SIM checks off in the profile a change does nothing; a CDMA line is never compared
				SetProfile("m_simCheckEnabled", false);
				Assert.Equal("", process(SIMManager.SimStates.SimChanged));
				Assert.Equal("", process(SIMManager.SimStates.SimRemoved));
				LineType.SetTestSim(LineType.LineClass.CDMALineClass, "310150987654321");
				Assert.Equal(SIMManager.SimStates.NoSim, newSim().GetSimState());
			}
			finally
			{
				LineType.SetTestSim(LineType.LineClass.UnknownOrNotPreset, "");
				DeleteValue("PrevImsi");
				SetProfile("m_locked", false);
				SetProfile("m_sendLogsEventCount", (ushort)20);
				SetProfile("m_sendLogsTheshold", (ushort)64);
				SaveProfile();
			}
		}
	}
}
