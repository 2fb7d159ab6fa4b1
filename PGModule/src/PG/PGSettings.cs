/*
 * Settings form with three checkboxes: combined call and message blocking, shortcode blocking, and
 * the prompt after ignored calls. The values are read when the form loads, from ProfileManager and
 * from PGModule's stored prompt setting. Save writes them back to the profile and through
 * PGModule, calls the refresh delegate and closes, while Cancel closes without writing. On resize
 * the controls are widened to the client area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Shared;
using SoldeRia;
using SoldeRia.SecurityShield;
using MenuItem = System.Windows.Forms.MenuItem;

namespace SoldeRia.PG
{
    /// <summary>
    /// Blocking settings screen. Values go to ProfileManager and, through PGModule, to the stored
    /// settings CallFilter reads.
    /// </summary>
    public class PGSettings : Form
    {
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private CheckBox checkBoxPG;
        private CheckBox checkBoxSC;
        private CheckBox checkBoxIgnoreCall;
        private Label label2;
        private MainMenu mainMenu1;
        /// <summary>
        /// May be null, in which case SaveSettings skips the refresh.
        /// </summary>
        private VoidDelegate m_refreshProfileDel;
        private ControllerClient m_control;
        /// <summary>
        /// Fetched once when the form is created. Loading and saving both use this instance.
        /// </summary>
        private ProfileManager profman = ProfileManager.GetProfile();

        public PGSettings(VoidDelegate refreshProfileDel)
        {
            // The designer controls must exist before localizeStrings sets their texts. The
            // checkbox states are filled later, in the Load handler.
            InitializeComponent();
            localizeStrings();
            m_refreshProfileDel = refreshProfileDel;
            m_control = ControllerClient.GetController();
            this.Text = m_control.Brand;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.menuItem1 = new MenuItem();
            this.menuItem2 = new MenuItem();
            this.checkBoxPG = new CheckBox();
            this.checkBoxSC = new CheckBox();
            this.label2 = new Label();
            this.checkBoxIgnoreCall = new CheckBox();
            this.SuspendLayout();

            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);

            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Save";
            this.menuItem1.Click += new EventHandler(this.menuItem1_Click);

            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Cancel";
            this.menuItem2.Click += new EventHandler(this.menuItem2_Click);

            // 
            // checkBoxPG
            // 
            this.checkBoxPG.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top |System.Windows.Forms.AnchorStyles.Left) |System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxPG.Location = new System.Drawing.Point(3, 43);
            this.checkBoxPG.Name = "checkBoxPG";
            this.checkBoxPG.Size = new System.Drawing.Size(181, 20);
            this.checkBoxPG.TabIndex = 2;
            this.checkBoxPG.Text = "Enable SMS/Call Blocking";

            // 
            // checkBoxSC
            // 
            this.checkBoxSC.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top |System.Windows.Forms.AnchorStyles.Left) |System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxSC.Location = new System.Drawing.Point(3, 70);
            this.checkBoxSC.Name = "checkBoxSC";
            this.checkBoxSC.Size = new System.Drawing.Size(181, 20);
            this.checkBoxSC.TabIndex = 1;
            this.checkBoxSC.Text = "Enable Shortcode Blocking";

            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Font = new System.Drawing.Font("Tahoma", 18F, FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(240, 40);
            this.label2.Text = "Settings";
            this.label2.TextAlign = ContentAlignment.TopCenter;

            // 
            // checkBoxIgnoreCall
            // 
            this.checkBoxIgnoreCall.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxIgnoreCall.Location = new System.Drawing.Point(3, 96);
            this.checkBoxIgnoreCall.Name = "checkBoxIgnoreCall";
            this.checkBoxIgnoreCall.Size = new System.Drawing.Size(210, 20);
            this.checkBoxIgnoreCall.TabIndex = 3;
            this.checkBoxIgnoreCall.Text = "Prompt to Block Ignored Callers";

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.checkBoxIgnoreCall);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkBoxSC);
            this.Controls.Add(this.checkBoxPG);
            this.Menu = mainMenu1;
            this.Name = "PGSettings";
            this.Text = "Security Shield";
            this.Load += new EventHandler(this.PGSettings_Load);
            this.Resize += new EventHandler(this.PGSettings_Resize);

            this.ResumeLayout(false);
        }

        /// <summary>
        /// The settings are written before the form closes, so the refresh delegate runs while the
        /// form is still open.
        /// </summary>
        private void menuItem1_Click(object sender, EventArgs e)
        {
            SaveSettings();
            this.Close();
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
            // Discards any checkbox changes, since values are written only in SaveSettings.
            this.Close();
        }

        private void PGSettings_Resize(object sender, EventArgs e)
        {
            int dpi = Utility.IsHiDPI(Screen.PrimaryScreen.Bounds.Height, Screen.PrimaryScreen.Bounds.Width);
            // When IsHiDPI is above zero, controls stop 3 pixels short of the client width;
            // otherwise they span it fully.
            if (dpi > 0) {
                this.label2.Width = this.ClientRectangle.Width - 3;
                this.checkBoxPG.Width = this.ClientRectangle.Width - 3;
                this.checkBoxSC.Width = this.ClientRectangle.Width - 3;
                this.checkBoxIgnoreCall.Width = this.ClientRectangle.Width - 3;
            }
            else
            {
                this.label2.Width = this.ClientRectangle.Width;
                this.checkBoxPG.Width = this.ClientRectangle.Width;
                this.checkBoxSC.Width = this.ClientRectangle.Width;
                this.checkBoxIgnoreCall.Width = this.ClientRectangle.Width;
            }
        }

        private void LoadSettings()
        {
            // A locked profile disables every checkbox.
            if (profman.PGLocked)
            {
                // Only direct children whose type is exactly CheckBox are disabled. The label is
                // left unchanged.
                foreach (Control c in this.Controls)
                {
                    if (c.GetType() == typeof (CheckBox))
                    {
                        (c as CheckBox).Enabled = false;
                    }
                }
            }
            
            // Re-enabled after the loop so the missed-call prompt setting stays editable even on a
            // locked profile.
            checkBoxIgnoreCall.Enabled = true;

            // One checkbox stands for both call and message blocking. It shows checked if either
            // is on, and saving writes its value to both.
            checkBoxPG.Checked = profman.MessageBlocking || profman.CallBlocking;
            // Shortcode blocking comes from the profile, but the prompt setting is read from
            // PGModule.
            checkBoxSC.Checked = profman.ShortcodeBlocking;
            checkBoxIgnoreCall.Checked = PGModule.GetIgnoreCallRegVal();
        }

        private void SaveSettings()
        {
            Cursor last = Cursor.Current;
            // The cursor is restored to Default only when it was Default before the save.
            Cursor.Current = Cursors.WaitCursor;
            profman.CallBlocking = checkBoxPG.Checked;
            profman.MessageBlocking = checkBoxPG.Checked;
            profman.ShortcodeBlocking = checkBoxSC.Checked;

            // The shortcode flag is saved in two places, the profile and PGModule's stored value.
            PGModule.SetSCRegVal(checkBoxSC.Checked);
            // CallFilter reads this value on every call event, so the change applies from the next
            // call.
            PGModule.SetIgnoreCallRegVal(checkBoxIgnoreCall.Checked);

            // Lets the opener reload the profile after saving.
            if (m_refreshProfileDel != null)
                m_refreshProfileDel();

            if (last == Cursors.Default)
                Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Loading runs on Load, not in the constructor, so the controls show the current values
        /// each time the form is opened.
        /// </summary>
        private void PGSettings_Load(object sender, EventArgs e)
        {
            LoadSettings();
        }

        /// <summary>
        /// The form title is not localized here. The constructor sets it to the controller's Brand.
        /// </summary>
        private void localizeStrings()
        {
            Xlation xl = Xlation.Instance;
            
            menuItem1.Text = xl.Get("XLsave");
            menuItem2.Text = xl.Get("XLcancel");
            checkBoxPG.Text = xl.Get("XLenablesmscallb");
            checkBoxSC.Text = xl.Get("XLenableshortcod");
            label2.Text = xl.Get("XLsettings");
            checkBoxIgnoreCall.Text = xl.Get("XLprompttoblocki");
        }
    }
}
