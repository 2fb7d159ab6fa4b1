using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SoldeRia;
using SoldeRia.CustomControls;
using SoldeRia.FW;
using SoldeRia.SecurityShield;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The firewall module: its screen, levels, rule list, wizard, log and the service's SetFirewall.
	/// The driver stand-in writes what it was given to bin/fwctrl.state.
	/// </summary>
	public class FWTests : IDisposable
	{
		private static readonly string RulesFile = FileManagement.GetAbsolutePath("smfwrules");
		private static readonly string LogFile = Path.Combine(Utility.GetAppDir(), "logs", "firewall.log");
		private static readonly string StateFile = Path.Combine(Utility.GetAppDir(), "fwctrl.state");

		// A: blocks 10.0.0.* both ways; B: disabled; C: server rule, inbound; D: disabled server rule.
		private static FwRule A() { return new FwRule(true, false, false, true, true, 1000, 2000, 0x0A000000, 0xFFFFFF00, "Block ten"); }
		private static FwRule B() { return new FwRule(true, true, false, true, false, 22, 22, 0, 0, "Disabled ssh"); }
		private static FwRule C() { return new FwRule(false, false, true, false, true, 443, 443, 0xC0A80101, 0xFFFFFFFF, "Server https"); }
		private static FwRule D() { return new FwRule(true, true, true, true, false, 25, 25, 0, 0, "Server smtp off"); }

		private const string LineAOut = "rule block=1 outbound=1 ports=1000-2000 ip=10.0.0.0 mask=255.255.255.0";
		private const string LineAIn = "rule block=1 outbound=0 ports=1000-2000 ip=10.0.0.0 mask=255.255.255.0";
		private const string LineC = "rule block=0 outbound=0 ports=443-443 ip=192.168.1.1 mask=255.255.255.255";
		private const string LineD = "rule block=1 outbound=1 ports=25-25 ip=0.0.0.0 mask=0.0.0.0";

		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts and ends with no rules
		/// file, no log, no driver state, Off and unlocked.
		/// </summary>
		public FWTests()
		{
			Clean();
		}

		public void Dispose()
		{
			Clean();
		}

		private static void Clean()
		{
			File.Delete(RulesFile);
			File.Delete(LogFile);
			File.Delete(StateFile);
			// A fresh install has no logs folder: the first log line makes it.
			string logs = Path.GetDirectoryName(LogFile);
			// Deleted only when empty: Directory.Delete without recursion fails on a folder that
			// still holds files.
			if (Directory.Exists(logs) && Directory.GetFileSystemEntries(logs).Length == 0)
			{
				Directory.Delete(logs);
			}
			SetLocked(false);
			ProfileManager.GetProfile().FWLevel = FirewallLevels.Off;
			Utility.SetRegistryValue("FWState", 0);
		}

		private static void SetLocked(bool locked)
		{
			ProfileManager profile = ProfileManager.GetProfile();
			// Locking has no public setter, so the private fields are set directly; renaming
			// m_settings or m_fwLocked breaks every locked test.
			object settings = typeof(ProfileManager).GetField("m_settings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(profile);
			settings.GetType().GetField("m_fwLocked").SetValue(settings, locked);
		}

		private static void SaveRules(params FwRule[] rules)
		{
			// The rule list is shared in memory across tests, so it is emptied before the given
			// rules are added and saved.
			FwRuleController.GetRules().Clear();
			foreach (FwRule rule in rules)
			{
				FwRuleController.AddRule(rule);
			}
			FwRuleController.SaveFirewallRulesToFile(RulesFile);
		}

		/// <summary>
		/// The driver as the stand-in keeps it: enabled, default, then the rules in order.
		/// </summary>
		private static string Driver()
		{
			// Newlines become "|" so the whole state compares as one string with State(); a
			// missing file reads as "".
			return File.Exists(StateFile) ? File.ReadAllText(StateFile).Trim().Replace("\n", "|") : "";
		}

		private static string State(bool enabled, bool block, params string[] rules)
		{
			List<string> lines = new List<string>();
			lines.Add("enabled=" + (enabled ? 1 : 0));
			lines.Add("default=" + (block ? "block" : "allow"));
			lines.AddRange(rules);
			return string.Join("|", lines.ToArray());
		}

		private static string[] Descriptions()
		{
			return FwRuleController.GetRules().ConvertAll(r => r.description).ToArray();
		}

		private static void Click(object form, string handler)
		{
			Ui.Call(form, handler, null, EventArgs.Empty);
		}

		private static void Showed(string text)
		{
			Assert.True(Ui.AnyShown(text), "shown: " + string.Join(" / ", Ui.Shown.ToArray()));
		}

		private static T F<T>(object owner, string name)
		{
			return Ui.Field<T>(owner, name);
		}

		/// <summary>
		/// Fills the wizard's four pages and finishes: ip null means All IPs, port "a-b" a range.
		/// </summary>
		private static Func<Form, bool> Wizard(string description, string[] ip, string port, int direction)
		{
			return Ui.With(wiz =>
			{
				F<TextBox>(wiz, "txtDescription").Text = description;
				Click(wiz, "menuItem2_Click");
				if (ip != null)
				{
					F<CheckBox>(wiz, "cbxIP").Checked = false;
					for (int i = 0; i < 4; i++)
					{
						F<TextBox>(wiz, "Box" + (i + 1)).Text = ip[i];
					}
				}
				Click(wiz, "menuItem11_Click");
				string[] ports = port.Split('-');
				// One port fills both the single box and both range boxes; only the checked option
				// decides which is used.
				F<CheckBox>(wiz, ports.Length == 1 ? "cbxSingle" : "cbxRange").Checked = true;
				F<TextBox>(wiz, "txtSingle").Text = ports[0];
				F<TextBox>(wiz, "txtRange1").Text = ports[0];
				F<TextBox>(wiz, "txtRange2").Text = ports[ports.Length - 1];
				Click(wiz, "menuItem6_Click");
				// Index 2 gives a rule for both directions, index 1 outbound only.
				F<ComboBox>(wiz, "cbxTCPUDP").SelectedIndex = direction;
				Click(wiz, "menuItem8_Click");
			});
		}

		[Fact]
		public void Screen_OpensFromLauncherWithProfileLevel_LockedGreysIt()
		{
			ProfileManager.GetProfile().FWLevel = FirewallLevels.Low;
			ModuleLoader loader = new ModuleLoader();
			loader.FindModules();
			Assert.Equal("Firewall", ModuleLoader.GetDescriptiveName("FWModule"));
			Assert.NotNull(loader.GetBitmap("FWModule"));

			int index = -1;
			bool enabled = false;
			Func<Form, bool> look = Ui.With(f =>
			{
				ComboBox level = F<ComboBox>(F<FWMainSettings>(f, "fwMainSettings1"), "cmbSecurity");
				index = level.SelectedIndex;
				enabled = level.Enabled;
				f.DialogResult = DialogResult.Cancel;
			});
			bool started = false;
			Ui.Run(() => started = loader.StartForm("FWModule"), look);
			Assert.True(started);
			// Levels sit in the box as Off = 0, Low = 1, High = 2.
			Assert.Equal(1, index);
			Assert.True(enabled);

			SetLocked(true);
			Ui.Run(() => loader.StartForm("FWModule"), look);
			Assert.False(enabled);
		}

		[Fact]
		public void Level_HighLowOff_AppliesRulesSavesAndLogs()
		{
			SaveRules(A(), B(), C());
			using (FWGUI gui = new FWGUI())
			{
				ComboBox level = F<ComboBox>(F<FWMainSettings>(gui, "fwMainSettings1"), "cmbSecurity");

				level.SelectedIndex = 2;
				// High: enabled with default block; A gives an outbound and an inbound line, B is
				// left out as disabled, C gives its inbound line.
				Assert.Equal(State(true, true, LineAOut, LineAIn, LineC), Driver());
				Assert.Equal(FirewallLevels.High, ProfileManager.GetProfile().FWLevel);
				// FWState holds the same index as the box.
				Assert.Equal(2, Utility.GetRegistryValue("FWState", -1));

				level.SelectedIndex = 1;
				Assert.Equal(State(true, false, LineAOut, LineAIn, LineC), Driver());
				Assert.Equal(FirewallLevels.Low, ProfileManager.GetProfile().FWLevel);

				level.SelectedIndex = 0;
				Assert.StartsWith("enabled=0|", Driver());
				Assert.Equal(FirewallLevels.Off, ProfileManager.GetProfile().FWLevel);
				Assert.Equal(0, Utility.GetRegistryValue("FWState", -1));

				// A driver that will not enable: the box falls back to Off and the screen is usable again.
				File.Delete(StateFile);
				Directory.CreateDirectory(StateFile);
				try
				{
					level.SelectedIndex = 2;
				}
				finally
				{
					Directory.Delete(StateFile);
					// Clean() does not remove the .new file, so it is deleted here.
					File.Delete(StateFile + ".new");
				}
				// After the failed enable the box falls back to Off, the menus are enabled again
				// and the wait cursor is gone.
				Assert.Equal(0, level.SelectedIndex);
				Assert.True(F<MenuItem>(gui, "mnuMenu_PortList").Enabled);
				Assert.NotEqual(Cursors.WaitCursor, Cursor.Current);
			}
			string log = File.ReadAllText(LogFile);
			Assert.Contains("Mode changed to High", log);
			Assert.Contains("Mode changed to Low", log);
			Assert.Contains("Mode changed to Off", log);
		}

		[Fact]
		public void Level_ControlWithNoSubscribers_AppliesAndSaves()
		{
			using (FWMainSettings settings = new FWMainSettings())
			{
				F<ComboBox>(settings, "cmbSecurity").SelectedIndex = 1;
			}
			Assert.Equal(FirewallLevels.Low, ProfileManager.GetProfile().FWLevel);
			Assert.Equal(1, Utility.GetRegistryValue("FWState", -1));
		}

		[Fact]
		public void ActivityLog_ShowsLines_ClearLogDeletesIt()
		{
			ShowFwLog.SaveFile(LogFile, "Mode changed to High\r\n", FileMode.Append);
			ShowFwLog.SaveFile(LogFile, "Mode changed to Off\r\n", FileMode.Append);
			List<string> lines = new List<string>();
			using (FWGUI gui = new FWGUI())
			{
				Ui.Run(() => Click(gui, "mnuMenu_ActivityLog_Click"), Ui.With(log =>
				{
					foreach (ListViewItem item in F<ListView>(log, "userListBox1").Items)
					{
						lines.Add(item.Text);
					}
					log.DialogResult = DialogResult.Cancel;
				}));
			}
			Assert.Equal(2, lines.Count);
			// Each row carries a prefix before the text, hence EndsWith with a leading space.
			Assert.EndsWith(" Mode changed to High", lines[0]);
			Assert.EndsWith(" Mode changed to Off", lines[1]);

			using (LogView log = new LogView("firewall.log"))
			{
				// No keeps the log; only Yes deletes the file.
				Ui.Run(() => Click(log, "menuItem2_Click"), Ui.Reply(DialogResult.No));
				Assert.True(File.Exists(LogFile));
				Ui.Run(() => Click(log, "menuItem2_Click"), Ui.Reply(DialogResult.Yes));
				Assert.False(File.Exists(LogFile));
			}
		}

		[Fact]
		public void Unlicensed_ReDoRulesAndSetFirewall_SetDriverOff()
		{
			SaveRules(A());
			ProfileManager.GetProfile().FWLevel = FirewallLevels.High;
			ManagedFWAPI.SetHigh();
			Assert.StartsWith("enabled=1|", Driver());
			ManagedFWAPI.ReDoRules();
			// Unlicensed, ReDoRules turns the driver off even though the profile is High.
			Assert.StartsWith("enabled=0|", Driver());

			ManagedFWAPI.SetHigh();
			new FWModule().SetFirewall();
			Assert.StartsWith("enabled=0|", Driver());
		}

		[Fact]
		public void SetFirewall_AsTheService_LoadsRulesAppliesAndLogsChange()
		{
			SaveRules(C(), A());
			// The list is emptied so SetFireWall has to load it from the file, in saved order.
			FwRuleController.GetRules().Clear();
			// The driver is left enabled at High, so applying Off is a change and gets logged.
			File.WriteAllText(StateFile, "enabled=1\ndefault=block\n");
			Utility.SetRegistryValue("FWState", 2);
			ModuleLoader service = new ModuleLoader();
			service.FindModules();
			Assert.True(service.StartModule("FWModule"));

			service.SetFireWall();
			Assert.Equal(new[] { "Server https", "Block ten" }, Descriptions());
			// Unlicensed here: the level applied is Off whatever the profile says.
			Assert.StartsWith("enabled=0|", Driver());
			Assert.Equal(0, Utility.GetRegistryValue("FWState", -1));
			Assert.Contains("Mode changed to Off", File.ReadAllText(LogFile));

			// No change, no line.
			File.Delete(LogFile);
			service.SetFireWall();
			Assert.False(File.Exists(LogFile));
		}

		[Fact]
		public void RuleList_AddEditAndViewThroughWizard_SavedAndReapplied()
		{
			SaveRules(C());
			File.WriteAllText(StateFile, "enabled=1\ndefault=block\n");
			using (frmFWRuleList list = new frmFWRuleList(false))
			{
				Ui.Run(() => Click(list, "AddRule_Click"), Wizard("Web out", new[] { "192", "168", "1", "*" }, "8000-8080", 2));
				FwRule added = FwRuleController.GetRules()[1];
				Assert.Equal("Web out", added.description);
				Assert.True(added.inbound && added.outbound && !added.block && !added.serverRule);
				// "192.168.1.*" stores the wildcard octet as zero in both address and mask:
				// 0xC0A80100 with mask 0xFFFFFF00.
				Assert.Equal(new uint[] { 8000, 8080, 0xC0A80100, 0xFFFFFF00 }, new uint[] { added.minPort, added.maxPort, added.ipAddress, added.ipMask });
				// Re-applied to the driver: unlicensed, that is Off.
				Assert.StartsWith("enabled=0|", Driver());
				// Each rule takes 72 bytes in the file, so two rules make 144 whatever the
				// description length.
				Assert.Equal(2 * 72, new FileInfo(RulesFile).Length);

				// Edit: the wizard shows the stored rule, the change replaces it.
				string[] shown = null;
				Ui.Run(() => Click(list, "menuItem4_Click"), Ui.With(wiz =>
				{
					shown = Array.ConvertAll(new[] { "Box1", "Box2", "Box3", "Box4", "txtRange1", "txtRange2" }, n => F<TextBox>(wiz, n).Text);
					F<CheckBox>(wiz, "cbxSingle").Checked = true;
					F<TextBox>(wiz, "txtSingle").Text = "8443";
					F<TextBox>(wiz, "txtDescription").Text = "Web edited";
					Click(wiz, "menuItem8_Click");
				}));
				// Octets and range come back as stored, the wildcard shown as "*".
				Assert.Equal(new[] { "192", "168", "1", "*", "8000", "8080" }, shown);
				Assert.Equal(new[] { "Server https", "Web edited" }, Descriptions());
				// A single port sets both ends of the range.
				Assert.Equal(8443, FwRuleController.GetRules()[1].minPort);
				Assert.Equal(8443, FwRuleController.GetRules()[1].maxPort);

				// View: a server rule is read-only.
				F<FWRuleList>(list, "fwRuleList").SelectedIndex = 0;
				// A server rule can only be viewed, so the edit item reads "View".
				Assert.Equal("View", F<MenuItem>(list, "mnuEdit").Text);
				bool readOnly = false;
				Ui.Run(() => Click(list, "menuItem4_Click"), Ui.With(wiz =>
				{
					readOnly = F<TextBox>(wiz, "txtDescription").ReadOnly;
					F<TextBox>(wiz, "txtDescription").Text = "Changed";
					Click(wiz, "menuItem8_Click");
				}));
				Assert.True(readOnly);
				Assert.Equal("Server https", FwRuleController.GetRules()[0].description);
			}
			FwRuleController.LoadFirewallRulesFromFile(RulesFile);
			Assert.Equal(new[] { "Server https", "Web edited" }, Descriptions());
		}

		[Fact]
		public void RuleList_DeleteDisableCopyRestoreDefaults_SavedAndReapplied()
		{
			SaveRules(A(), C());
			using (frmFWRuleList list = new frmFWRuleList(false))
			{
				FWRuleList rules = F<FWRuleList>(list, "fwRuleList");
				// Reloading the file must give the same list as memory, proving each action was
				// saved.
				Action check = () =>
				{
					string[] inMemory = Descriptions();
					FwRuleController.LoadFirewallRulesFromFile(RulesFile);
					Assert.Equal(inMemory, Descriptions());
				};

				rules.SelectedIndex = 0;
				// The driver is set enabled again so the Off prefix afterwards shows the rules
				// were re-applied.
				File.WriteAllText(StateFile, "enabled=1\ndefault=block\n");
				Click(list, "menuItemDisable_Click");
				Assert.True(FwRuleController.GetRules()[0].disable);
				Assert.Equal("Enable", F<MenuItem>(list, "mnuDisable").Text);
				Assert.StartsWith("enabled=0|", Driver());
				check();
				Assert.True(FwRuleController.GetRules()[0].disable);

				Click(list, "menuItemDuplicate_Click");
				rules.SelectedIndex = 0;
				Click(list, "menuItemDuplicate_Click");
				rules.SelectedIndex = 1;
				Click(list, "menuItemDuplicate_Click");
				// Copies go to the end; a second copy of the same rule is numbered "Copy 2 of".
				Assert.Equal(new[] { "Block ten", "Server https", "Copy of Block ten", "Copy 2 of Block ten", "Copy of Server https" }, Descriptions());
				// A copy of a server rule is an ordinary rule.
				Assert.False(FwRuleController.GetRules()[4].serverRule);
				check();

				rules.SelectedIndex = 2;
				Click(list, "menuItem5_Click");
				Assert.Equal(new[] { "Block ten", "Server https", "Copy 2 of Block ten", "Copy of Server https" }, Descriptions());
				// Deleting row 2 leaves the selection on the row above.
				Assert.Equal(1, rules.SelectedIndex);
				check();

				// Cancel keeps the list; OK replaces every rule with the defaults.
				Ui.Run(() => Click(list, "menuItem8_Click"), Ui.Reply(DialogResult.Cancel));
				Assert.Equal(4, FwRuleController.GetRules().Count);
				Ui.Run(() => Click(list, "menuItem8_Click"), Ui.Reply(DialogResult.OK));
				Assert.Contains("DNS", Descriptions());
				Assert.DoesNotContain("Block ten", Descriptions());
				check();
				Assert.Equal(rules.Count, FwRuleController.GetRules().Count);
			}
		}

		[Fact]
		public void RuleList_TappingARowOpensThatRule()
		{
			SaveRules(A(), B(), C());
			using (frmFWRuleList list = new frmFWRuleList(false))
			{
				list.Show();
				Application.DoEvents();
				RuleListView view = F<FWRuleList>(list, "fwRuleList").RuleList;
				// Aims mid-way into the second row, with 4 px above the first row and 40 px rows:
				// 4 + 40 + 20 = 64, which must select "Disabled ssh".
				Cursor.Position = view.PointToScreen(new Point(20, 4 + 40 + 20));
				Application.DoEvents();
				string opened = null;
				Ui.Run(() => Ui.Call(view, "OnClick", EventArgs.Empty), Ui.With(wiz =>
				{
					opened = F<TextBox>(wiz, "txtDescription").Text;
					wiz.DialogResult = DialogResult.Cancel;
				}));
				Assert.Equal("Disabled ssh", opened);
				Assert.Equal(1, view.SelectedIndex);

				// Below the last row: nothing is selected, and Up stays on the rules.
				F<FWRuleList>(list, "fwRuleList").Remove(2);
				F<FWRuleList>(list, "fwRuleList").Remove(1);
				Cursor.Position = view.PointToScreen(new Point(20, 4 + 3 * 40 + 20));
				Application.DoEvents();
				Ui.Run(() => Ui.Call(view, "OnClick", EventArgs.Empty));
				Assert.Empty(Ui.Shown);
				Ui.Call(view, "OnKeyDown", new KeyEventArgs(Keys.Up));
				// With no row selected, Up keeps the selection at -1 rather than moving onto a
				// row.
				Assert.Equal(-1, view.SelectedIndex);
			}
		}

		[Fact]
		public void RuleList_LockedProfile_MenusOffAndNothingSaved()
		{
			SaveRules(A());
			SetLocked(true);
			using (frmFWRuleList list = new frmFWRuleList(true))
			{
				foreach (string item in new[] { "mnuAdd", "mnuDelete", "mnuDisable", "mnuDuplicate", "mnuDefault" })
				{
					Assert.False(F<MenuItem>(list, item).Enabled, item);
				}
				Assert.Equal("View", F<MenuItem>(list, "mnuEdit").Text);
				bool readOnly = false, canToggle = true;
				Ui.Run(() => Click(list, "menuItem4_Click"), Ui.With(wiz =>
				{
					readOnly = F<TextBox>(wiz, "txtDescription").ReadOnly;
					// Locked, the enable box in the wizard cannot be changed either.
					canToggle = F<CheckBox>(wiz, "checkBoxEnableRule").Enabled;
					F<TextBox>(wiz, "txtDescription").Text = "Changed";
					Click(wiz, "menuItem8_Click");
				}));
				Assert.True(readOnly);
				Assert.False(canToggle);
				Assert.Equal(new[] { "Block ten" }, Descriptions());
			}
		}

		[Fact]
		public void Wizard_PageChecks()
		{
			List<FirewallRule> returned = new List<FirewallRule>();
			using (Wiz wiz = new Wiz(r => returned.Add(r)))
			{
				// The page number is read after each click; an unchanged page means the check
				// refused to move on.
				Func<string, int> next = handler => { Ui.Run(() => Click(wiz, handler)); return F<int>(wiz, "currentPage"); };

				Assert.Equal(1, next("menuItem2_Click"));
				Showed("Please enter a description");
				F<TextBox>(wiz, "txtDescription").Text = "Rule";
				Assert.Equal(2, next("menuItem2_Click"));

				F<CheckBox>(wiz, "cbxIP").Checked = false;
				F<TextBox>(wiz, "Box1").Text = "10";
				Assert.Equal(2, next("menuItem11_Click"));
				Showed("Please input a complete IP address");
				F<TextBox>(wiz, "Box2").Text = "300";
				F<TextBox>(wiz, "Box3").Text = "*";
				F<TextBox>(wiz, "Box4").Text = "1";
				Assert.Equal(2, next("menuItem11_Click"));
				Showed("Must be between 0 and 255");
				// Four wildcards, then back to a single one: only that octet stays masked.
				F<TextBox>(wiz, "Box1").Text = "*";
				F<TextBox>(wiz, "Box2").Text = "*";
				F<TextBox>(wiz, "Box4").Text = "*";
				Assert.Equal(3, next("menuItem11_Click"));
				// Back to the address page, where one wildcard replaces the four.
				Assert.Equal(2, next("menuItem5_Click"));
				F<TextBox>(wiz, "Box1").Text = "10";
				F<TextBox>(wiz, "Box2").Text = "255";
				F<TextBox>(wiz, "Box4").Text = "1";
				Type(F<TextBox>(wiz, "Box3"), "*");
				Assert.Equal(3, next("menuItem11_Click"));

				F<CheckBox>(wiz, "cbxAll").Checked = false;
				Assert.Equal(3, next("menuItem6_Click"));
				Showed("Please select an option");
				F<CheckBox>(wiz, "cbxSingle").Checked = true;
				// One past the highest port.
				F<TextBox>(wiz, "txtSingle").Text = "65536";
				Assert.Equal(3, next("menuItem6_Click"));
				Showed("between 0 and 65535");
				F<CheckBox>(wiz, "cbxRange").Checked = true;
				F<TextBox>(wiz, "txtRange1").Text = "200";
				F<TextBox>(wiz, "txtRange2").Text = "100";
				Assert.Equal(3, next("menuItem6_Click"));
				Showed("first port must not be greater");
				// 200-300 is valid, so the wizard reaches the direction page.
				F<TextBox>(wiz, "txtRange2").Text = "300";
				Assert.Equal(4, next("menuItem6_Click"));

				F<ComboBox>(wiz, "cbxTCPUDP").SelectedIndex = 1;
				Ui.Run(() => Click(wiz, "menuItem8_Click"));
				Assert.Empty(Ui.Shown);
				FirewallRule rule = Assert.Single(returned);
				Assert.Equal("10.255.0.1", string.Join(".", new[] { rule.IP.Address >> 24, (rule.IP.Address >> 16) & 255, (rule.IP.Address >> 8) & 255, rule.IP.Address & 255 }));
				// Only the third octet, which was typed as a wildcard, is masked: 0xFFFF00FF, and
				// the address has 0 there.
				Assert.Equal(0xFFFF00FFu, rule.IPMask);
				Assert.Equal(new uint[] { 200, 300 }, new[] { rule.MinPort, rule.MaxPort });
				Assert.True(rule.FilterOutbound && !rule.FilterInbound);
			}

			// All IPs and all ports: refused, nothing returned.
			returned.Clear();
			using (Wiz wiz = new Wiz(r => returned.Add(r)))
			{
				// A fresh wizard covers all addresses and all ports, which finishing refuses.
				Ui.Run(() => Click(wiz, "menuItem8_Click"));
				Showed("cannot cover all IP addresses and all ports");
				Assert.Empty(returned);
			}

			// Four wildcards, then a narrower address with all ports: accepted.
			using (Wiz wiz = new Wiz(r => returned.Add(r)))
			{
				F<TextBox>(wiz, "txtDescription").Text = "Rule";
				Click(wiz, "menuItem2_Click");
				F<CheckBox>(wiz, "cbxIP").Checked = false;
				foreach (string box in new[] { "Box1", "Box2", "Box3", "Box4" })
				{
					F<TextBox>(wiz, box).Text = "*";
				}
				Click(wiz, "menuItem11_Click");
				Click(wiz, "menuItem5_Click");
				F<TextBox>(wiz, "Box1").Text = "10";
				Click(wiz, "menuItem11_Click");
				Click(wiz, "menuItem6_Click");
				Ui.Run(() => Click(wiz, "menuItem8_Click"));
				Assert.Empty(Ui.Shown);
			}
			// All ports, then a narrower range with all IPs: accepted.
			using (Wiz wiz = new Wiz(r => returned.Add(r)))
			{
				F<TextBox>(wiz, "txtDescription").Text = "Rule";
				Click(wiz, "menuItem2_Click");
				Click(wiz, "menuItem11_Click");
				F<CheckBox>(wiz, "cbxRange").Checked = true;
				F<TextBox>(wiz, "txtRange1").Text = "0";
				// 0-65535 counts as all ports, so with all addresses it would be refused; it is
				// narrowed to 1024 below.
				F<TextBox>(wiz, "txtRange2").Text = "65535";
				Click(wiz, "menuItem6_Click");
				Click(wiz, "menuItem7_Click");
				F<TextBox>(wiz, "txtRange2").Text = "1024";
				Click(wiz, "menuItem6_Click");
				Ui.Run(() => Click(wiz, "menuItem8_Click"));
				Assert.Empty(Ui.Shown);
			}
			Assert.Equal(2, returned.Count);
			Assert.Equal(new uint[] { 0x0A000000, 0xFF000000, 0, 65535 }, new uint[] { (uint)returned[0].IP.Address, returned[0].IPMask, returned[0].MinPort, returned[0].MaxPort });
			Assert.Equal(new uint[] { 0, 0, 0, 1024 }, new uint[] { (uint)returned[1].IP.Address, returned[1].IPMask, returned[1].MinPort, returned[1].MaxPort });
		}

		/// <summary>
		/// Types into a text box as the keyboard does.
		/// </summary>
		private static void Type(TextBox box, string keys)
		{
			foreach (char key in keys)
			{
				// Sends WM_CHAR for each character, so the box's own key handling runs rather than
				// a plain Text assignment; reading Handle creates the window if needed.
				Ui.Call(box, "WndProc", Message.Create(box.Handle, 0x0102, (IntPtr)key, IntPtr.Zero));
			}
		}

		[Fact]
		public void Driver_GetsEnabledRulesBothDirectionsAndOnlyServerRulesWhenLocked()
		{
			SaveRules(A(), B(), C(), D());
			Assert.True(ManagedFWAPI.SetHigh());
			Assert.Equal(State(true, true, LineAOut, LineAIn, LineC), Driver());
			SetLocked(true);
			Assert.True(ManagedFWAPI.SetLow());
			// Locked, only server rules reach the driver: A drops out, and D is sent although
			// disabled; C stays inbound only, D outbound only.
			Assert.Equal(State(true, false, LineC, LineD), Driver());
			Assert.True(ManagedFWAPI.SetOff());
			Assert.StartsWith("enabled=0|", Driver());
		}

		[Fact]
		public void Rules_FileRoundTrip_MissingFileGivesDefaults()
		{
			// A 45-character description comes back cut to 40 characters, while the record keeps
			// its 72 bytes.
			FwRule longName = new FwRule(false, true, true, false, true, 0, 65535, 0xFFFFFFFF, 0xFF00FF00, new string('x', 45));
			SaveRules(A(), longName);
			Assert.Equal(2 * 72, new FileInfo(RulesFile).Length);
			FwRuleController.GetRules().Clear();
			FwRuleController.LoadFirewallRulesFromFile(RulesFile);
			FwRule back = FwRuleController.GetRules()[1];
			Assert.Equal(new string('x', 40), back.description);
			Assert.True(!back.block && back.disable && back.serverRule && !back.outbound && back.inbound);
			Assert.Equal(new uint[] { 0, 65535, 0xFFFFFFFF, 0xFF00FF00 }, new uint[] { back.minPort, back.maxPort, back.ipAddress, back.ipMask });
			Assert.Equal("Block ten", FwRuleController.GetRules()[0].description);

			File.Delete(RulesFile);
			FwRuleController.LoadFirewallRulesFromFile(RulesFile);
			Assert.Contains("DNS", Descriptions());
			// A missing file gives the default rules in memory without writing a new file.
			Assert.False(File.Exists(RulesFile));
		}
	}
}
