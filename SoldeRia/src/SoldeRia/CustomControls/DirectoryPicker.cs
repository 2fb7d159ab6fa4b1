/*
 * Shows the device's folders in a tree that loads each level only when it is expanded, and reports
 * the last folder selected or expanded as a file-system path. Each folder node gets an empty
 * placeholder child so the tree draws an expand sign. BeforeExpand then swaps the placeholders for
 * real subfolders through ExpandFolder and DisplayChildNodes. stripExtraSlash turns a node's
 * display path into a path under Utility.GetRootFolder. Both selecting and expanding a node
 * overwrite the stored selection.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Drawing;

namespace SoldeRia.CustomControls
{
    /// <summary>
    /// Tree of the device's folders for picking a directory.
    /// </summary>
    public class DirectoryPicker : System.Windows.Forms.Control
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary> 
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.ImageList imageList1;
        private enum Icons
        {
            Device = 0,
            Closed = 1,
            Open = 2,
            Card = 3,
        }
        private string m_selectedPath;

        public DirectoryPicker()
        {
            //
            // Required for Windows Form Designer support
            //

            this.InitializeComponent();
            // Starts at the root folder so SelectedDirectory has a value before any node is
            // touched; loading the root below sets the same path again.
            m_selectedPath = Utility.GetRootFolder();

            // The node is renamed "My Device" before it is added, so its FullPath is "My Device",
            // which stripExtraSlash maps to the root folder.
            TreeNode MyNode = new TreeNode(@"\");
            try
            {
                MyNode.ImageIndex = (int) Icons.Device;
                MyNode.SelectedImageIndex = (int) Icons.Device;
                MyNode.Text = "My Device";

                // The placeholder child makes the node expandable; ExpandFolder clears it before
                // loading real folders.
                MyNode.Nodes.Add("");

                treeView1.Nodes.Add(MyNode);
                ExpandFolder(MyNode);
                MyNode.Expand();
            }
            catch(Exception )
            {
                MessageBox.Show("Error getting directory list. Double-click 'My Device' and try again",
                    "Directory List Error");
            }
            
        }

        public string SelectedDirectory
        {
            get
            {
                return m_selectedPath;
            }
        }

        private void treeView1_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            ExpandFolder(e.Node);
        }
        private void treeView1_OnClick(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Despite its name, this handler is wired to AfterSelect, so choosing a node by tap or
            // by keys updates the selection.
            m_selectedPath = stripExtraSlash(e.Node.FullPath);
        }

        private void ExpandFolder(TreeNode n)
        {
            try
            {
                // Clearing first removes the placeholder and any earlier children, so expanding
                // again rebuilds the list from disk instead of adding duplicates.
                n.Nodes.Clear();
                DisplayChildNodes(n);
            }
            catch(Exception )
            {
            }

            // Icons are reset only when at least one child was loaded; an empty folder keeps the
            // icons it already had.
            if (n.GetNodeCount(false) > 0)
            {
                // The root and the storage card are each matched in two spellings: the raw
                // backslash form and the "My Device" display form.
                if(n.FullPath.Equals(@"\")||n.FullPath.Equals("My Device"))
                {
                    n.ImageIndex = (int) Icons.Device;
                    n.SelectedImageIndex = (int) Icons.Device;
                }
                else
                if(n.FullPath.Equals(@"\\Storage Card")||n.FullPath.Equals(@"My Device\Storage Card"))
                {
                    n.ImageIndex = (int) Icons.Card;
                    n.SelectedImageIndex = (int) Icons.Card;
                }
                else
                {
                    n.ImageIndex = (int) Icons.Closed;
                    n.SelectedImageIndex = (int) Icons.Open;
                }
            }
        }

        private void DisplayChildNodes(TreeNode parentNode)
        {
            m_selectedPath = stripExtraSlash(parentNode.FullPath);
            DirectoryInfo di = new DirectoryInfo(m_selectedPath);
            try
            {

                DirectoryInfo[] subdirs = di.GetDirectories();

                // Sorts the folders by name, ignoring case, before they are added as nodes.
                Array.Sort(subdirs, 0, subdirs.Length, new CompareDirName());

                foreach (DirectoryInfo subdir in subdirs)
                {
                    TreeNode newChildNode = new TreeNode(subdir.Name);
                    if(newChildNode.Text.Equals("Storage Card"))
                    {
                        newChildNode.ImageIndex = (int) Icons.Card;
                        newChildNode.SelectedImageIndex = (int) Icons.Card;
                    }
                    else
                    {
                        newChildNode.ImageIndex = (int) Icons.Closed;
                        newChildNode.SelectedImageIndex = (int) Icons.Open;
                    }
                    // Every subfolder gets a placeholder child whether or not it has subfolders;
                    // expanding a folder without any just removes the placeholder and leaves the
                    // node empty.
                    parentNode.Nodes.Add(newChildNode);
                    // Display the dummy node if there are one or more 
                    // subdirectories.
                    newChildNode.Nodes.Add("");
                }

            }
            catch(Exception)
            {
                MessageBox.Show("Error getting list of subdirectories. Double-click 'My Device' and try again.",
                    "Subdirectory List Error");
            }
        }
        /// <summary>
        /// Maps tree paths to file-system paths: "My Device" becomes "\", and "My Device\Windows"
        /// loses the 9-character prefix to become "\Windows"; a doubled leading slash is cut to
        /// one. The phone's "\" is the root folder of this machine (Utility.GetRootFolder).
        /// </summary>
        private string stripExtraSlash(string inPath)
        {
            if(inPath.Equals("My Device"))
                return Utility.GetRootFolder();

            if(inPath.StartsWith("My Device"))
            {
                inPath = inPath.Substring(9, inPath.Length-9);
            }
            if(inPath.Length > 1 && inPath.Substring(1,1) == @"\")
            {
                inPath = inPath.Substring(1,inPath.Length-1);
            }
            // Leading backslashes are trimmed because Path.Combine returns a rooted second
            // argument unchanged, and the remaining backslashes become '/'. Example: "My
            // Device\Windows" becomes "\Windows", then "Windows", which is appended to the root
            // folder.
            return Path.Combine(Utility.GetRootFolder(), inPath.TrimStart('\\').Replace('\\', '/'));
        }

        #region Component Designer generated code
        private void DirectoryPicker_GotFocus(object sender, System.EventArgs e)
        {
            // Passes focus on to the tree so key presses reach it directly.
            treeView1.Focus();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DirectoryPicker));
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList();

            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.Size = new System.Drawing.Size(150, 150);
            this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_OnClick);

            this.imageList1.Images.Clear();
            this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
			
            // 
            // DirectoryPicker
            // 
            this.Controls.Add(this.treeView1);
            GotFocus += new EventHandler(DirectoryPicker_GotFocus);
            Resize += new EventHandler(DirectoryPicker_Resize);
        }
        #endregion

        private void DirectoryPicker_Resize(object sender, System.EventArgs e)
        {
            // The tree always fills the control; when IsHiDPI reports mode 2, the icon size is
            // raised to 35 by 35 pixels.
            this.treeView1.Size = new System.Drawing.Size(this.Width, this.Height);
            int hidpiMode;
            //We want the screen dimensions, obtained from the Bounds 
            //of the PrimaryScreen static property.
            Rectangle screenRectangle = Screen.PrimaryScreen.Bounds;
            hidpiMode = Utility.IsHiDPI(screenRectangle.Height, Screen.PrimaryScreen.Bounds.Width);
            if (hidpiMode == 2) // high resolution PPC
            {
                this.imageList1.ImageSize = new System.Drawing.Size(35, 35);
            }
        }
    }

    public class CompareDirName : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            // Orders folders by name without regard to case, so "windows" and "Windows" compare
            // equal.
            return new CaseInsensitiveComparer().Compare((x as DirectoryInfo).Name, (y as DirectoryInfo).Name);
        }
    } 
}
