using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using ActiproSoftware.SyntaxEditor;
using Token = ActiproSoftware.SyntaxEditor.Token;

using TD.SandBar;

using KPL.Compiler;
using KPL.Compiler.CodeDom;
using KPL.Compiler.Parsing;
using KPL.Extensibility.Libraries;

using Velrenor.Controls;
using Velrenor.Documents;
using Velrenor.Forms;
using Velrenor.HelperClasses;
using Velrenor.Messages;

namespace Velrenor
{
	/// <summary>
	/// The editor tab of one .kpl file: the designer part, the file, the editing commands, the
	/// background parse, compiling, and what the debugger shows in the text.
	/// </summary>
	partial class SourceDocument
	{
		/// <summary>
		/// The most steps that the Undo and Redo drop-downs list.
		/// </summary>
		private const int MaxHistoryItems = 20;
		private const string IndentText = "    ";

		#region More private variables
		private bool isLoaded;
		private bool loading;
		private PropertyStorage pendingSettings;
		// The line end the file had when it was read ("\r\n" or "\n"), written back on save.
		private string lineEnding = Environment.NewLine;
		private bool lastCanUndo;
		private bool lastCanRedo;
		// The caret's line when the selection last changed; -1 forces the next change to count.
		private int caretLine = -1;
		// Set by Enter's KeyDown: the caret's move to the new line must not reset block completion.
		private bool enterPressed;
		private Timer hoverTimer;
		private Point hoverPoint;
		private ToolTip errorTip;
		private ErrorInformation shownError;
		private FindReplaceForm findForm;
		#endregion

		#region Designer
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Editor = new ActiproSoftware.SyntaxEditor.SyntaxEditor();
			this.mnuContext = new ContextMenuBarItem();
			this.mnuContextDefinition = new MenuButtonItem();
			this.mnuContextReferences = new MenuButtonItem();
			this.mnuContextToggleBreakpoint = new MenuButtonItem();
			this.mnuContextBookmark = new MenuButtonItem();
			this.mnuContextUndo = new MenuButtonItem();
			this.mnuContextRedo = new MenuButtonItem();
			this.mnuContextCut = new MenuButtonItem();
			this.mnuContextCopy = new MenuButtonItem();
			this.mnuContextPaste = new MenuButtonItem();
			this.mnuContextDelete = new MenuButtonItem();
			this.mnuContextSelectAll = new MenuButtonItem();
			this.SuspendLayout();
			//
			// Editor
			//
			this.Editor.AllowDrop = true;
			this.Editor.BracketHighlightingVisible = true;
			this.Editor.Dock = DockStyle.Fill;
			this.Editor.LineNumberMarginVisible = true;
			this.Editor.Name = "Editor";
			this.Editor.TabIndex = 0;
			this.Editor.SelectionChanged += new EventHandler(this.Editor_SelectionChanged);
			this.Editor.KeyTyped += new EventHandler<KeyTypedEventArgs>(this.Editor_KeyTyped);
			this.Editor.IndicatorMarginClick += new EventHandler<IndicatorMarginClickEventArgs>(this.Editor_IndicatorMarginClick);
			this.Editor.KeyDown += new KeyEventHandler(this.Editor_KeyDown);
			this.Editor.KeyPress += new KeyPressEventHandler(this.Editor_KeyPress);
			this.Editor.MouseMove += new MouseEventHandler(this.Editor_MouseMove);
			this.Editor.MouseLeave += new EventHandler(this.Editor_MouseLeave);
			this.Editor.MouseUp += new MouseEventHandler(this.Editor_MouseUp);
			this.Editor.DragEnter += new DragEventHandler(this.Editor_DragOver);
			this.Editor.DragOver += new DragEventHandler(this.Editor_DragOver);
			this.Editor.DragDrop += new DragEventHandler(this.Editor_DragDrop);
			//
			// mnuContext
			//
			this.mnuContext.Items.AddRange(new ToolbarItemBase[] {
				this.mnuContextDefinition,
				this.mnuContextReferences,
				this.mnuContextToggleBreakpoint,
				this.mnuContextBookmark,
				this.mnuContextUndo,
				this.mnuContextRedo,
				this.mnuContextCut,
				this.mnuContextCopy,
				this.mnuContextPaste,
				this.mnuContextDelete,
				this.mnuContextSelectAll});
			this.mnuContext.BeforePopup += new MenuItemBase.BeforePopupEventHandler(this.mnuContext_BeforePopup);
			this.mnuContextDefinition.Text = Localize("mnuContextDefinition", "Go to &Definition");
			this.mnuContextDefinition.Activate += new EventHandler(this.mnuContextDefinition_Activate);
			this.mnuContextReferences.Text = Localize("mnuContextReferences", "Find &References");
			this.mnuContextReferences.Activate += new EventHandler(this.mnuContextReferences_Activate);
			this.mnuContextToggleBreakpoint.BeginGroup = true;
			this.mnuContextToggleBreakpoint.Text = Localize("mnuContextToggleBreakpoint", "Toggle &Breakpoint");
			this.mnuContextToggleBreakpoint.Activate += new EventHandler(this.mnuContextToggleBreakpoint_Activate);
			this.mnuContextBookmark.Text = Localize("mnuContextBookmark", "Toggle Boo&kmark");
			this.mnuContextBookmark.Activate += new EventHandler(this.mnuContextBookmark_Activate);
			this.mnuContextUndo.BeginGroup = true;
			this.mnuContextUndo.Text = Localize("mnuContextUndo", "&Undo");
			this.mnuContextUndo.Activate += new EventHandler(this.mnuContextUndo_Activate);
			this.mnuContextRedo.Text = Localize("mnuContextRedo", "R&edo");
			this.mnuContextRedo.Activate += new EventHandler(this.mnuContextRedo_Activate);
			this.mnuContextCut.BeginGroup = true;
			this.mnuContextCut.Text = Localize("mnuContextCut", "Cu&t");
			this.mnuContextCut.Activate += new EventHandler(this.mnuContextCut_Activate);
			this.mnuContextCopy.Text = Localize("mnuContextCopy", "&Copy");
			this.mnuContextCopy.Activate += new EventHandler(this.mnuContextCopy_Activate);
			this.mnuContextPaste.Text = Localize("mnuContextPaste", "&Paste");
			this.mnuContextPaste.Activate += new EventHandler(this.mnuContextPaste_Activate);
			this.mnuContextDelete.Text = Localize("mnuContextDelete", "De&lete");
			this.mnuContextDelete.Activate += new EventHandler(this.mnuContextDelete_Activate);
			this.mnuContextSelectAll.BeginGroup = true;
			this.mnuContextSelectAll.Text = Localize("mnuContextSelectAll", "Select &All");
			this.mnuContextSelectAll.Activate += new EventHandler(this.mnuContextSelectAll_Activate);
			//
			// SourceDocument
			//
			this.Controls.Add(this.Editor);
			this.Name = "SourceDocument";
			this.Size = new Size(600, 400);
			this.DragEnter += new DragEventHandler(this.Editor_DragOver);
			this.DragOver += new DragEventHandler(this.Editor_DragOver);
			this.DragDrop += new DragEventHandler(this.Editor_DragDrop);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The KPL language, outlining, block completion and the timers.
		/// </summary>
		private void SetupEditor()
		{
			Document document = Editor.Document;
			document.SemanticParser = outliner;
			document.Language = SyntaxEditorHelper.LanguageDefinition;
			document.DocumentTextChanged += new EventHandler<DocumentModificationEventArgs>(Document_DocumentTextChanged);

			blockCompletionHandler = new BlockCompletionHandler(document);
			blockCompletionHandler.CompleteBlock += new BlockCompletionHandler.BlockCompletionEventHandler(blockCompletionHandler_CompleteBlock);
			outliner.TokensChanged += delegate(object sender, TokenChangedEventArgs e)
			{
				blockCompletionHandler.CheckChangedTokens(e.ChangedTokens);
			};

			// One parse a second after the typing stops, on the UI thread.
			parseTimer = new System.Timers.Timer(BACKGROUND_PARSE_INTERVAL);
			parseTimer.AutoReset = false;
			parseTimer.SynchronizingObject = this;
			parseTimer.Elapsed += new System.Timers.ElapsedEventHandler(parseTimer_Elapsed);
			components.Add(parseTimer);

			hoverTimer = new Timer(components);
			hoverTimer.Interval = 500;
			hoverTimer.Tick += new EventHandler(hoverTimer_Tick);
			errorTip = new ToolTip(components);
		}

		private static string Localize(string key, string defaultText, params object[] args)
		{
			return Localization.Localize("SourceDocument", key, defaultText, args);
		}

		#region Properties
		/// <summary>
		/// The full path of the file; a name without a folder while a new program is unsaved.
		/// </summary>
		public string Filename
		{
			get { return filename; }
		}

		public bool IsDirty
		{
			get { return isDirty; }
		}

		/// <summary>
		/// Whether this is the IDE's selected document.
		/// </summary>
		public bool IsActive
		{
			get { return isActive; }
			set
			{
				isActive = value;
				if (!value)
					CloseEditorPopups();
			}
		}

		public bool CanUndo
		{
			get { return Editor.Document.UndoRedo.CanUndo; }
		}

		public bool CanRedo
		{
			get { return Editor.Document.UndoRedo.CanRedo; }
		}

		/// <summary>
		/// While the document's program is being debugged the text cannot be changed, and hovering
		/// over a name shows its value.
		/// </summary>
		public bool InDebugMode
		{
			get { return inDebugMode; }
			set
			{
				if (value && !inDebugMode)
				{
					// A new session binds every breakpoint again.
					foreach (BreakpointIndicator breakpoint in FindIndicators<BreakpointIndicator>())
						breakpoint.Unbound = false;
					Editor.Invalidate();
				}
				else if (!value)
				{
					CloseEditorPopups();
				}
				inDebugMode = value;
			}
		}

		/// <summary>
		/// What the last background parse found: the Program, its classes and their members, each
		/// with the "Position" of its name (TopDownParser).
		/// </summary>
		public CodeCompileUnit ProgramStructure
		{
			get { return programStructure; }
		}

		public List<CompileError> CompileErrors
		{
			get { return compileErrors; }
		}

		public List<CompileError> CompileWarnings
		{
			get { return compileWarnings; }
		}

		/// <summary>
		/// The name of the class (or the Program) that holds the caret.
		/// </summary>
		public string CurrentClass
		{
			get { return currentClass; }
		}

		/// <summary>
		/// The name of the member that holds the caret, or "".
		/// </summary>
		public string CurrentMethod
		{
			get { return currentMethod; }
		}

		public Document Document
		{
			get { return Editor.Document; }
		}

		public EditorView ActiveView
		{
			get { return Editor.ActiveView; }
		}

		/// <summary>
		/// The 0-based lines that have a breakpoint, in order.
		/// </summary>
		public List<int> Breakpoints
		{
			get { return IndicatorLines<BreakpointIndicator>(); }
		}
		#endregion

		#region Indicators
		/// <summary>
		/// A breakpoint: the line in light red, a red dot in the margin, a ring while the debugger
		/// could not place it.
		/// </summary>
		class BreakpointIndicator : SpanIndicator
		{
			public bool Unbound;

			public BreakpointIndicator()
				: base("Breakpoint", 20, true, IndicatorMarks.Background | IndicatorMarks.Glyph)
			{
				Color = Color.FromArgb(255, 210, 210);
			}

			protected override void DrawGlyph(Graphics g, Rectangle bounds)
			{
				int size = Math.Min(bounds.Width, bounds.Height) - 4;
				Rectangle dot = new Rectangle(bounds.X + (bounds.Width - size) / 2, bounds.Y + (bounds.Height - size) / 2, size, size);
				if (Unbound)
				{
					using (Pen pen = new Pen(Color.DarkRed, 2))
						g.DrawEllipse(pen, dot);
				}
				else
				{
					g.FillEllipse(Brushes.DarkRed, dot);
				}
			}
		}

		/// <summary>
		/// A bookmark: a blue tab in the margin.
		/// </summary>
		class BookmarkIndicator : SpanIndicator
		{
			public BookmarkIndicator()
				: base("Bookmark", 5, true, IndicatorMarks.Glyph)
			{
				Color = Color.RoyalBlue;
			}

			protected override void DrawGlyph(Graphics g, Rectangle bounds)
			{
				using (Brush brush = new SolidBrush(Color))
					g.FillRectangle(brush, bounds.X + 2, bounds.Y + 3, bounds.Width - 4, bounds.Height - 6);
			}
		}

		private List<T> FindIndicators<T>() where T : SpanIndicator
		{
			List<T> found = new List<T>();
			IndicatorCollection indicators = Editor.Document.Indicators;
			for (int i = 0; i < indicators.Count; i++)
			{
				if (indicators[i] is T)
					found.Add((T)indicators[i]);
			}
			return found;
		}

		private T FindIndicator<T>(int line) where T : SpanIndicator
		{
			foreach (T indicator in FindIndicators<T>())
			{
				if (Editor.Document.Lines.IndexOf(indicator.Offset) == line)
					return indicator;
			}
			return null;
		}

		/// <summary>
		/// The lines of the indicators of a kind, each once, in order.
		/// </summary>
		private List<int> IndicatorLines<T>() where T : SpanIndicator
		{
			List<int> lines = new List<int>();
			foreach (T indicator in FindIndicators<T>())
			{
				int line = Editor.Document.Lines.IndexOf(indicator.Offset);
				if (!lines.Contains(line))
					lines.Add(line);
			}
			lines.Sort();
			return lines;
		}

		private void AddLineIndicator(SpanIndicator indicator, int line)
		{
			DocumentLine documentLine = Editor.Document.Lines[line];
			Editor.Document.Indicators.Add(indicator, documentLine.StartOffset, documentLine.Length);
		}
		#endregion

		#region File
		/// <summary>
		/// Reads the file into the editor.
		/// </summary>
		public void OpenFile(string Filename)
		{
			string text;
			try
			{
				text = File.ReadAllText(Filename);
			}
			catch (Exception ex)
			{
				Logging.LogError(ex);
				MessageBox.Show(Localize("OpenFailed", "Could not open {0}: {1}", Filename, ex.Message), Application.ProductName);
				return;
			}
			lineEnding = text.Contains("\r\n") ? "\r\n" : "\n";
			LoadText(text, 0);
			isNewFile = false;
			SetFilename(Path.GetFullPath(Filename));

			if (pendingSettings != null)
			{
				RestoreSettings(pendingSettings);
				pendingSettings = null;
			}
		}

		/// <summary>
		/// Starts a new program: a Program with an empty Main, the caret in it.
		/// </summary>
		public void CreateProgramTemplate()
		{
			string name = "";
			foreach (char c in Path.GetFileNameWithoutExtension(filename))
			{
				if (char.IsLetterOrDigit(c) || c == '_')
					name += c;
			}
			if (name == "" || char.IsDigit(name[0]))
				name = "MyProgram";

			string text = "Program " + name + "\n\n    Method Main()\n        \n    End Method\n\nEnd Program\n";
			lineEnding = Environment.NewLine;
			LoadText(text, text.IndexOf("        \n") + 8);
		}

		/// <summary>
		/// Shows text that is not an edit: no undo, not dirty, parsed at once.
		/// </summary>
		private void LoadText(string text, int caretOffset)
		{
			loading = true;
			try
			{
				Editor.Document.Text = text;
			}
			finally
			{
				loading = false;
			}
			isLoaded = true;
			caretLine = -1;
			ActiveView.CaretOffset = caretOffset;
			// The caret may not have moved, but its line is new to block completion.
			Editor_SelectionChanged(this, EventArgs.Empty);
			ActiveView.ScrollToCaret();
			SetDirty(false);
			SendUndoRedoState();
			ParseDocument();
		}

		/// <summary>
		/// Saves to the file; a new program is saved through Save As. False when nothing was saved.
		/// </summary>
		public bool Save()
		{
			if (isNewFile)
				return SaveAsNewFile();
			return SaveAs(filename);
		}

		/// <summary>
		/// Asks for a file name and saves there. False when the user cancelled or the save failed.
		/// </summary>
		public bool SaveAsNewFile()
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Title = Localize("SaveAsTitle", "Save Velrenor Program As");
				dialog.Filter = "Velrenor Files|*.kpl";
				dialog.DefaultExt = "kpl";
				dialog.AddExtension = true;
				dialog.OverwritePrompt = true;
				dialog.InitialDirectory = Path.IsPathRooted(filename) ? Path.GetDirectoryName(filename) : Globals.MyProgramsFolder;
				dialog.FileName = Path.GetFileName(filename);
				if (new CommonDialogHelper().ShowDialog(dialog, FindForm()) != DialogResult.OK)
					return false;
				return SaveAs(dialog.FileName);
			}
		}

		/// <summary>
		/// Writes the text, with the file's own line ends, to path, which becomes the document's
		/// file.
		/// </summary>
		internal bool SaveAs(string path)
		{
			try
			{
				string text = Editor.Document.Text;
				if (lineEnding != "\n")
					text = text.Replace("\n", lineEnding);
				File.WriteAllText(path, text);
			}
			catch (Exception ex)
			{
				Logging.LogError(ex);
				MessageBox.Show(Localize("SaveFailed", "Could not save {0}: {1}", path, ex.Message), Application.ProductName);
				return false;
			}
			isNewFile = false;
			SetFilename(Path.GetFullPath(path));
			SetDirty(false);
			MessageService.Instance.Send(new FileSavedMessage(this));
			return true;
		}

		/// <summary>
		/// Asks whether to save a changed document. False when the user chose Cancel (which
		/// canCancel offers), or a save failed: the document should then stay open.
		/// </summary>
		public bool QuerySaveOnClose(bool canCancel)
		{
			if (!isDirty)
				return true;
			DialogResult answer = MessageBox.Show(FindForm(),
				Localize("QuerySave", "Do you want to save the changes to {0}?", Path.GetFileName(filename)),
				Application.ProductName,
				canCancel ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo,
				MessageBoxIcon.Question);
			if (answer == DialogResult.Cancel)
				return false;
			if (answer == DialogResult.Yes)
				return Save() || !canCancel;
			return true;
		}

		private void SetFilename(string newFilename)
		{
			string oldFilename = filename;
			filename = newFilename;
			if (oldFilename != newFilename)
				MessageService.Instance.Send(new FilenameChangedMessage(this, oldFilename, newFilename));
		}

		private void SetDirty(bool dirty)
		{
			if (dirty == isDirty)
				return;
			isDirty = dirty;
			MessageService.Instance.Send(new DirtyChangedMessage(this));
		}

		private void SendUndoRedoState()
		{
			if (CanUndo == lastCanUndo && CanRedo == lastCanRedo)
				return;
			lastCanUndo = CanUndo;
			lastCanRedo = CanRedo;
			MessageService.Instance.Send(new UndoRedoStateMessage(this));
		}

		/// <summary>
		/// The file, caret, scroll position, bookmarks and breakpoints, for the next start.
		/// </summary>
		public PropertyStorage SaveSettings()
		{
			PropertyStorage settings = new PropertyStorage();
			settings.SetProperty("Filename", filename);
			settings.SetProperty("CaretOffset", ActiveView.CaretOffset);
			settings.SetProperty("FirstVisibleLine", ActiveView.FirstVisibleLine);
			settings.SetProperty("Bookmarks", JoinLines(IndicatorLines<BookmarkIndicator>()));
			settings.SetProperty("Breakpoints", JoinLines(Breakpoints));
			return settings;
		}

		/// <summary>
		/// Puts back what SaveSettings kept. The IDE calls it before the file is read (the read is
		/// posted); it then waits for OpenFile.
		/// </summary>
		public void RestoreSettings(PropertyStorage settings)
		{
			if (!isLoaded)
			{
				pendingSettings = settings;
				return;
			}
			int lineCount = Editor.Document.Lines.Count;
			foreach (int line in SplitLines(settings.GetProperty("Bookmarks", "")))
			{
				if (line < lineCount && FindIndicator<BookmarkIndicator>(line) == null)
					AddLineIndicator(new BookmarkIndicator(), line);
			}
			foreach (int line in SplitLines(settings.GetProperty("Breakpoints", "")))
			{
				if (line < lineCount && FindIndicator<BreakpointIndicator>(line) == null)
					AddLineIndicator(new BreakpointIndicator(), line);
			}
			ActiveView.CaretOffset = Math.Min(settings.GetProperty("CaretOffset", 0), Editor.Document.Length);
			ActiveView.FirstVisibleLine = settings.GetProperty("FirstVisibleLine", 0);
		}

		private static string JoinLines(List<int> lines)
		{
			return string.Join(",", lines.ConvertAll<string>(delegate(int line) { return line.ToString(); }).ToArray());
		}

		private static List<int> SplitLines(string text)
		{
			List<int> lines = new List<int>();
			foreach (string part in text.Split(','))
			{
				int line;
				if (int.TryParse(part, out line) && line >= 0)
					lines.Add(line);
			}
			return lines;
		}

		/// <summary>
		/// Prints the text, page by page, in a fixed-width font.
		/// </summary>
		public void PrintDocument()
		{
			string[] lines = Editor.Document.Text.Replace("\t", IndentText).Split('\n');
			int next = 0;
			try
			{
				using (System.Drawing.Printing.PrintDocument print = new System.Drawing.Printing.PrintDocument())
				using (PrintDialog dialog = new PrintDialog())
				using (Font font = new Font(FontFamily.GenericMonospace, 10f))
				using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
				{
					print.DocumentName = Path.GetFileName(filename);
					print.BeginPrint += delegate { next = 0; };
					print.PrintPage += delegate(object sender, System.Drawing.Printing.PrintPageEventArgs e)
					{
						float height = font.GetHeight(e.Graphics);
						Rectangle margins = e.MarginBounds;
						for (float y = margins.Top; next < lines.Length && y + height <= margins.Bottom; y += height)
							e.Graphics.DrawString(lines[next++], font, Brushes.Black, new RectangleF(margins.Left, y, margins.Width, height), format);
						e.HasMorePages = next < lines.Length;
					};
					dialog.Document = print;
					dialog.UseEXDialog = true;
					if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
						print.Print();
				}
			}
			catch (Exception ex)
			{
				Logging.LogError(ex);
				MessageBox.Show(Localize("PrintFailed", "Could not print: {0}", ex.Message), Application.ProductName);
			}
		}
		#endregion

		#region Compile
		/// <summary>
		/// The compiler needs the extension libraries, which the IDE discovers on a thread at start
		/// (IDE.LoadExtensionLibraries). Waits a minute at most, in case discovery never began.
		/// </summary>
		private static void WaitForLibraries()
		{
			for (int waited = 0; !LibraryManager.DoneLoading && waited < 60000; waited += 50)
				System.Threading.Thread.Sleep(50);
		}

		/// <summary>
		/// The path the compiler names in its errors and debug symbols; a new program counts as in
		/// My Programs.
		/// </summary>
		private string SourcePath
		{
			get { return Path.IsPathRooted(filename) ? filename : Path.Combine(Globals.MyProgramsFolder, filename); }
		}

		/// <summary>
		/// Compiles the text into an executable in a folder of its own under the IDE's temporary
		/// folder, so that a program still running keeps its files. Sets CompileErrors and
		/// CompileWarnings and raises CompileComplete; returns the executable and the libraries
		/// beside it, or null when the program has errors.
		/// </summary>
		public CompiledFiles CompileProgram()
		{
			WaitForLibraries();
			string folder = Path.Combine(Globals.TempFolder, Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			string executable = Path.Combine(folder, Path.GetFileNameWithoutExtension(filename) + ".exe");

			Cursor cursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			CompileResults results;
			try
			{
				results = new KPLCompiler().Compile(SourcePath, Editor.Document.Text, executable);
			}
			finally
			{
				Cursor.Current = cursor;
			}
			SetCompileResults(results);

			if (!results.Success || results.PrimaryExecutable == "")
				return null;
			CompiledFiles files = new CompiledFiles();
			files.PrimaryExecutable = results.PrimaryExecutable;
			foreach (string supportFile in results.SupportFiles)
			{
				if (!files.Contains(supportFile))
					files.AddSupportFile(supportFile);
			}
			return files;
		}

		/// <summary>
		/// Parses the text now, then checks the whole program with the compiler (nothing is
		/// written), which refreshes CompileErrors and CompileWarnings.
		/// </summary>
		public void Reparse()
		{
			ParseDocument();
			WaitForLibraries();
			SetCompileResults(new KPLCompiler().Parse(SourcePath, Editor.Document.Text, false));
		}

		private void SetCompileResults(CompileResults results)
		{
			compileErrors = results.Errors;
			compileWarnings = results.Warnings;
			if (CompileComplete != null)
				CompileComplete(this, new CompileEventArgs());
		}
		#endregion

		#region Background parse
		void Document_DocumentTextChanged(object sender, DocumentModificationEventArgs e)
		{
			if (!loading)
			{
				SetDirty(true);
				isDirtySinceLastParse = true;
				// Each change starts the second again.
				parseTimer.Stop();
				parseTimer.Start();
			}
			SendUndoRedoState();
		}

		void parseTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// SynchronizingObject has brought the call to the UI thread, which needs a handle.
			if (IsDisposed || !IsHandleCreated || InvokeRequired)
				return;
			if (isDirtySinceLastParse)
				ParseDocument();
		}

		/// <summary>
		/// TopDownParser's pass over the tokens: the ProgramStructure, the marks of the syntax
		/// errors, and the class and method of the caret.
		/// </summary>
		private void ParseDocument()
		{
			parseTimer.Stop();
			isDirtySinceLastParse = false;
			TopDownParser parser = TopDownParser.Parse(Editor.Document);
			programStructure = parser.ParsedDom;
			ShowSyntaxErrors(parser.Errors);
			UpdateCaretContext();
			if (Reparsed != null)
				Reparsed(this, EventArgs.Empty);
		}

		private void ShowSyntaxErrors(List<DocumentParseException> errors)
		{
			Document document = Editor.Document;
			foreach (ErrorInformation error in activeErrorList)
				document.Indicators.Remove(error.Indicator);
			activeErrorList.Clear();
			shownError = null;

			foreach (DocumentParseException error in errors)
			{
				if (error.Token == null)
					continue;
				// An error at a line end or at the end of the text marks the word before it.
				int index = document.Tokens.IndexOf(error.Token.StartOffset);
				while (index > 0 && (document.Tokens[index].IsWhitespace || document.Tokens[index].Length == 0))
					index--;
				Token token = document.Tokens[index];
				SpanIndicator indicator = new SpanIndicator("SyntaxError", 10, false, IndicatorMarks.Marks);
				document.Indicators.Add(indicator, token.StartOffset, token.Length);
				activeErrorList.Add(new ErrorInformation(error.Message, indicator));
			}
			parseHasSyntaxErrors = activeErrorList.Count > 0;
		}

		/// <summary>
		/// Sets CurrentClass and CurrentMethod from the caret's line, and tells the IDE when they
		/// change.
		/// </summary>
		private void UpdateCaretContext()
		{
			CodeTypeDeclaration type;
			CodeTypeMember member;
			FindContext(Editor.Document.Lines.IndexOf(ActiveView.CaretOffset), out type, out member);
			string className = type == null ? "" : type.Name;
			string methodName = member == null ? "" : member.Name;
			if (className == currentClass && methodName == currentMethod)
				return;
			currentClass = className;
			currentMethod = methodName;
			if (SynchronizeDocumentOutline != null)
				SynchronizeDocumentOutline(this, EventArgs.Empty);
		}

		private CodeNamespace RootNamespace
		{
			get
			{
				if (programStructure == null || programStructure.Namespaces.Count == 0)
					return null;
				return programStructure.Namespaces[0];
			}
		}

		/// <summary>
		/// The lines a parsed object spans, from its Position (or Range) to its EndPosition.
		/// </summary>
		private static bool Spans(CodeObject codeObject, int line)
		{
			int start, end;
			if (!GetLine(codeObject, "Position", out start))
				return false;
			if (!GetLine(codeObject, "EndPosition", out end))
				end = start;
			return start <= line && line <= end;
		}

		private static bool GetLine(CodeObject codeObject, string key, out int line)
		{
			line = -1;
			object position = codeObject.UserData[key];
			if (position is Position)
				line = ((Position)position).Line;
			else if (codeObject.UserData["Range"] is SourceRange && key == "Position")
				line = ((SourceRange)codeObject.UserData["Range"]).StartLine;
			return line >= 0;
		}

		/// <summary>
		/// The innermost type and the member that hold a line (the Program holds its classes).
		/// </summary>
		private void FindContext(int line, out CodeTypeDeclaration type, out CodeTypeMember member)
		{
			type = null;
			member = null;
			CodeNamespace root = RootNamespace;
			if (root == null)
				return;
			foreach (CodeTypeDeclaration candidate in root.Types)
			{
				if (Spans(candidate, line) && (type == null || candidate != root.Types[0]))
					type = candidate;
			}
			if (type == null)
				return;
			foreach (CodeTypeMember candidate in type.Members)
			{
				if (Spans(candidate, line))
					member = candidate;
			}
		}
		#endregion

		#region Editor events
		void Editor_SelectionChanged(object sender, EventArgs e)
		{
			int line = Editor.Document.Lines.IndexOf(ActiveView.CaretOffset);
			if (line == caretLine)
				return;
			caretLine = line;
			// Block completion follows the line being typed; Enter's new line is dealt with in
			// KeyTyped, after the completion check.
			if (!enterPressed)
				blockCompletionHandler.Reset(line);
			UpdateCaretContext();
		}

		void Editor_KeyDown(object sender, KeyEventArgs e)
		{
			CloseEditorPopups();
			if (inDebugMode && IsEditingKey(e))
			{
				e.Handled = true;
				return;
			}
			enterPressed = e.KeyCode == Keys.Enter;
		}

		private static bool IsEditingKey(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Back:
				case Keys.Delete:
				case Keys.Enter:
				case Keys.Tab:
					return true;
				case Keys.X:
				case Keys.V:
				case Keys.Z:
				case Keys.Y:
					return e.Control;
				case Keys.Insert:
					return e.Shift;
			}
			return false;
		}

		void Editor_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (inDebugMode)
				e.Handled = true;
		}

		void Editor_KeyTyped(object sender, KeyTypedEventArgs e)
		{
			if (e.KeyChar != '\r')
				return;
			enterPressed = false;
			blockCompletionHandler.CheckForBlockCompletion();
			blockCompletionHandler.Reset(Editor.Document.Lines.IndexOf(ActiveView.CaretOffset));
		}

		/// <summary>
		/// Enter after a block's first line: the caret goes on an indented line and the block's
		/// End line follows it.
		/// </summary>
		void blockCompletionHandler_CompleteBlock(object sender, BlockCompletionEventArgs e)
		{
			List<TokenKey> ends = SyntaxEditorHelper.GetBlockEndTokens(e.Key);
			if (ends.Count == 0)
				return;
			Document document = Editor.Document;
			string blockLine = document.Lines[e.LineNumber].Text;
			string indent = blockLine.Substring(0, blockLine.Length - blockLine.TrimStart(' ', '\t').Length);
			int caret = ActiveView.CaretOffset;
			int lineEnd = document.Lines[document.Lines.IndexOf(caret)].EndOffset;
			string rest = document.Text.Substring(caret, lineEnd - caret);

			document.UndoRedo.StartGroup(Localize("BlockCompletion", "Complete Block"));
			document.ReplaceText(caret, rest.Length, IndentText + rest + "\n" + indent + SyntaxEditorHelper.GetTokenPattern(ends[0]));
			document.UndoRedo.EndGroup();
			ActiveView.CaretOffset = caret + IndentText.Length;
		}

		void Editor_IndicatorMarginClick(object sender, IndicatorMarginClickEventArgs e)
		{
			ToggleBreakpoint(e.LineIndex);
		}

		void Editor_DragOver(object sender, DragEventArgs e)
		{
			e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
		}

		void Editor_DragDrop(object sender, DragEventArgs e)
		{
			if (FileDropped != null)
				FileDropped(this, e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Editor.Focus();
		}
		#endregion

		#region Clipboard
		public void CutToClipboard()
		{
			if (!inDebugMode)
				ActiveView.Cut();
		}

		public void CopyToClipboard()
		{
			ActiveView.Copy();
		}

		public void PasteFromClipboard()
		{
			if (!inDebugMode)
				ActiveView.Paste();
		}
		#endregion

		#region Line commands
		/// <summary>
		/// The lines of the selection, or the caret's line; a selection that ends at a line's start
		/// leaves that line out.
		/// </summary>
		private void GetSelectedLines(out int first, out int last)
		{
			Selection selection = ActiveView.Selection;
			DocumentLineCollection lines = Editor.Document.Lines;
			first = lines.IndexOf(selection.StartOffset);
			last = lines.IndexOf(selection.EndOffset);
			if (last > first && selection.EndOffset == lines[last].StartOffset)
				last--;
		}

		/// <summary>
		/// Edits each selected line as one undo step, then selects the lines whole so that the
		/// command can be repeated.
		/// </summary>
		private void EditSelectedLines(string description, Action<DocumentLine> edit)
		{
			if (inDebugMode)
				return;
			int first, last;
			GetSelectedLines(out first, out last);
			Document document = Editor.Document;
			document.UndoRedo.StartGroup(description);
			try
			{
				for (int i = first; i <= last; i++)
					edit(document.Lines[i]);
			}
			finally
			{
				document.UndoRedo.EndGroup();
			}
			int start = document.Lines[first].StartOffset;
			ActiveView.Selection.SelectRange(start, document.Lines[last].EndOffset - start);
		}

		private static int IndentLength(string line)
		{
			return line.Length - line.TrimStart(' ', '\t').Length;
		}

		/// <summary>
		/// Puts "//" before the text of each selected line that has any.
		/// </summary>
		public void CommentLines()
		{
			EditSelectedLines(Localize("Comment", "Comment"), delegate(DocumentLine line)
			{
				string text = line.Text;
				if (text.Trim().Length > 0)
					Editor.Document.ReplaceText(line.StartOffset + IndentLength(text), 0, "//");
			});
		}

		/// <summary>
		/// Takes the "//" off the selected lines that begin with one.
		/// </summary>
		public void UncommentLines()
		{
			EditSelectedLines(Localize("Uncomment", "Uncomment"), delegate(DocumentLine line)
			{
				string text = line.Text;
				if (text.TrimStart(' ', '\t').StartsWith("//"))
					Editor.Document.ReplaceText(line.StartOffset + IndentLength(text), 2, "");
			});
		}

		public void Indent()
		{
			EditSelectedLines(Localize("Indent", "Indent"), delegate(DocumentLine line)
			{
				if (line.Length > 0)
					Editor.Document.ReplaceText(line.StartOffset, 0, IndentText);
			});
		}

		/// <summary>
		/// Takes one level (a tab, or up to four spaces) off the start of each selected line.
		/// </summary>
		public void Outdent()
		{
			EditSelectedLines(Localize("Outdent", "Outdent"), delegate(DocumentLine line)
			{
				string text = line.Text;
				int length = 0;
				if (text.StartsWith("\t"))
					length = 1;
				else
				{
					while (length < IndentText.Length && length < text.Length && text[length] == ' ')
						length++;
				}
				if (length > 0)
					Editor.Document.ReplaceText(line.StartOffset, length, "");
			});
		}
		#endregion

		#region Bookmarks and breakpoints
		private int CaretLine
		{
			get { return Editor.Document.Lines.IndexOf(ActiveView.CaretOffset); }
		}

		/// <summary>
		/// Puts the caret at the start of a 0-based line and shows it.
		/// </summary>
		private void MoveCaretToLine(int line)
		{
			ActiveView.CaretOffset = Editor.Document.Lines[line].StartOffset;
			ActiveView.ScrollToCaret();
			Editor.Focus();
		}

		public void ToggleBookmark()
		{
			int line = CaretLine;
			BookmarkIndicator bookmark = FindIndicator<BookmarkIndicator>(line);
			if (bookmark != null)
				Editor.Document.Indicators.Remove(bookmark);
			else
				AddLineIndicator(new BookmarkIndicator(), line);
		}

		public void ClearBookmarks()
		{
			foreach (BookmarkIndicator bookmark in FindIndicators<BookmarkIndicator>())
				Editor.Document.Indicators.Remove(bookmark);
		}

		/// <summary>
		/// To the first bookmark below the caret, or round to the first one.
		/// </summary>
		public void GotoNextBookmark()
		{
			List<int> lines = IndicatorLines<BookmarkIndicator>();
			if (lines.Count == 0)
				return;
			int caret = CaretLine;
			int index = lines.FindIndex(delegate(int line) { return line > caret; });
			MoveCaretToLine(lines[index >= 0 ? index : 0]);
		}

		/// <summary>
		/// To the last bookmark above the caret, or round to the last one.
		/// </summary>
		public void GotoPreviousBookmark()
		{
			List<int> lines = IndicatorLines<BookmarkIndicator>();
			if (lines.Count == 0)
				return;
			int caret = CaretLine;
			int index = lines.FindLastIndex(delegate(int line) { return line < caret; });
			MoveCaretToLine(lines[index >= 0 ? index : lines.Count - 1]);
		}

		/// <summary>
		/// Sets or clears the breakpoint of a 0-based line and tells the IDE.
		/// </summary>
		private void ToggleBreakpoint(int line)
		{
			BreakpointIndicator breakpoint = FindIndicator<BreakpointIndicator>(line);
			if (breakpoint != null)
				Editor.Document.Indicators.Remove(breakpoint);
			else
				AddLineIndicator(new BreakpointIndicator(), line);
			if (BreakpointChanged != null)
				BreakpointChanged(this, breakpoint == null, line);
		}

		/// <summary>
		/// Removes the breakpoint of a 0-based line (the debugger could not set it).
		/// </summary>
		public void ClearBreakpoint(int line)
		{
			BreakpointIndicator breakpoint = FindIndicator<BreakpointIndicator>(line);
			if (breakpoint != null)
				Editor.Document.Indicators.Remove(breakpoint);
		}

		/// <summary>
		/// Shows the breakpoint of a 0-based line as one the debugger could not bind (a ring); it
		/// stays for the next run.
		/// </summary>
		public void UnbindBreakpoint(int line)
		{
			BreakpointIndicator breakpoint = FindIndicator<BreakpointIndicator>(line);
			if (breakpoint != null)
			{
				breakpoint.Unbound = true;
				Editor.Invalidate();
			}
		}

		/// <summary>
		/// Marks where the debugger stopped: a 1-based line, and the 1-based columns of the
		/// statement's first character and of the one after its last; in red for a runtime error.
		/// </summary>
		public void ShowActiveBreakpoint(int line, int startColumn, int endColumn, bool asRuntimeError)
		{
			ClearActiveBreakIndicator();
			Document document = Editor.Document;
			DocumentLine documentLine = document.Lines[Math.Max(0, Math.Min(line - 1, document.Lines.Count - 1))];
			int start = Math.Max(0, Math.Min(startColumn - 1, documentLine.Length));
			int end = Math.Max(0, Math.Min(endColumn - 1, documentLine.Length));
			if (end <= start)
			{
				start = 0;
				end = documentLine.Length;
			}
			activeBreakIndicator = new NextStatementIndicator();
			if (asRuntimeError)
				activeBreakIndicator.Color = Color.FromArgb(255, 150, 150);
			document.Indicators.Add(activeBreakIndicator, documentLine.StartOffset + start, end - start);
			ActiveView.CaretOffset = documentLine.StartOffset + start;
			ActiveView.ScrollToCaret();
		}

		public void ClearActiveBreakIndicator()
		{
			if (activeBreakIndicator == null)
				return;
			Editor.Document.Indicators.Remove(activeBreakIndicator);
			activeBreakIndicator = null;
		}
		#endregion

		#region Selection
		/// <summary>
		/// Selects a line (0-based, as the IDE's lists keep it) and shows it.
		/// </summary>
		public void SelectLine(int line)
		{
			Document document = Editor.Document;
			DocumentLine documentLine = document.Lines[Math.Max(0, Math.Min(line, document.Lines.Count - 1))];
			ActiveView.Selection.SelectRange(documentLine.StartOffset, documentLine.Length);
			ActiveView.ScrollToCaret();
			Editor.Focus();
		}

		/// <summary>
		/// Selects a range of the compiler's (0-based lines and columns) and shows it; a range with
		/// no end selects the rest of its line.
		/// </summary>
		public void SelectRange(SourceRange range)
		{
			if (range.IsEmpty)
				return;
			Document document = Editor.Document;
			int start = document.PositionToOffset(new Position(range.StartLine, range.StartColumn));
			int end = range.EndLocation.IsEmpty ? start : document.PositionToOffset(new Position(range.EndLine, range.EndColumn));
			if (end <= start)
				end = document.Lines[document.Lines.IndexOf(start)].EndOffset;
			ActiveView.Selection.SelectRange(start, end - start);
			ActiveView.ScrollToCaret();
			Editor.Focus();
		}

		/// <summary>
		/// Selects the first name at or after a place (0-based line and column) on its line, such
		/// as the name after a declaration's keyword; else puts the caret there.
		/// </summary>
		public void SelectNearestIdentifier(int line, int column)
		{
			Document document = Editor.Document;
			int offset = document.PositionToOffset(new Position(line, column));
			int lineEnd = document.Lines[document.Lines.IndexOf(offset)].EndOffset;
			ActiveView.CaretOffset = offset;
			for (int i = document.Tokens.IndexOf(offset); i < document.Tokens.Count && document.Tokens[i].StartOffset < lineEnd; i++)
			{
				Token token = document.Tokens[i];
				if (token.ID == (int)TokenKey.IdentifierToken && token.EndOffset > offset)
				{
					ActiveView.Selection.SelectRange(token.StartOffset, token.Length);
					break;
				}
			}
			ActiveView.ScrollToCaret();
			Editor.Focus();
		}

		/// <summary>
		/// Asks for a line number and moves the caret there.
		/// </summary>
		public void GotoLine()
		{
			int lineCount = Editor.Document.Lines.Count;
			using (Form dialog = new Form())
			{
				Label prompt = new Label();
				TextBox number = new TextBox();
				Button ok = new Button();
				Button cancel = new Button();
				prompt.AutoSize = true;
				prompt.Location = new Point(10, 12);
				prompt.Text = Localize("GotoLinePrompt", "Line number (1 - {0}):", lineCount);
				number.Location = new Point(10, 34);
				number.Width = 240;
				number.Text = (CaretLine + 1).ToString();
				ok.Location = new Point(94, 66);
				ok.Text = Localize("OK", "OK");
				ok.DialogResult = DialogResult.OK;
				cancel.Location = new Point(175, 66);
				cancel.Text = Localize("Cancel", "Cancel");
				cancel.DialogResult = DialogResult.Cancel;
				dialog.Text = Localize("GotoLineTitle", "Go To Line");
				dialog.ClientSize = new Size(260, 100);
				dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
				dialog.MinimizeBox = false;
				dialog.MaximizeBox = false;
				dialog.ShowInTaskbar = false;
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.Controls.AddRange(new Control[] { prompt, number, ok, cancel });
				dialog.AcceptButton = ok;
				dialog.CancelButton = cancel;
				number.SelectAll();

				int line;
				if (dialog.ShowDialog(FindForm()) == DialogResult.OK && int.TryParse(number.Text.Trim(), out line))
					MoveCaretToLine(Math.Max(1, Math.Min(line, lineCount)) - 1);
			}
		}
		#endregion

		#region Find and replace
		/// <summary>
		/// Edit > Find: the find dialog, with the selection or the word at the caret to look for.
		/// </summary>
		public void DoFind()
		{
			ShowFindForm(false);
		}

		/// <summary>
		/// Edit > Replace: the find dialog with its replace part.
		/// </summary>
		public void DoReplace()
		{
			ShowFindForm(true);
		}

		private void ShowFindForm(bool replace)
		{
			if (findForm == null)
			{
				findForm = new FindReplaceForm(this);
				components.Add(findForm);
			}
			string text = ActiveView.SelectedText;
			if (text.Length == 0 || text.Contains("\n"))
			{
				string qualifier;
				Token token = IdentifierAt(ActiveView.CaretOffset, out qualifier);
				text = token == null ? "" : token.Text;
			}
			findForm.ShowFor(FindForm(), replace, text);
		}

		private static StringComparison Comparison(bool matchCase)
		{
			return matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
		}

		/// <summary>
		/// Selects the next occurrence of text after the selection, going round to the start; false
		/// when there is none.
		/// </summary>
		internal bool FindNext(string text, bool matchCase)
		{
			if (text.Length == 0)
				return false;
			string all = Editor.Document.Text;
			int index = all.IndexOf(text, ActiveView.Selection.EndOffset, Comparison(matchCase));
			if (index < 0)
				index = all.IndexOf(text, 0, Comparison(matchCase));
			if (index < 0)
				return false;
			ActiveView.Selection.SelectRange(index, text.Length);
			ActiveView.ScrollToCaret();
			return true;
		}

		/// <summary>
		/// Replaces the selection when it is an occurrence of text, then selects the next one.
		/// </summary>
		internal bool ReplaceNext(string text, string replacement, bool matchCase)
		{
			if (inDebugMode || text.Length == 0)
				return false;
			if (string.Equals(ActiveView.SelectedText, text, Comparison(matchCase)))
			{
				int start = ActiveView.Selection.StartOffset;
				Editor.Document.ReplaceText(start, text.Length, replacement);
				ActiveView.CaretOffset = start + replacement.Length;
			}
			return FindNext(text, matchCase);
		}

		/// <summary>
		/// Replaces every occurrence of text as one undo step; returns how many there were.
		/// </summary>
		internal int ReplaceAll(string text, string replacement, bool matchCase)
		{
			if (inDebugMode || text.Length == 0)
				return 0;
			Document document = Editor.Document;
			int count = 0;
			document.UndoRedo.StartGroup(Localize("ReplaceAll", "Replace All"));
			try
			{
				for (int index = document.Text.IndexOf(text, Comparison(matchCase)); index >= 0;
					index = document.Text.IndexOf(text, index + replacement.Length, Comparison(matchCase)))
				{
					document.ReplaceText(index, text.Length, replacement);
					count++;
				}
			}
			finally
			{
				document.UndoRedo.EndGroup();
			}
			return count;
		}
		#endregion

		#region Undo and redo lists
		public void FillUndoMenu(DropDownMenuItem menu)
		{
			FillHistoryMenu(menu, Editor.Document.UndoRedo.UndoDescriptions, true);
		}

		public void FillRedoMenu(DropDownMenuItem menu)
		{
			FillHistoryMenu(menu, Editor.Document.UndoRedo.RedoDescriptions, false);
		}

		/// <summary>
		/// One item per step, the next first; an item undoes (or redoes) every step down to its own.
		/// </summary>
		private void FillHistoryMenu(DropDownMenuItem menu, string[] descriptions, bool undo)
		{
			menu.Items.Clear();
			for (int i = 0; i < descriptions.Length && i < MaxHistoryItems; i++)
			{
				int steps = i + 1;
				MenuButtonItem item = new MenuButtonItem(descriptions[i]);
				item.Activate += delegate
				{
					if (inDebugMode)
						return;
					UndoRedoManager undoRedo = Editor.Document.UndoRedo;
					for (int step = 0; step < steps; step++)
					{
						if (undo)
							undoRedo.Undo();
						else
							undoRedo.Redo();
					}
				};
				menu.Items.Add(item);
			}
		}
		#endregion

		#region Go to definition and references
		/// <summary>
		/// The name at an offset (or just before it), and the name before a '.' that qualifies it.
		/// </summary>
		private Token IdentifierAt(int offset, out string qualifier)
		{
			qualifier = null;
			TokenCollection tokens = Editor.Document.Tokens;
			int index = tokens.IndexOf(offset);
			if (tokens[index].ID != (int)TokenKey.IdentifierToken && offset > 0)
				index = tokens.IndexOf(offset - 1);
			Token token = tokens[index];
			if (token.ID != (int)TokenKey.IdentifierToken)
				return null;

			int before = index - 1;
			while (before >= 0 && tokens[before].ID == (int)TokenKey.WhitespaceToken)
				before--;
			if (before > 0 && tokens[before].Text == ".")
			{
				before--;
				while (before >= 0 && tokens[before].ID == (int)TokenKey.WhitespaceToken)
					before--;
				if (before >= 0 && (tokens[before].ID == (int)TokenKey.IdentifierToken || tokens[before].ID == (int)TokenKey.Me))
					qualifier = tokens[before].Text;
			}
			return token;
		}

		private static bool SameName(string first, string second)
		{
			return string.Compare(first, second, true) == 0;
		}

		private static CodeTypeMember FindMember(CodeTypeDeclaration type, string name)
		{
			if (type != null)
			{
				foreach (CodeTypeMember member in type.Members)
				{
					if (SameName(member.Name, name))
						return member;
				}
			}
			return null;
		}

		/// <summary>
		/// A local variable or parameter of the member, by name.
		/// </summary>
		private static CodeObject FindLocal(CodeTypeMember member, string name)
		{
			CodeMemberMethod method = member as CodeMemberMethod;
			if (method == null)
				return null;
			foreach (CodeStatement statement in method.Statements)
			{
				CodeVariableDeclarationStatement local = statement as CodeVariableDeclarationStatement;
				if (local != null && SameName(local.Name, name))
					return local;
			}
			foreach (CodeParameterDeclarationExpression parameter in method.Parameters)
			{
				if (SameName(parameter.Name, name))
					return parameter;
			}
			return null;
		}

		/// <summary>
		/// Where a name used on a line is declared in the program: a local, a member of its class
		/// or of the Program, or a type; with a qualifier, a member of the qualifier's type.
		/// </summary>
		private CodeObject FindDeclaration(string name, string qualifier, int line)
		{
			CodeNamespace root = RootNamespace;
			if (root == null)
				return null;
			CodeTypeDeclaration type;
			CodeTypeMember member;
			FindContext(line, out type, out member);

			if (qualifier == null)
			{
				CodeObject declaration = FindLocal(member, name) ?? FindMember(type, name) ?? FindMember(root.Types.Count > 0 ? root.Types[0] : null, name);
				if (declaration != null)
					return declaration;
				foreach (CodeTypeDeclaration candidate in root.Types)
				{
					if (SameName(candidate.Name, name))
						return candidate;
				}
				return null;
			}
			if (SameName(qualifier, "Me"))
				return FindMember(type, name);
			CodeTypeReference qualifierType = DeclaredType(FindDeclaration(qualifier, null, line));
			if (qualifierType != null)
			{
				foreach (CodeTypeDeclaration candidate in root.Types)
				{
					if (SameName(candidate.Name, qualifierType.BaseType) || qualifierType.BaseType.EndsWith("." + candidate.Name, StringComparison.OrdinalIgnoreCase))
						return FindMember(candidate, name);
				}
				return null;
			}
			return null;
		}

		private static CodeTypeReference DeclaredType(CodeObject declaration)
		{
			if (declaration is CodeVariableDeclarationStatement)
				return ((CodeVariableDeclarationStatement)declaration).Type;
			if (declaration is CodeParameterDeclarationExpression)
				return ((CodeParameterDeclarationExpression)declaration).Type;
			if (declaration is CodeMemberField)
				return ((CodeMemberField)declaration).Type;
			if (declaration is CodeMemberProperty)
				return ((CodeMemberProperty)declaration).Type;
			return null;
		}

		/// <summary>
		/// A library type, or a member of a library (global, or of the qualifier's library or
		/// type), as the Object Browser looks it up.
		/// </summary>
		private CodeObject FindLibraryReference(string name, string qualifier, int line)
		{
			ExtensionType library;
			if (qualifier == null)
			{
				ExtensionType type = LibraryManager.GetType(name);
				if (type != null)
					return new DomTypeReference(type);
				System.Reflection.MemberInfo global = LibraryManager.GetGlobalMember(name);
				if (global == null)
					return null;
				library = LibraryManager.GetType(global.DeclaringType);
			}
			else
			{
				library = LibraryManager.GetType(qualifier);
				if (library == null)
				{
					CodeTypeReference qualifierType = DeclaredType(FindDeclaration(qualifier, null, line));
					if (qualifierType != null)
						library = LibraryManager.GetType(qualifierType.BaseType);
				}
			}
			if (library == null)
				return null;
			CodeMemberMethod signature = new CodeMemberMethod();
			signature.Name = name;
			return new DomMethodReference(new DomTypeReference(library), null, signature);
		}

		/// <summary>
		/// Moves to the declaration of the name at the caret, or has the IDE show a library's in
		/// the Object Browser.
		/// </summary>
		internal void GotoDefinition()
		{
			string qualifier;
			Token token = IdentifierAt(ActiveView.CaretOffset, out qualifier);
			if (token == null)
				return;
			int line = Editor.Document.Lines.IndexOf(token.StartOffset);
			CodeObject declaration = FindDeclaration(token.Text, qualifier, line);
			if (declaration != null)
			{
				int declarationLine;
				GetLine(declaration, "Position", out declarationLine);
				int column = 0;
				if (declaration.UserData["Position"] is Position)
					column = ((Position)declaration.UserData["Position"]).Character;
				else if (declaration.UserData["Range"] is SourceRange)
					column = ((SourceRange)declaration.UserData["Range"]).StartColumn;
				if (declarationLine >= 0)
					SelectNearestIdentifier(declarationLine, column);
				return;
			}
			CodeObject reference = FindLibraryReference(token.Text, qualifier, line);
			if (reference != null && FindExternalDefinition != null)
				FindExternalDefinition(this, reference);
		}

		/// <summary>
		/// Lists the lines that use the name at the caret (once a line) in the IDE's References
		/// window.
		/// </summary>
		internal void FindReferences()
		{
			string qualifier;
			Token token = IdentifierAt(ActiveView.CaretOffset, out qualifier);
			if (token == null)
				return;
			Document document = Editor.Document;
			List<FindReferencesItem> references = new List<FindReferencesItem>();
			for (int i = 0; i < document.Tokens.Count; i++)
			{
				Token candidate = document.Tokens[i];
				if (candidate.ID != (int)TokenKey.IdentifierToken || !SameName(candidate.Text, token.Text))
					continue;
				int line = document.Lines.IndexOf(candidate.StartOffset);
				if (references.Count == 0 || references[references.Count - 1].LineNumber != line)
					references.Add(new FindReferencesItem(filename, line, document.Lines[line].Text.Trim()));
			}
			if (DisplayReferences != null)
				DisplayReferences(this, references);
		}
		#endregion

		#region Context menu
		void Editor_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				mnuContext.Show(Editor, e.Location);
		}

		void mnuContext_BeforePopup(object sender, MenuPopupEventArgs e)
		{
			string qualifier;
			bool onName = IdentifierAt(ActiveView.CaretOffset, out qualifier) != null;
			bool selected = ActiveView.Selection.Length > 0;
			mnuContextDefinition.Enabled = onName;
			mnuContextReferences.Enabled = onName;
			mnuContextUndo.Enabled = CanUndo && !inDebugMode;
			mnuContextRedo.Enabled = CanRedo && !inDebugMode;
			mnuContextCut.Enabled = selected && !inDebugMode;
			mnuContextCopy.Enabled = selected;
			mnuContextPaste.Enabled = !inDebugMode;
			mnuContextDelete.Enabled = selected && !inDebugMode;
		}

		void mnuContextDefinition_Activate(object sender, EventArgs e)
		{
			GotoDefinition();
		}

		void mnuContextReferences_Activate(object sender, EventArgs e)
		{
			FindReferences();
		}

		void mnuContextToggleBreakpoint_Activate(object sender, EventArgs e)
		{
			ToggleBreakpoint(CaretLine);
		}

		void mnuContextBookmark_Activate(object sender, EventArgs e)
		{
			ToggleBookmark();
		}

		void mnuContextUndo_Activate(object sender, EventArgs e)
		{
			Editor.Document.UndoRedo.Undo();
		}

		void mnuContextRedo_Activate(object sender, EventArgs e)
		{
			Editor.Document.UndoRedo.Redo();
		}

		void mnuContextCut_Activate(object sender, EventArgs e)
		{
			CutToClipboard();
		}

		void mnuContextCopy_Activate(object sender, EventArgs e)
		{
			CopyToClipboard();
		}

		void mnuContextPaste_Activate(object sender, EventArgs e)
		{
			PasteFromClipboard();
		}

		void mnuContextDelete_Activate(object sender, EventArgs e)
		{
			Selection selection = ActiveView.Selection;
			Editor.Document.ReplaceText(selection.StartOffset, selection.Length, "");
		}

		void mnuContextSelectAll_Activate(object sender, EventArgs e)
		{
			ActiveView.Selection.SelectAll();
		}
		#endregion

		#region Hover: error messages and data tips
		void Editor_MouseMove(object sender, MouseEventArgs e)
		{
			// Mono repeats moves without the mouse moving.
			if (e.Location == hoverPoint)
				return;
			hoverPoint = e.Location;
			hoverTimer.Stop();
			hoverTimer.Start();
		}

		void Editor_MouseLeave(object sender, EventArgs e)
		{
			hoverTimer.Stop();
			errorTip.Hide(Editor);
			shownError = null;
			if (dataTip != null && !dataTip.ContainsMouse)
				CloseDataTip();
		}

		/// <summary>
		/// The mouse has rested: over a syntax error its message shows; while debugging, over a
		/// name its value (the IDE fills in the data tip's row).
		/// </summary>
		void hoverTimer_Tick(object sender, EventArgs e)
		{
			hoverTimer.Stop();
			try
			{
				ShowHoverTip();
			}
			catch (Exception ex)
			{
				Logging.LogError(ex);
			}
		}

		private void ShowHoverTip()
		{
			int offset = ActiveView.OffsetFromPoint(hoverPoint);

			ErrorInformation error = activeErrorList.Find(delegate(ErrorInformation item)
			{
				return offset >= item.Indicator.Offset && offset < item.Indicator.Offset + item.Indicator.Length;
			});
			if (error != shownError)
			{
				shownError = error;
				if (error == null)
					errorTip.Hide(Editor);
				else
					errorTip.Show(error.Message, Editor, hoverPoint.X, hoverPoint.Y + Editor.Font.Height + 4, 5000);
			}

			if (!inDebugMode)
				return;
			Token token = null;
			if (offset >= 0)
			{
				token = Editor.Document.Tokens[Editor.Document.Tokens.IndexOf(offset)];
				if (token.ID != (int)TokenKey.IdentifierToken)
					token = null;
			}
			if (dataTip != null && (token == null || (string)dataTip.Tag != token.Text))
				CloseDataTip();
			if (token == null || dataTip != null)
				return;

			dataTip = new DataTipForm();
			dataTip.Tag = token.Text;
			dataTip.Location = Editor.PointToScreen(new Point(hoverPoint.X, hoverPoint.Y + Editor.Font.Height + 4));
			dataTip.Show(FindForm());
			// Adding a row posts the tip's sizing to its window, which must exist first.
			DataTipRow row = new DataTipRow(0, false, token.Text, "");
			dataTip.Rows.Add(row);

			CodeTypeDeclaration type;
			CodeTypeMember member;
			FindContext(Editor.Document.Lines.IndexOf(offset), out type, out member);
			ResolveLocalEventArgs args = new ResolveLocalEventArgs(token.Text, row);
			ResolveLocalHandler resolve = FindLocal(member, token.Text) != null ? ResolveLocal : ResolveField;
			if (resolve != null)
				resolve(this, args);
		}

		private void CloseDataTip()
		{
			if (dataTip != null && !dataTip.IsDisposed)
				dataTip.Close();
			dataTip = null;
		}

		/// <summary>
		/// Closes the data tip and the error message.
		/// </summary>
		public void CloseEditorPopups()
		{
			if (hoverTimer == null)
				return;
			hoverTimer.Stop();
			errorTip.Hide(Editor);
			shownError = null;
			CloseDataTip();
		}
		#endregion
	}
}
