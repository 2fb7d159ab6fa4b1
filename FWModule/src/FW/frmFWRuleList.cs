/*
 * Shows the firewall rules in a list and builds a menu whose items are enabled by the selected
 * rule's source and the profile lock. Each change follows the same order: update FwRuleController,
 * reapply with ManagedFWAPI.ReDoRules, save to the smfwrules file, rebuild the list from the
 * controller, then restore the selection. Because the list is always rebuilt in controller order,
 * a list index is also a controller index, and delete, replace and toggle rely on this. Add and
 * Edit open a Wiz dialog that returns its rule through SaveRule. The isNewRule flag tells SaveRule
 * whether to append the rule or replace the one at the selection.
 */
using System;
using System.Net;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;


using SoldeRia.CustomControls;
using SoldeRia.SecurityShield;

namespace SoldeRia.FW
{
	/// <summary>
	/// Summary description for frmFWRuleList.
	/// </summary>
	public class frmFWRuleList : System.Windows.Forms.Form
	{
		private SoldeRia.CustomControls.FWRuleList fwRuleList;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem mnuMain;
		private System.Windows.Forms.MenuItem mnuAdd;
		private System.Windows.Forms.MenuItem mnuEdit;
		private System.Windows.Forms.MenuItem mnuDelete;
		private System.Windows.Forms.MenuItem mnuDisable;
		private System.Windows.Forms.MenuItem mnuDuplicate;
		private System.Windows.Forms.MenuItem mnuDefault;
		private System.Windows.Forms.MainMenu EditPortMenu;
		private System.Windows.Forms.MenuItem mnuSave;
		private System.Windows.Forms.MenuItem mnuCancel;
		/// <summary>
		/// The menu layout is chosen from the selected rule's source, with None when no valid row
		/// is selected.
		/// </summary>
		private enum MenuModes
		{
			None = 0,
			Local = 1,
			Server = 2
		}
		public enum SettingsMode
		{
			EditPortList = 1,
			PortList = 2,
		}
		/// <summary>
		/// Set once in the constructor, this flag blocks SaveRule and forces the dialog into its
		/// locked view; SetMenuMode reads the profile lock instead.
		/// </summary>
		private bool m_locked;

		private System.Windows.Forms.MainMenu mainMenu1;

        private MenuModes lastMenuMode = MenuModes.None;

        /// <summary>
        /// Imported so the window that was in front before a modal Wiz dialog can be brought back
        /// once the dialog closes.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("coredll.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// AddRule_Click sets this to true and menuItem4_Click sets it to false before opening the
        /// dialog; SaveRule reads it and then clears it.
        /// </summary>
        private bool isNewRule = true;

        public frmFWRuleList(bool isLocked)
		{
		    // InitializeComponent must run first, because it creates the menu items that
		    // localizeStrings renames.
		    InitializeComponent();
            localizeStrings();            
            m_locked = isLocked;
            Text = ControllerClient.GetController().Brand;
            ReloadListData();


            Xlation x = Xlation.Instance;

            // mnuMain is left empty by the designer and only gets its submenu here; until then
            // SetMenuMode finds no Edit item and does nothing.
            mnuMain.MenuItems.Add(mnuAdd);
            mnuMain.MenuItems.Add(mnuEdit);
            mnuMain.MenuItems.Add(mnuDelete);
            mnuMain.MenuItems.Add(mnuDisable);
            mnuMain.MenuItems.Add(mnuDuplicate);
            mnuMain.MenuItems.Add(mnuDefault);
            mnuMain.Text = x.Get("XLmenu");

            fwRuleList.SelectedIndexChanged += new SoldeRia.CustomControls.FWRuleList.SelectedItemEventHandler(UpdateMainMenu);
		    // With an empty list no row is selected.
		    if (fwRuleList.Count > 0)
		    {
		        SetFWRuleIndex(0);
		    }
		    // A tap or the Return key in the inner list opens the same edit or view dialog as the
		    // Edit menu item.
		    fwRuleList.RuleList.ShowEditMode += new EventHandler(menuItem4_Click);
		}

        /// <summary>
        /// An index outside 0..Count-1 gives MenuModes.None; otherwise the selected rule's source
        /// picks Local or Server.
        /// </summary>
        private void UpdateMainMenu(object state, SelectionEventArgs sea)
        {
            int selectedIndex = fwRuleList.SelectedIndex;
                    
            if (selectedIndex < 0 || selectedIndex >= fwRuleList.Count)
            {
                SetMenuMode(MenuModes.None);
                return;
            }

            bool isLocal = (fwRuleList.SelectedItem.RuleSource == FirewallRule.RuleSources.Local);
            MenuModes newMenuMode = isLocal ? MenuModes.Local : MenuModes.Server;

            SetMenuMode(newMenuMode);
        }

        private void SetMenuMode(MenuModes mode)
        {
            int eindex = mnuMain.MenuItems.IndexOf(mnuEdit);
            int dindex = mnuMain.MenuItems.IndexOf(mnuDelete);
            int pindex = mnuMain.MenuItems.IndexOf(mnuDisable);
            int copyindex = mnuMain.MenuItems.IndexOf(mnuDuplicate);
            int addindex = mnuMain.MenuItems.IndexOf(mnuAdd);
            int dfindex = mnuMain.MenuItems.IndexOf(mnuDefault);
            // Returns when Edit is not yet in the submenu, because every index below would be -1.
            if (eindex == -1) { return; }

            // Look at Profile for current lock status instead of relying on m_locked in this class
            bool isLocked = ProfileManager.GetProfile().FWLocked;

            // All four flags hold the same value: true unless the profile is locked.
            bool toggleEnabled = (!isLocked) ? true : false;
            bool deleteEnabled = (!isLocked) ? true : false;
            bool addEnabled = (!isLocked) ? true : false;
            bool copyEnabled = (!isLocked) ? true : false;

            switch (mode)
            {
                // For a local rule, Edit is always on and the other items follow the lock.
                case MenuModes.Local:
                    mnuMain.MenuItems[eindex].Enabled = true;
                    mnuMain.MenuItems[dindex].Enabled = deleteEnabled;
                    mnuMain.MenuItems[pindex].Enabled = toggleEnabled;
                    mnuMain.MenuItems[addindex].Enabled = addEnabled;
                    mnuMain.MenuItems[copyindex].Enabled = copyEnabled;
                    break;

                // For a server rule, Delete is always off.
                case MenuModes.Server:
                    mnuMain.MenuItems[eindex].Enabled = true;
                    mnuMain.MenuItems[dindex].Enabled = false;
                    mnuMain.MenuItems[pindex].Enabled = toggleEnabled;
                    mnuMain.MenuItems[addindex].Enabled = addEnabled;
                    mnuMain.MenuItems[copyindex].Enabled = copyEnabled;                    
                    break;

                // With nothing selected, only Add, and Restore Defaults below, can be on.
                case MenuModes.None:
                default:
                    mnuMain.MenuItems[eindex].Enabled = false;
                    mnuMain.MenuItems[dindex].Enabled = false;
                    mnuMain.MenuItems[pindex].Enabled = false;
                    mnuMain.MenuItems[addindex].Enabled = addEnabled;
                    mnuMain.MenuItems[copyindex].Enabled = false;                    
                    break;
            }

            // Restore Defaults depends only on the lock, whatever the mode.
            mnuMain.MenuItems[dfindex].Enabled = !isLocked;

            bool currentEnabled = false;
            if (fwRuleList.SelectedItem != null)
            {
                currentEnabled = fwRuleList.SelectedItem.Enabled;
            }
            
            // The label names the action the toggle will take: an enabled rule shows XLdisable,
            // and no selection shows XLenable. Edit reads XLview unless the profile is unlocked
            // and the rule is local.
            mnuMain.MenuItems[pindex].Text = currentEnabled ? Xlation.Instance.Get("XLdisable") : Xlation.Instance.Get("XLenable");
            mnuMain.MenuItems[eindex].Text = (isLocked == false && mode == MenuModes.Local) ? Xlation.Instance.Get("XLedit") : Xlation.Instance.Get("XLview");
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mnuMain = new System.Windows.Forms.MenuItem();
            this.mnuAdd = new System.Windows.Forms.MenuItem();
            this.mnuEdit = new System.Windows.Forms.MenuItem();
            this.mnuDelete = new System.Windows.Forms.MenuItem();
            this.mnuDisable = new System.Windows.Forms.MenuItem();
            this.mnuDuplicate = new System.Windows.Forms.MenuItem();
            this.mnuDefault = new System.Windows.Forms.MenuItem();
            this.EditPortMenu = new System.Windows.Forms.MainMenu();
            this.mnuSave = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.fwRuleList = new SoldeRia.CustomControls.FWRuleList();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.mnuMain);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "&Done";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // mnuMain
            // 
            this.mnuMain.Text = "";
            // 
            // mnuAdd
            // 
            this.mnuAdd.Text = "&Add";
            this.mnuAdd.Click += new System.EventHandler(this.AddRule_Click);
            // 
            // mnuEdit
            // 
            this.mnuEdit.Text = "&Edit";
            this.mnuEdit.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // mnuDelete
            // 
            this.mnuDelete.Text = "&Delete";
            this.mnuDelete.Click += new System.EventHandler(this.menuItem5_Click);
            // 
            // mnuDisable
            // 
            this.mnuDisable.Text = "Disable";
            this.mnuDisable.Click += new System.EventHandler(this.menuItemDisable_Click);
            // 
            // mnuDuplicate
            // 
            this.mnuDuplicate.Text = "Duplicate";
            this.mnuDuplicate.Click += new System.EventHandler(this.menuItemDuplicate_Click);
            // 
            // mnuDefault
            // 
            this.mnuDefault.Text = "&Restore Defaults";
            this.mnuDefault.Click += new System.EventHandler(this.menuItem8_Click);
            // 
            // EditPortMenu
            // 
            this.EditPortMenu.MenuItems.Add(this.mnuSave);
            this.EditPortMenu.MenuItems.Add(this.mnuCancel);
            // 
            // mnuSave
            // 
            this.mnuSave.Text = "&Save";
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "&Cancel";
            this.mnuCancel.Click += new System.EventHandler(this.menuItem7_Click);
            // 
            // fwRuleList
            // 
            this.fwRuleList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fwRuleList.Location = new System.Drawing.Point(0, 0);
            this.fwRuleList.Name = "fwRuleList";
            this.fwRuleList.Size = new System.Drawing.Size(176, 180);
            this.fwRuleList.TabIndex = 0;
            this.fwRuleList.Text = "fwPortList1";
            // 
            // frmFWRuleList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.fwRuleList);
            this.Menu = this.mainMenu1;
            this.Name = "frmFWRuleList";
            this.Text = "Security Shield";
            this.ResumeLayout(false);

        }
		#endregion
		private void AddRule_Click(object sender, EventArgs e)
		{
            isNewRule = true;
            // The foreground window is saved before the modal dialog and restored after it.
            IntPtr prevHwnd = GetForegroundWindow();
            Wiz ruleSelect = new Wiz(new ReturnRule(SaveRule));
            ruleSelect.ShowDialog();
            SetForegroundWindow(prevHwnd);
            ruleSelect.Dispose();
		}

		#region Port List
		private void ShowRuleList()
		{
			fwRuleList.Parent = this;
			fwRuleList.Visible = true;
			fwRuleList.BringToFront();
			fwRuleList.Focus();
			this.Menu = mainMenu1;
		}
		#endregion

		#region EditPortMenus
		/// <summary>
		/// Called when user cancels edit mode
		/// </summary>

		private void menuItem7_Click(object sender, System.EventArgs e)
		{
			ShowRuleList();
		}
		#endregion
		#region MenuItems
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
            Close();
		}

		/// <summary>
		/// Opens the selected rule in Wiz for edit or view. The dialog is shown locked if the form
		/// was locked, if the rule comes from the server, or if the profile is locked. Out-of-range
		/// selections do nothing.
		/// </summary>
		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			int selectedIndex = fwRuleList.SelectedIndex;
			if (selectedIndex < 0 || selectedIndex >= fwRuleList.Count)
			{
				return;
			}
            isNewRule = false;

            IntPtr prevHwnd = GetForegroundWindow();
            
			bool displayAsLocked = m_locked;
			if (fwRuleList.SelectedItem.RuleSource == FirewallRule.RuleSources.Server)
			{
				// Protected rules may not be edited.
				displayAsLocked = true;
			}
			else if (ProfileManager.GetProfile().FWLocked)
			{
				// Force the UI to show the locked state.
				displayAsLocked = true;
			}
			Cursor oldCursor = Cursor.Current;
			// The wait cursor covers only the building of the dialog and is reset before
			// ShowDialog.
			Cursor.Current = Cursors.WaitCursor;
			Wiz portDialog = new Wiz(new ReturnRule(SaveRule), fwRuleList.SelectedItem, displayAsLocked);
			Cursor.Current = oldCursor;
			portDialog.ShowDialog();
            
            SetForegroundWindow(prevHwnd);
			portDialog.Dispose();
		}

		private void SaveRule(FirewallRule rule)
		{
			// When the form is locked, nothing is stored and the list stays as it was.
			if (!m_locked)
			{
				Cursor oldCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				bool block = (rule.RuleState == FirewallRule.RuleStates.Block);
				bool disable = !rule.Enabled;
				bool serverRule = (rule.RuleSource == FirewallRule.RuleSources.Server);

				// Builds the controller rule the same way as ConvertFirewallRule, with ports cast
				// to ushort and the address cast to uint.
				FwRule newRule = new FwRule(block, disable, serverRule,
					rule.FilterOutbound, rule.FilterInbound,
					(ushort)rule.MinPort, (ushort)rule.MaxPort,
                    (uint)rule.IP.Address, rule.IPMask, rule.Description);
				int indexUpdated = 0;
                if (!isNewRule)
                {
                    indexUpdated = fwRuleList.SelectedIndex;
                    FwRuleController.ReplaceRule(indexUpdated, newRule);
                }
                else
                {
                    FwRuleController.AddRule(newRule);
                    // Read before the list is reloaded, so this is the old row count, which is the
                    // index of the appended rule; with 5 rules, the new one is at index 5.
                    indexUpdated = fwRuleList.RuleList.Items.Count;
                }

                isNewRule = false;
				// Reapply and save only after the controller holds the change, then rebuild the
				// list so it matches the controller again.
				ManagedFWAPI.ReDoRules();
				FwRuleController.SaveFirewallRulesToFile(FileManagement.GetAbsolutePath("smfwrules"));

				ReloadListData();
				SetFWRuleIndex(indexUpdated);
				Cursor.Current = oldCursor;
				ShowRuleList();
			}
		}

		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			int selectedIndex = fwRuleList.SelectedIndex;
			if (selectedIndex < 0 || selectedIndex >= fwRuleList.Count)
			{
				return;
			}

			// The same index is removed from both the display list and the controller, which works
			// because the two stay in the same order.
			fwRuleList.Remove(selectedIndex);
			FwRuleController.DeleteRule(selectedIndex);

			ManagedFWAPI.ReDoRules();
			FwRuleController.SaveFirewallRulesToFile(FileManagement.GetAbsolutePath("smfwrules"));

			ReloadListData();
			// Selects the row above the deleted one; deleting row 3 selects row 2, and deleting
			// row 0 leaves no selection set.
			selectedIndex--;
			if (selectedIndex >= 0)
			{
				SetFWRuleIndex(selectedIndex);
			}
		}

		private void menuItemDisable_Click(object sender, System.EventArgs e)
		{
			int selectedIndex = fwRuleList.SelectedIndex;
			if (selectedIndex < 0 || selectedIndex >= fwRuleList.Count)
			{
				return;
			}
			FwRuleController.ToggleDisableRule(selectedIndex);
			ManagedFWAPI.ReDoRules();
			FwRuleController.SaveFirewallRulesToFile(FileManagement.GetAbsolutePath("smfwrules"));

			ReloadListData();
			// Toggling changes no positions, so the same row is selected again.
			SetFWRuleIndex(selectedIndex);
		}

		private void menuItemDuplicate_Click(object sender, System.EventArgs e)
		{
			int selectedIndex = fwRuleList.SelectedIndex;
			if (selectedIndex < 0 || selectedIndex >= fwRuleList.Count)
			{
				return;
			}

			// Get the selected rule
			FirewallRule fr = fwRuleList.SelectedItem;

			string currentDescription = fr.Description;
			string newDescription = String.Format("Copy of {0}", currentDescription);
			// Looks for an unused name: "Copy of X" first, then "Copy 2 of X", "Copy 3 of X" and
			// so on until ContainsRuleNamed returns false.
			int i = 2;
			while (FwRuleController.ContainsRuleNamed(newDescription))
			{
				newDescription = String.Format("Copy {0} of {1}", i.ToString(), currentDescription);
				i++;
			}

			// Update the copy with a new name and type
			FirewallRule newRule = fr;
			newRule.Description = newDescription;
			// A copy is always local, even when it is made from a server rule.
			newRule.RuleSource = FirewallRule.RuleSources.Local;

			// Save
			FwRule rule = ConvertFirewallRule(newRule);
			FwRuleController.AddRule(rule);

			// Update the userinterface
			fwRuleList.Add(newRule);
			ManagedFWAPI.ReDoRules();
			FwRuleController.SaveFirewallRulesToFile(FileManagement.GetAbsolutePath("smfwrules"));

			ReloadListData();
			// Selects the last row after the list is rebuilt from the controller.
			int newIndex = fwRuleList.Count - 1;
			SetFWRuleIndex(newIndex);
		}

		private void menuItem8_Click(object sender, System.EventArgs e)
		{
            // Runs only when the user answers OK; the defaults are loaded, reapplied and shown,
            // and row 0 is selected.
            if (MessageBox.Show(Xlation.Instance.Get("XLareyousureyouw"), Xlation.Instance.Get("XLrestoredefault"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
            {

                FwRuleController.LoadDefaultRules();
                ManagedFWAPI.ReDoRules();
                ReloadListData();
                SetFWRuleIndex(0);
            }
		}
		#endregion

		/// <summary>
		/// Clears the list and refills it in controller order, so every list index matches a
		/// controller index.
		/// </summary>
		private void ReloadListData()
		{
			fwRuleList.Clear();
			System.Collections.Generic.List<FwRule> rules = FwRuleController.GetRules();
			int count = rules.Count;
			for (int i = 0; i < count; i++)
			{
				FirewallRule fr = ConvertFwRule(rules[i]);
				fwRuleList.Add(fr);
			}
		}

		/// <summary>
		/// Maps the stored rule to the display form: disable becomes Enabled inverted, block
		/// becomes Block or Allow, and serverRule becomes Server or Local.
		/// </summary>
		private FirewallRule ConvertFwRule(FwRule rule)
		{
			FirewallRule fr = new FirewallRule();
			fr.Enabled = !rule.disable;
            if (rule.block)
            {
                fr.SetRuleState(FirewallRule.RuleStates.Block);
            }
            else
            {
                fr.SetRuleState(FirewallRule.RuleStates.Allow);
            }
			fr.Description = rule.description;
            fr.SetPort(rule.minPort, rule.maxPort);
            fr.SetIPMask(rule.ipMask);
            // The uint address widens to the long that the IPAddress constructor takes.
            fr.SetIP(new System.Net.IPAddress(rule.ipAddress));
			fr.SetDirection(rule.inbound, rule.outbound);
			fr.RuleSource = rule.serverRule ? FirewallRule.RuleSources.Server : FirewallRule.RuleSources.Local;
			return fr;
		}

		/// <summary>
		/// Does the reverse of ConvertFwRule; IPAddress.Address is a long and is narrowed to uint.
		/// </summary>
		private FwRule ConvertFirewallRule(FirewallRule rule)
		{
			bool block = (rule.RuleState == FirewallRule.RuleStates.Block);
			bool disable = !rule.Enabled;
			bool serverRule = (rule.RuleSource == FirewallRule.RuleSources.Server);
			uint ip = (uint)rule.IP.Address;
			return new FwRule(block, disable, serverRule, rule.FilterOutbound, rule.FilterInbound, (ushort)rule.MinPort, (ushort)rule.MaxPort, ip, rule.IPMask, rule.Description);
		}

		/// <summary>
		/// Selects the row, scrolls it into view and repaints, so the highlight shows at once.
		/// </summary>
		private void SetFWRuleIndex(int index)
		{
			fwRuleList.SelectedIndex = index;
			fwRuleList.RuleList.EnsureVisible(index);
			fwRuleList.RuleList.Refresh();
		}

		/// <summary>
		/// Replaces the designer's English labels with translated text. SetMenuMode later rewrites
		/// the Disable and Edit labels to match the selection.
		/// </summary>
		private void localizeStrings()
		{
			Xlation x = Xlation.Instance;
			menuItem1.Text = x.Get("XLdone");
			mnuAdd.Text = x.Get("XLadd");
			mnuEdit.Text = x.Get("XLedit");
			mnuDelete.Text = x.Get("XLdelete");
			mnuDisable.Text = x.Get("XLdisable");
			mnuDefault.Text = x.Get("XLrestoredefault2");
			mnuSave.Text = x.Get("XLsave");
			mnuCancel.Text = x.Get("XLcancel");
			mnuDuplicate.Text = x.Get("XLmakecopy");
        }
	}
}
