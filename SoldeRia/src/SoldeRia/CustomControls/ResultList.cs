/*
 * Displays scan results in a checkbox list with Delete, Virus and File columns, and keeps each
 * entry's numeric id in the item's Tag. Callers add rows through Add, read the selection through
 * SelectedFile and SelectedVirus, and can reach the underlying ListView through Items. Activating
 * a row shows its virus and file in a message box. If the Return key preceded the activation, the
 * row's checkbox is cleared first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using SoldeRia.SecurityShield;

namespace SoldeRia.CustomControls
{
    /// <summary>
    /// List of scan results with a delete checkbox for each entry.
    /// </summary>
    public class ResultList : System.Windows.Forms.Control
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeaderVirus;
        private System.Windows.Forms.ColumnHeader columnHeaderFile;

        /// <summary>
        /// These are sub-item indexes; index 0 is the item's own text under the Delete column, so
        /// Virus and File start at 1.
        /// </summary>
        private enum Columns
        {
            Virus = 1,
            File = 2,
            ID = 3,
        }

        /// <summary>
        /// Set by KeyDown on Return and consumed by the next ItemActivate, which is how a keyboard
        /// activation is told apart from a tap.
        /// </summary>
        private bool keyDown = false;
        /// <summary>
        /// Captures the thread that constructs the control, which CustomInvokeRequired compares
        /// against the calling thread.
        /// </summary>
        private readonly Thread FormThread = Thread.CurrentThread;

        Xlation xl = Xlation.Instance;

        public ResultList()
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();

            this.LocalizeStrings();
            
            this.listView1.KeyDown += new KeyEventHandler(this.listView1_KeyDown);
        }

        private void listView1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (this.listView1.Items.Count < 1 || !this.Visible)
                return;

            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                keyDown = true;
            }

        }

        public void Add(bool isChecked, string virus, string file, bool allowDuplicates, int id)
        {
            int i;

            // The duplicate check compares ids stored in Tag and unboxes each one as int, so every
            // row must have been added with an int Tag.
            if (!allowDuplicates)
            {
                for (i = 0; i < listView1.Items.Count; i++)
                {
                    if ((int)listView1.Items[i].Tag == id)
                        return;
                }
            }

            // The item's own text stays empty under the Delete column; virus and file become
            // sub-items 1 and 2, matching Columns.
            System.Windows.Forms.ListViewItem li = new System.Windows.Forms.ListViewItem();
            li.Checked = isChecked;
            li.SubItems.Add(virus);
            li.SubItems.Add(file);
            li.Tag = id;

            listView1.Items.Add(li);

        }
        public void Clear()
        {
            listView1.Items.Clear();
        }

        public System.Windows.Forms.ListView Items
        {
            get
            {
                return listView1;
            }
            set
            {
                listView1 = value;
            }
        }

        public string SelectedFile()
        {
            if (listView1.SelectedIndices.Count <= 0)
                return string.Empty;

            // Only the first selected row is used; with no selection an empty string is returned.
            return listView1.Items[listView1.SelectedIndices[0]].SubItems[(int)Columns.File].Text;
        }
        public string SelectedVirus()
        {
            if (listView1.SelectedIndices.Count <= 0)
                return string.Empty;
            return listView1.Items[listView1.SelectedIndices[0]].SubItems[(int)Columns.Virus].Text;
        }

        public bool CustomInvokeRequired()
        {
            if (this.FormThread.Equals(Thread.CurrentThread))
                return false;
            return true;
        }


        public int Count
        {
            get
            {
                return listView1.Items.Count;
            }
        }

        private void ResultList_Resize(object sender, System.EventArgs e)
        {
            listView1.Size = new System.Drawing.Size(Width, Height);
        }
        private void ResultList_GotFocus(object sender, System.EventArgs e)
        {
            listView1.Focus();
        }
        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderVirus = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderFile = new System.Windows.Forms.ColumnHeader();
            
            // 
            // listView1
            // 
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.Add(this.columnHeader1);
            this.listView1.Columns.Add(this.columnHeaderVirus);
            this.listView1.Columns.Add(this.columnHeaderFile);
            this.listView1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.listView1.FullRowSelect = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.Size = new System.Drawing.Size(150, 150);
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
            this.listView1.Activation = System.Windows.Forms.ItemActivation.OneClick;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Delete";
            this.columnHeader1.Width = 40;
            // 
            // columnHeaderVirus
            // 

            this.columnHeaderVirus.Text = "Virus";
            this.columnHeaderVirus.Width = 47;
            // 
            // columnHeaderFile
            // 
            this.columnHeaderFile.Text = "File";
            this.columnHeaderFile.Width = 130;
            //
            // Control
            //
            this.ClientSize = new System.Drawing.Size(176, 200);
            this.Controls.Add(this.listView1);
            this.Resize += new System.EventHandler(this.ResultList_Resize);
            this.GotFocus += new System.EventHandler(this.ResultList_GotFocus);

        }
        private void listView1_ItemActivate(object sender, System.EventArgs e)
        {
            if (this.listView1.Items.Count < 1 || !this.Visible)
                return;

            if (keyDown)
            {
                // When the activation came from Return, the checkbox is cleared; keyDown is reset
                // either way, so a later tap does not repeat this.
                listView1.Items[listView1.SelectedIndices[0]].Checked = false;
            }

            keyDown = false;

            string virusInfo = xl.Get("XLvirus2") + " {0} \r\n" + xl.Get("XLfile") + ": {1}";
            System.Windows.Forms.MessageBox.Show(
                String.Format("Virus: {0} \r\nFile: {1}",
                listView1.Items[listView1.SelectedIndices[0]].SubItems[(int)Columns.Virus].Text,
                listView1.Items[listView1.SelectedIndices[0]].SubItems[(int)Columns.File].Text),
                "Virus Info");

            listView1.Focus();  //focus was being lost
        }
        private void LocalizeStrings()
        {
            // Replaces the designer's English header texts with translated ones looked up by
            // Xlation key.
            this.columnHeader1.Text = xl.Get("XLdelete");
            this.columnHeaderVirus.Text = xl.Get("XLvirus");
            this.columnHeaderFile.Text = xl.Get("XLfile");
        }
    }
}
