using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;
using Microsoft.WindowsMobile.Status;
using SoldeRia;
using SoldeRia.CustomControls;
using SoldeRia.PG;
using SoldeRia.SecurityShield;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Call and SMS blocking (PGModule.dll): the block list screen, its settings and log, and the
	/// blocking that the service drives.
	/// </summary>
	public class PGTests : IDisposable
	{
		/// <summary>
		/// Both files are deleted before and after each test.
		/// </summary>
		private static readonly string Log = FileManagement.GetAbsolutePath(@"logs\antispam.log");
		private static readonly string PgDat = FileManagement.GetAbsolutePath("pg.dat");

		public PGTests()
		{
			Clean();
		}

		public void Dispose()
		{
			Clean();
		}

		private static void Clean()
		{
			File.Delete(Log);
			File.Delete(PgDat);
			File.Delete(FileManagement.GetAbsolutePath("pocketoutlook.xml"));
			// With no entries, no SIM entry from an earlier test reaches the contact chooser.
			SimWrap.SimulateSimEntries();
			// the filters are singletons: stop them and empty their lists
			CallFilter.GetInstance().OnFilterStop();
			CallFilter.GetInstance().ClearList();
			MessageFilter.GetInstance().ClearList();
		}

		/// <summary>
		/// Whether the command reached the service's listener.
		/// </summary>
		private static bool Seen(Listener service, ExtensionAPI.Commands command)
		{
			// Read under the list's lock, as the listener's thread may be adding to it.
			lock (service.Received)
				return service.Received.Contains("com:" + (int)command);
		}

		/// <summary>
		/// How many times the command came, and forgets what came.
		/// </summary>
		private static int Took(Listener service, ExtensionAPI.Commands command)
		{
			lock (service.Received)
			{
				// Each command arrives as "com:" followed by its number.
				int count = service.Received.FindAll(m => m == "com:" + (int)command).Count;
				// Cleared so the next count sees only commands sent after it.
				service.Received.Clear();
				return count;
			}
		}

		private static void SavePg(params NumberItem[] items)
		{
			NumberItem.SaveLists(items);
		}

		private static string LogText()
		{
			return File.Exists(Log) ? File.ReadAllText(Log) : string.Empty;
		}

		private static List<string> Rows(PGGUI gui)
		{
			List<string> rows = new List<string>();
			foreach (ListViewItem item in Ui.Field<ListView>(gui, "listView1").Items)
				rows.Add(item.Text + "|" + item.SubItems[1].Text);
			return rows;
		}

		private static void Select(PGGUI gui, string text)
		{
			foreach (ListViewItem item in Ui.Field<ListView>(gui, "listView1").Items)
				item.Selected = item.Text == text;
		}

		private static void Click(Form f, string handler)
		{
			// BeginInvoke lets the current answer return first, so windows the handler opens are
			// answered too.
			f.BeginInvoke(new Action(() => Ui.Call(f, handler, null, EventArgs.Empty)));
		}

		[Fact]
		public void BlockListOpensFromPgDatAsTheLauncherOpensIt()
		{
			// Arguments are ID, number, description, block calls, block messages and server rule.
			SavePg(new NumberItem(1, "5550101111", "Server rule", true, true, true),
				new NumberItem(2, "5550102222", "Bob", true, true, false));
			ModuleLoader loader = new ModuleLoader();
			loader.FindModules();
			List<string> rows = null;
			string heading = null;
			bool shown = false;
			Ui.Run(() => shown = loader.StartForm("PGModule"), Ui.With(f =>
			{
				rows = Rows((PGGUI)f);
				heading = Ui.Field<Label>(f, "lblHeading").Text;
				Click(f, "menuClose_Click");
			}));
			Assert.True(shown);
			Assert.Equal("AntiSpam", heading);
			// Rows come in the file's order.
			Assert.Equal(new[] { "Server rule|5550101111", "Bob|5550102222" }, rows);
		}

		/// <summary>
		/// Fills the number dialog that the job opens and saves it.
		/// </summary>
		private static Func<Form, bool> Fill(string name, string number, bool calls = true)
		{
			return Ui.With(ec =>
			{
				Ui.Field<TextBox>(ec, "txtName").Text = name;
				Ui.Field<TextBox>(ec, "txtNumber").Text = number;
				Ui.Field<CheckBox>(ec, "checkBoxBlockCalls").Checked = calls;
				Click(ec, "menuItem1_Click");
			});
		}

		private static NumberItem Stored(string description)
		{
			return Array.Find(NumberItem.StaticLoadLists(), ni => ni.Description == description);
		}

		[Fact]
		public void AddEditAndDeleteNumbersAreSavedAndSentToTheService()
		{
			SavePg(new NumberItem(1, "+15550101111", "Server rule", true, true, true),
				new NumberItem(2, "5550102222", "Bob", true, true, false));
			using (Listener service = new Listener())
			{
				PGGUI gui = new PGGUI();
				gui.Show();

				// Add Number: a number needs a digit; the dialog keeps the phone's characters only
				Form dialog = null;
				// "abc" has no digit, so a message box opens; its answer cancels the number
				// dialog.
				Ui.Run(() => Ui.Call(gui, "menuItem7_Click", null, EventArgs.Empty),
					Ui.With(ec => { dialog = ec; Fill("Nobody", "abc")(ec); }),
					Ui.With(mb => { mb.DialogResult = DialogResult.OK; Click(dialog, "menuItem2_Click"); }));
				Assert.True(Ui.AnyShown("at least 1 digits"));
				Assert.Equal(2, NumberItem.StaticLoadLists().Length);
				// The dialog drops '+' and letters but keeps spaces, brackets and hyphens: "+1
				// (555) 010-3333 x" becomes "1 (555) 010-3333 ", unlike CleanNumber, which keeps
				// '+'.
				Ui.Run(() => Ui.Call(gui, "menuItem7_Click", null, EventArgs.Empty), Fill("Eve", "+1 (555) 010-3333 x", false));
				Assert.Contains("Eve|1 (555) 010-3333 ", Rows(gui));
				NumberItem eve = Stored("Eve");
				Assert.Equal("1 (555) 010-3333 ", eve.Number);
				Assert.False(eve.BlockCalls);
				Assert.True(eve.BlockMessage);
				Assert.Equal(4, eve.ID); // the cancelled dialog took 3
				// Each saved change sends the service one PassPGEvent.
				Assert.Equal(1, Took(service, ExtensionAPI.Commands.PassPGEvent));

				// Edit Selected
				Select(gui, "Bob");
				Ui.Run(() => Ui.Call(gui, "menuItem5_Click", null, EventArgs.Empty), Fill("Robert", "5550102229"));
				Assert.Contains("Robert|5550102229", Rows(gui));
				Assert.Equal("5550102229", Stored("Robert").Number);
				Assert.Equal(1, Took(service, ExtensionAPI.Commands.PassPGEvent));

				// a server entry opens read-only, and Save leaves it as it is
				Select(gui, "Server rule");
				bool readOnly = false, checksOff = false;
				Ui.Run(() => Ui.Call(gui, "menuItem5_Click", null, EventArgs.Empty), Ui.With(ec =>
				{
					readOnly = Ui.Field<TextBox>(ec, "txtName").ReadOnly && Ui.Field<TextBox>(ec, "txtNumber").ReadOnly;
					checksOff = !Ui.Field<CheckBox>(ec, "checkBoxBlockCalls").Enabled && !Ui.Field<CheckBox>(ec, "checkBoxBlockMessages").Enabled;
					Click(ec, "menuItem1_Click");
				}));
				Assert.True(readOnly && checksOff);
				Assert.Equal("+15550101111", Stored("Server rule").Number);
				// An unchanged server entry sends nothing.
				Assert.Equal(0, Took(service, ExtensionAPI.Commands.PassPGEvent));

				// Delete Selected: server entries stay
				Ui.Call(gui, "menuItem4_Click", null, EventArgs.Empty);
				Select(gui, "Robert");
				Ui.Call(gui, "menuItem4_Click", null, EventArgs.Empty);
				Assert.Equal(new[] { "Server rule|+15550101111", "Eve|1 (555) 010-3333 " }, Rows(gui));
				Assert.Null(Stored("Robert"));
				Assert.True(Stored("Server rule").IsServerRule);
				Assert.Equal(1, Took(service, ExtensionAPI.Commands.PassPGEvent));
				gui.Close();
			}
		}

		/// <summary>
		/// Picks the row of the contact chooser whose number is given and presses OK.
		/// </summary>
		private static Func<Form, bool> Choose(string number)
		{
			return Ui.With(f =>
			{
				foreach (ListViewItem item in Ui.Find<ListView>(f, "contactList").Items)
					item.Selected = item.SubItems[1].Text == number;
				f.BeginInvoke(new Action(() => Ui.Find<Button>(f, "okButton").PerformClick()));
			});
		}

		[Fact]
		public void AddContactAddsEachOfItsNumbersAndSimEntries()
		{
			Contact ann = new Contact { FirstName = "Ann", LastName = "Lee", MobileTelephoneNumber = "555-010-4444", HomeTelephoneNumber = "555-010-5555" };
			new OutlookSession().Contacts.Items.Add(ann);
			SimWrap.SimulateSimEntries(new SimWrap.SimPhoneBookEntry { lpszText = "Sim Sam", lpszAddress = "5550106666" });
			using (Listener service = new Listener())
			{
				PGGUI gui = new PGGUI();
				gui.Show();
				Ui.Run(() => Ui.Call(gui, "menuItem6_Click", null, EventArgs.Empty), Choose("555-010-5555"));
				Assert.Equal("Select a Contact", Ui.Shown[0]);
				Ui.Run(() => Ui.Call(gui, "menuItem6_Click", null, EventArgs.Empty), Choose("5550106666"));
				// Each of a contact's numbers becomes its own entry, Home before Mobile; a SIM
				// entry is described as "(SIM)", not by its name.
				Assert.Equal(new[] { "Lee, Ann (Home)|555-010-5555", "Lee, Ann (Mobile)|555-010-4444", "(SIM)|5550106666" }, Rows(gui));
				Assert.Equal("555-010-4444", Stored("Lee, Ann (Mobile)").Number);
				Assert.Equal("5550106666", Stored("(SIM)").Number);
				// One event per Add, even when one contact adds two numbers.
				Assert.Equal(2, Took(service, ExtensionAPI.Commands.PassPGEvent));
				gui.Close();
			}
		}

		[Fact]
		public void SettingsSaveBlockingAndPromptAndALockedProfileGreysBlocking()
		{
			ProfileManager profile = ProfileManager.GetProfile();
			// All off at first so the save shows as a change.
			profile.CallBlocking = profile.MessageBlocking = profile.ShortcodeBlocking = false;
			Utility.SetRegistryValue("IgnoreCallFiltering", "0");
			// The lock flag is only reachable through the settings object by reflection.
			object settings = typeof(ProfileManager).GetField("m_settings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(profile);
			FieldInfo locked = settings.GetType().GetField("m_pgLocked");
			using (Listener service = new Listener())
			{
				PGGUI gui = new PGGUI();
				bool[] enabled = null;
				Func<Form, bool[]> boxes = f => new[] { "checkBoxPG", "checkBoxSC", "checkBoxIgnoreCall" }
					.Select(n => Ui.Field<CheckBox>(f, n).Enabled).ToArray();
				Ui.Run(() => Ui.Call(gui, "menuItem8_Click", null, EventArgs.Empty), Ui.With(f =>
				{
					enabled = boxes(f);
					Ui.Field<CheckBox>(f, "checkBoxPG").Checked = true;
					Ui.Field<CheckBox>(f, "checkBoxSC").Checked = true;
					Ui.Field<CheckBox>(f, "checkBoxIgnoreCall").Checked = true;
					Click(f, "menuItem1_Click");
				}));
				Assert.Equal(new[] { true, true, true }, enabled);
				Assert.True(profile.CallBlocking && profile.MessageBlocking && profile.ShortcodeBlocking);
				Assert.Equal(42, Utility.GetRegistryValue("Scode", -1));
				Assert.True(PGModule.GetIgnoreCallRegVal());
				Assert.Equal(1, Took(service, ExtensionAPI.Commands.ReloadSettings));

				locked.SetValue(settings, true);
				try
				{
					bool[] shown = null;
					Ui.Run(() => Ui.Call(gui, "menuItem8_Click", null, EventArgs.Empty), Ui.With(f =>
					{
						enabled = boxes(f);
						shown = new[] { "checkBoxPG", "checkBoxSC", "checkBoxIgnoreCall" }.Select(n => Ui.Field<CheckBox>(f, n).Checked).ToArray();
						Ui.Field<CheckBox>(f, "checkBoxIgnoreCall").Checked = false;
						Click(f, "menuItem1_Click");
					}));
					// Locked, both blocking boxes are greyed while the prompt box stays usable.
					Assert.Equal(new[] { false, false, true }, enabled);
					// The greyed boxes still show the profile's values.
					Assert.Equal(new[] { true, true, true }, shown);
					// The prompt choice is still saved while locked.
					Assert.False(PGModule.GetIgnoreCallRegVal());
				}
				finally
				{
					locked.SetValue(settings, false);
					profile.CallBlocking = profile.MessageBlocking = profile.ShortcodeBlocking = false;
					// Resets the Scode value the first save wrote.
					PGModule.SetSCRegVal(false);
				}
				gui.Dispose();
			}
		}

		[Fact]
		public void AntispamLogShowsBlockedCallsAndMessagesAndClearLogDeletesIt()
		{
			// Two tab-separated lines; the log view shows each tab as a space.
			FileManagement.SaveFile(@"logs\antispam.log", "2026-01-02 10:00\t5550101111\tBob\r\n2026-01-02 10:05\t5550102222\tBuy now\r\n", FileMode.Create);
			PGGUI gui = new PGGUI();
			Form view = null;
			List<string> lines = new List<string>();
			Ui.Run(() => Ui.Call(gui, "menuItem3_Click", null, EventArgs.Empty),
				Ui.With(f =>
				{
					view = f;
					foreach (ListViewItem item in Ui.Field<ListView>(f, "userListBox1").Items)
						lines.Add(item.Text);
					Click(f, "menuItem2_Click");
				}),
				Ui.With(mb => { mb.DialogResult = DialogResult.Yes; Click(view, "menuItem1_Click"); }));
			Assert.Equal(new[] { "2026-01-02 10:00 5550101111 Bob", "2026-01-02 10:05 5550102222 Buy now" }, lines);
			Assert.True(Ui.AnyShown("Are you sure you want to clear this log?"));
			// Clearing deletes the file rather than emptying it.
			Assert.False(File.Exists(Log));
			gui.Dispose();
		}

		/// <summary>
		/// The module as the service starts it, with both kinds of blocking on and the lists loaded.
		/// </summary>
		private static ModuleLoader StartBlocking()
		{
			ModuleLoader loader = new ModuleLoader();
			loader.FindModules();
			Assert.True(loader.StartModule("PGModule"));
			// Filtering is turned on before the lists load: with blocking off LoadLists applies no
			// entries.
			loader.SetCallFiltering(true);
			loader.SetMessageFiltering(true);
			loader.ReloadPGData();
			return loader;
		}

		private static void Call(string number, string name, bool missed = false)
		{
			SystemState.SimulateIncomingCall(number, name);
			// The missed flag decides whether a missed-call prompt may follow.
			SystemState.SimulateCallEnded(missed);
		}

		private static bool Sms(string from, string body)
		{
			// True means the message was intercepted and deleted.
			return MessageInterceptor.DeliverSms(new SmsMessage { From = new Recipient(from), Body = body });
		}

		[Fact]
		public void ListedCallersAreHungUpAndLoggedAndMissedCallersCanBeBlocked()
		{
			SavePg(new NumberItem(1, "555-010-7777", "Spammer", true, true, false),
				new NumberItem(2, "5550108888", "Texts only", false, true, false));
			ModuleLoader loader = StartBlocking();
			Call("555 010 7777", "Caller ID");
			Call("5550109999", "Friend");
			Call("5550108888", "Texter");
			// Substring(17) skips the 16-character time stamp and its tab. The logged number is
			// digits only and the name is the list's; the texts-only entry lets its call through.
			Assert.Equal(new[] { "5550107777\tSpammer" }, LogText().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Substring(17)));

			loader.SetCallFiltering(false);
			File.Delete(Log);
			Call("5550107777", "Caller ID");
			Assert.Equal(string.Empty, LogText());

			// a missed call from an unlisted number, with the prompt on: Yes blocks it
			loader.SetCallFiltering(true);
			Utility.SetRegistryValue("IgnoreCallFiltering", "1");
			using (Listener service = new Listener())
			{
				// Runs until the added number reaches the service; "+15550101234" is stored as
				// "5550101234".
				Ui.RunUntil(() => Call("+15550101234", "Stranger", true), () => Seen(service, ExtensionAPI.Commands.PassPGEvent), Ui.Reply(DialogResult.Yes));
				Assert.Equal(new[] { "Confirmation: Do you want to add +15550101234 to your blocked numbers?" }, Ui.Shown);
				Assert.Equal("5550101234", Stored("Stranger").Number);
				Assert.Equal(1, Took(service, ExtensionAPI.Commands.PassPGEvent));
			}
			Utility.SetRegistryValue("IgnoreCallFiltering", "0");
		}

		[Fact]
		public void ListedSendersSmsIsDeletedAndLoggedOthersPass()
		{
			SavePg(new NumberItem(1, "5550107777", "Spammer", true, true, false),
				new NumberItem(2, "5550108888", "Calls only", true, false, false));
			ModuleLoader loader = StartBlocking();
			Assert.True(Sms("+15550107777", "Win a prize"));
			Assert.False(Sms("5550109999", "Hello"));
			Assert.False(Sms("5550108888", "Call me"));
			// Messages log the sender as it came, '+' included, and the body.
			Assert.EndsWith("\t+15550107777\tWin a prize\r\n", LogText());
			Assert.Single(LogText().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));

			loader.SetMessageFiltering(false);
			File.Delete(Log);
			Assert.False(Sms("5550107777", "Win again"));
			Assert.Equal(string.Empty, LogText());
		}

		[Fact]
		public void LoadListsCountsTheEntriesAppliedAndShortcodeBlockingIsStored()
		{
			SavePg(new NumberItem(1, "5550107777", "Spammer", true, true, false),
				new NumberItem(2, "22333", "Shortcode", true, true, true),
				new NumberItem(3, "12", "Too short", true, true, false));
			PGModule module = new PGModule();
			Assert.True(module.SetCallBlock(true));
			Assert.True(module.SetMessageBlock(true));
			// The entry "12" is too short and is not counted; the five-digit short code is.
			Assert.Equal(2, module.LoadLists());
			Assert.True(module.SetCallBlock(false));
			Assert.True(module.SetMessageBlock(false));
			// With both kinds of blocking off no entry is applied.
			Assert.Equal(0, module.LoadLists());

			Assert.True(module.SetShortcodeBlock(true));
			Assert.Equal(42, Utility.GetRegistryValue("Scode", -1));
			Assert.True(module.SetShortcodeBlock(false));
			Assert.Equal(0, Utility.GetRegistryValue("Scode", -1));
		}

		[Fact]
		public void NumbersAreCleanedToDigitsAndPlusAndValidByLength()
		{
			Assert.Equal("+15550101234", NumberItem.CleanNumber("+1 (555) 010-1234 ext"));
			// short codes of 3 to 5, numbers of 7 to 11 characters ('+' counts)
			foreach (string ok in new[] { "123", "12-345", "1234567", "+123456", "(555) 010-1234", "15550101234" })
				Assert.True(NumberItem.ValidateNumber(ok), ok);
			foreach (string bad in new[] { "", "12", "123456", "155501012345", "abc" })
				Assert.False(NumberItem.ValidateNumber(bad), bad);
			// "5-5" has two digits only.
			Assert.False(new NumberItem(1, "5-5", "", true, true, false).ValidateNumber());
		}

		[Fact]
		public void CallsMatchListedNumbersBySuffixInBothDirections()
		{
			SavePg(new NumberItem(1, "5550107777", "Short", true, true, false),
				new NumberItem(2, "1 555 010 8888", "Long", true, true, false));
			StartBlocking();
			Call("+15550107777", "Caller ID");  // the caller's number ends with a listed one
			Call("5550108888", "Caller ID");    // a listed number ends with the caller's
			Call("4550107777", "Caller ID");    // same length, other digits
			// When the caller's number is the longer, the caller's number and caller ID are
			// logged; when the listed one is, its digits and description are.
			Assert.Equal(new[] { "+15550107777\tCaller ID", "15550108888\tLong" },
				LogText().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Substring(17)));
		}

		[Fact]
		public void MissedCallersDeclinedOnceAreNotAskedAgain()
		{
			StartBlocking();
			Utility.SetRegistryValue("IgnoreCallFiltering", "1");
			try
			{
				FieldInfo ignored = typeof(CallFilter).GetField("ignoredNumbers", BindingFlags.NonPublic | BindingFlags.Instance);
				Ui.RunUntil(() => Call("5550105678", "Declined", true),
					() => ((System.Collections.Hashtable)ignored.GetValue(CallFilter.GetInstance()) ?? new System.Collections.Hashtable()).ContainsKey("5550105678"),
					Ui.Reply(DialogResult.No));
				Assert.Single(Ui.Shown);
				DateTime until = DateTime.Now.AddSeconds(2);
				// For two seconds the same missed caller must bring no prompt.
				Ui.RunUntil(() => Call("5550105678", "Declined", true), () => DateTime.Now > until);
			}
			finally
			{
				Utility.SetRegistryValue("IgnoreCallFiltering", "0");
			}
			Assert.Empty(Ui.Shown);
			// Declining stores nothing.
			Assert.Empty(NumberItem.StaticLoadLists());
		}

		[Fact]
		public void EachMissedCallersPromptKeepsItsOwnNumber()
		{
			// Ben's texts are blocked, so his missed call is not offered; it comes while Ann's prompt is open
			SavePg(new NumberItem(1, "5550102002", "Ben", false, true, false));
			StartBlocking();
			Utility.SetRegistryValue("IgnoreCallFiltering", "1");
			try
			{
				using (Listener service = new Listener())
					Ui.RunUntil(() => Call("5550102001", "Ann", true), () => Seen(service, ExtensionAPI.Commands.PassPGEvent),
						Ui.With(f => { Call("5550102002", "Ben", true); f.DialogResult = DialogResult.Yes; }));
			}
			finally
			{
				Utility.SetRegistryValue("IgnoreCallFiltering", "0");
			}
			Assert.Single(Ui.Shown);
			// Ben's saved entry comes first, Ann's is appended.
			Assert.Equal(new[] { "5550102002|Ben", "5550102001|Ann" }, NumberItem.StaticLoadLists().Select(n => n.Number + "|" + n.Description));
		}

		[Fact]
		public void PgDatKeepsEntriesAndServerFlagsAndRefusesAFileOfTheWrongLength()
		{
			// Both entries share ID 7; loading gives the second 8, and its 45-character
			// description is cut to 40.
			SavePg(new NumberItem(7, "+1 (555) 010-1111", "Server rule", true, false, true),
				new NumberItem(7, "5550102222", new string('d', 45), false, true, false));
			NumberItem[] loaded = NumberItem.StaticLoadLists();
			Assert.Equal(new[] { "7|+1 (555) 010-1111|Server rule|True|False|True", "8|5550102222|" + new string('d', 40) + "|False|True|False" },
				loaded.Select(n => string.Join("|", n.ID, n.Number, n.Description, n.BlockCalls, n.BlockMessage, n.IsServerRule)));

			// Cutting the file to 100 bytes gives it the wrong length, and loading it throws.
			File.WriteAllBytes(PgDat, File.ReadAllBytes(PgDat).Take(100).ToArray());
			Assert.ThrowsAny<Exception>(() => NumberItem.StaticLoadLists());
		}
	}
}
