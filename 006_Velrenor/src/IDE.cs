/*
 * Defines the main window of the Velrenor editor: menus, toolbars and docked tool windows for
 * editing, running and stepping programs, plus the fields that track open documents, recent files
 * and a debugger session. The constructor builds the controls and then publishes the form through
 * the static Instance field, so other code can reach the running window. RefreshLicense first
 * makes sure a license file exists beside the executable. It then validates through the provider
 * named on the class and stores the result in Licensing.License, or logs the failure and shows a
 * shortened message. Dispose releases the designer container before the base form cleans up.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

using Velrenor.Controls;
using Velrenor.HelperClasses;
using System.Collections.Generic;

using KPL.Debugger;

namespace Velrenor
{
    [LicenseProvider(typeof(Elrora.Licensing.ExtendedElroraLicenseProvider))]
    partial class IDE : Form
    {                
		#region Designer fields

        private TD.SandBar.SandBarManager sandBarManager1;
        private TD.SandBar.ToolBarContainer leftSandBarDock;
        private TD.SandBar.ToolBarContainer rightSandBarDock;
        private TD.SandBar.ToolBarContainer bottomSandBarDock;
        private TD.SandBar.ToolBarContainer topSandBarDock;
        private TD.SandBar.MenuBar mnuTop;
        private System.Windows.Forms.ImageList Toolbar;
        private TD.SandBar.MenuBarItem FileMenu;
        private TD.SandBar.MenuButtonItem FileMenu_New;
        private TD.SandBar.MenuButtonItem FileMenu_Open;
        private TD.SandBar.MenuButtonItem FileMenu_RunProgram;
        private TD.SandBar.MenuButtonItem FileMenu_Save;
        private TD.SandBar.MenuButtonItem FileMenu_SaveAs;
        private TD.SandBar.MenuButtonItem FileMenu_SaveAll;
        private TD.SandBar.MenuButtonItem FileMenu_Close;
        private TD.SandBar.MenuButtonItem FileMenu_Print;
        private TD.SandBar.MenuButtonItem FileMenu_Exit;
        private TD.SandBar.MenuBarItem EditMenu;
        private TD.SandBar.MenuButtonItem EditMenu_Cut;
        private TD.SandBar.MenuButtonItem EditMenu_Copy;
        private TD.SandBar.MenuButtonItem EditMenu_Paste;
        private TD.SandBar.MenuButtonItem EditMenu_Undo;
        private TD.SandBar.MenuButtonItem EditMenu_Redo;
        private TD.SandBar.MenuButtonItem EditMenu_SelectAll;
        private TD.SandBar.MenuButtonItem EditMenu_Find;
        private TD.SandBar.MenuButtonItem EditMenu_Replace;
        private TD.SandBar.MenuBarItem ViewMenu;
        private TD.SandBar.MenuButtonItem ViewMenu_Messages;
        private TD.SandBar.MenuButtonItem ViewMenu_Files;
        private TD.SandBar.MenuButtonItem ViewMenu_ProgramExplorer;
        private TD.SandBar.MenuBarItem WindowMenu;
        private TD.SandBar.MenuBarItem HelpMenu;
        private TD.SandBar.MenuButtonItem HelpMenuAbout;
        private TD.SandBar.MenuButtonItem HelpMenuSupport;
        private System.Windows.Forms.ContextMenu mnuSoundContext;
        private System.Windows.Forms.MenuItem ContextMenu_PlaySound;
        private System.Windows.Forms.MenuItem ContextMenu_CopySoundName;
        private System.Windows.Forms.ContextMenu mnuSourceContext;
        private System.Windows.Forms.MenuItem ContextMenu_OpenSource;
        private System.Windows.Forms.ContextMenu mnuPictureContext;
        private System.Windows.Forms.MenuItem ContextMenu_OpenImage;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ContextMenuStrip mnuTabContext;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeAllOtherDocumentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openContainingFolderToolStripMenuItem;
        private TD.SandBar.ToolBar toolBar2;
        private TD.SandBar.ButtonItem buttonItem3;
        private TD.SandBar.MenuButtonItem FileMenu_Recent;
        private TD.SandBar.MenuButtonItem FileMenu_Recent_Placeholder;
        /// <summary>
        /// Container for designer-created components; Dispose releases it only when disposing is
        /// true and it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private TD.SandBar.MenuButtonItem ViewMenu_Notes;
        private TD.SandBar.MenuButtonItem ViewMenu_Debug;
        private TD.SandBar.MenuButtonItem ViewMenu_ObjectBrowser;
        private TD.SandBar.MenuButtonItem ViewMenu_Images;
        private TD.SandDock.DocumentContainer DocumentManager;
        private TD.SandBar.ToolBar tbEditor;
        private TD.SandBar.ButtonItem Toolbar_NewProgram;
        private TD.SandBar.ButtonItem Toolbar_OpenExisting;
        private TD.SandBar.ButtonItem Toolbar_Save;
        private TD.SandBar.ButtonItem Toolbar_SaveAll;
        private TD.SandBar.ButtonItem Toolbar_Print;
        private TD.SandBar.ButtonItem Toolbar_Cut;
        private TD.SandBar.ButtonItem Toolbar_Copy;
        private TD.SandBar.ButtonItem Toolbar_Paste;
        private TD.SandBar.ComboBoxItem cboSearch;
        private TD.SandBar.ButtonItem Toolbar_Find;
        private TD.SandBar.ButtonItem Toolbar_Replace;
        private TD.SandBar.DropDownMenuItem Toolbar_Undo;
        private TD.SandBar.DropDownMenuItem Toolbar_Redo;
        private TD.SandBar.ButtonItem Toolbar_RunProgram;
        private TD.SandBar.ButtonItem Toolbar_PauseProgram;
        private TD.SandBar.ButtonItem Toolbar_StopProgram;
        private TD.SandBar.ButtonItem Toolbar_StepInto;
        private TD.SandBar.ButtonItem Toolbar_StepOver;
        private TD.SandBar.ButtonItem Toolbar_StepOut;
        private TD.SandBar.ButtonItem Toolbar_Comment;
        private TD.SandBar.ButtonItem Toolbar_Uncomment;
        private TD.SandBar.ButtonItem Toolbar_DecreaseIndent;
        private TD.SandBar.ButtonItem Toolbar_IncreaseIndent;
        private TD.SandBar.ButtonItem Toolbar_ToggleBookmark;
        private TD.SandBar.ButtonItem Toolbar_NextBookmark;
        private TD.SandBar.ButtonItem Toolbar_PreviousBookmark;
        private TD.SandBar.ButtonItem Toolbar_ClearAllBookmarks;
        private TD.SandDock.DockContainer rightDockContainer;
        private TD.SandDock.DockableWindow Toolwindow_Files;
        private Velrenor.Controls.FileExplorerTree tvwFiles;
        private TD.SandBar.ToolBar tbFileExplorer;
        private TD.SandBar.ButtonItem FileExplorer_RefreshButton;
        private TD.SandDock.DockableWindow Toolwindow_ProgramExplorer;
        private Velrenor.Controls.ProgramExplorerTree View_ProgramExplorer;
        private TD.SandBar.ToolBar tbProgramExplorer;
        private TD.SandBar.ButtonItem ProgramExplorer_RefreshButton;
        private TD.SandDock.SandDockManager dockingManager;
        private TD.SandDock.DockContainer bottomDockContainer;
        private TD.SandDock.DockableWindow dctOutput;
        private TD.SandBar.ToolBar tbMessages;
        private TD.SandBar.ButtonItem tbClearMessages;
        private TD.SandBar.ButtonItem buttonItem1;
        private System.Windows.Forms.RichTextBox txtMessages;
        private TD.SandDock.DockableWindow dctErrors;
        private Velrenor.Controls.ErrorPanel pnlErrors;
        private TD.SandDock.DockableWindow Toolwindow_Debug;
        private TD.SandDock.DockableWindow Toolwindow_Notes;
        private System.Windows.Forms.RichTextBox txtUserNotes;
        private Velrenor.Controls.TreeListView View_Locals;
        private System.Windows.Forms.ImageList imlDataTypes;
        private TD.SandDock.DockableWindow Toolwindow_References;
        private TD.SandDock.DockContainer dockContainer1;
        private TD.SandDock.DockableWindow dockableWindow1;
        private TD.SandBar.ToolBar toolBar1;
        private TD.SandBar.ButtonItem Messages_ClearButton;
        private TD.SandBar.ButtonItem Messages_CopyButton;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private TD.SandDock.DockableWindow Toolwindow_Errors;
        private Velrenor.Controls.ErrorPanel errorPanel1;
        private Velrenor.Controls.TreeListView treeListView1;
        private TD.SandDock.DockableWindow Toolwindow_ConvertCSharp;
        private ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor1;
        private TD.SandDock.DockableWindow Toolwindow_ConvertVB;
        private ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor2;
        private System.Windows.Forms.RichTextBox richTextBox2;
        private System.Windows.Forms.ListView View_References;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ColumnHeader References_FileColumn;
        private System.Windows.Forms.ColumnHeader References_LineColumn;
        private System.Windows.Forms.ColumnHeader References_TextColumn;
        private TD.SandBar.MenuButtonItem HelpMenu_Tutorial;
        private TD.SandBar.MenuButtonItem HelpMenu_UserGuide;
        private TD.SandBar.MenuButtonItem HelpMenu_CHMHelp;
        private TD.SandBar.MenuButtonItem HelpMenuWebsite;
        private TD.SandBar.MenuBarItem CodeMenu;
        private TD.SandBar.MenuButtonItem CodeMenu_Run;
        private TD.SandBar.MenuButtonItem CodeMenu_Stop;
        private TD.SandBar.MenuButtonItem CodeMenu_StepIn;
        private TD.SandBar.MenuButtonItem CodeMenu_StepOver;
        private TD.SandBar.MenuButtonItem CodeMenu_StepOut;
        private TD.SandBar.MenuButtonItem CodeMenu_Comment;
        private TD.SandBar.MenuButtonItem CodeMenu_Uncomment;
        private TD.SandBar.MenuButtonItem CodeMenu_Unindent;
        private TD.SandBar.MenuButtonItem CodeMenu_Indent;
        private TD.SandBar.MenuButtonItem CodeMenu_ToggleBookmark;
        private TD.SandBar.MenuButtonItem CodeMenu_NextBookmark;
        private TD.SandBar.MenuButtonItem CodeMenu_PreviousBookmark;
        private TD.SandBar.MenuButtonItem CodeMenu_ClearBookmarks;
        private TD.SandBar.ButtonItem tbbOpenFolder;
        private TD.SandBar.MenuButtonItem WindowMenu_CloseAll;
        private TD.SandBar.MenuButtonItem CodeMenu_Compile;
        private TD.SandBar.MenuButtonItem CodeMenu_RunWithoutDebugger;
        private System.Windows.Forms.ContextMenuStrip mnuOtherTabContext;
        private System.Windows.Forms.ToolStripMenuItem TabAlternate_Close;
        private TD.SandBar.MenuButtonItem FileMenu_CreatePackage;
        private TD.SandDock.DockableWindow Toolwindow_FindInFiles;
        private System.Windows.Forms.ListView lvwFindInFiles;
        private System.Windows.Forms.ColumnHeader FindInFiles_FileColumn;
        private System.Windows.Forms.ColumnHeader FindInFiles_LineColumn;
        private System.Windows.Forms.ColumnHeader FindInFiles_TextColumn;
        private TD.SandBar.MenuButtonItem mnuViewAdvanced;
        private TD.SandBar.MenuButtonItem mnuHelpRegister;
        private TD.SandBar.MenuButtonItem mnuHelpRemoveRegistration;
        private TD.SandBar.MenuButtonItem mnuHelpRegisterNow;

        #endregion

		#region Important fields

        /// <summary>
        /// These are the standard Win32 message IDs; the SB_ codes below go in the low word of
        /// wParam when one of these messages is sent.
        /// </summary>
        private const int WM_HSCROLL = 0x114;   //notify scroll message
        private const int WM_VSCROLL = 0x115;  //Windows message ID for scroll
        /// <summary>
        /// Vertical and horizontal codes share values: SB_LINEUP and SB_LINELEFT are both 0, and
        /// SB_PAGEDOWN and SB_PAGERIGHT are both 3. The message sent, not the code, decides the
        /// axis.
        /// </summary>
        private const int SB_LINEUP = 0;
        private const int SB_LINELEFT = 0;
        private const int SB_LINEDOWN = 1;
        private const int SB_LINERIGHT = 1;
        private const int SB_PAGEUP = 2;
        private const int SB_PAGELEFT = 2;
        private const int SB_PAGEDOWN = 3;
        private const int SB_PAGERIGHT = 3;
        private const int SB_TOP = 6;
        private const int SB_LEFT = 6;
        private const int SB_BOTTOM = 7;
        private const int SB_RIGHT = 7;
        /// <summary>
        /// Win32 sends this code when a scroll action finishes. Unlike the codes above, it has no
        /// separate horizontal and vertical names.
        /// </summary>
        private const int SB_ENDSCROLL = 8;

        /// <summary>
        /// Matches one tag whose name is b, u or i, optionally preceded by '?', together with any
        /// name=value attributes, and captures the parts in openingTag, tagName, attribName,
        /// attribSign, attribValue and closeTag. An attribute value may be single-quoted,
        /// double-quoted or a bare word. The leading slash falls outside every named group, so
        /// "&lt;b&gt;" and "&lt;/b&gt;" both give tagName "b". A caller must check the matched text
        /// to tell opening tags from closing ones. "&lt;br&gt;" does not match, because the 'r'
        /// after 'b' must be an attribute followed by '='.
        /// </summary>
        private const string OUTPUT_FORMAT_PATTERN = "(?'openingTag'<)[/]*\\s*?(?'tagName'\\??[bui])(\\s*?(?>(?!=[\\/\\?]?>)(?'attribName'\\w+)(?:\\s*(?'attribSign'=)\\s*)(?'attribValue'(?:\\'[^\\']*\\'|\\\"[^\\\"]*\\\"|\\w+))))*\\s*?(?'closeTag'[\\/\\?]?>)";

        private const string dummyNodeText = "!!@@Dummy@@!!";
        
        /// <summary>
        /// Built once per form from the pattern above. Because of IgnoreCase, "&lt;B&gt;" and
        /// "&lt;/U&gt;" match just as lowercase tags do.
        /// </summary>
        private Regex outputFormatting = new Regex(OUTPUT_FORMAT_PATTERN, RegexOptions.IgnoreCase);

        /// <summary>
        /// Used to ensure the state of the IDE is setup before it begins running
        /// important code.
        /// </summary>
        private bool isSetupComplete = false;

        /// <summary>
        /// Indicates whether the form should anticipate more active windows coming 
        /// behind it, or is the last top level window active before it exits.
        /// </summary>
        private bool isFormActive = false;

        /// <summary>
        /// An instance of the IDE (current IDE that is running)
        /// </summary>
        internal static IDE Instance = null;

        /// <summary>
        /// Used to track the most recently used files
        /// </summary>
        private MostRecentlyUsed mru = null;
        private WindowList windowList = null;


        /// <summary>
        /// Used to track the currently selected tab item
        /// </summary>
        private SourceDocument selectedDocument = null;

        //Are we in the process of closing the window?
        private bool windowClosing = false;

        //Thread used for debugging
        private Thread debugThread = null;

        //This contains the debugger instance running under the IDE
        private KPL.Debugger.Debugger debugger = null;

        private string debuggeePath = null;
        private string debugProgram = null;

        //List of local variables we've downloaded
        private List<RuntimeVariable> locals;

        //Current mode of the debug thread
        private DebugThreadState debugState;

        //List of buttons that should be enabled while debugging
        private List<TD.SandBar.ToolbarItemBase> debugButtons;

        private int lastNag = 0;
        private bool nagBusy = false;
        private bool areAdvancedOptionsShown = false;

        //A queue of output messages rendered during debugging    
        private Queue<string> outputMessages = new Queue<string>();
        /// <summary>
        /// Both queues hold MethodInvoker delegates that are taken out in first-in, first-out
        /// order. They are created with the form, so they are never null.
        /// </summary>
        private Queue<MethodInvoker> pendingCommands = new Queue<MethodInvoker>();
        private Queue<MethodInvoker> debuggerInterrupts = new Queue<MethodInvoker>();

        private string PurchaseSite = "http://store.example/content/DriverTransition.aspx";
        private bool ignoreOpenFileNag = true;
        private int activateApplicationTimeout = -1;

        #endregion

        #region Native methods

        /// <summary>
        /// Win32 call that expands a short 8.3 path to its long form. It returns the length
        /// written, or the buffer size needed if buffersize is too small, and 0 on failure. With no
        /// CharSet given, the string is marshaled as ANSI.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetLongPathName")]
        private static extern uint GetLongPathName(string shortname, StringBuilder longnamebuff, uint buffersize);

        /// <summary>
        /// SendMessage is synchronous: it returns only after the target window procedure has
        /// handled the message, and the return value depends on the message.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Win32 allows only one window to be locked at a time. Passing IntPtr.Zero unlocks it and
        /// lets drawing resume.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LockWindowUpdate")]
        private static extern bool LockWindowUpdate(IntPtr hWndLock);

        #endregion

		#region Important methods

		/// <summary>
		/// Builds every control field before anything else runs, so code that reads the fields only
		/// sees them after construction.
		/// </summary>
		public IDE()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			// Set after InitializeComponent, so Instance still holds null or an earlier IDE while
			// the controls are being built. Each new IDE replaces the previous value.
			Instance = this;
		}

        /// <summary>
        /// Loads the current license and updates the UI accordingly
        /// </summary>
        private void RefreshLicense()
        {
            // Failures here are only logged. Validation below still runs even if the file could
            // not be checked or created.
            try
            {
                // StartupPath is the folder of the executable, so the file is looked for there
                // whatever the current directory is.
                string licenseFile = Path.Combine(Application.StartupPath, "Velrenor.lic");
                if (!File.Exists(licenseFile))
                {
                    // Runs only when the file is absent, so an existing license file is never
                    // replaced.
                    Licensing.CreateDefaultLicense();
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so a read-only install folder does not stop the license
                // check that follows.
                Logging.LogError(ex);
            }

            try
            {
                License license = null;
                // When IsValid returns false, nothing is assigned and no message appears, so
                // Licensing.License keeps whatever value it had before.
                if (LicenseManager.IsValid(typeof(IDE), this, out license))
                {
                    // The cast relies on the ExtendedElroraLicenseProvider named on this class. Any
                    // other license type throws InvalidCastException, which lands in the catch
                    // below.
                    Licensing.License = (Elrora.Licensing.ExtendedElroraLicense)license;
                }
            }
            catch (Exception ex)
            {
                // Logged before the message box is shown, so the full exception text is recorded
                // even though the user sees only a shortened form.
                Logging.LogError(ex);

                // The exception text is cut to its first line, the quoted class name 'IDE' is
                // replaced by the product name, and everything from the first '(' on is dropped.
                // For example, "License for 'IDE' is invalid (code 5)\r\nDetails" is shown as
                // "License for Velrenor is invalid ".
                string msg = ex.Message.Split('\r')[0].Replace("'IDE'", "Velrenor");
                string m = msg.Split('(')[0];
                // The message box has no owner window and blocks until dismissed. Afterwards the
                // method returns with Licensing.License unchanged.
                MessageBox.Show(m);
            }
        }

        /// <summary>
        /// The standard dispose pattern: disposing is true when called through Dispose() and false
        /// from the finalizer, when managed objects must not be touched.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Skipped from the finalizer path, since other managed objects may already be
            // finalized by then.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // Always runs, whatever the disposing flag, so the base Form releases its window
            // handle and child controls.
            base.Dispose(disposing);
        }

	    #endregion

    }
}
