/*
 * Shows the names held in the encrypted virus database file as a scrolling list. The constructor
 * localizes the form, resolves the file path and fills the list. PopulateVirusList reads and
 * decrypts the file, extracts names with a regex and records the file length. RefreshViruses
 * reloads only when the current length differs from that recorded length. When the file is missing
 * or yields no names, the list shows two localized lines asking for an update instead. A decrypt
 * failure also resets the profile's database version and shows a message box.
 */
namespace SoldeRia.SecurityShield
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.IO;

	public class VirusDBLog : System.Windows.Forms.Form
	{
        private Label label1;
        private SoldeRia.CustomControls.UserListBox listBox1;
        private MainMenu mainMenu1;
        private MenuItem menuItemDone;
        private int m_lastSize; // avoids reloading the list when the database size is unchanged.
        private string m_dbPath = String.Empty;
        Xlation xl = Xlation.Instance;
        #region ctor/dtor
		public VirusDBLog()
		{
			InitializeComponent();
            LocalizeStrings();

            // This replaces the designer's title with the controller's brand name.
            Text = ControllerClient.GetController().Brand;

            // The path is resolved once here, and every later read and length check uses it.
            m_dbPath = FileManagement.GetAbsolutePath(@"viruses.db");

            // Loaded before the list takes its size: the list lays out its rows when it is resized.
            LoadVirusList();

            listBox1.Parent = this;
            listBox1.Bounds = new Rectangle( 0, label1.Height, ClientRectangle.Width, ClientRectangle.Height - label1.Height );

		}
        #endregion // ctor/dtor
        #region public methods
        public void RefreshViruses()
        {
            if ( File.Exists( m_dbPath ) )
            {
                FileInfo fi = new FileInfo( m_dbPath );

                // Length is the only change test, so a rewritten file with the same byte count
                // keeps showing the old list.
                if ( fi.Length != m_lastSize )
                {
                    // the database has changed, so reload the list with the new data.
                    LoadVirusList();
                }
            }
            else // no database file! hopefully this gets seen
            {
                // -1 can never equal a file length, so once the file reappears the next refresh
                // always reloads it.
                m_lastSize = -1;
                listBox1.Clear();

                string xlSDA = xl.Get( "XLvirusdatabasen" );
                string xlMSG = xl.Get( "XLpleaseupdateim" );

                listBox1.Add( xlSDA );
                listBox1.Add( xlMSG );

            }
        }
        private void LoadVirusList()
        {
            Cursor storedcursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            PopulateVirusList();
            // This branch covers both a failed decrypt, which returns 0 with the list already
            // cleared, and decrypted text containing no matching entries.
            if ( listBox1.Count == 0 )
            {
                string xlSDA = xl.Get( "XLvirusdatabasen" );//database 
                string xlMSG = xl.Get( "XLpleaseupdateim" ); // please update immediately

                listBox1.Add( xlSDA );
                listBox1.Add( xlMSG );

            }
            Cursor.Current = storedcursor;
        }
        #endregion // public methods
        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }
        #endregion // Dispose
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemDone = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.listBox1 = new SoldeRia.CustomControls.UserListBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemDone);
            this.menuItemDone.Text = "Done";
            this.menuItemDone.Click += new System.EventHandler(this.menuItemDone_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(176, 20);
            this.label1.Text = "Virus List:";
            // 
            // listBox1
            // 
            this.listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.listBox1.Location = new System.Drawing.Point(0, 20);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(173, 157);
            this.listBox1.TabIndex = 0;
            this.listBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBox1_KeyDown);
            // 
            // VirusDBLog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "VirusDBLog";
            this.Text = "Security Shield";
            this.Load += new System.EventHandler(this.VirusDBLog_Load);
            this.Resize += new System.EventHandler(this.VirusDBLog_Resize);
            this.ResumeLayout(false);
        }
        #endregion
        #region Content
        /// <summary>
        /// Populate the user's list box with the saved list of viruses
        /// </summary>
        /// <returns></returns>
        public int PopulateVirusList()
        {
            string entries = "";
            int i = 0;

            // reset it
            this.listBox1.Clear();

            StringBuilder sb = new StringBuilder();
            SoldeRia.FileManagement.ReadFile( m_dbPath, ref sb );

            try
            {
                entries = Utility.Decrypt( sb.ToString() );
            }
            catch
            {
                // Any exception from decryption is treated as a corrupt database: the profile's
                // recorded version is reset and the user is told.
                ProfileManager pmc = ProfileManager.GetProfile();
                pmc.ResetVirusDBVersion();
                string xlCorruptVirusDB = xl.Get( "XLthevirusdataba2" );
                MessageBox.Show( xlCorruptVirusDB );
                if ( File.Exists( m_dbPath ) )
                {
                    // The length is still recorded after a failure, so RefreshViruses does not
                    // reload the same unchanged file and show the message box again.
                    m_lastSize = ( int )new FileInfo( m_dbPath ).Length;
                }
                return 0;
            }

            // Each entry is an optional number and colon, then a name, then '=', then hex digits
            // or '*', then ';'. For example "12:Trojan.X=3fA*;" gives group 2 = "Trojan.X". The
            // lazy name part stops at the first '='.
            Regex regex = new Regex( @"(\d*:)?([\w\. \#\(\)\-\/]+?)=[a-fA-F0-9\*]+?;", RegexOptions.None );
            Match m = regex.Match( entries );

            while(m.Success)
            {
                  // An entry that fails to add is skipped and not counted, so i counts only the
                  // names actually added.
                  try
                  {
                      string s = m.Groups[2].Captures[0].ToString();
                      listBox1.Add( s );
                      i++;
                  }
                  catch
                  {
                  }
                  m = m.NextMatch();
            }

            this.listBox1.SelectedIndex = 0;
            // Recorded after a parse, as after a failed decrypt; RefreshViruses compares against
            // this length.
            m_lastSize = ( int )new FileInfo( m_dbPath ).Length;

            // The count of names added; LoadVirusList checks the list itself rather than this
            // value.
            return i;
        }
        private void menuItemDone_Click( object sender, EventArgs e )
        {
            Close();
        }
        private void VirusDBLog_Load( object sender, EventArgs e )
        {
            listBox1.Focus();
        }
        private void VirusDBLog_Resize( object sender, EventArgs e )
        {
        }
        private void listBox1_KeyDown( object sender, KeyEventArgs e )
        {
            // Pressing Enter opens the selected entry through the list's own ViewSelected.
            if ( e.KeyCode == System.Windows.Forms.Keys.Return )
            {
                listBox1.ViewSelected();
            }
        }
        private void LocalizeStrings()
        {
            // This must run after InitializeComponent, because it overwrites the designer's
            // default menu and label text.
            this.menuItemDone.Text = xl.Get( "XLdone" );
            this.label1.Text = xl.Get( "XLviruslist" );
        }
        #endregion // Content
    }
}
