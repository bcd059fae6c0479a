/*
 * Shows a set of root folders as a tree above a read-only summary box and reports user actions
 * through two events. Callers add roots with AddFolder, and RefreshTree rebuilds the tree from
 * those roots while keeping expanded nodes, the selection and the scroll position, matching old
 * and new nodes by their FullPath strings. Selecting a node copies its tooltip into the summary
 * and raises FileSelected with a folder path. Double-clicking a file node, or choosing Open on it,
 * raises FileOpenRequest with the file's full path. The expand and collapse handlers share the
 * lastExpand timestamp with the double-click handler, which ignores double-clicks that come right
 * after an expand or collapse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using KPL.Extensibility;
using Velrenor.HelperClasses;

namespace Velrenor.Controls
{
    internal partial class FileExplorerTree : UserControl
    {
        #region Events
		/// <summary>
		/// Raised with a FileNode's full path by the double-click handler and by the file menu's
		/// Open item; with no subscriber both do nothing.
		/// </summary>
		public delegate void FileOpenRequestHandler(object sender, string FileName);
		public event FileOpenRequestHandler FileOpenRequest;

        /// <summary>
        /// Despite the parameter name, the string passed is a folder path: for a file node it is
        /// the path of the file's folder, not the file.
        /// </summary>
        public delegate void FileSelectedEventHandler(object sender, string Filename);

        public event FileSelectedEventHandler FileSelected;
        #endregion

        #region Member Variables

		// The picture types the tree lists; the Picture Browser shows the same ones.
		internal static List<string> imageExtensions = new List<string>(new string[]{"bmp", "jpg", "png", "gif"});
        
        private static SysImageList systemImages = new SysImageList();
        #endregion
        #region private int lastExpand = Environment.TickCount;
        /// <summary>
        /// Tick count of the last expand or collapse; it starts at construction time, so a
        /// double-click within 250 ms of creation is ignored as well.
        /// </summary>
        private int lastExpand = Environment.TickCount;
        #endregion
        #region Constructor
        public FileExplorerTree()
		{
			InitializeComponent();
            // These handlers are attached here rather than in the designer setup; AfterLabelEdit
            // carries out renames of file nodes.
            tvwFiles.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(tvwFiles_NodeMouseDoubleClick);
            tvwFiles.AfterSelect += new TreeViewEventHandler(tvwFiles_AfterSelect);
            tvwFiles.AfterLabelEdit += new NodeLabelEditEventHandler(tvwFiles_AfterLabelEdit);
		}
        #endregion

        #region Public Methods

        #region public void RefreshTree()
        public void RefreshTree()
		{
			// RefreshTreeInternal takes the same lock, and a monitor can be re-entered, so the
			// direct call on this thread does not block itself.
			lock (this)
			{
				// Off the UI thread the rebuild is queued to the UI thread and this call returns
				// at once. On the UI thread a hidden control is rebuilt synchronously, while a
				// visible one (whose Handle is only read then) is queued to run after the current
				// message.
				if (this.InvokeRequired)
				{
					this.BeginInvoke(new MethodInvoker(RefreshTreeInternal));
					return;
				}

                //super hard crash bug fix, forces handle creation
				if (this.Visible == false || this.Handle == IntPtr.Zero)
					RefreshTreeInternal();
				else
					this.BeginInvoke(new MethodInvoker(RefreshTreeInternal));
			}
		}
        #endregion
        #region private void RefreshTreeInternal()
        private void RefreshTreeInternal()
		{
			lock (this)
			{
				try
				{
					// Redraw stays suspended during the rebuild; the finally block pairs EndUpdate
					// with this call even when an exception is logged.
					tvwFiles.BeginUpdate();

					// Node objects are discarded by Clear below, so state is kept as FullPath
					// strings and matched against the new nodes later.
					List<string> expandedNodes = SaveExpandedState();

					string topNode = "";
					// TopNode is the first node in view, remembered so the scroll position can be
					// put back.
					if (tvwFiles.Nodes.Count > 0) topNode = tvwFiles.TopNode.FullPath;

					string selectedFullPath = "";
					if (tvwFiles.SelectedNode != null) selectedFullPath = tvwFiles.SelectedNode.FullPath;

					// Only top-level FolderNodes survive a refresh: their folders are re-added,
					// and any other top-level node is dropped by Clear.
					List<VirtualFolder> virtFolders = new List<VirtualFolder>();
					foreach (TreeNode node in tvwFiles.Nodes)
					{
						if (node is FolderNode)
						{
							FolderNode fNode = (FolderNode)node;
							virtFolders.Add(fNode.Folder);
						}
					}

					tvwFiles.Nodes.Clear();

					foreach (VirtualFolder fold in virtFolders)
						AddFolder(fold.DisplayName, fold.FolderPath);

					// The flattened list is built before any Expand call, so nodes that appear
					// only because a node was expanded are not revisited in this pass.
					RestoreExpandedState(expandedNodes);

					TreeNode selectedNode = null;
					TreeNode topVisibleNode = null;
					// If several nodes share a FullPath, the last one in depth-first order is the
					// one selected or scrolled to.
					List<TreeNode> flatNodesList = FlattenNodeCollection();
					foreach (TreeNode node in flatNodesList)
					{
						if (node.FullPath == topNode) topVisibleNode = node;
						if (node.FullPath == selectedFullPath) selectedNode = node;
					}

					if (selectedNode != null)
					{
						// EnsureVisible may scroll; setting TopNode afterwards lets the saved
						// scroll position win over that.
						selectedNode.EnsureVisible();
						tvwFiles.SelectedNode = selectedNode;
					}

					if (topVisibleNode != null)
					{
						tvwFiles.TopNode = topVisibleNode;
					}

					tvwFiles.Focus();
				}
				catch (Exception ex)
				{
					// Failures are logged and swallowed, so the tree can be left partly rebuilt.
					Logging.LogError(ex);
				}
				finally
				{
					tvwFiles.EndUpdate();
				}
			}
        }
        #endregion
        #region public FolderNode AddFolder(string DisplayName, string FullPath)
        public FolderNode AddFolder(string DisplayName, string FullPath)
        {
			// Returns null for rejected folders, so callers must check. Any path containing
			// ".RuntimeFiles" (case-sensitive) is rejected.
			if (FullPath.Contains(".RuntimeFiles"))
				return null;

            // Trailing slashes and spaces are trimmed first: "C:\Proj\bin\" becomes "C:\Proj\bin",
            // whose last part "bin" is rejected regardless of case.
            if (string.Equals(Path.GetFileName(FullPath.Trim('/', '\\', ' ')), "bin", StringComparison.InvariantCultureIgnoreCase))
				return null;
			
			if (string.Compare(DisplayName, "bin", true) == 0)
				return null;

            FolderNode node = new FolderNode(DisplayName, FullPath);
            tvwFiles.Nodes.Add(node);
			// Index 6 is the closed-folder image and 0 the open one; BeforeExpand and
			// BeforeCollapse swap between them.
			node.ImageIndex = 6;
			node.SelectedImageIndex = 6;

            node.Collapse();

            return node;
        }
        #endregion
        #region public string GetFileDisplayPath(string FilePath)
        /// <summary>
        /// Only top-level folder nodes are checked; the first root whose folder contains the path
        /// formats it, otherwise the path comes back unchanged.
        /// </summary>
        public string GetFileDisplayPath(string FilePath)
        {
            foreach (TreeNode node in tvwFiles.Nodes)
            {
                if (!(node is FolderNode)) continue;

                FolderNode folder = (FolderNode)node;
                if (!folder.Folder.IsInFolder(FilePath)) continue;

                return folder.Folder.GetFileDisplayPath(FilePath);
            }

            return FilePath;
        }
        #endregion 
        #endregion 

        #region private void FlattenNodeCollection(TreeNodeCollection nodes, List<TreeNode> list)
        /// <summary>
        /// Depth-first preorder: each node is listed before all of its descendants.
        /// </summary>
        private void FlattenNodeCollection(TreeNodeCollection nodes, List<TreeNode> list)
        {
            foreach (TreeNode node in nodes)
            {
                list.Add(node);
                FlattenNodeCollection(node.Nodes, list);
            }
        }
        #endregion
        #region private List<TreeNode> FlattenNodeCollection()
        private List<TreeNode> FlattenNodeCollection()
        {
            List<TreeNode> list = new List<TreeNode>();
            FlattenNodeCollection(tvwFiles.Nodes, list);
            return list;
        }
        #endregion
        #region private List<string>SaveExpandedState()
        /// <summary>
        /// IsExpanded is per node, so an expanded child under a collapsed parent is recorded too
        /// and re-expanded on restore.
        /// </summary>
        private List<string> SaveExpandedState()
        {
            List<TreeNode> list = FlattenNodeCollection();
            List<string> expandedNodes = new List<string>();

            foreach (TreeNode node in list)
                if (node.IsExpanded) expandedNodes.Add(node.FullPath);

            return expandedNodes;
        }
        #endregion
        #region private void RestoreExpandedState(List<string>expandedNodes)
        private void RestoreExpandedState(List<string> expandedNodes)
        {
            List<TreeNode> list = FlattenNodeCollection();

            foreach (TreeNode node in list)
                if (expandedNodes.Contains(node.FullPath)) node.Expand();
        }
        #endregion 

        #region Tree Events
        #region private void tvwFiles_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        private void tvwFiles_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Editing is switched off after every edit, so labels are only editable while other
            // code turns LabelEdit on; the node's Tag says what the edit is for.
            tvwFiles.LabelEdit = false;

            // A cancelled edit or a missing or non-string Tag clears the Tag and changes nothing.
            if (e.CancelEdit || !(e.Node.Tag is string)) 
            { 
                e.Node.Tag = null; 
                return; 
            }

            string tag = (string)e.Node.Tag;
            switch (tag)
            {
                case "Rename":
                    if (e.Node is FileNode)
                    {
                        FileNode node = (FileNode)e.Node;
                        node.File.Rename(e.Label);
                        // The node text is taken from the file's DisplayName after the rename, not
                        // from the raw label the user typed.
                        e.Node.Text = node.File.DisplayName;
                    }
                    break;
            }
        }
        #endregion

        #region private void tvwFiles_AfterSelect(object sender, TreeViewEventArgs e)
        private void tvwFiles_AfterSelect(object sender, TreeViewEventArgs e)
        {
            Summary.Text = e.Node.ToolTipText;

            string FolderPath = "";
            if (e.Node is FileNode) FolderPath = ((FileNode)e.Node).File.Folder.FolderPath;
            else if (e.Node is FolderNode) FolderPath = ((FolderNode)e.Node).Folder.FolderPath;
            // An empty path means the node is neither a file nor a folder node, and then no event
            // is raised.
            if (FolderPath != "" && FileSelected != null) FileSelected(this, FolderPath);
        }
        #endregion 
        #region private void tvwFiles_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        private void tvwFiles_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {    
            // Example: lastExpand 10000 and now 10200 gives 200, under 250, so the double-click is
            // ignored.
            if (Environment.TickCount - lastExpand < 250) return;

            // The hit test confirms the pointer is still over the node that reported the
            // double-click.
            TreeViewHitTestInfo hitTest = tvwFiles.HitTest(e.Location);

            if (e.Node is FileNode && hitTest.Node == e.Node && FileOpenRequest != null)
            {
                FileOpenRequest(this, ((FileNode)e.Node).File.FullPath);
            }
        }
        #endregion 
        #region private void tvwFiles_MouseDown(object sender, MouseEventArgs e)
        private void tvwFiles_MouseDown(object sender, MouseEventArgs e)
        {
            // Any button press selects the node under the pointer, so the menu handlers can read
            // it from SelectedNode; a press on empty space changes nothing.
            TreeViewHitTestInfo hit = tvwFiles.HitTest(e.X, e.Y);
            if (hit.Node == null) return;
            TreeNode node = hit.Node;

            tvwFiles.SelectedNode = node;

            if (e.Button == MouseButtons.Right)
            {
                if (node is FolderNode)
                {
                    // The menu opens at the click point, in tree coordinates.
                    mnuFolderContext.Show(tvwFiles, e.X, e.Y);
                }
                else if (node is FileNode)
                {
                    mnuFileContext.Show(tvwFiles, e.X, e.Y);
                }
            }
        }
        #endregion 
        #endregion

        #region private void mnuOpenFolder_Click(object sender, EventArgs e)
        private void mnuOpenFolder_Click(object sender, EventArgs e)
        {
            TreeNode node = tvwFiles.SelectedNode;
            // The selection is checked again because it may have changed since the menu opened.
            if (node == null || !(node is FolderNode)) return;

            string Folder = ((FolderNode)node).Folder.FolderPath;
            // The desktop's opener shows the folder in a file browser window.
            NativeMethods.ShellOpen(Folder);
        }
        #endregion 
        #region private void mnuOpenFile_Click(object sender, EventArgs e)
        private void mnuOpenFile_Click(object sender, EventArgs e)
        {
            TreeNode node = tvwFiles.SelectedNode;
            if (node == null || !(node is FileNode)) return;

            if (FileOpenRequest != null)
            {
                FileOpenRequest(this, ((FileNode)node).File.FullPath);
            }
        }
        #endregion
        #region private void mnuOpenContainingFolder_Click(object sender, EventArgs e)
        private void mnuOpenContainingFolder_Click(object sender, EventArgs e)
        {
            TreeNode node = tvwFiles.SelectedNode;
            if (node == null || !(node is FileNode)) return;

            // Opens the directory part of the file's full path, not the file itself.
            NativeMethods.ShellOpen(Path.GetDirectoryName(((FileNode)node).File.FullPath));
        }
        #endregion
        #region private void mnuRenameFile_Click(object sender, EventArgs e)
        private void mnuRenameFile_Click(object sender, EventArgs e)
        {
            Globals.ToDo();
        }
        #endregion 

        #region protected override void OnResize(EventArgs e)
        /// <summary>
        /// The splitter is pushed to the bottom once, on the first resize; later sizing is done by
        /// splitContainer1_Resize.
        /// </summary>
        bool splitterInitialized = false;
        protected override void OnResize(EventArgs e)
        {
            if (!splitterInitialized)
            {
                splitContainer1.SplitterDistance = splitContainer1.Height;
                splitterInitialized = true;     
            }

            base.OnResize(e);
        }
        #endregion
        #region 		private void FileExplorerTree_Load(object sender, EventArgs e)
        private void FileExplorerTree_Load(object sender, EventArgs e)
		{
			try
			{
				// Same move as the first resize; any exception here is swallowed.
				splitContainer1.SplitterDistance = splitContainer1.Height;
			}
			catch
			{}
		}
		#endregion 

        #region folder menu commands
        #region 		private void mnuRenameFolder_Click(object sender, EventArgs e)
        private void mnuRenameFolder_Click(object sender, EventArgs e)
        {
            Globals.ToDo();
        }
        #endregion
        #region 		private void mnuDeleteFolder_Click(object sender, EventArgs e)
        private void mnuDeleteFolder_Click(object sender, EventArgs e)
		{
			Globals.ToDo();

		}
		#endregion
        #region 		private void mnuFolderNewFolder_Click(object sender, EventArgs e)
        private void mnuFolderNewFolder_Click(object sender, EventArgs e)
		{
			Globals.ToDo();
		}
		#endregion 
		#region 		private void mnuFolderNewProgram_Click(object sender, EventArgs e)
		private void mnuFolderNewProgram_Click(object sender, EventArgs e)
		{
			Globals.ToDo();
		}
		#endregion 
		#endregion 

        #region file menu commands
        #region 		private void mnuDeleteFile_Click(object sender, EventArgs e)
        private void mnuDeleteFile_Click(object sender, EventArgs e)
		{
			Globals.ToDo();
		}
		#endregion 
		#endregion 

		#region 		internal void Shutdown()
		internal void Shutdown()
		{
		}
		#endregion 

		#region 		 internal static int GetImageIndex(string filename)
		/// <summary>
		/// Maps an extension to an imageList1 index, case-insensitively with dots trimmed:
		/// "Main.KPL" gives 1, "song.wav" 3, "pic.JPG" 2, no extension 6 (closed folder), and any
		/// other -1.
		/// </summary>
		internal static int GetImageIndex(string filename)
		{
			string ext = Path.GetExtension(filename).ToLower().Trim(new char[] {'.'});

			if (ext == "")
				return 6;
			
			if (ext == "kpl")
				return 1;

			if (ext == "wav")
				return 3;


			if (imageExtensions.Contains(ext))
				return 2;

			return -1;

		}
		#endregion

		#region 		private void splitContainer1_Resize(object sender, System.EventArgs e)
		private void splitContainer1_Resize(object sender, System.EventArgs e)
		{
            try
            {
                // Resizing is skipped until the control and its form are created and the form is
                // visible; any exception in this method is swallowed.
                if (!this.Created || !this.FindForm().Created || !this.FindForm().Visible)
                {
                    return;
                }
                // Keeps the summary at its minimum height: a client height of 338 with
                // Panel2MinSize 50 puts the splitter at 288.
                splitContainer1.SplitterDistance = this.ClientSize.Height - splitContainer1.Panel2MinSize;
            }
            catch
            { }
		}
		#endregion 

		#region 		private void tvwFiles_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		private void tvwFiles_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			if (e.Node is FolderNode)
			{
				e.Node.ImageIndex = 0;
				e.Node.SelectedImageIndex = 0;
			}
		}
		#endregion 
		#region 		private void tvwFiles_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
		private void tvwFiles_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
		{
			if (e.Node is FolderNode)
			{
				e.Node.ImageIndex = 6;
				e.Node.SelectedImageIndex = 6;
			}
		}
		#endregion 

        #region       private void tvwFiles_AfterExpand(object sender, TreeViewEventArgs e)
		private void tvwFiles_AfterExpand(object sender, TreeViewEventArgs e)
		{
			// The double-click handler compares against this timestamp.
			lastExpand = Environment.TickCount;
		}
		#endregion 
		#region        private void tvwFiles_AfterCollapse(object sender, TreeViewEventArgs e)
		private void tvwFiles_AfterCollapse(object sender, TreeViewEventArgs e)
		{
			lastExpand = Environment.TickCount;
		}
		#endregion 

		#region 		internal List<string> GetFolders()
		/// <summary>
		/// Builds a list of all the folders in all the nodes of the tree.
		/// </summary>
		/// <returns>List of folders</returns>
		internal List<string> GetFolders()
		{
			// Walks only through FolderNodes, so a folder under a non-folder node is not listed.
			List<string> folders = new List<string>();
			for (int i = 0; i < tvwFiles.Nodes.Count; i++)
			{
				if (tvwFiles.Nodes[i] is FolderNode)
					GetFolders((FolderNode)tvwFiles.Nodes[i], folders);
			}
			return folders;
		}
		#endregion
		#region        private void GetFolders(FolderNode folderNode, List<string> folders)
		/// <summary>
		/// Adds an item to the given list, then recursivley attempts to do the same for
		/// all child nodes.
		/// </summary>
		private void GetFolders(FolderNode folderNode, List<string> folders)
		{
			// The parent path is added before recursing, so the list is in depth-first preorder.
			folders.Add(folderNode.Folder.FolderPath);
			for (int i = 0; i < folderNode.Nodes.Count; i++)
			{
				if (folderNode.Nodes[i] is FolderNode)
					GetFolders((FolderNode)folderNode.Nodes[i], folders);
			}
		}
		#endregion 
	}
}
