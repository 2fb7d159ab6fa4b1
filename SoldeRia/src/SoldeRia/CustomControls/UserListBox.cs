/*
 * A scrolling list of text rows that the control paints itself onto an off-screen image. A single
 * tap selects a row from its height, and a double tap shows the selected row's text in a message
 * box. The constructor sets one row height for every row from a measured sample string. The click
 * handler and the painter both use that height together with vs.Value to map between row numbers
 * and pixels. Rows are only added or cleared from outside, and selectedIndex may point past the
 * last row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ExtensionAPI;

namespace SoldeRia.CustomControls
{
    public class UserListBox : OwnerDrawnList
    {
        /// <summary>
        /// Padding in pixels added above and below the measured text height, and also the left
        /// indent of each row's text.
        /// </summary>
        int spacer = 1;
        public UserListBox()
        {
            InitializeComponent();

            // On a double-resolution screen the scrollbar is widened to stay usable by touch.
            Rectangle rScreenBounds = Screen.PrimaryScreen.Bounds;
            int nHeight = rScreenBounds.Height;
            int nWidth = Screen.PrimaryScreen.Bounds.Width;
            int nTwoHDPIScreen = 2;

            int dpi = SoldeRia.Utility.IsHiDPI(nHeight, nWidth);
            if (dpi == nTwoHDPIScreen)
            {
                //double the scrollWidth for high res single monitor
                scrollWidth = 23;
            }
            SingleClick += new EventHandler(UserListBox_SingleClick);
            DoubleClick += new EventHandler(UserListBox_DoubleClick);
            Graphics graphics = CreateGraphics();
            Font listFont = new Font("Segoe Condensed", 10, FontStyle.Regular);
            items.Clear();
            // Sample text with ascenders and descenders sets a row tall enough for any line.
            itemHeight = GetOptimalHeight("adjqywiAQWIY", listFont, spacer);
            listFont.Dispose();
            graphics.Dispose();
        }
        /// <summary>
        /// ViewSelected runs only for an in-range index, because a tap below the last row leaves
        /// selectedIndex past the end and ViewSelected would index out of range.
        /// </summary>
        private void UserListBox_DoubleClick(object sender, EventArgs e)
        {
            if (selectedIndex >= 0 && selectedIndex < items.Count)
            {
                ViewSelected();
            }
        }

        private void UserListBox_SingleClick(object sender, EventArgs e)
        {
            Point mousePoint;
            // Integer division rounds the tap down to a whole row: with screenOffset 0, itemHeight
            // 20 and vs.Value 3, a tap at Y 45 gives 45 / 20 + 3 = 5.
            mousePoint = PointToClient(GetMousePosition());

            // The row is found from the tap height and scroll offset; it can exceed the item
            // count, so callers range-check it.
            selectedIndex = ((mousePoint.Y - screenOffset) / itemHeight) + vs.Value;
            Refresh();
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Draws a one-pixel frame just inside the client edge; OnPaint copies its buffer at
            // offset 1,1, so the top and left frame lines stay visible.
            using (Pen framePen = new Pen(SystemColors.WindowFrame))
                e.Graphics.DrawRectangle(framePen, new Rectangle(0, 0, ClientRectangle.Width - 1, ClientRectangle.Height - 1));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Color lineColor;
            Graphics gr;
            int nameTop;
            // Rows are drawn onto the off-screen image and copied to the screen in one DrawImage
            // call at the end, after the background fill wipes the previous frame.
            gr = Graphics.FromImage(offScreen);
            using (SolidBrush backBrush = new SolidBrush(this.BackColor))
                gr.FillRectangle(backBrush, ClientRectangle);
            nameTop = 0;
            // Draws one row beyond DrawCount so a partly visible last row still shows; the item
            // count bound stops overrun.
            for (int x = vs.Value; (x <= vs.Value + this.DrawCount) && (x < items.Count); x++)
            {
                if (x == SelectedIndex)
                {
                    using (SolidBrush highlightBrush = new SolidBrush(SystemColors.Highlight))
                        gr.FillRectangle(highlightBrush, 0, nameTop, ClientSize.Width + 1 - (vs.Visible ? vs.Width : 0), ItemHeight);
                    lineColor = CalcTextColor(SystemColors.Highlight);
                }
                else
                {
                    lineColor = ForeColor;
                }
                Font nameFont = new Font(this.Font.Name, 10, FontStyle.Bold);
                Font dateFont = new Font(this.Font.Name, 10, FontStyle.Regular);

                String drawString = (String)items[x];
                
                using (SolidBrush lineBrush = new SolidBrush(lineColor))
                    gr.DrawString(drawString, nameFont, lineBrush, spacer, nameTop);

                nameFont.Dispose();
                dateFont.Dispose();
                // Each row moves down by the fixed item height, which keeps row positions in step
                // with the tap-to-row mapping in the single-click handler.
                nameTop += ItemHeight;
                
            }
            e.Graphics.DrawImage(offScreen, 1, 1);
            gr.Dispose();
        }

        public void Add(String line)
        {
            items.Add(line);
        }

        /// <summary>
        /// The result is always true; there is no failure case.
        /// </summary>
        public bool Clear()
        {
            items.Clear();
            return true;
        }

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        public void ViewSelected()
        {
            // Only an empty list is checked here; the double-click handler checks the index range.
            if (items.Count == 0)
                return;
            // Shows the row's text in a modal box, then gives focus back to the list, which the
            // box had taken.
            MessageBox.Show(items[selectedIndex].ToString());
            Focus();
        }

        private int GetOptimalHeight(Control control, int textPadding)
        {
            Graphics graphics = control.CreateGraphics();
            Size size = graphics.MeasureString(control.Text, control.Font).ToSize();
            graphics.Dispose();
            return size.Height + textPadding * 2;
        }

        /// <summary>
        /// Measures the text on a new control's graphics; for example, a measured height of 17 with
        /// padding 1 gives a row height of 19.
        /// </summary>
        private int GetOptimalHeight(string text, Font font, int textPadding)
        {
            Graphics graphics = new Control().CreateGraphics();
            Size size = graphics.MeasureString(text, font).ToSize();
            graphics.Dispose();

            return size.Height + textPadding * 2;
        }

        private void InitializeComponent()
        {
        }
    }
}
