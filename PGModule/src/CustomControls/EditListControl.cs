/*
 * A white panel for creating or editing a block list, with a name box and checkboxes for blocking
 * calls, blocking messages and a time limit. The id-only constructor starts with calls and
 * messages checked and marks the data as new. The other constructor fills the controls from a
 * name, an expiration flag and a Filters bit set, and marks the data as existing. Callers read the
 * choices back through the properties, and use ID and NewData to decide whether to add or update a
 * list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ExtensionAPI;
using Microsoft.WindowsCE.Forms;
using Microsoft.WindowsMobile;
using SoldeRia.SecurityShield;
using MenuItem = System.Windows.Forms.MenuItem;

namespace SoldeRia.CustomControls
{
    public class EditListControl : Control
    {
        #region Fields (5) 

        /// <summary>
        /// True only when the id-only constructor built the panel; it is set once and exposed
        /// read-only through NewData.
        /// </summary>
        bool m_newData;
        private CheckBox checkBoxCalls;
        private CheckBox checkBoxExpiration;
        private CheckBox checkBoxMessages;
        private IContainer components;
        private Label label1;
        private int m_id;
        private TextBox textBoxName;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// NEW data entry window to add new List
        /// </summary>
        public EditListControl(int id)
        {
            InitializeComponent();
            localizeStrings();
            this.BackColor = Color.White;
            // These override the defaults from InitializeComponent, which checks all three boxes,
            // so a new list starts with expiration off.
            this.checkBoxCalls.Checked = true;
            this.checkBoxMessages.Checked = true;
            this.checkBoxExpiration.Checked = false;
            m_id = id;
            m_newData = true;
        }

        /// <summary>
        /// This window is used for 'editing' existing Lists.
        /// </summary>
        public EditListControl(string name, bool expiration, DateTime expDate, Filters filters, int id)
        {
            InitializeComponent();
            localizeStrings();
            this.textBoxName.Text = name;
            // Each box is checked when its bit is set in filters; for example, filters holding
            // only Calls checks the calls box and clears the messages box.
            this.checkBoxCalls.Checked = ((Filters.Calls & filters) != 0);
            this.checkBoxMessages.Checked = ((Filters.Messages & filters) != 0);
            this.checkBoxExpiration.Checked = expiration;
            m_id = id;
            m_newData = false;
        }

        #endregion Constructors 

        #region Properties (5) 

        public bool Expires
        {
            get { return this.checkBoxExpiration.Checked; }
            set { this.checkBoxExpiration.Checked = value; }
        }

        public bool Calls
        {
            get { return this.checkBoxCalls.Checked; }
            set { this.checkBoxCalls.Checked = value; }
        }

        public bool Messages
        {
            get { return this.checkBoxMessages.Checked; }
            set { this.checkBoxMessages.Checked = value; }
        }

        public string ListName
        {
            get { return this.textBoxName.Text; }
            set { this.textBoxName.Text = value; }
        }

        public int ID
        {
            get { return m_id; }
        }

        public bool NewData
        {
            get { return m_newData; }
        }

        #endregion Properties 

        #region Methods (4) 

        #region Protected Methods (1) 

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Protected Methods 

        #region Private Methods (3) 

        /// <summary>
        /// Stacks the checkboxes 28 pixels apart starting at y=48 and keeps the time-limit box
        /// hidden, so Expires can only change from code.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBoxName = new TextBox();
            this.checkBoxCalls = new CheckBox();
            this.checkBoxMessages = new CheckBox();
            this.checkBoxExpiration = new CheckBox();

            this.label1.Location = new Point(4, 4);
            this.label1.Size = new Size(152, 17);
            this.label1.Text = "List Name:";

            this.textBoxName.Location = new Point(4, 20);
            this.textBoxName.Size = new Size(152, 22);
            
            this.checkBoxCalls.Checked = true;
            this.checkBoxCalls.CheckState = CheckState.Checked;
            this.checkBoxCalls.Location = new Point(4, 48);
            this.checkBoxCalls.Size = new Size(152, 22);
            this.checkBoxCalls.Text = "Block Calls";

            this.checkBoxMessages.Checked = true;
            this.checkBoxMessages.CheckState = CheckState.Checked;
            this.checkBoxMessages.Location = new Point(4, 76);
            this.checkBoxMessages.Size = new Size(152, 22);
            this.checkBoxMessages.Text = "Block Messages";

            this.checkBoxExpiration.Checked = true;
            this.checkBoxExpiration.CheckState = CheckState.Checked;
            this.checkBoxExpiration.Location = new Point(4, 104);
            this.checkBoxExpiration.Size = new Size(152, 22);
            this.checkBoxExpiration.Text = "Time Limit";
            this.checkBoxExpiration.Visible = false;

            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.checkBoxExpiration);
            this.Controls.Add(this.checkBoxMessages);
            this.Controls.Add(this.checkBoxCalls);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.label1);
            this.Size = new Size(160, 162);
        }

        /// <summary>
        /// Replaces the English texts set in InitializeComponent with translated ones, so it must
        /// run after InitializeComponent.
        /// </summary>
        private void localizeStrings()
        {
            Xlation xl = Xlation.Instance;
            
            label1.Text = xl.Get("XLlistname");
            checkBoxCalls.Text = xl.Get("XLblockcalls");
            checkBoxMessages.Text = xl.Get("XLblockmessages");
            checkBoxExpiration.Text = xl.Get("XLtimelimit");
        }

        #endregion Private Methods 

        #endregion Methods 
    }
}
