/*
 * Shows one log file from the logs folder as a list with one row per line, and lets the user
 * delete it. The constructor builds the single header-less column, localizes the menus, picks a
 * title from the file name and loads the file under a wait cursor. LoadLogFile stores the resolved
 * path in m_currentFilePath only when the file exists, and the Clear Log handler does nothing
 * while that field is empty. Resize and Load place the list below the title label, and tapping a
 * row shows its text in a message box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace SoldeRia.SecurityShield
{
	/// <summary>
	/// Shows the content of a log file and allows it to be cleared.
	/// </summary>
	public class LogView : Form
	{
		public delegate void ShowFormDelegate();
		private MenuItem menuItem1;
		private MenuItem menuItem2;
		private MainMenu mainMenu1;
		private ListView userListBox1;
		private Label labelTitle;
		/// <summary>
		/// Empty whenever no existing log file was loaded, and Clear Log returns early in that
		/// case.
		/// </summary>
		private string			m_currentFilePath = string.Empty;
		private Xlation			xl = Xlation.Instance;
		/// <summary>
		/// Set through ShowForm, and RecallForm calls it only when it is not null.
		/// </summary>
		private ShowFormDelegate d_showform;

		public LogView(string filename)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.userListBox1.View = View.Details;
			ColumnHeader header = new ColumnHeader();
			// Uses 94% of the form width. For a 240-pixel-wide form, integer division gives
			// 240*94/100 = 225. LogView_Resize recomputes it on every resize.
			header.Width = this.Width*94/100;
			header.TextAlign = HorizontalAlignment.Left;
			userListBox1.Columns.Add(header);
			userListBox1.HeaderStyle = ColumnHeaderStyle.None;
			userListBox1.Activation = ItemActivation.OneClick;
			
			userListBox1.ItemActivate += new EventHandler(userListBox1_ItemActivate);

			this.LocalizeStrings();

			// Clear Log joins Close, which InitializeComponent already added, so the menu holds
			// both items.
			this.mainMenu1.MenuItems.Add(this.menuItem2);

			this.Text = ControllerClient.GetController().Brand;
			
			//set appropriate title
			switch(Path.GetFileNameWithoutExtension(filename).ToLower())
			{
				// The switch ignores extension and case, so "Scan.log" and "SCAN.txt" both match
				// "scan". Any other name gets the generic log title.
				case "monitor":
					labelTitle.Text = xl.Get("XLfilemonitorlog");
					break;
				case "scan":
					labelTitle.Text = "AV "+xl.Get("XLscanlog")+": ";
					break;
				case "call":
					labelTitle.Text = xl.Get("XLblockedcalllog");
					break;
				case "message":
					labelTitle.Text = xl.Get("XLspamlog")+": ";
					break;
				case "firewall":
					labelTitle.Text = xl.Get("XLfirewallactivi");
					break;
				default:
					labelTitle.Text = xl.Get("XLlogfile");
					break;
			}

			// LoadLogFile catches read exceptions itself, so the old cursor is still restored when
			// reading fails.
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			LoadLogFile(filename);

			Cursor.Current = oldCursor;
		}

		private void userListBox1_ItemActivate(object sender, EventArgs e)
		{
			string title = xl.Get("XLactivitylog");
			// Shows the text of the first selected row, which the single column may not display in
			// full.
			MessageBox.Show(userListBox1.Items[userListBox1.SelectedIndices[0]].Text, title, 
				MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
		}

		private void LoadLogFile(string filename)
		{
			try
			{
				//populate it
				string sAbsolutePath = FileManagement.GetAbsolutePath(@"logs\" + filename);

				userListBox1.Items.Clear();

				// A missing file shows a message row and clears the stored path, so Clear Log
				// later does nothing.
				if( !System.IO.File.Exists(sAbsolutePath) )
				{
					string xlfilenotfound = xl.Get("XLlogfilenotfoun");
					userListBox1.Items.Add(new ListViewItem(xlfilenotfound));
					m_currentFilePath = string.Empty;
					return;
				}

				m_currentFilePath = sAbsolutePath;
				StringBuilder content = new StringBuilder();

				FileManagement.ReadFile(m_currentFilePath, ref content);
				// Removing every '\n' leaves '\r' as the only line separator. For example,
				// "a\r\nb\r\n" becomes "a\rb\r" and splits into "a", "b" and a trailing empty
				// token.
				content = content.Replace("\t", " ");
				content = content.Replace("\n", "");//now remove any occurence of '\n'
				
				if( content.Length > 0)
				{
					string[] tmparray = content.ToString().Split('\r');//separate into array of tokens
					string tmpstring = "";
					// The loop stops before the last token, which is empty after a final '\r'.
					// Text after the last '\r' is not listed, so "a\r\nb" shows only "a".
					for(int i=0; i < tmparray.Length-1; i++)
					{
						tmpstring = tmparray[i].TrimEnd('\r');//remove any trailing '\r's
						userListBox1.Items.Add(new ListViewItem(tmpstring));
					}
				}
				else
				{
					//if the content is empty, notify the user....
					string xlfileempty = xl.Get("XLlogfileisempty");
					userListBox1.Items.Add(new ListViewItem(xlfileempty));
				}
			}
			catch(Exception)
			{
				// A read failure adds this row after any rows that were already added.
				string xlfilecorrupt = xl.Get("XLlogfilecouldno");
				userListBox1.Items.Add(new ListViewItem(xlfilecorrupt));
			}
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
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.userListBox1 = new System.Windows.Forms.ListView();
			this.labelTitle = new System.Windows.Forms.Label();
			
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Close";
			this.menuItem1.Click += new EventHandler(menuItem1_Click);
			
			this.menuItem2.Text = "Clear Log";
			this.menuItem2.Click +=new EventHandler(menuItem2_Click);
			
			// 
			// userListBox1
			// 
			this.userListBox1.Location = new System.Drawing.Point(3, 3);
			this.userListBox1.KeyDown +=new KeyEventHandler(userListBox1_KeyDown);
			// 
			// labelTitle
			// 
			this.labelTitle.Location = new System.Drawing.Point(0, 0);
			this.labelTitle.Size = new System.Drawing.Size(176, 20);
			this.labelTitle.Text = "label1";
			// 
			// LogView
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.userListBox1);
			this.Controls.Add(this.labelTitle);
			this.Menu = this.mainMenu1;
			this.Text = "Contoso Device Protector";
			this.Resize += new EventHandler(LogView_Resize);
			this.GotFocus += new EventHandler(LogView_Focus);
			this.Load += new EventHandler(LogView_Load);
		}
		#endregion

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
            DialogResult res;
            string xlareyousureyouw2 = xl.Get("XLareyousureyouw2");
            string xlclearlog = xl.Get("XLclearlog");

            res = MessageBox.Show(xlareyousureyouw2, xlclearlog, MessageBoxButtons.YesNo,
                MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (res == DialogResult.Yes)
            {
                if (m_currentFilePath == "")
                {
                    return;
                }
                //delete the log file...
                try
                {
                    // ListView.Clear removes the columns as well as the items, so a column is
                    // added again before the empty-log row.
                    userListBox1.Clear();
                    if (File.Exists(m_currentFilePath))
                    {
                        File.Delete(m_currentFilePath);
                    }
                }
                catch(Exception except)
                {
                    // A failed delete is reported, but the list still ends by showing the
                    // empty-log row.
                    string title = xl.Get("XLlogdeletionerr");
                
                    MessageBox.Show(except.Message, title);
                }

                userListBox1.Columns.Add(new ColumnHeader());
                string xlfileempty1 = xl.Get("XLlogfileisempty");
                userListBox1.Items.Add(new ListViewItem(xlfileempty1));
            }
		}

		private void LogView_Focus(object sender, System.EventArgs e)
		{
			userListBox1.Focus();	
		}

		public ShowFormDelegate ShowForm
		{
			set { d_showform = value; }
		}

		private void RecallForm()
		{
			if( d_showform != null )
			{
				d_showform();
			}
		}

		private void LogView_Resize(object sender, System.EventArgs e)
		{
			Rectangle screenBounds = Screen.PrimaryScreen.Bounds;
			// A result of 2 gives a taller title label. The list then fills the client area below
			// the label, whatever the label's height.
			int hidpi = Utility.IsHiDPI(screenBounds.Height, Screen.PrimaryScreen.Bounds.Width);
			if (hidpi == 2)
			{
				this.labelTitle.Height = 30;
			}
			// The column width is recomputed at 94% of the current form width, matching the
			// constructor.
			this.userListBox1.Columns[0].Width = this.Width*94/100;	
			this.userListBox1.Bounds = new Rectangle(0, this.labelTitle.Height, 
				this.ClientRectangle.Width, this.ClientRectangle.Height - this.labelTitle.Height);
			this.labelTitle.Width = this.Width;	
		}

		private void LogView_Load(object sender, EventArgs e)
		{
			// A desktop shows the form at its designed size and raises no Resize: lay it out once
			LogView_Resize(this, EventArgs.Empty);
			userListBox1.Focus();
		}

		private void userListBox1_KeyDown(object sender, KeyEventArgs e)
		{
		}

		/// <summary>
		/// Localizes all strings in this dialog.
		/// </summary>
		private void LocalizeStrings()
		{
			//---------- Localization of Controls --------------//
			this.menuItem1.Text = xl.Get("XLclose");
			this.menuItem2.Text = xl.Get("XLclearlog");
			//--------------------------------------------------//
		}
	}
}
