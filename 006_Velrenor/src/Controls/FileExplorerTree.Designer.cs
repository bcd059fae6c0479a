namespace Velrenor.Controls
{
    partial class FileExplorerTree
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TreeView tvwFiles;
        private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ContextMenuStrip mnuFolderContext;
        private System.Windows.Forms.ToolStripMenuItem mnuOpenFolder;
        private System.Windows.Forms.ToolStripMenuItem mnuRenameFolder;
        private System.Windows.Forms.ToolStripMenuItem mnuDeleteFolder;
        private System.Windows.Forms.ToolStripMenuItem mnuFolderNew;
        private System.Windows.Forms.ToolStripMenuItem mnuFolderNewFolder;
        private System.Windows.Forms.ToolStripMenuItem mnuFolderNewProgram;
        private System.Windows.Forms.ContextMenuStrip mnuFileContext;
        private System.Windows.Forms.ToolStripMenuItem mnuOpenFile;
        private System.Windows.Forms.ToolStripMenuItem mnuOpenContainingFolder;
        private System.Windows.Forms.ToolStripMenuItem mnuDeleteFile;
        private System.Windows.Forms.ToolStripMenuItem mnuRenameFile;
		private System.Windows.Forms.Panel SummaryPanel;
		private System.Windows.Forms.RichTextBox Summary;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileExplorerTree));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tvwFiles = new System.Windows.Forms.TreeView();
            this.SummaryPanel = new System.Windows.Forms.Panel();
            this.Summary = new System.Windows.Forms.RichTextBox();
            this.mnuFolderContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuOpenFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRenameFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuDeleteFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFolderNew = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFolderNewFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFolderNewProgram = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFileContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuOpenFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuOpenContainingFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuDeleteFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRenameFile = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SummaryPanel.SuspendLayout();
            this.mnuFolderContext.SuspendLayout();
            this.mnuFileContext.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "openfolder.png");
            this.imageList1.Images.SetKeyName(1, "IconSmall.ico");
            this.imageList1.Images.SetKeyName(2, "Resource_Bitmap.ico");
            this.imageList1.Images.SetKeyName(3, "GenericMusicDoc.ico");
            this.imageList1.Images.SetKeyName(4, "GenMixedMediaDoc.ico");
            this.imageList1.Images.SetKeyName(5, "GenericPicDoc.ico");
            this.imageList1.Images.SetKeyName(6, "ClosedFolderHS.png");
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(1, 1);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tvwFiles);
            this.splitContainer1.Panel1MinSize = 250;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainer1.Panel2.Controls.Add(this.SummaryPanel);
            this.splitContainer1.Panel2MinSize = 50;
            this.splitContainer1.Size = new System.Drawing.Size(194, 336);
            this.splitContainer1.SplitterDistance = 282;
            this.splitContainer1.TabIndex = 3;
            this.splitContainer1.Resize += new System.EventHandler(this.splitContainer1_Resize);
            // 
            // tvwFiles
            // 
            this.tvwFiles.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tvwFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvwFiles.HideSelection = false;
            this.tvwFiles.ImageIndex = 0;
            this.tvwFiles.ImageList = this.imageList1;
            this.tvwFiles.Location = new System.Drawing.Point(0, 0);
            this.tvwFiles.Name = "tvwFiles";
            this.tvwFiles.SelectedImageIndex = 0;
            this.tvwFiles.ShowNodeToolTips = true;
            this.tvwFiles.Size = new System.Drawing.Size(194, 282);
            this.tvwFiles.TabIndex = 2;
            this.tvwFiles.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.tvwFiles_AfterCollapse);
            this.tvwFiles.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwFiles_BeforeExpand);
            this.tvwFiles.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwFiles_BeforeCollapse);
            this.tvwFiles.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvwFiles_AfterExpand);
            this.tvwFiles.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvwFiles_MouseDown);
            // 
            // SummaryPanel
            // 
            this.SummaryPanel.BackColor = System.Drawing.SystemColors.Control;
            this.SummaryPanel.Controls.Add(this.Summary);
            this.SummaryPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SummaryPanel.Location = new System.Drawing.Point(0, 0);
            this.SummaryPanel.Name = "SummaryPanel";
            this.SummaryPanel.Padding = new System.Windows.Forms.Padding(3);
            this.SummaryPanel.Size = new System.Drawing.Size(194, 50);
            this.SummaryPanel.TabIndex = 1;
            // 
            // Summary
            // 
            this.Summary.BackColor = System.Drawing.SystemColors.Control;
            this.Summary.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Summary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Summary.Location = new System.Drawing.Point(3, 3);
            this.Summary.Name = "Summary";
            this.Summary.ReadOnly = true;
            this.Summary.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.Summary.Size = new System.Drawing.Size(188, 44);
            this.Summary.TabIndex = 1;
            this.Summary.Text = "";
            // 
            // mnuFolderContext
            // 
            this.mnuFolderContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuOpenFolder,
            this.mnuRenameFolder,
            this.mnuDeleteFolder,
            this.mnuFolderNew});
            this.mnuFolderContext.Name = "mnuFolderContext";
            this.mnuFolderContext.Size = new System.Drawing.Size(134, 92);
            // 
            // mnuOpenFolder
            // 
            this.mnuOpenFolder.Image = ((System.Drawing.Image)(resources.GetObject("mnuOpenFolder.Image")));
            this.mnuOpenFolder.Name = "mnuOpenFolder";
            this.mnuOpenFolder.Size = new System.Drawing.Size(133, 22);
            this.mnuOpenFolder.Text = "&Open Folder";
            this.mnuOpenFolder.Click += new System.EventHandler(this.mnuOpenFolder_Click);
            // 
            // mnuRenameFolder
            // 
            this.mnuRenameFolder.Image = ((System.Drawing.Image)(resources.GetObject("mnuRenameFolder.Image")));
            this.mnuRenameFolder.Name = "mnuRenameFolder";
            this.mnuRenameFolder.Size = new System.Drawing.Size(133, 22);
            this.mnuRenameFolder.Text = "&Rename";
            this.mnuRenameFolder.Visible = false;
            this.mnuRenameFolder.Click += new System.EventHandler(this.mnuRenameFolder_Click);
            // 
            // mnuDeleteFolder
            // 
            this.mnuDeleteFolder.Image = ((System.Drawing.Image)(resources.GetObject("mnuDeleteFolder.Image")));
            this.mnuDeleteFolder.Name = "mnuDeleteFolder";
            this.mnuDeleteFolder.Size = new System.Drawing.Size(133, 22);
            this.mnuDeleteFolder.Text = "&Delete";
            this.mnuDeleteFolder.Visible = false;
            this.mnuDeleteFolder.Click += new System.EventHandler(this.mnuDeleteFolder_Click);
            // 
            // mnuFolderNew
            // 
            this.mnuFolderNew.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFolderNewFolder,
            this.mnuFolderNewProgram});
            this.mnuFolderNew.Image = ((System.Drawing.Image)(resources.GetObject("mnuFolderNew.Image")));
            this.mnuFolderNew.Name = "mnuFolderNew";
            this.mnuFolderNew.Size = new System.Drawing.Size(133, 22);
            this.mnuFolderNew.Text = "&New";
            this.mnuFolderNew.Visible = false;
            // 
            // mnuFolderNewFolder
            // 
            this.mnuFolderNewFolder.Image = ((System.Drawing.Image)(resources.GetObject("mnuFolderNewFolder.Image")));
            this.mnuFolderNewFolder.Name = "mnuFolderNewFolder";
            this.mnuFolderNewFolder.Size = new System.Drawing.Size(114, 22);
            this.mnuFolderNewFolder.Text = "&Folder";
            this.mnuFolderNewFolder.Click += new System.EventHandler(this.mnuFolderNewFolder_Click);
            // 
            // mnuFolderNewProgram
            // 
            this.mnuFolderNewProgram.Image = ((System.Drawing.Image)(resources.GetObject("mnuFolderNewProgram.Image")));
            this.mnuFolderNewProgram.Name = "mnuFolderNewProgram";
            this.mnuFolderNewProgram.Size = new System.Drawing.Size(114, 22);
            this.mnuFolderNewProgram.Text = "&Program";
            this.mnuFolderNewProgram.Click += new System.EventHandler(this.mnuFolderNewProgram_Click);
            // 
            // mnuFileContext
            // 
            this.mnuFileContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuOpenFile,
            this.mnuOpenContainingFolder,
            this.mnuDeleteFile,
            this.mnuRenameFile});
            this.mnuFileContext.Name = "mnuFileContext";
            this.mnuFileContext.Size = new System.Drawing.Size(188, 92);
            // 
            // mnuOpenFile
            // 
            this.mnuOpenFile.Image = ((System.Drawing.Image)(resources.GetObject("mnuOpenFile.Image")));
            this.mnuOpenFile.Name = "mnuOpenFile";
            this.mnuOpenFile.Size = new System.Drawing.Size(187, 22);
            this.mnuOpenFile.Text = "&Open";
            this.mnuOpenFile.Click += new System.EventHandler(this.mnuOpenFile_Click);
            // 
            // mnuOpenContainingFolder
            // 
            this.mnuOpenContainingFolder.Image = ((System.Drawing.Image)(resources.GetObject("mnuOpenContainingFolder.Image")));
            this.mnuOpenContainingFolder.Name = "mnuOpenContainingFolder";
            this.mnuOpenContainingFolder.Size = new System.Drawing.Size(187, 22);
            this.mnuOpenContainingFolder.Text = "Open Containing &Folder";
            this.mnuOpenContainingFolder.Click += new System.EventHandler(this.mnuOpenContainingFolder_Click);
            // 
            // mnuDeleteFile
            // 
            this.mnuDeleteFile.Image = ((System.Drawing.Image)(resources.GetObject("mnuDeleteFile.Image")));
            this.mnuDeleteFile.Name = "mnuDeleteFile";
            this.mnuDeleteFile.Size = new System.Drawing.Size(187, 22);
            this.mnuDeleteFile.Text = "&Delete";
            this.mnuDeleteFile.Visible = false;
            this.mnuDeleteFile.Click += new System.EventHandler(this.mnuDeleteFile_Click);
            // 
            // mnuRenameFile
            // 
            this.mnuRenameFile.Image = ((System.Drawing.Image)(resources.GetObject("mnuRenameFile.Image")));
            this.mnuRenameFile.Name = "mnuRenameFile";
            this.mnuRenameFile.Size = new System.Drawing.Size(187, 22);
            this.mnuRenameFile.Text = "&Rename";
            this.mnuRenameFile.Visible = false;
            this.mnuRenameFile.Click += new System.EventHandler(this.mnuRenameFile_Click);
            // 
            // FileExplorerTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.Controls.Add(this.splitContainer1);
            this.DoubleBuffered = true;
            this.Name = "FileExplorerTree";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.Size = new System.Drawing.Size(196, 338);
            this.Load += new System.EventHandler(this.FileExplorerTree_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.SummaryPanel.ResumeLayout(false);
            this.mnuFolderContext.ResumeLayout(false);
            this.mnuFileContext.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
