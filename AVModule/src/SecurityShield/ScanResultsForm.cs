/*
 * Shows scan results in three list controls stacked in the same place: detected items, quarantined
 * files and applications to remove. One list at a time is brought to the front, and the form swaps
 * in the menu that goes with it. Callers fill the lists through Add and pass in the restore,
 * delete, ignore and removal delegates. The menu handlers only forward clicks to the list
 * controls. On Load, quarantined files already in the store are merged in and DisplayList picks
 * the first non-empty view, in the order app removal, detected, quarantine. activeThreatCount
 * follows the size of the detected list and is read back through ActiveThreatCount.
 */
namespace SoldeRia.SecurityShield
{
    using System;
    using System.Drawing;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.IO;

    using SoldeRia.CustomControls;

    /// <summary>
    /// Summary description for ScanResultsForm.
    /// </summary>
    public class ScanResultsForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// The file name is appended directly, so without the trailing backslash the path would
        /// become "logsantivirus.log".
        /// </summary>
        private const string m_logPath = "logs\\"; // terminating slash is *mandatory*
        /// <summary>
        /// Resolved once, when the type is first used, by joining the relative logs folder and the
        /// file name and passing the result to GetAbsolutePath.
        /// </summary>
        private static string m_log 
            = FileManagement.GetAbsolutePath( m_logPath + "antivirus.log" );

        // Designer Variables
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// There are four main menus: detected, quarantine, app removal and a Done-only menu. The
        /// Show methods and ShowQuarantineUI switch Form.Menu between them.
        /// </summary>
        private MainMenu mainMenuPurgatory;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private MenuItem menuItemPDelete;
        private MenuItem menuItemShowQuarantine;
        /// <summary>
        /// All three PurgatoryControls are docked Fill at 0,0 with the same size, so the one
        /// brought to the front covers the other two.
        /// </summary>
        private PurgatoryControl purgatoryControlPurgatory;
        private PurgatoryControl purgatoryControlQuarantine;
        private MainMenu mainMenuQuarantine;
        private MenuItem menuItem5;
        private MenuItem menuItem6;
        private MenuItem menuItemRestore;
        private MenuItem menuItemQDelete;
        private MenuItem menuItemShowPurgatory;
        private MainMenu mainMenuDone;
        private MenuItem menuItem3;
        private PurgatoryControl purgApp;
        private MainMenu mainMenuRemoveApp;
        private MenuItem menuItem4;
        private MenuItem menuItem7;
        private MenuItem menuItem8;
        private MenuItem menuItem9;
        private MenuItem menuItem10;
        private MenuItem menuItemAppRemoval;
        private MenuItem menuItemAppRemoval2;

        /// <summary>
        /// Starts at 0 and stays there until ShowPurgatory or ShowAppRemoval runs. Each of them
        /// sets it to the detected list's count, and detected-list deletes lower it.
        /// </summary>
        int activeThreatCount = 0;
        /// <summary>
        /// Shared translation lookup; each Get call takes a string key and returns the text shown
        /// to the user.
        /// </summary>
        Xlation xl = Xlation.Instance;

        #region ctor/dtor
		public ScanResultsForm()
		{
			// Must come before LocalizeStrings, because that method writes to menu items that only
			// exist once InitializeComponent has created them.
			InitializeComponent();
            LocalizeStrings();

            // Replaces the designer's "ScanResultsForm" caption with the brand name supplied by
            // the controller.
            Text = ControllerClient.GetController().Brand;
        }
        #endregion // ctor/dtor
        #region public methods
        #region Event Handlers
        /// <summary>
        /// Handles all four Done items, so the same check runs from every view.
        /// </summary>
        private void menuItemDone_Click( object sender, EventArgs e )
        {
            // Only the detected and quarantined lists trigger the confirmation; pending app
            // removals do not.
            if ( ( purgatoryControlPurgatory.Count > 0 ) || ( purgatoryControlQuarantine.Count > 0 ) )
            {
                string xlSTRA = xl.Get( "XLtherearestills" );//There are still viruses left to be taken care of.  Are you sure 
                string xlCONF = xl.Get( "XLconfirm" );//Confirm
                // Button2 (No) is the default, so accepting the default keeps the form open.
                DialogResult dr = MessageBox.Show( xlSTRA,xlCONF, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 );
                if ( dr == DialogResult.Yes )
                {
                    // I ignore everything!
                    LogIgnoreThis();  // logged ignored files, so purgatory dialog doesn't get done twice. 
                    // Close runs only after LogIgnoreThis has gone through both lists, so the
                    // checked entries are handled before the form goes away.
                    Close();
                }
            }
            else
            {
                Close();
            }
        }
        #endregion // Event Handlers
        /// <summary>
        /// Picks the view again from the current counts. Unlike Load, it does not read the
        /// quarantine store first.
        /// </summary>
        public void RefreshState()
        {
            DisplayList();
        }
        /// <summary>
        /// Detections flagged for uninstall go to the app-removal list and never to the detected
        /// list.
        /// </summary>
        public void Add( VirusDetection vd, bool uninstallApp )
        {
            if ( uninstallApp )
            {
                purgApp.Add( vd );
                return;
            }
            purgatoryControlPurgatory.Add( vd );

        }
        /// <summary>
        /// Unlike the path in LoadExistingQuarantineData, this adds the file with no ID check.
        /// </summary>
        public void Add( SoldeRia.AV.QuarantinedFile qf )
        {
            purgatoryControlQuarantine.Add( qf );
        }

        /// <summary>
        /// All three lists start hidden; DisplayList shows one of them according to which lists
        /// have entries.
        /// </summary>
        private void ScanResultsForm_Load( object sender, EventArgs e )
        {
            purgatoryControlQuarantine.Visible = false;
            purgatoryControlPurgatory.Visible = false;
            purgApp.Visible = false;

            string xlDeV = xl.Get( "XLdetectedviruse" );//Detected Viruses
            string xlQeV = xl.Get( "XLquarantinedvir2" );//Quarantined Viruses
            string xlAEd = xl.Get( "XLpleaseselectme" );//Application Removal

            this.purgatoryControlPurgatory.Heading = xlDeV;
            this.purgatoryControlQuarantine.Heading = xlQeV;
            this.purgApp.Heading = xlAEd;
            purgApp.ColumnHeading = xl.Get( "XLmalware" );//Malware

            // Must run before DisplayList, so that files already in the store count when the view
            // is chosen.
            LoadExistingQuarantineData();
            DisplayList();
        }
        /// <summary>
        /// Only the quarantine list can restore, so only that control gets this delegate.
        /// </summary>
        public void SetRestoreDelegate( PurgatoryControl.IDDelegate restoreDelegate )
        {
            // A new delegate is wrapped around the caller's Invoke, so the controls hold a
            // delegate of their own type.
            this.purgatoryControlQuarantine.DelegateForRestoring = new PurgatoryControl.IDDelegate( restoreDelegate.Invoke );
        }
        /// <summary>
        /// The app-removal list gets no delete delegate; its entries go through
        /// SetRemoveAppDelegate instead.
        /// </summary>
        public void SetDeleteDelegate( PurgatoryControl.FileDelegate deleteDelegate )
        {
            this.purgatoryControlQuarantine.DelegateForDeleting = new PurgatoryControl.FileDelegate( deleteDelegate.Invoke );
            this.purgatoryControlPurgatory.DelegateForDeleting = new PurgatoryControl.FileDelegate( deleteDelegate.Invoke );
        }
        public void SetIgnoreDelegate( PurgatoryControl.FileDelegate ignoreDelegate )
        {
            purgatoryControlPurgatory.DelegateForIgnore = new PurgatoryControl.FileDelegate( ignoreDelegate.Invoke );
            purgatoryControlQuarantine.DelegateForIgnore = new PurgatoryControl.FileDelegate( ignoreDelegate.Invoke );
        }
        public void SetRemoveAppDelegate( PurgatoryControl.AppRemovalDelegate removeDelegate )
        {
            purgApp.DelegateForRemoval = new PurgatoryControl.AppRemovalDelegate( removeDelegate.Invoke );
        }
        #endregion // public methods
        #region internal methods
        /// <summary>
        /// Only the detected and quarantine lists are affected. Checked entries in the app-removal
        /// list are left as they are.
        /// </summary>
        private void LogIgnoreThis()
        {
            purgatoryControlPurgatory.IgnoreAllChecked();
            purgatoryControlQuarantine.IgnoreAllChecked();
        }
        #endregion
        #region private methods
        /// <summary>
        /// Priority is app removal, then detected, then quarantined. When all are empty the
        /// quarantine store is read again.
        /// </summary>
        private void DisplayList()
        {
            // Example: with 1 app, 3 detected and 2 quarantined entries, the app-removal view
            // opens. The other two views can then be reached from its menu.
            if ( purgApp.Count > 0 )
            {
                ShowAppRemoval();
            }
            else if ( purgatoryControlPurgatory.Count > 0 )
            {
                ShowPurgatory();
            }
            else if ( purgatoryControlQuarantine.Count > 0 )
            {
                ShowQuarantine();
            }
            else
            {
                ShowQuarantineUI();
            }
        }
        #endregion // private methods
        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only a disposing call releases the designer container. A finalizer call skips
            // straight to the base class.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenuPurgatory = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItemPDelete = new System.Windows.Forms.MenuItem();
            this.menuItemShowQuarantine = new System.Windows.Forms.MenuItem();
            this.mainMenuQuarantine = new System.Windows.Forms.MainMenu();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItemRestore = new System.Windows.Forms.MenuItem();
            this.menuItemQDelete = new System.Windows.Forms.MenuItem();
            this.menuItemShowPurgatory = new System.Windows.Forms.MenuItem();
            this.menuItemAppRemoval = new System.Windows.Forms.MenuItem();
            this.mainMenuDone = new System.Windows.Forms.MainMenu();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.mainMenuRemoveApp = new System.Windows.Forms.MainMenu();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.purgApp = new SoldeRia.CustomControls.PurgatoryControl();
            this.purgatoryControlQuarantine = new SoldeRia.CustomControls.PurgatoryControl();
            this.purgatoryControlPurgatory = new SoldeRia.CustomControls.PurgatoryControl();
            this.menuItemAppRemoval2 = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenuPurgatory
            // 
            this.mainMenuPurgatory.MenuItems.Add(this.menuItem1);
            this.mainMenuPurgatory.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Done";
            this.menuItem1.Click += new System.EventHandler(this.menuItemDone_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.MenuItems.Add(this.menuItemPDelete);
            this.menuItem2.MenuItems.Add(this.menuItemShowQuarantine);
            this.menuItem2.MenuItems.Add(this.menuItemAppRemoval2);
            this.menuItem2.Text = "Menu";
            // 
            // menuItemPDelete
            // 
            this.menuItemPDelete.Text = "Delete Selected";
            this.menuItemPDelete.Click += new System.EventHandler(this.menuItemPDelete_Click);
            // 
            // menuItemShowQuarantine
            // 
            this.menuItemShowQuarantine.Text = "Show Quarantine";
            this.menuItemShowQuarantine.Click += new System.EventHandler(this.menuItemShowQuarantine_Click);
            // 
            // mainMenuQuarantine
            // 
            this.mainMenuQuarantine.MenuItems.Add(this.menuItem5);
            this.mainMenuQuarantine.MenuItems.Add(this.menuItem6);
            // 
            // menuItem5
            // 
            this.menuItem5.Text = "Done";
            this.menuItem5.Click += new System.EventHandler(this.menuItemDone_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.MenuItems.Add(this.menuItemRestore);
            this.menuItem6.MenuItems.Add(this.menuItemQDelete);
            this.menuItem6.MenuItems.Add(this.menuItemShowPurgatory);
            this.menuItem6.MenuItems.Add(this.menuItemAppRemoval);
            this.menuItem6.Text = "Menu";
            // 
            // menuItemRestore
            // 
            this.menuItemRestore.Text = "Restore Selected";
            this.menuItemRestore.Click += new System.EventHandler(this.menuItemRestore_Click);
            // 
            // menuItemQDelete
            // 
            this.menuItemQDelete.Text = "Delete Selected";
            this.menuItemQDelete.Click += new System.EventHandler(this.menuItemQDelete_Click);
            // 
            // menuItemShowPurgatory
            // 
            this.menuItemShowPurgatory.Text = "Show Unquarantined Viruses";
            this.menuItemShowPurgatory.Click += new System.EventHandler(this.menuItemShowPurgatory_Click);
            // 
            // menuItemAppRemoval
            // 
            this.menuItemAppRemoval.Text = "View Application Removal";
            this.menuItemAppRemoval.Click += new System.EventHandler(this.menuItemAppRemoval_Click);
            // 
            // mainMenuDone
            // 
            this.mainMenuDone.MenuItems.Add(this.menuItem3);
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "Done";
            this.menuItem3.Click += new System.EventHandler(this.menuItemDone_Click);
            // 
            // mainMenuRemoveApp
            // 
            this.mainMenuRemoveApp.MenuItems.Add(this.menuItem4);
            this.mainMenuRemoveApp.MenuItems.Add(this.menuItem7);
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Done";
            this.menuItem4.Click += new System.EventHandler(this.menuItemDone_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.MenuItems.Add(this.menuItem8);
            this.menuItem7.MenuItems.Add(this.menuItem9);
            this.menuItem7.MenuItems.Add(this.menuItem10);
            this.menuItem7.Text = "Menu";
            // 
            // menuItem8
            // 
            this.menuItem8.Text = "Uninstall Selected";
            this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Text = "View Quarantine";
            this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
            // 
            // menuItem10
            // 
            this.menuItem10.Text = "View Unquarantine";
            this.menuItem10.Click += new System.EventHandler(this.menuItem10_Click);
            // 
            // purgApp
            // 
            this.purgApp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.purgApp.Location = new System.Drawing.Point(0, 0);
            this.purgApp.Name = "purgApp";
            this.purgApp.Size = new System.Drawing.Size(240, 268);
            this.purgApp.TabIndex = 2;
            // 
            // purgatoryControlQuarantine
            // 
            this.purgatoryControlQuarantine.Dock = System.Windows.Forms.DockStyle.Fill;
            this.purgatoryControlQuarantine.Location = new System.Drawing.Point(0, 0);
            this.purgatoryControlQuarantine.Name = "purgatoryControlQuarantine";
            this.purgatoryControlQuarantine.Size = new System.Drawing.Size(240, 268);
            this.purgatoryControlQuarantine.TabIndex = 1;
            // 
            // purgatoryControlPurgatory
            // 
            this.purgatoryControlPurgatory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.purgatoryControlPurgatory.Location = new System.Drawing.Point(0, 0);
            this.purgatoryControlPurgatory.Name = "purgatoryControlPurgatory";
            this.purgatoryControlPurgatory.Size = new System.Drawing.Size(240, 268);
            this.purgatoryControlPurgatory.TabIndex = 0;
            // 
            // menuItemAppRemoval2
            // 
            this.menuItemAppRemoval2.Text = "View Application Removal";
            this.menuItemAppRemoval2.Click += new System.EventHandler(this.menuItemAppRemoval_Click);
            // 
            // ScanResultsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.purgApp);
            this.Controls.Add(this.purgatoryControlQuarantine);
            this.Controls.Add(this.purgatoryControlPurgatory);
            this.Menu = this.mainMenuPurgatory;
            this.Name = "ScanResultsForm";
            this.Text = "ScanResultsForm";
            this.Load += new System.EventHandler(this.ScanResultsForm_Load);
            this.ResumeLayout(false);

        }
        #endregion // Windows Form Designer generated code
        #region Content
        /// <summary>
        /// Handles Delete Selected in the detected-list menu.
        /// </summary>
        private void menuItemPDelete_Click( object sender, EventArgs e )
        {
            StartWaitCursor();
            int i = purgatoryControlPurgatory.DeleteAllChecked();
            EndWaitCursor();
            // Lowers the count by the number DeleteAllChecked returns; ShowPurgatory later sets it
            // back to the list's actual count.
            activeThreatCount = activeThreatCount - i;
        }
        /// <summary>
        /// Quarantine deletes leave activeThreatCount unchanged; only detected-list deletes lower
        /// it.
        /// </summary>
        private void menuItemQDelete_Click( object sender, EventArgs e )
        {
            StartWaitCursor();
            purgatoryControlQuarantine.DeleteAllChecked();
            EndWaitCursor();
        }
        private void menuItemShowPurgatory_Click( object sender, EventArgs e )
        {
            ShowPurgatory();
        }
        private void menuItemRestore_Click( object sender, EventArgs e )
        {
            StartWaitCursor();
            purgatoryControlQuarantine.RestoreAllChecked();
            EndWaitCursor();
        }
        /// <summary>
        /// Holds one saved cursor only, so Start and End calls must not be nested.
        /// </summary>
        Cursor lastCursor;
        private void StartWaitCursor()
        {
            lastCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        private void EndWaitCursor()
        {
            Cursor.Current = lastCursor;
        }
        private void menuItemShowQuarantine_Click( object sender, EventArgs e )
        {
            ShowQuarantine();
        }
        /// <summary>
        /// Falls through to another non-empty view when the detected list is empty, and does
        /// nothing when all are empty.
        /// </summary>
        void ShowPurgatory()
        {
            // With counts of 0 for detected, 2 for apps and 0 for quarantine, this falls through
            // to ShowAppRemoval.
            if ( purgatoryControlPurgatory.Count > 0 )
            {
                purgatoryControlPurgatory.Visible = true;
                // BringToFront is needed because the docked controls overlap; Visible alone would
                // not lift this list above a sibling shown earlier.
                purgatoryControlPurgatory.BringToFront();
                // Gives the list keyboard focus, so device keys work in it straight away.
                purgatoryControlPurgatory.Focus();
                this.Menu = mainMenuPurgatory;
                // View-switch items are enabled only when their target has entries, so the user
                // never lands on an empty view.
                this.menuItemShowQuarantine.Enabled = ( purgatoryControlQuarantine.Count > 0 );
                this.menuItemAppRemoval2.Enabled = ( purgApp.Count > 0 );

                // Refreshed each time this view is shown, overwriting any count kept by deletions.
                activeThreatCount = purgatoryControlPurgatory.Count;
            }
            else if ( purgApp.Count > 0 )
            {
                // Each fallback is called only when its own list has entries, so it takes its
                // first branch and the Show methods cannot call each other in a loop.
                ShowAppRemoval();
            }
            else if ( purgatoryControlQuarantine.Count > 0 )
            {
                ShowQuarantine();
            }
        }
        /// <summary>
        /// Unlike ShowPurgatory and ShowAppRemoval, this leaves activeThreatCount unchanged.
        /// </summary>
        void ShowQuarantine()
        {
            if ( purgatoryControlQuarantine.Count > 0 )
            {
                purgatoryControlQuarantine.Visible = true;
                purgatoryControlQuarantine.BringToFront();
                purgatoryControlQuarantine.Focus();
                this.Menu = mainMenuQuarantine;
                // Each view-switch item is enabled only when its target list has entries, the same
                // rule ShowPurgatory follows.
                this.menuItemShowPurgatory.Enabled = ( purgatoryControlPurgatory.Count > 0 );
                this.menuItemAppRemoval.Enabled = ( purgApp.Count > 0 );
            }
            else if ( purgApp.Count > 0 )
            {
                ShowAppRemoval();
            }
            else if ( purgatoryControlPurgatory.Count > 0 )
            {
                ShowPurgatory();
            }
        }
        /// <summary>
        /// Shows the app-removal list, or falls back to the detected list and then the quarantine
        /// list when it is empty.
        /// </summary>
        void ShowAppRemoval()
        {
            if ( purgApp.Count > 0 )
            {
                purgApp.Visible = true;
                purgApp.BringToFront();
                purgApp.Focus();
                this.Menu = mainMenuRemoveApp;
                // menuItem10 opens the detected view and menuItem9 opens the quarantine view; see
                // their click handlers below.
                this.menuItem10.Enabled = ( purgatoryControlPurgatory.Count > 0 );
                this.menuItem9.Enabled = ( purgatoryControlQuarantine.Count > 0 );
                // Counts the detected list, not the app list, so app removals are never included
                // in ActiveThreatCount.
                activeThreatCount = purgatoryControlPurgatory.Count;

            }
            else if ( purgatoryControlPurgatory.Count > 0 )
            {
                ShowPurgatory();
            }
            else if ( purgatoryControlQuarantine.Count > 0 )
            {
                ShowQuarantine();
            }
        }
        /// <summary>
        /// Runs only when all three lists are empty. If the store has entries they are added here
        /// without the ID check LoadExistingQuarantineData makes.
        /// </summary>
        void ShowQuarantineUI()
        {
            // Reads the store directly, with no File.Exists check.
            List<SoldeRia.AV.QuarantinedFile> qfList = SoldeRia.AV.Quarantine.GetQuarantineList();
            if ( qfList.Count == 0 )
            {
                // Both list controls are hidden, so the label that fills the form is the only
                // thing visible.
                purgatoryControlPurgatory.Visible = false;
                purgatoryControlQuarantine.Visible = false;
                // Placeholder text with a Done-only menu when nothing is quarantined.
                Label lb = new Label();
                lb.Text = xl.Get( "XLquarantinelist2" );
                lb.Location = new Point( 0, 0 );
                lb.Dock = DockStyle.Fill;
                // A new label is created for each call that reaches this branch.
                this.Controls.Add( lb );
                this.Menu = mainMenuDone;
            }
            else
            {
                // The quarantine control is empty on this path, so adding every entry creates no
                // duplicates.
                for ( int i = 0; i < qfList.Count; i++ )
                {
                    this.purgatoryControlQuarantine.Add( qfList[i] );
                }
                // The quarantine list now has entries, so ShowQuarantine takes its first branch.
                ShowQuarantine();
            }
        }

        /// <summary>
        /// Returns the last value set by the Show methods or by detected-list deletes. It is 0 if
        /// neither has run.
        /// </summary>
        public int ActiveThreatCount()
        {
            return activeThreatCount;
        }
        /// <summary>
        /// Adds each quarantined file whose stored copy still exists, matching IDs
        /// case-insensitively so one ID is never added twice. Entries whose file is gone go to
        /// CheckMetadataItem instead of the list.
        /// </summary>
        void LoadExistingQuarantineData()
        {
            // Existing tags are read first, so files added through Add before Load are counted in
            // the duplicate check.
            List<SoldeRia.AV.QuarantinedFile> qfList = SoldeRia.AV.Quarantine.GetQuarantineList();
            List<string> existingIds = this.purgatoryControlQuarantine.GetTags();
            foreach ( SoldeRia.AV.QuarantinedFile qf in qfList )
            {
                if ( File.Exists( qf.QuarantinePath ) )
                {
                    if ( !existingIds.Contains( qf.ID.ToLower() ) )
                    {
                        this.purgatoryControlQuarantine.Add( qf );
                        // Added to the local list too, so a repeated ID later in qfList is
                        // skipped.
                        existingIds.Add( qf.ID.ToLower() );
                    }
                }
                else
                {
                    SoldeRia.AV.Quarantine.CheckMetadataItem( qf );
                }
            }
        }

        /// <summary>
        /// Handles Uninstall Selected in the app-removal menu; the work is done inside
        /// purgApp.RemoveApp.
        /// </summary>
        private void menuItem8_Click( object sender, EventArgs e )
        {
            StartWaitCursor();
            purgApp.RemoveApp();
            EndWaitCursor();
        }

        /// <summary>
        /// Handles View Quarantine in the app-removal menu.
        /// </summary>
        private void menuItem9_Click( object sender, EventArgs e )
        {
            ShowQuarantine();
        }

        /// <summary>
        /// Handles View Unquarantine in the app-removal menu; it opens the detected list.
        /// </summary>
        private void menuItem10_Click( object sender, EventArgs e )
        {
            ShowPurgatory();
        }

        /// <summary>
        /// Handles both View Application Removal items, the one in the detected menu and the one in
        /// the quarantine menu.
        /// </summary>
        private void menuItemAppRemoval_Click( object sender, EventArgs e )
        {
            ShowAppRemoval();
        }
        /// <summary>
        /// Overwrites the English text set by the designer. Items that appear in several menus
        /// share one key, so a single translation covers all of them.
        /// </summary>
        private void LocalizeStrings()
        {
            //Done
            this.menuItem1.Text = xl.Get( "XLdone" );
            // The four Done items are separate objects in separate menus, so each one has to be
            // set on its own.
            this.menuItem5.Text = xl.Get( "XLdone" );
            this.menuItem3.Text = xl.Get( "XLdone" );
            this.menuItem4.Text = xl.Get( "XLdone" );
            //Menu
            this.menuItem2.Text = xl.Get( "XLmenu" );
            // The three Menu parents (menuItem2, menuItem6 and menuItem7) share one key, like the
            // Done items.
            this.menuItem6.Text = xl.Get( "XLmenu" );
            this.menuItem7.Text = xl.Get( "XLmenu" );
            //Delete Selected
            this.menuItemPDelete.Text = xl.Get( "XLdeleteselected" );
            // The detected and quarantine menus each have their own Delete item, and both get the
            // same translated text.
            this.menuItemQDelete.Text = xl.Get( "XLdeleteselected" );
            //show 
            this.menuItemShowQuarantine.Text = xl.Get( "XLshowquarantine" );
            //Restore Selected   
            this.menuItemRestore.Text = xl.Get( "XLrestoreselecte" );       
            //Unquarantined items  
            this.menuItemShowPurgatory.Text = xl.Get( "XLshowunquaranti" );
            //View Application Removal
            this.menuItemAppRemoval.Text = xl.Get( "XLviewapplicatio" );
            //View Application Removal
            this.menuItemAppRemoval2.Text = xl.Get( "XLviewapplicatio" );
            //Uninstall selected
            this.menuItem8.Text = xl.Get( "XLuninstallselec" );
            //View Quarantine
            this.menuItem9.Text = xl.Get( "XLviewquarantine" );
            //View Unquarantine
            this.menuItem10.Text = xl.Get( "XLviewunquaranti" );
        }
        #endregion // Content

    }

}
