using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace SoldeRia.CustomControls
{
	/// <summary>
	/// A scrolling panel of caption and input pairs, one under the other. The soft keyboard
	/// opens while one of its inputs has the focus, until UnregisterInputPanel.
	/// </summary>
	public class RegistrationControl : System.Windows.Forms.Panel
	{
		private const int margin = 3;
		private const int spacing = 4;

		private InputPanel inputPanel1;

		// the captions and inputs in the order they were added
		private ArrayList fields = new ArrayList();

		// where the next caption goes
		private int nextTop = margin;

		public RegistrationControl()
		{
			this.AutoScroll = true;

			if (PlatformDetection.IsPocketPC())
			{
				inputPanel1 = new InputPanel();
			}

			this.Resize += new System.EventHandler(this.RegistrationControl_Resize);
		}

		/// <summary>
		/// Adds a caption and an empty input under the last pair.
		/// </summary>
		public Control Add(string caption, Type type, bool password, int maxLength)
		{
			return Add(caption, type, password, string.Empty, maxLength);
		}

		/// <summary>
		/// Adds a caption and an input of the given type holding value under the last pair; a
		/// password input hides what is typed. Returns the input.
		/// </summary>
		public Control Add(string caption, Type type, bool password, string value, int maxLength)
		{
			Label label = new Label();
			label.Text = caption;
			label.Location = new Point(margin, nextTop + this.AutoScrollPosition.Y);
			label.Size = new Size(FieldWidth(), 20);

			Control input = (Control)Activator.CreateInstance(type);
			input.Location = new Point(margin, label.Bottom);
			input.Width = FieldWidth();

			TextBox textbox = input as TextBox;
			if (textbox != null)
			{
				textbox.MaxLength = maxLength;
				if (password)
				{
					textbox.PasswordChar = '*';
				}
			}
			input.Text = value;

			input.GotFocus += new EventHandler(this.input_GotFocus);
			input.LostFocus += new EventHandler(this.input_LostFocus);

			this.Controls.Add(label);
			this.Controls.Add(input);
			fields.Add(label);
			fields.Add(input);

			nextTop = input.Bottom - this.AutoScrollPosition.Y + spacing;

			return input;
		}

		/// <summary>
		/// Called when the form closes: hides the soft keyboard and stops opening it.
		/// </summary>
		public void UnregisterInputPanel()
		{
			for (int i = 1; i < fields.Count; i += 2)
			{
				Control input = (Control)fields[i];
				input.GotFocus -= new EventHandler(this.input_GotFocus);
				input.LostFocus -= new EventHandler(this.input_LostFocus);
			}

			if (inputPanel1 != null)
			{
				inputPanel1.Enabled = false;
				inputPanel1 = null;
			}
		}

		private void input_GotFocus(object sender, EventArgs e)
		{
			if (inputPanel1 != null)
			{
				inputPanel1.Enabled = true;
			}
		}

		private void input_LostFocus(object sender, EventArgs e)
		{
			if (inputPanel1 != null)
			{
				inputPanel1.Enabled = false;
			}
		}

		private int FieldWidth()
		{
			return Math.Max(this.ClientSize.Width - 2 * margin, 0);
		}

		private void RegistrationControl_Resize(object sender, EventArgs e)
		{
			foreach (Control c in fields)
			{
				c.Width = FieldWidth();
			}
		}
	}
}
