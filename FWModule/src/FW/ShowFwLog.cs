/*
 * Shows the firewall log file in a read-only multiline text box, on a form with Done, Refresh and
 * Clear Log menu items. The constructor builds the controls, localizes the menu and title, then
 * loads the log; Refresh loads it again. Loading reads logs\firewall.log, resolved through
 * FileManagement, as UTF-8 and turns line feeds and NUL separators into Windows line breaks. After
 * an OK confirmation, Clear Log recreates the file through SaveFile, which writes a timestamp, a
 * tab and the given body.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;

using SoldeRia;
using SoldeRia.SecurityShield;

namespace SoldeRia.FW
{
	/// <summary>
	/// Shows the firewall log and lets the user clear it.
	/// </summary>
	public class ShowFwLog : Form
	{
		/// <summary>
		/// Relative log folder; LoadLogFile and menuItem4_Click both append firewall.log to it.
		/// </summary>
		private const string logPath = "logs\\";
		private System.Windows.Forms.TextBox userListBox1;

		/// <summary>
		/// Encoding SaveFile uses to turn the body into bytes; GetBytes writes no byte-order mark.
		/// </summary>
		private static Encoding m_encoding = Encoding.UTF8;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MainMenu mainMenu1;

		public ShowFwLog()
		{
			InitializeComponent();
			localizeStrings();

			LoadLogFile();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		#region CF
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.userListBox1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Done";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.MenuItems.Add(this.menuItem3);
			this.menuItem2.MenuItems.Add(this.menuItem4);
			this.menuItem2.Text = "Menu";
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "Refresh";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "Clear Log";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
			// 
			// userListBox1
			// 
			this.userListBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.userListBox1.Location = new System.Drawing.Point(3, 3);
			this.userListBox1.Multiline = true;
			this.userListBox1.Name = "userListBox1";
			this.userListBox1.ReadOnly = true;
			this.userListBox1.Size = new System.Drawing.Size(170, 177);
			this.userListBox1.TabIndex = 0;
			// 
			// ShowFwLog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.userListBox1);
			this.Menu = this.mainMenu1;
			this.Name = "ShowFwLog";
			this.Text = "Firewall Log";
			this.ResumeLayout(false);

		}
		#endregion
		#region Methods

		private void LoadLogFile()
		{
			try
			{
				// Cleared first so a failed read does not leave the previous log on screen.
				userListBox1.Text = "";
				String path = FileManagement.GetAbsolutePath(logPath + "firewall.log");
				// Open and read each line in the file
				if (File.Exists(path) == false)
				{
					userListBox1.Text = Xlation.Instance.Get("XLlogfileisempty");
				}
				else
				{
					// FileShare.ReadWrite lets the file open while another writer still holds it.
					using (FileStream fileStream = File.Open(path, FileMode.Open,
						FileAccess.Read, FileShare.ReadWrite))
					{
						byte[] buff = new byte[1024];
						UTF8Encoding utf8 = new UTF8Encoding(true);
						StringBuilder sb = new StringBuilder(
							Convert.ToInt32(fileStream.Length));

						// A file above int.MaxValue bytes makes Convert.ToInt32 throw
						// OverflowException, which lands in the catch and shows the empty-log
						// message.
						int totalSize = Convert.ToInt32(fileStream.Length);
						int readSize = buff.Length < totalSize ?
							buff.Length : totalSize;

						// Each read asks for at most the bytes still expected. For example, a
						// 2500-byte file is read as 1024, 1024 and 452. The decoder keeps a
						// character split between two reads.
						Decoder decoder = utf8.GetDecoder();
						char[] chars = new char[buff.Length];
						int got;
						// A read returning 0 before totalSize reaches 0 also ends the loop, so a
						// file that shrinks while being read does not hang it.
						while ((got = fileStream.Read(buff, 0, readSize)) > 0)
						{
							sb.Append(chars, 0, decoder.GetChars(buff, 0, got, chars, 0));
							totalSize -= got;
							if (totalSize == 0)
								break;
							readSize = buff.Length < totalSize ?
								buff.Length : totalSize;
						}

						// convert all CRs and NULLs(log entry seperators)
						sb.Replace("\n", "\r\n");
						// A NUL separator becomes a blank line; this must run after the \n
						// replacement, or its line feeds would be expanded again into \r\r\n.
						sb.Replace("\0", "\r\n\r\n");

						userListBox1.Text = sb.ToString();
					}
					// make sure the log is not empty

					if (userListBox1.Text == "")
						userListBox1.Text = "Log file is empty";
				}
			}
			catch (Exception)
			{
				// Any failure, read errors included, shows the same message as a missing file.
				userListBox1.Text = Xlation.Instance.Get("XLlogfileisempty");
			}
		}


		#endregion
		#region Event Handling
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			Close();		
		}

		/// <summary>
		/// Returns false on any I/O failure; because the timestamp is prepended before the length
		/// check, even an empty body writes a line.
		/// </summary>
		public static bool SaveFile(string filename, string body, FileMode fm)
		{
			bool returnValue = false;
			// Get time
			DateTime now = DateTime.Now;

			string strTime = now.ToString("yyyy-MM-dd HH:mm", 
				System.Globalization.DateTimeFormatInfo.CurrentInfo);

			// Write contents of entire body
			body = strTime + "\t" + body;

			try
			{
				if (body.Length > 0)
				{
					// Convert the body to byte array
					byte[] utfData = m_encoding.GetBytes(body);

					Directory.CreateDirectory(Path.GetDirectoryName(filename));
					// Open stream and write to file
					using (FileStream stream = File.Open(filename, fm,
						FileAccess.Write, FileShare.Read))
					{
						// The file is opened with the caller's FileMode, so Create truncates and
						// Append adds to the end.
						stream.Write(utfData, 0, utfData.Length);
						stream.Flush();
					}

					returnValue = true;
				}
			}
			catch (Exception)
			{
				returnValue = false;
			}
			return returnValue;
		}
		#endregion

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			LoadLogFile();
		}

		private void menuItem4_Click(object sender, System.EventArgs e)
		{

			if (MessageBox.Show(
				Xlation.Instance.Get("XLareyousureyouw3"),
				Xlation.Instance.Get("XLclearlogfile"),
				MessageBoxButtons.OKCancel,
				MessageBoxIcon.Question,
				MessageBoxDefaultButton.Button1) == DialogResult.OK)
			{
				// FileMode.Create truncates the log, so afterwards it holds only a timestamp, a
				// tab and one line feed; the text box is not reloaded here, so Refresh shows the
				// result.
				SaveFile(FileManagement.GetAbsolutePath(logPath + "firewall.log"),"\n",FileMode.Create);
			}

		}

		/// <summary>
		/// Runs after InitializeComponent so these localized strings replace the designer's English
		/// texts.
		/// </summary>
		private void localizeStrings()
		{
			// localize form
			Xlation x = Xlation.Instance;
			this.menuItem1.Text =  x.Get("XLdone");
			this.menuItem2.Text =  x.Get("XLmenu");
			this.menuItem3.Text =  x.Get("XLrefresh");
			this.menuItem4.Text =  x.Get("XLclearlog");
			this.Text =  x.Get("XLfirewalllog");
		}


	}
}
