#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using TD.SandBar;
using TD.SandDock;

using Xceed.Zip;
using System.Collections.Generic;
#endregion

namespace Velrenor
{
	internal partial class IDE : System.Windows.Forms.Form
	{
		#region Designer Code
        /// <summary>
        /// Builds all controls with layout suspended; the closing ResumeLayout(false) calls avoid
        /// forcing an immediate layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ActiproSoftware.SyntaxEditor.Document document1 = new ActiproSoftware.SyntaxEditor.Document();
            ActiproSoftware.SyntaxEditor.Document document2 = new ActiproSoftware.SyntaxEditor.Document();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IDE));
            this.sandBarManager1 = new TD.SandBar.SandBarManager();
            this.leftSandBarDock = new TD.SandBar.ToolBarContainer();
            this.rightSandBarDock = new TD.SandBar.ToolBarContainer();
            this.bottomSandBarDock = new TD.SandBar.ToolBarContainer();
            this.topSandBarDock = new TD.SandBar.ToolBarContainer();
            this.tbEditor = new TD.SandBar.ToolBar();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.Toolbar_NewProgram = new TD.SandBar.ButtonItem();
            this.Toolbar_OpenExisting = new TD.SandBar.ButtonItem();
            this.Toolbar_Save = new TD.SandBar.ButtonItem();
            this.Toolbar_SaveAll = new TD.SandBar.ButtonItem();
            this.Toolbar_Print = new TD.SandBar.ButtonItem();
            this.Toolbar_Cut = new TD.SandBar.ButtonItem();
            this.Toolbar_Copy = new TD.SandBar.ButtonItem();
            this.Toolbar_Paste = new TD.SandBar.ButtonItem();
            this.cboSearch = new TD.SandBar.ComboBoxItem();
            this.Toolbar_Find = new TD.SandBar.ButtonItem();
            this.Toolbar_Replace = new TD.SandBar.ButtonItem();
            this.Toolbar_Undo = new TD.SandBar.DropDownMenuItem();
            this.Toolbar_Redo = new TD.SandBar.DropDownMenuItem();
            this.Toolbar_RunProgram = new TD.SandBar.ButtonItem();
            this.Toolbar_PauseProgram = new TD.SandBar.ButtonItem();
            this.Toolbar_StopProgram = new TD.SandBar.ButtonItem();
            this.Toolbar_StepInto = new TD.SandBar.ButtonItem();
            this.Toolbar_StepOver = new TD.SandBar.ButtonItem();
            this.Toolbar_StepOut = new TD.SandBar.ButtonItem();
            this.Toolbar_Comment = new TD.SandBar.ButtonItem();
            this.Toolbar_Uncomment = new TD.SandBar.ButtonItem();
            this.Toolbar_DecreaseIndent = new TD.SandBar.ButtonItem();
            this.Toolbar_IncreaseIndent = new TD.SandBar.ButtonItem();
            this.Toolbar_ToggleBookmark = new TD.SandBar.ButtonItem();
            this.Toolbar_NextBookmark = new TD.SandBar.ButtonItem();
            this.Toolbar_PreviousBookmark = new TD.SandBar.ButtonItem();
            this.Toolbar_ClearAllBookmarks = new TD.SandBar.ButtonItem();
            this.mnuTop = new TD.SandBar.MenuBar();
            this.FileMenu = new TD.SandBar.MenuBarItem();
            this.FileMenu_New = new TD.SandBar.MenuButtonItem();
            this.FileMenu_Open = new TD.SandBar.MenuButtonItem();
            this.FileMenu_RunProgram = new TD.SandBar.MenuButtonItem();
            this.FileMenu_CreatePackage = new TD.SandBar.MenuButtonItem();
            this.FileMenu_Save = new TD.SandBar.MenuButtonItem();
            this.FileMenu_SaveAs = new TD.SandBar.MenuButtonItem();
            this.FileMenu_SaveAll = new TD.SandBar.MenuButtonItem();
            this.FileMenu_Recent = new TD.SandBar.MenuButtonItem();
            this.FileMenu_Recent_Placeholder = new TD.SandBar.MenuButtonItem();
            this.FileMenu_Close = new TD.SandBar.MenuButtonItem();
            this.FileMenu_Print = new TD.SandBar.MenuButtonItem();
            this.FileMenu_Exit = new TD.SandBar.MenuButtonItem();
            this.EditMenu = new TD.SandBar.MenuBarItem();
            this.EditMenu_Cut = new TD.SandBar.MenuButtonItem();
            this.EditMenu_Copy = new TD.SandBar.MenuButtonItem();
            this.EditMenu_Paste = new TD.SandBar.MenuButtonItem();
            this.EditMenu_Undo = new TD.SandBar.MenuButtonItem();
            this.EditMenu_Redo = new TD.SandBar.MenuButtonItem();
            this.EditMenu_SelectAll = new TD.SandBar.MenuButtonItem();
            this.EditMenu_Find = new TD.SandBar.MenuButtonItem();
            this.EditMenu_Replace = new TD.SandBar.MenuButtonItem();
            this.CodeMenu = new TD.SandBar.MenuBarItem();
            this.CodeMenu_Run = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_Compile = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_RunWithoutDebugger = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_Stop = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_StepIn = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_StepOver = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_StepOut = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_Comment = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_Uncomment = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_Unindent = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_Indent = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_ToggleBookmark = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_NextBookmark = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_PreviousBookmark = new TD.SandBar.MenuButtonItem();
            this.CodeMenu_ClearBookmarks = new TD.SandBar.MenuButtonItem();
            this.ViewMenu = new TD.SandBar.MenuBarItem();
            this.mnuViewAdvanced = new TD.SandBar.MenuButtonItem();
            this.ViewMenu_Messages = new TD.SandBar.MenuButtonItem();
            this.ViewMenu_Files = new TD.SandBar.MenuButtonItem();
            this.ViewMenu_Images = new TD.SandBar.MenuButtonItem();
            this.ViewMenu_Debug = new TD.SandBar.MenuButtonItem();
            this.ViewMenu_ProgramExplorer = new TD.SandBar.MenuButtonItem();
            this.ViewMenu_ObjectBrowser = new TD.SandBar.MenuButtonItem();
            this.ViewMenu_Notes = new TD.SandBar.MenuButtonItem();
            this.WindowMenu = new TD.SandBar.MenuBarItem();
            this.WindowMenu_CloseAll = new TD.SandBar.MenuButtonItem();
            this.HelpMenu = new TD.SandBar.MenuBarItem();
            this.HelpMenu_Tutorial = new TD.SandBar.MenuButtonItem();
            this.HelpMenu_UserGuide = new TD.SandBar.MenuButtonItem();
            this.HelpMenu_CHMHelp = new TD.SandBar.MenuButtonItem();
            this.HelpMenuWebsite = new TD.SandBar.MenuButtonItem();
            this.HelpMenuSupport = new TD.SandBar.MenuButtonItem();
            this.HelpMenuAbout = new TD.SandBar.MenuButtonItem();
            this.mnuHelpRegister = new TD.SandBar.MenuButtonItem();
            this.mnuHelpRemoveRegistration = new TD.SandBar.MenuButtonItem();
            this.Toolbar = new System.Windows.Forms.ImageList(this.components);
            this.mnuSoundContext = new System.Windows.Forms.ContextMenu();
            this.ContextMenu_PlaySound = new System.Windows.Forms.MenuItem();
            this.ContextMenu_CopySoundName = new System.Windows.Forms.MenuItem();
            this.mnuSourceContext = new System.Windows.Forms.ContextMenu();
            this.ContextMenu_OpenSource = new System.Windows.Forms.MenuItem();
            this.mnuPictureContext = new System.Windows.Forms.ContextMenu();
            this.ContextMenu_OpenImage = new System.Windows.Forms.MenuItem();
            this.toolBar2 = new TD.SandBar.ToolBar();
            this.buttonItem3 = new TD.SandBar.ButtonItem();
            this.mnuTabContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeAllOtherDocumentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openContainingFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DocumentManager = new TD.SandDock.DocumentContainer();
            this.dockingManager = new TD.SandDock.SandDockManager();
            this.bottomDockContainer = new TD.SandDock.DockContainer();
            this.dctOutput = new TD.SandDock.DockableWindow();
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtMessages = new System.Windows.Forms.RichTextBox();
            this.tbMessages = new TD.SandBar.ToolBar();
            this.tbClearMessages = new TD.SandBar.ButtonItem();
            this.buttonItem1 = new TD.SandBar.ButtonItem();
            this.dctErrors = new TD.SandDock.DockableWindow();
            this.pnlErrors = new Velrenor.Controls.ErrorPanel();
            this.Toolwindow_Debug = new TD.SandDock.DockableWindow();
            this.View_Locals = new Velrenor.Controls.TreeListView();
            this.imlDataTypes = new System.Windows.Forms.ImageList(this.components);
            this.treeListView1 = new Velrenor.Controls.TreeListView();
            this.Toolwindow_Notes = new TD.SandDock.DockableWindow();
            this.txtUserNotes = new System.Windows.Forms.RichTextBox();
            this.richTextBox2 = new System.Windows.Forms.RichTextBox();
            this.Toolwindow_References = new TD.SandDock.DockableWindow();
            this.View_References = new System.Windows.Forms.ListView();
            this.References_FileColumn = new System.Windows.Forms.ColumnHeader();
            this.References_LineColumn = new System.Windows.Forms.ColumnHeader();
            this.References_TextColumn = new System.Windows.Forms.ColumnHeader();
            this.Toolwindow_FindInFiles = new TD.SandDock.DockableWindow();
            this.lvwFindInFiles = new System.Windows.Forms.ListView();
            this.FindInFiles_FileColumn = new System.Windows.Forms.ColumnHeader();
            this.FindInFiles_LineColumn = new System.Windows.Forms.ColumnHeader();
            this.FindInFiles_TextColumn = new System.Windows.Forms.ColumnHeader();
            this.rightDockContainer = new TD.SandDock.DockContainer();
            this.Toolwindow_Files = new TD.SandDock.DockableWindow();
            this.tvwFiles = new Velrenor.Controls.FileExplorerTree();
            this.tbFileExplorer = new TD.SandBar.ToolBar();
            this.FileExplorer_RefreshButton = new TD.SandBar.ButtonItem();
            this.tbbOpenFolder = new TD.SandBar.ButtonItem();
            this.Toolwindow_ProgramExplorer = new TD.SandDock.DockableWindow();
            this.View_ProgramExplorer = new Velrenor.Controls.ProgramExplorerTree();
            this.tbProgramExplorer = new TD.SandBar.ToolBar();
            this.ProgramExplorer_RefreshButton = new TD.SandBar.ButtonItem();
            this.dockContainer1 = new TD.SandDock.DockContainer();
            this.dockableWindow1 = new TD.SandDock.DockableWindow();
            this.toolBar1 = new TD.SandBar.ToolBar();
            this.Messages_ClearButton = new TD.SandBar.ButtonItem();
            this.Messages_CopyButton = new TD.SandBar.ButtonItem();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.Toolwindow_Errors = new TD.SandDock.DockableWindow();
            this.errorPanel1 = new Velrenor.Controls.ErrorPanel();
            this.Toolwindow_ConvertCSharp = new TD.SandDock.DockableWindow();
            this.syntaxEditor1 = new ActiproSoftware.SyntaxEditor.SyntaxEditor();
            this.Toolwindow_ConvertVB = new TD.SandDock.DockableWindow();
            this.syntaxEditor2 = new ActiproSoftware.SyntaxEditor.SyntaxEditor();
            this.mnuOtherTabContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.TabAlternate_Close = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelpRegisterNow = new TD.SandBar.MenuButtonItem();
            this.topSandBarDock.SuspendLayout();
            this.mnuTabContext.SuspendLayout();
            this.bottomDockContainer.SuspendLayout();
            this.dctOutput.SuspendLayout();
            this.panel1.SuspendLayout();
            this.dctErrors.SuspendLayout();
            this.Toolwindow_Debug.SuspendLayout();
            this.Toolwindow_Notes.SuspendLayout();
            this.Toolwindow_References.SuspendLayout();
            this.Toolwindow_FindInFiles.SuspendLayout();
            this.rightDockContainer.SuspendLayout();
            this.Toolwindow_Files.SuspendLayout();
            this.Toolwindow_ProgramExplorer.SuspendLayout();
            this.dockableWindow1.SuspendLayout();
            this.Toolwindow_Errors.SuspendLayout();
            this.Toolwindow_ConvertCSharp.SuspendLayout();
            this.Toolwindow_ConvertVB.SuspendLayout();
            this.mnuOtherTabContext.SuspendLayout();
            this.SuspendLayout();
            // 
            // sandBarManager1
            // 
            this.sandBarManager1.OwnerForm = this;
            this.sandBarManager1.Renderer = new TD.SandBar.WhidbeyRenderer();
            // 
            // leftSandBarDock
            // 
            resources.ApplyResources(this.leftSandBarDock, "leftSandBarDock");
            this.leftSandBarDock.Guid = new System.Guid("fd52b145-83fd-4e90-9107-446b6db2bcd1");
            this.leftSandBarDock.Manager = this.sandBarManager1;
            this.leftSandBarDock.Name = "leftSandBarDock";
            // 
            // rightSandBarDock
            // 
            resources.ApplyResources(this.rightSandBarDock, "rightSandBarDock");
            this.rightSandBarDock.Guid = new System.Guid("994cca64-fe34-4c46-a28c-4346b0604371");
            this.rightSandBarDock.Manager = this.sandBarManager1;
            this.rightSandBarDock.Name = "rightSandBarDock";
            // 
            // bottomSandBarDock
            // 
            resources.ApplyResources(this.bottomSandBarDock, "bottomSandBarDock");
            this.bottomSandBarDock.Guid = new System.Guid("761238a5-e065-4889-8f8d-705f4e0d6210");
            this.bottomSandBarDock.Manager = this.sandBarManager1;
            this.bottomSandBarDock.Name = "bottomSandBarDock";
            // 
            // topSandBarDock
            // 
            this.topSandBarDock.Controls.Add(this.tbEditor);
            this.topSandBarDock.Controls.Add(this.mnuTop);
            resources.ApplyResources(this.topSandBarDock, "topSandBarDock");
            this.topSandBarDock.Guid = new System.Guid("d4e73887-caa7-46b1-bc6d-81f7b5a6cd47");
            this.topSandBarDock.Manager = this.sandBarManager1;
            this.topSandBarDock.Name = "topSandBarDock";
            // 
            // tbEditor
            // 
            this.tbEditor.AddRemoveButtonsVisible = false;
            this.tbEditor.Closable = false;
            this.tbEditor.DockLine = 1;
            this.tbEditor.DrawActionsButton = false;
            resources.ApplyResources(this.tbEditor, "tbEditor");
            this.tbEditor.Guid = new System.Guid("e03782e3-bc8f-4e3e-bad7-4ba317e8d934");
            this.tbEditor.ImageList = this.imageList;
            this.tbEditor.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.Toolbar_NewProgram,
            this.Toolbar_OpenExisting,
            this.Toolbar_Save,
            this.Toolbar_SaveAll,
            this.Toolbar_Print,
            this.Toolbar_Cut,
            this.Toolbar_Copy,
            this.Toolbar_Paste,
            this.cboSearch,
            this.Toolbar_Find,
            this.Toolbar_Replace,
            this.Toolbar_Undo,
            this.Toolbar_Redo,
            this.Toolbar_RunProgram,
            this.Toolbar_PauseProgram,
            this.Toolbar_StopProgram,
            this.Toolbar_StepInto,
            this.Toolbar_StepOver,
            this.Toolbar_StepOut,
            this.Toolbar_Comment,
            this.Toolbar_Uncomment,
            this.Toolbar_DecreaseIndent,
            this.Toolbar_IncreaseIndent,
            this.Toolbar_ToggleBookmark,
            this.Toolbar_NextBookmark,
            this.Toolbar_PreviousBookmark,
            this.Toolbar_ClearAllBookmarks});
            this.tbEditor.Name = "tbEditor";
            this.tbEditor.Renderer = new TD.SandBar.WhidbeyRenderer();
            this.tbEditor.Resizable = false;
            this.tbEditor.Tag = "Undo";
            this.tbEditor.Tearable = false;
            this.tbEditor.ButtonClick += new TD.SandBar.ToolBar.ButtonClickEventHandler(this.tbEditor_ButtonClick);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "");
            this.imageList.Images.SetKeyName(3, "");
            this.imageList.Images.SetKeyName(4, "");
            this.imageList.Images.SetKeyName(5, "");
            this.imageList.Images.SetKeyName(6, "");
            this.imageList.Images.SetKeyName(7, "");
            this.imageList.Images.SetKeyName(8, "");
            this.imageList.Images.SetKeyName(9, "");
            this.imageList.Images.SetKeyName(10, "");
            this.imageList.Images.SetKeyName(11, "");
            this.imageList.Images.SetKeyName(12, "");
            this.imageList.Images.SetKeyName(13, "");
            this.imageList.Images.SetKeyName(14, "");
            this.imageList.Images.SetKeyName(15, "");
            this.imageList.Images.SetKeyName(16, "");
            this.imageList.Images.SetKeyName(17, "");
            this.imageList.Images.SetKeyName(18, "");
            this.imageList.Images.SetKeyName(19, "");
            this.imageList.Images.SetKeyName(20, "");
            this.imageList.Images.SetKeyName(21, "");
            this.imageList.Images.SetKeyName(22, "");
            this.imageList.Images.SetKeyName(23, "");
            this.imageList.Images.SetKeyName(24, "");
            this.imageList.Images.SetKeyName(25, "");
            this.imageList.Images.SetKeyName(26, "");
            this.imageList.Images.SetKeyName(27, "");
            this.imageList.Images.SetKeyName(28, "");
            this.imageList.Images.SetKeyName(29, "");
            this.imageList.Images.SetKeyName(30, "");
            this.imageList.Images.SetKeyName(31, "");
            this.imageList.Images.SetKeyName(32, "290.ico");
            this.imageList.Images.SetKeyName(33, "PauseHS.png");
            this.imageList.Images.SetKeyName(34, "PlayHS.png");
            this.imageList.Images.SetKeyName(35, "StopHS.png");
            this.imageList.Images.SetKeyName(36, "PublishToWebHS.png");
            this.imageList.Images.SetKeyName(37, "SearchWebHS.png");
            this.imageList.Images.SetKeyName(38, "Web.png");
            this.imageList.Images.SetKeyName(39, "101_224.ico");
            // 
            // Toolbar_NewProgram
            // 
            this.Toolbar_NewProgram.ImageIndex = 0;
            this.Toolbar_NewProgram.Tag = "NewFile";
            resources.ApplyResources(this.Toolbar_NewProgram, "Toolbar_NewProgram");
            this.Toolbar_NewProgram.Activate += new System.EventHandler(this.Toolbar_NewProgram_Activate);
            // 
            // Toolbar_OpenExisting
            // 
            this.Toolbar_OpenExisting.ImageIndex = 1;
            this.Toolbar_OpenExisting.Tag = "OpenFile";
            resources.ApplyResources(this.Toolbar_OpenExisting, "Toolbar_OpenExisting");
            this.Toolbar_OpenExisting.Activate += new System.EventHandler(this.Toolbar_OpenExisting_Activate);
            // 
            // Toolbar_Save
            // 
            this.Toolbar_Save.ImageIndex = 2;
            this.Toolbar_Save.Tag = "SaveFile";
            resources.ApplyResources(this.Toolbar_Save, "Toolbar_Save");
            this.Toolbar_Save.Activate += new System.EventHandler(this.Toolbar_Save_Activate);
            // 
            // Toolbar_SaveAll
            // 
            this.Toolbar_SaveAll.ImageIndex = 27;
            this.Toolbar_SaveAll.Tag = "SaveAll";
            resources.ApplyResources(this.Toolbar_SaveAll, "Toolbar_SaveAll");
            this.Toolbar_SaveAll.Activate += new System.EventHandler(this.Toolbar_SaveAll_Activate);
            // 
            // Toolbar_Print
            // 
            this.Toolbar_Print.ImageIndex = 3;
            this.Toolbar_Print.Tag = "PrintFile";
            resources.ApplyResources(this.Toolbar_Print, "Toolbar_Print");
            this.Toolbar_Print.Activate += new System.EventHandler(this.Toolbar_Print_Activate);
            // 
            // Toolbar_Cut
            // 
            this.Toolbar_Cut.BeginGroup = true;
            this.Toolbar_Cut.ImageIndex = 5;
            this.Toolbar_Cut.Tag = "Cut";
            resources.ApplyResources(this.Toolbar_Cut, "Toolbar_Cut");
            this.Toolbar_Cut.Activate += new System.EventHandler(this.Toolbar_Cut_Activate);
            // 
            // Toolbar_Copy
            // 
            this.Toolbar_Copy.ImageIndex = 6;
            this.Toolbar_Copy.Tag = "Copy";
            resources.ApplyResources(this.Toolbar_Copy, "Toolbar_Copy");
            this.Toolbar_Copy.Activate += new System.EventHandler(this.Toolbar_Copy_Activate);
            // 
            // Toolbar_Paste
            // 
            this.Toolbar_Paste.ImageIndex = 7;
            this.Toolbar_Paste.Tag = "Paste";
            resources.ApplyResources(this.Toolbar_Paste, "Toolbar_Paste");
            this.Toolbar_Paste.Activate += new System.EventHandler(this.Toolbar_Paste_Activate);
            // 
            // cboSearch
            // 
            this.cboSearch.BeginGroup = true;
            this.cboSearch.ControlHeight = 21;
            this.cboSearch.MinimumControlWidth = 150;
            this.cboSearch.Tag = "Search";
            this.cboSearch.Visible = false;
            // 
            // Toolbar_Find
            // 
            this.Toolbar_Find.ImageIndex = 11;
            this.Toolbar_Find.Tag = "Find";
            resources.ApplyResources(this.Toolbar_Find, "Toolbar_Find");
            this.Toolbar_Find.Activate += new System.EventHandler(this.Toolbar_Find_Activate);
            // 
            // Toolbar_Replace
            // 
            this.Toolbar_Replace.ImageIndex = 12;
            this.Toolbar_Replace.Tag = "Replace";
            resources.ApplyResources(this.Toolbar_Replace, "Toolbar_Replace");
            this.Toolbar_Replace.Activate += new System.EventHandler(this.Toolbar_Replace_Activate);
            // 
            // Toolbar_Undo
            // 
            this.Toolbar_Undo.BeginGroup = true;
            this.Toolbar_Undo.Enabled = false;
            this.Toolbar_Undo.ImageIndex = 9;
            resources.ApplyResources(this.Toolbar_Undo, "Toolbar_Undo");
            this.Toolbar_Undo.Activate += new System.EventHandler(this.Toolbar_Undo_Activate);
            this.Toolbar_Undo.BeforePopup += new TD.SandBar.MenuItemBase.BeforePopupEventHandler(this.Toolbar_Undo_BeforePopup);
            // 
            // Toolbar_Redo
            // 
            this.Toolbar_Redo.Enabled = false;
            this.Toolbar_Redo.ImageIndex = 10;
            this.Toolbar_Redo.Tag = "Redo";
            resources.ApplyResources(this.Toolbar_Redo, "Toolbar_Redo");
            this.Toolbar_Redo.Activate += new System.EventHandler(this.Toolbar_Redo_Activate);
            this.Toolbar_Redo.BeforePopup += new TD.SandBar.MenuItemBase.BeforePopupEventHandler(this.Toolbar_Redo_BeforePopup);
            // 
            // Toolbar_RunProgram
            // 
            this.Toolbar_RunProgram.BeginGroup = true;
            this.Toolbar_RunProgram.Enabled = false;
            this.Toolbar_RunProgram.ImageIndex = 34;
            this.Toolbar_RunProgram.Tag = "Run";
            resources.ApplyResources(this.Toolbar_RunProgram, "Toolbar_RunProgram");
            this.Toolbar_RunProgram.Activate += new System.EventHandler(this.Toolbar_RunProgram_Activate);
            // 
            // Toolbar_PauseProgram
            // 
            this.Toolbar_PauseProgram.Enabled = false;
            this.Toolbar_PauseProgram.ImageIndex = 33;
            this.Toolbar_PauseProgram.Tag = "Pause";
            resources.ApplyResources(this.Toolbar_PauseProgram, "Toolbar_PauseProgram");
            this.Toolbar_PauseProgram.Activate += new System.EventHandler(this.Toolbar_PauseProgram_Activate);
            // 
            // Toolbar_StopProgram
            // 
            this.Toolbar_StopProgram.Enabled = false;
            this.Toolbar_StopProgram.ImageIndex = 35;
            this.Toolbar_StopProgram.Tag = "Stop";
            resources.ApplyResources(this.Toolbar_StopProgram, "Toolbar_StopProgram");
            this.Toolbar_StopProgram.Activate += new System.EventHandler(this.Toolbar_StopProgram_Activate);
            // 
            // Toolbar_StepInto
            // 
            this.Toolbar_StepInto.Enabled = false;
            this.Toolbar_StepInto.ImageIndex = 28;
            this.Toolbar_StepInto.Tag = "StepIn";
            resources.ApplyResources(this.Toolbar_StepInto, "Toolbar_StepInto");
            this.Toolbar_StepInto.Activate += new System.EventHandler(this.Toolbar_StepInto_Activate);
            // 
            // Toolbar_StepOver
            // 
            this.Toolbar_StepOver.Enabled = false;
            this.Toolbar_StepOver.ImageIndex = 30;
            this.Toolbar_StepOver.Tag = "StepOver";
            resources.ApplyResources(this.Toolbar_StepOver, "Toolbar_StepOver");
            this.Toolbar_StepOver.Activate += new System.EventHandler(this.Toolbar_StepOver_Activate);
            // 
            // Toolbar_StepOut
            // 
            this.Toolbar_StepOut.Enabled = false;
            this.Toolbar_StepOut.ImageIndex = 29;
            this.Toolbar_StepOut.Tag = "StepOut";
            resources.ApplyResources(this.Toolbar_StepOut, "Toolbar_StepOut");
            this.Toolbar_StepOut.Activate += new System.EventHandler(this.Toolbar_StepOut_Activate);
            // 
            // Toolbar_Comment
            // 
            this.Toolbar_Comment.BeginGroup = true;
            this.Toolbar_Comment.ImageIndex = 15;
            this.Toolbar_Comment.Tag = "CommentLines";
            resources.ApplyResources(this.Toolbar_Comment, "Toolbar_Comment");
            this.Toolbar_Comment.Activate += new System.EventHandler(this.Toolbar_Comment_Activate);
            // 
            // Toolbar_Uncomment
            // 
            this.Toolbar_Uncomment.ImageIndex = 16;
            this.Toolbar_Uncomment.Tag = "UncommentLines";
            resources.ApplyResources(this.Toolbar_Uncomment, "Toolbar_Uncomment");
            this.Toolbar_Uncomment.Activate += new System.EventHandler(this.Toolbar_Uncomment_Activate);
            // 
            // Toolbar_DecreaseIndent
            // 
            this.Toolbar_DecreaseIndent.BeginGroup = true;
            this.Toolbar_DecreaseIndent.ImageIndex = 13;
            this.Toolbar_DecreaseIndent.Tag = "DecreaseIndent";
            resources.ApplyResources(this.Toolbar_DecreaseIndent, "Toolbar_DecreaseIndent");
            this.Toolbar_DecreaseIndent.Activate += new System.EventHandler(this.Toolbar_DecreaseIndent_Activate);
            // 
            // Toolbar_IncreaseIndent
            // 
            this.Toolbar_IncreaseIndent.ImageIndex = 14;
            this.Toolbar_IncreaseIndent.Tag = "IncreaseIndent";
            resources.ApplyResources(this.Toolbar_IncreaseIndent, "Toolbar_IncreaseIndent");
            this.Toolbar_IncreaseIndent.Activate += new System.EventHandler(this.Toolbar_IncreaseIndent_Activate);
            // 
            // Toolbar_ToggleBookmark
            // 
            this.Toolbar_ToggleBookmark.BeginGroup = true;
            this.Toolbar_ToggleBookmark.ImageIndex = 17;
            this.Toolbar_ToggleBookmark.Tag = "ToggleBookmark";
            resources.ApplyResources(this.Toolbar_ToggleBookmark, "Toolbar_ToggleBookmark");
            this.Toolbar_ToggleBookmark.Activate += new System.EventHandler(this.Toolbar_ToggleBookmark_Activate);
            // 
            // Toolbar_NextBookmark
            // 
            this.Toolbar_NextBookmark.ImageIndex = 20;
            this.Toolbar_NextBookmark.Tag = "NextBookmark";
            resources.ApplyResources(this.Toolbar_NextBookmark, "Toolbar_NextBookmark");
            this.Toolbar_NextBookmark.Activate += new System.EventHandler(this.Toolbar_NextBookmark_Activate);
            // 
            // Toolbar_PreviousBookmark
            // 
            this.Toolbar_PreviousBookmark.ImageIndex = 19;
            this.Toolbar_PreviousBookmark.Tag = "PreviousBookmark";
            resources.ApplyResources(this.Toolbar_PreviousBookmark, "Toolbar_PreviousBookmark");
            this.Toolbar_PreviousBookmark.Activate += new System.EventHandler(this.Toolbar_PreviousBookmark_Activate);
            // 
            // Toolbar_ClearAllBookmarks
            // 
            this.Toolbar_ClearAllBookmarks.ImageIndex = 21;
            this.Toolbar_ClearAllBookmarks.Tag = "ClearBookmarks";
            resources.ApplyResources(this.Toolbar_ClearAllBookmarks, "Toolbar_ClearAllBookmarks");
            this.Toolbar_ClearAllBookmarks.Activate += new System.EventHandler(this.Toolbar_ClearAllBookmarks_Activate);
            // 
            // mnuTop
            // 
            resources.ApplyResources(this.mnuTop, "mnuTop");
            this.mnuTop.Guid = new System.Guid("4f4e97a0-3822-4aac-a012-448cf88faa9c");
            this.mnuTop.ImageList = this.imageList;
            this.mnuTop.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.FileMenu,
            this.EditMenu,
            this.CodeMenu,
            this.ViewMenu,
            this.WindowMenu,
            this.HelpMenu});
            this.mnuTop.Movable = false;
            this.mnuTop.Name = "mnuTop";
            this.mnuTop.OwnerForm = this;
            this.mnuTop.Renderer = new TD.SandBar.WhidbeyRenderer();
            this.mnuTop.Tearable = false;
            this.mnuTop.ButtonClick += new TD.SandBar.ToolBar.ButtonClickEventHandler(this.mnuTop_ButtonClick);
            // 
            // FileMenu
            // 
            this.FileMenu.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.FileMenu_New,
            this.FileMenu_Open,
            this.FileMenu_RunProgram,
            this.FileMenu_CreatePackage,
            this.FileMenu_Save,
            this.FileMenu_SaveAs,
            this.FileMenu_SaveAll,
            this.FileMenu_Recent,
            this.FileMenu_Close,
            this.FileMenu_Print,
            this.FileMenu_Exit});
            resources.ApplyResources(this.FileMenu, "FileMenu");
            this.FileMenu.BeforePopup += new TD.SandBar.MenuItemBase.BeforePopupEventHandler(this.FileMenu__BeforePopup);
            // 
            // FileMenu_New
            // 
            this.FileMenu_New.Image = ((global::System.Drawing.Image)(resources.GetObject("FileMenu_New.Image")));
            resources.ApplyResources(this.FileMenu_New, "FileMenu_New");
            this.FileMenu_New.Activate += new System.EventHandler(this.FileMenu_New_Activate);
            // 
            // FileMenu_Open
            // 
            this.FileMenu_Open.ImageIndex = 1;
            resources.ApplyResources(this.FileMenu_Open, "FileMenu_Open");
            this.FileMenu_Open.Activate += new System.EventHandler(this.FileMenu_Open_Activate);
            // 
            // FileMenu_RunProgram
            // 
            this.FileMenu_RunProgram.ImageIndex = 34;
            resources.ApplyResources(this.FileMenu_RunProgram, "FileMenu_RunProgram");
            this.FileMenu_RunProgram.Visible = false;
            this.FileMenu_RunProgram.Activate += new System.EventHandler(this.FileMenu_RunProgram_Activate);
            // 
            // FileMenu_CreatePackage
            // 
            this.FileMenu_CreatePackage.Icon = ((global::System.Drawing.Icon)(resources.GetObject("FileMenu_CreatePackage.Icon")));
            resources.ApplyResources(this.FileMenu_CreatePackage, "FileMenu_CreatePackage");
            this.FileMenu_CreatePackage.Activate += new System.EventHandler(this.FileMenu_CreatePackage_Activate);
            // 
            // FileMenu_Save
            // 
            this.FileMenu_Save.BeginGroup = true;
            this.FileMenu_Save.ImageIndex = 2;
            resources.ApplyResources(this.FileMenu_Save, "FileMenu_Save");
            this.FileMenu_Save.Activate += new System.EventHandler(this.FileMenu_Save_Activate);
            // 
            // FileMenu_SaveAs
            // 
            resources.ApplyResources(this.FileMenu_SaveAs, "FileMenu_SaveAs");
            this.FileMenu_SaveAs.Activate += new System.EventHandler(this.FileMenu_SaveAs_Activate);
            // 
            // FileMenu_SaveAll
            // 
            this.FileMenu_SaveAll.ImageIndex = 27;
            resources.ApplyResources(this.FileMenu_SaveAll, "FileMenu_SaveAll");
            this.FileMenu_SaveAll.Activate += new System.EventHandler(this.FileMenu_SaveAll_Activate);
            // 
            // FileMenu_Recent
            // 
            this.FileMenu_Recent.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.FileMenu_Recent_Placeholder});
            resources.ApplyResources(this.FileMenu_Recent, "FileMenu_Recent");
            this.FileMenu_Recent.Activate += new System.EventHandler(this.FileMenu_Recent_Activate);
            this.FileMenu_Recent.BeforePopup += new TD.SandBar.MenuItemBase.BeforePopupEventHandler(this.FileMenu_Recent_BeforePopup);
            // 
            // FileMenu_Recent_Placeholder
            // 
            resources.ApplyResources(this.FileMenu_Recent_Placeholder, "FileMenu_Recent_Placeholder");
            // 
            // FileMenu_Close
            // 
            this.FileMenu_Close.BeginGroup = true;
            this.FileMenu_Close.Icon = ((global::System.Drawing.Icon)(resources.GetObject("FileMenu_Close.Icon")));
            resources.ApplyResources(this.FileMenu_Close, "FileMenu_Close");
            this.FileMenu_Close.Activate += new System.EventHandler(this.FileMenu_Close_Activate);
            // 
            // FileMenu_Print
            // 
            this.FileMenu_Print.BeginGroup = true;
            this.FileMenu_Print.ImageIndex = 3;
            resources.ApplyResources(this.FileMenu_Print, "FileMenu_Print");
            this.FileMenu_Print.Activate += new System.EventHandler(this.FileMenu_Print_Activate);
            // 
            // FileMenu_Exit
            // 
            this.FileMenu_Exit.Image = ((global::System.Drawing.Image)(resources.GetObject("FileMenu_Exit.Image")));
            resources.ApplyResources(this.FileMenu_Exit, "FileMenu_Exit");
            this.FileMenu_Exit.Activate += new System.EventHandler(this.FileMenu_Exit_Activate);
            // 
            // EditMenu
            // 
            this.EditMenu.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.EditMenu_Cut,
            this.EditMenu_Copy,
            this.EditMenu_Paste,
            this.EditMenu_Undo,
            this.EditMenu_Redo,
            this.EditMenu_SelectAll,
            this.EditMenu_Find,
            this.EditMenu_Replace});
            resources.ApplyResources(this.EditMenu, "EditMenu");
            this.EditMenu.BeforePopup += new TD.SandBar.MenuItemBase.BeforePopupEventHandler(this.EditMenu__BeforePopup);
            // 
            // EditMenu_Cut
            // 
            this.EditMenu_Cut.ImageIndex = 5;
            resources.ApplyResources(this.EditMenu_Cut, "EditMenu_Cut");
            this.EditMenu_Cut.Activate += new System.EventHandler(this.EditMenu_Cut_Activate);
            // 
            // EditMenu_Copy
            // 
            this.EditMenu_Copy.ImageIndex = 6;
            resources.ApplyResources(this.EditMenu_Copy, "EditMenu_Copy");
            this.EditMenu_Copy.Activate += new System.EventHandler(this.EditMenu_Copy_Activate);
            // 
            // EditMenu_Paste
            // 
            this.EditMenu_Paste.ImageIndex = 7;
            resources.ApplyResources(this.EditMenu_Paste, "EditMenu_Paste");
            this.EditMenu_Paste.Activate += new System.EventHandler(this.EditMenu_Paste_Activate);
            // 
            // EditMenu_Undo
            // 
            this.EditMenu_Undo.BeginGroup = true;
            this.EditMenu_Undo.ImageIndex = 9;
            resources.ApplyResources(this.EditMenu_Undo, "EditMenu_Undo");
            this.EditMenu_Undo.Activate += new System.EventHandler(this.EditMenu_Undo_Activate);
            // 
            // EditMenu_Redo
            // 
            this.EditMenu_Redo.ImageIndex = 10;
            resources.ApplyResources(this.EditMenu_Redo, "EditMenu_Redo");
            this.EditMenu_Redo.Activate += new System.EventHandler(this.EditMenu_Redo_Activate);
            // 
            // EditMenu_SelectAll
            // 
            this.EditMenu_SelectAll.BeginGroup = true;
            resources.ApplyResources(this.EditMenu_SelectAll, "EditMenu_SelectAll");
            this.EditMenu_SelectAll.Activate += new System.EventHandler(this.EditMenu_SelectAll_Activate);
            // 
            // EditMenu_Find
            // 
            this.EditMenu_Find.ImageIndex = 11;
            resources.ApplyResources(this.EditMenu_Find, "EditMenu_Find");
            this.EditMenu_Find.Activate += new System.EventHandler(this.EditMenu_Find_Activate);
            // 
            // EditMenu_Replace
            // 
            this.EditMenu_Replace.ImageIndex = 12;
            resources.ApplyResources(this.EditMenu_Replace, "EditMenu_Replace");
            this.EditMenu_Replace.Activate += new System.EventHandler(this.EditMenu_Replace_Activate);
            // 
            // CodeMenu
            // 
            this.CodeMenu.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.CodeMenu_Run,
            this.CodeMenu_Compile,
            this.CodeMenu_RunWithoutDebugger,
            this.CodeMenu_Stop,
            this.CodeMenu_StepIn,
            this.CodeMenu_StepOver,
            this.CodeMenu_StepOut,
            this.CodeMenu_Comment,
            this.CodeMenu_Uncomment,
            this.CodeMenu_Unindent,
            this.CodeMenu_Indent,
            this.CodeMenu_ToggleBookmark,
            this.CodeMenu_NextBookmark,
            this.CodeMenu_PreviousBookmark,
            this.CodeMenu_ClearBookmarks});
            resources.ApplyResources(this.CodeMenu, "CodeMenu");
            // 
            // CodeMenu_Run
            // 
            this.CodeMenu_Run.ImageIndex = 34;
            resources.ApplyResources(this.CodeMenu_Run, "CodeMenu_Run");
            this.CodeMenu_Run.Activate += new System.EventHandler(this.CodeMenu_Run_Activate);
            // 
            // CodeMenu_Compile
            // 
            resources.ApplyResources(this.CodeMenu_Compile, "CodeMenu_Compile");
            this.CodeMenu_Compile.Visible = false;
            this.CodeMenu_Compile.Activate += new System.EventHandler(this.CodeMenu_Compile_Activate);
            // 
            // CodeMenu_RunWithoutDebugger
            // 
            this.CodeMenu_RunWithoutDebugger.Visible = false;
            this.CodeMenu_RunWithoutDebugger.Activate += new System.EventHandler(this.mnuRunNoDebug_Activate);
            // 
            // CodeMenu_Stop
            // 
            this.CodeMenu_Stop.ImageIndex = 35;
            resources.ApplyResources(this.CodeMenu_Stop, "CodeMenu_Stop");
            this.CodeMenu_Stop.Visible = false;
            this.CodeMenu_Stop.Activate += new System.EventHandler(this.CodeMenu_Stop_Activate);
            // 
            // CodeMenu_StepIn
            // 
            this.CodeMenu_StepIn.BeginGroup = true;
            this.CodeMenu_StepIn.ImageIndex = 28;
            resources.ApplyResources(this.CodeMenu_StepIn, "CodeMenu_StepIn");
            this.CodeMenu_StepIn.Activate += new System.EventHandler(this.CodeMenu_StepIn_Activate);
            // 
            // CodeMenu_StepOver
            // 
            this.CodeMenu_StepOver.ImageIndex = 30;
            resources.ApplyResources(this.CodeMenu_StepOver, "CodeMenu_StepOver");
            this.CodeMenu_StepOver.Activate += new System.EventHandler(this.CodeMenu_StepOver_Activate);
            // 
            // CodeMenu_StepOut
            // 
            this.CodeMenu_StepOut.ImageIndex = 29;
            resources.ApplyResources(this.CodeMenu_StepOut, "CodeMenu_StepOut");
            this.CodeMenu_StepOut.Activate += new System.EventHandler(this.CodeMenu_StepOut_Activate);
            // 
            // CodeMenu_Comment
            // 
            this.CodeMenu_Comment.BeginGroup = true;
            this.CodeMenu_Comment.ImageIndex = 15;
            resources.ApplyResources(this.CodeMenu_Comment, "CodeMenu_Comment");
            this.CodeMenu_Comment.Activate += new System.EventHandler(this.CodeMenu_Comment_Activate);
            // 
            // CodeMenu_Uncomment
            // 
            this.CodeMenu_Uncomment.ImageIndex = 16;
            resources.ApplyResources(this.CodeMenu_Uncomment, "CodeMenu_Uncomment");
            this.CodeMenu_Uncomment.Activate += new System.EventHandler(this.CodeMenu_Uncomment_Activate);
            // 
            // CodeMenu_Unindent
            // 
            this.CodeMenu_Unindent.BeginGroup = true;
            this.CodeMenu_Unindent.ImageIndex = 13;
            resources.ApplyResources(this.CodeMenu_Unindent, "CodeMenu_Unindent");
            this.CodeMenu_Unindent.Activate += new System.EventHandler(this.CodeMenu_Unindent_Activate);
            // 
            // CodeMenu_Indent
            // 
            this.CodeMenu_Indent.ImageIndex = 14;
            resources.ApplyResources(this.CodeMenu_Indent, "CodeMenu_Indent");
            this.CodeMenu_Indent.Activate += new System.EventHandler(this.CodeMenu_Indent_Activate);
            // 
            // CodeMenu_ToggleBookmark
            // 
            this.CodeMenu_ToggleBookmark.BeginGroup = true;
            this.CodeMenu_ToggleBookmark.ImageIndex = 17;
            resources.ApplyResources(this.CodeMenu_ToggleBookmark, "CodeMenu_ToggleBookmark");
            this.CodeMenu_ToggleBookmark.Activate += new System.EventHandler(this.CodeMenu_ToggleBookmark_Activate);
            // 
            // CodeMenu_NextBookmark
            // 
            this.CodeMenu_NextBookmark.ImageIndex = 20;
            resources.ApplyResources(this.CodeMenu_NextBookmark, "CodeMenu_NextBookmark");
            this.CodeMenu_NextBookmark.Activate += new System.EventHandler(this.CodeMenu_NextBookmark_Activate);
            // 
            // CodeMenu_PreviousBookmark
            // 
            this.CodeMenu_PreviousBookmark.ImageIndex = 19;
            resources.ApplyResources(this.CodeMenu_PreviousBookmark, "CodeMenu_PreviousBookmark");
            this.CodeMenu_PreviousBookmark.Activate += new System.EventHandler(this.mnuPreviousBookmark_Activate);
            // 
            // CodeMenu_ClearBookmarks
            // 
            this.CodeMenu_ClearBookmarks.ImageIndex = 21;
            resources.ApplyResources(this.CodeMenu_ClearBookmarks, "CodeMenu_ClearBookmarks");
            this.CodeMenu_ClearBookmarks.Activate += new System.EventHandler(this.mnuClearBookmarks_Activate);
            // 
            // ViewMenu
            // 
            this.ViewMenu.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.mnuViewAdvanced,
            this.ViewMenu_Messages,
            this.ViewMenu_Files,
            this.ViewMenu_Images,
            this.ViewMenu_Debug,
            this.ViewMenu_ProgramExplorer,
            this.ViewMenu_ObjectBrowser,
            this.ViewMenu_Notes});
            resources.ApplyResources(this.ViewMenu, "ViewMenu");
            // 
            // mnuViewAdvanced
            // 
            this.mnuViewAdvanced.Checked = true;
            resources.ApplyResources(this.mnuViewAdvanced, "mnuViewAdvanced");
            this.mnuViewAdvanced.Activate += new System.EventHandler(this.mnuViewAdvanced_Activate);
            // 
            // ViewMenu_Messages
            // 
            this.ViewMenu_Messages.BeginGroup = true;
            this.ViewMenu_Messages.Image = ((global::System.Drawing.Image)(resources.GetObject("ViewMenu_Messages.Image")));
            resources.ApplyResources(this.ViewMenu_Messages, "ViewMenu_Messages");
            this.ViewMenu_Messages.Activate += new System.EventHandler(this.ViewMenu_Messages_Activate);
            // 
            // ViewMenu_Files
            // 
            this.ViewMenu_Files.Image = ((global::System.Drawing.Image)(resources.GetObject("ViewMenu_Files.Image")));
            resources.ApplyResources(this.ViewMenu_Files, "ViewMenu_Files");
            this.ViewMenu_Files.Activate += new System.EventHandler(this.ViewMenu_Files_Activate);
            // 
            // ViewMenu_Images
            // 
            this.ViewMenu_Images.Image = ((global::System.Drawing.Image)(resources.GetObject("ViewMenu_Images.Image")));
            resources.ApplyResources(this.ViewMenu_Images, "ViewMenu_Images");
            this.ViewMenu_Images.Activate += new System.EventHandler(this.ViewMenu_Images_Activate);
            // 
            // ViewMenu_Debug
            // 
            this.ViewMenu_Debug.BeginGroup = true;
            this.ViewMenu_Debug.Image = ((global::System.Drawing.Image)(resources.GetObject("ViewMenu_Debug.Image")));
            resources.ApplyResources(this.ViewMenu_Debug, "ViewMenu_Debug");
            this.ViewMenu_Debug.Activate += new System.EventHandler(this.ViewMenu_Debug_Activate);
            // 
            // ViewMenu_ProgramExplorer
            // 
            this.ViewMenu_ProgramExplorer.Image = ((global::System.Drawing.Image)(resources.GetObject("ViewMenu_ProgramExplorer.Image")));
            resources.ApplyResources(this.ViewMenu_ProgramExplorer, "ViewMenu_ProgramExplorer");
            this.ViewMenu_ProgramExplorer.Activate += new System.EventHandler(this.ViewMenu_ProgramExplorer_Activate);
            // 
            // ViewMenu_ObjectBrowser
            // 
            this.ViewMenu_ObjectBrowser.Image = ((global::System.Drawing.Image)(resources.GetObject("ViewMenu_ObjectBrowser.Image")));
            resources.ApplyResources(this.ViewMenu_ObjectBrowser, "ViewMenu_ObjectBrowser");
            this.ViewMenu_ObjectBrowser.Activate += new System.EventHandler(this.ViewMenu_ObjectBrowser_Activate);
            // 
            // ViewMenu_Notes
            // 
            this.ViewMenu_Notes.Image = ((global::System.Drawing.Image)(resources.GetObject("ViewMenu_Notes.Image")));
            resources.ApplyResources(this.ViewMenu_Notes, "ViewMenu_Notes");
            this.ViewMenu_Notes.Activate += new System.EventHandler(this.ViewMenu_Notes_Activate);
            // 
            // WindowMenu
            // 
            this.WindowMenu.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.WindowMenu_CloseAll});
            this.WindowMenu.ShowIconsOnMdiWindowList = true;
            resources.ApplyResources(this.WindowMenu, "WindowMenu");
            // 
            // WindowMenu_CloseAll
            // 
            this.WindowMenu_CloseAll.Activate += new System.EventHandler(this.mnuWindowCloseAll_Activate);
            // 
            // HelpMenu
            // 
            this.HelpMenu.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.HelpMenu_Tutorial,
            this.HelpMenu_UserGuide,
            this.HelpMenu_CHMHelp,
            this.HelpMenuSupport,
            this.mnuHelpRegisterNow,
            this.mnuHelpRegister,
            this.HelpMenuWebsite,
            this.HelpMenuAbout,
            this.mnuHelpRemoveRegistration});
            resources.ApplyResources(this.HelpMenu, "HelpMenu");
            // 
            // HelpMenu_Tutorial
            // 
            this.HelpMenu_Tutorial.Image = ((global::System.Drawing.Image)(resources.GetObject("HelpMenu_Tutorial.Image")));
            resources.ApplyResources(this.HelpMenu_Tutorial, "HelpMenu_Tutorial");
            this.HelpMenu_Tutorial.Activate += new System.EventHandler(this.HelpMenu_Tutorial_Activate);
            // 
            // HelpMenu_UserGuide
            // 
            this.HelpMenu_UserGuide.Image = ((global::System.Drawing.Image)(resources.GetObject("HelpMenu_UserGuide.Image")));
            resources.ApplyResources(this.HelpMenu_UserGuide, "HelpMenu_UserGuide");
            this.HelpMenu_UserGuide.Activate += new System.EventHandler(this.HelpMenu_UserGuide_Activate);
            // 
            // HelpMenu_CHMHelp
            // 
            this.HelpMenu_CHMHelp.Image = ((global::System.Drawing.Image)(resources.GetObject("HelpMenu_UserGuide.Image")));
            resources.ApplyResources(this.HelpMenu_CHMHelp, "HelpMenu_CHMHelp");
            this.HelpMenu_CHMHelp.Activate += new System.EventHandler(this.HelpMenu_CHMHelp_Activate);
            // 
            // HelpMenuWebsite
            // 
            this.HelpMenuWebsite.Image = ((global::System.Drawing.Image)(resources.GetObject("HelpMenuWebsite.Image")));
            this.HelpMenuWebsite.ImageIndex = 40;
            resources.ApplyResources(this.HelpMenuWebsite, "HelpMenuWebsite");
            this.HelpMenuWebsite.Activate += new System.EventHandler(this.HelpMenuWebsite_Activate);
            // 
            // HelpMenuSupport
            // 
            this.HelpMenuSupport.Image = ((global::System.Drawing.Image)(resources.GetObject("HelpMenuSupport.Image")));
            resources.ApplyResources(this.HelpMenuSupport, "HelpMenuSupport");
            this.HelpMenuSupport.Activate += new System.EventHandler(this.HelpMenuSupport_Activate);
            // 
            // HelpMenuAbout
            // 
            this.HelpMenuAbout.Icon = ((global::System.Drawing.Icon)(resources.GetObject("HelpMenuAbout.Icon")));
            resources.ApplyResources(this.HelpMenuAbout, "HelpMenuAbout");
            this.HelpMenuAbout.Activate += new System.EventHandler(this.HelpMenuAbout_Activate);
            // 
            // mnuHelpRegister
            // 
            resources.ApplyResources(this.mnuHelpRegister, "mnuHelpRegister");
            this.mnuHelpRegister.Activate += new System.EventHandler(this.mnuHelpRegister_Activate);
            // 
            // mnuHelpRemoveRegistration
            // 
            resources.ApplyResources(this.mnuHelpRemoveRegistration, "mnuHelpRemoveRegistration");
            this.mnuHelpRemoveRegistration.Visible = false;
            this.mnuHelpRemoveRegistration.Activate += new System.EventHandler(this.mnuHelpRemoveRegistration_Activate);
            // 
            // Toolbar
            // 
            this.Toolbar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("Toolbar.ImageStream")));
            this.Toolbar.TransparentColor = System.Drawing.Color.Silver;
            this.Toolbar.Images.SetKeyName(0, "NewDocumentHS.png");
            this.Toolbar.Images.SetKeyName(1, "openfolderHS.png");
            this.Toolbar.Images.SetKeyName(2, "saveHS.png");
            this.Toolbar.Images.SetKeyName(3, "");
            this.Toolbar.Images.SetKeyName(4, "");
            this.Toolbar.Images.SetKeyName(5, "PasteHS.png");
            this.Toolbar.Images.SetKeyName(6, "FindHS.png");
            this.Toolbar.Images.SetKeyName(7, "");
            this.Toolbar.Images.SetKeyName(8, "");
            this.Toolbar.Images.SetKeyName(9, "");
            this.Toolbar.Images.SetKeyName(10, "");
            this.Toolbar.Images.SetKeyName(11, "");
            this.Toolbar.Images.SetKeyName(12, "");
            this.Toolbar.Images.SetKeyName(13, "");
            this.Toolbar.Images.SetKeyName(14, "");
            this.Toolbar.Images.SetKeyName(15, "");
            this.Toolbar.Images.SetKeyName(16, "");
            this.Toolbar.Images.SetKeyName(17, "");
            this.Toolbar.Images.SetKeyName(18, "");
            this.Toolbar.Images.SetKeyName(19, "");
            this.Toolbar.Images.SetKeyName(20, "");
            this.Toolbar.Images.SetKeyName(21, "");
            this.Toolbar.Images.SetKeyName(22, "");
            this.Toolbar.Images.SetKeyName(23, "");
            this.Toolbar.Images.SetKeyName(24, "");
            this.Toolbar.Images.SetKeyName(25, "SaveAllHS.png");
            this.Toolbar.Images.SetKeyName(26, "StepInto.png");
            this.Toolbar.Images.SetKeyName(27, "StepOut.png");
            this.Toolbar.Images.SetKeyName(28, "StepOver.png");
            this.Toolbar.Images.SetKeyName(29, "CutHS.png");
            this.Toolbar.Images.SetKeyName(30, "CopyHS.png");
            this.Toolbar.Images.SetKeyName(31, "Book_openHS.png");
            this.Toolbar.Images.SetKeyName(32, "Book_angleHS.png");
            this.Toolbar.Images.SetKeyName(33, "HomeHS.png");
            this.Toolbar.Images.SetKeyName(34, "Web.png");
            this.Toolbar.Images.SetKeyName(35, "HTMLPageHS.png");
            this.Toolbar.Images.SetKeyName(36, "PublishToWebHS.png");
            this.Toolbar.Images.SetKeyName(37, "SearchWebHS.png");
            // 
            // mnuSoundContext
            // 
            this.mnuSoundContext.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.ContextMenu_PlaySound,
            this.ContextMenu_CopySoundName});
            // 
            // ContextMenu_PlaySound
            // 
            this.ContextMenu_PlaySound.Index = 0;
            resources.ApplyResources(this.ContextMenu_PlaySound, "ContextMenu_PlaySound");
            // 
            // ContextMenu_CopySoundName
            // 
            this.ContextMenu_CopySoundName.Index = 1;
            resources.ApplyResources(this.ContextMenu_CopySoundName, "ContextMenu_CopySoundName");
            // 
            // mnuSourceContext
            // 
            this.mnuSourceContext.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.ContextMenu_OpenSource});
            // 
            // ContextMenu_OpenSource
            // 
            this.ContextMenu_OpenSource.Index = 0;
            resources.ApplyResources(this.ContextMenu_OpenSource, "ContextMenu_OpenSource");
            // 
            // mnuPictureContext
            // 
            this.mnuPictureContext.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.ContextMenu_OpenImage});
            // 
            // ContextMenu_OpenImage
            // 
            this.ContextMenu_OpenImage.Index = 0;
            resources.ApplyResources(this.ContextMenu_OpenImage, "ContextMenu_OpenImage");
            // 
            // toolBar2
            // 
            this.toolBar2.AddRemoveButtonsVisible = false;
            this.toolBar2.Closable = false;
            this.toolBar2.DockLine = 1;
            this.toolBar2.Guid = new System.Guid("e03782e3-bc8f-4e3e-bad7-4ba317e8d934");
            this.toolBar2.ImageList = this.Toolbar;
            this.toolBar2.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.buttonItem3});
            resources.ApplyResources(this.toolBar2, "toolBar2");
            this.toolBar2.Name = "toolBar2";
            this.toolBar2.Renderer = new TD.SandBar.WhidbeyRenderer();
            this.toolBar2.Resizable = false;
            // 
            // buttonItem3
            // 
            this.buttonItem3.Image = ((global::System.Drawing.Image)(resources.GetObject("buttonItem3.Image")));
            resources.ApplyResources(this.buttonItem3, "buttonItem3");
            // 
            // mnuTabContext
            // 
            this.mnuTabContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripMenuItem,
            this.closeToolStripMenuItem,
            this.closeAllOtherDocumentsToolStripMenuItem,
            this.openContainingFolderToolStripMenuItem});
            this.mnuTabContext.Name = "mnuTabContext";
            resources.ApplyResources(this.mnuTabContext, "mnuTabContext");
            // 
            // saveToolStripMenuItem
            // 
            resources.ApplyResources(this.saveToolStripMenuItem, "saveToolStripMenuItem");
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            resources.ApplyResources(this.closeToolStripMenuItem, "closeToolStripMenuItem");
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // closeAllOtherDocumentsToolStripMenuItem
            // 
            resources.ApplyResources(this.closeAllOtherDocumentsToolStripMenuItem, "closeAllOtherDocumentsToolStripMenuItem");
            this.closeAllOtherDocumentsToolStripMenuItem.Name = "closeAllOtherDocumentsToolStripMenuItem";
            this.closeAllOtherDocumentsToolStripMenuItem.Click += new System.EventHandler(this.closeAllOtherDocumentsToolStripMenuItem_Click);
            // 
            // openContainingFolderToolStripMenuItem
            // 
            resources.ApplyResources(this.openContainingFolderToolStripMenuItem, "openContainingFolderToolStripMenuItem");
            this.openContainingFolderToolStripMenuItem.Name = "openContainingFolderToolStripMenuItem";
            this.openContainingFolderToolStripMenuItem.Click += new System.EventHandler(this.openContainingFolderToolStripMenuItem_Click);
            // 
            // DocumentManager
            // 
            this.DocumentManager.Cursor = System.Windows.Forms.Cursors.Default;
            this.DocumentManager.LayoutSystem = new TD.SandDock.SplitLayoutSystem(250, 400, System.Windows.Forms.Orientation.Horizontal, new TD.SandDock.LayoutSystemBase[0]);
            resources.ApplyResources(this.DocumentManager, "DocumentManager");
            this.DocumentManager.Manager = null;
            this.DocumentManager.Name = "DocumentManager";
            this.DocumentManager.ControlRemoved += new System.Windows.Forms.ControlEventHandler(this.DocumentManager_ControlRemoved);
            this.DocumentManager.DragDrop += new System.Windows.Forms.DragEventHandler(this.IDE_DragDrop);
            this.DocumentManager.DragEnter += new System.Windows.Forms.DragEventHandler(this.IDE_DragEnter);
            this.DocumentManager.DragOver += new System.Windows.Forms.DragEventHandler(this.IDE_DragOver);
            // 
            // dockingManager
            // 
            this.dockingManager.DockSystemContainer = this;
            this.dockingManager.OwnerForm = this;
            this.dockingManager.DockControlClosing += new TD.SandDock.DockControlClosingEventHandler(this.dockingManager_DockControlClosing);
            // 
            // bottomDockContainer
            // 
            this.bottomDockContainer.Controls.Add(this.dctOutput);
            this.bottomDockContainer.Controls.Add(this.dctErrors);
            this.bottomDockContainer.Controls.Add(this.Toolwindow_Debug);
            this.bottomDockContainer.Controls.Add(this.Toolwindow_Notes);
            this.bottomDockContainer.Controls.Add(this.Toolwindow_References);
            this.bottomDockContainer.Controls.Add(this.Toolwindow_FindInFiles);
            resources.ApplyResources(this.bottomDockContainer, "bottomDockContainer");
            this.bottomDockContainer.LayoutSystem = new TD.SandDock.SplitLayoutSystem(250, 400, System.Windows.Forms.Orientation.Vertical, new TD.SandDock.LayoutSystemBase[] {
            new TD.SandDock.ControlLayoutSystem(792, 100, new TD.SandDock.DockControl[] {
                        this.dctOutput,
                        this.dctErrors,
                        this.Toolwindow_Debug,
                        this.Toolwindow_Notes,
                        this.Toolwindow_References,
                        this.Toolwindow_FindInFiles}, this.dctOutput)});
            this.bottomDockContainer.Manager = this.dockingManager;
            this.bottomDockContainer.Name = "bottomDockContainer";
            this.bottomDockContainer.MouseHover += new System.EventHandler(this.bottomDockContainer_MouseHover);
            this.bottomDockContainer.DockingFinished += new System.EventHandler(this.bottomDockContainer_DockingFinished);
            // 
            // dctOutput
            // 
            this.dctOutput.AllowClose = false;
            this.dctOutput.BackColor = System.Drawing.SystemColors.ControlDark;
            this.dctOutput.Controls.Add(this.panel1);
            this.dctOutput.Controls.Add(this.tbMessages);
            this.dctOutput.FloatingSize = new System.Drawing.Size(600, 400);
            this.dctOutput.Guid = new System.Guid("00eb0f2f-d8dc-48c2-9c2e-2b453d5e2931");
            resources.ApplyResources(this.dctOutput, "dctOutput");
            this.dctOutput.Name = "dctOutput";
            this.dctOutput.ShowOptions = false;
            this.dctOutput.TabImage = ((global::System.Drawing.Image)(resources.GetObject("dctOutput.TabImage")));
            this.dctOutput.Enter += new System.EventHandler(this.dctOutput_Enter);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.txtMessages);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // txtMessages
            // 
            this.txtMessages.BackColor = System.Drawing.Color.White;
            this.txtMessages.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtMessages.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.txtMessages, "txtMessages");
            this.txtMessages.ForeColor = System.Drawing.Color.Black;
            this.txtMessages.HideSelection = false;
            this.txtMessages.Name = "txtMessages";
            this.txtMessages.ReadOnly = true;
            this.txtMessages.ShowSelectionMargin = true;
            // 
            // tbMessages
            // 
            this.tbMessages.AddRemoveButtonsVisible = false;
            this.tbMessages.Closable = false;
            this.tbMessages.DockLine = 1;
            this.tbMessages.Guid = new System.Guid("e03782e3-bc8f-4e3e-bad7-4ba317e8d934");
            this.tbMessages.ImageList = this.Toolbar;
            this.tbMessages.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.tbClearMessages,
            this.buttonItem1});
            resources.ApplyResources(this.tbMessages, "tbMessages");
            this.tbMessages.Name = "tbMessages";
            this.tbMessages.Renderer = new TD.SandBar.WhidbeyRenderer();
            this.tbMessages.Resizable = false;
            this.tbMessages.ButtonClick += new TD.SandBar.ToolBar.ButtonClickEventHandler(this.tbMessages_ButtonClick);
            // 
            // tbClearMessages
            // 
            this.tbClearMessages.Image = ((global::System.Drawing.Image)(resources.GetObject("tbClearMessages.Image")));
            this.tbClearMessages.Tag = "ClearMessages";
            resources.ApplyResources(this.tbClearMessages, "tbClearMessages");
            this.tbClearMessages.Activate += new System.EventHandler(this.tbClearMessages_Activate);
            // 
            // buttonItem1
            // 
            this.buttonItem1.ImageIndex = 4;
            this.buttonItem1.Tag = "CopyMessages";
            resources.ApplyResources(this.buttonItem1, "buttonItem1");
            this.buttonItem1.Activate += new System.EventHandler(this.buttonItem1_Activate);
            // 
            // dctErrors
            // 
            this.dctErrors.AllowClose = false;
            this.dctErrors.Controls.Add(this.pnlErrors);
            this.dctErrors.Guid = new System.Guid("faafb1d0-658d-4f11-baac-1908e9990ebc");
            resources.ApplyResources(this.dctErrors, "dctErrors");
            this.dctErrors.Name = "dctErrors";
            this.dctErrors.ShowOptions = false;
            this.dctErrors.TabImage = ((global::System.Drawing.Image)(resources.GetObject("dctErrors.TabImage")));
            this.dctErrors.Closing += new TD.SandDock.DockControlClosingEventHandler(this.dctErrors_Closing);
            // 
            // pnlErrors
            // 
            this.pnlErrors.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.pnlErrors, "pnlErrors");
            this.pnlErrors.Name = "pnlErrors";
            this.pnlErrors.RefreshErrors += new System.EventHandler(this.pnlErrors_RefreshErrors);
            // 
            // Toolwindow_Debug
            // 
            this.Toolwindow_Debug.AllowClose = false;
            this.Toolwindow_Debug.Controls.Add(this.View_Locals);
            this.Toolwindow_Debug.Controls.Add(this.treeListView1);
            this.Toolwindow_Debug.FloatingSize = new System.Drawing.Size(600, 400);
            this.Toolwindow_Debug.Guid = new System.Guid("20598efc-f25f-49a9-b773-7d8f53d829aa");
            resources.ApplyResources(this.Toolwindow_Debug, "Toolwindow_Debug");
            this.Toolwindow_Debug.Name = "Toolwindow_Debug";
            this.Toolwindow_Debug.ShowOptions = false;
            this.Toolwindow_Debug.TabImage = ((global::System.Drawing.Image)(resources.GetObject("Toolwindow_Debug.TabImage")));
            // 
            // View_Locals
            // 
            this.View_Locals.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.View_Locals, "View_Locals");
            this.View_Locals.ImageList = this.imlDataTypes;
            this.View_Locals.Name = "View_Locals";
            this.View_Locals.PathSeparator = "/";
            this.View_Locals.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwLocals_BeforeExpand);
            this.View_Locals.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvwLocals_AfterExpand);
            // 
            // imlDataTypes
            // 
            this.imlDataTypes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlDataTypes.ImageStream")));
            this.imlDataTypes.TransparentColor = System.Drawing.Color.Transparent;
            this.imlDataTypes.Images.SetKeyName(0, "Image19.png");
            this.imlDataTypes.Images.SetKeyName(1, "Image30.png");
            this.imlDataTypes.Images.SetKeyName(2, "Image11.png");
            this.imlDataTypes.Images.SetKeyName(3, "Image15.png");
            // 
            // treeListView1
            // 
            this.treeListView1.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.treeListView1, "treeListView1");
            this.treeListView1.ImageList = this.imlDataTypes;
            this.treeListView1.Name = "treeListView1";
            this.treeListView1.PathSeparator = "/";
            this.treeListView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwLocals_BeforeExpand);
            this.treeListView1.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvwLocals_AfterExpand);
            // 
            // Toolwindow_Notes
            // 
            this.Toolwindow_Notes.AllowClose = false;
            this.Toolwindow_Notes.BackColor = System.Drawing.SystemColors.ControlDark;
            this.Toolwindow_Notes.Controls.Add(this.txtUserNotes);
            this.Toolwindow_Notes.Controls.Add(this.richTextBox2);
            this.Toolwindow_Notes.Guid = new System.Guid("dbb78868-1c17-4fd7-8180-352e424053de");
            resources.ApplyResources(this.Toolwindow_Notes, "Toolwindow_Notes");
            this.Toolwindow_Notes.Name = "Toolwindow_Notes";
            this.Toolwindow_Notes.ShowOptions = false;
            this.Toolwindow_Notes.TabImage = ((global::System.Drawing.Image)(resources.GetObject("Toolwindow_Notes.TabImage")));
            // 
            // txtUserNotes
            // 
            this.txtUserNotes.AutoWordSelection = true;
            this.txtUserNotes.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.txtUserNotes, "txtUserNotes");
            this.txtUserNotes.EnableAutoDragDrop = true;
            this.txtUserNotes.Name = "txtUserNotes";
            this.txtUserNotes.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.txtUserNotes_LinkClicked);
            this.txtUserNotes.TextChanged += new System.EventHandler(this.txtUserNotes_TextChanged);
            // 
            // richTextBox2
            // 
            this.richTextBox2.AutoWordSelection = true;
            resources.ApplyResources(this.richTextBox2, "richTextBox2");
            this.richTextBox2.EnableAutoDragDrop = true;
            this.richTextBox2.Name = "richTextBox2";
            this.richTextBox2.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.txtUserNotes_LinkClicked);
            this.richTextBox2.TextChanged += new System.EventHandler(this.txtUserNotes_TextChanged);
            // 
            // Toolwindow_References
            // 
            this.Toolwindow_References.AllowClose = false;
            this.Toolwindow_References.BackColor = System.Drawing.SystemColors.ControlDark;
            this.Toolwindow_References.Controls.Add(this.View_References);
            this.Toolwindow_References.Guid = new System.Guid("cff5564a-3c11-411f-a3f5-eaaee993381a");
            resources.ApplyResources(this.Toolwindow_References, "Toolwindow_References");
            this.Toolwindow_References.Name = "Toolwindow_References";
            this.Toolwindow_References.ShowOptions = false;
            this.Toolwindow_References.TabImage = ((global::System.Drawing.Image)(resources.GetObject("Toolwindow_References.TabImage")));
            this.Toolwindow_References.DockSituationChanged += new System.EventHandler(this.dctReferences_DockSituationChanged);
            // 
            // View_References
            // 
            this.View_References.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.View_References.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.References_FileColumn,
            this.References_LineColumn,
            this.References_TextColumn});
            resources.ApplyResources(this.View_References, "View_References");
            this.View_References.FullRowSelect = true;
            this.View_References.GridLines = true;
            this.View_References.HideSelection = false;
            this.View_References.MultiSelect = false;
            this.View_References.Name = "View_References";
            this.View_References.UseCompatibleStateImageBehavior = false;
            this.View_References.View = System.Windows.Forms.View.Details;
            this.View_References.ItemActivate += new System.EventHandler(this.lvwReferences_ItemActivate);
            // 
            // References_FileColumn
            // 
            resources.ApplyResources(this.References_FileColumn, "References_FileColumn");
            // 
            // References_LineColumn
            // 
            resources.ApplyResources(this.References_LineColumn, "References_LineColumn");
            // 
            // References_TextColumn
            // 
            resources.ApplyResources(this.References_TextColumn, "References_TextColumn");
            // 
            // Toolwindow_FindInFiles
            // 
            this.Toolwindow_FindInFiles.AllowClose = false;
            this.Toolwindow_FindInFiles.Controls.Add(this.lvwFindInFiles);
            this.Toolwindow_FindInFiles.Guid = new System.Guid("1a20bf12-46b4-432a-92c0-85d8c1a70bb5");
            resources.ApplyResources(this.Toolwindow_FindInFiles, "Toolwindow_FindInFiles");
            this.Toolwindow_FindInFiles.Name = "Toolwindow_FindInFiles";
            this.Toolwindow_FindInFiles.ShowOptions = false;
            this.Toolwindow_FindInFiles.TabImage = ((global::System.Drawing.Image)(resources.GetObject("Toolwindow_FindInFiles.TabImage")));
            // 
            // lvwFindInFiles
            // 
            this.lvwFindInFiles.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvwFindInFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.FindInFiles_FileColumn,
            this.FindInFiles_LineColumn,
            this.FindInFiles_TextColumn});
            resources.ApplyResources(this.lvwFindInFiles, "lvwFindInFiles");
            this.lvwFindInFiles.FullRowSelect = true;
            this.lvwFindInFiles.GridLines = true;
            this.lvwFindInFiles.HideSelection = false;
            this.lvwFindInFiles.MultiSelect = false;
            this.lvwFindInFiles.Name = "lvwFindInFiles";
            this.lvwFindInFiles.UseCompatibleStateImageBehavior = false;
            this.lvwFindInFiles.View = System.Windows.Forms.View.Details;
            this.lvwFindInFiles.ItemActivate += new System.EventHandler(this.lvwFindInFiles_ItemActivate);
            // 
            // FindInFiles_FileColumn
            // 
            resources.ApplyResources(this.FindInFiles_FileColumn, "FindInFiles_FileColumn");
            // 
            // FindInFiles_LineColumn
            // 
            resources.ApplyResources(this.FindInFiles_LineColumn, "FindInFiles_LineColumn");
            // 
            // FindInFiles_TextColumn
            // 
            resources.ApplyResources(this.FindInFiles_TextColumn, "FindInFiles_TextColumn");
            // 
            // rightDockContainer
            // 
            this.rightDockContainer.Controls.Add(this.Toolwindow_Files);
            this.rightDockContainer.Controls.Add(this.Toolwindow_ProgramExplorer);
            resources.ApplyResources(this.rightDockContainer, "rightDockContainer");
            this.rightDockContainer.LayoutSystem = new TD.SandDock.SplitLayoutSystem(250, 400, System.Windows.Forms.Orientation.Horizontal, new TD.SandDock.LayoutSystemBase[] {
            new TD.SandDock.ControlLayoutSystem(100, 413, new TD.SandDock.DockControl[] {
                        this.Toolwindow_Files,
                        this.Toolwindow_ProgramExplorer}, this.Toolwindow_ProgramExplorer)});
            this.rightDockContainer.Manager = this.dockingManager;
            this.rightDockContainer.Name = "rightDockContainer";
            // 
            // Toolwindow_Files
            // 
            this.Toolwindow_Files.AllowClose = false;
            this.Toolwindow_Files.BorderStyle = TD.SandDock.Rendering.BorderStyle.Flat;
            this.Toolwindow_Files.Controls.Add(this.tvwFiles);
            this.Toolwindow_Files.Controls.Add(this.tbFileExplorer);
            this.Toolwindow_Files.FloatingSize = new System.Drawing.Size(400, 400);
            this.Toolwindow_Files.Guid = new System.Guid("5e2a8ad8-2e66-48da-912d-1e4ecf0f3106");
            resources.ApplyResources(this.Toolwindow_Files, "Toolwindow_Files");
            this.Toolwindow_Files.Name = "Toolwindow_Files";
            this.Toolwindow_Files.ShowOptions = false;
            this.Toolwindow_Files.TabImage = ((global::System.Drawing.Image)(resources.GetObject("Toolwindow_Files.TabImage")));
            // 
            // tvwFiles
            // 
            resources.ApplyResources(this.tvwFiles, "tvwFiles");
            this.tvwFiles.BackColor = System.Drawing.SystemColors.ControlDark;
            this.tvwFiles.Name = "tvwFiles";
            this.tvwFiles.FileSelected += new Velrenor.Controls.FileExplorerTree.FileSelectedEventHandler(this.tvwFiles_FileSelected);
            // 
            // tbFileExplorer
            // 
            this.tbFileExplorer.AddRemoveButtonsVisible = false;
            this.tbFileExplorer.Closable = false;
            this.tbFileExplorer.DockLine = 1;
            this.tbFileExplorer.Guid = new System.Guid("e03782e3-bc8f-4e3e-bad7-4ba317e8d934");
            this.tbFileExplorer.ImageList = this.Toolbar;
            this.tbFileExplorer.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.FileExplorer_RefreshButton,
            this.tbbOpenFolder});
            resources.ApplyResources(this.tbFileExplorer, "tbFileExplorer");
            this.tbFileExplorer.Name = "tbFileExplorer";
            this.tbFileExplorer.Renderer = new TD.SandBar.WhidbeyRenderer();
            this.tbFileExplorer.Resizable = false;
            // 
            // FileExplorer_RefreshButton
            // 
            this.FileExplorer_RefreshButton.Image = ((global::System.Drawing.Image)(resources.GetObject("FileExplorer_RefreshButton.Image")));
            this.FileExplorer_RefreshButton.Tag = "RefreshFiles";
            resources.ApplyResources(this.FileExplorer_RefreshButton, "FileExplorer_RefreshButton");
            this.FileExplorer_RefreshButton.Activate += new System.EventHandler(this.tbbRefreshFileExplorer_Activate);
            // 
            // tbbOpenFolder
            // 
            this.tbbOpenFolder.Enabled = false;
            this.tbbOpenFolder.Image = ((global::System.Drawing.Image)(resources.GetObject("tbbOpenFolder.Image")));
            this.tbbOpenFolder.Tag = "OpenFolder";
            this.tbbOpenFolder.Activate += new System.EventHandler(this.tbbOpenFolder_Activate);
            // 
            // Toolwindow_ProgramExplorer
            // 
            this.Toolwindow_ProgramExplorer.AllowClose = false;
            this.Toolwindow_ProgramExplorer.Controls.Add(this.View_ProgramExplorer);
            this.Toolwindow_ProgramExplorer.Controls.Add(this.tbProgramExplorer);
            this.Toolwindow_ProgramExplorer.FloatingSize = new System.Drawing.Size(400, 400);
            this.Toolwindow_ProgramExplorer.Guid = new System.Guid("cb07b654-2f5d-4001-b45e-31605760b352");
            resources.ApplyResources(this.Toolwindow_ProgramExplorer, "Toolwindow_ProgramExplorer");
            this.Toolwindow_ProgramExplorer.Name = "Toolwindow_ProgramExplorer";
            this.Toolwindow_ProgramExplorer.ShowOptions = false;
            this.Toolwindow_ProgramExplorer.TabImage = ((global::System.Drawing.Image)(resources.GetObject("Toolwindow_ProgramExplorer.TabImage")));
            // 
            // View_ProgramExplorer
            // 
            this.View_ProgramExplorer.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.View_ProgramExplorer, "View_ProgramExplorer");
            this.View_ProgramExplorer.Name = "View_ProgramExplorer";
            this.View_ProgramExplorer.ItemDoubleClick += new Velrenor.Controls.ProgramExplorerTree.ItemDoubleClickHandler(this.tvwProgram_ItemDoubleClick);
            // 
            // tbProgramExplorer
            // 
            this.tbProgramExplorer.AddRemoveButtonsVisible = false;
            this.tbProgramExplorer.Closable = false;
            this.tbProgramExplorer.DockLine = 1;
            this.tbProgramExplorer.Guid = new System.Guid("e03782e3-bc8f-4e3e-bad7-4ba317e8d934");
            this.tbProgramExplorer.ImageList = this.Toolbar;
            this.tbProgramExplorer.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.ProgramExplorer_RefreshButton});
            resources.ApplyResources(this.tbProgramExplorer, "tbProgramExplorer");
            this.tbProgramExplorer.Name = "tbProgramExplorer";
            this.tbProgramExplorer.Renderer = new TD.SandBar.WhidbeyRenderer();
            this.tbProgramExplorer.Resizable = false;
            // 
            // ProgramExplorer_RefreshButton
            // 
            this.ProgramExplorer_RefreshButton.Image = ((global::System.Drawing.Image)(resources.GetObject("ProgramExplorer_RefreshButton.Image")));
            this.ProgramExplorer_RefreshButton.Tag = "RefreshProgram";
            resources.ApplyResources(this.ProgramExplorer_RefreshButton, "ProgramExplorer_RefreshButton");
            this.ProgramExplorer_RefreshButton.Activate += new System.EventHandler(this.tbbRefreshProgramExplorer_Activate);
            // 
            // dockContainer1
            // 
            resources.ApplyResources(this.dockContainer1, "dockContainer1");
            this.dockContainer1.LayoutSystem = new TD.SandDock.SplitLayoutSystem(250, 400, System.Windows.Forms.Orientation.Horizontal, new TD.SandDock.LayoutSystemBase[0]);
            this.dockContainer1.Manager = null;
            this.dockContainer1.Name = "dockContainer1";
            // 
            // dockableWindow1
            // 
            this.dockableWindow1.AllowClose = false;
            this.dockableWindow1.Controls.Add(this.toolBar1);
            this.dockableWindow1.Controls.Add(this.richTextBox1);
            this.dockableWindow1.FloatingSize = new System.Drawing.Size(600, 400);
            this.dockableWindow1.Guid = new System.Guid("00eb0f2f-d8dc-48c2-9c2e-2b453d5e2931");
            resources.ApplyResources(this.dockableWindow1, "dockableWindow1");
            this.dockableWindow1.Name = "dockableWindow1";
            this.dockableWindow1.ShowOptions = false;
            this.dockableWindow1.TabImage = ((global::System.Drawing.Image)(resources.GetObject("dockableWindow1.TabImage")));
            this.dockableWindow1.Enter += new System.EventHandler(this.dctOutput_Enter);
            // 
            // toolBar1
            // 
            this.toolBar1.AddRemoveButtonsVisible = false;
            this.toolBar1.Closable = false;
            this.toolBar1.DockLine = 1;
            this.toolBar1.Guid = new System.Guid("e03782e3-bc8f-4e3e-bad7-4ba317e8d934");
            this.toolBar1.ImageList = this.Toolbar;
            this.toolBar1.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.Messages_ClearButton,
            this.Messages_CopyButton});
            resources.ApplyResources(this.toolBar1, "toolBar1");
            this.toolBar1.Name = "toolBar1";
            this.toolBar1.Renderer = new TD.SandBar.WhidbeyRenderer();
            this.toolBar1.Resizable = false;
            this.toolBar1.ButtonClick += new TD.SandBar.ToolBar.ButtonClickEventHandler(this.tbMessages_ButtonClick);
            // 
            // Messages_ClearButton
            // 
            this.Messages_ClearButton.Image = ((global::System.Drawing.Image)(resources.GetObject("Messages_ClearButton.Image")));
            resources.ApplyResources(this.Messages_ClearButton, "Messages_ClearButton");
            this.Messages_ClearButton.Activate += new System.EventHandler(this.tbClearMessages_Activate);
            // 
            // Messages_CopyButton
            // 
            this.Messages_CopyButton.ImageIndex = 4;
            resources.ApplyResources(this.Messages_CopyButton, "Messages_CopyButton");
            this.Messages_CopyButton.Activate += new System.EventHandler(this.buttonItem1_Activate);
            // 
            // richTextBox1
            // 
            resources.ApplyResources(this.richTextBox1, "richTextBox1");
            this.richTextBox1.BackColor = System.Drawing.Color.White;
            this.richTextBox1.Cursor = System.Windows.Forms.Cursors.Default;
            this.richTextBox1.ForeColor = System.Drawing.Color.Black;
            this.richTextBox1.HideSelection = false;
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.ShowSelectionMargin = true;
            // 
            // Toolwindow_Errors
            // 
            this.Toolwindow_Errors.AllowClose = false;
            this.Toolwindow_Errors.Controls.Add(this.errorPanel1);
            this.Toolwindow_Errors.Guid = new System.Guid("faafb1d0-658d-4f11-baac-1908e9990ebc");
            resources.ApplyResources(this.Toolwindow_Errors, "Toolwindow_Errors");
            this.Toolwindow_Errors.Name = "Toolwindow_Errors";
            this.Toolwindow_Errors.ShowOptions = false;
            this.Toolwindow_Errors.TabImage = ((global::System.Drawing.Image)(resources.GetObject("Toolwindow_Errors.TabImage")));
            // 
            // errorPanel1
            // 
            this.errorPanel1.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.errorPanel1, "errorPanel1");
            this.errorPanel1.Name = "errorPanel1";
            // 
            // Toolwindow_ConvertCSharp
            // 
            this.Toolwindow_ConvertCSharp.AllowClose = false;
            this.Toolwindow_ConvertCSharp.Controls.Add(this.syntaxEditor1);
            this.Toolwindow_ConvertCSharp.FloatingSize = new System.Drawing.Size(600, 400);
            this.Toolwindow_ConvertCSharp.Guid = new System.Guid("54f2e206-4d83-424b-9e60-e4748f83a317");
            resources.ApplyResources(this.Toolwindow_ConvertCSharp, "Toolwindow_ConvertCSharp");
            this.Toolwindow_ConvertCSharp.Name = "Toolwindow_ConvertCSharp";
            this.Toolwindow_ConvertCSharp.ShowOptions = false;
            this.Toolwindow_ConvertCSharp.TabImage = ((global::System.Drawing.Image)(resources.GetObject("Toolwindow_ConvertCSharp.TabImage")));
            // 
            // syntaxEditor1
            // 
            this.syntaxEditor1.BracketHighlightingVisible = true;
            resources.ApplyResources(this.syntaxEditor1, "syntaxEditor1");
            this.syntaxEditor1.Document = document1;
            this.syntaxEditor1.LineNumberMarginVisible = true;
            this.syntaxEditor1.Name = "syntaxEditor1";
            // 
            // Toolwindow_ConvertVB
            // 
            this.Toolwindow_ConvertVB.AllowClose = false;
            this.Toolwindow_ConvertVB.Controls.Add(this.syntaxEditor2);
            this.Toolwindow_ConvertVB.FloatingSize = new System.Drawing.Size(600, 400);
            this.Toolwindow_ConvertVB.Guid = new System.Guid("feeb9833-001a-41cf-b0af-6a2912149f29");
            resources.ApplyResources(this.Toolwindow_ConvertVB, "Toolwindow_ConvertVB");
            this.Toolwindow_ConvertVB.Name = "Toolwindow_ConvertVB";
            this.Toolwindow_ConvertVB.ShowOptions = false;
            this.Toolwindow_ConvertVB.TabImage = ((global::System.Drawing.Image)(resources.GetObject("Toolwindow_ConvertVB.TabImage")));
            // 
            // syntaxEditor2
            // 
            this.syntaxEditor2.BracketHighlightingVisible = true;
            resources.ApplyResources(this.syntaxEditor2, "syntaxEditor2");
            this.syntaxEditor2.Document = document2;
            this.syntaxEditor2.LineNumberMarginVisible = true;
            this.syntaxEditor2.Name = "syntaxEditor2";
            // 
            // mnuOtherTabContext
            // 
            this.mnuOtherTabContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TabAlternate_Close});
            this.mnuOtherTabContext.Name = "mnuOtherTabContext";
            resources.ApplyResources(this.mnuOtherTabContext, "mnuOtherTabContext");
            // 
            // TabAlternate_Close
            // 
            resources.ApplyResources(this.TabAlternate_Close, "TabAlternate_Close");
            this.TabAlternate_Close.Name = "TabAlternate_Close";
            this.TabAlternate_Close.Click += new System.EventHandler(this.mnuOtherTabContextClose_Click);
            // 
            // mnuHelpRegisterNow
            // 
            resources.ApplyResources(this.mnuHelpRegisterNow, "mnuHelpRegisterNow");
            this.mnuHelpRegisterNow.Activate += new System.EventHandler(this.mnuHelpRegisterNow_Activate);
            // 
            // IDE
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.DocumentManager);
            this.Controls.Add(this.rightDockContainer);
            this.Controls.Add(this.bottomDockContainer);
            this.Controls.Add(this.leftSandBarDock);
            this.Controls.Add(this.rightSandBarDock);
            this.Controls.Add(this.bottomSandBarDock);
            this.Controls.Add(this.topSandBarDock);
            this.DoubleBuffered = true;
            this.KeyPreview = true;
            this.Name = "IDE";
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.IDE_PreviewKeyDown);
            this.Activated += new System.EventHandler(this.IDE_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.IDE_Closing);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.IDE_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.IDE_DragEnter);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.IDE_DragOver);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.IDE_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.IDE_KeyUp);
            this.Load += new System.EventHandler(this.IDE_Load);
            this.topSandBarDock.ResumeLayout(false);
            this.mnuTabContext.ResumeLayout(false);
            this.bottomDockContainer.ResumeLayout(false);
            this.dctOutput.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.dctErrors.ResumeLayout(false);
            this.Toolwindow_Debug.ResumeLayout(false);
            this.Toolwindow_Notes.ResumeLayout(false);
            this.Toolwindow_References.ResumeLayout(false);
            this.Toolwindow_FindInFiles.ResumeLayout(false);
            this.rightDockContainer.ResumeLayout(false);
            this.Toolwindow_Files.ResumeLayout(false);
            this.Toolwindow_ProgramExplorer.ResumeLayout(false);
            this.dockableWindow1.ResumeLayout(false);
            this.Toolwindow_Errors.ResumeLayout(false);
            this.Toolwindow_ConvertCSharp.ResumeLayout(false);
            this.Toolwindow_ConvertVB.ResumeLayout(false);
            this.mnuOtherTabContext.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		#endregion
	}
}
