using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ExtensionAPI;
using Microsoft.Win32;
using Shared;
using SoldeRia;
using SoldeRia.SecurityShield;
using SoldeRia.SecurityShield.TAPI;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The calls the module stand-ins got, in order, joined by ",".
	/// </summary>
	class CallLog
	{
		private readonly List<string> calls = new List<string>();
		public void Add(string call) { lock (calls) calls.Add(call); }
		public void Clear() { lock (calls) calls.Clear(); }
		public string Text { get { lock (calls) return string.Join(",", calls.ToArray()); } }
	}

	// Test stand-ins for the AV, PG and FW modules (their own issues build the real ones): they
	// record what the service calls.
	class StandInAV : IAVModule, ICommandPasser
	{
		private readonly CallLog log;
		private bool files = true, cards = true;
		public DateTime Expiration;
		/// <summary>When set, ReinitDB waits for it and then sends PauseScanning back through ControllerClient.</summary>
		public ManualResetEvent SendBack;
		public StandInAV(CallLog log) { this.log = log; }
		public bool ScanFiles { get { return files; } set { files = value; log.Add("ScanFiles " + value); } }
		public bool ScanCards { get { return cards; } set { cards = value; log.Add("ScanCards " + value); } }
		public void ReinitDB()
		{
			log.Add("ReinitDB");
			if (SendBack != null && SendBack.WaitOne(5000))
				ControllerClient.GetController().SendCommand(Commands.PauseScanning);
		}
		public void PauseCardScans(bool pause) { log.Add("PauseCardScans " + pause); }
		public void AddTemporaryScanningExclusion(string filename, DateTime expiration) { log.Add("Exclude " + filename); Expiration = expiration; }
		public void ScanDirectory(string path) { }
		public void ScanFile(string path) { }
		public void ScanStorageCards() { }
		public string Name { get { return "AV stand-in"; } }
		public void StartScan(int id, string path, ScanEventCallback sec) { }
		public void CancelScan(int id) { }
		public int GetActiveThreatVirusCount() { return 0; }
		public int GetQuarantineVirusCount() { return 0; }
		public void ShowQuarantineUI() { }
		public SendCommandDelegate CommandDelegate { set { } }
	}

	class StandInPG : IPGModule, ICommandPasser
	{
		private readonly CallLog log;
		public StandInPG(CallLog log) { this.log = log; }
		public bool CallBlock { get; private set; }
		public bool MessageBlock { get; private set; }
		public bool ShortcodeBlock { get; private set; }
		public int LoadLists() { log.Add("LoadLists"); return 0; }
		public bool SetCallBlock(bool enable) { CallBlock = enable; log.Add("SetCallBlock " + enable); return true; }
		public bool SetMessageBlock(bool enable) { MessageBlock = enable; log.Add("SetMessageBlock " + enable); return true; }
		public bool SetShortcodeBlock(bool enable) { ShortcodeBlock = enable; log.Add("SetShortcodeBlock " + enable); return true; }
		public string Name { get { return "PG stand-in"; } }
		public SendCommandDelegate CommandDelegate { set { } }
	}

	class StandInFW : IFWModule, ICommandPasser
	{
		private readonly CallLog log;
		public StandInFW(CallLog log) { this.log = log; }
		public void SetFirewall() { log.Add("SetFirewall"); }
		public string Name { get { return "FW stand-in"; } }
		public SendCommandDelegate CommandDelegate { set { } }
	}

	public class ServiceTests
	{
		private const int TestPort = 11457;
		private const string StopAll = "ScanFiles False,ScanCards False,SetCallBlock False,SetMessageBlock False,SetShortcodeBlock False,SetFirewall";

		// A module file of a kind the code names but has no module for (SC), compiled by the test:
		// the service finds it beside itself and starts it like any other.
		private const string SCStandIn = @"namespace SoldeRia.SC {
			public class SCModule : Shared.ISCModule, Shared.ICommandPasser {
				public string Name { get { return ""SC stand-in""; } }
				public bool EmailEnabled { get { return true; } }
				public bool SMSEnabled { get { return true; } }
				public bool MMSEnabled { get { return true; } }
				public bool VoiceEnabled { get { return true; } }
				public bool PictureEnabled { get { return true; } }
				public bool BrowserPicMonEnabled { get { return true; } }
				public void SetInterfaceState(ExtensionAPI.ControlInterfaces i, bool enable) { }
				public void SendAppControlLog(ExtensionAPI.LogTypes logType) { }
				public Shared.SendCommandDelegate CommandDelegate { set { } }
			} }";

		/// <summary>
		/// A service (not started) whose ModuleLoader holds the AV, PG and FW stand-ins.
		/// </summary>
		private static ModuleLoaderService NewService(CallLog log, out ModuleLoader loader)
		{
			ModuleLoaderService service = new ModuleLoaderService();
			loader = Ui.Field<ModuleLoader>(service, "m_loader");
			Hashtable table = Ui.Field<Hashtable>(loader, "m_loadedModules");
			table["avmodule"] = new StandInAV(log);
			table["pgmodule"] = new StandInPG(log);
			table["fwmodule"] = new StandInFW(log);
			return service;
		}

		private static void DeleteValue(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\SoldeRia\SecurityShield"))
			{
				key.DeleteValue(name, false);
			}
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

		private static bool WaitFor(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!done() && DateTime.Now < end)
				Thread.Sleep(50);
			return done();
		}

		private static string ErrorLogSince(long length)
		{
			string path = FileManagement.GetAbsolutePath(@"logs\error.log");
			if (!File.Exists(path))
				return string.Empty;
			string text = File.ReadAllText(path);
			return length < text.Length ? text.Substring((int)length) : string.Empty;
		}

		private static long ErrorLogLength()
		{
			string path = FileManagement.GetAbsolutePath(@"logs\error.log");
			return File.Exists(path) ? File.ReadAllText(path).Length : 0;
		}

		[Fact]
		public void ServiceStartsStoresItsPortAndAnswersTheLauncher()
		{
			DeleteValue("Syncval");
			Assert.Equal(11100, ModuleLoaderService.GetPort());
			Assert.Equal(11100, Utility.GetRegistryValue("Syncval", 0));
			Utility.SetRegistryValue("Syncval", TestPort);
			DeleteValue("License");

			// The recurring settings update comes from the profile: 0 hours is never.
			Scheduler scheduler = Scheduler.GetInstance();
			ProfileManager pm = ProfileManager.GetProfile();
			scheduler.UnregisterRecurringEvent(Commands.sh_get_settings, true);
			pm.UpdatePeriodHours = 0;
			new ModuleLoaderService().Start();
			Assert.Throws<TimerNotSetException>(() => scheduler.GetRecurringEventPeriod(Commands.sh_get_settings));

			CallLog log = new CallLog();
			ModuleLoader loader;
			ModuleLoaderService service = NewService(log, out loader);
			pm.UpdatePeriodHours = 3;
			service.Start();
			Assert.Equal(TimeSpan.FromHours(3), scheduler.GetRecurringEventPeriod(Commands.sh_get_settings));
			scheduler.UnregisterRecurringEvent(Commands.sh_get_settings, true);
			pm.UpdatePeriodHours = 24;
			service.Listen(ModuleLoaderService.GetPort());

			ControllerClient cc = ControllerClient.GetController();
			object socket = Ui.Field<object>(cc, "socket");
			FieldInfo knownPort = socket.GetType().GetField("knownPort", BindingFlags.NonPublic | BindingFlags.Instance);
			knownPort.SetValue(socket, 0);
			StandInAV av = (StandInAV)loader.GetModule("AVModule");
			StandInPG pg = (StandInPG)loader.GetModule("PGModule");
			try
			{
				// com: the reply closes the connection before the command runs, so the module, which
				// sends a command back through ControllerClient meanwhile, is answered too.
				log.Clear();
				av.SendBack = new ManualResetEvent(false);
				Thread launcher = new Thread(() => cc.SendCommand(Commands.ReloadAVDatabase));
				launcher.Start();
				Assert.True(launcher.Join(10000));
				av.SendBack.Set();
				Assert.True(WaitFor(() => log.Text == "ReinitDB,PauseCardScans True"), log.Text);

				// status: the state of the filter, or FeatureOff without its module
				av.ScanFiles = true;
				pg.SetCallBlock(true);
				pg.SetMessageBlock(false);
				Assert.Equal(1, cc.GetStatus(Filters.AntiVirus));
				Assert.Equal(1, cc.GetStatus(Filters.Calls));
				Assert.Equal(0, cc.GetStatus(Filters.Messages));
				av.ScanFiles = false;
				Assert.Equal(0, cc.GetStatus(Filters.AntiVirus));

				// restore: the file is excluded from scanning for a few minutes before the reply
				log.Clear();
				Assert.True(cc.SendFilePath("/tmp/restored file.txt"));
				Assert.Equal("Exclude /tmp/restored file.txt", log.Text);
				Assert.InRange(av.Expiration, DateTime.Now.AddMinutes(4), DateTime.Now.AddMinutes(6));

				Ui.Field<Hashtable>(loader, "m_loadedModules").Remove("avmodule");
				Assert.Equal((int)Errors.FeatureOff, cc.GetStatus(Filters.AntiVirus));

				// Every connection is closed after its reply.
				using (TcpClient raw = new TcpClient("127.0.0.1", TestPort))
				{
					raw.ReceiveTimeout = 5000;
					byte[] msg = Encoding.ASCII.GetBytes("status:" + (int)Filters.Calls + "<EOF>");
					raw.GetStream().Write(msg, 0, msg.Length);
					Assert.Equal("1", new StreamReader(raw.GetStream(), Encoding.ASCII).ReadToEnd());
				}
			}
			finally
			{
				knownPort.SetValue(socket, 0);
				DeleteValue("Syncval");
			}
		}

		[Fact]
		public void ModulesStartOnlyWithAValidLicence()
		{
			DeleteValue("License");
			SetProfile("m_avEnabled", false);
			SetProfile("m_fwEnabled", false);
			SetProfile("m_pgEnabled", false);
			SetProfile("m_brEnabled", false);
			SetProfile("m_scEnabled", true);
			SetProfile("m_fileScanning", true);
			SetProfile("m_cardScanning", false);
			SetProfile("m_callBlock", true);
			SetProfile("m_messageBlock", true);
			SetProfile("m_shortcodeBlock", false);
			SaveProfile();

			string sc = Path.Combine(Utility.GetAppDir(), "SCModule.dll");
			CompilerParameters options = new CompilerParameters(new string[] { Path.Combine(Utility.GetAppDir(), "SoldeRia.dll") }, sc);
			CompilerResults compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, SCStandIn);
			Assert.False(compiled.Errors.HasErrors);
			try
			{
				CallLog log = new CallLog();
				ModuleLoader loader;
				ModuleLoaderService service = NewService(log, out loader);
				foreach (Commands command in new Commands[] { Commands.Init, Commands.sh_reload_modules })
				{
					log.Clear();
					service.Dispatch(command);
					Assert.Null(loader.GetModule("SCModule"));
					Assert.Equal(3, loader.LoadedModules);
					Assert.Equal(StopAll, log.Text);
				}

				// behind the check: the module found is started, and the profile applied
				log.Clear();
				service.LoadModules();
				Assert.IsAssignableFrom<ISCModule>(loader.GetModule("SCModule"));
				Assert.Equal(63, loader.GetControlAppStatus());
				Assert.Equal("ScanFiles True,ScanCards False,SetCallBlock True,SetMessageBlock True,SetShortcodeBlock False,LoadLists,SetFirewall", log.Text);
			}
			finally
			{
				File.Delete(sc);
				SetProfile("m_scEnabled", false);
				SaveProfile();
			}
		}

		[Theory]
		[InlineData(Commands.ReloadAVDatabase, "ReinitDB")]
		[InlineData(Commands.Reinit, "ReinitDB")]
		[InlineData(Commands.ReloadFilterLists, "LoadLists")]
		[InlineData(Commands.PassPGEvent, "LoadLists")]
		[InlineData(Commands.SetFireWall, "SetFirewall")]
		[InlineData(Commands.PauseScanning, "PauseCardScans True")]
		[InlineData(Commands.ResumeScanning, "PauseCardScans False")]
		[InlineData(Commands.RevokeLicense, StopAll)]
		[InlineData(Commands.doNothing, "")]
		[InlineData(Commands.CaptureGPS, "")]
		[InlineData(Commands.ResetSD, "")]
		public void EachCommandReachesItsCall(Commands command, string calls)
		{
			CallLog log = new CallLog();
			ModuleLoader loader;
			long logged = ErrorLogLength();
			NewService(log, out loader).Dispatch(command);
			Assert.Equal(calls, log.Text);
			if (calls.Length == 0)
				Assert.Contains("Command not served: " + command, ErrorLogSince(logged));
		}

		[Fact]
		public void ProfileCommandsReloadTheProfileAndApplyNothingWithoutLicence()
		{
			DeleteValue("License");
			SetProfile("m_callBlock", true);
			SaveProfile();
			ProfileManager pm = ProfileManager.GetProfile();
			int reloads = 0;
			EventHandler reloaded = delegate { reloads++; };
			Profile.ForgetClosedForms();
			pm.ProfileReloaded += reloaded;
			try
			{
				CallLog log = new CallLog();
				ModuleLoader loader;
				ModuleLoaderService service = NewService(log, out loader);
				foreach (Commands command in new Commands[] { Commands.ReloadProfileFromFile, Commands.sh_reload_profile,
					Commands.sh_get_profile, Commands.refreshProfile, Commands.ReloadSettings })
				{
					service.Dispatch(command);
				}
				Assert.Equal(5, reloads);
				Assert.Equal("", log.Text);
			}
			finally
			{
				pm.ProfileReloaded -= reloaded;
			}
		}

		[Fact]
		public void SettingsCommandAsksTheServer()
		{
			SetProfile("m_soapUrl", "");
			long logged = ErrorLogLength();
			using (new Server(8457))
			{
				CallLog log = new CallLog();
				ModuleLoader loader;
				NewService(log, out loader).Dispatch(Commands.sh_get_settings);
				Assert.True(WaitFor(() => ErrorLogSince(logged).Contains("sh_get_settings\thandset not registered")), ErrorLogSince(logged));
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
				CallLog log = new CallLog();
				ModuleLoader loader;
				NewService(log, out loader).Dispatch(Commands.ResumeScheduledCommand);
				Assert.Single(times(Commands.SetFireWall));
				Assert.False(scheduler.IsEnqueued(Commands.SetFireWall));
			}
			finally
			{
				scheduler.TimerHit -= hit;
				scheduler.UnregisterRecurringEvent(Commands.ReloadFilterLists, true);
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
