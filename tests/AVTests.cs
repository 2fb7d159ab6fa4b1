using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using SoldeRia;
using SoldeRia.AV;
using SoldeRia.CustomControls;
using SoldeRia.SecurityShield;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The antivirus module: its screen as the launcher opens it, its background part as the service
	/// starts it. Each test has its own folder as the phone's root and starts from the shipped
	/// viruses.db (the EICAR test file's signature), which it may replace; it is put back after.
	/// </summary>
	public class AVTests : IDisposable
	{
		// Test.Worm: "AVTE", any run of bytes, "SIGN"; Other.Trojan (no id, so the second entry): de ad be ef
		const string Signatures = "7:Test.Worm=41565445*5349474e;\r\nOther.Trojan=deadbeef;\r\n";
		const string Infected = "head AVTE middle SIGN tail";
		static readonly string App = Utility.GetAppDir();
		static readonly string Db = Path.Combine(App, "viruses.db");
		/// <summary>
		/// Read once when the type loads, before any test can overwrite viruses.db. Clean writes
		/// these bytes back, so every test starts from the shipped database even after an earlier
		/// test deleted or replaced it.
		/// </summary>
		static readonly byte[] ShippedDb = File.ReadAllBytes(Db);
		static readonly string AVLog = Path.Combine(App, "logs", "antivirus.log");
		static readonly string QFolder = Path.Combine(App, "quarantine");
		static Exception failure;
		readonly string root = Path.Combine(Path.GetTempPath(), "avtests-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// This field initializer runs before the constructor sets SHIELD_ROOT, so it captures the
		/// outer value. Dispose puts that value back, and a null removes the variable again.
		/// </summary>
		readonly string previousRoot = Environment.GetEnvironmentVariable("SHIELD_ROOT");

		public AVTests()
		{
			Directory.CreateDirectory(root);
			Environment.SetEnvironmentVariable("SHIELD_ROOT", root);
			Clean();
		}

		public void Dispose()
		{
			Clean();
			Environment.SetEnvironmentVariable("SHIELD_ROOT", previousRoot);
			Directory.Delete(root, true);
		}

		static void Clean()
		{
			File.WriteAllBytes(Db, ShippedDb);
			File.Delete(Path.Combine(App, "q.dat"));
			File.Delete(AVLog);
			// One test puts a plain file where the quarantine folder goes, so either kind may be
			// present here. Directory.Delete cannot remove a file.
			if (File.Exists(QFolder))
			{
				File.Delete(QFolder);
			}
			else if (Directory.Exists(QFolder))
			{
				Directory.Delete(QFolder, true);
			}
		}

		static void WriteDb(string plain)
		{
			File.WriteAllText(Db, Utility.Encrypt(plain));
		}

		string MakeFile(string relative, string content)
		{
			string path = Path.Combine(root, relative);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			return path;
		}

		static bool WaitFor(Func<bool> done, int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				// Messages are pumped while polling, so forms on this thread keep working during
				// the wait.
				Application.DoEvents();
				Thread.Sleep(50);
			}
			// The condition is checked once more after the deadline, so a condition that came true
			// during the last sleep still passes.
			return done();
		}

		/// <summary>
		/// Runs the job and hands every window it opens to the answer; windows the answer leaves
		/// get OK. The answer runs from the window's own message loop, not from Ui's timer, so the
		/// windows it opens in turn are answered too. A failed check inside an answer closes that
		/// window and fails the test.
		/// </summary>
		static void Drive(Action job, Func<Form, bool> answer)
		{
			// The field is static, so it is reset here. Otherwise a failure from an earlier Drive
			// would be thrown again.
			failure = null;
			Func<Form, bool> safe = delegate(Form f)
			{
				// BeginInvoke queues the answer on the form's own message loop, so the answer runs
				// once the form is up and its modal loop is turning.
				f.BeginInvoke(new MethodInvoker(delegate
				{
					try
					{
						if (!answer(f))
						{
							f.DialogResult = DialogResult.OK;
						}
					}
					catch (Exception e)
					{
						// Only the first failure is kept, so a later window closing with an error
						// does not hide it.
						failure = failure ?? e;
						// Cancel closes the window so that the job can return. The stored failure
						// is rethrown after that.
						f.DialogResult = DialogResult.Cancel;
					}
				}));
				return true;
			};
			Ui.Run(job, Enumerable.Repeat(safe, 100).ToArray());
			if (failure != null)
			{
				// Rethrowing through ExceptionDispatchInfo keeps the original stack trace of the
				// failed check.
				ExceptionDispatchInfo.Capture(failure).Throw();
			}
		}

		/// <summary>
		/// Opens the AV screen as the launcher does, acts on it, then leaves it with Back.
		/// </summary>
		static void OnScreen(Action<Form> act, Func<Form, bool> other)
		{
			ModuleLoader loader = new ModuleLoader();
			Assert.True(loader.FindModules());
			Drive(() => Assert.True(loader.StartForm("AVModule")), delegate(Form f)
			{
				if (!(f is AVGUI))
				{
					return other(f);
				}
				try
				{
					act(f);
				}
				finally
				{
					// Back is pressed in finally, so the screen is left even when act throws.
					Ui.Call(f, "mnuBack_Click", null, EventArgs.Empty);
				}
				return true;
			});
		}

		/// <summary>
		/// The background part as the service starts it.
		/// </summary>
		static ModuleLoader Service()
		{
			ModuleLoader loader = new ModuleLoader();
			loader.FindModules();
			Assert.True(loader.StartModule("AVModule"));
			return loader;
		}

		/// <summary>
		/// Scans with feedback and waits for the completion; returns the percentages called back.
		/// </summary>
		static List<float> ScanAndWait(ModuleLoader loader, int id, string path)
		{
			List<float> progress = new List<float>();
			bool completed = false;
			loader.ScanWithFeedback(id, path, delegate(int scanId, string current, bool done, float percent)
			{
				Assert.Equal(id, scanId);
				// The callback need not run on this thread, so progress and completed are read
				// under the same lock in the wait below.
				lock (progress)
				{
					progress.Add(percent);
					// The flag is combined with |= so that a later call cannot clear a done that
					// has already been seen.
					completed |= done;
				}
			});
			Assert.True(WaitFor(() => { lock (progress) return completed; }));
			return progress;
		}

		static void Activate(Form gui, int index)
		{
			AVMain main = Ui.Field<AVMain>(gui, "avMain");
			Ui.Field<ListView>(main, "listActions").Items[index].Selected = true;
			Ui.Call(main, "listActions_ItemActivate", null, EventArgs.Empty);
		}

		static bool IsBox(Form f)
		{
			// Message boxes are recognised by their private msgbox_text field, not by their type.
			return f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance) != null;
		}

		static bool IsBox(Form f, string text)
		{
			return IsBox(f) && ((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).Contains(text);
		}

		static object Settings()
		{
			return typeof(ProfileManager).GetField("m_settings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ProfileManager.GetProfile());
		}

		static List<string> Names()
		{
			// The names are sorted so that the assertions do not depend on the order of the
			// quarantine list.
			return Quarantine.GetQuarantineList().Select(q => Path.GetFileName(q.OriginalFilePath) + "=" + q.VirusName).OrderBy(n => n).ToList();
		}

		[Fact]
		public void FullScanQuarantinesAndListsTheInfectedFile()
		{
			// the database as the build ships it
			string infected = MakeFile("docs/game.exe", @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");
			string clean = MakeFile("notes.txt", "nothing here");
			int total = -1, listed = -1;
			string lastScan = null;

			OnScreen(delegate(Form gui)
			{
				Activate(gui, 0);
				lastScan = Ui.Field<AVMain>(gui, "avMain").LastScanned.Text;
			}, delegate(Form f)
			{
				if (f is Scanning)
				{
					Assert.True(WaitFor(() => ((Scanning)f).State == Scanning.ScanState.DoneScanning));
					total = Ui.Field<ScanningControl>(f, "m_scanning").TotalFiles;
					Ui.Call(f, "menuItem1_Click", null, EventArgs.Empty);
					return true;
				}
				if (f is ScanResultsForm)
				{
					listed = Ui.Field<PurgatoryControl>(f, "purgatoryControlQuarantine").Count;
					Ui.Call(f, "menuItemDone_Click", null, EventArgs.Empty);
					return true;
				}
				if (IsBox(f, "Are you sure"))
				{
					f.DialogResult = DialogResult.Yes;
					return true;
				}
				return false;
			});

			// The count is 2 because the root holds only the infected file and the clean file.
			Assert.Equal(2, total);
			Assert.True(Ui.AnyShown("1 virus was found"));
			Assert.Equal(1, listed);
			Assert.False(File.Exists(infected));
			Assert.True(File.Exists(clean));
			QuarantinedFile qf = Quarantine.GetQuarantineList().Single();
			Assert.Equal(infected, qf.OriginalFilePath);
			Assert.Equal("EICAR-Test-File", qf.VirusName);
			Assert.True(File.Exists(qf.QuarantinePath));
			Assert.Contains("Detected virus: " + infected, File.ReadAllText(AVLog));
			// "MMM dd, yyyy" is always 12 characters, for example "Mar 12, 2024", so only the date
			// at the start of the label is compared.
			Assert.Equal(DateTime.Now.ToString("MMM dd, yyyy"), lastScan.Substring(0, 12));
		}

		[Fact]
		public void CustomScanOfAPickedCleanFolderAndScansWithoutDatabase()
		{
			WriteDb(Signatures);
			MakeFile("clean/a.txt", "plain");
			MakeFile("clean/sub/b.txt", "more");
			string elsewhere = MakeFile("other/game.exe", Infected);
			int total = -1;

			OnScreen(delegate(Form gui)
			{
				Activate(gui, 1);
				// The first custom scan runs with the database present. With the file then gone,
				// both the full scan and the custom scan show the Missing Virus Database box,
				// which is why two are counted at the end.
				File.Delete(Db);
				Activate(gui, 0);
				Activate(gui, 1);
			}, delegate(Form f)
			{
				if (f is Scanning)
				{
					TreeView tree = Ui.Field<TreeView>(Ui.Field<DirectoryPicker>(f, "directoryPicker"), "treeView1");
					// Only the "clean" folder under the first node is picked, so other/game.exe
					// stays outside the scan.
					tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "clean");
					Ui.Call(f, "menuItem1_Click", null, EventArgs.Empty);
					// the user reads the result before pressing Done
					Assert.True(WaitFor(() => Ui.AnyShown("No viruses were found") && !Application.OpenForms.Cast<Form>().Any(IsBox)));
					Assert.Equal(Scanning.ScanState.FoundNone, ((Scanning)f).State);
					total = Ui.Field<ScanningControl>(f, "m_scanning").TotalFiles;
					Ui.Call(f, "menuItem1_Click", null, EventArgs.Empty);
					return true;
				}
				return false;
			});

			// The file in the subfolder is counted too.
			Assert.Equal(2, total);
			Assert.True(Ui.AnyShown("No viruses were found"));
			Assert.True(File.Exists(elsewhere));
			Assert.Empty(Quarantine.GetQuarantineList());
			Assert.Equal(2, Ui.Shown.Count(s => s.Contains("Missing Virus Database")));
		}

		[Fact]
		public void QuarantineListRestoresDeletesAndAsksBeforeLeavingRows()
		{
			string[] files = { MakeFile("a.exe", Infected + "a"), MakeFile("b.exe", Infected + "b"), MakeFile("c.exe", Infected + "c") };
			List<QuarantinedFile> added = files.Select(p => Quarantine.AddToQuarantine(VirusDetection.ParseVirus(p, "7:Test.Worm"))).ToList();
			Assert.All(files, p => Assert.False(File.Exists(p)));
			DialogResult confirm = DialogResult.No;
			bool stayed = false;

			OnScreen(gui => Ui.Call(gui, "menuItem5_Click", null, EventArgs.Empty), delegate(Form f)
			{
				if (f is ScanResultsForm)
				{
					ListView rows = Ui.Field<ListView>(Ui.Field<PurgatoryControl>(f, "purgatoryControlQuarantine"), "listView1");
					Assert.Equal(3, rows.Items.Count);
					foreach (ListViewItem row in rows.Items)
					{
						// Column 1 holds the original path. Only one row is checked for each
						// action.
						row.Checked = row.SubItems[1].Text == files[0];
					}
					Ui.Call(f, "menuItemRestore_Click", null, EventArgs.Empty);
					foreach (ListViewItem row in rows.Items)
					{
						row.Checked = row.SubItems[1].Text == files[1];
					}
					Ui.Call(f, "menuItemQDelete_Click", null, EventArgs.Empty);
					Assert.Single(rows.Items);
					// The first Done is answered No, so the form stays open with the remaining
					// row. The second Done is answered Yes.
					Ui.Call(f, "menuItemDone_Click", null, EventArgs.Empty);
					stayed = f.Visible;
					confirm = DialogResult.Yes;
					Ui.Call(f, "menuItemDone_Click", null, EventArgs.Empty);
					return true;
				}
				if (IsBox(f, "Are you sure"))
				{
					f.DialogResult = confirm;
					return true;
				}
				return false;
			});

			Assert.Equal(Infected + "a", File.ReadAllText(files[0]));
			Assert.False(File.Exists(files[1]));
			Assert.False(File.Exists(added[1].QuarantinePath));
			Assert.Equal(new[] { "c.exe=Test.Worm" }, Names());
			Assert.True(stayed);
			Assert.Equal(2, Ui.Shown.Count(s => s.Contains("Are you sure")));
			string log = File.ReadAllText(AVLog);
			Assert.Contains("Restored virus: " + files[0], log);
			// A deletion is logged by quarantine ID, and a restore by the original path.
			Assert.Contains("Successfully deleted: " + added[1].ID, log);
		}

		[Fact]
		public void UpdateNowShowsAndLogsTheRefusalAndASecondPressCancels()
		{
			string errorLog = Path.Combine(App, "logs", "error.log");
			// error.log is kept across tests, so only the text after its earlier length is
			// checked.
			long before = File.Exists(errorLog) ? new FileInfo(errorLog).Length : 0;
			string busy = null, after = null, cancelled = null;

			OnScreen(delegate(Form gui)
			{
				MenuItem menu = Ui.Field<MenuItem>(gui, "mnuMenu");
				using (new Server(8001))
				{
					Activate(gui, 2);
					busy = menu.Text;
					Assert.True(WaitFor(() => Ui.AnyShown("The following error occurred: handset not registered")));
					Assert.True(WaitFor(() => menu.Text == "Menu"));
				}
				using (new SlowServer(8011))
				{
					Activate(gui, 2);
					// Opening the menu during a running update is the second press, and it cancels
					// the update.
					Ui.Call(gui, "mnuMenu_Popup", null, EventArgs.Empty);
					cancelled = menu.Text;
					Assert.True(WaitFor(() => Ui.AnyShown("The following error occurred: Update Cancelled")));
					after = menu.Text;
				}
			}, f => false);

			Assert.Equal("Cancel", busy);
			Assert.Equal("Menu", cancelled);
			Assert.Equal("Menu", after);
			Assert.DoesNotContain(Ui.Shown, s => s.Contains("Update in Progress"));
			string log = File.ReadAllText(errorLog).Substring((int)before);
			Assert.Contains("Update Error\thandset not registered", log);
		}

		[Fact]
		public void SettingsShowAndSaveTheProfileAndALockedProfileGreysThem()
		{
			ProfileManager pm = ProfileManager.GetProfile();
			bool files = pm.FileScanning, cards = pm.CardScanning;
			ushort period = pm.UpdatePeriodHours;
			FieldInfo locked = Settings().GetType().GetField("m_avLocked");
			List<string> seen = new List<string>();
			try
			{
				pm.FileScanning = false;
				pm.CardScanning = true;
				pm.UpdatePeriodHours = 48;
				OnScreen(delegate(Form gui)
				{
					Ui.Call(gui, "mnuMenu_Settings_Click", null, EventArgs.Empty);
					// The profile is locked between the two openings. The second dialog shows the
					// values saved by the first, with every control disabled.
					locked.SetValue(Settings(), true);
					Ui.Call(gui, "mnuMenu_Settings_Click", null, EventArgs.Empty);
				}, delegate(Form f)
				{
					if (!(f is AVSettings))
					{
						return false;
					}
					ComboBox status = Ui.Field<ComboBox>(f, "cmbAVStatus");
					CheckBox card = Ui.Field<CheckBox>(f, "checkBoxCardScan");
					ComboBox hours = Ui.Field<ComboBox>(f, "periodBox");
					seen.Add(string.Join(",", status.SelectedIndex, card.Checked, ((SoldeRia.AV.TimePeriod)hours.SelectedItem).Hours,
						status.Enabled, card.Enabled, Ui.Field<MenuItem>(f, "menuItem1").Enabled));
					status.SelectedIndex = 0;
					card.Checked = false;
					hours.SelectedIndex = 5;
					// While the profile is locked, menuItem1 is disabled and the dialog is left
					// with menuItem2. The changes made in that pass are not saved, so the values
					// checked below are the ones saved in the first pass.
					Ui.Call(f, pm.AVLocked ? "menuItem2_Click" : "menuItem1_Click", null, EventArgs.Empty);
					return true;
				});
				// Status index 1 stood for file scanning off, so saving index 0 turns it on.
				// Period index 5 is the 168 hours shown in the second pass.
				Assert.Equal(new[] { "1,True,48,True,True,True", "0,False,168,False,False,False" }, seen);
				Assert.True(pm.FileScanning);
				Assert.False(pm.CardScanning);
				Assert.Equal(168, pm.UpdatePeriodHours);
			}
			finally
			{
				// The profile is shared by the other tests, so the lock and the three values are
				// put back.
				locked.SetValue(Settings(), false);
				pm.FileScanning = files;
				pm.CardScanning = cards;
				pm.UpdatePeriodHours = period;
			}
		}

		[Fact]
		public void AntiVirusLogAndVirusLogShowWhatTheirFilesHold()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(AVLog));
			File.WriteAllText(AVLog, "2024-01-02 03:04\tStarted scanning\t/x\r\n");
			WriteDb(Signatures);
			PropertyInfo version = Settings().GetType().GetProperty("VirusDBVersion");
			List<string> lines = new List<string>();

			OnScreen(delegate(Form gui)
			{
				Ui.Call(gui, "menuItem1_Click", null, EventArgs.Empty);
				Ui.Call(gui, "menuItem3_Click", null, EventArgs.Empty);
				version.SetValue(Settings(), "5");
				// A database cut to 13 characters is reported as corrupt. The database version is
				// then reset to "0".
				File.WriteAllText(Db, Utility.Encrypt(Signatures).Substring(0, 13));
				Ui.Call(gui, "menuItem3_Click", null, EventArgs.Empty);
				File.Delete(Db);
				Ui.Call(gui, "menuItem3_Click", null, EventArgs.Empty);
			}, delegate(Form f)
			{
				if (f is LogView)
				{
					lines.AddRange(Ui.Field<ListView>(f, "userListBox1").Items.Cast<ListViewItem>().Select(i => i.Text));
				}
				else if (f is VirusDBLog)
				{
					UserListBox list = Ui.Field<UserListBox>(f, "listBox1");
					// Each opening draws exactly two rows.
					Assert.Equal(2, typeof(OwnerDrawnList).GetProperty("DrawCount", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list));
					lines.Add(string.Join("|", Ui.Field<ArrayList>(list, "items").Cast<string>()));
				}
				return false;
			});

			Assert.Equal(new[] { "2024-01-02 03:04 Started scanning /x", "Test.Worm|Other.Trojan",
				"Virus database not found.|Please update immediately.", "Virus database not found.|Please update immediately." }, lines);
			Assert.True(Ui.AnyShown("The virus database is corrupt"));
			Assert.Equal("0", ProfileManager.GetProfile().DatabaseVersion);
		}

		[Fact]
		public void BackgroundModuleQuarantinesNewFilesInTheRootAndScansOnRequest()
		{
			WriteDb(Signatures);
			MakeFile("downloads/readme.txt", "clean");
			ModuleLoader loader = Service();
			try
			{
				loader.SetFileScanning(true);
				string dropped = MakeFile("downloads/new.exe", Infected);
				string clean = MakeFile("downloads/new.txt", "clean");
				// Only files written after scanning was switched on are picked up. readme.txt
				// existed before that.
				Assert.True(WaitFor(() => !File.Exists(dropped) && loader.GetQuarantineCount() == 1, 10));
				Assert.True(File.Exists(clean));
			}
			finally
			{
				// Watching is switched off here, so the files written below are found only through
				// the explicit scans.
				loader.SetFileScanning(false);
			}
			string inFolder = MakeFile("card/deep/x.bin", Infected);
			string single = Path.Combine(root, "single.bin");
			File.WriteAllBytes(single, new byte[] { 1, 0xde, 0xad, 0xbe, 0xef, 2 });
			loader.ScanFolder(Path.Combine(root, "card"));
			loader.ScanFile(single);
			Assert.True(WaitFor(() => loader.GetQuarantineCount() == 3, 10));
			Assert.Equal(new[] { "new.exe=Test.Worm", "single.bin=Other.Trojan", "x.bin=Test.Worm" }, Names());
			// The second entry has no id of its own. It gets "1.5." followed by its position, 2,
			// just as "12:" gives "1.5.12" in ParseVirus.
			Assert.Equal("1.5.2", Quarantine.GetQuarantineList().Single(q => q.VirusName == "Other.Trojan").VirusID);
		}

		[Fact]
		public void ScanWithFeedbackReportsProgressCancelsAndSkipsExcludedFiles()
		{
			WriteDb(Signatures);
			ModuleLoader loader = Service();
			MakeFile("scan/a.txt", "a");
			MakeFile("scan/b.txt", "b");
			string infected = MakeFile("scan/game.exe", Infected);
			string excluded = MakeFile("scan/kept.exe", Infected);
			loader.SetTemporaryScanningExclusion(excluded, DateTime.Now.AddMinutes(5));

			// Four files give steps of 25, and the excluded file still counts towards the
			// progress. A final 100 follows with done set.
			Assert.Equal(new float[] { 25, 50, 75, 100, 100 }, ScanAndWait(loader, 11, Path.Combine(root, "scan")));
			Assert.False(File.Exists(infected));
			Assert.True(File.Exists(excluded));
			Assert.Equal(new[] { "game.exe=Test.Worm" }, Names());

			// an exclusion that has expired no longer protects the file
			loader.SetTemporaryScanningExclusion(excluded, DateTime.Now.AddSeconds(-1));
			ScanAndWait(loader, 12, excluded);
			Assert.False(File.Exists(excluded));

			int calls = 0;
			bool completed = false;
			loader.ScanWithFeedback(13, Path.Combine(root, "scan"), delegate(int id, string path, bool done, float percent)
			{
				completed |= done;
				calls++;
				// The scan is cancelled from inside its first callback. No second call and no
				// completion may follow.
				loader.CancelScan(13);
			});
			// A fixed sleep is used because the expected outcome is that nothing more happens,
			// which there is no condition to wait for.
			Thread.Sleep(1500);
			Assert.Equal(1, calls);
			Assert.False(completed);
		}

		[Fact]
		public void EngineMatchesPatternsWithWildcardsAndRefusesBadDatabases()
		{
			WriteDb(Signatures);
			ModuleLoader loader = Service();
			MakeFile("m/joined.bin", "AVTESIGN");
			MakeFile("m/spread.bin", "xAVTE 1000 bytes later SIGNx");
			// The parts of a pattern must appear in order and in full. A reversed pair or a
			// cut-off second part must not match.
			MakeFile("m/reversed.bin", "SIGN AVTE");
			MakeFile("m/partial.bin", "AVTESIG");
			File.WriteAllBytes(Path.Combine(root, "m", "bytes.bin"), new byte[] { 0, 0xde, 0xad, 0xbe, 0xef });
			ScanAndWait(loader, 1, Path.Combine(root, "m"));
			Assert.Equal(new[] { "bytes.bin=Other.Trojan", "joined.bin=Test.Worm", "spread.bin=Test.Worm" }, Names());

			// a missing, a damaged and a malformed database are no error and find nothing
			string probe = MakeFile("probe.exe", Infected);
			// The cases are no file at all, text that is not valid base64, and an encrypted
			// database whose hex is malformed.
			foreach (string db in new[] { null, "not base64!", Utility.Encrypt("Bad=12x4;") })
			{
				File.Delete(Db);
				if (db != null)
				{
					File.WriteAllText(Db, db);
				}
				// The database is reloaded after each change so that the scan uses the file just
				// written.
				loader.ReloadAVDB();
				ScanAndWait(loader, 2, probe);
				Assert.True(File.Exists(probe));
			}
			WriteDb(Signatures);
			loader.ReloadAVDB();
			ScanAndWait(loader, 3, probe);
			Assert.False(File.Exists(probe));
		}

		[Fact]
		public void UnquarantinableDetectionIsAnActiveThreatWhileTheListIsShown()
		{
			WriteDb(Signatures);
			// A file at the quarantine folder's path makes quarantining fail. The detected file
			// therefore stays where it is and is counted as an active threat while the list is
			// shown.
			File.WriteAllText(QFolder, "a file where the quarantine folder goes");
			ModuleLoader loader = Service();
			string stuck = MakeFile("stuck.exe", Infected);
			ScanAndWait(loader, 1, stuck);
			Assert.True(File.Exists(stuck));
			Assert.Equal(0, loader.GetQuarantineCount());

			int during = -1;
			Drive(() => loader.ShowQuarantineUI(), delegate(Form f)
			{
				if (f is ScanResultsForm)
				{
					during = loader.GetActiveThreatCount();
					// The file that could not be quarantined is deleted directly, without a
					// confirmation box.
					Ui.Call(f, "menuItemPDelete_Click", null, EventArgs.Empty);
					Ui.Call(f, "menuItemDone_Click", null, EventArgs.Empty);
					return true;
				}
				return false;
			});
			Assert.Equal(1, during);
			Assert.Equal(0, loader.GetActiveThreatCount());
			Assert.False(File.Exists(stuck));
			Assert.Contains("Successfully deleted: " + stuck, File.ReadAllText(AVLog));
			Assert.False(Ui.AnyShown("Are you sure"));

			// shown again with nothing new: the empty quarantine
			bool empty = false;
			Drive(() => loader.ShowQuarantineUI(), delegate(Form f)
			{
				// Nothing new was detected, so the empty quarantine shows its label.
				empty = f.Controls.OfType<Label>().Any(l => l.Text == "Quarantine list is empty.");
				return false;
			});
			Assert.True(empty);
		}

		[Fact]
		public void AppRemovalViewCountsTheDetectedThreatsAndLeadsBackToThem()
		{
			ScanResultsForm srf = new ScanResultsForm();
			srf.Add(VirusDetection.ParseVirus("/phone/spy.exe", "142:Spy.App"), true);
			srf.Add(VirusDetection.ParseVirus("/phone/worm.exe", "7:Test.Worm"), false);
			int during = -1;
			bool back = false;

			Drive(() => srf.ShowDialog(), delegate(Form f)
			{
				if (f == srf)
				{
					during = srf.ActiveThreatCount();
					Ui.Field<MenuItem>(f, "menuItem10").PerformClick();
					Ui.Field<MenuItem>(f, "menuItemAppRemoval2").PerformClick();
					back = f.Menu == Ui.Field<MainMenu>(f, "mainMenuRemoveApp");
					Ui.Call(f, "menuItemDone_Click", null, EventArgs.Empty);
					return true;
				}
				if (IsBox(f, "Are you sure"))
				{
					f.DialogResult = DialogResult.Yes;
					return true;
				}
				return false;
			});
			srf.Dispose();
			Assert.Equal(1, during);
			Assert.True(back);
		}

		[Fact]
		public void FileEncryptorRoundTripAndChecksums()
		{
			string plain = MakeFile("plain.bin", Infected);
			string copy = Path.Combine(root, "copy.bin");
			EncryptorData encrypted = FileEncryptor.Encrypt(plain, copy);
			Assert.DoesNotContain("AVTE", File.ReadAllText(copy));
			// The checksum comparison ignores case. The encrypted copy and a missing file both
			// fail the check.
			Assert.True(FileEncryptor.CheckChecksum(encrypted.checksum.ToUpper(), plain));
			Assert.False(FileEncryptor.CheckChecksum(encrypted.checksum, copy));
			Assert.False(FileEncryptor.CheckChecksum(encrypted.checksum, Path.Combine(root, "missing")));

			EncryptorData decrypted = FileEncryptor.Decrypt(copy);
			Assert.Equal(Infected, File.ReadAllText(copy));
			Assert.True(FileEncryptor.AreChecksumsSame(encrypted.checksum, decrypted.checksum));

			File.WriteAllBytes(copy, new byte[] { 1, 2, 3 });
			// Three bytes cannot be decrypted, and a missing source cannot be encrypted. Both give
			// a null checksum.
			Assert.Null(FileEncryptor.Decrypt(copy).checksum);
			Assert.Null(FileEncryptor.Encrypt(Path.Combine(root, "missing"), copy).checksum);
		}

		[Fact]
		public void MetadataManagerKeepsTheRecordsInQDat()
		{
			string qdat = Path.Combine(App, "q.dat");
			MetadataManager first = new MetadataManager();
			QuarantinedFile qf = new QuarantinedFile();
			qf.OriginalFilePath = "/phone/a.exe";
			Assert.True(first.AddFileToQuarantine(ref qf));
			// IDs are stored in lower case, and lookups ignore case.
			Assert.Equal(qf.ID.ToLower(), qf.ID);

			// The second manager sees the first manager's record, and the first sees the removal
			// made through the second. The list therefore comes from q.dat and not from a copy
			// held by one manager.
			MetadataManager second = new MetadataManager();
			Assert.Equal("/phone/a.exe", second.GetQuarantinedFile(qf.ID.ToUpper()).OriginalFilePath);
			Assert.True(second.RemoveFileFromQuarantine(qf.ID));
			Assert.Empty(first.GetAllQuarantinedFiles());
			Assert.Throws<FileNotFoundException>(() => first.GetQuarantinedFile(qf.ID));

			// a repeated ID keeps the first record; a record without an ID gets one
			File.WriteAllText(qdat, "<ArrayOfQuarantinedFile>"
				+ "<QuarantinedFile><OriginalFilePath>/1</OriginalFilePath><ID>k</ID></QuarantinedFile>"
				+ "<QuarantinedFile><OriginalFilePath>/2</OriginalFilePath><ID>k</ID></QuarantinedFile>"
				+ "<QuarantinedFile><OriginalFilePath>/3</OriginalFilePath></QuarantinedFile></ArrayOfQuarantinedFile>");
			List<QuarantinedFile> read = first.GetAllQuarantinedFiles();
			Assert.Equal(new[] { "/1", "/3" }, read.Select(q => q.OriginalFilePath).OrderBy(p => p));
			Assert.Equal("/1", first.GetQuarantinedFile("K").OriginalFilePath);

			// the other program adds a record; a load while a reader holds q.dat drops none
			QuarantinedFile other = new QuarantinedFile();
			other.OriginalFilePath = "/4";
			new MetadataManager().AddFileToQuarantine(ref other);
			// A second handle holds q.dat open. The load may throw IOException, which is
			// tolerated, but the next load must still return all three records.
			using (File.OpenRead(qdat))
			{
				try
				{
					first.GetAllQuarantinedFiles();
				}
				catch (IOException)
				{
				}
			}
			Assert.Equal(new[] { "/1", "/3", "/4" }, first.GetAllQuarantinedFiles().Select(q => q.OriginalFilePath).OrderBy(p => p));

			File.WriteAllText(qdat, "<damaged");
			// A damaged q.dat counts as empty instead of throwing.
			Assert.Equal(0, new MetadataManager().Count);
		}

		[Fact]
		public void ParseVirusSplitsTheEngineResult()
		{
			VirusDetection vd = VirusDetection.ParseVirus("/phone/a.exe", "12:Foo.Bar-B (x)");
			Assert.Equal("Foo.Bar-B (x)", vd.VirusName);
			Assert.Equal("1.5.12", vd.VirusID);
			Assert.Equal("/phone/a.exe", vd.FilePath);
			Assert.Matches(@"^\d{10}$", vd.Timestamp);
			vd = VirusDetection.ParseVirus("/phone/b.exe", "Plain");
			Assert.Equal("Plain", vd.VirusName);
			// Without an "id:" prefix, the whole result is the name and the ID is empty.
			Assert.Equal(string.Empty, vd.VirusID);
		}
	}
}
