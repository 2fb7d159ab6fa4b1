/*
 * Collects a PIN code and passes it to the RenewPin delegate supplied by the caller. Renew closes
 * the form only when the delegate returns true, so a rejected PIN leaves it open for another try,
 * while Cancel closes it directly.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SoldeRia;
using Shared;

namespace SoldeRia.SecurityShield
{
	/// <summary>
	/// Summary description for PinRenewal.
	/// </summary>
	public class PinRenewal : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblHeading;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxPinNumber;
		private System.Windows.Forms.MainMenu mainMenu1;
		private ControllerClient m_control;
		private Shared.RenewPin d_pin;
		
		public PinRenewal(Shared.RenewPin p)
		{
			//
			// Required for Windows Form Designer support
			//
			d_pin = p;
			// This runs before the title is set because InitializeComponent assigns a placeholder
			// Text, which the controller's Brand then replaces.
			InitializeComponent();
			
			m_control = ControllerClient.GetController();
			this.Text = m_control.Brand;
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			
			base.Dispose( disposing );
		}
		
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.lblHeading = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxPinNumber = new System.Windows.Forms.TextBox();
			
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);

			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Renew";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "Cancel";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);

			// 
			// lblHeading
			// 
			this.lblHeading.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
			this.lblHeading.Location = new System.Drawing.Point(0, 0);
			this.lblHeading.Size = new System.Drawing.Size(240, 29);
			this.lblHeading.Text = "License Renewal";

			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 33);
			this.label1.Size = new System.Drawing.Size(100, 20);
			this.label1.Text = "Pin code:";
			
			// 
			// textBoxPinNumber
			// 
			this.textBoxPinNumber.Location = new System.Drawing.Point(0, 57);
			this.textBoxPinNumber.MaxLength = 25;
			this.textBoxPinNumber.Size = new System.Drawing.Size(237, 21);
			// 
			// PinRenewal
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.textBoxPinNumber);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblHeading);
			this.Menu = this.mainMenu1;
			this.Text = "PinRenewal";
		}
		
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			// The delegate decides whether the PIN is accepted; the text box limits input to 25
			// characters.
			if (d_pin(textBoxPinNumber.Text))
			{
				Close();
			}
		}
		
		private void localizeStrings()
		{
			this.menuItem1.Text = "Renew";
			this.menuItem2.Text = "Cancel";
			this.lblHeading.Text = "License Renewal";
			this.label1.Text = "Pin code:";
		}
    }
}
