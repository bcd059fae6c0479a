/*
 * Builds a declaration-level CodeDOM outline of a program document from the editor's token stream,
 * and collects syntax errors instead of stopping at the first one. Parse walks the tokens and
 * hands each to CheckBlockDelimiters, which keeps the open-block stacks in step. A large switch
 * then calls a Parse* handler that reads tokens and records types, methods, properties, fields and
 * local declarations, with Position, Range and EndPosition UserData. The handlers share a single
 * stream cursor, a type stack (program type at the bottom, at most one class above it), the
 * current method, and two parallel block stacks. A non-fatal DocumentParseException is recorded
 * and the rest of its line is skipped; a fatal one, or any other exception, ends the parse.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.CodeDom;

using ActiproSoftware.SyntaxEditor;

using KPL.Compiler;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;
using KPL.Compiler.CodeDom;
using Token = ActiproSoftware.SyntaxEditor.Token;

using KPL.Extensibility;

using Velrenor.HelperClasses;

#endregion Using Directives

namespace Velrenor.Documents
{
	/// <summary>
	/// Single-use parser: each instance walks one document once, and its stacks and current-member
	/// fields carry state from one handler call to the next.
	/// </summary>
	internal class TopDownParser
	{
		/// <summary>
		/// Shared by all instances and loaded once by the static constructor; it stays null if that
		/// load failed, and ParseTypeDeclaration assigns it to every type-name token it accepts.
		/// </summary>
		private static HighlightingStyle typeHighlightingStyle;

		/// <summary>
		/// Convenience entry point that parses the whole document with no ignored line and swallows
		/// any escaping exception, so the caller always gets the parser back and can read whatever
		/// ParsedDom and Errors hold at that point.
		/// </summary>
		public static TopDownParser Parse(Document Input)
		{
			TopDownParser parser = new TopDownParser();
			try
			{
				// -1 tells the instance Parse to skip no line.
				parser.Parse(Input, -1);
			}
			catch (Exception)
			{
			}
			return parser;
		}

		/// <summary>
		/// Output object; its only namespace is rootNamespace, added in the constructor.
		/// </summary>
		private CodeCompileUnit compileUnit;
		/// <summary>
		/// Every type the parser creates is added here flat: the program type, classes, interfaces
		/// and structures. Its name becomes the Program identifier.
		/// </summary>
		private CodeNamespace rootNamespace;
		/// <summary>
		/// Errors that handlers add directly and errors caught in the main loop both land here, in
		/// the order they were raised.
		/// </summary>
		List<DocumentParseException> errors;
		/// <summary>
		/// One shared placeholder type, given to declarations before their real type is read. If
		/// type parsing fails, the placeholder is what gets stored.
		/// </summary>
		CodeTypeReference unknownTypeReference = new CodeTypeReference("Unknown");
		/// <summary>
		/// The program type sits at the bottom. ParseUserClass refuses to run when more than one
		/// entry exists, so Count is 1 at program level and 2 inside a class or interface.
		/// </summary>
		Stack<CodeTypeDeclaration> typeStack;
		/// <summary>
		/// The member whose body is open, or null between members. The If, Loop, Select and similar
		/// handlers require it to be set, and declarations are added to its Statements while it is
		/// open.
		/// </summary>
		CodeMemberMethod currentMethod;
		/// <summary>
		/// True after a Function or Operator header, false after a Method or Constructor header.
		/// End Method and End Function compare it with their own keyword.
		/// </summary>
		bool isFunction;
		/// <summary>
		/// Mirrors the top of typeStack through PushType and PopType; it becomes null after End
		/// Program.
		/// </summary>
		CodeTypeDeclaration currentType;
		/// <summary>
		/// Set once the Program header has been seen; a second Program keyword is then rejected as
		/// fatal.
		/// </summary>
		CodeTypeDeclaration topClass;
		Document document;
		/// <summary>
		/// The one cursor shared by every helper, so each helper leaves the position where the next
		/// one expects to start.
		/// </summary>
		TokenStream stream;
		/// <summary>
		/// Code objects for open blocks and members, kept alongside blockStack: handlers push here,
		/// and CheckBlockDelimiters pops both stacks together on a matching end keyword.
		/// </summary>
		Stack<CodeObject> blockCodeObjects;
		/// <summary>
		/// Token keys of the block-opening keywords, pushed by CheckBlockDelimiters. The top key
		/// decides which end keywords are accepted.
		/// </summary>
		Stack<TokenKey> blockStack;
		Stack<CodeLocation> regionStack;
		/// <summary>
		/// Maps the dotted type names collected in ParseTypeDeclaration to type references. When it
		/// returns null, a plain named reference is built instead.
		/// </summary>
		DomTypeResolver typeResolver;
		/// <summary>
		/// Set to the top of blockCodeObjects before every dispatch. After a matching end keyword
		/// it holds the block object that was just popped, which lets the End handlers check what
		/// they are closing.
		/// </summary>
		CodeObject currentBlockObject;
		/// <summary>
		/// Counter behind CreateTemporaryName. It is pre-incremented, so the first placeholder name
		/// is Error1.
		/// </summary>
		int temporaryIdentifier;

		/// <summary>
		/// Starts with empty stacks and no current type or method; Parse fills these in as headers
		/// are read.
		/// </summary>
		public TopDownParser()
		{
			
			this.errors = new List<DocumentParseException>();
			this.typeStack = new Stack<CodeTypeDeclaration>();
			this.blockStack = new Stack<TokenKey>();
			this.blockCodeObjects = new Stack<CodeObject>();
			this.compileUnit = new CodeCompileUnit();
			this.rootNamespace = new CodeNamespace();
			// The namespace is attached up front, so ParsedDom holds it even when the document
			// yields nothing.
			this.compileUnit.Namespaces.Add(this.rootNamespace);
			this.typeResolver = new DomTypeResolver();
			this.regionStack = new Stack<CodeLocation>();
		}

		/// <summary>
		/// Runs once per process. An exception is only logged, which leaves typeHighlightingStyle
		/// null while parsing still works.
		/// </summary>
		static TopDownParser()
		{
			try
			{
				//NOTE Load language so it's populated.
				LanguageDefinition language = SyntaxEditorHelper.LanguageDefinition;
				// Reading the definition on the previous statement makes it load before this style
				// lookup by name.
				typeHighlightingStyle = SyntaxEditorHelper.LanguageDefinition.HighlightingStyles["DataTypeStyle"];
			}
			catch (Exception exception)
			{
				Logging.LogError(exception);
			}
		}

		#region Public Properties

		/// <summary>
		/// The same compile unit that Parse fills in. After a fatal error it holds only what was
		/// built before the stop.
		/// </summary>
		public CodeCompileUnit ParsedDom
		{
			get { return this.compileUnit; }
		}

		/// <summary>
		/// The live list, not a copy; it includes errors flagged fatal that were recorded without
		/// stopping the parse.
		/// </summary>
		public List<DocumentParseException> Errors
		{
			get { return this.errors; }
		}
		#endregion Public Properties

		#region Public Methods

        /// <summary>
        /// Main loop. Each pass skips whitespace, line breaks and comments, peeks at the next
        /// token, optionally drops it by line, and then dispatches on its key. Each handler must
        /// read at least one token, or the loop would peek at the same token forever. IgnoreLine is
        /// a zero-based line index, or -1 for none.
        /// </summary>
        public void Parse(Document Input, int IgnoreLine)
		{
			// Only used for the timing message sent at the end when a debugger is attached.
			int starttick = Environment.TickCount;
			this.document = Input;
			// A fresh stream from the first token; Position is reset to 0 as well before the loop
			// starts.
			this.stream = Input.GetTokenStream(0);
			this.stream.Position = 0;
			
			Token token;

			while (!this.EndOfFile())
			{
				try
				{
					this.ConsumeWhitespace(true);					
					token = this.stream.Peek();


                    // Any token whose end offset falls on IgnoreLine is read and dropped, one per
                    // pass. For IgnoreLine 3, every token ending on line index 3 is skipped, so no
                    // declarations or block keywords are seen on that line.
                    if (IgnoreLine != -1)
                    {
                        if (Input.Lines.IndexOf(token.EndOffset) == IgnoreLine)
                        {
                            this.stream.Read();
                            continue;
                        }
                    }

					// Token IDs map directly onto TokenKey values; every comparison below relies
					// on that.
					TokenKey tokenKey = (TokenKey)token.ID;

					#region Parse - Big Switch
					// Must run before the switch. It moves the block stacks for this token and
					// sets currentBlockObject, which the End Set, End Get, End Constructor, End
					// Operator and End Property handlers inspect.
					CheckBlockDelimiters(token, tokenKey);
					switch (tokenKey)
					{
						case TokenKey.MultiLineCommentStartToken:
							this.ConsumeBlockComment();
							break;
						case TokenKey.CommentStartToken:
							this.ConsumeComment();
							break;
						case TokenKey.NamespaceReservedWordToken: //Program
							this.ParseNamespace();
							// ParseNamespace has already pushed the program type, so currentType
							// here is that type.
							this.topClass = this.currentType;
							break;
						case TokenKey.EndNamespaceReservedWordToken: // End 
							this.ParseEndNamespace(token);
							break;
						case TokenKey.MethodReservedWordToken: //define method
						// Both keyword forms reach one handler, which peeks again to tell a start
						// method from an ordinary one.
						case TokenKey.StartMethodReservedWordToken: //start method			
							this.ParseMethod();											
							break;
						case TokenKey.ConstructorReservedWordToken: //define constructor
							this.ParseConstructor();
							break;
						case TokenKey.EndConstructorReservedWordToken: // End Constructor
							this.ParseEndConstructor();
							break;
						case TokenKey.FunctionReservedWordToken: // function
							this.ParseFunction();										
							break;
						case TokenKey.EndMethodReservedWordToken: // End Method						
							this.ParseEndMethod(token);
							break;
						case TokenKey.EndFunctionReservedWordToken: // End Function							
							this.ParseEndFunction(token);
							break;
						case TokenKey.ClassReservedWordToken: // class
						case TokenKey.InterfaceReservedWordToken: // Interface
							// Classes and interfaces share one handler; IsInterface is taken from
							// the keyword that is peeked there.
							this.ParseUserClass();
							break;
						case TokenKey.EndClassReservedWordToken: //End Class						
						case TokenKey.EndInterfaceReservedWordToken:
							// ParseEndClass rejects End Class on an interface and End Interface on
							// a class.
							this.ParseEndClass(token);
							break;
						case TokenKey.StructureReservedWordToken: //Structure
							this.ParseStructure();
							break;
						case TokenKey.ReservedWordToken:
							this.ParseReservedWord(token);
							break;
						case TokenKey.IdentifierToken:
							this.ParseIdentifier();
							break;
						case TokenKey.StartLoopBlock: //begin Loop
							this.ParseLoopBlockStart();
							break;
						case TokenKey.EndLoopBlock: //end Loop
							this.ParseLoopBlockEnd();
							break;
						case TokenKey.StartForBlock: //begin loop for
							this.ParseForBlockStart();
							break;
						case TokenKey.EndForBlock: //end loop for
							this.ParseForBlockEnd();
							break;
						case TokenKey.StartIfBlock: //begin if
							this.ParseIfBlockStart();
							break;
						case TokenKey.ElseIfBlock: //Else If
							this.ParseElseIf(token);
							break;
						case TokenKey.EndIfBlock: //end if
							this.ParseIfBlockEnd();
							break;
						case TokenKey.StartWhileBlock: //begin while
							this.ParseWhileBlockStart();
							break;
						case TokenKey.EndWhileBlock: //end while
							this.ParseWhileBlockEnd();
							break;
						case TokenKey.StartSelectBlock: //begin select
							this.ParseSelectBlockStart();
							break;
						case TokenKey.EndSelectBlock:
							this.ParseSelectBlockEnd();
							break;
						case TokenKey.StartCaseBlock:
							this.ParseCaseBlockStart(token);
							break;
						case TokenKey.VariableDeclarationReservedWordToken: //Define variable
							this.ParseVariableDeclaration(token);
							break;
						case TokenKey.EndCaseBlock:
							this.ParseCaseBlockEnd();
							break;
						case TokenKey.EndOfDocument:

							// Reaching the end token with a method still open, or with any type
							// still on the stack (for example when End Program is missing), is
							// reported as a fatal error.
							if (this.currentMethod != null ||
								this.typeStack.Count != 0)
							{
								throw new DocumentParseException(
									Localization.Localize("SyntaxErrors", "UnexpectedEOF", "Unexpected end of file"),
									token,
									true);
							}
							break;
						case TokenKey.ImplementsReservedWordToken://implements
							this.ParseImplementsKeyword();
							break;
						case TokenKey.PropertyReservedWordToken:
							this.ParsePropertyDeclaration();
							break;
                        case TokenKey.OperatorReservedWordToken:
                            this.ParseOverloadedOperator();
                            break;
                        case TokenKey.EndOperatorReservedWordToken:
                            this.ParseEndOperator();
                            break;
						case TokenKey.EndPropertyReservedWordToken:
							this.ParseEndProperty();
							break;
						case TokenKey.GetReservedWordToken:
							this.ParsePropertyGet();
							break;
						case TokenKey.EndGetReservedWordToken:
							this.ParseEndGet();
							break;
						case TokenKey.SetReservedWordToken:
							this.ParsePropertySet();
							break;
						case TokenKey.EndSetReservedWordToken:
							this.ParseEndSet();
							break;
						case TokenKey.StringStartToken:
							this.ParseString();
							break;
						// Inside a type, any token without a handler (operators, literals,
						// punctuation) is read and ignored one at a time. Before the Program
						// header, such a token is an error.
						default:
							if (this.typeStack.Count == 0)
							{
								throw new DocumentParseException(Localization.Localize("SyntaxErrors", "InvalidCodeLocation",  "This is not a valid code location"),
									token);
							}
							else
							{
								this.stream.Read();
							}
							break;
					}
					#endregion Parse
				}
				catch (DocumentParseException parseException)
				{
					this.errors.Add(parseException);
					if (parseException.Fatal)
					{
						break;
					}
					else
					{
						// This stops at the line terminator without reading it; the next pass's
						// ConsumeWhitespace(true) reads past it.
						this.ConsumeToEndOfLine();
					}
				}
				catch (Exception exception)
				{
					Logging.LogError(exception);
					break;
				}
			}

			int endtick = Environment.TickCount - starttick;
			// The elapsed time in milliseconds is sent only when a debugger is attached.
			if (Debugger.IsAttached)
			{
				OutputMessageService.Instance.Send("Top-Down parse completed in " + endtick + "ms");
			}
		}

		
		#endregion Public Methods

		/// <summary>
		/// Reads up to and including the closing string token. Every step first skips whitespace
		/// and requires that neither end of file nor a line terminator comes next, so a line end
		/// before the closing token raises a non-fatal error.
		/// </summary>
		private void ParseString()
		{
			// Note: only enters ParseString for multi-line strings
			// single-line strings are dealt with through context-sensitive reserved words
			do
			{
				this.AssertNotEOL();
			} while (this.stream.Read().ID != (int)TokenKey.StringEndToken);
		}

		/// <summary>
		/// Opens a Set accessor. It relies on currentBlockObject being the property pushed by
		/// ParsePropertyDeclaration. The accessor becomes currentMethod, so declarations inside it
		/// land in its Statements, but it is never added to the type's Members.
		/// </summary>
		private void ParsePropertySet()
		{
			Token token = this.stream.Read();
			CodeMemberProperty prop = (CodeMemberProperty)this.currentBlockObject;
			// HasSet is set before the duplicate check, and the method is pushed before the throw,
			// so even a duplicate Set leaves a block object for its End Set.
			bool hadSet = prop.HasSet;
			prop.HasSet = true;

			CodeMemberMethod method = new CodeMemberMethod();
			method.Name = "set_" + prop.Name;
			this.currentMethod = method;
			this.blockCodeObjects.Push(method);

			if (hadSet)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "DuplicateAccessor", "{0} {1} already has a {2} method", "Property", prop.Name, "Set"),
					token);
			}

			this.ConsumeWhitespace();
			this.AssertNotEOL("Expected a parameter list");
			// The accessor must take exactly one parameter. For example, "Set(value As Integer)"
			// passes, while "Set()" and "Set(a As Integer, b As Integer)" each throw non-fatal
			// errors.
			this.ParseParameterDefinitions(method);

			if (method.Parameters.Count == 0)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "AccessorMustHaveParameter", "A {0} {1} method must have a parameter", "Property", "Set"),
					token);
			}
			if (method.Parameters.Count > 1)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "InvalidAccessorParameterCount", "A {0} {1} method may have only one parameter", "Property", "Set"),
					token);
			}

			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		/// <summary>
		/// By the time this runs, CheckBlockDelimiters has popped the closed block into
		/// currentBlockObject. That object must be a method whose name starts with "set_", as
		/// ParsePropertySet creates it.
		/// </summary>
		private void ParseEndSet()
		{
			Token token = this.stream.Read();

			if (!(this.currentBlockObject is CodeMemberMethod) ||
				!((CodeMemberMethod)this.currentBlockObject).Name.StartsWith("set_"))
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Set"),
					token);
			}

			// Clearing the open member lets the following Get, Set or End Property in the same
			// property pass the checks that need no open method.
			this.currentMethod = null;

			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		/// <summary>
		/// Same pattern as ParsePropertySet, except a Get line takes no parameter list and must end
		/// right after the keyword. A second Get on the same property raises DuplicateAccessor.
		/// </summary>
		private void ParsePropertyGet()
		{
			Token token = this.stream.Read();
			CodeMemberProperty prop = (CodeMemberProperty)this.currentBlockObject;
			bool hadGet = prop.HasGet;
			prop.HasGet = true;

			CodeMemberMethod method = new CodeMemberMethod();
			method.Name = "get_" + prop.Name;
			this.currentMethod = method;
			this.blockCodeObjects.Push(method);

			if (hadGet)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "DuplicateAccessor", "{0} {1} already has a {2} method", "Property", prop.Name, "Get"),
					token);
			}

			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		/// <summary>
		/// Recognises a Get accessor only by the "get_" prefix that ParsePropertyGet gave its name.
		/// </summary>
		private void ParseEndGet()
		{
			Token token = this.stream.Read();

			if (!(this.currentBlockObject is CodeMemberMethod) ||
				!((CodeMemberMethod)this.currentBlockObject).Name.StartsWith("get_"))
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Get"),
					token);
			}

			this.currentMethod = null;

			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		/// <summary>
		/// Identifies a constructor only by the fixed name "Constructor" that ParseConstructor
		/// assigns. Any other method as the just-closed block gets an Unexpected 'End Constructor'
		/// error.
		/// </summary>
		private void ParseEndConstructor()
		{
			Token token = this.stream.Read();

			if (!(this.currentBlockObject is CodeMemberMethod))
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Constructor"),
					token);
			}

			if (((CodeMemberMethod)this.currentBlockObject).Name != "Constructor")
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Constructor"),
					token);
			}

			this.currentMethod = null;

			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

        /// <summary>
        /// An operator is recognised by the IsOperator UserData key, not by its name, because the
        /// name is the operator symbol itself.
        /// </summary>
        void ParseEndOperator()
        {
            Token token = stream.Read();

            if (!(currentBlockObject is CodeMemberMethod))
            {
                throw new DocumentParseException(
                    Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Operator"),
                    token);
            }

            if (!((CodeMemberMethod)currentBlockObject).UserData.Contains("IsOperator"))
            {
                throw new DocumentParseException(
                    Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Operator"),
                    token);
            }

            currentMethod = null;

            this.ConsumeWhitespace();
            this.AssertIsEndOfLine();
        }


		/// <summary>
		/// Only checks that the closed block is a property. currentMethod is left unchanged, since
		/// the accessor End handlers have already cleared it.
		/// </summary>
		private void ParseEndProperty()
		{
			Token token = this.stream.Read();

			if (!(this.currentBlockObject is CodeMemberProperty))
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Property"),
					token);
			}

			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		
		/// <summary>
		/// The end-keyword handlers in this group only read the keyword and require nothing else on
		/// the line. Popping and matching were already done in CheckBlockDelimiters.
		/// </summary>
		private void ParseCaseBlockEnd()
		{
			this.stream.Read();
			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		/// <summary>
		/// A Case is accepted only while the top block object is a Select statement, so each Case
		/// must be closed with its end keyword before the next one. A Case that follows an unclosed
		/// Case finds a case object on top and raises a fatal error.
		/// </summary>
		private void ParseCaseBlockStart(Token next)
		{
			if (this.blockCodeObjects.Count == 0 ||
				!(this.blockCodeObjects.Peek() is CodeConditionStatement) ||
				!((CodeConditionStatement)this.blockCodeObjects.Peek()).UserData.Contains("Select"))
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "Case"),
					next,
					true);
			}

			this.Assert(this.currentMethod != null, Localization.Localize("SyntaxErrors", "CaseInvalidOutsideSelect", "You may only use a Case statement within a Select block body"));
			this.stream.Read();

			// Each Case gets its own condition object, which is popped when the Case's end keyword
			// matches.
			this.blockCodeObjects.Push(new CodeConditionStatement());
		}

		private void ParseSelectBlockEnd()
		{
			this.stream.Read();
			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		/// <summary>
		/// The "Select" UserData key is the only thing that marks this condition object as a
		/// Select, and ParseCaseBlockStart looks for it.
		/// </summary>
		private void ParseSelectBlockStart()
		{
			this.Assert(this.currentMethod != null, Localization.Localize("SyntaxErrors", "SelectInvalidOutsideMethod", "You may only use a Select statement within a method body"));
			this.stream.Read();

			CodeConditionStatement statement = new CodeConditionStatement();
			statement.UserData.Add("Select", true);
			this.blockCodeObjects.Push(statement);
		}

		private void ParseWhileBlockEnd()
		{
			this.stream.Read();
			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		/// <summary>
		/// Loop, For and While all push a CodeIterationStatement; the "While" UserData entry is the
		/// only mark that tells a While block apart.
		/// </summary>
		private void ParseWhileBlockStart()
		{
			this.Assert(this.currentMethod != null, Localization.Localize("SyntaxErrors", "WhileInvalidOutsideMethod", "You may only use a While Loop within a method body"));
			this.stream.Read();
			CodeIterationStatement statement = new CodeIterationStatement();
			statement.UserData["While"] = true;
			
			this.blockCodeObjects.Push(statement);
		}

		private void ParseIfBlockEnd()
		{
			this.stream.Read();
			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		/// <summary>
		/// Else If only reads its keyword; no block object is pushed, so the branch stays inside
		/// the enclosing If block.
		/// </summary>
		private void ParseElseIf(Token next)
		{			
			this.stream.Read();			
		}

		/// <summary>
		/// The If start handlers follow the same pattern as the others: require an open method,
		/// read the keyword, then push one object to pair with the key CheckBlockDelimiters pushed.
		/// </summary>
		private void ParseIfBlockStart()
		{
			this.Assert(this.currentMethod != null, Localization.Localize("SyntaxErrors", "ConditionInvalidOutsideMethod", "You may only use If conditions within a method body"));
			this.stream.Read();

			this.blockCodeObjects.Push(new CodeConditionStatement());
		}

		private void ParseLoopBlockEnd()
		{
			this.stream.Read();
			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		private void ParseLoopBlockStart()
		{
			this.Assert(this.currentMethod != null, Localization.Localize("SyntaxErrors", "LoopInvalidOutsideMethod", "You may only use a Loop statement within a method body"));
			this.stream.Read();
			this.blockCodeObjects.Push(new CodeIterationStatement());
		}

		private void ParseForBlockEnd()
		{
			this.stream.Read();
			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		private void ParseForBlockStart()
		{
			this.Assert(this.currentMethod != null, Localization.Localize("SyntaxErrors", "ForLoopInvalidOutsideMethod", "You may only use a For Loop within a method body"));
			this.stream.Read();
			this.blockCodeObjects.Push(new CodeIterationStatement());
		}		

		/// <summary>
		/// Branches on the reserved word's text, ignoring case. "constant" starts a declaration,
		/// and a bare "end" is an error because the complete end keywords arrive as their own token
		/// kinds. this, me and global are checked for where they may appear. Every other reserved
		/// word is read and skipped.
		/// </summary>
		private void ParseReservedWord(Token next)
		{
			string text = this.TokenText(next);

			if (string.Compare(text, "constant", true) == 0)
			{				
				this.ParseConstantDeclaration(next);
			}
			else if (string.Compare(text, "end", true) == 0)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnfinishedEndExpression", "Unfinished End expression"),
					next);
			}
			else if (string.Compare(text, "this", true) == 0 ||
				string.Compare(text, "me", true) == 0 ||
				string.Compare(text, "global", true) == 0)
			{
				// With only the program type on the stack, these keywords are reported as outside
				// a class. They are also reported inside an operator method. In both cases the
				// error is recorded and the word is still read.
				if (this.typeStack.Count == 1)
				{					
					this.errors.Add(new DocumentParseException(
						Localization.Localize("SyntaxErrors", "KeywordInvalidOutsideClass", "The keyword '{0}' can only be used within a class", text),
						next));
				}				
				else if (this.currentBlockObject is CodeMemberMethod &&
					this.currentBlockObject.UserData.Contains("IsOperator"))
				{
					this.errors.Add(new DocumentParseException(
						Localization.Localize("SyntaxErrors", "KeywordInvalidInOperator", "The keyword '{0}' is not valid within an operator method", text),
						next));
				}

				this.ParseReservedWord();
			}
			else 
			{
				this.ParseReservedWord();
			}
		}

		/// <summary>
		/// The end keyword must match the kind of the current type; for example, End Class on an
		/// interface throws. The EndPosition recorded is the start of the end keyword, and PopType
		/// then makes the program type current again.
		/// </summary>
		private void ParseEndClass(Token next)
		{
			bool isInterface = next.ID == (int)TokenKey.EndInterfaceReservedWordToken;

			if (this.currentType.IsInterface != isInterface)
			{
				if (isInterface)
				{
					throw new DocumentParseException(
						Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Interface"),
						next);
					
				}
				else
				{
					throw new DocumentParseException(
						Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Class"),
						next);
				}
			}

			this.currentType.UserData["EndPosition"] = this.GetPosition(this.stream.Read());
			this.PopType();

			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		/// <summary>
		/// EndPosition is recorded, the method is closed and the keyword is read before the kind
		/// check. So End Function after a Method still closes that member, and the mismatch becomes
		/// a non-fatal error that only skips the rest of the line.
		/// </summary>
		private void ParseEndFunction(Token next)
		{
			if (this.currentMethod == null)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Function"),
					next);
			}

			this.currentMethod.UserData["EndPosition"] = this.GetPosition(next);
			this.currentMethod = null;
			this.stream.Read();

			if (!this.isFunction)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Function"),
					next);
			}

			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		/// <summary>
		/// Mirror of ParseEndFunction: the member is closed first, then End Method after a Function
		/// or Operator (isFunction true) is reported.
		/// </summary>
		private void ParseEndMethod(Token next)
		{
			if (this.currentMethod == null)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Method"),
					next);
			}

			this.currentMethod.UserData["EndPosition"] = this.GetPosition(next);
			this.currentMethod = null;
			this.stream.Read();

			if (this.isFunction)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Method"),
					next);
			}

			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		/// <summary>
		/// Valid only when the program type alone is on the stack, so every class must be closed
		/// first; otherwise the error is fatal. It pops directly because PopType refuses to remove
		/// the last entry, and the null currentType makes later member headers fail their location
		/// checks.
		/// </summary>
		private void ParseEndNamespace(Token next)
		{
			if (this.typeStack.Count != 1)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", "End Program"),
					next,
					true);
			}
			this.currentType.UserData["EndPosition"] = this.GetPosition(next);
			this.typeStack.Pop();
			this.currentType = null;
			this.stream.Read();
		}

		/// <summary>
		/// Requires the given token to be the first non-whitespace token on its line. It passes at
		/// stream position 0, when the token right before it is a line terminator, or when only
		/// whitespace goes back to a terminator or the document start. For "x = 1 If", stepping
		/// back past the space reaches "1" and it throws. The error points at the current stream
		/// token rather than at the tested token.
		/// </summary>
		private void AssertIsLineStartToken(Token test, string ErrorMessage)
		{
			if ( this.stream.Position == 0 )
			{
				return;
			}

			// A separate stream opened at the tested token, so walking backwards does not move the
			// main cursor.
			TokenStream back = this.document.GetTokenStream(test);

			Token tolook = back.Peek();
			TokenKey key = 
				(TokenKey) tolook.ID;

			Token look = back.ReadReverse();
			TokenKey t = 
				(TokenKey) look.ID;

			if (SyntaxEditorHelper.IsLineTerminatorToken(t))
			{
				return;
			}

			bool ok = false;
			// Each whitespace token is checked for being a line terminator, which passes; the
			// first non-whitespace token ends the walk with a failure.
			while (back.Position > 0)
			{
				Token reverse = back.ReadReverse();
				TokenKey rt = 
					(TokenKey) reverse.ID;
				
				if (!reverse.IsWhitespace)
				{
					break;
				}
				
				if (SyntaxEditorHelper.IsLineTerminatorToken(rt))
				{
					ok = true;
					break;				
				}
			}
			
			// Position 0 means only whitespace lies between the token and the start of the
			// document.
			if (back.Position == 0 || ok)
			{
				return;
			}

			throw new DocumentParseException(ErrorMessage, this.stream.Peek());
		}

		/// <summary>
		/// Raises a DocumentParseException at the next unread token when the condition is false.
		/// </summary>
		private void Assert(bool Condition, string ErrorMessage)
		{
			if (!Condition)
			{
				throw new DocumentParseException(ErrorMessage, this.stream.Peek());
			}
		}

		/// <summary>
		/// Runs once per main-loop token before dispatch. A block opener must start its line and
		/// pushes its key onto blockStack; the handler then pushes the matching code object. A
		/// block closer must also start its line, and pops both stacks when it fits the innermost
		/// opener.
		/// </summary>
		private void CheckBlockDelimiters(Token next, TokenKey tokenKey)
		{
			
			if (blockCodeObjects.Count > 0)
			{
				this.currentBlockObject = blockCodeObjects.Peek();
			}
			else
			{
				currentBlockObject = null;
			}

			if (SyntaxEditorHelper.IsBlockStartToken(tokenKey))
			{
				// The error text uses the token's pattern, except for start-method tokens, where
				// the actual document text is shown.
				string t = SyntaxEditorHelper.GetTokenPattern(next);
				if (tokenKey == TokenKey.StartMethodReservedWordToken)
				{
					t = this.TokenText(next);
				}

				if (stream.Position > 0)
				{
					Token previous = stream.PeekReverse();
					
					// An opener keyword directly after "." or another punctuation token does not
					// open a block: nothing is pushed and the line-start check is skipped.
					if (TokenText(previous) == "." || previous.ID == (int)TokenKey.PunctuationToken)
					{
						return;
					}
				}
				this.AssertIsLineStartToken(
					next,
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", t));

				this.blockStack.Push(tokenKey);
			}
			else if (SyntaxEditorHelper.IsBlockEndToken(tokenKey))
			{
				this.AssertIsLineStartToken(
					next,
					Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", SyntaxEditorHelper.GetTokenPattern(next)));

				if (blockCodeObjects.Count > 0)
				{
					// The end keyword has not been read yet, so the current position is its start.
					// The block object gets that EndPosition even when the keyword turns out not
					// to match.
					this.blockCodeObjects.Peek().UserData["EndPosition"] = this.GetPosition();
				}

				if (this.blockStack.Count == 0)
				{
					throw new DocumentParseException(
						Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", SyntaxEditorHelper.GetTokenPattern(next)),
						next);
				}

				// Looks up which end keywords close the innermost opener. On a match both stacks
				// pop together. On a mismatch, for example a While end keyword closing an If, an
				// Expected error naming the first allowed end keyword is recorded and the stacks
				// stay as they were.
				List<TokenKey> endTokens = SyntaxEditorHelper.GetBlockEndTokens(this.blockStack.Peek());
				if (endTokens.Contains(tokenKey))
				{					
					this.blockStack.Pop();
					this.currentBlockObject = this.blockCodeObjects.Pop();
				}
				else
				{					
					this.errors.Add(
							new DocumentParseException(
							Localization.Localize("SyntaxErrors", "ExpectedSymbol", "Expected '{0}'", SyntaxEditorHelper.GetTokenPattern(endTokens[0])),
							next));
					
				}
			}
		}

#region Parsing

		/// <summary>
		/// Reads one token and ignores it.
		/// </summary>
		private void ParseReservedWord()
		{
			this.stream.Read();
		}

		/// <summary>
		/// Identifiers in bodies are only stepped over. Before the Program header they are an
		/// error, and the token is read before the throw.
		/// </summary>
		private void ParseIdentifier()
		{
			Token token = this.stream.Read();
			if (this.typeStack.Count == 0)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "UnexpectedIdentifier", "Unexpected identifier"),
					token);
			}
		}

		bool IsReservedWord(string Identifier)
		{
			if (GrammarDefinition.IsReservedWord(Identifier))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Position of the next unread token, without moving the cursor.
		/// </summary>
		private Position GetPosition()
		{
			return this.GetPosition(this.stream.Peek());
		}

		/// <summary>
		/// Turns the token's start offset into a document position through the document's offset
		/// mapping.
		/// </summary>
		private Position GetPosition(Token token)
		{
			return this.document.OffsetToPosition(token.StartOffset);
		}

		/// <summary>
		/// Parses "Constant Name As Type = literal". The keyword must start its line and is
		/// rejected in interfaces and structures. Inside a method it is recorded as an error, but
		/// the declaration is still added to that method's statements.
		/// </summary>
		private void ParseConstantDeclaration(Token keywordToken)
		{
			AssertIsLineStartToken(keywordToken, Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", SyntaxEditorHelper.GetTokenPattern(keywordToken)));

			if (this.currentType.IsInterface)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "InvalidConstantInInterface", "An Interface cannot define constants."),
					keywordToken);
			}
			else if (this.currentType.IsStruct)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "InvalidConstantInStructure", "A Structure cannot define constants"),
					keywordToken);
			}
			else if (this.currentMethod != null)
			{
				this.errors.Add(new DocumentParseException(
					Localization.Localize("SyntaxErrors", "InvalidLocalConstant", "Constants may only be defined at the global level"),
					keywordToken));
			}

			#region Set Code Object & Pass 2 stuff
			// Built with a placeholder name, the shared unknown type and the current position, so
			// the finally block has something to add even if parsing stops early.
			CodeVariableDeclarationStatement vd = new CodeVariableDeclarationStatement();
			vd.Name = this.CreateTemporaryName();
			vd.Type = unknownTypeReference;
			vd.UserData["Position"] = this.GetPosition();
			#endregion Set Code Object & Pass 2 stuff

			CodeLocation start = this.GetLocation(keywordToken);
			CodeLocation end = start;

			try
			{
				this.stream.Read(); // Consume Define
				this.ConsumeWhitespace();
				Token identifierToken = this.stream.Read();

				if (identifierToken.ID != (int)TokenKey.IdentifierToken)
				{
					throw new DocumentParseException(
						Localization.Localize("SyntaxErrors", "ExpectedConstantIdentifier", "Expected an identifier for the constant name"),
						identifierToken);
				}

				#region Set Code Object & Pass 2 Stuff
				vd.UserData["Position"] = this.GetPosition(identifierToken);
				vd.Name = this.TokenText(identifierToken);
				#endregion Set Code Object & Pass 2 Stuff

				// Reads the "As Type" part and leaves the stream just after the type name.
				vd.Type = this.ParseTypeDeclaration(false);
				end = this.GetLocation();
				vd.UserData["Range"] = new SourceRange(start, end);


				this.ConsumeWhitespace();
				Token assignmentToken = this.stream.Peek();

				// value assignments
				if (assignmentToken.ID != (int)TokenKey.EqualsToken)
				{
					this.errors.Add(new DocumentParseException(
						Localization.Localize("SyntaxErrors", "ExpectedLiteralValue", "Expected a constant value to be assigned"),
						assignmentToken));

					this.errors.Add(new DocumentParseException(
						Localization.Localize("SyntaxErrors", "ExpectedConstantInitialValue", "Constants must be assigned a value when defined"),
						identifierToken));
				}
				else //phew.  We're good.  We should have a literal expression.
				{
					this.stream.Read(); //Consume '='

					this.ConsumeWhitespace();
					assignmentToken = this.stream.Peek();
					if (assignmentToken.ID != (int)TokenKey.BooleanToken &&
						assignmentToken.ID != (int)TokenKey.StringStartToken &&
						assignmentToken.ID != (int)TokenKey.IntegerNumberToken &&
						assignmentToken.ID != (int)TokenKey.RealNumberToken)
					{
						this.errors.Add(new DocumentParseException(
						Localization.Localize("SyntaxErrors", "ExpectedLiteralValue", "Expected a constant value to be assigned"),
						assignmentToken));
					}
				}
			}
			finally
			{
				// The finally block runs on success and on error. It skips the rest of the line,
				// then adds a local statement or a field that carries only the type and name; the
				// literal value is not stored. With neither a method nor a type open it throws,
				// and if the try already threw, that exception is replaced.
				this.ConsumeToEndOfLine();
				if (this.currentMethod != null)
				{
					this.currentMethod.Statements.Add(vd);
				}
				else
				{
					if (this.currentType == null)
					{
						throw new DocumentParseException(
							Localization.Localize("SyntaxErrors", "InvalidConstantDeclaration", "This location is not valid for a constant declaration"),
							keywordToken);
					}
					else
					{
						this.currentType.Members.Add(
							new CodeMemberField(vd.Type, vd.Name));
					}
				}
			}
		}

		/// <summary>
		/// Looks backward from the current stream position; the forToken argument is not used. If
		/// the previous token is whitespace and the one before it is a Public or Private token,
		/// that modifier token is returned. For "Private Define x As Integer", with the stream at
		/// Define, the Private token is returned. Working on a clone leaves the main cursor where
		/// it was.
		/// </summary>
		Token GetAccessModifierToken(Token forToken)
		{
			TokenStream cloned = this.stream.Clone();
			// go backwards past the previous whitespace and find an 
			// access modifier token.
			if (cloned.ReadReverse().IsWhitespace)
			{
				Token previous = cloned.ReadReverse();

				if (previous.ID == (int)TokenKey.PublicReservedWordToken)
				{
					return previous;
				}
				else if (previous.ID == (int)TokenKey.PrivateReservedWordToken)
				{					
					return previous;
				}
			}
			return null;
		}

		/// <summary>
		/// Checks a separate modifier token before the current position first. It then checks
		/// whether the token's own text begins with public or private, ignoring case, and otherwise
		/// defaults to Public.
		/// </summary>
		TokenKey GetAccessModifier(Token fromToken)
		{
			TokenStream cloned = this.stream.Clone();
			// go backwards past the previous whitespace and find an 
			// access modifier token.
			if (cloned.ReadReverse().IsWhitespace)
			{
				Token previous = cloned.ReadReverse();

				if (previous.ID == (int)TokenKey.PublicReservedWordToken)
				{					
					return TokenKey.PublicReservedWordToken;
				}
				else if (previous.ID == (int)TokenKey.PrivateReservedWordToken)
				{					
					return TokenKey.PrivateReservedWordToken;
				}
			}

			if (this.IsAccessModifierSpecified(fromToken))
			{
				string tokentext = this.TokenText(fromToken);
				if (tokentext.StartsWith("public", StringComparison.InvariantCultureIgnoreCase))
				{
					return TokenKey.PublicReservedWordToken;
				}
				else if (tokentext.StartsWith("private", StringComparison.InvariantCultureIgnoreCase))
				{					
					return TokenKey.PrivateReservedWordToken;
				}
			}

			return TokenKey.PublicReservedWordToken;
		}

		/// <summary>
		/// Maps the modifier found by GetAccessModifier to member attributes; anything other than
		/// Private gives Public.
		/// </summary>
		MemberAttributes GetAccessAttributes(Token forToken)
		{
			if (this.GetAccessModifier(forToken) == TokenKey.PrivateReservedWordToken)
			{
				return MemberAttributes.Private;
			}
			return MemberAttributes.Public;
		}

		/// <summary>
		/// Parses "[Public|Private] Define Name As Type". When a modifier token is present, the
		/// modifier must start the line instead of the keyword. Interfaces and structures reject
		/// variables. On success or failure, the finally block adds a local statement to the open
		/// method or a field with the chosen access to the current type.
		/// </summary>
		private void ParseVariableDeclaration(Token keywordToken)
		{
			Token access = GetAccessModifierToken(keywordToken);
			if (access != null) 
			{
				this.AssertIsLineStartToken(access, Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", SyntaxEditorHelper.GetTokenPattern(access)));
			}
			else
			{
				this.AssertIsLineStartToken(keywordToken, Localization.Localize("SyntaxErrors", "UnexpectedKeyword", "Unexpected '{0}' keyword", SyntaxEditorHelper.GetTokenPattern(keywordToken)));
			}

			if (this.currentType.IsInterface)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "InvalidVariableInInterface", "An Interface cannot define variables"),
					keywordToken);
			}
			else if (this.currentType.IsStruct)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "InvalidVariableInStructure", "A Structure cannot define variables.  Remove the 'Define' keyword"),
					keywordToken);
			}

			CodeVariableDeclarationStatement vd = new CodeVariableDeclarationStatement();
			vd.Name = this.CreateTemporaryName();
			vd.Type = this.unknownTypeReference;
			vd.UserData["Position"] = this.GetPosition();

			CodeLocation start = this.GetLocation(keywordToken);
			CodeLocation end = start;

			MemberAttributes attribs = MemberAttributes.Public;
			if (IsAccessModifierSpecified(keywordToken))
			{
				 attribs = this.GetAccessAttributes(keywordToken);
				string accessName = "Public";
				if (attribs == MemberAttributes.Private)
				{
					accessName = "Private";
				}
				// A modifier on a local, or on a program-level variable (one or no type on the
				// stack), is reported as an error. For a program-level field, the modifier is
				// still applied.
				if (this.currentMethod != null)
				{
					this.errors.Add(new DocumentParseException(
						string.Format("The keyword '{0}' is not allowed on local variables", accessName),
						keywordToken));
				}
				else if(this.typeStack.Count <= 1)
				{
					this.errors.Add(new DocumentParseException(
						string.Format("The keyword '{0}' is not allowed on global variables", accessName),
						keywordToken));
				}				
			}

			try
			{
				this.stream.Read(); // Consume Define
				this.ConsumeWhitespace();
				Token identifierToken = this.stream.Read();

				if (identifierToken.ID != (int)TokenKey.IdentifierToken)
				{
					// A reserved word in the name slot is only recorded, and parsing carries on
					// with its text as the name. Any other non-identifier throws a non-fatal
					// error, and the finally block stores the placeholder name.
					if (identifierToken.ID == (int)TokenKey.ReservedWordToken)
					{
						this.errors.Add(new DocumentParseException(
							"Unexpected reserved word",
							identifierToken));
					}
					else
					{
						throw new DocumentParseException(
							"Expected an identifier for the variable name",
							identifierToken,
							false);
					}
				}

				vd.UserData["Position"] = this.GetPosition(identifierToken);
				vd.Name = this.TokenText(identifierToken);

				vd.Type = this.ParseTypeDeclaration(false);
				end = this.GetLocation();
				vd.UserData["Range"] = new SourceRange(start, end);
			}
			finally
			{
				this.ConsumeToEndOfLine();
				if (this.currentMethod != null)
				{
					this.currentMethod.Statements.Add(vd);
				}
				else
				{
					if (this.currentType == null)
					{
						throw new DocumentParseException(
							"This location is not valid for a variable declaration",
							keywordToken);
					}
					else
					{
						CodeMemberField field = new CodeMemberField(vd.Type, vd.Name);
						field.Attributes = attribs;
						this.currentType.Members.Add(field);
					}
				}
			}
		}

		/// <summary>
		/// True when the token's own text begins with "private" or "public" (ignoring case), or
		/// when a separate modifier token stands just before the current stream position.
		/// </summary>
		bool IsAccessModifierSpecified(Token token)
		{
			string text = this.TokenText(token);
			if (text.StartsWith("private", StringComparison.InvariantCultureIgnoreCase) ||
				text.StartsWith("public", StringComparison.InvariantCultureIgnoreCase) ||
				this.GetAccessModifierToken(token) != null)
			{
				return true;
			}
			return false;
		}

		CodeLocation GetLocation()
		{
			return this.GetLocation(this.stream.Peek());
		}

		/// <summary>
		/// Builds a location from the absolute offset, the zero-based line index and the column
		/// within that line. For example, a token at offset 57 on a line starting at offset 50 gets
		/// column 7.
		/// </summary>
		CodeLocation GetLocation(Token token)
		{
			int line = this.document.Lines.IndexOf(token.StartOffset);
			DocumentLine docLine = this.document.Lines[line];
			CodeLocation location = new CodeLocation(token.StartOffset, line, token.StartOffset - docLine.StartOffset);
			return location;

		}

		/// <summary>
		/// Returns Error1, Error2 and so on. Types and members keep this name when their real name
		/// token cannot be read.
		/// </summary>
		string CreateTemporaryName()
		{
			return string.Format("Error{0}", ++this.temporaryIdentifier);
		}

		/// <summary>
		/// Reads "As Name" and joins identifier, native-type and "." tokens into one dotted name;
		/// for example, "As System.Text.StringBuilder" gives "System.Text.StringBuilder". It stops
		/// at whitespace, '[', ')', '=' or a comment. A trailing "[...]" makes it a rank-1 array
		/// type. Each type token is highlighted, and the reference gets a range from the first type
		/// token to where reading stopped.
		/// </summary>
		private CodeTypeReference ParseTypeDeclaration(bool forParameterOrReturnType)
		{
			this.ConsumeWhitespace();
			this.AssertNotEOL();

			this.AssertReservedWord("As", true);
			this.ConsumeWhitespace();

			bool endedInGeneric = false;

			// A line terminator ends the name only after at least one piece has been read; before
			// that, AssertNotEOL throws "Unexpected end of line".
			TokenKey[] endTokens = new TokenKey[]
			{
				TokenKey.OpenSquareBraceToken,
				TokenKey.CloseParenthesisToken,
				TokenKey.LineTerminatorToken,
                TokenKey.EqualsToken
				
			};
			List<TokenKey> endTokenList = new List<TokenKey>(endTokens);

            CodeLocation start = this.GetLocation();
			string namespaces = "";
			while (this.stream.Position < this.stream.Length)
			{
				Token peek = this.stream.Peek();
				TokenKey peekToken = (TokenKey)peek.ID;

				if (peekToken == TokenKey.OpenSquareBraceToken ||
					peekToken == TokenKey.CloseParenthesisToken ||
                    peekToken == TokenKey.EqualsToken ||
					peekToken == TokenKey.CommentStartToken)
				{
					break;
				}

				if (namespaces == "")
				{
					this.AssertNotEOL();
				}
				else if (endTokenList.Contains(peekToken))
				{
					break;
				}

				Token next = this.stream.Read();
				TokenKey nextToken = (TokenKey)next.ID;

				// Whitespace after the name ends it, and that whitespace token has already been
				// read at this point.
				if (next.IsWhitespace || nextToken == TokenKey.EqualsToken)
				{
					break;
				}
				
				if (nextToken != TokenKey.NativeTypeToken &&
					nextToken != TokenKey.PunctuationToken &&
					nextToken != TokenKey.IdentifierToken)
				{
					throw new DocumentParseException(
						"Expected a type identifier",
						next,
						false);
				}


				next.CustomHighlightingStyle = typeHighlightingStyle;
				string nextText = this.TokenText(next);

				// Punctuation other than "." means the name runs into a list such as a generic
				// argument list. The loop stops, and the punctuation is stepped back over below.
				if (nextToken == TokenKey.PunctuationToken &&
					nextText != ".")
				{
					endedInGeneric = true;
					//($myGeneric, 'T)
					break;
				}
				else
				{
					namespaces += nextText;
				}				
			}
			if (namespaces == "")
			{
				throw new DocumentParseException(
					"Expected a type identifier",
					this.stream.Peek(),
					false);
			}

			// An unresolved name still gets a plain reference, so the caller always receives a
			// non-null type.
			DomTypeReference reference = typeResolver.Resolve(namespaces);
			if (reference == null)
			{
				reference = new DomTypeReference(namespaces);
			}

			SourceRange range = new SourceRange(start, this.GetLocation());
			((ISettableRange)reference).SetRange(
				range,
				range);

			if (endedInGeneric)
			{
				// Steps back so the caller, for example the parameter-list loop, sees the
				// punctuation that ended the name.
				this.stream.ReadReverse();
				return reference;
			}
			
			this.ConsumeWhitespace();
			this.AssertNotEOF();
            // Taken only when the next token is '['.
            if (!SyntaxEditorHelper.IsLineTerminatorToken(this.stream.Peek().ID) && this.stream.Peek().ID != (int)TokenKey.OpenParenthesisToken && this.stream.Peek().ID == (int)TokenKey.OpenSquareBraceToken)
			{
				// The rank is always 1 here; commas between the brackets are skipped, not counted.
				reference = new DomTypeReference(reference, 1);
				this.stream.Read();

				bool hasConstant = false;
				while (this.stream.Position < this.stream.Length)
				{
					ConsumeWhitespace();
					Token peek = this.stream.Peek();
					if (SyntaxEditorHelper.IsLineTerminatorToken(peek.ID))
					{
						this.errors.Add(new DocumentParseException(
							"Expected end of array rank specifier",
							peek,
							false));
						break;
					}
					
					if (peek.ID == (int)TokenKey.CloseSquareBraceToken)
					{
						this.stream.Read();
						break;
					}
					
					// For parameters, return types and properties, anything other than a comma
					// inside the brackets is an error, reported once per bracket pair. "As
					// Integer[10]" is accepted on a variable but raises one error on a parameter.
					if (forParameterOrReturnType && !hasConstant)
					{
						if (peek.ID != (int)TokenKey.PunctuationToken || this.TokenText(peek) != ",") // ","
						{
							DocumentParseException exception = new DocumentParseException(
								"Invalid array size expression",
								peek);

							this.errors.Add(exception);
							hasConstant = true;
						}
					}
					this.stream.Read();
				}
			}			
			return reference;
		}

		/// <summary>
		/// Parses a whole Structure block in its own loop, one "Name As Type" field per line, up to
		/// End Structure. It is allowed only at program level outside a method, and a bad location
		/// is fatal. The structure goes on blockCodeObjects but not on typeStack, so currentType
		/// stays the program type throughout.
		/// </summary>
		private void ParseStructure()
		{
			if (this.typeStack.Count > 1 || this.currentMethod != null)
			{
				throw new DocumentParseException(
					"This is not a valid location for a Structure",
					this.stream.Peek(),
					true);
			}

			CodeTypeDeclaration structure = new CodeTypeDeclaration();
			structure.Name = this.CreateTemporaryName();
			structure.UserData["Position"] = this.GetPosition();
			// Added to the namespace before its name is read, so a failed name leaves an
			// Error-numbered type in the DOM.
			this.rootNamespace.Types.Add(structure);

			// Push the structure so that identifier parsing can succeed
			this.blockCodeObjects.Push(structure);
			structure.IsStruct = true;
			this.AssertReservedWord("Structure", true);
			this.ConsumeWhitespace();
			Token nameToken = this.stream.Read();
			if (nameToken.ID != (int)TokenKey.IdentifierToken)
			{
				throw new DocumentParseException(
					"Expected a Structure identifier",
					nameToken);
			}
			structure.Name = this.TokenText(nameToken);
			structure.UserData["Position"] = this.GetPosition(nameToken);

			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
			this.ConsumeWhitespace(true);

			while (!this.EndOfFile())
			{
				// Blank lines and comments between fields are skipped, line breaks included.
				this.ConsumeWhitespace(true);
				this.AssertNotEOF();

				Token next = this.stream.Read();

				// The End Structure token is read here and never passes through
				// CheckBlockDelimiters. This code therefore pops one entry from each block stack
				// itself: the object pushed above and the key pushed when the Structure keyword
				// was dispatched.
				if (next.ID == (int)TokenKey.EndStructureReservedWordToken)
				{
					this.blockStack.Pop();
					this.blockCodeObjects.Pop();
					break;
				}

				// Within a structure body, anything other than a field name is a fatal error. Var
				// or Define gets its own message, and so does a method keyword.
				if (next.ID != (int)TokenKey.IdentifierToken)
				{
					if (next.ID == (int)TokenKey.ReservedWordToken)
					{
						string keyword = this.TokenText(next);
						if (string.Compare("var", keyword, true) == 0 ||
							string.Compare("define", keyword, true) == 0)
						{
							throw new DocumentParseException(
								"A Structure may not contain variables",
								next,
								true);
						}
						throw new DocumentParseException(
							"Expected an identifier",
							next,
							true);
					}
					else if (next.ID == (int)TokenKey.MethodReservedWordToken)
					{
						throw new DocumentParseException(
							"A Structure may not contain variables or functions",
							next,
							true);
					}
					
					throw new DocumentParseException(
						"Expected an identifier",
						next,
						true);
				}
				else
				{
					CodeMemberField field = new CodeMemberField();
					field.Name = this.TokenText(next);
					field.UserData["Position"] = this.GetPosition(next);
					// The field is added before its type is read. If ParseTypeDeclaration throws,
					// the field stays with no type, and the fatal error ends the parse.
					structure.Members.Add(field);
						
					field.Type = this.ParseTypeDeclaration(false);
					Token peek = this.stream.Peek();
					// Anything left after the type besides a comment is a non-fatal error recorded
					// without leaving the loop. The rest of the line is then skipped.
					if (!SyntaxEditorHelper.IsLineTerminatorToken(peek.ID))
					{
						if (!SyntaxEditorHelper.IsCommentToken(peek.ID))
						{
							this.errors.Add(new DocumentParseException(
								Localization.Localize("SyntaxErrors", "ExpectedEOL", "Expected end of line"),
								this.stream.Peek(),
								false));
						}
						this.ConsumeToEndOfLine();
					}
				}
			}
		}

		/// <summary>
		/// Opens a class or interface, which is allowed only when nothing above the program type is
		/// on the stack and no method is open. The new type is pushed on typeStack, becoming
		/// currentType, and on blockCodeObjects, and its Range covers the keyword and the name. An
		/// Implements list may follow on the same line; otherwise the line must end.
		/// </summary>
		private void ParseUserClass()
		{
			if (this.typeStack.Count > 1 || this.currentMethod != null)
			{
				throw new DocumentParseException(
					"This is not a valid location for a Class",
					this.stream.Peek(),
					true);
			}

			CodeLocation start = this.GetLocation();
			CodeTypeDeclaration userClass = new CodeTypeDeclaration();
			userClass.Name = CreateTemporaryName();
			userClass.UserData["Position"] = this.GetPosition();
			userClass.IsInterface = this.stream.Peek().ID == (int)TokenKey.InterfaceReservedWordToken; // define interface
			this.rootNamespace.Types.Add(userClass);
			this.PushType(userClass);
			
			// Push the userClass so that identifier parsing can succeed
			this.blockCodeObjects.Push(userClass);
			// The keyword text must be Class or Interface, ignoring case, and it is read here; for
			// example, "Interface Shape" names the interface Shape.
			this.AssertReservedWordInList(new string[] { "Class", "Interface" }, true);
			this.ConsumeWhitespace();


			Token nameToken = this.stream.Read();

			if (nameToken.ID != (int)TokenKey.IdentifierToken)
			{
				throw new DocumentParseException(
					"Expected a Class identifier",
					nameToken);
			}
			
			userClass.Name = this.TokenText(nameToken);
			userClass.UserData["Position"] = this.GetPosition(nameToken);
			userClass.UserData["Range"] = new SourceRange(start, this.GetLocation());			

			this.ConsumeWhitespace();
			Token peek = this.stream.Peek();
			if (peek.ID == (int)TokenKey.ImplementsReservedWordToken)
			{				
				this.ParseImplementsKeyword();
			}
			else
			{
				this.AssertIsEndOfLine();
			}			
		}

		/// <summary>
		/// Parses "[Public|Private] Function Name(params) As Type". It needs an open type and no
		/// open method, and anything else is fatal. The function is added to the type and becomes
		/// currentMethod before its name is read, so a failed header still leaves an Error-numbered
		/// member whose body is tracked. For example, "Function Add(a As Integer, b As Integer) As
		/// Integer" gives Add with two parameters and an Integer return type.
		/// </summary>
		private void ParseFunction()
		{
			if (this.currentType == null || this.currentMethod != null)
			{
				throw new DocumentParseException(
					"This is not a valid location for a Function",
					this.stream.Peek(),
					true);
			}

			Token firstToken = this.stream.Peek();

			CodeMemberMethod func = new CodeMemberMethod();
			func.Name = CreateTemporaryName();
			func.Attributes = MemberAttributes.Public;			
			func.UserData["Position"] = this.GetPosition();

			this.currentType.Members.Add(func);			
			this.currentMethod = func;

			// Push the method type so that identifier parsing can succeed
			this.blockCodeObjects.Push(func);			
			this.isFunction = true;

			this.stream.Read(); // Consume function reserved words

			this.ConsumeWhitespace();

			Token nameToken = this.stream.Read();
			func.Name = this.TokenText(nameToken);
			func.UserData["Position"] = this.GetPosition(nameToken);
			func.Attributes = MemberAttributes.Public;

			// A modifier is judged from the first token. Text starting with "Public" gives Public
			// and anything else gives Private. It is reported inside an interface or at program
			// level, but still applied.
			if (IsAccessModifierSpecified(firstToken))
			{				
				string access = this.TokenText(firstToken);
				if (access.StartsWith("Public", StringComparison.InvariantCultureIgnoreCase))
				{
					func.Attributes = MemberAttributes.Public;
					access = "Public";
				}
				else
				{
					func.Attributes = MemberAttributes.Private;
					access = "Private";
				}

				if (this.currentType.IsInterface)
				{
					this.errors.Add(new DocumentParseException(
						string.Format("They keyword '{0}' cannot be used in an interface", access),
						firstToken));
				}
				else if (this.typeStack.Count <= 1)
				{
					this.errors.Add(new DocumentParseException(
						string.Format("The keyword '{0}' is not allowed on global methods", access),
						firstToken));
				}
			}

			// A reserved word as the name is only recorded, and the header is still parsed. Any
			// other non-identifier throws.
			if (nameToken.ID != (int)TokenKey.IdentifierToken)
			{
				if (GrammarDefinition.IsReservedWord(func.Name))
				{
					this.errors.Add(new DocumentParseException(
						Localization.Localize("Compiler", "ReservedWord", "'{0}' is a reserved keyword", func.Name),
						nameToken));
				}
				else
				{
					throw new DocumentParseException(
						"Expected an identifier",
						nameToken);
				}
				
			}
			
			this.ConsumeWhitespace();
			this.AssertNotEOL();
			this.ParseParameterDefinitions(func);

			this.AssertNotEOL();
			func.ReturnType = this.ParseTypeDeclaration(true);		
		}

		/// <summary>
		/// Checks an "Implements A, B" list on a class header; it is valid only when a class is on
		/// top of the program type. The names are checked to be identifiers but are not stored on
		/// the type, and the loop ends at the line terminator, which is left unread.
		/// </summary>
		private void ParseImplementsKeyword()
		{
			//check if grandparent is a type (class)
			if (this.typeStack.Count != 2)
			{
				throw new DocumentParseException(
					"Unexpected Implements keyword",
					this.stream.Peek());
			}

			//consume implements keyword
			this.stream.Read();

			while (true)
			{
				this.ConsumeWhitespace();
				this.AssertNotEOL();

				Token name = this.stream.Read();
				if (name.ID != (int) TokenKey.IdentifierToken)
				{
					throw new DocumentParseException(
						"Expected an identifier",
						name,
						false);
				}

				this.ConsumeWhitespace();
				name = this.stream.Peek();
				// Any punctuation token here is treated as the separator and read along with the
				// whitespace after it.
				if (name.ID == (int)TokenKey.PunctuationToken) //comma punctuation
				{
					this.stream.Read(); //consume comma
					this.ConsumeWhitespace();
				}
				else if (SyntaxEditorHelper.IsLineTerminatorToken(this.stream.Peek().ID))
				{
					//we're done
					break;
				}
			}
		}

        /// <summary>
        /// Parses "Operator symbol(params) As Type" inside a class. The name token must be an
        /// operator, "=", or the word convert in any case. For "Operator + (a As Vector, b As
        /// Vector) As Vector", the method is named "+" and isFunction is set, so End Method after
        /// it is reported.
        /// </summary>
        void ParseOverloadedOperator()
        {
            if (this.typeStack.Count != 2)
            {
                throw new DocumentParseException(
                    "This is not a valid location for an Operator",
                    this.stream.Peek());
            }

            this.stream.Read(); //consume operator keyword
            this.ConsumeWhitespace();
            this.AssertNotEOL();
            this.GetPosition();
            CodeLocation start = this.GetLocation();

            CodeMemberMethod operatorMethod = new CodeMemberMethod();
            operatorMethod.Attributes = MemberAttributes.Public;
            // Pushed before the name is checked, so the block object exists even when the name is
            // rejected.
            this.blockCodeObjects.Push(operatorMethod);

            //if this is a cast operator, convert is a valid keyword there.
            Token nameToken = this.stream.Read();
            if (nameToken.ID != (int)TokenKey.OperatorToken &&
				nameToken.ID != (int)TokenKey.EqualsToken &&
                string.Compare(this.TokenText(nameToken), "convert", true) != 0)
            {
                throw new DocumentParseException(
                    "Expected an operator type",
                    nameToken);
            }

            operatorMethod.Name = this.TokenText(nameToken);
            // This key is what ParseEndOperator and the this/me/global check use to recognise an
            // operator method.
            operatorMethod.UserData["IsOperator"] = true;
            operatorMethod.UserData["Position"] = this.GetPosition(nameToken);
            operatorMethod.UserData["Range"] = new SourceRange(start, this.GetLocation());

            this.currentType.Members.Add(operatorMethod);
            this.currentMethod = operatorMethod;
            this.isFunction = true; //since we have to have a return type...

            this.ConsumeWhitespace();
            this.AssertNotEOL();
            this.ParseParameterDefinitions(operatorMethod);
            this.ConsumeWhitespace();
            this.AssertNotEOL();
            operatorMethod.ReturnType = this.ParseTypeDeclaration(true);
            this.AssertIsEndOfLine();
            // The range is set again here so it spans the full header up to the line end.
            operatorMethod.UserData["Range"] = new SourceRange(start, this.GetLocation());
        }

		/// <summary>
		/// Parses "[Public|Private] Property Name As Type" inside a class. The property is pushed
		/// on blockCodeObjects so that Get and Set find it as currentBlockObject. No method is
		/// opened, so declarations between the accessors fail the open-method checks or become
		/// fields.
		/// </summary>
		private void ParsePropertyDeclaration()
		{
			if (this.typeStack.Count != 2)
			{
				throw new DocumentParseException(
					"This is not a valid location for a Property",
					this.stream.Peek());
			}


			Token first = this.stream.Peek();

			MemberAttributes attribs = MemberAttributes.Public;

			string access;
			if (this.IsAccessModifierSpecified(first))
			{
				access = this.TokenText(first);
				if (access.StartsWith("public", StringComparison.InvariantCultureIgnoreCase))
				{
					access = "Public";
					attribs = MemberAttributes.Public;
				}
				else
				{
					access = "Private";
					attribs = MemberAttributes.Private;
				}

				// A modifier inside an interface is recorded as an error but still applied to the
				// property.
				if (this.currentType.IsInterface)
				{
					this.errors.Add(new DocumentParseException(
						string.Format("The keyword '{0}' cannot be used in an interface", access),
						first));
				}
			}
				
			this.stream.Read(); // Consume Property
			this.ConsumeWhitespace();
			this.AssertNotEOL();

			CodeMemberProperty memberProperty = new CodeMemberProperty();
			memberProperty.Attributes = attribs;

			this.blockCodeObjects.Push(memberProperty);

			Token nameToken = this.stream.Read();
			if (nameToken.ID != (int)TokenKey.IdentifierToken)
			{
				throw new DocumentParseException(
					"Expected an identifier",
					nameToken);
			}

			memberProperty.Name = this.TokenText(nameToken);
			this.currentType.Members.Add(memberProperty);

			this.ConsumeWhitespace();
			this.AssertNotEOL();

			memberProperty.Type = this.ParseTypeDeclaration(true);
		}

		/// <summary>
		/// Location problems are added to Errors instead of thrown, even the one flagged fatal. So
		/// parsing continues, and the constructor is still built and becomes the open member.
		/// </summary>
		void ParseConstructor()
		{
			Token firstToken = this.stream.Peek();

			if (this.currentType == null ||
				this.currentMethod != null ||
				this.typeStack.Count != 2)
			{
				errors.Add(new DocumentParseException(
					"This is not a valid location for a Constructor",
					firstToken,
					true));
			}
			else if (this.currentType.IsInterface)
			{
				errors.Add(new DocumentParseException(
					"An Interface cannot define constructors",
					firstToken));

			}
			else if (this.currentType.IsStruct)
			{
				errors.Add(new DocumentParseException(
					"A Structure cannot define constructors.",
					firstToken));
			}
			
			// Captured before the keyword is read, so Position marks the keyword itself.
			Position position = this.GetPosition();
			CodeLocation start = this.GetLocation();

			CodeMemberMethod constructor = new CodeMemberMethod();
			// End Constructor depends on this exact name.
			constructor.Name = "Constructor";
			constructor.Attributes = MemberAttributes.Public;

			this.blockCodeObjects.Push(constructor);

			this.stream.Read(); // Consume define / start
			this.ConsumeWhitespace();

			constructor.UserData["Position"] = position;
			constructor.UserData["Range"] = new SourceRange(start, this.GetLocation());

			this.currentType.Members.Add(constructor);

			this.currentMethod = constructor;
			this.isFunction = false;

			this.ConsumeWhitespace();
			this.AssertNotEOL();
			this.ParseParameterDefinitions(constructor);

			this.AssertIsEndOfLine();
			constructor.UserData["Range"] = new SourceRange(start, this.GetLocation());
		}

		/// <summary>
		/// For a StartMethodReservedWordToken the method becomes a CodeEntryPointMethod. Token text
		/// 'method main' or 'start method main' names it Main; otherwise the next token is the
		/// name.
		/// </summary>
		private void ParseMethod()
		{
			// The location check is fatal: a method needs an open type and no method already open.
			bool isStartMethod = this.stream.Peek().ID == (int)TokenKey.StartMethodReservedWordToken;

			if (this.currentType == null ||
				this.currentMethod != null)
			{
				throw new DocumentParseException(
					"This is not a valid location for a Method",
					this.stream.Peek(),
					true);
			}
			Token firstKeyword = this.stream.Peek();	
			Position position = this.GetPosition();
			CodeLocation start = this.GetLocation();
			CodeMemberMethod method = new CodeMemberMethod();
			method.Name = CreateTemporaryName();
			method.Attributes = MemberAttributes.Public;

			if (isStartMethod)
			{
				//convert to codeentrypointmethod to make nested statements behave correctly.
				method = new CodeEntryPointMethod();
				this.blockCodeObjects.Push(method);

				Token keywordToken = this.stream.Read();

                string tokenText = this.TokenText(keywordToken);
				// Parse for "[start] method main"
				if (string.Compare(tokenText, "method main", true) == 0 ||
					string.Compare(tokenText, "start method main", true) == 0)
				{
					method.Name = "Main";
					method.UserData["Position"] = this.GetPosition(keywordToken);
				} 
				else
				{
					this.ConsumeWhitespace();
					Token nameToken = this.stream.Read();
					method.Name = this.TokenText(nameToken);
					method.UserData["Position"] = this.GetPosition(nameToken);

					if (nameToken.ID != (int) TokenKey.IdentifierToken)
					{
						if (GrammarDefinition.IsReservedWord(method.Name))
						{
							errors.Add(new DocumentParseException(
								Localization.Localize("Compiler", "ReservedWord", "'{0}' is a reserved keyword", method.Name),
								nameToken));
						}
						else
						{
							throw new DocumentParseException(
								"Expected a Method identifier",
								nameToken);
						}
					}
				}
			}
			else
			{
				// If there are access modifiers, then check for the type of modifier.
				if (this.IsAccessModifierSpecified(firstKeyword))
				{
					string access = this.TokenText(firstKeyword);
					if (access.StartsWith("Public", StringComparison.InvariantCultureIgnoreCase))
					{
						method.Attributes = MemberAttributes.Public;
						access = "Public";
					}
					else
					{
						method.Attributes = MemberAttributes.Private;
						access = "Private";
					}

					if (this.currentType.IsInterface)
					{
						this.errors.Add(new DocumentParseException(
							string.Format("They keyword '{0}' cannot be used in an interface", access),
							firstKeyword));
					}
					else if (this.typeStack.Count <= 1)
					{
						this.errors.Add(new DocumentParseException(
							string.Format("The keyword '{0}' is not allowed on global methods", access),
							firstKeyword));
					}
				}

				this.blockCodeObjects.Push(method);

				this.stream.Read(); // Consume Define

				this.ConsumeWhitespace();

				Token nameToken = this.stream.Read();
				string name = this.TokenText(nameToken);
				method.Name = name;
				method.UserData["Position"] = this.GetPosition(nameToken);

				if (nameToken.ID != (int) TokenKey.IdentifierToken)
				{
					if (GrammarDefinition.IsReservedWord(method.Name))
					{
						this.errors.Add(new DocumentParseException(
							Localization.Localize("Compiler", "ReservedWord", "'{0}' is a reserved keyword", method.Name),
							nameToken));
					}
					else 
					{
						throw new DocumentParseException(
							"Expected a Method identifier",
							nameToken);
					}
				}
			}

			//All method parsing common logic
			method.UserData["Position"] = position;
			// Position now holds the header keyword's position, which replaced the name position
			// stored in each branch. The range is set now and widened after the parameter list.
			method.UserData["Range"] = new SourceRange(start, this.GetLocation());

			this.currentType.Members.Add(method);
			this.currentMethod = method;
			this.isFunction = false;

			this.ConsumeWhitespace();
			this.AssertNotEOL();
			this.ParseParameterDefinitions(method);

			this.AssertIsEndOfLine();

			method.UserData["Range"] = new SourceRange(start, this.GetLocation());
		}

		#region Parsing Statements
		/// <summary>
		/// Reads "(p1 As T1, ByRef p2 As T2)" into method.Parameters. A missing "(" is reported at
		/// the token just read, and a line end before ")" throws. ByRef is accepted silently, and
		/// ByVal is recorded as an error and skipped. In both cases the direction is not stored on
		/// the parameter.
		/// </summary>
		void ParseParameterDefinitions(CodeMemberMethod method)
		{
			if (this.stream.Read().ID != (int)TokenKey.OpenParenthesisToken) // OpenType Block (
			{
				throw new DocumentParseException(
					"Expected a parameter list",
					this.stream.PeekReverse(),
					false);
			}

			// Parameters and commas must alternate. A token other than a comma where one is due is
			// recorded and skipped, and the flag stays set until a comma arrives.
			bool expectComma = false;

			while (this.stream.Position < this.stream.Length)
			{
				this.ConsumeWhitespace();
				CodeLocation start = this.GetLocation();

				Token test = this.stream.Read();

				if (SyntaxEditorHelper.IsLineTerminatorToken(test.ID))
				{
					throw new DocumentParseException(
						"Expected end of parameter list",
						test,
						false);
				}

				string text = this.TokenText(test);

				if (test.ID == (int)TokenKey.CloseParenthesisToken) 
				{
					break;
				}
				else if (expectComma)
				{
					if (text != ",")
					{
						this.errors.Add(new DocumentParseException(
							"Expected a comma between parameters",
							test,
							false));
					}
					else
					{
						expectComma = false;
					}
				}
				else
				{

					if (test.ID == (int)TokenKey.ByRefParameter)
					{
						this.ConsumeWhitespace();
						this.AssertNotEOL("Expected a parameter declaration");
						test = this.stream.Read();
					}					
					else if (test.ID == (int)TokenKey.ByValParameter)
					{
						this.errors.Add(new DocumentParseException(
							"KPL does not use the 'ByVal' keyword.  Parameters are passed by value by default.",
							test));
						this.ConsumeWhitespace();
						this.AssertNotEOL("Expected a parameter declaration");
						test = this.stream.Read();
					}

                    //read reserved word (not type)
					if (test.ID != (int)TokenKey.IdentifierToken)
					{
                        this.errors.Add(new DocumentParseException(
                            "Expected a parameter identifier",
                            test,
                            false));
                        //if you have say "X, i as integer)" we need to catch it and stop earlier
                        while ((this.stream.Position < this.stream.Length) &&
                            (this.stream.Peek().ID != (int)TokenKey.IdentifierToken) &&
                            (this.stream.Peek().Key != "CloseParenthesisToken") &&
                            (!SyntaxEditorHelper.IsLineTerminatorToken(this.stream.Peek().ID)))
                        {
                            //we're waiting for a line terminator
                            this.stream.Read();
                        }
					}
					else
					{
						CodeParameterDeclarationExpression param = new CodeParameterDeclarationExpression();
						param.Name = this.TokenText(test);
						// Passing true makes array brackets on a parameter type accept only
						// commas.
						param.Type = this.ParseTypeDeclaration(true);

						param.UserData["Range"] = new SourceRange(start, this.GetLocation());
						method.Parameters.Add(param);

						expectComma = true;
					}
				}
			}
		}
		#endregion Parsing Statements

		/// <summary>
		/// Handles the Program header, which may appear only once; a second one is fatal. The
		/// program type becomes the bottom of typeStack and of blockCodeObjects. Its name is used
		/// for both the root namespace and the type, so "Program Hello" gives namespace Hello and
		/// type Hello.
		/// </summary>
		private void ParseNamespace()
		{
			if (this.topClass != null)
			{
				throw new DocumentParseException(
					"Unexpected Program keyword",
					this.stream.Peek(),
					true);
			}
			CodeTypeDeclaration programType = new CodeTypeDeclaration();
			programType.Name = this.CreateTemporaryName();
			programType.UserData["Position"] = this.GetPosition();

			this.PushType(programType);
			this.topClass = programType;

			this.rootNamespace.Types.Add(programType);

			// Push the class so that identifier parsing can succeed
			this.blockCodeObjects.Push(programType);

			this.AssertReservedWord("Program", true);
			this.ConsumeWhitespace();
			Token nameToken = this.stream.Read();

			if (nameToken.ID != (int)TokenKey.IdentifierToken)
			{
				throw new DocumentParseException(
					"Expected an identifier for the program name",
					nameToken,
					false);
			}
			
			this.rootNamespace.Name = this.TokenText(nameToken);
			programType.Name = this.TokenText(nameToken);
			programType.UserData["Position"] = this.GetPosition(nameToken);

			this.ConsumeWhitespace();
			this.AssertIsEndOfLine();
		}

		/// <summary>
		/// PushType and PopType keep currentType equal to the top of typeStack.
		/// </summary>
		private void PushType(CodeTypeDeclaration type)
		{
			this.typeStack.Push(type);
			this.currentType = type;
		}

		/// <summary>
		/// The program type at the bottom is never popped here; trying to do so is fatal. After a
		/// pop, the program type is current again.
		/// </summary>
		private void PopType()
		{
			if (this.typeStack.Count <= 1)
			{
				throw new DocumentParseException(
					"Unexpected End Class keyword",
					this.stream.Peek(),
					true);
			}

			this.typeStack.Pop();
			this.currentType = this.typeStack.Peek();
		}

		/// <summary>
		/// Compares the next token's text with each word, ignoring case, and throws non-fatal
		/// errors when the token is not a reserved word or matches none of them. The token is read
		/// only when Consume is true.
		/// </summary>
		private void AssertReservedWordInList(string[] ReservedWords, bool Consume)
		{
			this.AssertNotEOL();
			Token token = this.stream.Peek();

			if (!SyntaxEditorHelper.IsReservedWordToken(token.ID))
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "ExpectedKeyword", "Expected one of the following keywords: {0}", string.Join(", ", ReservedWords)),
					token,
					false);
			}

			string tokenText = this.document.GetTokenText(token);
			bool match = false;

			for (int i = 0; i < ReservedWords.Length; i++)
			{
				if (string.Compare(tokenText, ReservedWords[i], true) == 0)
				{
					match = true;
					break;
				}
			}

			if (!match)
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "ExpectedKeyword", "Expected one of the following keywords: {0}", string.Join(", ", ReservedWords)),
					token,
					false);
			}

			if (Consume)
			{
				this.stream.Read();
			}
		}

		/// <summary>
		/// Single-word form of the check above, for example "As" in ParseTypeDeclaration or
		/// "Program" in ParseNamespace.
		/// </summary>
		private void AssertReservedWord(string Text, bool Consume)
		{
			this.AssertNotEOL();
			Token token = this.stream.Peek();

			if (!SyntaxEditorHelper.IsReservedWordToken(token.ID) ||
				string.Compare(this.TokenText(token), Text, true) != 0)
			{
				throw new DocumentParseException(
					string.Format("Expected keyword {0}", Text),
					token,
					false);
			}

			if (Consume)
			{
				this.stream.Read();
			}
		}

		/// <summary>
		/// The error points at whatever Peek returns at the end of the stream.
		/// </summary>
		private void AssertNotEOF()
		{
			if (this.EndOfFile())
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "Error.UnexpectedEOF", "Unexpected end of file"),
					this.stream.Peek());
			}
		}

		private void AssertNotEOL()
		{
			this.AssertNotEOL(Localization.Localize("SyntaxErrors", "Error.UnexpectedEOL", "Unexpected end of line"));
		}

		/// <summary>
		/// Skips whitespace on the current line as a side effect, so the caller is left at the next
		/// significant token even when no error is thrown.
		/// </summary>
		private void AssertNotEOL(string message)
		{			
			this.ConsumeWhitespace();
			this.AssertNotEOF();
			if (SyntaxEditorHelper.IsLineTerminatorToken(this.stream.Peek().ID))
			{
				throw new DocumentParseException(
					message,
					this.stream.Peek(),
					false);
			}
		}

		/// <summary>
		/// Skips trailing whitespace and requires a line terminator next. The terminator is left
		/// unread for the main loop or ConsumeToEndOfLine.
		/// </summary>
		private void AssertIsEndOfLine()
		{
			this.ConsumeWhitespace();
			this.AssertNotEOF();
			Token peek = this.stream.Peek();
			if (!SyntaxEditorHelper.IsLineTerminatorToken(peek.ID))
			{
				throw new DocumentParseException(
					Localization.Localize("SyntaxErrors", "Error.ExpectedEOL", "Expected end of line"),
					this.stream.Peek(),
					false);
			}// LineTerminator (;)
		}

		/// <summary>
		/// Reads up to and including the closing token of a multi-line comment; reaching end of
		/// file first throws.
		/// </summary>
		private void ConsumeBlockComment()
		{
			Token token;
			do
			{
				this.AssertNotEOF();
				token = this.stream.Read();
			} while (token.ID != (int)TokenKey.MultiLineCommentEndToken);

		}

		/// <summary>
		/// Reads through the line terminator. It keeps going while the next token is a comment
		/// token, so a run of comment lines is used up in one call.
		/// </summary>
		private void ConsumeComment()
		{
			//since we don't really need to return to end-of-line
			//we can just pick the next one and let whitespace do the handling.
			Token token;
			do
			{
				this.AssertNotEOF();
				token = this.stream.Read();
			} while (token.ID != (int)TokenKey.LineTerminatorToken ||
				//keep going while the next line continues the comment.
				(this.stream.Position < this.stream.Length &&
				SyntaxEditorHelper.IsCommentToken(this.stream.Peek().ID)));
		}

		private void ConsumeWhitespace()
		{
			this.ConsumeWhitespace(false);
		}

		/// <summary>
		/// Reads whitespace and comment tokens and backslash tokens, the latter being the
		/// line-continuation workaround. It stops at end of document or at any other token. With
		/// ConsumeLineBreaks false it also stops at a line terminator. For "  x" it reads the two
		/// spaces and stops at x.
		/// </summary>
		private void ConsumeWhitespace(bool ConsumeLineBreaks)
		{
			Token token;
			while (!this.EndOfFile())
			{
				token = this.stream.Peek();
				//WORKAROUND use backslash to split lines
				if (((token.IsEndOfDocument ||
					//Not a whitespace or comment
					(!token.IsWhitespace &&
					 !SyntaxEditorHelper.IsCommentToken(token.ID))) &&
					 this.TokenText(token) != "\\") ||
					 //not a null multi-line
					 (!ConsumeLineBreaks &&
					  SyntaxEditorHelper.IsLineTerminatorToken(token.ID)))
				{
					break;
				}
				else
				{
					this.stream.Read();
				}
			}

			Token next = this.stream.Peek();
			// Comment starts are told apart by their key names: "MultiLineCommentStartToken"
			// starts with "Multi" and goes to ConsumeBlockComment, and the other comment start
			// goes to ConsumeComment. The recursion then skips anything after the comment.
			if (next.Key.EndsWith("CommentStartToken"))
			{
				if (next.Key.StartsWith("Multi"))
				{
					this.ConsumeBlockComment();
				}
				else
				{
					this.ConsumeComment();
				}
				//This is a key necessity - comments are the problem children
				//of syntax highlighting - because they're always distracting us
				//just interlace comment finding in before ConsumeWhitespace is
				//called again.
				this.ConsumeWhitespace(ConsumeLineBreaks);
			}
		}

		/// <summary>
		/// Skips every token up to, but not including, the next line terminator; at end of file it
		/// simply stops.
		/// </summary>
		private void ConsumeToEndOfLine()
		{
			Token test;
			while (!this.EndOfFile())
			{
				this.ConsumeWhitespace();
				this.AssertNotEOF();

				TokenKey key = (TokenKey)this.stream.Peek().ID;
				if (SyntaxEditorHelper.IsLineTerminatorToken(key))
				{
					return;
				}

				test = this.stream.Read();
				if (SyntaxEditorHelper.IsLineTerminatorToken(test.ID))
				{
					return;
				}
			}
		}

		/// <summary>
		/// True once the cursor is past the end or at the stream length.
		/// </summary>
		private bool EndOfFile()
		{
            return this.stream.IsPastEnd || !(this.stream.Position < this.stream.Length);
		}

		/// <summary>
		/// The document's source text for the token; keyword comparisons throughout the parser use
		/// this text.
		/// </summary>
		private string TokenText(Token token)
		{
			return this.document.GetTokenText(token);
		}
#endregion Parsing
	}
}
