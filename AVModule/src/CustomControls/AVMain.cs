using System;
using System.Drawing;
using System.Windows.Forms;
using Shared;

namespace SoldeRia.CustomControls
{
	/// <summary>
	/// The body of the AV screen: the three actions (Full scan, Custom scan, Update now), each
	/// handing on to its delegate, and the labels that AVGUI fills with the last update, the last
	/// scan and the state of the file monitor.
	/// </summary>
	public class AVMain : System.Windows.Forms.Control
	{
		/// <summary>
		/// These indices must follow the order of Items.Add in InitializeComponent. Reorder both
		/// together.
		/// </summary>
		private const int _FullScan_Index = 0;
		private const int _CustomScan_Index = 1;
		private const int _UpdateNow_Index = 2;

		private System.Windows.Forms.ListView listActions;
		private System.Windows.Forms.ColumnHeader listActions_Description;
		private System.Windows.Forms.Label labelLastUpdated;
		private System.Windows.Forms.Label labelLastScanned;
		private System.Windows.Forms.Label labelMonitor;
		private System.Windows.Forms.Label lastUpdated;
		private System.Windows.Forms.Label lastScanned;
		private System.Windows.Forms.Label monitorStatus;

		private VoidDelegate d_scanNow;
		private VoidDelegate d_customScan;
		private VoidDelegate d_updateNow;

		public AVMain()
		{
			InitializeComponent();
		}

		public VoidDelegate ScanNowDelegate
		{
			set { d_scanNow = value; }
		}

		public VoidDelegate CustomScanDelegate
		{
			set { d_customScan = value; }
		}

		public VoidDelegate UpdateNowDelegate
		{
			set { d_updateNow = value; }
		}

		public Label LastUpdated
		{
			get { return lastUpdated; }
		}

		public Label LastScanned
		{
			get { return lastScanned; }
		}

		public Label MonitorStatus
		{
			get { return monitorStatus; }
		}

		private void InitializeComponent()
		{
			this.listActions = new System.Windows.Forms.ListView();
			this.listActions_Description = new System.Windows.Forms.ColumnHeader();
			this.labelLastUpdated = new System.Windows.Forms.Label();
			this.labelLastScanned = new System.Windows.Forms.Label();
			this.labelMonitor = new System.Windows.Forms.Label();
			this.lastUpdated = new System.Windows.Forms.Label();
			this.lastScanned = new System.Windows.Forms.Label();
			this.monitorStatus = new System.Windows.Forms.Label();
			// 
			// listActions
			// 
			this.listActions.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.listActions.Columns.Add(this.listActions_Description);
			this.listActions.FullRowSelect = true;
			this.listActions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.listActions.Items.Add("Full Scan");
			this.listActions.Items.Add("Custom Scan");
			this.listActions.Items.Add("Update Now");
			this.listActions.Location = new System.Drawing.Point(0, 0);
			this.listActions.Size = new System.Drawing.Size(240, 84);
			this.listActions.View = System.Windows.Forms.View.Details;
			this.listActions.ItemActivate += new System.EventHandler(this.listActions_ItemActivate);
			// 
			// listActions_Description
			// 
			this.listActions_Description.Width = 236;
			// 
			// labelLastUpdated
			// 
			this.labelLastUpdated.Location = new System.Drawing.Point(4, 92);
			this.labelLastUpdated.Size = new System.Drawing.Size(100, 20);
			this.labelLastUpdated.Text = "Last updated:";
			// 
			// labelLastScanned
			// 
			this.labelLastScanned.Location = new System.Drawing.Point(4, 112);
			this.labelLastScanned.Size = new System.Drawing.Size(100, 20);
			this.labelLastScanned.Text = "Last scanned:";
			// 
			// labelMonitor
			// 
			this.labelMonitor.Location = new System.Drawing.Point(4, 132);
			this.labelMonitor.Size = new System.Drawing.Size(100, 20);
			this.labelMonitor.Text = "File monitor:";
			// 
			// lastUpdated
			// 
			this.lastUpdated.Location = new System.Drawing.Point(104, 92);
			this.lastUpdated.Size = new System.Drawing.Size(132, 20);
			// 
			// lastScanned
			// 
			this.lastScanned.Location = new System.Drawing.Point(104, 112);
			this.lastScanned.Size = new System.Drawing.Size(132, 20);
			// 
			// monitorStatus
			// 
			this.monitorStatus.Location = new System.Drawing.Point(104, 132);
			this.monitorStatus.Size = new System.Drawing.Size(132, 20);
			// 
			// AVMain
			// 
			this.Controls.Add(this.listActions);
			this.Controls.Add(this.labelLastUpdated);
			this.Controls.Add(this.labelLastScanned);
			this.Controls.Add(this.labelMonitor);
			this.Controls.Add(this.lastUpdated);
			this.Controls.Add(this.lastScanned);
			this.Controls.Add(this.monitorStatus);
			this.GotFocus += new System.EventHandler(this.AVMain_GotFocus);
			this.Resize += new System.EventHandler(this.AVMain_Resize);
		}

		/// <summary>
		/// The list runs across the width; the values take what the captions leave.
		/// </summary>
		private void AVMain_Resize(object sender, System.EventArgs e)
		{
			listActions.Width = Width;
			// Keeps the column 4 px narrower than the list, the same gap as the designer's 236 in
			// 240.
			listActions_Description.Width = Width - 4;
			// The value labels start at x = 104, so a width of 240 gives them 136 px.
			lastUpdated.Width = Width - lastUpdated.Left;
			lastScanned.Width = Width - lastScanned.Left;
			monitorStatus.Width = Width - monitorStatus.Left;
		}

		private void AVMain_GotFocus(object sender, System.EventArgs e)
		{
			// Focus is handed to the list so that key presses reach the actions.
			listActions.Focus();
		}

		/// <summary>
		/// An action with no delegate does nothing.
		/// </summary>
		private void listActions_ItemActivate(object sender, System.EventArgs e)
		{
			// An activation with no selected row is ignored.
			if (listActions.SelectedIndices.Count <= 0) { return; }

			VoidDelegate action = null;
			switch (listActions.SelectedIndices[0])
			{
				case _FullScan_Index:
					action = d_scanNow;
					break;
				case _CustomScan_Index:
					action = d_customScan;
					break;
				case _UpdateNow_Index:
					action = d_updateNow;
					break;
			}
			if (action != null)
			{
				action();
			}
		}
	}
}
