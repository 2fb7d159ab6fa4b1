/*
 * Form for entering a phone number and description, with flags for blocking calls and messages.
 * The constructor decides the mode. Add mode builds a fresh NumberItem and passes it to addDel on
 * Save. Edit mode writes into the caller's NumberItem and ListViewItem and then calls editDel.
 * Save requires at least one digit, keeps only phone characters, fills the item, refreshes the
 * list row if there is one, runs the delegate that was set and closes. Focus changes on the two
 * text boxes show and hide the soft input panel on Pocket PC, and server entries are locked.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Microsoft.WindowsMobile;
using Shared;
using SoldeRia;
using SoldeRia.CustomControls;
using SoldeRia.SecurityShield;
using ArrayList=System.Collections.ArrayList;
using MenuItem = System.Windows.Forms.MenuItem;

namespace SoldeRia.PG
{
    public delegate void ContactAddedDelegate(NumberItem ni);
    public delegate void ContactEditedDelegate();

    /// <summary>
    /// Form that adds a blocked number or edits one in place, depending on the constructor.
    /// </summary>
    public class EditContact : Form
    {
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private MainMenu mainMenu1;
        private Label label1;
        private TextBox txtName;
        private Label label2;
        private TextBox txtNumber;
        private InputPanel inputPanel1;
        private CheckBox checkBoxBlockCalls;
        private CheckBox checkBoxBlockMessages;
        /// <summary>
        /// Set only by the add-mode constructor, so it stays null in edit mode.
        /// </summary>
        private PGGUI.addContactDelegate addDel;
        /// <summary>
        /// Set only by the edit-mode constructor, so it stays null in add mode.
        /// </summary>
        private PGGUI.editContactDelegate editDel;
        /// <summary>
        /// Null in add mode, which makes Save skip the list-row refresh.
        /// </summary>
        private ListViewItem m_lvi;
        /// <summary>
        /// The item Save writes into. In edit mode this is the caller's own object, so the caller
        /// sees the edits through its reference.
        /// </summary>
        private NumberItem m_ni;
        /// <summary>
        /// Read only for the Brand title in add mode.
        /// </summary>
        private ControllerClient m_control;

        /// <summary>
        /// Add mode: the new NumberItem carries the given id, empty fields and both blocks on, and
        /// is passed to addDel on save.
        /// </summary>
        public EditContact(PGGUI.addContactDelegate acd, ushort id)
        {
            addDel = acd;
            m_lvi = null;
            m_ni = new NumberItem(id, string.Empty, string.Empty, true, true, false);
            InitializeComponent();
            // Off Pocket PC, inputPanel1 stays null and DisplayKeyboard and HideKeyboard do
            // nothing.
            if (PlatformDetection.IsPocketPC()) {
                inputPanel1 = new InputPanel();
            }
            // Must come after the InputPanel is created, because the Focus call in MyInitialize
            // raises GotFocus, which opens the panel.
            MyInitialize();
            localizeStrings();
            txtName.Text = String.Empty;
            txtNumber.Text = String.Empty;
            checkBoxBlockCalls.Checked = true;
            checkBoxBlockMessages.Checked = true;

            m_control = ControllerClient.GetController();
            // Only add mode sets the title. Edit mode keeps the title set in InitializeComponent,
            // which localizeStrings does not change.
            this.Text = m_control.Brand;
        }

        /// <summary>
        /// Edit mode: Save writes straight into ni and lvi, and editDel is called with no
        /// arguments; a server entry is only closed.
        /// </summary>
        public EditContact(PGGUI.editContactDelegate ecd, ref NumberItem ni, ref ListViewItem lvi)
        {
            editDel = ecd;
            // The ref parameters are only read. The form keeps both references and changes the
            // objects' contents on Save.
            m_lvi = lvi;
            m_ni = ni;
            InitializeComponent();
            localizeStrings();
            txtName.Text = ni.Description;
            txtNumber.Text = ni.Number;
            checkBoxBlockCalls.Checked = ni.BlockCalls;
            checkBoxBlockMessages.Checked = ni.BlockMessage;
            // Entries with m_server set are read-only. Text boxes are locked, checkboxes disabled,
            // and no InputPanel or MyInitialize runs, so DisplayKeyboard does nothing.
            if (ni.m_server) {
                // Only direct children are visited. The exact type test matches plain TextBox and
                // CheckBox, which is what every input on this form is.
                foreach (Control c in this.Controls) {
                    if (c.GetType() == typeof(TextBox)) {
                        (c as TextBox).ReadOnly = true;
                    }
                    if (c.GetType() == typeof(CheckBox)) {
                        (c as CheckBox).Enabled = false;
                    }
                }
            }
            else
            {
                if (PlatformDetection.IsPocketPC()) {
                    inputPanel1 = new InputPanel();
                }
                MyInitialize();
            }
        }

        #region Events

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region EditContact UI Methods

        /// <summary>
        /// Gives focus to the name box, widens both boxes to match the form, and sets the number
        /// box to telephone input.
        /// </summary>
        private void MyInitialize()
        {
            txtName.Focus();
            // Boxes take 80% of the form width, for example 192 on a 240-wide form.
            txtName.Width = (Width*8/10);
            txtNumber.Width = (Width*8/10);
            Utility.SetInputMode(txtNumber, Utility.InputMode.TelephoneNumber);
        }

        private void DisplayKeyboard()
        {
            // Checks m_server again so the keyboard never opens over a read-only entry.
            if (inputPanel1 != null && !m_ni.m_server && PlatformDetection.IsPocketPC()) {
                inputPanel1.Enabled = true;
            }
        }

        /// <summary>
        /// Needs no m_server check: for a server entry inputPanel1 is never created, so nothing
        /// happens.
        /// </summary>
        private void HideKeyboard()
        {
            if (inputPanel1 != null && PlatformDetection.IsPocketPC()) {
                inputPanel1.Enabled = false;
            }
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// The English texts here are defaults that localizeStrings replaces. MaxLength caps the
        /// description at 40 characters and the number at 20.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.menuItem1 = new MenuItem();
            this.menuItem2 = new MenuItem();
            this.label1 = new Label();
            this.txtName = new TextBox();
            this.label2 = new Label();
            this.txtNumber = new TextBox();
            this.checkBoxBlockCalls = new CheckBox();
            this.checkBoxBlockMessages = new CheckBox();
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
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(185, 20);
            this.label1.Text = "Description:";

            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(4, 28);
            this.txtName.MaxLength = 40;
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(233, 21);
            this.txtName.TabIndex = 1;
            this.txtName.GotFocus += new EventHandler(this.textBox1_GotFocus);
            this.txtName.LostFocus += new EventHandler(this.textBox1_LostFocus);

            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(4, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(185, 20);
            this.label2.Text = "Phone Number:";

            // 
            // txtNumber
            // 
            this.txtNumber.Location = new System.Drawing.Point(4, 75);
            this.txtNumber.MaxLength = 20;
            this.txtNumber.Name = "txtNumber";
            this.txtNumber.Size = new System.Drawing.Size(233, 21);
            this.txtNumber.TabIndex = 3;
            this.txtNumber.GotFocus += new EventHandler(this.textBox2_GotFocus);
            this.txtNumber.LostFocus += new EventHandler(this.textBox2_LostFocus);

            // 
            // checkBoxBlockCalls
            // 
            this.checkBoxBlockCalls.Location = new System.Drawing.Point(4, 102);
            this.checkBoxBlockCalls.Name = "checkBoxBlockCalls";
            this.checkBoxBlockCalls.Size = new System.Drawing.Size(185, 20);
            this.checkBoxBlockCalls.TabIndex = 4;
            this.checkBoxBlockCalls.Text = "Block Calls";

            // 
            // checkBoxBlockMessages
            // 
            this.checkBoxBlockMessages.Location = new System.Drawing.Point(4, 128);
            this.checkBoxBlockMessages.Name = "checkBoxBlockMessages";
            this.checkBoxBlockMessages.Size = new System.Drawing.Size(185, 20);
            this.checkBoxBlockMessages.TabIndex = 5;
            this.checkBoxBlockMessages.Text = "Block SMS Messages";

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtNumber);
            this.Controls.Add(this.checkBoxBlockCalls);
            this.Controls.Add(this.checkBoxBlockMessages);
            this.Menu = mainMenu1;
            this.Name = "EditContact";
            this.Text = "EditContact";
            this.Resize += new EventHandler(this.EditContact_Resize);

            this.ResumeLayout(false);
        }

        #region Click Event methods

        /// <summary>
        /// Closes without writing anything. In edit mode the item and row keep their values and no
        /// delegate runs.
        /// </summary>
        private void menuItem2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            // A read-only server entry is kept as it is.
            if (m_ni != null && m_ni.m_server)
            {
                Close();
                return;
            }

            // At least this many digits must remain after all non-digits are removed.
            int minLength = 1;
            string t = txtNumber.Text;

            // validNumber is used only for the length check. The stored number keeps digits,
            // dashes, parentheses, spaces and dots. For example, "+1 (555) 123-4567" gives
            // validNumber "15551234567" and stores "1 (555) 123-4567".
            string validNumber = Regex.Replace(t, @"\D", "");

            string formattedNumber = Regex.Replace(t, @"[^0-9\-\(\) \.]", ""); // filter out non-phone characters

            // For example, an entry of "()-" leaves no digits, so the message is shown and the
            // form stays open.
            if (validNumber.Length < minLength)
            {
                // minLength is passed as the format argument of the localized message.
                MessageBox.Show(
                    string.Format(Xlation.Instance.Get("XLthephonenumber"), minLength.ToString()),
                    Xlation.Instance.Get("XLrequiredfield"));
                return;
            }

            if (m_ni != null)
            {
                m_ni.Number = formattedNumber;
                m_ni.Description = txtName.Text;
                m_ni.BlockCalls = checkBoxBlockCalls.Checked;
                m_ni.BlockMessage = checkBoxBlockMessages.Checked;
            }

            // Refreshes the list row in place: text is the description, the single subitem is the
            // number, and Tag is the ID.
            if (m_lvi != null)
            {
                // The row is rebuilt from m_ni, so it shows the filtered number rather than the
                // raw text in the box.
                m_lvi.SubItems.Clear();
                m_lvi.Text = m_ni.Description;
                m_lvi.SubItems.Add(m_ni.Number);
                m_lvi.Tag = m_ni.ID;
            }

            // Each constructor sets only one of addDel and editDel, so exactly one of these runs.
            if (addDel != null)
                addDel(m_ni);

            if (editDel != null)
                editDel();

            // The delegate has already run while the form was still open, and the form closes only
            // after it returns.
            Close();
        }
        #endregion
        #endregion

        /// <summary>
        /// Both text boxes share the same show and hide handlers.
        /// </summary>
        private void textBox1_GotFocus(object sender, EventArgs e)
        {
            DisplayKeyboard();
        }

        private void textBox2_GotFocus(object sender, EventArgs e)
        {
            DisplayKeyboard();
        }

        private void textBox1_LostFocus(object sender, EventArgs e)
        {
            HideKeyboard();
        }

        private void textBox2_LostFocus(object sender, EventArgs e)
        {
            HideKeyboard();
        }

        private void EditContact_Resize(object sender, EventArgs e)
        {
            // Restacks the controls under each other only when IsHiDPI returns 1; other values
            // keep the designer positions.
            int dpi = Utility.IsHiDPI(Screen.PrimaryScreen.Bounds.Height, Screen.PrimaryScreen.Bounds.Width);
            if (dpi == 1) {
                txtName.Top = label1.Bottom;
                label2.Top = txtName.Bottom;
                txtNumber.Top = label2.Bottom;
                checkBoxBlockCalls.Top = txtNumber.Bottom;
                checkBoxBlockMessages.Top = checkBoxBlockCalls.Bottom;
            }
        }

        #endregion
        #endregion
        /// <summary>
        /// Replaces the designer's English texts and must run after InitializeComponent.
        /// </summary>
        private void localizeStrings()
        {
            Xlation xl = Xlation.Instance;

            menuItem1.Text = xl.Get("XLsave");
            menuItem2.Text = xl.Get("XLcancel");
            
            label1.Text = xl.Get("XLdescription2");
            label2.Text = xl.Get("XLphonenumber2");
            checkBoxBlockCalls.Text = xl.Get("XLblockcalls");
            checkBoxBlockMessages.Text = xl.Get("XLblocksmsmessag");
        }
    }
}
