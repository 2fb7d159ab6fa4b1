using System;
using System.Drawing;
using System.Windows.Forms;
using SoldeRia.SecurityShield;
using SoldeRia.AV;
using System.IO;
using System.Collections.Generic;

namespace SoldeRia.CustomControls {
	/// <summary>
	/// This class pops up a nice little control to display the files that exist
	/// in the purgatory.  The purpose is to allow the user to determine if the
	/// files are false positives before they are deleted.  Files can either be
	/// deleted from purgatory, ignored (marked as False positive), or scanned
	/// with the normal scanner to see if they are a virus.
	/// </summary>
	public class PurgatoryControl : UserControl {

		#region Delegates

		/// <summary>
		/// This method represents a method that is used to process a file.
		/// </summary>
		/// <param name="filename">Path to the file to process.</param>
		public delegate bool FileDelegate ( string filename );

		/// <summary>
		/// Receives the item's tag, which is the quarantine ID for quarantined files, and returns
		/// true on success.
		/// </summary>
		public delegate bool IDDelegate(string id);

		public delegate void ListViewItemDelegate(ListViewItem lvi);

		/// <summary>
		/// Receives the item's text, which is the virus name. Returning true means all infections
		/// were removed, and the row is dropped.
		/// </summary>
		public delegate bool AppRemovalDelegate(string virusName);

		#endregion

		#region Fields

		private FileDelegate d_delete;
		private IDDelegate d_restore;
		/// <summary>
		/// A null delegate makes the matching action do nothing.
		/// </summary>
		private FileDelegate d_ignore = null;
		private AppRemovalDelegate d_appRemoval;
		private ListViewItemDelegate listAddDelegate;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
        private Xlation xl = Xlation.Instance;

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public PurgatoryControl() {
			InitializeComponent();
            LocalizeStrings();
			// Kept so that AddToList can re-invoke itself on the control's thread.
			listAddDelegate = new ListViewItemDelegate(AddToList);
			this.GotFocus += new EventHandler(PurgatoryControl_GotFocus);
		}

		/// <summary>
		/// Passes focus on to the list, so the list receives input whenever the control is focused.
		/// </summary>
		void PurgatoryControl_GotFocus(object sender, EventArgs e) {
			listView1.Focus();
		}

		#region Properties

		/// <summary>
		/// Assigns a delgate which will be used to delete files.  Each time a
		/// file is deleted from the list it will send that file path to the
		/// delegate method.  When the method returns it checks if the method
		/// returned <c>true</c>.  If it did it removes it from the control.
		/// If the method returned <c>false</c> the displays an alert box with
		/// a message.
		/// </summary>
		public FileDelegate DelegateForDeleting {
			get { return d_delete; }
			set { d_delete = value; }
		}

		public FileDelegate DelegateForIgnore {
			get { return d_ignore; }
			set { d_ignore = value; }
		}

		public AppRemovalDelegate DelegateForRemoval {
			get { return d_appRemoval; }
			set { d_appRemoval = value; }
		}

		public IDDelegate DelegateForRestoring {
			get { return d_restore; }
			set { d_restore = value; }
		}

		/// <summary>
		/// Sets the heading for the list box.
		/// </summary>
		public string Heading {
			get { return this.label1.Text; }
			set {
				this.label1.Text = value;
			}
		}

		/// <summary>
		/// Returns the number of files in the list.
		/// </summary>
		public int Count {
			get {
				return this.listView1.Items.Count;
			}
		}

        public string ColumnHeading  {
            set {
                columnHeader1.Text = value;
            }
        }
		#endregion

		#region Public Methods

		/// <summary>
		/// Adds the detected file to the list of files in the purgatory.
		/// </summary>
		/// <param name="vd">The virus detection.</param>
		public void Add ( VirusDetection vd ) {
			// For a detection, the file path doubles as the tag, so the delete delegate receives a
			// path. For a quarantined file it receives the quarantine ID.
			this.Add(vd.FilePath, vd.VirusName, vd.FilePath);
		}

		public void Add(QuarantinedFile qf) {
			this.Add(qf.OriginalFilePath, qf.VirusName, qf.ID);
		}

		/// <summary>
		/// Deletes each file that is checked in the control.
		/// </summary>
		public int DeleteAllChecked() {
			// Returns the number of checked rows, not the number actually deleted. Rows whose
			// delete fails stay in the list.
			List<int> indices = this.GetCheckedItemIndexes();
			this.DeleteByIndex(indices);
            return indices.Count;
		}

		public void RestoreAllChecked() {
			List<int> indices = this.GetCheckedItemIndexes();
			this.RestoreByIndex(indices);
		}

		public void RemoveApp() {
			if (d_appRemoval == null)
				return;
			// Walks upward and steps back after each removal, so the row that shifts into slot ii
			// is not skipped.
			for (int ii = 0; ii < this.listView1.Items.Count; ii++) {
				if (this.listView1.Items[ii].Checked) {
					// If all infections are removed, drop the item from the list.
					if(this.d_appRemoval(this.listView1.Items[ii].Text)) {
						listView1.Items.RemoveAt(ii);
						ii--;
					}
				}
			}
		}

		/// <summary>
		/// Passes each checked row's file path. The rows stay in the list whatever the delegate
		/// returns.
		/// </summary>
		public void IgnoreAllChecked() {
			if (d_ignore == null)
				return;
			for (int ii = 0; ii < this.listView1.Items.Count; ii++) {
				if (this.listView1.Items[ii].Checked)
					d_ignore(this.GetFilename(ii));
			}
		}

		public List<string> GetTags() {
			List<string> list = new List<string>();
			foreach(ListViewItem item in listView1.Items) {
				// Tags are returned in lower case, in list order.
				list.Add(item.Tag.ToString().ToLower());
			}
			return list;
		}

		#endregion

		/// <summary>
		/// May be called from a worker thread. Invoke blocks until the row has been added on the
		/// control's thread.
		/// </summary>
		private void AddToList(ListViewItem lvi) {
			if(this.listView1.InvokeRequired) {
				this.listView1.Invoke(this.listAddDelegate, new object[] {lvi});
				return;
			}
			this.listView1.Items.Add(lvi);
		}


		#region Private Methods

		/// <summary>
		/// Adds the file with the given file path to the control.  Also assigns
		/// the virus name to the newly created item.
		/// </summary>
		/// <param name="fileName">Path of the virus.</param>
		/// <param name="tag">Quarantine Id of the virus that was detected.
		/// </param>
		/// <returns>Returns <c>true</c> if the file was added successfully.
		/// <c>false</c> otherwise.</returns>
		private bool Add ( string fileName, string virusName, string tag ) {

			bool success = false;

			try {

				ListViewItem item = new ListViewItem();
				item.Tag = tag;
				item.Text = virusName;
				item.SubItems.Add(fileName);
				// New rows start checked, so bulk actions include them unless the user clears
				// them.
				item.Checked = true;
				AddToList(item);

				// If we are here it worked.
				success = true;
			}
			catch ( Exception ) {
				success = false;
			}
			return success;
		}

		private List<int> GetCheckedItemIndexes() {
			List<int> indices = new List<int>();

			// Indices come out highest first, so removing one row never shifts a row still waiting
			// to be processed. For example, checked rows 0, 2 and 5 give [5, 2, 0].
			for (int ii = listView1.Items.Count - 1; ii >= 0; ii-- ) {
				ListViewItem item = listView1.Items[ii];
				if (item.Checked)
					indices.Add(ii);
			}

			indices.Sort(new Comparison<int>(Descending));
			return indices;
		}

		/// <summary>
		/// Deletes the files at the specified indices in the list view.
		/// </summary>
		/// <param name="indices">
		/// <c>List&lt;int&gt;</c>
		/// Zero based list of indices to delete in the list view.
		/// </param>
		private void DeleteByIndex(List<int> indices) {
			foreach (int index in indices) {
				DeleteFile(index);
			}
		}

		/// <summary>
		/// On success the row is removed. On failure a message names the file and the row stays.
		/// Without a delete delegate nothing happens.
		/// </summary>
		private void DeleteFile(int index) {
			if (d_delete != null) {
				string filepath = this.GetTag(index);

				if (d_delete.Invoke(filepath)) { // File removed successfully.
					try {
						listView1.Items.RemoveAt(index);
					}
					catch (ArgumentOutOfRangeException) {
						// The file was deleted but the item could not be removed.
					}
				}
				else { // We could not delete the file.
					String start = xl.Get("XLfailedtodelete");
					String finish = xl.Get("XLdeleteerror");
					MessageBox.Show(start + this.GetFilename(index), finish);
				}
			}
		}

		private string GetTag(int index) {
			string tag = string.Empty;
			
			// An out-of-range index or a null tag yields an empty string.
			try {
				tag = this.listView1.Items[index].Tag.ToString();
			}
			catch(Exception) {
				tag = string.Empty;
			}

			return tag;
		}

		private string GetFilename(int index) {
			string filename = string.Empty;

			try {
				filename = this.listView1.Items[index].SubItems[1].Text;
			}
			catch(Exception) {
				filename = string.Empty;
			}

			return filename;
		}

		private void RestoreByIndex(List<int> indices) {
			foreach (int index in indices) {
				RestoreFile(index);
			}
		}

		private void RestoreFile(int index) {
			if (d_restore != null) {
				string filepath = this.GetTag(index);

				if (d_restore.Invoke(filepath)) { // File restored successfully.
					try {
						listView1.Items.RemoveAt(index);
					}
					catch (ArgumentOutOfRangeException) {
						// The file was restored but the item could not be removed.
					}					
				}
				else { // We could not restore the file.
					String start = xl.Get("XLfailedtorestor");
					String finish = xl.Get("XLrestoreerror");
					MessageBox.Show(start + this.listView1.Items[index].SubItems[1].Text, finish);
				}
			}
		}

		#endregion
		/// <summary>
		/// Sorts ints from highest to lowest.
		/// </summary>
		private static int Descending(int x, int y) {
			// Reversed comparison, so larger values sort first. For example, Descending(2, 5)
			// returns 1, which puts 5 before 2.
			if (x == y) return 0;
			else if (x < y) return 1;
			else return -1;
		}

		private void listView1_ItemActivate(object sender, EventArgs e) {
			// Activation with nothing selected is ignored. Otherwise only the first selected row
			// is shown.
			if (listView1.SelectedIndices.Count < 1)
				return;
			ListViewItem item = listView1.Items[listView1.SelectedIndices[0]];
			MessageBox.Show(string.Format("{0} {1}", Xlation.Instance.Get("XLlocation"), item.SubItems[1].Text), item.Text);
		}

        private void LocalizeStrings() {
            this.columnHeader1.Text = xl.Get("XLvirus");
            this.columnHeader2.Text = xl.Get("XLfile");
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(150, 31);
			this.label1.Text = "label1";
			// 
			// listView1
			// 
			this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.listView1.CheckBoxes = true;
			this.listView1.Columns.Add(this.columnHeader1);
			this.listView1.Columns.Add(this.columnHeader2);
			this.listView1.FullRowSelect = true;
			this.listView1.Location = new System.Drawing.Point(0, 34);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(150, 116);
			this.listView1.TabIndex = 2;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Virus";
			this.columnHeader1.Width = 110;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "File";
			this.columnHeader2.Width = 110;
			// 
			// PurgatoryControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.label1);
			this.Name = "PurgatoryControl";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
