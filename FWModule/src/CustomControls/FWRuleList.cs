/*
 * Wraps a RuleListView under a heading label, in a control that holds FirewallRule items and
 * offers add, remove, clear, count and selection over the inner list. The constructor builds the
 * children, replaces the heading text with the Xlation string "XLrulelist", and subscribes to the
 * list's SelectedIndexChanged. Each selection change becomes a SelectionEventArgs carrying None,
 * Local or Server, chosen from the selected rule's RuleSource. That result is raised through the
 * control's own SelectedIndexChanged event. Resize and Add both place the list below the heading
 * so it fills the remaining height, and focus given to the control is passed on to the list.
 */
using System;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows.Forms;

using SoldeRia.FW;
using SoldeRia.SecurityShield;

namespace SoldeRia.CustomControls
{
    /// <summary>
    /// a control that displays a list of firewall rules.
    /// </summary>
    public class FWRuleList : System.Windows.Forms.Control
    {
        /// <summary>
        /// Signature of the SelectedIndexChanged event; the SelectionEventArgs tells listeners what
        /// kind of rule, if any, is selected.
        /// </summary>
        public delegate void SelectedItemEventHandler(object sender, SelectionEventArgs sea);

        private MenuItem mnuSave;
        private MenuItem mnuMenu;
        private MenuItem menuItem2;
        private MenuItem menuItem3;
        private MenuItem menuItem4;
        private MenuItem menuItem5;
        private Label lblHeading;
        private RuleListView listFWRule;
        /// <summary>
        /// Backing multicast delegate for SelectedIndexChanged; it stays null until a listener
        /// subscribes.
        /// </summary>
        private SelectedItemEventHandler selectedItemEventHandler;
        
        
        #region Properties
        /// <summary>
        /// Gets the listview that displays the rules.
        /// </summary>
        public RuleListView RuleList
        {
            get
            {
                return this.listFWRule;
            }
        }

        /// <summary>
        /// Gets or sets the index of the selected rule.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return this.listFWRule.SelectedIndex;
            }
            set
            {
                this.listFWRule.SelectedIndex = value;
            }
        }
        #endregion
        
        #region Methods

        /// <summary>
        /// Adds a rule.
        /// </summary>
        /// <param name="rule"></param>
        public void Add(FirewallRule rule)
        {
            this.listFWRule.Items.Add(rule);
            // The list is placed at the heading's bottom and fills the rest of the control; the
            // height uses the list's Top from before this call, so a 268-high control with the
            // list already at 34 gives the list height 234.
            this.RuleList.Bounds = new Rectangle(0, this.lblHeading.Bottom, 
                this.Width, this.Height - this.RuleList.Top);
        }
        
        /// <summary>
        /// Removes a rule.
        /// </summary>
        /// <param name="index"></param>
        public void Remove(int index)
        {
            // The index goes straight to the list's Items collection, so it must be a valid
            // position.
            this.listFWRule.Items.RemoveAt(index);
        }

        /// <summary>
        /// Clears all rules.
        /// </summary>
        public void Clear()
        {
            this.listFWRule.Items.Clear();
        }

        /// <summary>
        /// Gets the number of rules.
        /// </summary>
        public int Count
        {
            get
            {
                return this.listFWRule.Items.Count;
            }
        }

        /// <summary>
        /// Gets the selected rule.
        /// </summary>
        public FirewallRule SelectedItem
        {
            get
            {
                // An index of -1 (nothing selected) or one past the end yields null instead of
                // throwing; an item that is not a FirewallRule would fail the cast.
                if(this.SelectedIndex >= 0 && this.SelectedIndex < this.listFWRule.Items.Count)
                    return (FirewallRule)this.listFWRule.Items[this.SelectedIndex];
                
                return null;
            }
        }
        #endregion
        #region Event Handling


        /// <summary>
        /// Order matters: InitializeComponent must create lblHeading and listFWRule before
        /// localizeStrings writes the heading and before the handler is attached to the list.
        /// </summary>
        public FWRuleList()
        {
            InitializeComponent();
            this.localizeStrings();
            this.listFWRule.SelectedIndexChanged += new EventHandler(FWRuleList_Click);
        }

        //should work for item selection as well as empty area selection
        private void FWRuleList_Click(object sender, EventArgs e)
        {
            // if the user clicks on the list determine if its on a rule that is local or server
            // so we can emulate the tree behavior.
            // otherwise emit none
            SelectedItemType sit = SelectedItemType.None;
            int i = this.SelectedIndex;

            // An index outside 0..Count-1, such as -1 when the selection is cleared, gives None;
            // otherwise a Local RuleSource gives Local and every other source value counts as
            // Server.
            if (i < 0 || i >= this.Count)
            {
                sit = SelectedItemType.None;
            }
            else if (this.SelectedItem.RuleSource == FirewallRule.RuleSources.Local)
            {
                sit = SelectedItemType.Local;
            }
            else
            {
                sit = SelectedItemType.Server;
            }

            // Raised on every change of the list's selection, including when it is cleared, so
            // listeners must handle None.
            OnSelectedIndexChanged(new SelectionEventArgs(sit));
        }

        /// <summary>
        /// The Synchronized attribute locks on this instance, the same object
        /// OnSelectedIndexChanged locks, so subscribing or unsubscribing cannot interleave with
        /// raising.
        /// </summary>
        public event SelectedItemEventHandler SelectedIndexChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.selectedItemEventHandler += value;
            }
            
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.selectedItemEventHandler -= value;
            }
        }

        /// <summary>
        /// Handlers run while the lock on this is held; the null check skips raising when nobody
        /// has subscribed.
        /// </summary>
        private void OnSelectedIndexChanged(SelectionEventArgs sea)
        {
            lock (this)
            {
                if (this.selectedItemEventHandler != null)
                    this.selectedItemEventHandler(this, sea);
            }            
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #region CF

        #region Controls
        /// <summary>
        /// Only the heading gets explicit bounds here; the list is positioned later by Add and by
        /// the Resize handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.mnuSave = new MenuItem();
            this.mnuMenu = new MenuItem();
            this.menuItem2 = new MenuItem();
            this.menuItem3 = new MenuItem();
            this.menuItem4 = new MenuItem();
            this.menuItem5 = new MenuItem();
            this.lblHeading = new System.Windows.Forms.Label();
            this.listFWRule = new SoldeRia.CustomControls.RuleListView();

            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Tahoma", 15F, System.Drawing.FontStyle.Bold);
            this.lblHeading.Location = new System.Drawing.Point(0, 0);
            this.lblHeading.Size = new System.Drawing.Size(240, 34);
            this.lblHeading.Text = "Rule List";
            this.lblHeading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // frmFWPortList
            //      
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.listFWRule);
            this.Controls.Add(this.lblHeading);
            this.Text = "frmFWPortList";
            this.Resize += new System.EventHandler(this.frmFWRuleList_Resize);
            this.GotFocus += new EventHandler(RuleListForm_GotFocus);
        }
        #endregion

        /// <summary>
        /// The heading stays full width and the list stretches from below it to the bottom; the
        /// height uses the list's current Top, which equals the heading's Bottom once a layout has
        /// run.
        /// </summary>
        private void frmFWRuleList_Resize(object sender, System.EventArgs e)
        {
            this.lblHeading.Width = this.Width;
            this.listFWRule.Bounds = new Rectangle(0, this.lblHeading.Bottom, 
                this.Width, this.Height - this.listFWRule.Top);
        }

        /// <summary>
        /// Focus is passed on to the inner list; any exception from Focus, including on a disposed
        /// control, is swallowed, so this handler never throws.
        /// </summary>
        private void RuleListForm_GotFocus(object sender, System.EventArgs e)
        {
            try
            {
                this.listFWRule.Focus();
            }
            catch (System.ObjectDisposedException)
            {
                // Ignore calls with a destroyed form
            }
            catch (System.Exception)
            {
            }
        }
        #endregion

        private void localizeStrings()
        {

            // This overwrites the "Rule List" text set in InitializeComponent with the localized
            // heading.
            Xlation x = Xlation.Instance;
            this.lblHeading.Text = x.Get("XLrulelist");

        }


    }


    /// <summary>
    /// Event data for FWRuleList.SelectedIndexChanged; the item type is fixed at construction and
    /// is read-only.
    /// </summary>
    public class SelectionEventArgs : System.EventArgs
    {
        private SelectedItemType m_sit;

        public SelectionEventArgs(SelectedItemType sit)
        {
            this.m_sit = sit;
        }

        public SelectedItemType ItemType
        {
            get
            {
                return this.m_sit;
            }
        }
    }

}
