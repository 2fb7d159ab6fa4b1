/*
 * Keeps the state an owner-drawn list box needs: the items, the selected index, an offscreen
 * bitmap sized to the drawable area, and a vertical scroll bar whose Value is the first visible
 * row. OnResize works out how many rows fit, shows or hides the scroll bar, rebuilds the bitmap
 * and sets the scroll range, but only once ItemHeight is positive; EnsureVisible calls it first so
 * the range matches items added since. Key presses and clicks move the selection, scroll it into
 * view through EnsureVisible and DrawCount, and raise the single-click, double-click and
 * SelectedIndexChanged events.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

/// <summary> 
/// This class encapsulates a listbox which allows the programmer 
/// to fully specify the look and feel 
/// </summary> 
public class OwnerDrawnList : Control
{
    /// <summary>
    /// Width reserved at the right edge for the scroll bar, taken from the bar's default width at
    /// construction.
    /// </summary>
    protected int scrollWidth;
    /// <summary>
    /// Replaced on each layout pass; OnResize disposes the previous bitmap only after the new one
    /// is built.
    /// </summary>
    protected Bitmap offScreen;
    /// <summary>
    /// Value is the index of the first visible row, Maximum the last item index and LargeChange the
    /// number of rows that fit.
    /// </summary>
    protected VScrollBar vs;

    protected ArrayList items;

    /// <summary>
    /// Stays -1 until set, and OnResize lays nothing out while it is not positive.
    /// </summary>
    protected int itemHeight = -1;
    /// <summary>
    /// -1 means no row is selected.
    /// </summary>
    protected int selectedIndex = -1;

    protected int screenOffset = 4;
    /// <summary>
    /// TickCount of the last click, in milliseconds, which OnClick compares with the next click.
    /// </summary>
    int previousClick = SystemInformation.DoubleClickTime;
    /// <summary>
    /// Selection at the last click; a double click needs the same index on both clicks.
    /// </summary>
    int previousIndex;

    /// <summary>
    /// Native call used by GetMousePosition; it fills the buffer with mouse points and reports how
    /// many it wrote.
    /// </summary>
    [DllImport("coredll.dll")]
    public static extern bool GetMouseMovePoints( Point[] pptBuf, uint nBufPoints, ref uint pnPointsRetrieved );


    /// <summary>
    /// Private delegates behind the three public events, each raised directly after a null check.
    /// </summary>
    event EventHandler doubleClickHandler, singleClickHandler, selectedIndexChangedHandler;
    public event EventHandler DoubleClick
    {
        add
        {
            doubleClickHandler += value;
        }
        remove
        {
            doubleClickHandler -= value;
        }
    }

    public event EventHandler SingleClick
    {
        add
        {
            singleClickHandler += value;
        }
        remove
        {
            singleClickHandler -= value;
        }
    }


    public event EventHandler SelectedIndexChanged
    {

        add
        {
            selectedIndexChangedHandler += value;
        }
        remove
        {
            selectedIndexChangedHandler -= value;
        }
    }

    /// <summary>
    /// Creates the hidden scroll bar as a child and routes its value changes to a repaint; the list
    /// starts empty with nothing selected.
    /// </summary>
    public OwnerDrawnList()
    {
        vs = new VScrollBar();
        scrollWidth = vs.Width;
        vs.Parent = this;
        vs.Visible = false;
        vs.SmallChange = 1;
        vs.ValueChanged += new EventHandler(ScrollValueChanged);

        previousIndex = selectedIndex;

        items = new ArrayList();
    }

    protected virtual void OnSelectedIndexChanged(EventArgs e)
    {
        if (null != selectedIndexChangedHandler)
            selectedIndexChangedHandler(this, e);
    }

    /// <summary>
    /// The setter raises SelectedIndexChanged on every assignment, even when the value is
    /// unchanged, and neither repaints nor scrolls.
    /// </summary>
    public int SelectedIndex
    {
        get
        {
            return selectedIndex;
        }
        set
        {
            this.selectedIndex = value;
            if (null != selectedIndexChangedHandler)
                selectedIndexChangedHandler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Every scroll position change repaints, so setting vs.Value in EnsureVisible already triggers
    /// a refresh.
    /// </summary>
    protected void ScrollValueChanged(object o, EventArgs e)
    {
        Refresh();
    }

    protected virtual int ItemHeight
    {
        get
        {
            return itemHeight;
        }
        set
        {
            itemHeight = value;
        }
    }

    /// <summary>
    /// Scrolls the least distance that brings index into view. Example: Value 0, DrawCount 5 and
    /// index 7 give Value 7 - 5 + 1 = 3, so rows 3 to 7 show with 7 last; an index above Value
    /// becomes the first row instead.
    /// </summary>
    public void EnsureVisible(int index)
    {
        // Items are added to the list directly, so the scroll range is brought up to them first.
        OnResize(EventArgs.Empty);
        if (index < vs.Value)
        {
            vs.Value = index;
            Refresh();
        }
        else if (index >= (vs.Value + this.DrawCount))
        {
            vs.Value = index - this.DrawCount + 1;
            Refresh();
        }
    }

    /// <summary>
    /// Up and Down move the selection by one, between 0 and vs.Maximum (the last item index); with
    /// no selection (-1), Down selects row 0 and Up does nothing.
    /// </summary>
    protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
    {
        switch (e.KeyCode)
        {
            case Keys.Down:
                if (SelectedIndex < vs.Maximum)
                {
                    SelectedIndex += 1;
                    EnsureVisible(SelectedIndex);
                    Refresh();
                }
                break;
            case Keys.Up:
                if (SelectedIndex > vs.Minimum)
                {
                    SelectedIndex -= 1;
                    EnsureVisible(SelectedIndex);
                    Refresh();
                }
                break;
        }
        base.OnKeyDown(e);
    }

    /// <summary>
    /// SingleClick fires before the base handling; a double click is reported when this click falls
    /// within the system double-click time of the last one on the same selected index, and
    /// SelectedIndexChanged is raised after every click.
    /// </summary>
    protected override void OnClick(EventArgs e)
    {

        if (null != singleClickHandler)
            singleClickHandler(this, EventArgs.Empty);
        base.OnClick(e);

        int tickCount = System.Environment.TickCount;

        if (tickCount - previousClick <= SystemInformation.DoubleClickTime)
        {
            if (previousIndex == selectedIndex)
            {
                if (null != doubleClickHandler)
                    doubleClickHandler(this, EventArgs.Empty);
            }
        }

        // Recorded after the test so the next click is compared with this one.
        previousClick = tickCount;
        previousIndex = selectedIndex;
        OnSelectedIndexChanged(e);
    }

    /// <summary>
    /// Rows to draw from vs.Value: a full page (LargeChange) unless that runs past the last item.
    /// Example: 10 items give Maximum 9; with LargeChange 4 and Value 7, 7 + 4 &gt; 9, so 9 - 7 + 1
    /// = 3 rows.
    /// </summary>
    protected int DrawCount
    {
        get
        {
            
            if ((vs.Value + vs.LargeChange) > vs.Maximum)
            {
                return vs.Maximum - vs.Value + 1;
            }
            else
            {
                return vs.LargeChange;
            }
            
        }
    }

    protected override void OnResize(EventArgs e)
    {
        int visibleCount;

        Size clientSize = ClientSize;
        // Nothing to lay out until ItemHeight is set: Mono makes the handle, and sends a first
        // resize, while the subclass constructor is still running.
        if (ItemHeight <= 0)
            return;
        // Whole rows only: a height of 100 with ItemHeight 18 gives 5.
        visibleCount = clientSize.Height / ItemHeight;
        vs.Bounds = new Rectangle(ClientSize.Width - scrollWidth, 0, scrollWidth, ClientSize.Height);
        Bitmap oldOffScreen = offScreen;
        // More items than rows: show the bar, page by the visible count and narrow the bitmap by
        // the bar's width.
        if (items.Count > visibleCount)
        {
            vs.Visible = true;
            vs.LargeChange = visibleCount;
            offScreen = new Bitmap(ClientSize.Width - scrollWidth - 1, ClientSize.Height - 2);
        }
        else
        {
            // All items fit: hide the bar and make one page the whole list, so DrawCount returns
            // items.Count, which is 0 for an empty list.
            vs.Visible = false;
            vs.LargeChange = items.Count;
            offScreen = new Bitmap(ClientSize.Width - 1, ClientSize.Height - 2);
        }
        if (oldOffScreen != null)
            oldOffScreen.Dispose();
        // Never below zero: a Maximum under the Minimum would pull the Minimum and Value down to -1.
        vs.Maximum = Math.Max(items.Count - 1, 0);
    }

    /// <summary>
    /// Black text for Color.Empty or when R+G+B exceeds 256, otherwise white. Example:
    /// (100,100,100) sums to 300 and gets black; (0,0,128) sums to 128 and gets white.
    /// </summary>
    protected Color CalcTextColor(Color backgroundColor)
    {
       
        if (backgroundColor.Equals(Color.Empty))
        {
            return Color.Black;
        }
    
        int total = backgroundColor.R + backgroundColor.G + backgroundColor.B;
        if (total > 256)
        {
            return Color.Black;
        }

        return Color.White;
    }

    /// <summary>
    /// Asks GetMouseMovePoints for one point and divides each coordinate by 4; returns (0,0) when
    /// the call fails.
    /// </summary>
    protected Point GetMousePosition()
    {
        Point mousePoint = new Point();
        Point[] pointArray = new Point[1];
        uint pointCount = 0;
        uint bufSize = (uint)pointArray.Length;

        if (GetMouseMovePoints(pointArray, bufSize, ref pointCount))
        {
            mousePoint.X = pointArray[0].X / 4;
            mousePoint.Y = pointArray[0].Y / 4;
        }

        return mousePoint;
    }
}
