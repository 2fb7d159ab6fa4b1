using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using SoldeRia;
using SoldeRia.BR;
using SoldeRia.SecurityShield;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Backup and restore (BRModule.dll): the phone's contacts and calendar go to the server
	/// stand-in (port 80, as the restore URL drops the port) and come back.
	/// </summary>
	public class BRTests : IDisposable
	{
		static readonly string StorePath = Path.Combine(Utility.GetAppDir(), "pocketoutlook.xml");
		/// <summary>
		/// vCardManager is not public, so it is taken from the module's assembly. V calls its
		/// static methods by name.
		/// </summary>
		static readonly Type VCards = typeof(BRModule).Assembly.GetType("SoldeRia.BR.vCardManager");
		readonly List<string> tokens = new List<string>();

		public BRTests()
		{
			// Deleting this file empties the phone's store, and the restore tests rely on that.
			File.Delete(StorePath);
		}

		public void Dispose()
		{
			File.Delete(StorePath);
			// This is called with no entries, so the next test does not see this test's SIM
			// entries.
			SimWrap.SimulateSimEntries();
			foreach (string t in tokens)
			{
				File.Delete(Path.Combine(Utility.GetAppDir(), "backups", t + ".txt"));
			}
		}

		static Contact Alice()
		{
			Contact c = new Contact();
			c.LastName = "Smith"; c.FirstName = "Alice"; c.MiddleName = "May"; c.Title = "Dr."; c.Suffix = "Jr.";
			c.Nickname = "Ali"; c.Body = "Met at the fair";
			c.CompanyName = "Acme"; c.Department = "Sales"; c.JobTitle = "Manager";
			c.HomeTelephoneNumber = "111"; c.Home2TelephoneNumber = "112"; c.MobileTelephoneNumber = "222";
			c.BusinessTelephoneNumber = "333"; c.Business2TelephoneNumber = "334";
			c.HomeFaxNumber = "444"; c.BusinessFaxNumber = "555"; c.PagerNumber = "666";
			c.HomeAddressStreet = "1 Main St"; c.HomeAddressCity = "Springfield"; c.HomeAddressState = "IL";
			c.HomeAddressPostalCode = "62701"; c.HomeAddressCountry = "USA";
			c.OtherAddressStreet = "9 Side Rd"; c.OtherAddressCity = "Shelbyville"; c.OtherAddressState = "IN";
			c.OtherAddressPostalCode = "46176"; c.OtherAddressCountry = "USA";
			c.Email1Address = "alice@example.org"; c.Email2Address = "a2@example.org"; c.Email3Address = "a3@example.org";
			c.Birthday = new DateTime(1980, 4, 12);
			return c;
		}

		static Appointment Meeting(RecurrenceType type)
		{
			Appointment a = new Appointment();
			a.Subject = "Standup"; a.Location = "Room 4"; a.Categories = "Work";
			a.Body = "Agenda\r\nNotes";
			a.Start = new DateTime(2024, 3, 12, 9, 30, 0);
			a.End = new DateTime(2024, 3, 12, 10, 0, 0);
			a.BusyStatus = BusyStatus.Tentative;
			a.ReminderSet = true; a.ReminderMinutesBeforeStart = 15;
			a.RecurrencePattern.RecurrenceType = type;
			return a;
		}

		/// <summary>
		/// Two contacts and two appointments, one of them weekly, in the phone's store.
		/// </summary>
		static void FillStore()
		{
			OutlookSession os = new OutlookSession();
			os.Contacts.Items.Add(Alice());
			Contact bob = new Contact();
			bob.FirstName = "Bob"; bob.MobileTelephoneNumber = "+15550100";
			os.Contacts.Items.Add(bob);
			Appointment weekly = Meeting(RecurrenceType.Weekly);
			weekly.RecurrencePattern.DaysOfWeekMask = DaysOfWeek.Tuesday | DaysOfWeek.Thursday;
			weekly.RecurrencePattern.Occurrences = 10;
			os.Appointments.Items.Add(weekly);
			os.Appointments.Items.Add(Meeting(RecurrenceType.NoRecurrence));
		}

		static T V<T>(string method, params object[] args)
		{
			return (T)VCards.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
		}

		static Contact RoundTrip(Contact c)
		{
			return V<List<Contact>>("GetAllContacts", V<List<string>>("GetAllVCards", V<string>("ContactToVCard", c))).Single();
		}

		static List<Appointment> RoundTrip(Appointment a)
		{
			return V<List<Appointment>>("GetAllAppointments", V<List<string>>("GetAllVCalendars", V<string>("AppointmentToVCalendar", a)));
		}

		/// <summary>
		/// The token the server printed for the backup just sent (bounded wait).
		/// </summary>
		string Token(Server server)
		{
			// ReadLine may block, so it runs on a task, which lets the 30-second limit apply. A
			// null means the output has ended without a token.
			Task<string> read = Task.Run(delegate
			{
				string line;
				while ((line = server.ReadLine()) != null && !line.StartsWith("backup token: ")) { }
				return line == null ? null : line.Substring("backup token: ".Length);
			});
			Assert.True(read.Wait(30000), "no backup token printed");
			// The token is kept so that Dispose can delete the backup file written under it.
			tokens.Add(read.Result);
			return read.Result;
		}

		/// <summary>
		/// Opens BR from the loader as the launcher does, picks a menu item (then Back), and answers
		/// the windows that follow, the Status screen first, with (window, Status screen). Returns
		/// the Status rows as they were when the last answer ran.
		/// </summary>
		static string[] Screen(string item, params Func<Form, Form, bool>[] answers)
		{
			ModuleLoader loader = new ModuleLoader();
			Assert.True(loader.FindModules());
			Form status = null;
			string[] rows = null;
			List<Func<Form, bool>> all = new List<Func<Form, bool>>();
			all.Add(Ui.With(gui => gui.BeginInvoke(new Action(delegate
			{
				Ui.Call(gui, item, null, EventArgs.Empty);
				Ui.Call(gui, "mnuBack_Click", null, EventArgs.Empty);
			}))));
			foreach (Func<Form, Form, bool> answer in answers)
			{
				Func<Form, Form, bool> a = answer;
				all.Add(f =>
				{
					// The first window answered is taken as the Status screen. Its rows are read
					// again at every answer, so the returned rows are those of the last answer.
					status = status ?? f;
					rows = Ui.Field<ListView>(status, "listView1").Items.Cast<ListViewItem>()
						.Select(i => i.Text + ": " + i.SubItems[1].Text).ToArray();
					return a(f, status);
				});
			}
			// Closes whatever is still open if a window never comes, so that no test hangs.
			Timer watchdog = new Timer();
			// A Windows Forms timer ticks only on this thread's message loop, which runs while the
			// screens are open.
			watchdog.Interval = 60000;
			watchdog.Tick += delegate
			{
				watchdog.Stop();
				// Application.OpenForms lists windows in opening order. Reversing it closes a box
				// before the screen beneath it.
				foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList()) f.DialogResult = DialogResult.Cancel;
			};
			watchdog.Start();
			try
			{
				Ui.Run(() => Assert.True(loader.StartForm("BRModule")), all.ToArray());
			}
			finally
			{
				watchdog.Dispose();
			}
			return rows;
		}

		/// <summary>
		/// Backup from the screen: the Status screen runs at once, its result box ends it.
		/// </summary>
		static string[] Backup()
		{
			// The first answer is given the Status screen itself and only accepts it. The result
			// box that follows gets Done.
			return Screen("mnuMenu_Backup_Click", (status, same) => true, Done);
		}

		/// <summary>
		/// Answers a message box with OK and closes the Status screen with Done.
		/// </summary>
		static bool Done(Form box, Form status)
		{
			box.DialogResult = DialogResult.OK;
			// Done is queued on the Status screen's loop, so it runs after this answer has
			// returned.
			status.BeginInvoke(new Action(() => Ui.Call(status, "menuItem1_Click", null, EventArgs.Empty)));
			return true;
		}

		/// <summary>
		/// Answers a message box (if any) with OK and enters the token on the Status screen.
		/// </summary>
		static Func<Form, Form, bool> Enter(string token)
		{
			return (box, status) =>
			{
				// The first answer is given the Status screen itself, with no box to close yet.
				// Each later answer closes the error box left by the previous token.
				if (box != status)
					box.DialogResult = DialogResult.OK;
				status.BeginInvoke(new Action(delegate
				{
					Ui.Field<TextBox>(status, "textBox2").Text = token;
					Ui.Call(status, "mnuEnter_Click", null, EventArgs.Empty);
				}));
				return true;
			};
		}

		[Fact]
		public void Backup_from_the_screen_sends_the_store_to_the_server()
		{
			FillStore();
			// one SIM entry and an empty slot
			SimWrap.SimulateSimEntries(new SimWrap.SimPhoneBookEntry { lpszText = "Sim Sam", lpszAddress = "5550106666" }, default(SimWrap.SimPhoneBookEntry));
			using (Server server = new Server(80))
			{
				string[] rows = Backup();
				// The three contacts are Alice, Bob and the SIM entry. The empty SIM slot is not
				// counted.
				Assert.True(Ui.AnyShown("Backup and Restore: Contacts and appointments - Backed up: 3 contacts, 2 appointments."), string.Join(" | ", Ui.Shown));
				Assert.Equal(new[] { "Contacts: Backup sent", "Calendars: Backup sent" }, rows);
				string text = File.ReadAllText(Path.Combine(Utility.GetAppDir(), "backups", Token(server) + ".txt"));
				Assert.Equal(3, V<List<string>>("GetAllVCards", text).Count);
				// A weekly Tuesday and Thursday meeting with 10 occurrences is written as "W1 TU
				// TH #10".
				Assert.Contains("RRULE:W1 TU TH #10", text);
			}
		}

		[Fact]
		public void Backup_of_an_empty_store_or_to_a_stopped_server()
		{
			Environment.SetEnvironmentVariable("SHIELD_SOAP_URL", "http://127.0.0.1:1/solderia/services/smservice");
			string[] rows = Backup();
			Assert.True(Ui.AnyShown("There are no Contacts and no Calendars to be backed up."), string.Join(" | ", Ui.Shown));
			Assert.Equal(new[] { "Contacts: Nothing to Backup", "Calendars: Nothing to Backup" }, rows);

			FillStore();
			rows = Backup();
			Assert.True(Ui.AnyShown("Backup failed. Please try again later."), string.Join(" | ", Ui.Shown));
			Assert.Equal(new[] { "Contacts: Backup error", "Calendars: Backup error" }, rows);
		}

		[Fact]
		public void Restore_from_the_screen_checks_the_token_and_brings_the_store_back()
		{
			FillStore();
			using (Server server = new Server(80))
			{
				Assert.True(new BRModule().BackupData());
				string token = Token(server);
				File.Delete(StorePath);

				string[] rows = Screen("mnuMenu_Restore_Click",
					Enter("xyz"),
					Enter("0123456789"),
					Enter(token.ToUpperInvariant()),
					Done);
				string shown = string.Join(" | ", Ui.Shown);
				Assert.True(Ui.AnyShown("Token Error: Invalid token entered."), shown);
				Assert.True(Ui.AnyShown("Token Error: Invalid or expired token."), shown);
				Assert.True(Ui.AnyShown("Backup and Restore: Contacts and appointments - Restored: 2 contacts, 2 appointments."), shown);
				Assert.Equal(new[] { "Contacts: Restored", "Calendars: Restored" }, rows);
			}
			OutlookSession os = new OutlookSession();
			// Sorting by length puts "Smith, Alice" before "Bob" whatever the store's order.
			Assert.Equal(new[] { "Smith, Alice", "Bob" }, os.Contacts.Items.Select(c => c.FileAs).OrderByDescending(n => n.Length));
			Appointment weekly = os.Appointments.Items.Single(a => a.IsRecurring);
			Assert.Equal(DaysOfWeek.Tuesday | DaysOfWeek.Thursday, weekly.RecurrencePattern.DaysOfWeekMask);
			Assert.Equal(10, weekly.RecurrencePattern.Occurrences);
			// The body's line break comes back with a space on each side.
			Assert.Equal("Agenda \r\n Notes", weekly.Body);
		}

		[Fact]
		public void Module_backs_up_and_restores_without_the_screen()
		{
			FillStore();
			using (Server server = new Server(80))
			{
				ModuleLoader loader = new ModuleLoader();
				loader.FindModules();
				Assert.True(loader.StartModule("BRModule"));
				loader.BackupData();
				string token = Token(server);
				File.Delete(StorePath);

				BRModule module = new BRModule();
				// A well-formed but unknown token fails through the module and through
				// DeviceUtility alike, and the store stays empty.
				Assert.False(module.RestoreData("0123456789"));
				string result = null;
				DeviceUtility util = new DeviceUtility();
				util.CompletedWork += (s, e) => result = e.Result;
				Assert.False(util.Restore("0123456789"));
				Assert.Equal("Restore failed. Please try again later.", result);
				Assert.Empty(new OutlookSession().Contacts.Items);
				loader.RestoreData(token);
				// the same backup's contacts a second time are all there already
				string text = File.ReadAllText(Path.Combine(Utility.GetAppDir(), "backups", token + ".txt"));
				// AddContacts returns the number added. It is 0 here because every contact is
				// already in the store.
				Assert.Equal(0, V<int>("AddContacts", new OutlookSession(), V<List<Contact>>("GetAllContacts", V<List<string>>("GetAllVCards", text))));
			}
			OutlookSession os = new OutlookSession();
			Assert.Equal(2, os.Contacts.Items.Count());
			Assert.Equal(2, os.Appointments.Items.Count());
			Assert.Equal("Ali", os.Contacts.Items.Single(c => c.LastName == "Smith").Nickname);
		}

		[Fact]
		public void Contact_round_trip_keeps_its_fields()
		{
			Contact a = Alice();
			// The note gains an "=" and a trailing bare "\n", and both must survive the round
			// trip.
			a.Body += "\r\nCall = soon\n";
			Contact b = RoundTrip(a);
			// Every writable Contact property is compared.
			foreach (PropertyInfo p in typeof(Contact).GetProperties().Where(p => p.CanWrite))
			{
				Assert.True(Equals(p.GetValue(a, null), p.GetValue(b, null)), p.Name + ": " + p.GetValue(b, null));
			}

			// A nickname or note line must not be read as the name; a short address parameter is read too.
			Contact c = V<List<Contact>>("GetAllContacts", new List<string> { "\nN:Doe;John\nNICKNAME:Jo\nNOTE:nice\nBDAY:19990412\nADR;DOM:;;1 Main St;Town;ST;12345;USA\n" }).Single();
			Assert.Equal(new[] { "Doe", "John", "Jo", "nice", "1 Main St" }, new[] { c.LastName, c.FirstName, c.Nickname, c.Body, c.OtherAddressStreet });
			Assert.Equal(new DateTime(1999, 4, 12), c.Birthday);
		}

		[Fact]
		public void Appointment_round_trip_keeps_fields_and_each_recurrence_kind()
		{
			Appointment plain = RoundTrip(Meeting(RecurrenceType.NoRecurrence)).Single();
			Assert.Equal(new object[] { "Standup", "Room 4", "Work", "Agenda \r\n Notes", BusyStatus.Tentative, new DateTime(2024, 3, 12, 9, 30, 0), new DateTime(2024, 3, 12, 10, 0, 0), true, 15, false, false },
				new object[] { plain.Subject, plain.Location, plain.Categories, plain.Body, plain.BusyStatus, plain.Start, plain.End, plain.ReminderSet, plain.ReminderMinutesBeforeStart, plain.IsRecurring, plain.AllDayEvent });

			Appointment allDay = Meeting(RecurrenceType.NoRecurrence);
			allDay.AllDayEvent = true;
			Assert.True(RoundTrip(allDay).Single().AllDayEvent);
			// an all-day event with dates and no times
			Appointment dates = V<List<Appointment>>("GetAllAppointments", new List<string> { "\nBEGIN:VEVENT\nDTSTART:20240315\nDTEND:20240316\nEND:VEVENT\n" }).Single();
			// A date with no time is read as midnight and marks the event as all-day.
			Assert.Equal(new object[] { new DateTime(2024, 3, 15), true }, new object[] { dates.Start, dates.AllDayEvent });

			Appointment daily = Meeting(RecurrenceType.Daily);
			daily.RecurrencePattern.Interval = 2;
			AppointmentRecurrence r = RoundTrip(daily).Single().RecurrencePattern;
			// A pattern without an end comes back with NoEndDate set.
			Assert.Equal(new object[] { RecurrenceType.Daily, 2, true }, new object[] { r.RecurrenceType, r.Interval, r.NoEndDate });

			Appointment weekly = Meeting(RecurrenceType.Weekly);
			weekly.RecurrencePattern.DaysOfWeekMask = DaysOfWeek.Monday | DaysOfWeek.Friday;
			weekly.RecurrencePattern.PatternEndDate = new DateTime(2024, 6, 30);
			r = RoundTrip(weekly).Single().RecurrencePattern;
			Assert.Equal(new object[] { RecurrenceType.Weekly, DaysOfWeek.Monday | DaysOfWeek.Friday, new DateTime(2024, 6, 30), false },
				new object[] { r.RecurrenceType, r.DaysOfWeekMask, r.PatternEndDate, r.NoEndDate });

			Appointment byDay = Meeting(RecurrenceType.Monthly);
			byDay.RecurrencePattern.DayOfMonth = 15;
			byDay.RecurrencePattern.Occurrences = 6;
			r = RoundTrip(byDay).Single().RecurrencePattern;
			Assert.Equal(new object[] { RecurrenceType.Monthly, 15, 6 }, new object[] { r.RecurrenceType, r.DayOfMonth, r.Occurrences });

			Appointment byWeek = Meeting(RecurrenceType.Monthly);
			byWeek.RecurrencePattern.Instance = WeekOfMonth.Second;
			byWeek.RecurrencePattern.DaysOfWeekMask = DaysOfWeek.Tuesday;
			r = RoundTrip(byWeek).Single().RecurrencePattern;
			// A monthly pattern with a week instance comes back as MonthByNumber.
			Assert.Equal(new object[] { RecurrenceType.MonthByNumber, WeekOfMonth.Second, DaysOfWeek.Tuesday, true },
				new object[] { r.RecurrenceType, r.Instance, r.DaysOfWeekMask, r.NoEndDate });
			// and again from the MonthByNumber appointment it came back as
			r = RoundTrip(RoundTrip(byWeek).Single()).Single().RecurrencePattern;
			Assert.Equal(new object[] { RecurrenceType.MonthByNumber, WeekOfMonth.Second, DaysOfWeek.Tuesday, true },
				new object[] { r.RecurrenceType, r.Instance, r.DaysOfWeekMask, r.NoEndDate });

			Appointment yearly = Meeting(RecurrenceType.Yearly);
			yearly.RecurrencePattern.MonthOfYear = Month.March;
			yearly.RecurrencePattern.DayOfMonth = 12;
			r = RoundTrip(yearly).Single().RecurrencePattern;
			Assert.Equal(new object[] { RecurrenceType.Yearly, Month.March, 12 }, new object[] { r.RecurrenceType, r.MonthOfYear, r.DayOfMonth });
		}

		[Fact]
		public void Backup_text_splits_into_cards_and_calendars()
		{
			string raw = "BEGIN:VCALENDAR\nBEGIN:VEVENT\nSUMMARY:One\nDTSTART:20240101T100000Z\nEND:VEVENT\n" +
				"BEGIN:VEVENT\nSUMMARY:Two\nDTSTART:20240102T100000Z\nEND:VEVENT\nEND:VCALENDAR\n" +
				"begin:vcard\nN:A;B\nend:vcard\nBEGIN:VCARD\r\nN:C;D\r\nEND:VCARD\n" +
				"BEGIN:VCALENDAR\nBEGIN:VEVENT\nSUMMARY:Three\nEND:VEVENT\nEND:VCALENDAR";
			List<string> cards = V<List<string>>("GetAllVCards", raw);
			// The card markers are matched in any case. The text between them is kept with its own
			// line breaks.
			Assert.Equal(new[] { "\nN:A;B\n", "\r\nN:C;D\r\n" }, cards);
			Assert.Equal(new[] { "A", "C" }, V<List<Contact>>("GetAllContacts", cards).Select(c => c.LastName));
			List<string> calendars = V<List<string>>("GetAllVCalendars", raw);
			// Two calendars hold the three events.
			Assert.Equal(2, calendars.Count);
			Assert.Equal(new[] { "One", "Two", "Three" }, V<List<Appointment>>("GetAllAppointments", calendars).Select(a => a.Subject));
		}

		[Fact]
		public void Token_format_is_9_or_10_hex_digits()
		{
			using (Status status = new Status(Status.StatusMode.Restore))
			{
				foreach (string good in new[] { "123456789", "abcdefABCD" })
					Assert.True((bool)Ui.Call(status, "ProperlyFormattedToken", good), good);
				// Eight digits, eleven digits, a non-hex character and a leading space are all
				// rejected.
				foreach (string bad in new[] { "", "12345678", "12345678901", "12345678g", " 123456789" })
					Assert.False((bool)Ui.Call(status, "ProperlyFormattedToken", bad), bad);
			}
		}

		[Fact]
		public void Loader_reports_a_failed_backup()
		{
			FillStore();
			ModuleLoader loader = new ModuleLoader();
			loader.FindModules();
			Assert.True(loader.StartModule("BRModule"));
			Assert.False(loader.BackupData());
		}
	}
}
