/*
 * Runs a four-page wizard that builds a new firewall rule or edits an existing one. Page 1 takes
 * the description, the allow or block state and the enabled flag; page 2 takes the IP address with
 * per-octet wildcards; page 3 the ports; page 4 the traffic direction. Each page is a panel, and
 * ShowCurrentPage shows one panel and swaps in that page's menu. Next handlers run ValidPage
 * before moving on, and page 2's Next also parses the octets into fields that Finish reads later.
 * Finish copies the control values into the rule, subject to the profile lock and the rule's
 * source, passes the rule to the caller's delegate and closes the form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SoldeRia;
using SoldeRia.SecurityShield;

namespace SoldeRia.FW
{
	/// <summary>
	/// Wizard form for creating or editing a firewall rule.
	/// </summary>
	public class Wiz: Form
	{
		MainMenu mainMenu2;
		MenuItem menuItem3;
		MenuItem menuItem4;
		MainMenu mainMenu3;		
		MenuItem menuItem5;
		MenuItem menuItem6;
		MainMenu mainMenu4;		
		
		MenuItem menuItem7;
		MenuItem menuItem8;
		/// <summary>
		/// Called only from Finish, with the completed rule; Cancel closes the form without calling
		/// it.
		/// </summary>
		ReturnRule d_return;
		Panel panel1;
		ComboBox cbxRule;
		Label label2;
		TextBox txtDescription;
		Label lblPage;
		/// <summary>
		/// For a new rule this is a fresh object. For an edit it is the caller's object, which the
		/// setters in Finish update in place before it is handed back.
		/// </summary>
		FirewallRule rule;
		MainMenu mainMenu1;
		MenuItem menuItem1;
		MenuItem menuItem2;
		Panel panel3;
		Label label3;
		CheckBox cbxAll;
		CheckBox cbxSingle;
		TextBox txtSingle;
		CheckBox cbxRange;
		TextBox txtRange1;
		TextBox txtRange2;
		Panel panel4;
		Label label4;
		ComboBox cbxTCPUDP;
		Panel panel2;
		Label lblSecond;
		CheckBox cbxIP;
		TextBox Box1;
		TextBox Box2;
		TextBox Box3;
		TextBox Box4;
		Label lblThird;
		Label lblFirst;		
		Label label8;
		Label lblFrom;
		Label lblTo;
		Label label9;
		Label label10;
		MenuItem menuItem11;
		MenuItem menuItem12;

		/// <summary>
		/// Pages are numbered 1 to maxPage, and currentPage is also what lblPage shows.
		/// </summary>
		const int maxPage = 4;
		int currentPage = 1;
		/// <summary>
		/// MINPORT and MAXPORT bound every port check, and together they mean "all ports" when the
		/// rule is loaded or saved.
		/// </summary>
		const int MAXPORT = 65535;
		const int MINPORT = 0;
		/// <summary>
		/// Both flags are reset and recomputed by ValidPage on pages 3 and 2; Finish reads them to
		/// reject rules that match everything.
		/// </summary>
		bool bAllPort = false;
		bool bAllIP = false;
		/// <summary>
		/// Index of the IP box that last got focus: 1 to 4 for Box1 to Box4, or -1 after All IPs is
		/// checked. Insert WildCard writes into this box.
		/// </summary>
		int focus = -1;
		Button btnAdd;
		Button btnNext;
		private CheckBox checkBoxEnableRule;
		/// <summary>
		/// True for server rules, or when the profile is locked; when set, Finish leaves every
		/// field except the enabled flag unchanged.
		/// </summary>
		private bool m_editLocked;
		private bool m_allowEnableDisable;
		/// <summary>
		/// True only for a local rule being edited under a profile lock; it stops Finish from
		/// copying the Enabled checkbox.
		/// </summary>
		private bool m_overrideAndDisable;
		private Label labelRuleSource;
		/// <summary>
		/// Octet values parsed by menuItem11_Click; a wildcard octet is stored as 0 with its
		/// matching b-flag set.
		/// </summary>
		private int first;
		private int second;
		private int third;
		private int fourth;
		/// <summary>
		/// Per-octet wildcard flags passed to SetIPMask in Finish; true means the octet was entered
		/// as "*".
		/// </summary>
		private bool bfirst;
		private bool bsecond;
		private bool bthird;
		private bool bfourth;
		/// <summary>
		/// The DPI ratios are captured once, on the first paint, and used to size the PocketPC
		/// buttons on resize.
		/// </summary>
		private bool dpiLoaded;
		private float ratioX;
		private float ratioY;

		/// Constructor initializes all controls for
		/// the creation of a new firewall rule.
		public Wiz(ReturnRule returnDelegate) : base()
		{
			// The delegate is checked before any control is built, so a null argument fails before
			// InitializeComponent runs.
			if (returnDelegate == null)
			{
				throw(new NullReferenceException("returnDelegate parameter cannot be null."));
			}		
		
			d_return = returnDelegate;
			
			ProfileManager profile = ProfileManager.GetProfile();
            

			rule = new FirewallRule();
			// A rule created here is always local, so only the profile lock can restrict it in
			// CheckIfSettingsLocked.
			rule.RuleSource = FirewallRule.RuleSources.Local;

            // Get the source of the rule lock and the state of the FWLocked setting
            // The state will determine what interface modifications should be made
            m_editLocked = profile.FWLocked;
            m_overrideAndDisable = profile.FWLocked;
            m_allowEnableDisable = !profile.FWLocked;            

			// Order matters: localizeStrings fills the combo boxes that MyInitialize then sets
			// SelectedIndex on, and localizeStrings reads rule.RuleSource, so rule must be
			// assigned first.
			InitializeComponent();
			localizeStrings();
			MyInitialize();
			this.Resize += new EventHandler(Wiz_Resize);

            // Runs after MyInitialize, so the PocketPC buttons already added to panel2 are
            // disabled too when the rule is locked.
            CheckIfSettingsLocked(FirewallRule.RuleSources.Local);
		}
		
		/// Constructor initializes all controls for
		/// editing an existing firewall rule.
		public Wiz(ReturnRule returnDelegate, FirewallRule editRule, bool locked) : base()
		{
            ProfileManager profile = ProfileManager.GetProfile();

            // Get the source of the rule lock and the state of the FWLocked setting
            // The state will determine what interface modifications should be made
            m_editLocked = ((editRule.RuleSource == FirewallRule.RuleSources.Server) || profile.FWLocked);
            m_overrideAndDisable = ((editRule.RuleSource == FirewallRule.RuleSources.Local) && profile.FWLocked);
            m_allowEnableDisable = !profile.FWLocked;            

			if (returnDelegate == null)
			{
				throw(new NullReferenceException("returnDelegate parameter cannot be null."));
			}		
			d_return = returnDelegate;
			
			
			if (editRule == null)
			{
				throw(new NullReferenceException("editRule parameter cannot be null."));
			}		
			rule = editRule;
		
			InitializeComponent();
			localizeStrings();
			MyInitialize();
		
			// Load the existing firewall rule values
			txtDescription.Text = rule.Description;
			
			// Combo indices follow the item order in localizeStrings: 0 is Allow and 1 is Block.
			switch (rule.RuleState)
			{
				case FirewallRule.RuleStates.Allow:
				{
					cbxRule.SelectedIndex = 0;
					break;
				}
				case FirewallRule.RuleStates.Block:
				{
					cbxRule.SelectedIndex = 1;
					break;
				}
			}

            this.checkBoxEnableRule.Checked = rule.Enabled;
			
			// DisplayIP unchecks All IPs when the address is nonzero. DisplayIPMask then puts "*"
			// in masked octets, or checks All IPs again when all four are masked.
			DisplayIP(rule.IP.Address);
			DisplayIPMask(rule.IPMask);

			uint tmpMin = rule.MinPort;
			uint tmpMax = rule.MaxPort;
			
			// The port range picks the page 3 option: 0 and 65535 select All, equal ends select
			// Single (for example 80 and 80 shows "80"), and anything else selects Range.
			if ((tmpMin == MINPORT) && (tmpMax == MAXPORT))
			{
				cbxAll.Checked = true;
			}
			else
			{
				if (tmpMin == tmpMax)
				{
					cbxSingle.Checked = true;
					txtSingle.Text = "" + tmpMin;
				}
				else
				{
					cbxRange.Checked = true;
					txtRange1.Text = "" + tmpMin;				
					txtRange2.Text = "" + tmpMax;										
				}
			}
			
			// Maps the direction flags to cbxTCPUDP indices: both flags give 2, outbound only
			// gives 1, and anything else gives 0. Finish converts these indices back through
			// SetDirection.
			if (rule.FilterOutbound & rule.FilterInbound)
			{
				cbxTCPUDP.SelectedIndex = 2;
			}
			else
			{
				if (rule.FilterOutbound)
					cbxTCPUDP.SelectedIndex = 1;
				else
					cbxTCPUDP.SelectedIndex = 0;
			}
			txtDescription.Focus();
			this.Resize += new EventHandler(Wiz_Resize);

            CheckIfSettingsLocked(editRule.RuleSource);
        }			

		private void Wiz_Resize(object sender, EventArgs e)
		{
			// Controls on the visible page are stacked vertically, each placed a spacing of 5
			// below the one above.
			int spacing = 5;
			//taskbar change the size and need to recalculate the size of btnAdd and btnNext
			if (PlatformDetection.IsPocketPC())
			{
				if (btnAdd != null)
				{
					// ratioX and ratioY are DPI divided by 96, captured in OnPaint. At 192 DPI,
					// for example, the buttons become 200 by 40.
					btnAdd.Width = (int)(100 * ratioX);
					btnAdd.Height = (int)(20 * ratioY);
				}

				if (btnNext != null)
				{
					btnNext.Width = (int)(100 * ratioX);
					btnNext.Height = (int)(20 * ratioY);

				}
			}

			switch (currentPage)
			{
				case 1:
					txtDescription.Top = label2.Bottom + spacing;
					cbxRule.Top = txtDescription.Bottom + spacing;
                    this.checkBoxEnableRule.Top = cbxRule.Bottom + spacing;
					this.labelRuleSource.Top = this.checkBoxEnableRule.Bottom + spacing;
                    break;
				case 2:
					// Utility.IsHiDPI returns a layout code. Only results 1 and 2 move the IP
					// boxes, and result 2 also enlarges the PocketPC buttons.
					Rectangle bounds = Screen.PrimaryScreen.Bounds;
					int isHiDPI = Utility.IsHiDPI(bounds.Height, Screen.PrimaryScreen.Bounds.Width);
					if (PlatformDetection.IsPocketPC())
					{
						// Splits the free width into four gaps and puts one gap outside each
						// button. A width of 240, for example, gives (240 - 200) / 4 = 10, so Add
						// sits at 10 and Next at 130.
						int spacingx = (Width - 2 * btnAdd.Width)/4;
						btnAdd.Left = spacingx;
						btnNext.Left = Width - btnNext.Width - spacingx;
						if (isHiDPI == 2)
						{
							btnAdd.Size = new Size(120, 40);
							btnNext.Size = new Size(120, 40);
						}
					}

					if (isHiDPI == 1)
					{
						Box1.Location = new Point(5, 80);
						Box1.Size = new System.Drawing.Size(38, 18);
						Box2.Location = new Point(65, 80);
						Box2.Size = new System.Drawing.Size(38, 18);
						Box3.Location = new Point(120, 80);
						Box3.Size = new System.Drawing.Size(38, 18);
						Box4.Location = new Point(175, 80);
						Box4.Size = new System.Drawing.Size(38, 18);
						lblFirst.Location = new Point(50, 80);
						lblSecond.Location = new Point(105, 80);
						lblThird.Location = new Point(160, 80);
						panel3.AutoScroll = true;
					}
					else if (isHiDPI == 2)
					{
						Box1.Location = new Point(10, 114);
						Box1.Size = new System.Drawing.Size(53, 22);
						Box2.Location = new Point(95, 114);
						Box2.Size = new System.Drawing.Size(53, 22);
						Box3.Location = new Point(180, 114);
						Box3.Size = new System.Drawing.Size(53, 22);
						Box4.Location = new Point(265, 114);
						Box4.Size = new System.Drawing.Size(53, 22);
						lblFirst.Location = new Point(74, 114);
						lblSecond.Location = new Point(159, 114);
						lblThird.Location = new Point(244, 114);
					}
					
					// These Top assignments run after the Location settings above, so from the DPI
					// branches only the Left positions and sizes take effect.
					label8.Top= cbxIP.Bottom + spacing;
					lblFirst.Top=label8.Bottom + spacing;
					lblThird.Top=label8.Bottom + spacing;
					Box1.Top=label8.Bottom + spacing;
					Box2.Top=label8.Bottom + spacing;
					Box3.Top=label8.Bottom + spacing;
					Box4.Top=label8.Bottom + spacing;
					lblSecond.Top=label8.Bottom + spacing;
					label9.Top=Box1.Bottom + spacing;
					label10.Top=label9.Bottom + spacing;
					break;
				case 3:
					// The port page stacks its controls with no spacing. The From and To labels
					// share one row, each above its own range box.
					cbxAll.Top = label3.Bottom;
					cbxSingle.Top = cbxAll.Bottom;
					txtSingle.Top = cbxAll.Bottom;
					cbxRange.Top= cbxSingle.Bottom;
					lblTo.Top = cbxRange.Bottom;
					lblFrom.Top = cbxRange.Bottom;
					txtRange1.Top = lblFrom.Bottom;
					txtRange2.Top = lblTo.Bottom;
					break;
				case 4:
					cbxTCPUDP.Top = label4.Bottom;
					break;
			}
		}
		
		/// Standard close of the form.  No return value delegate
		/// to called.
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
				
		/// Move the form to the next page in the sequence.
		/// Note before next is displayed, the current page is verified
		/// to make sure all the fields are entered properly.
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			if (ValidPage())
			{	
				// currentPage is changed before ShowCurrentPage reads it, and the same value is
				// shown in lblPage.
				ShowCurrentPage( currentPage += 1);
			}
		}
		
		/// Move the form to the previous page in the sequence
		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			// The Back handlers skip validation, so returning to an earlier page keeps whatever
			// has been entered.
			ShowCurrentPage(currentPage -= 1);
		}
		
		/// Move the form to the previous page in the sequence
		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			ShowCurrentPage( currentPage -= 1);
		}
		
		/// Move the form to the previous page in the sequence
		private void menuItem7_Click(object sender, System.EventArgs e)
		{
			ShowCurrentPage( currentPage -= 1);
		}
		
		/// Move the form to the next page in the sequence.
		/// Note before next is displayed, the current page is verified
		/// to make sure all the fields are entered properly.
		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			// Page 3's Next; page 2 advances through menuItem11_Click instead, because that
			// handler also parses the octets.
			if (ValidPage())
			{	
				ShowCurrentPage( currentPage += 1);
			}
		}

		/// If finish has been selected, we need to create a firewall rule
		/// from the entered values.   A rule that covers all IPs and all
		/// ports is rejected.   The entered values are translated into the
		/// firewall rule, the return delegate is called and the form is closed.
		private void menuItem8_Click(object sender, System.EventArgs e)
		{
			// Rejects a rule that matches every IP and every port. bAllPort and bAllIP are set by
			// ValidPage from the last check of their page.
			if ((cbxIP.Checked && cbxAll.Checked) || (bAllPort && cbxIP.Checked) || (bAllIP && cbxAll.Checked))
			{
				MessageBox.Show(Xlation.Instance.Get("XLyoumustmodifya"), 
                    Xlation.Instance.Get("XLinvalidrule"), 
                    MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                return;                  
			}
			
            // If the profile settings are not locked and not overridden, then we allow
            // the setting to change otherwise we preserve the current value of the setting
            if (SoldeRia.SecurityShield.ProfileManager.GetProfile().FWLocked == false && this.m_overrideAndDisable == false)
            {
                // Enabled is copied on its own check, so a server rule can still be switched on or
                // off while the profile is not locked.
                this.rule.Enabled = this.checkBoxEnableRule.Checked;
            }

            // If the rule is not locked, then we allow rule to be edited
            if (this.m_editLocked == false)
            {
                rule.Description = txtDescription.Text;            

                // Any index other than 0 saves the rule as Block.
                switch (cbxRule.SelectedIndex)
                {
                    case 0:
                        rule.SetRuleState(FirewallRule.RuleStates.Allow);
                        break;
                    case 1:
                        rule.SetRuleState(FirewallRule.RuleStates.Block);
                        break;
                    default:
                        rule.SetRuleState(FirewallRule.RuleStates.Block);
                        break;
                }

                // All IPs is saved as address 0 with all four mask flags set. Otherwise the values
                // parsed on page 2 are used, so page 2 must have been left through
                // menuItem11_Click.
                if (cbxIP.Checked)
                {
                    rule.SetIP(0,0,0,0);
                    rule.SetIPMask(true, true, true, true);
                }
                else
                {
                    rule.SetIP(first,second,third,fourth);
                    rule.SetIPMask(bfirst,bsecond,bthird,bfourth);		    
                }

                if (cbxSingle.Checked)
                {
                    // ValidPage already held the single port to 0 to 65535, so it fits the UInt16
                    // conversion.
                    rule.SetPort(Convert.ToUInt16(txtSingle.Text));
                }
                else if (cbxRange.Checked)
                {
                    rule.SetPort(Convert.ToUInt32(txtRange1.Text),Convert.ToUInt32(txtRange2.Text));
                }
                else
                {
                    // When neither Single nor Range is checked, the rule covers the full 0 to
                    // 65535 range.
                    rule.SetPort((uint)MINPORT, (uint)MAXPORT);
                }

                // The indices follow the In, Out, Both item order set in localizeStrings.
                switch (cbxTCPUDP.SelectedIndex)
                {
                    case 0:
                        rule.SetDirection(true,false);
                        break;
                    case 1:
                        rule.SetDirection(false,true);
                        break;
                    case 2:
                        rule.SetDirection(true,true);
                        break;
                }
            }

            // Call return delegate with new firewall filter rule
            d_return(rule);
            // The delegate runs before Close, so the caller gets the rule while the form still
            // exists.
            Close();
        }
		
		/// If range is checked, then disable the single port control, so that
		/// only the range control is used.   Similar activities have to occur
		/// for the single control buttons as well as the IP control buttons
		/// to insure that one and only butt of the control set is used.
		private void cbxRange_CheckStateChanged(object sender, System.EventArgs e)
		{
			// The three port checkboxes act like radio buttons: checking one unchecks the other
			// two, which fires their own handlers, and those hide their text boxes.
			if (cbxRange.Checked)
			{
				lblFrom.Enabled = true;
				lblTo.Enabled = true;	
				lblFrom.Visible = true;
				lblTo.Visible = true;	
				txtRange1.Visible = true;
				txtRange2.Visible = true;
				cbxAll.Checked = false;
				cbxSingle.Checked = false;			
				txtRange1.Focus();
			}
			else
			{
				// Unchecking hides the range boxes but leaves the From and To labels visible, only
				// disabled.
				txtRange1.Visible = false;			
				txtRange2.Visible = false;			
				lblFrom.Enabled = false;
				lblTo.Enabled = false;
			}
		}
		
		/// If single is checked, then disable the range control, so that
		/// only the single port control is used.
		private void cbxSingle_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (cbxSingle.Checked)
			{
				txtSingle.Visible = true;
				cbxAll.Checked = false;
				cbxRange.Checked = false;
				txtSingle.Focus();
				lblFrom.Enabled = false;
				lblTo.Enabled = false;			
			}
			else
			{
				txtSingle.Visible = false;						
			}
		}
		
		/// If all port is checked, then we need to disable the single and range
		/// port controls, so that only the all port control is used.
		private void cbxAll_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (cbxAll.Checked)
			{
				cbxSingle.Checked = false;
				cbxRange.Checked = false;
				lblFrom.Enabled = false;
				lblTo.Enabled = false;
				// Unchecking All does nothing here; the option then checked shows its own boxes.
				txtSingle.Visible = false;						
				txtRange1.Visible = false;
				txtRange2.Visible = false;				
			}			
		}
		
		/// If all IP is checked, then we hide the IP address boxes,
		/// otherwise we show them so a specific address can be entered.
		private void cbxIP_CheckStateChanged(object sender, System.EventArgs e)
		{
			// Hiding the boxes also clears focus, so Insert WildCard changes no box while All IPs
			// is checked.
			if (cbxIP.Checked)
			{
				Box1.Visible = false;
				Box2.Visible = false;
				Box3.Visible = false;
				Box4.Visible = false;	
				lblFirst.Visible = false;
				lblSecond.Visible = false;
				lblThird.Visible = false;
				focus = -1;
			}
			else
			{
				Box1.Visible = true;	
				Box2.Visible = true;
				Box3.Visible = true;		
						Box4.Visible = true;						
						lblFirst.Visible = true;
				lblSecond.Visible = true;
				lblThird.Visible = true;
				// Box1 gets focus only on Smartphone builds.
				if (PlatformDetection.IsSmartphone())
					Box1.Focus();		
			}
		}
		
	
		/// Only really concerned about numeric values being
		/// transmitted out of the single or range port controls.

		private void txtRange1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			NumberOnly(e);
		}

		private void txtSingle_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			NumberOnly(e);
		}

		private void txtRange2_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			NumberOnly(e);
		}	

		private void Box4_KeyPress(object sender, KeyPressEventArgs e)
		{
			// All four IP boxes share IPTextBoxHandler, which unchecks All IPs as soon as a key is
			// typed.
			IPTextBoxHandler((TextBox) sender, e);
		}

		private void Box3_KeyPress(object sender, KeyPressEventArgs e)
		{
			IPTextBoxHandler((TextBox) sender, e);			
		}

		private void Box2_KeyPress(object sender, KeyPressEventArgs e)
		{
			IPTextBoxHandler((TextBox) sender, e);			
		}

		private void Box1_KeyPress(object sender, KeyPressEventArgs e)
		{
			IPTextBoxHandler((TextBox) sender, e);			
		}
		
				private void menuItem9_Click(object sender, System.EventArgs e)
		{
			// Switches to the page 2 menu without changing currentPage or the visible panel.
			this.Menu=mainMenu2;
		}

		private void menuItem11_Click(object sender, System.EventArgs e)
		{
			// Page 2's Next runs ValidPage first, which stops on empty boxes. Then each
			// non-wildcard octet is parsed and checked to be 0 to 255, and the first bad box gets
			// focus and keeps the page open.
			if (ValidPage())
			{
				if (!cbxIP.Checked)
				{
					// The mask flags are set again here, so a wildcard removed later is unmasked.
					bfirst = bsecond = bthird = bfourth = false;
					if (Box1.Text=="*")
					{
						first=0;
						bfirst=true;
					}
					else
					{
						// The key handler lets only digits or a single "*" into a box, so once a
						// box is known not to be "*" its text converts as a number.
						first = Convert.ToInt32(Box1.Text);
						if (!IsValidOctet(first))
						{   
							Box1.Focus();
							return;
						}
					}

					if (Box2.Text =="*")
					{
						bsecond=true;
						second = 0;
					}
					else
					{
						second = Convert.ToInt32(Box2.Text);
						if (!IsValidOctet(second))
						{
							Box2.Focus();
							return;
						}
					}

					if (Box3.Text=="*")
					{
						third=0;
						bthird=true;
					}
					else
					{
						third = Convert.ToInt32(Box3.Text);
						if (!IsValidOctet(third))
						{
							Box3.Focus();
							return;
						}
					}

					if (Box4.Text=="*")
					{
						bfourth=true;
						fourth=0;
					}
					else
					{
						fourth = Convert.ToInt32(Box4.Text);
						if (!IsValidOctet(fourth))
						{
							Box4.Focus();
							return;
						}
					}		
				}
				
				// The page advances only when every octet passed, or when All IPs is checked; in
				// that case the octets are not parsed at all.
				this.ShowCurrentPage(this.currentPage += 1);
			}
		}

		private void menuItem12_Click(object sender, System.EventArgs e)
		{
			// Unchecking All IPs shows the boxes again but leaves focus as it was. After All IPs
			// was checked focus is -1, so no box is changed.
			cbxIP.Checked=false;
			switch (focus)
			{	
				case 1:
				{
					// The wildcard replaces the whole box text, and the caret moves to its end.
					Box1.Text="*";
					Box1.SelectionStart = Box1.TextLength;
					break;
				}
				case 2:
				{
					Box2.Text="*";
					Box2.SelectionStart = Box2.TextLength;
					break;
				}
				case 3:
				{
					Box3.Text="*";
					Box3.SelectionStart = Box3.TextLength;
					break;
				}
				case 4:
				{
					Box4.Text="*";	
					Box4.SelectionStart = Box4.TextLength;
					break;
				}
			}
		
		}
		
		/// We assume that their are four values we have to convert into ASCII
		/// and display and the "dots" "." characters - simple conversion.
		private void DisplayIP(long ip)
		{	
			// If IP is 0, then don't do conversion and return
			if (ip == 0)
				return;

			// Splits a 32-bit address into octets, highest first. For example, 167772165 /
			// 0x1000000 gives 10, the remainder 5 gives 0 for the next two octets, and 5 % 0x100
			// gives 5, so the boxes show 10.0.0.5.
			int byte1 = (int)(ip / 0x1000000);
			ip %= (0x1000000);
			int byte2 = (int)(ip / 0x10000);
			ip %= 0x10000;
			int byte3 = (int)(ip / 0x100);
			int byte4 = (int)(ip % 0x100);

			Box1.Text= "" + byte1;
			Box2.Text= "" + byte2;
			Box3.Text= "" + byte3;
			Box4.Text= "" + byte4;
			
			// A nonzero address always unchecks All IPs, which shows the four boxes.
			cbxIP.Checked = false;
		}
				
		/// Show a wildcard for each octet that is masked.   If all
		/// four octets are masked, all IPs is checked instead.
		private void DisplayIPMask(long ipMask)
		{
			// If IP Mask is 0, then don't do conversion and return
			if (ipMask == 0)
				return;

			// An octet counts as masked when its byte in the mask is all zeros. For example, mask
			// 0xFFFFFF00 masks only the fourth octet, so only Box4 shows "*".
			bool bit1 = CalculateIPMask(ipMask, 0xff000000);		
			bool bit2 = CalculateIPMask(ipMask, 0xff0000);
			bool bit3 = CalculateIPMask(ipMask, 0xff00);
			bool bit4 = CalculateIPMask(ipMask, 0xff);

			if ((bit1) && (bit2)&& (bit3) && (bit4))
			{
				cbxIP.Checked = true;
				return;
			}

			if (bit1)
				Box1.Text= "*";
			if (bit2)			
				Box2.Text= "*";
			if (bit3)			
			Box3.Text= "*";
			if (bit4)			
				Box4.Text= "*";						
		}
		
		/// We have to check bitwise to see which bits are turned on and off.
		/// We assume that we look at bitmasks 0xff000000, for initially checking
		/// IP 0 and etc then eventually bitmask 0x000000ff IP3.
		private bool CalculateIPMask(long ipMask, long octet)
		{
			// Returns true when none of the mask bits under the octet's byte are set. For example,
			// 0xFFFF0000 & 0xff00 is 0, so the third octet is a wildcard.
			return ((ipMask & octet) == 0);
		}		
		
		/// Set up the form text, hide all panels but the first one,
		/// define the input mode of the number boxes and set the
		/// default values.   Allow is our default rule state.
		private void MyInitialize()
		{
			// The form title is the controller's brand, which replaces the text set in
			// InitializeComponent.
			this.Text = ControllerClient.GetController().Brand;

			lblPage.Text = String.Format("{0}/{1}", currentPage, maxPage);

			label4.Width = this.Width;
			panel3.Visible = false;
			panel4.Visible = false;
			panel2.Visible = false;

			Utility.SetInputMode(txtSingle, Utility.InputMode.Number);
			Utility.SetInputMode(txtRange1, Utility.InputMode.Number);
			Utility.SetInputMode(txtRange2, Utility.InputMode.Number);
			Utility.SetInputMode(Box1, Utility.InputMode.Number);
			Utility.SetInputMode(Box2, Utility.InputMode.Number);
			Utility.SetInputMode(Box3, Utility.InputMode.Number);
			Utility.SetInputMode(Box4, Utility.InputMode.Number);												
			
			// Defaults for a new rule: Allow, index 0 for direction, all ports and all IPs.
			// Setting these checkboxes fires their handlers, which hide the port and IP boxes. The
			// edit constructor overwrites these values afterwards.
			cbxRule.SelectedIndex = 0;
			cbxTCPUDP.SelectedIndex = 0;
			cbxAll.Checked = true;
			cbxIP.Checked = true;
			lblFrom.Enabled = false;
			lblTo.Enabled = false;
			label9.Width = this.Width;
			txtDescription.Focus();

			if (PlatformDetection.IsPocketPC())
			{
				// The PocketPC buttons repeat page 2's Insert WildCard and Next menu items and
				// share their handlers. They are sized 100 by 20 here and rescaled by DPI in
				// Wiz_Resize.
				btnAdd = new Button();
				btnAdd.Text = Xlation.Instance.Get("XLadd2");
				btnAdd.Size = new Size(100, 20);
				int spacingx = (Width - 2 * btnAdd.Width)/4;
				btnAdd.Top = label10.Bottom;
				btnAdd.Left = spacingx;
				btnAdd.Click += new EventHandler(this.menuItem12_Click);
			
				btnNext = new Button();
				btnNext.Size = new Size(100, 20);
				btnNext.Left = Width - btnNext.Width - spacingx;
				btnNext.Top =  label10.Bottom;
				btnNext.Text = Xlation.Instance.Get("XLnext");
				btnNext.Click += new EventHandler(this.menuItem11_Click);
			
				panel2.Controls.Add(btnAdd);
				panel2.Controls.Add(btnNext);
			}
			}
		
		private bool CheckIPBOX(TextBox box)
		{
			// Focuses the empty box so the user lands on it. ValidPage checks the boxes with ||,
			// so only the first empty box gets focus.
			if (box.TextLength<=0)
			{
				box.Focus();
				return false;
			}
			return true;
		}
	
		/// Validate the data on the current page.   A message is shown
		/// and false is returned when a field is missing or out of range.
		private bool ValidPage()
		{
			bool valid = true;
		
			switch(currentPage)
			{
				case 1:
				{
					if ( txtDescription.TextLength == 0) 
					{
						MessageBox.Show(Xlation.Instance.Get("XLpleaseenterdes"), 
                            Xlation.Instance.Get("XLinvalidrule"), 
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
						valid = false;
						txtDescription.Focus();
					}
					break;
				}
				case 2:
				{
					// bAllIP is recomputed on every check, and is true only when all four boxes
					// hold "*". It is still computed when some boxes are empty.
					bAllIP = false;
					if (!cbxIP.Checked)
					{
						if ((!CheckIPBOX(Box1)) || 
							(!CheckIPBOX(Box2)) || 
							(!CheckIPBOX(Box3)) || 
							(!CheckIPBOX(Box4)) )
						{
							MessageBox.Show(Xlation.Instance.Get("XLpleaseinputaco"), 
                                Xlation.Instance.Get("XLinvalidrule"), 
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
							valid = false;
						}

						if (Box1.Text == Box2.Text && Box2.Text == Box3.Text && 
							Box3.Text == Box4.Text && Box4.Text == "*")
						{
							bAllIP=true;
						}
					}
					break;
				}
				case 3:
				{
					int from, to;
					bAllPort = false;
					if ((!cbxAll.Checked)&& (!cbxSingle.Checked) && (!cbxRange.Checked))
					{
						MessageBox.Show(Xlation.Instance.Get("XLpleaseselectan"), 
                            Xlation.Instance.Get("XLinvalidrule"), 
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
						valid = false;
					}
					else if (cbxSingle.Checked)
					{
						// The length check comes before Convert, so no more than five digits are
						// parsed; "99999", for example, passes the length test and then fails
						// ValidPort.
						if ((txtSingle.TextLength == 0) || 
							(txtSingle.TextLength > 5) || 
							(! (ValidPort(Convert.ToInt32(txtSingle.Text)))))
						{
							valid = false;
							MessageBox.Show(
								String.Format(Xlation.Instance.Get("XLpleasespecifyp"), MINPORT.ToString(), MAXPORT.ToString()), 
                                Xlation.Instance.Get("XLinvalidrule"), 
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
							txtSingle.Focus();
						}
					}
					else if (cbxRange.Checked)
					{
						if ((txtRange1.TextLength == 0) || 
							(txtRange1.TextLength > 5) || 
							(! (ValidPort(from = Convert.ToInt32(txtRange1.Text)))))
						{
							valid = false;
							MessageBox.Show( String.Format(Xlation.Instance.Get("XLpleasespecifyp"), MINPORT.ToString(), MAXPORT.ToString()), 
                                Xlation.Instance.Get("XLinvalidrule"),  
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
							txtRange1.Focus();
							// These breaks leave the switch, so the later checks see from and to
							// only when both were parsed and in range.
							break;
						}										
						if ((txtRange2.TextLength == 0) || 
							(txtRange2.TextLength > 5) || 
							(! (ValidPort(to = Convert.ToInt32(txtRange2.Text)))))
						{
							valid = false;
							MessageBox.Show( String.Format(Xlation.Instance.Get("XLpleasespecifyp"), MINPORT.ToString(), MAXPORT.ToString()), 
                                Xlation.Instance.Get("XLinvalidrule"), 
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
							txtRange2.Focus();
							break;							
						}								

						if (from > to)
						{
							valid = false;
							MessageBox.Show(Xlation.Instance.Get("XLportnumberisou"), 
                                Xlation.Instance.Get("XLinvalidrule"), 
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
							txtRange1.Focus();
						}
							
						// A range of 0 to 65535, or the same ends written in reverse, sets
						// bAllPort; Finish uses it to reject a rule that also covers all IPs.
						if ((txtRange1.Text == MINPORT.ToString()) && (txtRange2.Text == MAXPORT.ToString()))
						{
							bAllPort = true;
						}							
						else if ((txtRange1.Text == MAXPORT.ToString()) && (txtRange2.Text == MINPORT.ToString()))
						{
							bAllPort = true;
						}													
					}				
					break;
				}
				case 4:
				{
					// Page 4 has only a drop-down list that always has a selection, so it has
					// nothing to check.
					break;
				}
			}
			return valid;
		}
	
		/// If the port value specified is between 0 and 2^16-1, then return true
		/// otherwise return false for not a valid port value.
		/// Port value to check.
		/// true - valid, false - invalid.
		private bool ValidPort(int port)
		{
			if ((port >= MINPORT) && (port <= MAXPORT))
				return true;

			return false;
		}

		/// The brains of the form  - we have four pages and will show the panel
		/// for the correct page value.
		private void ShowCurrentPage(int page)
		{
			// Pages outside 1 to maxPage are ignored, leaving the panels and menu unchanged.
			if ((page > maxPage) || (page <1))
				return;
			
			switch(page)
			{
				case 1:
				{
					// Each page hides its neighbours, shows its own panel and installs its own
					// menu, so the soft keys match the page. All four panels sit at the same
					// location.
					this.Menu = this.mainMenu1;																					
					panel4.Hide();
					panel2.Hide();
					panel1.BringToFront();							
					panel1.Show();
					panel1.Focus();
					break;
				}
				case 2:
				{
					this.Menu = this.mainMenu2;
					panel1.Hide();
					panel3.Hide();
					panel2.BringToFront();
					panel2.Show();
					panel2.Focus();
					break;
				}
				case 3:
				{
					this.Menu = mainMenu3;
					panel2.Hide();
					panel4.Hide();
					panel3.Focus();						
					panel3.BringToFront();											
					panel3.Show();
					break;
				}
				case 4:
				{
					this.Menu = mainMenu4;			
					panel3.Hide();
					panel4.Focus();				
					panel4.BringToFront();					
					panel4.Show();
					break;
				}
			}
			lblPage.Text = String.Format("{0}/{1}", currentPage, maxPage);
		}
	
		/// Simple method to return true if the octet value passed to this
		/// method is between 0 and 255, otherwise return false and pop
		/// a message box up.
		private bool IsValidOctet(int octet)
		{
			try
			{
				// Accepts 0 through 255 inclusive. Any other value, such as 256, shows the range
				// message and returns false.
				if (((octet >= 0)) && ((octet <= 255)))
				{
					return true;
				}
				else
				{
					MessageBox.Show(Xlation.Instance.Get("XLmustbebetween0"), 
                        Xlation.Instance.Get("XLinvalidrule"), 
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					return false;
				}
			}
			catch
			{
				return false;
			}
		}

		/// Only allow numeric characters into the number only port boxes.
		private void NumberOnly(KeyPressEventArgs e)
		{
			// Key code 8 is backspace and is let through so the user can delete. Setting Handled
			// drops any other non-digit key.
			if((!Char.IsDigit(e.KeyChar)) && (!(e.KeyChar == (char) 8)))
			{				
				e.Handled = true;
			}
		}

		/// Allow numeric, wildcard, and backspace into the IP address boxes.
		private void IPTextBoxHandler(TextBox box, KeyPressEventArgs e)
		{
			// Typing in any IP box unchecks All IPs, so a specific address is entered as soon as
			// the user types.
			cbxIP.Checked=false;
			if(box.TextLength >0)
			{
				// A box holds either a single "*" or digits. Typing a digit into a wildcard box
				// clears it first, so the digit replaces the "*", and backspace still deletes it.
				if (box.Text[0].ToString()=="*")
				{
					if (e.KeyChar != (char) 8)
					{
						// A second "*" is dropped, so the box keeps a single wildcard.
						if (e.KeyChar.ToString()=="*") 
						{
							e.Handled = true;
							return;
						}
						if (Char.IsDigit(e.KeyChar)) 
							box.Text = "";
						else 		
							e.Handled = true;
					}
				}
				else if (!(Char.IsDigit(e.KeyChar)) && (!(e.KeyChar == (char) 8)))
	            { 
					e.Handled = true;
				}
			}
			else if(!((e.KeyChar.ToString() =="*")||Char.IsDigit(e.KeyChar)))
			{
				if (!(e.KeyChar == (char) 8))
					e.Handled = true;
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// Standard Wizard control initialization
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mainMenu2 = new System.Windows.Forms.MainMenu();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.mainMenu3 = new System.Windows.Forms.MainMenu();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.mainMenu4 = new System.Windows.Forms.MainMenu();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.cbxRule = new System.Windows.Forms.ComboBox();
			this.lblPage = new System.Windows.Forms.Label();
			this.panel3 = new System.Windows.Forms.Panel();
			this.lblTo = new System.Windows.Forms.Label();
			this.lblFrom = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.cbxAll = new System.Windows.Forms.CheckBox();
			this.cbxSingle = new System.Windows.Forms.CheckBox();
			this.txtSingle = new System.Windows.Forms.TextBox();
			this.cbxRange = new System.Windows.Forms.CheckBox();
			this.txtRange1 = new System.Windows.Forms.TextBox();
			this.txtRange2 = new System.Windows.Forms.TextBox();
			this.panel4 = new System.Windows.Forms.Panel();
			this.label4 = new System.Windows.Forms.Label();
			this.cbxTCPUDP = new System.Windows.Forms.ComboBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.cbxIP = new System.Windows.Forms.CheckBox();
			this.lblFirst = new System.Windows.Forms.Label();
			this.lblThird = new System.Windows.Forms.Label();
			this.Box1 = new System.Windows.Forms.TextBox();
			this.Box2 = new System.Windows.Forms.TextBox();
			this.Box3 = new System.Windows.Forms.TextBox();
			this.Box4 = new System.Windows.Forms.TextBox();
			this.lblSecond = new System.Windows.Forms.Label();
			this.checkBoxEnableRule = new System.Windows.Forms.CheckBox();
			this.labelRuleSource = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Cancel";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "Next";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// mainMenu2
			// 
			this.mainMenu2.MenuItems.Add(this.menuItem3);
			this.mainMenu2.MenuItems.Add(this.menuItem4);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "Back";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.MenuItems.Add(this.menuItem11);
			this.menuItem4.MenuItems.Add(this.menuItem12);
			this.menuItem4.Text = "Menu";
			// 
			// menuItem11
			// 
			this.menuItem11.Text = "Next";
			this.menuItem11.Click += new System.EventHandler(this.menuItem11_Click);
			// 
			// menuItem12
			// 
			this.menuItem12.Text = "Insert WildCard";
			this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
			// 
			// mainMenu3
			// 
			this.mainMenu3.MenuItems.Add(this.menuItem5);
			this.mainMenu3.MenuItems.Add(this.menuItem6);
			// 
			// menuItem5
			// 
			this.menuItem5.Text = "Back";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Text = "Next";
			this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
			// 
			// mainMenu4
			// 
			this.mainMenu4.MenuItems.Add(this.menuItem7);
			this.mainMenu4.MenuItems.Add(this.menuItem8);
			// 
			// menuItem7
			// 
			this.menuItem7.Text = "Back";
			this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Text = "Finish";
			this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.checkBoxEnableRule);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.txtDescription);
			this.panel1.Controls.Add(this.cbxRule);
			this.panel1.Controls.Add(this.labelRuleSource);
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(175, 155);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(4, 6);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(152, 18);
			this.label2.Text = "Description";
			// 
			// txtDescription
			// 
			this.txtDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.txtDescription.Location = new System.Drawing.Point(4, 37);
			this.txtDescription.MaxLength = 40;
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(152, 21);
			this.txtDescription.TabIndex = 1;
			// 
			// cbxRule
			// 
			this.cbxRule.Location = new System.Drawing.Point(4, 69);
			this.cbxRule.Name = "cbxRule";
			this.cbxRule.Size = new System.Drawing.Size(100, 22);
			this.cbxRule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxRule.TabIndex = 2;
			// 
			// lblPage
			// 
			this.lblPage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lblPage.Location = new System.Drawing.Point(132, 158);
			this.lblPage.Name = "lblPage";
			this.lblPage.Size = new System.Drawing.Size(41, 22);
			this.lblPage.Text = "/";
			this.lblPage.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// panel3
			// 
			this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.panel3.Controls.Add(this.lblTo);
			this.panel3.Controls.Add(this.lblFrom);
			this.panel3.Controls.Add(this.label3);
			this.panel3.Controls.Add(this.cbxAll);
			this.panel3.Controls.Add(this.cbxSingle);
			this.panel3.Controls.Add(this.txtSingle);
			this.panel3.Controls.Add(this.cbxRange);
			this.panel3.Controls.Add(this.txtRange1);
			this.panel3.Controls.Add(this.txtRange2);
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(175, 155);
			// 
			// lblTo
			// 
			this.lblTo.Location = new System.Drawing.Point(92, 106);
			this.lblTo.Name = "lblTo";
			this.lblTo.Size = new System.Drawing.Size(70, 18);
			this.lblTo.Text = "To:     ";
			// 
			// lblFrom
			// 
			this.lblFrom.Location = new System.Drawing.Point(3, 106);
			this.lblFrom.Name = "lblFrom";
			this.lblFrom.Size = new System.Drawing.Size(70, 18);
			this.lblFrom.Text = "From:                 ";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(4, 6);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(152, 18);
			this.label3.Text = "Port Number";
			// 
			// cbxAll
			// 
			this.cbxAll.Location = new System.Drawing.Point(3, 28);
			this.cbxAll.Name = "cbxAll";
			this.cbxAll.Size = new System.Drawing.Size(152, 20);
			this.cbxAll.TabIndex = 3;
			this.cbxAll.Text = "All";
			this.cbxAll.CheckedChanged += new System.EventHandler(this.cbxAll_CheckStateChanged);
			// 
			// cbxSingle
			// 
			this.cbxSingle.Location = new System.Drawing.Point(4, 54);
			this.cbxSingle.Name = "cbxSingle";
			this.cbxSingle.Size = new System.Drawing.Size(81, 20);
			this.cbxSingle.TabIndex = 4;
			this.cbxSingle.Text = "Single";
			this.cbxSingle.CheckedChanged += new System.EventHandler(this.cbxSingle_CheckStateChanged);
			// 
			// txtSingle
			// 
			this.txtSingle.Location = new System.Drawing.Point(92, 54);
			this.txtSingle.Name = "txtSingle";
			this.txtSingle.Size = new System.Drawing.Size(74, 21);
			this.txtSingle.TabIndex = 5;
			this.txtSingle.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSingle_KeyPress);
			// 
			// cbxRange
			// 
			this.cbxRange.Location = new System.Drawing.Point(4, 82);
			this.cbxRange.Name = "cbxRange";
			this.cbxRange.Size = new System.Drawing.Size(152, 20);
			this.cbxRange.TabIndex = 6;
			this.cbxRange.Text = "Range";
			this.cbxRange.CheckedChanged += new System.EventHandler(this.cbxRange_CheckStateChanged);
			// 
			// txtRange1
			// 
			this.txtRange1.Location = new System.Drawing.Point(3, 129);
			this.txtRange1.Name = "txtRange1";
			this.txtRange1.Size = new System.Drawing.Size(74, 21);
			this.txtRange1.TabIndex = 7;
			this.txtRange1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtRange1_KeyPress);
			// 
			// txtRange2
			// 
			this.txtRange2.Location = new System.Drawing.Point(92, 129);
			this.txtRange2.Name = "txtRange2";
			this.txtRange2.Size = new System.Drawing.Size(74, 21);
			this.txtRange2.TabIndex = 8;
			this.txtRange2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtRange2_KeyPress);
			// 
			// panel4
			// 
			this.panel4.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.panel4.Controls.Add(this.label4);
			this.panel4.Controls.Add(this.cbxTCPUDP);
			this.panel4.Location = new System.Drawing.Point(0, 0);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(175, 155);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(4, 6);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(152, 44);
			this.label4.Text = "Apply to inbound or outbound traffic:";
			// 
			// cbxTCPUDP
			// 
			this.cbxTCPUDP.Location = new System.Drawing.Point(5, 59);
			this.cbxTCPUDP.Name = "cbxTCPUDP";
			this.cbxTCPUDP.Size = new System.Drawing.Size(100, 22);
			this.cbxTCPUDP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxTCPUDP.TabIndex = 1;
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.panel2.Controls.Add(this.label10);
			this.panel2.Controls.Add(this.label9);
			this.panel2.Controls.Add(this.label8);
			this.panel2.Controls.Add(this.cbxIP);
			this.panel2.Controls.Add(this.lblFirst);
			this.panel2.Controls.Add(this.lblThird);
			this.panel2.Controls.Add(this.Box1);
			this.panel2.Controls.Add(this.Box2);
			this.panel2.Controls.Add(this.Box3);
			this.panel2.Controls.Add(this.Box4);
			this.panel2.Controls.Add(this.lblSecond);
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(175, 155);
			this.panel2.Visible = false;
			// 
			// label10
			// 
			this.label10.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
			this.label10.Location = new System.Drawing.Point(4, 117);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(167, 18);
			this.label10.Text = "* for All";
			// 
			// label9
			// 
			this.label9.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
			this.label9.Location = new System.Drawing.Point(5, 91);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(168, 18);
			this.label9.Text = "Value Range: 0-255";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(3, 34);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(152, 18);
			this.label8.Text = "Specific IP:";
			// 
			// cbxIP
			// 
			this.cbxIP.Location = new System.Drawing.Point(4, 6);
			this.cbxIP.Name = "cbxIP";
			this.cbxIP.Size = new System.Drawing.Size(152, 18);
			this.cbxIP.TabIndex = 3;
			this.cbxIP.Text = "All IPs";
			this.cbxIP.CheckedChanged += new System.EventHandler(this.cbxIP_CheckStateChanged);
			// 
			// lblFirst
			// 
			this.lblFirst.Location = new System.Drawing.Point(35, 59);
			this.lblFirst.Name = "lblFirst";
			this.lblFirst.Size = new System.Drawing.Size(10, 18);
			this.lblFirst.Text = ".";
			// 
			// lblThird
			// 
			this.lblThird.Location = new System.Drawing.Point(129, 57);
			this.lblThird.Name = "lblThird";
			this.lblThird.Size = new System.Drawing.Size(10, 18);
			this.lblThird.Text = ".";
			// 
			// Box1
			// 
			this.Box1.Location = new System.Drawing.Point(5, 57);
			this.Box1.MaxLength = 3;
			this.Box1.Name = "Box1";
			this.Box1.Size = new System.Drawing.Size(28, 21);
			this.Box1.TabIndex = 6;
			this.Box1.GotFocus += new System.EventHandler(this.Box1_GotFocus);
			this.Box1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Box1_KeyPress);
			// 
			// Box2
			// 
			this.Box2.Location = new System.Drawing.Point(50, 57);
			this.Box2.MaxLength = 3;
			this.Box2.Name = "Box2";
			this.Box2.Size = new System.Drawing.Size(28, 21);
			this.Box2.TabIndex = 7;
			this.Box2.GotFocus += new System.EventHandler(this.Box2_GotFocus);
			this.Box2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Box2_KeyPress);
			// 
			// Box3
			// 
			this.Box3.Location = new System.Drawing.Point(97, 57);
			this.Box3.MaxLength = 3;
			this.Box3.Name = "Box3";
			this.Box3.Size = new System.Drawing.Size(28, 21);
			this.Box3.TabIndex = 8;
			this.Box3.GotFocus += new System.EventHandler(this.Box3_GotFocus);
			this.Box3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Box3_KeyPress);
			// 
			// Box4
			// 
			this.Box4.Location = new System.Drawing.Point(145, 57);
			this.Box4.MaxLength = 3;
			this.Box4.Name = "Box4";
			this.Box4.Size = new System.Drawing.Size(28, 21);
			this.Box4.TabIndex = 9;
			this.Box4.GotFocus += new System.EventHandler(this.Box4_GotFocus);
			this.Box4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Box4_KeyPress);
			// 
			// lblSecond
			// 
			this.lblSecond.Location = new System.Drawing.Point(81, 58);
			this.lblSecond.Name = "lblSecond";
			this.lblSecond.Size = new System.Drawing.Size(10, 18);
			this.lblSecond.Text = ".";
			// 
			// checkBoxEnableRule
			// 
			this.checkBoxEnableRule.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.checkBoxEnableRule.Checked = true;
			this.checkBoxEnableRule.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxEnableRule.Location = new System.Drawing.Point(3, 98);
			this.checkBoxEnableRule.Name = "checkBoxEnableRule";
			this.checkBoxEnableRule.Size = new System.Drawing.Size(168, 20);
			this.checkBoxEnableRule.TabIndex = 3;
			this.checkBoxEnableRule.Text = "Rule Enabled";
			// 
			// labelRuleSource
			// 
			this.labelRuleSource.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.labelRuleSource.Location = new System.Drawing.Point(3, 120);
			this.labelRuleSource.Name = "labelRuleSource";
			this.labelRuleSource.Size = new System.Drawing.Size(41, 22);
			this.labelRuleSource.Text = "";
			this.labelRuleSource.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// Wiz
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.lblPage);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel4);
			this.Menu = this.mainMenu1;
			this.Name = "Wiz";
			this.Text = "Security Shield";
			this.panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void Box1_GotFocus(object sender, EventArgs e)
		{
			focus = 1;
		}

		private void Box2_GotFocus(object sender, EventArgs e)
		{
			focus = 2;
		}

		private void Box3_GotFocus(object sender, EventArgs e)
		{
			focus = 3;
		}

		private void Box4_GotFocus(object sender, EventArgs e)
		{
			focus = 4;
		}

        /// <summary>
        /// Given the setting of the FWLock value, disable all the appropriate controls.
        /// </summary>
        private void CheckIfSettingsLocked(FirewallRule.RuleSources source)
        {
            // Get the profile manager object so we can access profile attributes
            ProfileManager profileMgr = SoldeRia.SecurityShield.ProfileManager.GetProfile();

            // If the FWLocked member is true or the rule comes from the server, then disable all the controls on the panels.
            if ((profileMgr.FWLocked == true) || (source == FirewallRule.RuleSources.Server))
            {
                // A locked rule gets no Insert WildCard menu item, and every control on the four
                // panels is disabled or made read-only.
                this.menuItem12.Enabled = false;
                foreach (Control control in this.panel1.Controls)
                {
                    this.DisableControl(control);
                }

                foreach (Control control in this.panel2.Controls)
                {
                    this.DisableControl(control);
                }

                foreach (Control control in this.panel3.Controls)
                {
                    this.DisableControl(control);
                }

                foreach (Control control in this.panel4.Controls)
                {
                    this.DisableControl(control);
                }
            }

            // Runs on every path: the Enabled checkbox follows the profile lock alone, so a server
            // rule can still be enabled or disabled when the profile is unlocked.
            checkBoxEnableRule.Enabled = !profileMgr.FWLocked;

        }

        /// <summary>
        /// Labels are left as they are, text boxes become read only
        /// and all other controls are disabled.
        /// </summary>
        private void DisableControl(Control control)
        {
            // The type is compared exactly, so a subclass of TextBox or CheckBox falls through to
            // the generic disable at the end.
            Type controlType = control.GetType();
            if (controlType == typeof(Label))
            {
                return;
            }

            if (controlType == typeof(TextBox))
            {
                (control as TextBox).ReadOnly = true;
                return;
            }

            if (controlType == typeof(CheckBox))
            {
                (control as CheckBox).Enabled = false;
                return;
            }

            // Every other control, including the PocketPC buttons and the combo boxes, is
            // disabled.
            control.Enabled = false;
        }

        /// CheckBoxes toggles itself when secked on PPC, we don't want that.
        /// This method resets the control to original state.
        private void Reset_CheckStateChanged(object sender, EventArgs e)
        {
            // Inverts the sender's Checked state. If the sender is not a CheckBox the cast throws,
            // and the empty catch ignores it.
            try
            {
                ((CheckBox)(sender)).Checked = !((CheckBox)(sender)).Checked;
            }
            catch (Exception)
            {
            }
        }

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if(!dpiLoaded)
			{
				dpiLoaded = true;
				// Measured once, against the 96 DPI baseline that the form's AutoScaleDimensions
				// also uses.
				ratioX = e.Graphics.DpiX / 96.0f;
				ratioY = e.Graphics.DpiY / 96.0f;
			}
		}

        private void localizeStrings()
        {
            Xlation xl = Xlation.Instance;

            menuItem1.Text = xl.Get("XLcancel");

            menuItem2.Text = xl.Get("XLnext");

            menuItem3.Text = xl.Get("XLback");

            menuItem4.Text = xl.Get("XLmenu");

            menuItem11.Text = xl.Get("XLnext");

            menuItem12.Text = xl.Get("XLinsertwildcard");

            menuItem5.Text = xl.Get("XLback");

            menuItem6.Text = xl.Get("XLnext");

            menuItem7.Text = xl.Get("XLback");

            menuItem8.Text = xl.Get("XLfinish");

            label2.Text = xl.Get("XLdescription");

            // The order in which items are added fixes the combo indices read by the constructor
            // and by Finish: Allow is 0, Block is 1, and In, Out, Both are 0, 1, 2.
            cbxRule.Items.Add(xl.Get("XLallow"));
            cbxRule.Items.Add(xl.Get("XLblock"));            
            
            lblTo.Text = xl.Get("XLto")+":     ";

            lblFrom.Text = xl.Get("XLfrom2");

            label3.Text = xl.Get("XLportnumber");

            cbxAll.Text = xl.Get("XLall");

            cbxSingle.Text = xl.Get("XLsingle");

            cbxRange.Text = xl.Get("XLrange");

            label4.Text = xl.Get("XLapplytoinbound");

            cbxTCPUDP.Items.Add(xl.Get("XLin"));
            cbxTCPUDP.Items.Add(xl.Get("XLout"));
            cbxTCPUDP.Items.Add(xl.Get("XLboth"));

            label10.Text = xl.Get("XLforall");

            label9.Text = xl.Get("XLvaluerange0255");

            label8.Text = xl.Get("XLspecificip");

            cbxIP.Text = xl.Get("XLallips");

            // Reads rule.RuleSource, so both constructors must assign rule before this runs.
            labelRuleSource.Text = (this.rule.RuleSource == FirewallRule.RuleSources.Server) ?
                xl.Get("XLserverrule") : xl.Get("XLlocalrule");
        
        }
	}
}
