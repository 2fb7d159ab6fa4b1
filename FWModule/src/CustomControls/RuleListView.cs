/*
 * Paints each rule in Items as a two-line row, with the bold description on top and a detail line
 * of action, enabled state and source below it. Rows are drawn into an off-screen image and then
 * copied to the control in one step. The constructor picks the row height from the screen ratio,
 * creates the two fonts and measures a sample detail line. A tap, or the Return key, raises
 * ShowEditMode; a tap first moves the selection to the row under the pointer. Items must hold only
 * FirewallRule objects, because OnPaint casts each visible entry.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

using SoldeRia.SecurityShield;
using SoldeRia.FW;


namespace SoldeRia.CustomControls
{
    public class RuleListView : OwnerDrawnList
    {
        private int col2;
        private Font boldFont;
        private Font detailFont;

        public event EventHandler ShowEditMode;

        /// <summary>
        /// Left margin in pixels for both text lines, also passed to GetOptimalWidth as padding on
        /// each side.
        /// </summary>
        private int spacer = 2;
        public RuleListView()
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            int ratio = Utility.IsHiDPI(bounds.Height, Screen.PrimaryScreen.Bounds.Width);
            
            // A ratio of 2 gives 60-pixel rows and a 23-pixel scrollbar; any other ratio gives
            // 40-pixel rows and keeps the inherited scrollbar width.
            if (ratio == 2)
            {
				itemHeight = 60;
				scrollWidth = 23;
			}
			else
			{
				itemHeight = 40;
			}
            boldFont = new Font(Font.Name, 10, FontStyle.Bold);
            detailFont = new Font(Font.Name, 10, FontStyle.Regular);

            String detailString = String.Format("{0} - {1} - {2}", 
                            Xlation.Instance.Get("XLblocked"),
                            Xlation.Instance.Get("XLdisabled"),
                            Xlation.Instance.Get("XLserver"));
            // The sample line is measured in the bold font, padded by spacer on each side, and
            // then widened by one more spacer; a 120-pixel text gives 120 + 4 + 2 = 126.
            col2 = GetOptimalWidth(detailString, boldFont, spacer) + spacer;

			SingleClick += new EventHandler(PortListView_SingleClick);
            this.KeyDown +=new KeyEventHandler(PortListView_KeyDown);
        }

        private void PortListView_KeyDown(Object sender, KeyEventArgs e)
        {
            // Only Return raises the event here, and the current selection is left unchanged.
            if (e.KeyCode == Keys.Return)
            {
                if (ShowEditMode != null)
                {
                    ShowEditMode(this, EventArgs.Empty);
                }
            }
        }

        private void PortListView_SingleClick(Object sender, EventArgs e)
        {
            Point p = PointToClient(GetMousePosition());
			// Maps the tap to a row: the client Y position, less the offset, divided by the row
			// height, plus the first visible row. For example, Y 95 with offset 15 and height 40
			// at scroll 3 gives row 5. A tap below the last row selects nothing.
			selectedIndex = ((p.Y - screenOffset) / itemHeight) + vs.Value;
			// The event still fires after a miss, so handlers must accept an index of -1.
			if (selectedIndex >= items.Count)
				selectedIndex = -1;
            if (ShowEditMode != null)
            {               
                ShowEditMode(this, EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            GC.Collect();
            Graphics offScreenG = Graphics.FromImage(offScreen);
            offScreenG.FillRectangle(new SolidBrush(this.BackColor), ClientRectangle);

            Color brushColor;
            int yPos = 0;
            // Starts at the first visible row and draws up to DrawCount + 1 rows, which covers a
            // partly shown last row, and stops at the end of the list.
            for (int i = vs.Value; i <= vs.Value + DrawCount && i < items.Count; i++)
            {

                if (i == this.SelectedIndex)
                {

                    // The highlight stops at the scrollbar when the scrollbar is shown, and
                    // CalcTextColor picks a text colour that reads on the highlight.
                    offScreenG.FillRectangle(new SolidBrush(SystemColors.Highlight),
                        0, yPos,
                        ClientSize.Width + 1 - (vs.Visible ? vs.Width : 0),
                        ItemHeight);
                    brushColor = CalcTextColor(SystemColors.Highlight);
                }
                else
                {
                    brushColor = this.ForeColor;
                }

				offScreenG.DrawLine(new Pen(Color.Gray), 0, yPos + ItemHeight,
				    ClientSize.Width - (vs.Visible ? vs.Width : 0),
				    yPos + ItemHeight);

                // Any item that is not a FirewallRule throws InvalidCastException here.
                FirewallRule fr = (FirewallRule)Items[i];
                offScreenG.DrawString(fr.Description, boldFont, new SolidBrush(brushColor),
                    spacer, yPos);

                string enableText = fr.Enabled ? Xlation.Instance.Get("XLenabled") : Xlation.Instance.Get("XLdisabled");
                string state = (fr.RuleState == FirewallRule.RuleStates.Allow) ? Xlation.Instance.Get("XLallow") : Xlation.Instance.Get("XLblock");
                string ruleSource = (fr.RuleSource == FirewallRule.RuleSources.Local) ? Xlation.Instance.Get("XLlocal") : Xlation.Instance.Get("XLserver");

                String detailString = String.Format("{0} - {1} - {2}",
                                state, enableText, ruleSource);
                // The detail line starts halfway down the row at yPos + itemHeight / 2; the row at
                // yPos 40 with height 40 puts it at 60.
                offScreenG.DrawString(detailString,
                    detailFont, new SolidBrush(brushColor),
                    spacer, ((2 * yPos + itemHeight) / 2));

                yPos += ItemHeight;
            }
            // The image is drawn at (1, 1) so that it sits inside the one-pixel frame drawn by
            // OnPaintBackground.
            e.Graphics.DrawImage(offScreen, 1, 1);
            offScreenG.Dispose();
        }

        /// <summary>
        /// Only the frame is drawn here; OnPaint fills the inside from its buffer, so the inside is
        /// not cleared twice.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            e.Graphics.DrawRectangle(new Pen(SystemColors.WindowFrame), new
                Rectangle(0, 0, ClientRectangle.Width - 1, ClientRectangle.Height - 1));
        }

        /// <summary>
        /// The setter stores the given list itself, so later changes to that list show on the next
        /// paint.
        /// </summary>
        public ArrayList Items
        {
            get { return items; }
            set { items = value; }
        }

        private int GetOptimalWidth(String text, Font font, int textPadding)
        {
            // A throwaway Control supplies a Graphics for measuring; ToSize truncates the measured
            // width before the padding is added.
            Graphics graphics = (new Control()).CreateGraphics();
            Size sz = graphics.MeasureString(text, font).ToSize();
            graphics.Dispose();
            return sz.Width + (textPadding * 2);
        }
    }
}
