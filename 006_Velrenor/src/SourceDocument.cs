using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Windows.Forms;

using ActiproSoftware.SyntaxEditor;

using TD.SandBar;

using KPL.Compiler;
using KPL.Extensibility;
using KPL.Extensibility.CodeModel;
using KPL.Extensibility.Compiler;
using KPL.Compiler.CodeDom;
using KPL.Debugger;

using Velrenor.HelperClasses;
using Velrenor.Controls;
using Velrenor.Documents;
using Velrenor.Extensibility;

namespace Velrenor
{
	partial class SourceDocument : UserControl
	{
		/// <summary>
		/// Background parse interval. If it is handed to a System.Timers.Timer, the unit is
		/// milliseconds, so 1000 means one second.
		/// </summary>
		private const int BACKGROUND_PARSE_INTERVAL = 1000;

		#region Events
		// Event handler definitions
		delegate void ReparsedHandler(IExtensibleDocument document, CompileUnit codeDOM);
		delegate void SynchronizeDocumentOutlineHandler(int offsetInDocument, int offsetInView);
		delegate void BreakpointToggleHandler(object sender, LineEventArgs e);
		delegate void CompileEventHandler(object sender, EventArgs e);
		delegate CodeElementAtLocationInfo FindExternalDefinitionEventHandler(object sender, EventArgs e);
		delegate ResolveLocalSymbolResult ResolveLocalHandler(object sender, EventArgs e);
		delegate void DisplayReferencesEventHandler(object sender, EventArgs e);

		/// <summary>
		/// These delegate fields stay null until a handler is assigned, and invoking a null
		/// delegate throws NullReferenceException, so each call site needs a null check first.
		/// </summary>
		private ReparsedHandler reparsedHandler;
		private SynchronizeDocumentOutlineHandler synchronizeDocumentOutlineHandler;
		private BreakpointToggleHandler breakpointToggleHandler;
		private DragEventHandler dragHandler;
		private CompileEventHandler compileDone;
		private FindExternalDefinitionEventHandler findExternalDefinitionForFilename;
		private ResolveLocalHandler resolveLocalSymbol;
		private ResolveLocalHandler displayLocalReferences;
		private DisplayReferencesEventHandler viewMarkedSymbolReferences;
		#endregion

		#region Designer variables
		private ActiproSoftware.SyntaxEditor.SyntaxEditor Editor;
		private ImageList Images;
		private SandBarManager sandBarManager1;
		private ToolBarContainer leftSandBarDock;
		private ToolBarContainer rightSandBarDock;
		private ToolBarContainer bottomSandBarDock;
		private ToolBarContainer topSandBarDock;
		private MenuBar menuBar1;
		private MenuBarItem menuBarItem1;
		private MenuBarItem menuBarItem2;
		private MenuBarItem menuBarItem3;
		private MenuBarItem menuBarItem4;
		private MenuBarItem menuBarItem5;
		private ContextMenuBarItem mnuContext;
		private MenuButtonItem mnuContextDefinition;
		private MenuButtonItem mnuContextCut;
		private MenuButtonItem mnuContextCopy;
		private MenuButtonItem mnuContextPaste;
		private MenuButtonItem mnuContextDelete;
		private MenuButtonItem mnuContextSelectAll;
		private ImageList Toolbar;
		private MenuButtonItem mnuContextBookmark;
		private MenuButtonItem mnuContextReferences;
		private MenuButtonItem mnuContextRename;
		private MenuButtonItem mnuContextUndo;
		private MenuButtonItem mnuContextRedo;
		private MenuButtonItem mnuContextToggleBreakpoint;
		private ImageList IntelliPromptImages;
		private ImageList imageList;
		private MenuButtonItem mnuContextGotoBlock;
		private ImageList imlDataTypes;
		private System.ComponentModel.IContainer components;
		#endregion

		#region Private variables
		private bool isDirty;
		private bool isDirtySinceLastParse;
		private bool inDebugMode;
		private CodeSnippetFolder snippetFolder;
		private BlockCompletionHandler blockCompletionHandler;
		private int lastBlockHighlightTime;
		private NextStatementIndicator activeBreakIndicator;
		private CodeCompileUnit programStructure;
		private IntelliPromptMemberList memberList;
		private IntelliPromptQuickInfo quickInfo;
		private IntelliPromptInfoTip infoTip;
		private IntelliPromptCodeSnippets snippets;
		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread unless SynchronizingObject is
		/// set, so any handler that touches the editor or other controls has to marshal back to the
		/// UI thread.
		/// </summary>
		private System.Timers.Timer synchTimer;
		private bool parseHasSyntaxErrors;
		private DataTipForm dataTip;
		private bool synchronizationInProgress;
		private DocumentOutliner outliner = new DocumentOutliner();

		private bool isActive = true;
		private string currentMethod = "";
		private string currentClass = "";
		private string filename = Localization.Localize("IDE", "DefaultFileName", "Untitled.kpl");
		private bool isNewFile = true;

		// The "compileErrors" collection holds the errors found by the compiler.
		private List<KPL.Compiler.CodeDom.CompileError> compileErrors = new List<KPL.Compiler.CodeDom.CompileError>();

		// The "compileWarnings" collection holds the warnings found by the compiler.
		private List<KPL.Compiler.CodeDom.CompileError> compileWarnings = new List<KPL.Compiler.CodeDom.CompileError>();

		// The "errorInformationQueue" collection holds errors that are waiting for a display thread (outlining or highlighting). 
		private Queue<ErrorInformation> errorInformationQueue = new Queue<ErrorInformation>();

		// The "activeErrorList" collection holds errors that are being displayed (highlighted).
		private List<ErrorInformation> activeErrorList = new List<ErrorInformation>();

		// The parameterInfoStack maintains a stack of each parameter information tip (procedure or method invocation) currently showing.
		private Stack<string> parameterInfoStack = new Stack<string>();

		// The "parsedDOM" contains the CodeDom for the document itself.  It is updated from the 
		// background parse.
		private List<CodeObject> parsedDOM = new List<CodeObject>();
		#endregion

		public SourceDocument()
		{
			// Field initializers have already run here, so the localized default filename, the
			// outliner and the empty error collections exist before the designer controls are
			// built.
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			// Managed components are released only when disposing is true, because on the
			// finalizer path they may already have been finalized. components stays null when the
			// designer created none.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			// Runs on both paths so the base control can still release its window handle.
			base.Dispose(disposing);
		}
	}
}
