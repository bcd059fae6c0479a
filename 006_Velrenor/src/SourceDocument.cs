using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Windows.Forms;

using ActiproSoftware.SyntaxEditor;

using TD.SandBar;

using KPL.Compiler;
using KPL.Extensibility;
using KPL.Compiler.CodeDom;
using KPL.Debugger;

using Velrenor.HelperClasses;
using Velrenor.Controls;
using Velrenor.Documents;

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
		// The handler types that the IDE's handlers are declared against (IDE.AttachDocumentEvents).
		public delegate void ReparsedHandler(object sender, EventArgs e);
		public delegate void SynchronizeDocumentOutlineHandler(object sender, EventArgs e);
		public delegate void BreakpointToggleHandler(object sender, bool IsBreakpointSet, int LineNumber);
		public delegate void CompileEventHandler(object sender, CompileEventArgs e);
		public delegate void FindExternalDefinitionEventHandler(object sender, CodeObject reference);
		public delegate void ResolveLocalHandler(object sender, ResolveLocalEventArgs e);
		public delegate void DisplayReferencesEventHandler(object sender, List<FindReferencesItem> references);

		/// <summary>
		/// The background parse has set a new ProgramStructure.
		/// </summary>
		public event ReparsedHandler Reparsed;

		/// <summary>
		/// The caret has moved into another class or method: see CurrentClass and CurrentMethod.
		/// </summary>
		public event SynchronizeDocumentOutlineHandler SynchronizeDocumentOutline;

		/// <summary>
		/// The user set or cleared the breakpoint of a line (0-based).
		/// </summary>
		public event BreakpointToggleHandler BreakpointChanged;

		/// <summary>
		/// Files were dropped on the editor.
		/// </summary>
		public event DragEventHandler FileDropped;

		/// <summary>
		/// A compile or check has set CompileErrors and CompileWarnings.
		/// </summary>
		public event CompileEventHandler CompileComplete;

		/// <summary>
		/// Go to Definition met a library type or member: reference is a DomTypeReference or a
		/// DomMethodReference for the Object Browser.
		/// </summary>
		public event FindExternalDefinitionEventHandler FindExternalDefinition;

		/// <summary>
		/// While debugging, a data tip asks for the value of a local variable or parameter...
		/// </summary>
		public event ResolveLocalHandler ResolveLocal;

		/// <summary>
		/// ...or of a field of the running object.
		/// </summary>
		public event ResolveLocalHandler ResolveField;

		/// <summary>
		/// Find References has listed the lines that name the identifier at the caret.
		/// </summary>
		public event DisplayReferencesEventHandler DisplayReferences;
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
		private System.Timers.Timer parseTimer;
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
			SetupEditor();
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
