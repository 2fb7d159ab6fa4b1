/*
 * Shows a license agreement loaded from an embedded resource named after the caller. Accept and
 * Cancel menu items set Accepted, and through it the form's DialogResult. The text sits in a label
 * made far taller than the form, and scrolling moves that label's Top up by the scrollbar value.
 * Resize decides when the scrollbar is shown, and on smartphones the Up and Down keys step the
 * scrollbar by a fixed amount. EulaPresent lets callers check for the resource before creating the
 * form.
 */
using System;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace SoldeRia.SecurityShield
{
	public class EulaForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Label labelHeading;
		private System.Windows.Forms.Label labelEula;
		private System.Windows.Forms.VScrollBar vScrollBar1;
		private System.Windows.Forms.MainMenu mainMenu1;

		private bool m_closing;
		private bool m_accepted;

		/// <summary>
		/// Fixed height given to the text label: 12500 when IsHiDPI returns 2, else 6250. It also
		/// sets the scroll range.
		/// </summary>
		private int eulaHeight; // calculated at runtime
		/// <summary>
		/// Bottom of the heading, where the text label sits at scroll position 0.
		/// </summary>
		private int topValue;
		/// <summary>
		/// Form size at the last scroller activation; Resize uses it to detect a change in both
		/// dimensions.
		/// </summary>
		private int lastHeight;
		private int lastWidth;

		/// <summary>
		/// Width kept free beside the text for the scrollbar; smallIncrement is the step for each
		/// key press.
		/// </summary>
		private int scrollbarOffset = 14;
		private int smallIncrement = 10;

		public EulaForm(string parentClassName)
		{
			InitializeComponent();

			localizeStrings();

			// Adjust based on screen size
			int high_dpi = Utility.IsHiDPI(Screen.PrimaryScreen.Bounds.Height, Screen.PrimaryScreen.Bounds.Width);
			if (high_dpi == 2)
			{
				eulaHeight = 12500;
			}
			else
			{
				eulaHeight = 6250;
			}

			// Heading above the text label in z-order, so text scrolled upward passes beneath it.
			this.labelHeading.BringToFront();
			this.labelEula.SendToBack();

			if ( PlatformDetection.IsSmartphone() == true )
			{
				this.KeyDown += new KeyEventHandler( EulaForm_KeyDown );
			}

			// Default result, so closing without a choice counts as not accepted.
			DialogResult = DialogResult.Cancel;

			string text = @".eula.txt";

			// See what language is currently set
			string culture = System.Globalization.CultureInfo.CurrentUICulture.Name.Substring(0, 2).ToUpper();

			switch (culture)
			{
				case "EN":
					text = ".eula.txt";
					break;
				default:
					text = ".eula.txt";
					break;
			}

			string filename = parentClassName + text;
			if ( File.Exists( FileManagement.GetAbsolutePath( filename ) ) == false )
			{
				// try the default .eula file
				filename = parentClassName + ".eula.txt";	
			}

			LoadEulaText( filename );
		}

		/// <summary>
		/// Compares lowercase &lt;name&gt;.eula.txt against the lowercased names of the assembly's
		/// embedded resources, so the match ignores case.
		/// </summary>
		public static bool EulaPresent( string parentClassName )
		{		
			string eulaname = parentClassName.ToLower() + ".eula.txt";
			string[] res = Assembly.GetExecutingAssembly().GetManifestResourceNames();
			foreach (string s in res)
			{
				if (s.ToLower() == eulaname)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Marks the form as closing so a late Resize leaves the label widths alone.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				m_closing = true;
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.labelHeading = new System.Windows.Forms.Label();
			this.labelEula = new System.Windows.Forms.Label();
			this.vScrollBar1 = new System.Windows.Forms.VScrollBar();

			// menuItem1
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);

			this.menuItem1.Text = "Accept";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);

			this.menuItem2.Text = "Cancel";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// labelHeading
			// 
			this.labelHeading.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.labelHeading.Location = new System.Drawing.Point(0, 0);
			this.labelHeading.Size = new System.Drawing.Size(240, 44);
			this.labelHeading.Text = "You must accept this EULA to use the application.";
			// 
			// labelEula
			// 
			this.labelEula.Location = new System.Drawing.Point(0, 44);
			this.labelEula.Size = new System.Drawing.Size(240, 224);
			this.labelEula.Text = "label1";
			// 
			// vScrollBar1
			// 
			this.vScrollBar1.Location = new System.Drawing.Point(227, 92);
			this.vScrollBar1.Size = new System.Drawing.Size(13, 100);
			// 
			// EulaForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.vScrollBar1);
			this.Controls.Add(this.labelEula);
			this.Controls.Add(this.labelHeading);
			this.Menu = this.mainMenu1;
			this.Text = "EULA";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.EulaForm_Closing);
			this.Resize += new System.EventHandler(this.EulaForm_Resize);
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			Accepted = false;
			Close();
		}

		public bool Accepted
		{
			get 
			{ 
				return m_accepted; 
			}

			// DialogResult is what ShowDialog returns: OK when accepted, Cancel otherwise.
			set 
			{
				m_accepted = value;

				DialogResult = m_accepted ? DialogResult.OK : DialogResult.Cancel;
			}
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			Accepted = true;
			Close();
		}

		private void EulaForm_Resize(object sender, System.EventArgs e)
		{
			// Necessary to maintain some spacing between text and scrollbar
			int smallspacer = 3;

			// Adjust based on screen size
			int high_dpi = Utility.IsHiDPI(Screen.PrimaryScreen.Bounds.Height, Screen.PrimaryScreen.Bounds.Width);
			// When IsHiDPI returns 2, the heading grows, the text moves below it and the scrollbar
			// widens to 28. At the end of this method the text width is then narrowed by that bar
			// plus 3 pixels.
			if (high_dpi == 2)
			{
				labelHeading.Height = 80;
				labelEula.Top = labelHeading.Bottom;
				vScrollBar1.Width = 28;
			}

			// A scrollbar is needed on smartphones and in portrait. Activation runs on every
			// resize when needed; otherwise it runs only when both height and width differ from
			// the last activation, as on a turn to landscape, and that call hides the scrollbar.
			bool needScroller = ( PlatformDetection.IsSmartphone() || this.Height > this.Width );

			// this first part makes sure we activate and refresh once in HVGA
			//  and once in VGA
			if ( needScroller || ( lastHeight != this.Height && lastWidth != this.Width ) )
			{
				lastHeight = this.Height;
				lastWidth = this.Width;

				ActivateVerticalScroller(needScroller);			
			}

			// Skipped once closing has begun.
			if ( !m_closing )
			{
				// this allocates the width with consideration for the scrollbar
				labelHeading.Width = this.ClientRectangle.Width - this.scrollbarOffset;
				labelEula.Width = this.ClientRectangle.Width - this.scrollbarOffset;
			}

			// If the screen is HVGA, ensure that the scrollbar object is displayed inline with the text
			if (high_dpi == 2)
				labelEula.Width = this.ClientRectangle.Width - vScrollBar1.Width - smallspacer;
		}

		private void ActivateVerticalScroller(bool activate)
		{
			this.vScrollBar1.Visible = activate;
			this.vScrollBar1.Enabled = activate;

			// Recomputed on each call so it follows the heading height set in Resize.
			this.topValue = this.labelHeading.Bottom;

			if ( activate )
			{
				// subtract the width of the scroll bar itself so it doesn't overlap
				this.labelEula.Width = this.ClientRectangle.Width - this.scrollbarOffset;

				this.vScrollBar1.Top = this.topValue;
				this.vScrollBar1.Height = this.ClientRectangle.Height - this.topValue;
				this.vScrollBar1.Left = this.ClientRectangle.Width - this.vScrollBar1.Width;			

				this.vScrollBar1.Minimum = 0;
				// Example: an eulaHeight of 6250 in a 268-pixel client area gives a range of 0 to
				// 5982, and LargeChange is one screen.
				this.vScrollBar1.Maximum = this.eulaHeight - this.ClientRectangle.Height;
				// Returns to the top on each activation.
				this.vScrollBar1.Value = 0;
			
				this.vScrollBar1.SmallChange = this.smallIncrement;
				this.vScrollBar1.LargeChange = this.ClientRectangle.Height;
			
				this.vScrollBar1.ValueChanged += new System.EventHandler(this.vScrollBar1_ValueChanged);
			}
			else
			{			
				// When turned off, the handler is removed and the label goes back to its
				// unscrolled position.
				this.vScrollBar1.ValueChanged -= new System.EventHandler(this.vScrollBar1_ValueChanged);
				this.labelEula.Top = this.topValue;
			}
		}
		
		private void vScrollBar1_ValueChanged(object sender, System.EventArgs e)
		{
			// Example: a heading bottom of 44 and a Value of 100 put the label's Top at -56,
			// showing text from 100 pixels down.
			this.labelEula.Top = this.topValue - this.vScrollBar1.Value;
		}

		private void LoadEulaText(string resourceName)
		{
			Stream textstream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
			byte[] stringbuffer = new byte[textstream.Length];
			// Reads the whole resource in one call and decodes it as UTF-8; the text and
			// eulaHeight are applied only when that read returned every byte.
			int numread = textstream.Read(stringbuffer, 0, (int)textstream.Length);

			if ( numread == textstream.Length )
			{
				string eulastring = Encoding.UTF8.GetString(stringbuffer, 0, numread);
				labelEula.Text = eulastring;
				labelEula.Height = eulaHeight;
			}	
		}

		private void EulaForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_closing = true;
		}

		/// <summary>
		/// Wired only on smartphones; Home and End are accepted but do nothing.
		/// </summary>
		private void EulaForm_KeyDown( object sender, KeyEventArgs e )
		{
			switch( e.KeyCode )
			{
				case Keys.Up:
					GoUp();
					break;
				case Keys.Down:
					GoDown();
					break;
				case Keys.Home:
					break;
				case Keys.End:
					break;
			}
		}

		/// <summary>
		/// Steps down 10 pixels, clamped to Maximum: a Value of 5975 with a Maximum of 5982 goes to
		/// 5982, not 5985.
		/// </summary>
		private void GoDown()
		{
			if ( (this.vScrollBar1.Value + this.smallIncrement) <= this.vScrollBar1.Maximum )
			{
				this.vScrollBar1.Value += this.smallIncrement;
			}
			else
			{
				this.vScrollBar1.Value = this.vScrollBar1.Maximum;
			}
		}

		/// <summary>
		/// Same as GoDown in the other direction, clamped at the Minimum of 0.
		/// </summary>
		private void GoUp()
		{
			if ( (this.vScrollBar1.Value - this.smallIncrement) >= this.vScrollBar1.Minimum )
			{
				this.vScrollBar1.Value -= this.smallIncrement;
			}
			else
			{
				this.vScrollBar1.Value = this.vScrollBar1.Minimum;
			}
		}					

		/// <summary>
		/// Translates the menu items and the heading.
		/// </summary>
		private void localizeStrings()
		{
			Xlation strings = Xlation.Instance;
			// Localize strings...
			menuItem1.Text = strings.Get("XLaccept");
			menuItem2.Text = strings.Get("XLcancel");

			labelHeading.Text = strings.Get("XLyoumustacceptt");

			this.Text = "EULA";
		}
	}
}
