/*
 * Shows the blocked-number list and lets the user add numbers from Contacts, the SIM or by hand,
 * edit or delete them, open settings and view the antispam log. Each rule lives in two places: a
 * ListView row whose Tag holds the rule's ID, and the m_numberItems table that maps that ID to its
 * NumberItem. The rows and the table are filled from NumberItem.StaticLoadLists when the form is
 * built. After a change, SaveList writes the whole table through NumberItem.SaveLists and then
 * sends PassPGEvent through the controller. New IDs come from GetNextId, which counts up from the
 * highest ID loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsCE.Forms;

using SoldeRia.CustomControls;
using ExtensionAPI;
using SoldeRia.SecurityShield;
using Shared;

namespace SoldeRia.PG
{
	public class PGGUI : System.Windows.Forms.Form
	{
		/// <summary>
		/// Callback type that EditContact uses to hand a newly entered NumberItem back to
		/// AddNewContact.
		/// </summary>
		public delegate void addContactDelegate( NumberItem ni);
		/// <summary>
		/// Callback type that EditContact uses to signal that an existing rule was edited, so
		/// EditContactCallback can save.
		/// </summary>
		public delegate void editContactDelegate();

		/// <summary>
		/// Native window calls from coredll, used by menuItem3_Click to restore the foreground
		/// window after the log dialog closes.
		/// </summary>
		[DllImport("coredll.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("coredll.dll")]
		private static extern IntPtr GetForegroundWindow();
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label lblHeading;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;

		/// <summary>
		/// Keys are rule IDs and values are NumberItem objects; each ListView row's Tag carries the
		/// same ID, which is how delete and edit find a row's rule.
		/// </summary>
		Hashtable m_numberItems = new Hashtable(); // this table must be protected because it get accessed in our threads

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.PictureBox pictureBoxBanner;
		private System.Windows.Forms.MainMenu mainMenu1;
		/// <summary>
		/// Highest rule ID seen so far, from the loaded list or from GetNextId; it starts at zero.
		/// </summary>
		private ushort m_maxId;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem3;
		/// <summary>
		/// Controller used to tell other processes that the rule list was saved or that settings
		/// changed.
		/// </summary>
		private ControllerClient m_control;

		//////////////////////////////////////////////////////////
		#region Constructor: PGGUI()
		public PGGUI()
		{
			this.InitializeComponent();

			localizeStrings();

			System.Drawing.Rectangle rect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
			// A return of 2 selects the double-size images; any other value uses the standard
			// 22x22 icon and 227x43 banner.
			int dpi = Utility.IsHiDPI(rect.Height, Screen.PrimaryScreen.Bounds.Width);
			if(dpi == 2)
			{
				// 2x scaling
				pictureBoxBanner.Image = ModuleLoader.GetBitmap("CustomizationDll", "454x86_banner.png");
				pictureBox1.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("PGModule.pg_44x44.png"));
			}
			else
			{
				// no scaling
				pictureBoxBanner.Image = ModuleLoader.GetBitmap("CustomizationDll", "227x43_banner.png");
				pictureBox1.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("PGModule.pg_22x22.png"));
			}
			m_control = ControllerClient.GetController();
			this.Text = m_control.Brand;
			lblHeading.Text = ModuleLoader.GetDescriptiveName("pgmodule");

			// Runs last, after the controller is set, and fills both the list view and
			// m_numberItems while the table is still empty.
			LoadListViewItem();
		}

		#endregion


		#region LoadListViewItem
		//////////////////////////////////////////////////////////////////////////////////
		//
		// Adds items to the list from what is stored in the preferences.
		//
		private void LoadListViewItem()
		{
			// Remove all user and device specific rules
			this.listView1.Items.Clear();
			// Null entries in the loaded array are skipped, so they produce neither a row nor a
			// table entry.
			NumberItem [] numberList = NumberItem.StaticLoadLists();

			foreach( NumberItem ni in numberList )
			{
				if( ni != null )
				{
					// IDs must be unique in the stored list, because Hashtable.Add below throws on
					// a repeated key.
					AddNumberItemToList( ni );
					// Add item to the table too
					this.m_numberItems.Add( ni.ID, ni );

					// Tracking the maximum keeps GetNextId from handing out an ID already in use,
					// e.g. loaded IDs 3, 9, 5 leave m_maxId at 9.
					if(ni.ID > m_maxId)
					{
						m_maxId = ni.ID;
					}
				}
			}
		}
		#endregion


		#region Reload rules
		/// <summary>
		/// Reload the rules from the preferences.  This function is called after the 
		/// the MessageFilter and CallFilter rules are reloaded.
		/// </summary>
		private void ReloadPGRules()
		{
			// Remove all user and device specific rules
			this.listView1.Items.Clear();

			// Only the list view is rebuilt here; m_numberItems is left as it is, and m_maxId can
			// only grow.
			NumberItem [] numberList = NumberItem.StaticLoadLists();
			foreach( NumberItem ni in numberList )
			{
				if( ni != null )
				{
					AddNumberItemToList( ni );
				}
				if(ni.ID > m_maxId)
				{
					m_maxId = ni.ID;
				}
			}
		}
		#endregion


		#region GetNextId: Returns the next ID in the list
		//////////////////////////////////////////////////////////////////////////////////
		//
		// Returns the next ID in the list
		//
		public ushort GetNextId()
		{
			// Pre-increment both stores and returns the new ID, e.g. m_maxId 9 gives 10. Every
			// call uses up an ID even if the caller adds nothing. In the default unchecked
			// context, 65535 wraps to 0.
			return ++m_maxId;
		}
		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		#region InitializeComponent
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PGGUI));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lblHeading = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.pictureBoxBanner = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Back";
			this.menuItem1.Click += new System.EventHandler(this.menuClose_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.MenuItems.Add(this.menuItem6);
			this.menuItem2.MenuItems.Add(this.menuItem7);
			this.menuItem2.MenuItems.Add(this.menuItem4);
			this.menuItem2.MenuItems.Add(this.menuItem5);
			this.menuItem2.MenuItems.Add(this.menuItem8);
			this.menuItem2.MenuItems.Add(this.menuItem3);
			this.menuItem2.Text = "Menu";
			// 
			// menuItem6
			// 
			this.menuItem6.Text = "Add Contact";
			this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Text = "Add Number";
			this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "Delete Selected";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Text = "Edit Selected";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Text = "Settings";
			this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "Antispam Log";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(3, 3);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(22, 22);
			// 
			// lblHeading
			// 
			this.lblHeading.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblHeading.Font = new System.Drawing.Font("Tahoma", 15F, System.Drawing.FontStyle.Bold);
			this.lblHeading.Location = new System.Drawing.Point(31, 0);
			this.lblHeading.Name = "lblHeading";
			this.lblHeading.Size = new System.Drawing.Size(206, 30);
			this.lblHeading.Text = "PointGuard";
			this.lblHeading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 28);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(233, 20);
			this.label1.Text = "Blocked numbers:";
			// 
			// listView1
			// 
			this.listView1.Activation = System.Windows.Forms.ItemActivation.TwoClick;
			this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listView1.Columns.Add(this.columnHeader1);
			this.listView1.Columns.Add(this.columnHeader2);
			this.listView1.FullRowSelect = true;
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listView1.Location = new System.Drawing.Point(3, 51);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(234, 155);
			this.listView1.TabIndex = 1;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 144;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Number";
			this.columnHeader2.Width = 87;
			// 
			// pictureBoxBanner
			// 
			this.pictureBoxBanner.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pictureBoxBanner.Location = new System.Drawing.Point(0, 235);
			this.pictureBoxBanner.Name = "pictureBoxBanner";
			this.pictureBoxBanner.Size = new System.Drawing.Size(240, 33);
			// 
			// PGGUI
			// 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblHeading);
			this.Controls.Add(this.pictureBoxBanner);
			this.Menu = this.mainMenu1;
			this.Name = "PGGUI";
			this.Text = "Security Shield";
			this.Resize += new System.EventHandler(this.PGgui_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		////////////////////////////////////////////////////////
		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			AddContact();	
		}
		//////////////////////////////////////////////////////////
		private void menuItem7_Click(object sender, System.EventArgs e)
		{
			// The ID is reserved before the dialog opens, so cancelling still advances m_maxId;
			// AddNewContact runs only if the dialog invokes the callback.
			EditContact ec = new EditContact( new addContactDelegate(AddNewContact), GetNextId() );
			ec.ShowDialog();
			ec.Dispose();
		}

		//////////////////////////////////////////////////////////
		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			if(this.listView1.SelectedIndices.Count > 0)
			{
				try
				{
					// Convert.ToUInt16 accepts both the ushort Tags and the int Tags set by
					// AddItem, so the lookup always uses the same key type.
					ushort key = Convert.ToUInt16(this.listView1.Items[this.listView1.SelectedIndices[0]].Tag);
					if(this.m_numberItems.ContainsKey( key ))
					{
						NumberItem ni = this.m_numberItems[key] as NumberItem;
						// Rules marked as server rules are left in place: neither the table nor
						// the list view changes for them.
						if( ni.IsServerRule == false )
						{
							// The entry is removed from the table before SaveList, so the saved
							// file and the event sent afterwards already reflect the deletion.
							this.m_numberItems.Remove(key);
							// Since the clear function is no longer called on the UI this will actually save the file to disk
							SaveList();
							// Update the UI
							this.listView1.Items.RemoveAt(this.listView1.SelectedIndices[0]);
						}
					}
				}
				catch (InvalidCastException ex) { FileManagement.Log( "DeleteContact", ex.Message ); }
				catch (Exception ex) { FileManagement.Log( "DeleteContact", ex.Message ); }
			}
		}

		//////////////////////////////////////////////////////////
		private ushort GetIdOfSelectedItem()
		{
			// Returns 0 when no row is selected.
			ushort id = 0;
			if( this.listView1.SelectedIndices.Count > 0 )
			{	
				// Save the index
				int selectedIndex = this.listView1.SelectedIndices[0];

				// Get the selected item
				ListViewItem item = this.listView1.Items[selectedIndex];
				id = Convert.ToUInt16(item.Tag);
			}
			else
			{
				id = 0;
			}
			return id;	
		}

		//////////////////////////////////////////////////////////
		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			string contactName = string.Empty;

			if( this.listView1.SelectedIndices.Count > 0 )
			{
				// Save the index
				ushort id = Convert.ToUInt16( this.listView1.Items[this.listView1.SelectedIndices[0]].Tag );

				NumberItem ni = null;

				if( !FindNumberItem( id, ref ni ) )
				{
					// A row with no table entry gets a fresh placeholder with a new ID; this
					// method does not add it to m_numberItems.
					ni = new NumberItem( GetNextId(), String.Empty, String.Empty, true, true, true );
				}

				// Get the selected item
				ListViewItem item = this.listView1.Items[this.listView1.SelectedIndices[0]];
				// The NumberItem and row are passed by ref so the dialog works on the same objects
				// the form holds; EditContactCallback then saves.
				EditContact ef = new EditContact( new editContactDelegate( EditContactCallback ), ref ni, ref item );
				ef.ShowDialog();
				ef.Dispose();
			}
		}

		/// <summary>
		/// On a miss, ni is left as the caller passed it and false is returned.
		/// </summary>
		bool FindNumberItem( ushort id, ref NumberItem ni )
		{
			if(m_numberItems.ContainsKey(id))
			{
				ni = (NumberItem)m_numberItems[id];
				return true;
			}
			return false;
		}

		//////////////////////////////////////////////////////////
		private void menuClose_Click(object sender, System.EventArgs e)
		{
			this.Close();	
		}

		/////////////////////////////////////////////////////////////////
		private void listView1_ItemActivate(object sender, System.EventArgs e)
		{
			if( this.listView1.SelectedIndices.Count > 0 )
			{
				ListViewItem item = this.listView1.Items[this.listView1.SelectedIndices[0]];
				// SubItems[1] is the Number column, so the box shows the name above the number.
				MessageBox.Show(item.Text + "\r\n" + item.SubItems[1].Text, Xlation.Instance.Get("XLdetails"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
			}
		}
		
		///////////////////////////////////////////////////////////
		private void EditContactCallback()
		{
			// Save the list
			SaveList();
		}

		///////////////////////////////////////////////////////////
		private void PGgui_Resize(object sender, System.EventArgs e)
		{
			int padding = 5;

			// If there is a banner, reserve space...
			if(this.pictureBoxBanner.Image != null)
			{
				// The list starts under label1 and takes the client height minus the heading, the
				// label and the banner image when there is one.
				this.listView1.Bounds = new Rectangle( 2, this.label1.Bottom, this.ClientRectangle.Width - padding,
					this.ClientRectangle.Height - this.lblHeading.Height - this.label1.Height - this.pictureBoxBanner.Image.Height );
			}
			else
			{
				this.listView1.Bounds = new Rectangle( 2, this.label1.Bottom, this.ClientRectangle.Width - padding,
					this.ClientRectangle.Height - this.lblHeading.Height - this.label1.Height );
			}

			if(this.listView1.Width != this.ClientRectangle.Width)
			{
				this.listView1.Width = this.ClientRectangle.Width - padding;
			}

			// Both columns share the width equally, e.g. a 240-pixel client gives 240/2 - 5 = 115
			// pixels each.
			int columnWidth = ((this.ClientRectangle.Width)/2) - padding;
			listView1.Columns[0].Width = columnWidth;
			listView1.Columns[1].Width = columnWidth;

			// Taller than wide is treated as portrait: the banner is shown at its image size below
			// the list. In landscape the banner is hidden and the list runs to the bottom edge.
			if ( this.ClientRectangle.Height > this.ClientRectangle.Width )
			{				
				this.lblHeading.Width = this.ClientRectangle.Right - this.pictureBox1.Width;

				this.pictureBoxBanner.Visible = true;
				if(this.pictureBoxBanner.Image != null)
				{
					this.listView1.Height = this.ClientRectangle.Bottom - this.listView1.Top - this.pictureBoxBanner.Image.Height - padding;
					this.pictureBoxBanner.Size = this.pictureBoxBanner.Image.Size;
				}
				else
				{
					this.pictureBoxBanner.Visible = false;
				}
				// The z-order keeps the banner drawn over the list wherever the two overlap.
				this.listView1.SendToBack();
				this.pictureBoxBanner.BringToFront();
			}
			else
			{
				this.lblHeading.Width = this.ClientRectangle.Right - this.pictureBox1.Width;
				pictureBoxBanner.Visible = false;
				this.listView1.Height = this.ClientRectangle.Bottom - this.listView1.Top;
			}
		}

		//////////////////////////////////////////////////////////
		private void AddNewContact(NumberItem ni)
		{
			// Add the item to the list
			ListViewItem item = new ListViewItem();
			// Gives the row the same Tag and columns as rows created on load, so delete and edit
			// work on it too.
			item.Text = ni.Description;
			item.SubItems.Add(ni.Number);
			item.Tag = ni.ID;
			this.listView1.Items.Add(item);
			
			// Add item to the table too
			this.m_numberItems.Add( ni.ID, ni );

			// Since the clear function is no longer called on the UI this will actually save the file to disk
			this.SaveList();
		}

		#region AddNumberItemToList
		///////////////////////////////////////////////////////////
		void AddNumberItemToList( NumberItem ni )
		{
			// Add the item to the list
			ListViewItem item = new ListViewItem();
			// Builds the row only; callers decide whether to add to m_numberItems and save.
			item.Text = ni.Description;
			item.SubItems.Add( ni.Number );
			item.Tag = ni.ID;
			this.listView1.Items.Add(item);
		}
		#endregion


		#region AddContact
		//////////////////////////////////////////////////////////
		private void AddContact()
		{
			Xlation xl = Xlation.Instance;

			ChooseContactDialog ccd = new ChooseContactDialog();
			ccd.Title = xl.Get("XLselectacontact");
			// Nothing is added or saved unless the user confirms a choice.
			if( ccd.ShowDialog() == DialogResult.OK )
			{
				if ( ccd.SelectedProperty == ContactProperty.SimMobileTelephoneNumber )
				{
					ushort id = this.GetNextId();

					ListViewItem item = new ListViewItem();
					item.Checked = true;
					// A SIM number gets one row labelled "(SIM)", and the NumberItem stores that
					// label as its description.
					item.Text = "(SIM)";
					item.SubItems.Add( ccd.SelectedPropertyValue );
					item.Tag = id;
					this.listView1.Items.Add(item);

					// Also add to hash table so that it can be saved
					NumberItem ni = new NumberItem( id, ccd.SelectedPropertyValue, item.Text, true, true, false );
					this.m_numberItems.Add( ni.ID, ni );
				}
				else
				{
					// Use ChooseContactDialog.SelectedContact for the contact being selected
					// instead of the selected contact name.  This avoids the apparent bug with only one phone number created when multiple numbers
					// are associated with two contacts coincidentally having the same name in Contacts.
					// http://blogs.msdn.com/windowsmobile/archive/2004/10/27/247563.aspx
					// http://social.msdn.microsoft.com/Forums/en-US/mobiledev/thread/56637c03-6722-4a4b-9f6f-5c21a3d6c07b
					// http://social.msdn.microsoft.com/Forums/en-US/vbgeneral/thread/591d576b-98aa-4106-bb71-2960605becb3
					Contact ct = ccd.SelectedContact;
					Hashtable ht = new Hashtable();
					string contactName = ccd.SelectedContactName;

					// Each non-empty phone field becomes its own rule, so a contact with a home
					// and a mobile number adds two rows and two IDs.
					if( ct.BusinessTelephoneNumber != string.Empty )
					{
						this.AddItem( contactName, "Business", ct.BusinessTelephoneNumber );
					}
					if( ct.Business2TelephoneNumber != string.Empty )
					{
						this.AddItem( contactName, "Business2", ct.Business2TelephoneNumber );
					}
					if( ct.CompanyTelephoneNumber != string.Empty )
					{
						this.AddItem( contactName, "Company", ct.CompanyTelephoneNumber );
					}
					if( ct.CarTelephoneNumber != string.Empty )
					{
						this.AddItem( contactName, "Car", ct.CarTelephoneNumber );
					}
					if( ct.HomeTelephoneNumber != string.Empty )
					{
						this.AddItem( contactName, "Home", ct.HomeTelephoneNumber );
					}
					if( ct.Home2TelephoneNumber != string.Empty )
					{
						this.AddItem( contactName, "Home2", ct.Home2TelephoneNumber );
					}
					if( ct.MobileTelephoneNumber != string.Empty )
					{
						this.AddItem( contactName, "Mobile", ct.MobileTelephoneNumber );
					}
					if( ct.PagerNumber != string.Empty )
					{
						this.AddItem( contactName, "Pager", ct.PagerNumber );
					}
					if( ct.RadioTelephoneNumber != string.Empty )
					{
						this.AddItem( contactName, "Radio", ct.RadioTelephoneNumber );
					}
				}
				// One save covers every number added above, whichever branch ran.
				this.SaveList();
			}
		}
		#endregion


		////////////////////////////////////////////////////
		bool AddItem( string contactName, string description, string number )
		{
			bool returnValue = true;
			try 
			{
				ushort id = GetNextId();

				// The description joins the contact name and field label, e.g. "Office" and
				// "Mobile" give "Office (Mobile)".
				string desc = string.Format( "{0} ({1})", contactName, description );

				ListViewItem lvi = new ListViewItem();
				lvi.Checked = true;
				lvi.Text = desc;
				lvi.SubItems.Add( number );
				// This Tag is an int, unlike the ushort Tags set elsewhere; the delete and edit
				// paths convert it back with Convert.ToUInt16.
				lvi.Tag = (int)id;
				this.listView1.Items.Add( lvi );

				// Also add to hash table
				NumberItem ni = new NumberItem( id,number, desc, true, true, false );
				this.m_numberItems.Add( ni.ID, ni );
			}
			catch (Exception )
			{
				// Any exception yields false, but by then the ID is consumed and the row may
				// already be in the list view.
				returnValue = false;
			}
			return returnValue;
		}

		// Create list and save
		private void SaveList()
		{
			NumberItem [] nList;
			// The lock covers only copying the values into an array; the file write runs
			// afterwards without holding it. Hashtable order is unspecified, so the saved order
			// can differ from the list view.
			lock( m_numberItems )
			{
				nList = new NumberItem[m_numberItems.Count];
				int i = 0;
				foreach(NumberItem ni in m_numberItems.Values)
				{
					try
					{
						nList[i] = ni;
					}
					catch( InvalidCastException ex ) { FileManagement.Log( string.Empty, string.Format("SaveList-InvalidCast: {0}, index {1}", ex.Message, i.ToString()) ); }
					finally
					{
						++i;
					}
				}
			}
			NumberItem.SaveLists(nList);
			// The event is sent only after SaveLists returns, so it always follows the write.
			this.m_control.SendCommand(Commands.PassPGEvent);
		}

		#region menuItem8_Click
		//////////////////////////////////////////////////////////
		private void menuItem8_Click(object sender, System.EventArgs e)
		{
			// The settings dialog gets RefreshProfileInModuleLoader as its callback, which asks
			// the controller to reload settings.
			PGSettings ps = new PGSettings(new VoidDelegate(RefreshProfileInModuleLoader));
			ps.ShowDialog();
			ps.Dispose();
		}
		#endregion

		#region RefreshProfileInModuleLoader
		//////////////////////////////
		private void RefreshProfileInModuleLoader()
		{
			this.m_control.SendCommand(Commands.ReloadSettings);
		}
		#endregion


		// View the antispam log
		private void menuItem3_Click(object sender, EventArgs e)
		{
			// The current foreground window is captured before the modal log view opens and is
			// brought back to front once it closes.
			IntPtr hwnd = PGGUI.GetForegroundWindow();
			LogView lv = new LogView( "antispam.log" );
			lv.ShowDialog();
			PGGUI.SetForegroundWindow(hwnd);
			lv.Dispose();
		}

		#region localizeStrings
		/// <summary>
		/// Runs right after InitializeComponent, replacing the designer's fixed English texts with
		/// Xlation lookups.
		/// </summary>
		void localizeStrings()
		{
			Xlation xl = Xlation.Instance;
			this.menuItem1.Text = xl.Get( "XLback" );
			this.menuItem2.Text = xl.Get( "XLmenu" );
			this.menuItem6.Text = xl.Get( "XLaddcontact" );
			this.menuItem7.Text = xl.Get( "XLaddnumber" );
			this.menuItem4.Text = xl.Get( "XLdeleteselected" );
			this.menuItem5.Text = xl.Get( "XLeditselected" );
			this.menuItem8.Text = xl.Get( "XLsettings" );
			this.menuItem3.Text = xl.Get( "XLspamlog" );
			this.label1.Text = xl.Get( "XLblockednumbers" );
			this.columnHeader1.Text = xl.Get( "XLname" );
			this.columnHeader2.Text = xl.Get( "XLnumber" );
		}
		#endregion
	}
}
