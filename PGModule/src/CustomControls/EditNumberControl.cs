using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace SoldeRia.CustomControls
{
    /// <summary>
    /// Control for managing the blocked numbers list.
    /// </summary>
    public class EditNumberControl : Control
    {

        private bool m_newData;
        private int m_id;
        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox textBoxName;
        private Label label2;
        private TextBox textBoxNumber;

        /// <summary>
        /// Creates a new control to add a phone number to a blocked numbers list.
        /// </summary>
        /// <param name="id">
        /// ID of the phone number on the blocked numbers list.
        /// </param>
        public EditNumberControl(int id)
        {
            // InitializeComponent must run first, since localizeStrings writes into the labels it
            // creates.
            InitializeComponent();
            // Only this constructor replaces the designer label text with translated strings; the
            // edit constructor keeps the fixed English text.
            localizeStrings();
            // Overrides the Window system color set in InitializeComponent, so new-entry forms are
            // always white.
            this.BackColor = System.Drawing.Color.White;
            // Setup for new phone number.
            m_newData = true;
            // The id is kept as given; nothing here checks it against existing entries.
            m_id = id;
        }
        /// <summary>
        /// Edits a phone number on the list of blocked numbers.
        /// </summary>
        /// <param name="name">
        /// Phone number description.
        /// </param>
        /// <param name="number">
        /// Phone number.
        /// </param>
        /// <param name="id">
        /// ID of the phone number on the blocked numbers list.
        /// </param>
        public EditNumberControl(string name, string number, int id)
        {
            InitializeComponent();
            // The text boxes exist only after InitializeComponent, so these assignments must
            // follow it.
            textBoxName.Text = name;
            textBoxNumber.Text = number;
            m_id = id;
            // Set control to edit the blocked phone number.
            m_newData = false;
        }
        /// <summary>
        /// Gets and sets the text in the phone number description text box.
        /// </summary>
        public string Description
        {
            // Returns the live text box contents, so reads reflect any user edits made since
            // construction.
            get
            {
                return textBoxName.Text;
            }
            set
            {
                textBoxName.Text = value;
            }
        }
        /// <summary>
        /// Gets and sets the text in the phone number text box.
        /// </summary>
        public string Number
        {
            get
            {
                return textBoxNumber.Text;
            }
            set
            {
                textBoxNumber.Text = value;
            }
        }
        /// <summary>
        /// Gets status of whether or not the phone number information is newly created or 
        /// button editing an exisiting phone number.
        /// </summary>
        /// <returns>
        /// True if a newly created phone number or false if editing an existing phone number.
        /// </returns>
        public bool NewData
        {
            get
            {
                // Fixed at construction: true from the id-only constructor, false from the edit
                // constructor.
                return m_newData;
            }
        }
        /// <summary>
        /// Gets the ID of the phone number.
        /// </summary>
        public int ID
        {
            get
            {
                return m_id;
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is never assigned here, so this branch runs only if other code sets it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxNumber = new System.Windows.Forms.TextBox();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 4);
            this.label1.Size = new System.Drawing.Size(152, 17);
            this.label1.Text = "Description:";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(4, 25);
            this.textBoxName.Size = new System.Drawing.Size(152, 22);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(4, 54);
            this.label2.Size = new System.Drawing.Size(152, 17);
            this.label2.Text = "Phone Number:";
            // 
            // textBoxNumber
            // 
            this.textBoxNumber.Location = new System.Drawing.Point(4, 75);
            this.textBoxNumber.Size = new System.Drawing.Size(152, 22);
            // 
            // EditNumberControl
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.textBoxNumber);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.label1);
            this.Size = new System.Drawing.Size(159, 102);

        }

        #endregion
        /// <summary>
        /// Keys are looked up in the shared Xlation instance each time a new-entry control is
        /// built.
        /// </summary>
        private void localizeStrings() {
            SoldeRia.SecurityShield.Xlation xl=SoldeRia.SecurityShield.Xlation.Instance;
            label1.Text = xl.Get("XLdescription2");
            label2.Text = xl.Get("XLphonenumber2");
        }
    }
}
