/*
 * Implements the folder picker as a form: a tree of directories loaded lazily from the file
 * system, plus an optional list of the selected folder's files filtered by a pattern. The tree has
 * one root node with empty text and a backslash path separator, so each other node's FullPath is
 * its folder's absolute path and the root stands for "\". Selecting a node records that path,
 * loads its subfolders if none are loaded and, when ShowFiles is set, fills the file list. The
 * resize handler then shares the screen between tree, list and buttons. The constructor calls
 * Reset, which creates the root that SelectedPath and AddFolders work from.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using PrinerexPocketESwordTool;
using BeST;

namespace OpenNETCF.Windows.Forms
{
    internal class InnerFolderBrowserDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ImageList ilIcons;
        private System.Windows.Forms.TreeView tvFolders;
        private System.Windows.Forms.MenuItem menuNewFolder;
        private System.Windows.Forms.ListView lvFiles;
        /// <summary>
        /// Path of the selected folder: "\" for the root, a node's FullPath otherwise, and empty
        /// after Reset until a node is selected.
        /// </summary>
        private string m_selectedpath;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnNewFolder;
        private System.Windows.Forms.ColumnHeader FileName;
        private System.Windows.Forms.ColumnHeader FullPath;

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.tvFolders = new System.Windows.Forms.TreeView();
            this.ilIcons = new System.Windows.Forms.ImageList();
            this.menuNewFolder = new System.Windows.Forms.MenuItem();
            this.lvFiles = new System.Windows.Forms.ListView();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnNewFolder = new System.Windows.Forms.Button();
            this.FileName = new System.Windows.Forms.ColumnHeader();
            this.FullPath = new System.Windows.Forms.ColumnHeader();
            // 
            // tvFolders
            // 
            this.tvFolders.ImageIndex = 0;
            this.tvFolders.ImageList = this.ilIcons;
            this.tvFolders.Location = new System.Drawing.Point(8, 32);
            this.tvFolders.SelectedImageIndex = 0;
            this.tvFolders.ShowRootLines = false;
            this.tvFolders.Size = new System.Drawing.Size(152, 112);
            this.tvFolders.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvFolders_AfterSelect);
            // 
            // ilIcons
            // 
            this.ilIcons.ImageSize = new System.Drawing.Size(16, 16);
            // 
            // menuNewFolder
            // 
            this.menuNewFolder.Enabled = false;
            this.menuNewFolder.Text = "New Folder";
            // 
            // lvFiles
            // 
            this.lvFiles.Columns.Add(this.FileName);
            this.lvFiles.Columns.Add(this.FullPath);
            this.lvFiles.Location = new System.Drawing.Point(8, 126);
            this.lvFiles.Size = new System.Drawing.Size(152, 58);
            this.lvFiles.View = System.Windows.Forms.View.Details;
            this.lvFiles.Visible = false;
            // 
            // btnSelect
            // 
            this.btnSelect.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSelect.Location = new System.Drawing.Point(140, 198);
            this.btnSelect.Size = new System.Drawing.Size(47, 20);
            this.btnSelect.Text = "Select";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(0, 198);
            this.btnCancel.Size = new System.Drawing.Size(50, 20);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnNewFolder
            // 
            this.btnNewFolder.Location = new System.Drawing.Point(56, 198);
            this.btnNewFolder.Size = new System.Drawing.Size(78, 20);
            this.btnNewFolder.Text = "New Folder";
            this.btnNewFolder.Click += new System.EventHandler(this.btnNewFolder_Click);
            // 
            // FileName
            // 
            this.FileName.Text = "File Name";
            this.FileName.Width = 60;
            // 
            // FullPath
            // 
            this.FullPath.Text = "Path";
            this.FullPath.Width = 60;
            // 
            // InnerFolderBrowserDialog
            // 
            this.ClientSize = new System.Drawing.Size(190, 220);
            this.ControlBox = false;
            this.Controls.Add(this.btnNewFolder);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSelect);
            this.Controls.Add(this.lvFiles);
            this.Controls.Add(this.tvFolders);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Browse";
            this.Resize += new System.EventHandler(this.FolderBrowserDialog_Resize);

        }
        #endregion
        /// <summary>
        /// Raw filter in "Description|patterns|..." form; m_filter holds it split on '|', so
        /// descriptions sit at even indexes and pattern lists at odd ones.
        /// </summary>
        private string m_filterstring = "All Files|*.*";
        private string[] m_filter = { "All Files", "*.*" };
        /// <summary>
        /// One-based choice of description/pattern pair; RefreshList reads m_filter[index*2-1], so
        /// 1 selects m_filter[1].
        /// </summary>
        private int m_filterindex = 1;
        private bool m_showfiles = false;
        private bool m_showExtension = false;

        public InnerFolderBrowserDialog()
        {
            InitializeComponent();

            Cursor.Current = Cursors.WaitCursor;
            // Added after InitializeComponent creates the image list, in the order that fixes
            // their indexes: 0 folder, 1 device (root), 2 card (folders with the Temporary
            // attribute).
            ilIcons.Images.Add(new Bitmap(EmbeddedResource.GetResourceStream("Folder.gif")));
            ilIcons.Images.Add(new Bitmap(EmbeddedResource.GetResourceStream("Device.gif")));
            ilIcons.Images.Add(new Bitmap(EmbeddedResource.GetResourceStream("Card.gif")));

            tvFolders.ImageIndex = 0;
            tvFolders.SelectedImageIndex = 0;
            // Set before Reset adds nodes, so FullPath values come out as paths like
            // "\Windows\Fonts".
            tvFolders.PathSeparator = @"\";

            this.Reset();
            Cursor.Current = Cursors.Default;
        }

        public bool ShowFiles
        {
            get { return m_showfiles; }
            set { m_showfiles = value; }
        }

        public string SelectedFile
        {
            get
            {
                ListView.SelectedIndexCollection _lvSi = lvFiles.SelectedIndices;
                if(_lvSi == null)
                    return "";
                if(_lvSi.Count == 0)
                    return "";
                // Returns the second column, the full path, not the shown name; empty when nothing
                // is selected.
                return lvFiles.Items[_lvSi[0]].SubItems[1].Text;
            }
        }

        public bool ShowFileExtension
        {
            get { return m_showExtension; }
            set { m_showExtension = value; }
        }

        public string SelectedPath
        {
            get { return m_selectedpath; }
            set
            {
                // Paths that don't exist are ignored and leave the current selection as it was.
                if (Directory.Exists(value))
                {
                    m_selectedpath = value;
                    // Walks the tree one segment at a time: "\Windows\Fonts" splits into "",
                    // "Windows", "Fonts", and the empty one is skipped. Each step reloads the
                    // current node's subfolders and descends to the child whose text matches
                    // exactly; with no match the walk stays put and the next segment is searched
                    // there.
                    string[] s = value.Split(@"\".ToCharArray());
                    TreeNode t = tvFolders.Nodes[0];
                    foreach (string s2 in s)
                    {
                        if (s2 != "")
                        {
                            this.AddFolders(t);
                            foreach (TreeNode t2 in t.Nodes)
                            {
                                if (t2.Text == s2)
                                {
                                    t = t2;
                                    break;
                                }
                            }
                        }
                    }
                    // Selecting the node raises AfterSelect, which overwrites m_selectedpath with
                    // that node's path and refreshes the file list.
                    tvFolders.SelectedNode = t;
                }
            }
        }

        public bool ShowNewFolderButton
        {
            get { return btnNewFolder.Visible; }
            set { btnNewFolder.Visible = value; }
        }

        private void AddRoot()
        {
            tvFolders.BeginUpdate();
            // Empty text makes each child's FullPath start with the separator; the root gets the
            // device image.
            TreeNode tn = tvFolders.Nodes.Add("");
            tn.ImageIndex = 1;
            tn.SelectedImageIndex = 1;
            tvFolders.EndUpdate();
        }

        private void AddFolders(TreeNode tn)
        {
            tvFolders.BeginUpdate();
            string s;
            // The root's FullPath is empty, so it is listed as the file-system root.
            if (tn.FullPath == "")
                s = Path.DirectorySeparatorChar.ToString();
            else
                s = tn.FullPath;
            // Existing children are discarded and rebuilt from disk, so calling this again drops
            // any deeper levels already loaded under the node.
            tn.Nodes.Clear();
            foreach (string di in Directory.GetDirectories(s))
            {
                TreeNode tn2 = new TreeNode();
                tn2.Text = Path.GetFileName(di);
                DirectoryInfo dio = new DirectoryInfo(di);
                // Folders with the Temporary attribute get the card image; the others use the
                // tree's default image, index 0.
                if ((dio.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
                {
                    tn2.ImageIndex = 2;
                    tn2.SelectedImageIndex = 2;
                }
                tn.Nodes.Add(tn2);
            }
            tvFolders.EndUpdate();
        }

        public void Reset()
        {
            // Rebuilds from scratch: one root with its first level of folders, expanded; the
            // filter and ShowFiles settings are kept.
            m_selectedpath = "";
            tvFolders.Nodes.Clear();
            this.AddRoot();
            this.AddFolders(tvFolders.Nodes[0]);
            tvFolders.Nodes[0].Expand();
        }

        private void FolderBrowserDialog_Resize(object sender, System.EventArgs e)
        {
            Int32 _iTreeWidth;
            Int32 _iTreeHeight;
            // Sizes come from the primary screen's working area rather than the form, with
            // different margins for landscape and portrait.
            if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
            {
                _iTreeWidth = Screen.PrimaryScreen.WorkingArea.Width - 2;
                _iTreeHeight = Screen.PrimaryScreen.WorkingArea.Height - btnSelect.Height - 2;
            }
            else
            {
                _iTreeWidth = Screen.PrimaryScreen.WorkingArea.Width + 2;
                _iTreeHeight = Screen.PrimaryScreen.WorkingArea.Height - btnSelect.Height - 1;
            }
            if (!lvFiles.Visible)
            {
                tvFolders.Bounds = new Rectangle(-1, -1, _iTreeWidth, _iTreeHeight);

            }
            else
            {
                // With files shown, the tree takes three quarters of the height and the list the
                // rest below it; a height of 270 gives 270/4*3 = 201 for the tree and 67 for the
                // list, which starts at y 201.
                tvFolders.Bounds = new Rectangle(-1, -1, _iTreeWidth, _iTreeHeight / 4 * 3);
                lvFiles.Bounds = new Rectangle(-1, _iTreeHeight / 4 * 3, _iTreeWidth, _iTreeHeight / 4);
            }
            // Buttons sit in a row just below the tree area; Select is right-aligned with a
            // 3-pixel gap and New Folder is centred, while Cancel keeps its left edge.
            this.btnSelect.Top = _iTreeHeight;
            this.btnCancel.Top = _iTreeHeight;
            btnNewFolder.Top = _iTreeHeight;
            this.btnSelect.Left = _iTreeWidth - this.btnSelect.Width - 3;
            btnNewFolder.Left = (_iTreeWidth / 2) - (btnNewFolder.Width / 2);
        }

        private void tvFolders_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (tvFolders.SelectedNode.FullPath == "")
                m_selectedpath = @"\";
            else
                m_selectedpath = tvFolders.SelectedNode.FullPath;
            // Subfolders load only while a node has none, so folders loaded earlier aren't
            // rescanned and empty folders are scanned on every selection.
            if (tvFolders.SelectedNode.Nodes.Count == 0)
                AddFolders(tvFolders.SelectedNode);
            RefreshList(m_selectedpath);
        }

        public string Filter
        {
            get { return m_filterstring; }
            set 
            {
                m_filterstring = value;
                m_filter = m_filterstring.Split('|');
            }
        }

        internal void RefreshList(string thePath)
        {
            // Nothing changes when ShowFiles is off.
            if (!ShowFiles)
                return;
            
            Cursor.Current = Cursors.WaitCursor;
            lvFiles.Items.Clear();
            lvFiles.BeginUpdate();
            // Takes the pattern list of the current filter pair and runs each ';'-separated
            // pattern on its own, so "*.txt;*.log" makes two GetFiles calls.
            string patterns = m_filter[m_filterindex * 2 - 1];
            foreach (string pattern in patterns.Split(';'))
            {
                foreach (string s in Directory.GetFiles(thePath, pattern))
                {
                    FileInfo fi = new FileInfo(s);
                    if ((fi.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        ListViewItem lvi;
                        if (m_showExtension)
                            lvi = new ListViewItem(new string[] { fi.Name, fi.FullName });
                        else
                        {
                            // Without extensions the name is cut at the last dot, so
                            // "notes.v2.txt" shows as "notes.v2"; a name with no dot is kept
                            // whole.
                            int dotIndex = fi.Name.LastIndexOf(".");
                            lvi = new ListViewItem(
                                new string[] 
                                { 
                                    dotIndex < 0 ? fi.Name : fi.Name.Substring(0, dotIndex), fi.FullName 
                                }
                            );
                        }

                        lvFiles.Items.Add(lvi);
                    }
                }
            }
            // With no matches the list is hidden and disabled; the resize call then gives the tree
            // its full height again, or splits the height when files are shown.
            if (lvFiles.Items.Count == 0)
            {
                lvFiles.Enabled = false;
                lvFiles.Visible = false;
                FolderBrowserDialog_Resize(this, new EventArgs());
            }
            else
            {
                lvFiles.Enabled = true;
                lvFiles.Visible = true;
                FolderBrowserDialog_Resize(this, new EventArgs());
            }
            lvFiles.EndUpdate();
            lvFiles.Focus();
            Cursor.Current = Cursors.Default;
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void btnNewFolder_Click(object sender, System.EventArgs e)
        {
            // An empty response creates nothing.
            string strFolder = PrinerexPocketESwordTool.InputBox.GetResponse("Create Folder", "Enter new folder name", "New Folder");
            if (strFolder != "")
            {
                try
                {
                    // The new folder goes under the selected node's path; under the root this
                    // gives "\Name".
                    string strPath = tvFolders.SelectedNode.FullPath + "\\" + strFolder;
                    // An existing folder isn't created again; its child node is selected instead,
                    // if that node is loaded.
                    if (!System.IO.Directory.Exists(strPath))
                    {
                        System.IO.Directory.CreateDirectory(strPath);
                        TreeNode tn = tvFolders.SelectedNode.Nodes.Add(strFolder);
                        tvFolders.SelectedNode = tn;
                    }
                    else
                    {
                        foreach (TreeNode n in tvFolders.SelectedNode.Nodes)
                        {
                            if (n.Text == strFolder)
                            {
                                tvFolders.SelectedNode = n;
                                break;
                            }
                        }
                    }
                    // Creating or picking a folder closes the dialog with OK; any failure shows a
                    // message and keeps the dialog open.
                    this.DialogResult = DialogResult.OK;
                }
                catch
                {
                    MessageBox.Show("Error creating folder", "Create Folder", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
            }
        }

        private void btnSelect_Click(object sender, System.EventArgs e)
        {
            // The button's DialogResult is also set in InitializeComponent, so the dialog closes
            // with OK either way.
            this.DialogResult = DialogResult.OK;
        }
    }
}
