/*
 * Turns parse nodes into Dom statements and expressions. CreateStatement dispatches each statement
 * kind, and expressions go through ConvertExpression, ConvertReference and the call and operator
 * builders. Every value headed for a typed place passes through Coerce. Errors are recorded, not
 * thrown: most builders return null after reporting one, and callers compare the error count from
 * before a step so that no second message piles onto a reported one. The state these methods share
 * is the locals with their block scopes, the loop depth that allows Break and Continue, and the
 * counter that names hidden Select locals.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Reflection;

using KPL.Extensibility;
using KPL.Extensibility.Libraries;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// Builds the statements and expressions of one member (a method, property accessor,
	/// operator, constructor or field initializer) into the Dom, resolving every name against the
	/// member's locals, its type, the other types of the program and the extension libraries, and
	/// reporting what does not fit into the shared error and warning lists.
	/// </summary>
	[Serializable]
	public class BuildContext
	{
		/// <summary>
		/// The error list, warnings and resolver are read from this type once, in the constructor,
		/// so setting Type later does not change them.
		/// </summary>
		DomTypeBuilder type;
		/// <summary>
		/// The type Me stands for when no scope instance is set; it starts equal to type.
		/// </summary>
		DomTypeBuilder selfType;
		/// <summary>
		/// When set, Me and unqualified names resolve against this type ahead of selfType and type.
		/// </summary>
		DomTypeBuilder scopeInstance;
		DomLocals locals;
		CodeMemberMethod method;
		CompileErrorList errors;
		CompileErrorList warnings;
		DomTypeResolver resolver;
		/// <summary>
		/// Number of While, Loop or For bodies being built around the current statement; Break and
		/// Continue are errors while it is zero.
		/// </summary>
		int loopDepth;
		/// <summary>
		/// Counts the Select statements built by this context so each hidden local gets its own
		/// name: $select0, $select1 and so on.
		/// </summary>
		int hiddenLocals;

		public BuildContext(DomTypeBuilder Type)
		{
			type = Type;
			selfType = Type;
			errors = Type.GetCompileErrors();
			warnings = Type.WarningList;
			resolver = Type.TypeResolver;
		}

		#region Properties

		/// <summary>
		/// The locals (parameters and variables) of the member being built.
		/// </summary>
		public DomLocals Parent
		{
			get { return locals; }
			set { locals = value; }
		}

		public CodeMemberMethod Method
		{
			get { return method; }
			set { method = value; }
		}

		public DomTypeBuilder Type
		{
			get { return type; }
			set { type = value; }
		}

		public DomTypeBuilder SelfType
		{
			get { return selfType; }
			set { selfType = value; }
		}

		public CompileErrorList Errors
		{
			get { return errors; }
		}

		public CompileErrorList Warnings
		{
			get { return warnings; }
		}

		/// <summary>
		/// The context is its own error sink: Add reports an error, Count counts them.
		/// </summary>
		public BuildContext CompileErrors
		{
			get { return this; }
		}

		public BuildContext Context
		{
			get { return this; }
		}

		/// <summary>
		/// Number of errors in the list taken from the type, not only those added here; callers
		/// take it before a step to learn whether that step reported anything.
		/// </summary>
		public int Count
		{
			get { return errors.Count; }
		}

		public DomTypeResolver TypeResolver
		{
			get { return resolver; }
		}

		DomTypeBuilder InstanceType
		{
			// The first of scope instance, self type and type that is not null.
			get { return scopeInstance != null ? scopeInstance : (selfType != null ? selfType : type); }
		}

		DomTypeReference ReturnType
		{
			get
			{
				// With no method, or one without a declared return type, the member counts as
				// returning nothing, so a Return with a value is refused.
				if(method == null || method.ReturnType == null)
					return DomTypeResolver.voidType;
				// A return type already in Dom form is used as it stands; otherwise it is
				// resolved, and one that does not resolve falls back to void.
				return method.ReturnType as DomTypeReference ?? resolver.Resolve(method.ReturnType) ?? DomTypeResolver.voidType;
			}
		}

		#endregion

		#region Errors and scope

		public CompileError Add(ParseNode Node, string Key, string Message)
		{
			return errors.Add(Node, Key, Message);
		}

		public CompileError Add(SourceRange Range, string Key, string Message)
		{
			return errors.Add(Range, Key, Message);
		}

		public void AddWarning(ParseNode Node, string Key, string Message)
		{
			warnings.Add(Node, Key, Message);
		}

		/// <summary>
		/// The message comes from StringResources under the Compiler section and Key, with Default
		/// and Args passed along.
		/// </summary>
		void Error(ParseNode Node, string Key, string Default, params object[] Args)
		{
			errors.Add(Node, Key, StringResources.GetString("Compiler", Key, Default, Args));
		}

		public bool IsInScope(string Name)
		{
			// With no locals set, no name counts as in scope.
			return locals != null && locals.IsNameInUse(Name);
		}

		public void SetScopeInstance(DomTypeBuilder Instance)
		{
			scopeInstance = Instance;
		}

		public bool IsValidVariableType(DomTypeReference Type)
		{
			if(Type == null)
				return false;
			// An array is valid when its element type is. Void and library types cannot be
			// variable types, so an array of a library type is refused too.
			if(Type.IsArray)
				return IsValidVariableType(Type.ElementType);
			return !Type.IsVoid && !Type.IsLibrary;
		}

		public DomTypeReference ResolveExpressionType(CodeExpression Expression)
		{
			return resolver.ResolveExpressionType(Expression);
		}

		static T Ranged<T>(T Item, ParseNode Node) where T : class
		{
			// Only items that accept a range get one; a null node leaves the item without one.
			if(Item is ISettableRange && Node != null)
				((ISettableRange)Item).SetRange(Node);
			return Item;
		}

		#endregion

		#region Types

		/// <summary>
		/// The type a ParamOrReturnTypeDeclaration ('As' TypeName [ArrayRank]) names.
		/// </summary>
		internal DomTypeReference ResolveTypeDeclaration(ParseNode Declaration)
		{
			// TypeName is looked for first, then a plain Identifier; with neither, the empty name
			// is what gets resolved.
			ParseNode nameNode = Declaration.SelectFirst(SymbolKey.TypeName);
			if(nameNode == null)
				nameNode = Declaration.SelectFirst(SymbolKey.Identifier);
			string name = nameNode == null ? "" : GetDottedName(nameNode);

			DomTypeReference elementType = resolver.Resolve(name);
			if(elementType == null)
			{
				Error(nameNode != null ? nameNode : Declaration, "TypeNotDefined", "Type {0} is not defined", name);
				// An undefined type is reported and replaced by the any type so the rest of the
				// declaration can still be built.
				elementType = DomTypeResolver.objectType;
			}
			Ranged(elementType, nameNode);

			ParseNode rank = Declaration.SelectFirst(SymbolKey.ArrayRank);
			if(rank == null)
				return elementType;

			ParseNodeList sizes = new ParseNodeList();
			rank.Select(SymbolKey.RankSize, sizes);
			// The rank is the number of RankSize nodes, at least 1.
			DomTypeReference arrayType = new DomTypeReference(elementType, Math.Max(1, sizes.Count));
			int given = 0;
			for(int i = 0; i < sizes.Count; i++)
			{
				// A RankSize with a child carries a size expression, while an empty one only holds
				// a place. E.g. (3, 4) gives two given sizes, and (,) gives rank 2 with none.
				if(sizes[i].Nodes.Count > 0)
				{
					given++;
					arrayType.RankSpecifiers.Add(sizes[i].Nodes[0]);
				}
			}
			// Sizes must be given for every dimension or for none. A mix such as (3, ) is
			// reported, and all sizes are dropped.
			if(given != 0 && given != sizes.Count)
			{
				Error(rank, "InvalidTypeRankSpecifier", "Invalid array size expression");
				arrayType.RankSpecifiers.Clear();
			}
			Ranged(arrayType, Declaration);
			return arrayType;
		}

		static string GetDottedName(ParseNode Node)
		{
			// Terminal texts are joined left to right with nothing added between them.
			if(Node.IsTerminal)
				return Node.Text;
			System.Text.StringBuilder name = new System.Text.StringBuilder();
			for(int i = 0; i < Node.Nodes.Count; i++)
				name.Append(GetDottedName(Node.Nodes[i]));
			return name.ToString();
		}

		/// <summary>
		/// The language type of a runtime type seen in a library signature.
		/// </summary>
		DomTypeReference FromRuntimeType(Type Runtime)
		{
			// A ByRef parameter type is treated as the type it refers to.
			if(Runtime.IsByRef)
				Runtime = Runtime.GetElementType();
			if(Runtime.IsArray)
				return new DomTypeReference(FromRuntimeType(Runtime.GetElementType()), Runtime.GetArrayRank());
			if(Runtime == typeof(int)) return DomTypeResolver.intType;
			// The language's Decimal is a double at run time.
			if(Runtime == typeof(double)) return DomTypeResolver.decimalType;
			if(Runtime == typeof(bool)) return DomTypeResolver.boolType;
			if(Runtime == typeof(string)) return DomTypeResolver.stringType;
			if(Runtime == typeof(void)) return DomTypeResolver.voidType;
			// Any other type is looked up by full name, and an unknown one still gets a reference
			// carrying that name.
			DomTypeReference reference = resolver.Resolve(Runtime.FullName);
			return reference != null ? reference : new DomTypeReference(Runtime.FullName);
		}

		/// <summary>
		/// The language type of a type reference in a library's CodeDom description.
		/// </summary>
		DomTypeReference FromLibraryReference(CodeTypeReference Reference)
		{
			// A null reference stands for a method with no return value.
			if(Reference == null)
				return DomTypeResolver.voidType;
			// [ArrayTypeAlias("Any")] names an array of the any type.
			if(Reference.ArrayRank > 0 && string.Compare(Reference.BaseType, "Any", true) == 0)
				return new DomTypeReference(DomTypeResolver.objectType, Reference.ArrayRank);
			DomTypeReference reference = resolver.Resolve(Reference);
			return reference != null ? reference : new DomTypeReference(Reference.BaseType);
		}

		#endregion

		#region Conversions

		/// <summary>
		/// A conversion of Value from one type to another, done by the program at run time.
		/// </summary>
		public CodeExpression BuildCast(ParseNode Node, DomTypeReference From, DomTypeReference To, CodeExpression Value)
		{
			// Node may be null, as PromoteNumeric passes none; the cast then gets no source range.
			DomCastExpression cast = new DomCastExpression(To, From, Value);
			if(Node != null)
				((ISettableRange)cast).SetRange(Node);
			return cast;
		}

		/// <summary>
		/// Value made fit for a place of type Target: a conversion operator, an Integer widened to
		/// Decimal, anything turned into text for a String, a value of the any type cast (with a
		/// warning). A value that cannot fit is reported with Key at Node, unless building it
		/// already reported an error; null is returned then.
		/// </summary>
		internal CodeExpression Coerce(ParseNode Node, CodeExpression Value, DomTypeReference Target, string Key, int ErrorCount)
		{
			// Null means building the value already failed, so it passes through as null.
			if(Value == null)
				return null;
			DomTypeReference valueType = ResolveExpressionType(Value);
			// Same type: no conversion is needed, but a structure read from storage is copied.
			if(DomTypeResolver.AreEqual(Target, valueType))
				return CopyStructure(Value, valueType);
			// Nothing, the null reference, fits any non-primitive, non-String type as it is.
			if(Value is DomNullVariableReference && !Target.IsPrimitive && !Target.IsString)
				return Value;
			// A conversion operator is looked for on the value's type first, then on the target's.
			if(valueType.IsExplicitCastDefined(valueType, Target))
				return valueType.BuildExplicitCast(valueType, Target, Value);
			if(Target.IsExplicitCastDefined(valueType, Target))
				return Target.BuildExplicitCast(valueType, Target, Value);
			// An assignable value may still need a Dom cast: Integer into Decimal, e.g. 3 stored
			// in a Decimal variable, or a typed value into the any type.
			if(Target.CanAssign(valueType))
			{
				if(Target.IsNumeric && valueType.IsNumeric)
					return BuildCast(Node, valueType, Target, Value);
				if(Target.IsAny && !valueType.IsAny)
					return BuildCast(Node, valueType, Target, Value);
				return Value;
			}
			// Any non-void value can be turned into text by a cast to String.
			if(Target.IsString && !valueType.IsVoid)
				return BuildCast(Node, valueType, DomTypeResolver.stringType, Value);
			// A value of the any type is let through to any non-void target behind a cast, with a
			// warning.
			if(valueType.IsAny && !Target.IsVoid)
			{
				AddWarning(Node, "WarningObjectCast", StringResources.GetString("Compiler", "WarningObjectCast",
					"This value is of type {0}. An error may occur when it is converted to type {1}", valueType.BaseType, Target));
				return new DomCastExpression(Target, valueType, Value);
			}
			// If building Value already added an error since ErrorCount was taken, the mismatch is
			// not reported a second time.
			if(errors.Count == ErrorCount)
			{
				if(Key == "AssignTypeMismatch")
					Error(Node, Key, "Cannot assign a value of type {0} to a variable of type {1}", valueType, Target);
				else
					Error(Node, Key, "Cannot convert a value of type {0} to type {1}", valueType, Target);
			}
			return null;
		}

		/// <summary>
		/// A structure is a value: one read from a variable, field or array element is copied
		/// (its Clone method) before it is stored elsewhere.
		/// </summary>
		CodeExpression CopyStructure(CodeExpression Value, DomTypeReference ValueType)
		{
			// Only structures read from a variable, field or array element are copied; a newly
			// made object or a call result is passed on as it is.
			DomTypeBuilder structure = ValueType.TypeBuilder;
			if(structure == null || !structure.IsStruct ||
				!(Value is DomVariableReference || Value is DomFieldReference || Value is DomArrayIndex))
				return Value;
			for(int i = 0; i < structure.Methods.Count; i++)
			{
				// The copy uses a parameterless method named exactly Clone (the comparison is
				// case-sensitive); a structure without one is not copied.
				if(structure.Methods[i].Name == "Clone" && structure.Methods[i].Parameters.Count == 0)
					return new DomMethodInvoke(new DomMethodReference(ValueType, Value, structure.Methods[i]));
			}
			return Value;
		}

		CodeExpression ConvertTo(ParseNode Node, DomTypeReference Target, string Key)
		{
			// The count is taken before the value is built so that Coerce can tell whether
			// building it already failed.
			int errorCount = errors.Count;
			return Coerce(Node, ConvertExpression(Node), Target, Key, errorCount);
		}

		CodeExpression ConvertCondition(ParseNode Node)
		{
			int errorCount = errors.Count;
			CodeExpression condition = ConvertExpression(Node);
			// A failed condition becomes False so that the enclosing statement can still be built.
			if(condition == null)
				return DomPrimitive.FromBool(false);
			if(!ResolveExpressionType(condition).IsBoolean)
			{
				// Reported only when building the condition added no error of its own.
				if(errors.Count == errorCount)
					Error(Node, "BooleanExpected", "A condition must be a Boolean expression, not {0}", ResolveExpressionType(condition));
				return DomPrimitive.FromBool(false);
			}
			return condition;
		}

		#endregion

		#region Statements

		/// <summary>
		/// The Dom statement for one statement node, or null when nothing is to be emitted.
		/// </summary>
		public CodeStatement CreateStatement(ParseNode Node)
		{
			switch(Node.Key)
			{
				case SymbolKey.VariableDeclaration:
				case SymbolKey.ConstantDeclaration:
					return CreateVariableDeclaration(Node);
				case SymbolKey.AssignStatement:
					return CreateAssignStatement(Node);
				case SymbolKey.CallStatement:
					return CreateCallStatement(Node);
				case SymbolKey.IfStatement:
				case SymbolKey.ElseIfClause:
					return CreateIfStatement(Node);
				case SymbolKey.WhileStatement:
				case SymbolKey.LoopStatement:
					return CreateLoopStatement(Node);
				case SymbolKey.ForStatement:
					return CreateForStatement(Node);
				case SymbolKey.SelectStatement:
					return CreateSelectStatement(Node);
				case SymbolKey.ReturnStatement:
					return CreateReturnStatement(Node);
				case SymbolKey.ContinueStatement:
				case SymbolKey.BreakStatement:
					// Break and Continue outside a While, Loop or For body are reported and
					// produce no statement.
					if(loopDepth == 0)
					{
						Error(Node, "JumpOutsideLoop", "'{0}' can only be used inside a loop", Node.Text);
						return null;
					}
					if(Node.Key == SymbolKey.BreakStatement)
						return new DomBreakStatement(Node.Range);
					// Only Break is given a source range.
					return new DomContinueStatement(1);
				case SymbolKey.DebugBreakStatement:
					// The statement's range gives it a sequence point, so a break stops on its line.
					DomDebugLineInfo debugBreak = new DomDebugLineInfo(Node.Range);
					debugBreak.Comment = new CodeComment("DebugBreak");
					return debugBreak;
			}
			return null;
		}

		void AddStatements(ParseNode Block, CodeStatementCollection Target)
		{
			if(Block == null)
				return;
			// Each block opens its own scope on the locals, and the scope is closed after the
			// block's last statement.
			if(locals != null)
				locals.BeginScope();
			for(int i = 0; i < Block.Nodes.Count; i++)
			{
				CodeStatement statement = CreateStatement(Block.Nodes[i]);
				// Statements that failed, or that emit nothing, come back null and are left out.
				if(statement != null)
					Target.Add(statement);
			}
			if(locals != null)
				locals.EndScope();
		}

		CodeStatement CreateVariableDeclaration(ParseNode Node)
		{
			ParseNode start = Node.SelectFirst(SymbolKey.VariableStart);
			// The name is the first identifier under VariableStart when there is one, else the
			// first under the declaration itself.
			ParseNode nameNode = (start != null ? start : Node).SelectFirst(SymbolKey.Identifier);
			string name = nameNode.Text;

			DomTypeReference variableType = DomTypeReference.FromParseNode(this, Node);
			// An invalid type is reported, but the declaration is still built.
			if(!IsValidVariableType(variableType))
				Error(Node, "InvalidVariableType", "{0} is not a valid variable type", variableType.ToString());

			// A duplicate name is reported, and the declaration is returned but not added to the
			// locals, so later uses of the name still reach the first declaration.
			bool duplicate = locals != null && locals.IsNameInUse(name);
			if(duplicate)
				Error(nameNode, "DuplicateVariableDeclaration", "A variable called '{0}' is already defined", name);

			DomVariableDeclaration declaration = new DomVariableDeclaration(Node, variableType, name);
			((ISettableRange)declaration).SetRange(Node);

			int eq = Node.IndexOf(SymbolKey.Eq);
			if(eq != -1 && eq + 1 < Node.Nodes.Count)
			{
				ParseNode valueNode = Node.Nodes[eq + 1];
				if(valueNode.Key == SymbolKey.ArrayInitExpression)
					declaration.InitExpression = ParseArrayInitExpression(variableType, valueNode);
				else
					declaration.InitExpression = ConvertTo(valueNode, variableType, "AssignTypeMismatch");
			}
			else
			{
				// Without an initializer the variable gets the default value of its type.
				declaration.InitExpression = variableType.CreateDefaultValue(this, true);
			}

			if(!duplicate && locals != null)
				locals.AddVariable(declaration);
			return declaration;
		}

		CodeStatement CreateAssignStatement(ParseNode Node)
		{
			ParseNode leftNode = Node.Nodes[0];
			int errorCount = errors.Count;
			// The left side is built for writing, so a property that cannot be read is still
			// accepted as the target.
			CodeExpression left = ConvertReference(leftNode, true);
			if(left == null)
				return null;

			// Only a non-constant variable, a writable field or property, or an array element can
			// be assigned; calls, Me, type names and constants cannot.
			if(left is DomVariableReference && ((DomVariableReference)left).IsConstant ||
				left is DomFieldReference && !((DomFieldReference)left).IsWritable ||
				!(left is DomVariableReference || left is DomFieldReference || left is DomArrayIndex))
			{
				if(errors.Count == errorCount)
					Error(leftNode, "CannotAssign", "A value cannot be assigned to {0}", left.ToString());
				return null;
			}

			DomTypeReference leftType = ResolveExpressionType(left);
			// The value is the last child, whatever lies between it and the target.
			ParseNode valueNode = Node.Nodes[Node.Nodes.Count - 1];
			CodeExpression value = ConvertTo(valueNode, leftType, "AssignTypeMismatch");
			if(value == null)
				return null;
			return Ranged(new DomAssignStatement(left, value), Node);
		}

		CodeStatement CreateCallStatement(ParseNode Node)
		{
			ParseNode reference = Unwrap(Node.Nodes[0]);
			CodeExpression call;
			// A call without parentheses ("Refresh") names a method taking no arguments.
			if(reference.Key == SymbolKey.Variable || reference.Key == SymbolKey.Identifier || reference.Key == SymbolKey.MemberAccess)
				call = ConvertInvoke(reference, reference, new ParseNodeList());
			else
				call = ConvertExpression(reference);
			if(call == null)
				return null;
			// A call statement must end up as a method call; a bare value or a new object is
			// refused.
			if(!(call is DomMethodInvoke))
			{
				Error(Node, "NotAStatement", "{0} is not a statement", call.ToString());
				return null;
			}
			return new CodeExpressionStatement(call);
		}

		CodeStatement CreateIfStatement(ParseNode Node)
		{
			ParseNode conditionNode = Node.SelectFirst(SymbolKey.Expression);
			DomConditionStatement statement = new DomConditionStatement();
			statement.Condition = ConvertCondition(conditionNode);
			AddStatements(Node.SelectFirst(SymbolKey.Statements), statement.TrueStatements);

			ParseNode elseClause = Node.SelectFirst(SymbolKey.ElseClause);
			if(elseClause != null)
			{
				// Else If is built as a nested If inside the else branch, so a chain of them
				// becomes nested conditions.
				ParseNode elseIf = elseClause.SelectFirst(SymbolKey.ElseIfClause);
				if(elseIf != null)
				{
					CodeStatement nested = CreateIfStatement(elseIf);
					statement.FalseStatements.Add(nested);
				}
				else
				{
					AddStatements(elseClause.SelectFirst(SymbolKey.Statements), statement.FalseStatements);
				}
			}
			((ISettableRange)statement).SetRange(conditionNode.Range, Node.ExtendedRange);
			return statement;
		}

		CodeStatement CreateLoopStatement(ParseNode Node)
		{
			ParseNode conditionNode = Node.SelectFirst(SymbolKey.Expression);
			// A loop without a condition gets True and repeats until a Break or Return leaves it.
			CodeExpression condition = conditionNode == null ? DomPrimitive.FromBool(true) : ConvertCondition(conditionNode);
			// The loop has no initializer; the increment is an empty statement carrying the End
			// node's range.
			DomIterationStatement loop = new DomIterationStatement(new DomNullStatement(), condition, new DomNullStatement(Node.SelectFirst(SymbolKey.End).Range));
			// The depth is raised only around the body, so Break and Continue are accepted only
			// there.
			loopDepth++;
			AddStatements(Node.SelectFirst(SymbolKey.Statements), loop.Statements);
			loopDepth--;
			((ISettableRange)loop).SetRange(conditionNode != null ? conditionNode.Range : Node.Nodes[0].Range, Node.ExtendedRange);
			return loop;
		}

		/// <summary>
		/// For v = a To b [Step s]: v = a; while v &lt;= b (v &gt;= b when the step is negative);
		/// v = v + s, the step being 1 when none is given.
		/// </summary>
		CodeStatement CreateForStatement(ParseNode Node)
		{
			ParseNode variableNode = Node.SelectFirst(SymbolKey.Variable);
			ParseNodeList expressions = Node.Select(SymbolKey.Expression);
			int errorCount = errors.Count;
			CodeExpression counter = ConvertReference(variableNode, true);
			if(counter == null)
				return null;
			DomTypeReference counterType = ResolveExpressionType(counter);
			// The counter must be a numeric variable or field; an array element or a call is
			// refused.
			if(!counterType.IsNumeric || !(counter is DomVariableReference || counter is DomFieldReference))
			{
				if(errors.Count == errorCount)
					Error(variableNode, "InvalidForCounter", "The counter of a For loop must be a numeric variable");
				return null;
			}

			CodeExpression start = ConvertTo(expressions[0], counterType, "TypeMismatch");
			CodeExpression end = ConvertTo(expressions[1], counterType, "TypeMismatch");
			// Without Step, the step is 1 in the counter's type: Integer 1 or Decimal 1.0.
			CodeExpression step = expressions.Count > 2 ? ConvertTo(expressions[2], counterType, "TypeMismatch") :
				(counterType.IsInteger ? (CodeExpression)DomPrimitive.FromInt(1) : DomPrimitive.FromDouble(1.0));
			if(start == null || end == null || step == null)
				return null;

			CodeExpression test;
			// A step wrapped in a cast, e.g. Step 1 on a Decimal counter, is looked through to see
			// whether it is a literal.
			CodeExpression stepValue = step is DomCastExpression ? ((DomCastExpression)step).Expression : step;
			bool constantStep = stepValue is DomPrimitive;
			if(constantStep)
			{
				// A literal step fixes the direction now. ConvertNegate folds -2 into a literal,
				// so For i = 10 To 1 Step -2 tests i >= 1 and runs 10, 8, 6, 4, 2.
				bool down = Convert.ToDouble(((DomPrimitive)stepValue).Value) < 0;
				test = new DomCompareExpression(counter, down ? CodeBinaryOperatorType.GreaterThanOrEqual : CodeBinaryOperatorType.LessThanOrEqual, end);
			}
			else
			{
				// A non-literal step is tested on every pass: (step >= 0 And v <= end) Or (step <
				// 0 And v >= end), so a step of 0 counts as upward.
				CodeExpression zero = counterType.IsInteger ? (CodeExpression)DomPrimitive.FromInt(0) : DomPrimitive.FromDouble(0.0);
				DomMultExpression up = new DomMultExpression(
					new DomCompareExpression(step, CodeBinaryOperatorType.GreaterThanOrEqual, zero),
					CodeBinaryOperatorType.BooleanAnd,
					new DomCompareExpression(counter, CodeBinaryOperatorType.LessThanOrEqual, end));
				up.SetExpressionType(DomTypeResolver.boolType);
				DomMultExpression down = new DomMultExpression(
					new DomCompareExpression(step, CodeBinaryOperatorType.LessThan, zero),
					CodeBinaryOperatorType.BooleanAnd,
					new DomCompareExpression(counter, CodeBinaryOperatorType.GreaterThanOrEqual, end));
				down.SetExpressionType(DomTypeResolver.boolType);
				DomMultExpression either = new DomMultExpression(up, CodeBinaryOperatorType.BooleanOr, down);
				either.SetExpressionType(DomTypeResolver.boolType);
				test = either;
			}

			// v = v + step runs after each pass of the body.
			DomMultExpression next = new DomMultExpression(counter, CodeBinaryOperatorType.Add, step);
			next.SetExpressionType(counterType);
			// The initializer takes the counter's range and the increment the Next node's, so each
			// part has its own source position.
			DomAssignStatement init = Ranged(new DomAssignStatement(counter, start), variableNode);
			DomAssignStatement increment = Ranged(new DomAssignStatement(counter, next), Node.SelectFirst(SymbolKey.Next));

			DomIterationStatement loop = new DomIterationStatement(init, test, increment);
			loopDepth++;
			AddStatements(Node.SelectFirst(SymbolKey.Statements), loop.Statements);
			loopDepth--;
			((ISettableRange)loop).SetRange(Node.Nodes[0].Range, Node.ExtendedRange);
			return loop;
		}

		/// <summary>
		/// Select v / Case a, b / Case Else: the value is kept in a hidden local and each Case
		/// becomes a test of it, the Case Else the last else.
		/// </summary>
		CodeStatement CreateSelectStatement(ParseNode Node)
		{
			ParseNode valueNode = Node.SelectFirst(SymbolKey.Expression);
			int errorCount = errors.Count;
			CodeExpression value = ConvertExpression(valueNode);
			if(value == null)
				return null;
			DomTypeReference valueType = ResolveExpressionType(value);

			// The Select value is evaluated once into the hidden local, and every Case compares
			// against that local rather than building the expression again.
			DomVariableDeclaration hidden = new DomVariableDeclaration(null, valueType, "$select" + (hiddenLocals++));
			hidden.InitExpression = value;
			DomVariableReference hiddenRef = new DomVariableReference(hidden);

			CodeStatementCollection result = new CodeStatementCollection();
			// target is where the next Case goes: the top list first, then the else branch of the
			// previous Case, which builds an If / Else If chain.
			CodeStatementCollection target = result;
			ParseNodeList cases = new ParseNodeList();
			Node.Select(SymbolKey.CaseBlock, cases);
			for(int i = 0; i < cases.Count; i++)
			{
				ParseNode caseNode = cases[i];
				ParseNode list = caseNode.SelectFirst(SymbolKey.ExpressionList);
				// A case without a value list is Case Else; its statements go into the last else,
				// and any Case after it is ignored.
				if(list == null)
				{
					AddStatements(caseNode.SelectFirst(SymbolKey.Statements), target);
					break;
				}
				CodeExpression test = null;
				ParseNodeList values = ListItems(list);
				for(int j = 0; j < values.Count; j++)
				{
					// Each value is compared with '=', and several values are joined with Or; e.g.
					// Case 1, 2 becomes $select0 = 1 Or $select0 = 2. A value that fails to build
					// is left out.
					CodeExpression caseValue = BuildComparison(values[j], hiddenRef, "=", ConvertExpression(values[j]));
					if(caseValue == null)
						continue;
					if(test == null)
						test = caseValue;
					else
					{
						DomMultExpression or = new DomMultExpression(test, CodeBinaryOperatorType.BooleanOr, caseValue);
						or.SetExpressionType(DomTypeResolver.boolType);
						test = or;
					}
				}
				DomConditionStatement condition = new DomConditionStatement();
				// A Case whose values all failed gets False and never runs.
				condition.Condition = test != null ? test : DomPrimitive.FromBool(false);
				AddStatements(caseNode.SelectFirst(SymbolKey.Statements), condition.TrueStatements);
				((ISettableRange)condition).SetRange(list.Range, caseNode.ExtendedRange);
				target.Add(condition);
				target = condition.FalseStatements;
			}

			// The value and the tests are wrapped in an always-true condition so that they make one
			// statement.
			DomConditionStatement block = new DomConditionStatement();
			block.Condition = DomPrimitive.FromBool(true);
			// The hidden declaration goes first so the value is computed before any test.
			block.TrueStatements.Add(hidden);
			block.TrueStatements.AddRange(result);
			((ISettableRange)block).SetRange(valueNode.Range, Node.ExtendedRange);
			return block;
		}

		CodeStatement CreateReturnStatement(ParseNode Node)
		{
			ParseNode valueNode = Node.SelectFirst(SymbolKey.Expression);
			DomTypeReference returnType = ReturnType;
			DomReturnStatement statement;
			if(valueNode == null)
			{
				// A Return without a value in a function is reported, but the statement is still
				// built.
				if(!returnType.IsVoid)
					Error(Node, "ReturnValueExpected", "Function {0}() must return a value of type {1}", method != null ? method.Name : "", returnType);
				statement = new DomReturnStatement();
			}
			else if(returnType.IsVoid)
			{
				// A value returned from a method with no return type is reported, and nothing is
				// emitted.
				Error(valueNode, "ReturnValueNotAllowed", "Method {0}() cannot return a value", method != null ? method.Name : "");
				return null;
			}
			else
			{
				CodeExpression value = ConvertTo(valueNode, returnType, "TypeMismatch");
				if(value == null)
					return null;
				statement = new DomReturnStatement(value, returnType);
			}
			((ISettableRange)statement).SetRange(Node);
			return statement;
		}

		#endregion

		#region Expressions

		/// <summary>
		/// Walks down the nodes that only pass one operand on (an Expression of one
		/// AndExpression, a Reference of one Variable).
		/// </summary>
		static ParseNode Unwrap(ParseNode Node)
		{
			// Only the listed pass-through kinds are skipped; a terminal or any other node stops
			// the walk. A parenthesised Value has three children, so it is kept.
			while(!Node.IsTerminal && Node.Nodes.Count == 1)
			{
				switch(Node.Key)
				{
					case SymbolKey.Expression:
					case SymbolKey.AndExpression:
					case SymbolKey.NotExpression:
					case SymbolKey.CompareExpression:
					case SymbolKey.AddExpression:
					case SymbolKey.MultExpression:
					case SymbolKey.NegateExpression:
					case SymbolKey.Value:
					case SymbolKey.Reference:
					case SymbolKey.RankSize:
					case SymbolKey.Arguments:
						Node = Node.Nodes[0];
						continue;
				}
				break;
			}
			return Node;
		}

		/// <summary>
		/// The items of a comma list (ExpressionList, Arguments), commas left out.
		/// </summary>
		static ParseNodeList ListItems(ParseNode List)
		{
			ParseNodeList items = new ParseNodeList();
			if(List == null)
				return items;
			// Arguments wrap an optional ExpressionList, so empty parentheses give no items.
			if(List.Key == SymbolKey.Arguments)
			{
				ParseNode inner = List.SelectFirst(SymbolKey.ExpressionList);
				if(inner == null)
					return items;
				List = inner;
			}
			// A single node that is not a list counts as one item.
			if(List.Key != SymbolKey.ExpressionList)
			{
				items.Add(List);
				return items;
			}
			for(int i = 0; i < List.Nodes.Count; i++)
			{
				if(List.Nodes[i].Key != SymbolKey.Comma)
					items.Add(List.Nodes[i]);
			}
			return items;
		}

		/// <summary>
		/// The value of a field initializer.
		/// </summary>
		public CodeExpression PreParse(ParseNode Node)
		{
			return ConvertExpression(Node);
		}

		/// <summary>
		/// Values of library types need no further work.
		/// </summary>
		public CodeExpression PreParseASPObject(CodeExpression Value, DomTypeReference ValueType)
		{
			return Value;
		}

		/// <summary>
		/// The Dom expression for an expression node, or null when it has an error (reported).
		/// </summary>
		public CodeExpression ConvertExpression(ParseNode Node)
		{
			Node = Unwrap(Node);
			switch(Node.Key)
			{
				case SymbolKey.Expression:
				case SymbolKey.AndExpression:
				case SymbolKey.AddExpression:
				case SymbolKey.MultExpression:
				case SymbolKey.CompareExpression:
					return ConvertBinary(Node);
				case SymbolKey.NotExpression:
					return ConvertNot(Node);
				case SymbolKey.NegateExpression:
					return ConvertNegate(Node);
				case SymbolKey.Value:
					// ( Expression )
					return ConvertExpression(Node.SelectFirst(SymbolKey.Expression));
				case SymbolKey.IntegerLiteral:
					return Ranged(DomPrimitive.ParseInteger(Node.Text), Node);
				case SymbolKey.DecimalLiteral:
					return Ranged(DomPrimitive.ParseDouble(Node.Text), Node);
				case SymbolKey.StringLiteral:
					return ConvertString(Node);
				case SymbolKey.ArrayInitExpression:
					// Array initializers are built only through a variable declaration.
					Error(Node, "ArrayInitNotAllowed", "An array initializer can only be used to define an array variable");
					return null;
			}
			if(Node.IsTerminal)
			{
				// A terminal that ParseBoolean accepts becomes a Boolean literal, unless it is an
				// Identifier.
				DomPrimitive boolean = DomPrimitive.ParseBoolean(Node.Text);
				if(boolean != null && Node.Key != SymbolKey.Identifier)
					return Ranged(boolean, Node);
			}
			// Everything else is built as a name, member, call or array element.
			return ConvertReference(Node, false);
		}

		CodeExpression ConvertString(ParseNode Node)
		{
			string text = Node.Text;
			// Surrounding quotes are removed before the escapes are processed.
			if(text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
				text = text.Substring(1, text.Length - 2);
			try
			{
				return Ranged(DomPrimitive.ParseString(text), Node);
			}
			catch(Exception ex)
			{
				// A bad escape is reported with the exception's message as its text.
				Add(Node, "InvalidEscape", ex.Message);
				return null;
			}
		}

		CodeExpression ConvertNot(ParseNode Node)
		{
			int nots = 0;
			// The leading terminals are the Not keywords, and an even count cancels out: Not Not x
			// is x.
			while(nots < Node.Nodes.Count && Node.Nodes[nots].IsTerminal)
				nots++;
			ParseNode operandNode = Node.Nodes[Node.Nodes.Count - 1];
			// The operand must be Boolean even when the count is even, because ConvertCondition
			// checks it and gives False on failure.
			CodeExpression operand = ConvertCondition(operandNode);
			if(nots % 2 == 0)
				return operand;
			// Not x is x = False.
			return Ranged(new DomEqualityExpression(operand, DomPrimitive.FromBool(false)), Node);
		}

		CodeExpression ConvertNegate(ParseNode Node)
		{
			int minus = 0;
			// Minus signs are counted the same way; only an odd count negates.
			while(minus < Node.Nodes.Count && Node.Nodes[minus].IsTerminal)
				minus++;
			ParseNode operandNode = Node.Nodes[Node.Nodes.Count - 1];
			int errorCount = errors.Count;
			CodeExpression operand = ConvertExpression(operandNode);
			if(operand == null || minus % 2 == 0)
				return operand;
			DomTypeReference operandType = ResolveExpressionType(operand);
			// A negated literal is folded, so -5 becomes the literal -5 rather than a negation at
			// run time.
			if(operand is DomPrimitive && operandType.IsInteger)
				return Ranged(DomPrimitive.FromInt(-(int)((DomPrimitive)operand).Value), Node);
			if(operand is DomPrimitive && operandType.IsDecimal)
				return Ranged(DomPrimitive.FromDouble(-(double)((DomPrimitive)operand).Value), Node);
			// For anything else, an op_UnaryNegation defined for the operand's type is used ahead
			// of built-in negation.
			CodeExpression userOperator = BuildOperatorCall(Node, "op_UnaryNegation", operand, null);
			if(userOperator != null)
				return userOperator;
			if(!operandType.IsNumeric)
			{
				if(errors.Count == errorCount)
					Error(Node, "OperatorTypeMismatch", "Operator '{0}' cannot be applied to a value of type {1}", "-", operandType);
				return null;
			}
			return Ranged(new DomNegateExpression(operand, operandType), Node);
		}

		/// <summary>
		/// A binary level: operands and operators side by side, folded from the left.
		/// </summary>
		CodeExpression ConvertBinary(ParseNode Node)
		{
			CodeExpression left = ConvertExpression(Node.Nodes[0]);
			// Operands sit at even positions and operators at odd ones, folded from the left: a -
			// b - c becomes (a - b) - c.
			for(int i = 1; i + 1 < Node.Nodes.Count; i += 2)
			{
				ParseNode operatorNode = Node.Nodes[i];
				CodeExpression right = ConvertExpression(Node.Nodes[i + 1]);
				// Once either side fails, the chain's result is null, but the remaining operands
				// are still built so their own errors get reported.
				if(left == null || right == null)
				{
					left = null;
					continue;
				}
				left = BuildBinary(Node, operatorNode, left, right);
			}
			return left;
		}

		CodeExpression BuildBinary(ParseNode Node, ParseNode OperatorNode, CodeExpression Left, CodeExpression Right)
		{
			string op = OperatorNode.Text;
			DomTypeReference leftType = ResolveExpressionType(Left);
			DomTypeReference rightType = ResolveExpressionType(Right);

			// And and Or are matched ignoring case and need Boolean operands on both sides; they
			// never reach operator overloads.
			if(string.Compare(op, "And", true) == 0 || string.Compare(op, "Or", true) == 0)
			{
				if(!leftType.IsBoolean || !rightType.IsBoolean)
				{
					Error(OperatorNode, "OperatorTypeMismatch", "Operator '{0}' cannot be applied to values of type {1} and {2}", op, leftType, rightType);
					return null;
				}
				DomMultExpression logical = new DomMultExpression(Left,
					string.Compare(op, "And", true) == 0 ? CodeBinaryOperatorType.BooleanAnd : CodeBinaryOperatorType.BooleanOr, Right);
				logical.SetExpressionType(DomTypeResolver.boolType);
				return Ranged(logical, Node);
			}

			switch(op)
			{
				case "=": case "<>": case "<": case ">": case "<=": case ">=":
					return BuildComparison(Node, Left, op, Right);
			}

			// Arithmetic operators look for an operator defined by either operand's type before
			// the built-in rules apply.
			CodeExpression userOperator = BuildOperatorCall(Node, DomTypeReference.GetOperatorMethodNameFromText(op), Left, Right);
			if(userOperator != null)
				return userOperator;

			CodeBinaryOperatorType type;
			switch(op.ToLowerInvariant())
			{
				case "+": type = CodeBinaryOperatorType.Add; break;
				case "-": type = CodeBinaryOperatorType.Subtract; break;
				case "*": type = CodeBinaryOperatorType.Multiply; break;
				case "/": type = CodeBinaryOperatorType.Divide; break;
				// Any other operator text is taken as the remainder operator.
				default: type = CodeBinaryOperatorType.Modulus; break;
			}

			// Text joins with anything: the other side is turned into text.
			if(type == CodeBinaryOperatorType.Add && (leftType.IsString || rightType.IsString) && !leftType.IsVoid && !rightType.IsVoid)
			{
				// Text joined with a non-void value casts the other side to String; e.g. "Total "
				// + 5 casts 5, and the result type is String.
				if(!leftType.IsString)
					Left = BuildCast(Node.Nodes[0], leftType, DomTypeResolver.stringType, Left);
				if(!rightType.IsString)
					Right = BuildCast(Node, rightType, DomTypeResolver.stringType, Right);
				DomMultExpression concat = new DomMultExpression(Left, type, Right);
				concat.SetExpressionType(DomTypeResolver.stringType);
				return Ranged(concat, Node);
			}

			// Arithmetic needs numbers on both sides; e.g. True + 1 is reported.
			if(!leftType.IsNumeric || !rightType.IsNumeric)
			{
				Error(OperatorNode, "OperatorTypeMismatch", "Operator '{0}' cannot be applied to values of type {1} and {2}", op, leftType, rightType);
				return null;
			}
			DomTypeReference resultType = PromoteNumeric(ref Left, leftType, ref Right, rightType);
			DomMultExpression arithmetic = new DomMultExpression(Left, type, Right);
			arithmetic.SetExpressionType(resultType);
			return Ranged(arithmetic, Node);
		}

		/// <summary>
		/// Mixed Integer and Decimal operands are both made Decimal.
		/// </summary>
		DomTypeReference PromoteNumeric(ref CodeExpression Left, DomTypeReference LeftType, ref CodeExpression Right, DomTypeReference RightType)
		{
			// Only the Integer side gets a cast: 1 + 2.5 casts 1 to Decimal and is Decimal, while
			// 7 / 2 keeps the Integer type.
			if(LeftType.IsDecimal && RightType.IsInteger)
				Right = BuildCast(null, RightType, DomTypeResolver.decimalType, Right);
			else if(LeftType.IsInteger && RightType.IsDecimal)
				Left = BuildCast(null, LeftType, DomTypeResolver.decimalType, Left);
			return LeftType.IsDecimal || RightType.IsDecimal ? DomTypeResolver.decimalType : DomTypeResolver.intType;
		}

		CodeExpression BuildComparison(ParseNode Node, CodeExpression Left, string Op, CodeExpression Right)
		{
			if(Left == null || Right == null)
				return null;
			DomTypeReference leftType = ResolveExpressionType(Left);
			DomTypeReference rightType = ResolveExpressionType(Right);

			// Operators defined by the operand types come first, so a class can give its own
			// meaning to = or <.
			CodeExpression userOperator = BuildOperatorCall(Node, DomTypeReference.GetOperatorMethodNameFromText(Op), Left, Right);
			if(userOperator != null)
				return userOperator;

			bool ordered = Op != "=" && Op != "<>";
			bool ok;
			// Numbers compare with numbers, promoted as for arithmetic, and text with text; other
			// types allow only = and <>, against the same type or Nothing.
			if(leftType.IsNumeric && rightType.IsNumeric)
			{
				PromoteNumeric(ref Left, leftType, ref Right, rightType);
				ok = true;
			}
			else if(leftType.IsString && rightType.IsString)
				ok = true;
			else
				ok = !ordered && (DomTypeResolver.AreEqual(leftType, rightType) || Left is DomNullVariableReference || Right is DomNullVariableReference);
			if(!ok)
			{
				Error(Node, "OperatorTypeMismatch", "Operator '{0}' cannot be applied to values of type {1} and {2}", Op, leftType, rightType);
				return null;
			}

			// = gets its own equality node; the other operators become comparisons, with <> as an
			// identity inequality.
			if(Op == "=")
				return Ranged(new DomEqualityExpression(Left, Right), Node);
			CodeBinaryOperatorType type;
			switch(Op)
			{
				case "<>": type = CodeBinaryOperatorType.IdentityInequality; break;
				case "<": type = CodeBinaryOperatorType.LessThan; break;
				case ">": type = CodeBinaryOperatorType.GreaterThan; break;
				case "<=": type = CodeBinaryOperatorType.LessThanOrEqual; break;
				default: type = CodeBinaryOperatorType.GreaterThanOrEqual; break;
			}
			return Ranged(new DomCompareExpression(Left, type, Right), Node);
		}

		/// <summary>
		/// A call of an operator that a class of the program or a library type defines for the
		/// operands' types, or null when there is none. Right is null for a unary operator.
		/// </summary>
		CodeExpression BuildOperatorCall(ParseNode Node, string OperatorName, CodeExpression Left, CodeExpression Right)
		{
			DomTypeReference leftType = ResolveExpressionType(Left);
			DomTypeReference rightType = Right == null ? null : ResolveExpressionType(Right);
			// Left's type is searched first, then Right's, and the first match wins.
			DomTypeReference[] owners = Right == null ? new DomTypeReference[] { leftType } : new DomTypeReference[] { leftType, rightType };
			for(int o = 0; o < owners.Length; o++)
			{
				DomTypeReference owner = owners[o];
				CodeMemberMethod signature = null;
				DomTypeReference result = null;
				if(owner.TypeBuilder != null)
				{
					List<DomOperatorBuilder> operators = owner.TypeBuilder.Operators;
					for(int i = 0; i < operators.Count && signature == null; i++)
					{
						DomOperatorBuilder op = operators[i];
						// A program's operator must match by name, parameter count and exact
						// parameter types; no conversions are tried.
						if(op.Name == OperatorName && op.Parameters.Count == owners.Length &&
							DomTypeResolver.AreEqual(op.Parameters[0].Type, leftType) &&
							(Right == null || DomTypeResolver.AreEqual(op.Parameters[1].Type, rightType)))
						{
							signature = op;
							result = op.ExpressionType;
						}
					}
				}
				else if(owner.LibraryType != null)
				{
					MethodInfo info = Right == null ?
						owner.LibraryType.GetOperator(OperatorName, leftType.GetRuntimeTypeName()) :
						owner.LibraryType.GetOperator(OperatorName, leftType.GetRuntimeTypeName(), rightType.GetRuntimeTypeName());
					if(info != null)
					{
						// A Dom signature is built from the library method so the call can be made
						// like a call of a program method.
						result = FromRuntimeType(info.ReturnType);
						signature = new CodeMemberMethod();
						signature.Name = info.Name;
						signature.ReturnType = result;
						signature.Parameters.Add(new CodeParameterDeclarationExpression(leftType, "Left"));
						if(Right != null)
							signature.Parameters.Add(new CodeParameterDeclarationExpression(rightType, "Right"));
					}
				}
				if(signature == null)
					continue;
				DomMethodReference reference = new DomMethodReference(owner, new DomTypeReferenceExpression(owner), signature);
				reference.SetResolvedExpressionType(result);
				DomMethodInvoke invoke = new DomMethodInvoke(reference);
				// Operator methods are called as static methods of the type that defines them.
				invoke.IsStatic = true;
				invoke.Parameters.Add(Left);
				if(Right != null)
					invoke.Parameters.Add(Right);
				return Ranged(invoke, Node);
			}
			return null;
		}

		#endregion

		#region References

		/// <summary>
		/// A Reference node: a variable, Me, a member, a call or an array element. ForWrite is
		/// set when the reference is the target of an assignment.
		/// </summary>
		CodeExpression ConvertReference(ParseNode Node, bool ForWrite)
		{
			Node = Unwrap(Node);
			switch(Node.Key)
			{
				case SymbolKey.Variable:
				case SymbolKey.Identifier:
					return ConvertName(Node, ForWrite);
				case SymbolKey.ThisReference:
				case SymbolKey.Me:
					return Ranged(new DomThisReference(InstanceType), Node);
				case SymbolKey.MemberAccess:
					return ConvertMemberAccess(Node, ForWrite);
				case SymbolKey.MethodInvoke:
					return ConvertInvoke(Node, Node.Nodes[0], ListItems(Node.SelectFirst(SymbolKey.Arguments)));
				case SymbolKey.ArrayIndex:
					return ConvertArrayIndex(Node);
			}
			// A terminal reading Me in any case is still Me, even when its node is not tagged Me
			// or ThisReference.
			if(Node.IsTerminal && string.Compare(Node.Text, "Me", true) == 0)
				return Ranged(new DomThisReference(InstanceType), Node);
			Error(Node, "InvalidExpression", "'{0}' is not a valid expression", Node.Text);
			return null;
		}

		/// <summary>
		/// A plain name: a local or parameter, a field or property of this type, a global member
		/// of a library, or the name of a type or library (for a member access after it).
		/// </summary>
		CodeExpression ConvertName(ParseNode Node, bool ForWrite)
		{
			ParseNode nameNode = Node.IsTerminal ? Node : Node.Terminal;
			string name = nameNode.Text;

			// Lookup order is locals and parameters, members of the instance type, library globals
			// that are not methods, then types and library namespaces; a local hides a field of
			// the same name.
			if(locals != null)
			{
				DomVariableReference local = locals.GetReference(name);
				if(local != null)
					return Ranged(local, Node);
			}

			// Inside is true, so private members of the instance type can be reached without a
			// qualifier.
			CodeExpression member = FindInstanceMember(Node, new DomThisReference(InstanceType), InstanceType.Reference, name, true);
			if(member != null)
				return member;

			MemberInfo global = null;
			// A library lookup that throws is logged and treated as not found.
			try
			{
				global = LibraryManager.GetGlobalMember(name);
			}
			catch(Exception ex)
			{
				Utilities.LogException(ex);
			}
			// Global methods are left to ConvertInvoke; only fields and properties are taken here.
			if(global != null && !(global is MethodInfo))
			{
				ExtensionType library = LibraryManager.GetType(global.DeclaringType);
				if(library != null)
					return BuildLibraryField(Node, null, library, name);
			}

			DomTypeReference typeName = resolver.Resolve(name);
			if(typeName == null)
			{
				ExtensionType library = null;
				try
				{
					library = LibraryManager.GetNamespaceLibrary(name);
				}
				catch(Exception ex)
				{
					Utilities.LogException(ex);
				}
				if(library != null)
					typeName = new DomTypeReference(library);
			}
			// A name that is a type or library becomes a type reference, which can then stand
			// before a member access.
			if(typeName != null && (typeName.TypeBuilder != null || typeName.LibraryType != null))
				return Ranged(new DomTypeReferenceExpression(typeName), Node);

			Error(Node, "UndefinedName", "The name '{0}' is not defined", name);
			return null;
		}

		/// <summary>
		/// A field or property of a type of the program, or null when it has none of that name.
		/// </summary>
		CodeExpression FindInstanceMember(ParseNode Node, CodeExpression Target, DomTypeReference TargetType, string Name, bool Inside)
		{
			DomTypeBuilder owner = TargetType.TypeBuilder;
			if(owner == null)
				return null;
			DomFieldReference reference = null;
			// Fields are searched before properties, ignoring case, so a field hides a property of
			// the same name.
			for(int i = 0; i < owner.Fields.Count && reference == null; i++)
			{
				if(string.Compare(owner.Fields[i].Name, Name, true) == 0)
					reference = new DomFieldReference(owner.Fields[i]);
			}
			for(int i = 0; i < owner.Properties.Count && reference == null; i++)
			{
				if(string.Compare(owner.Properties[i].Name, Name, true) == 0)
					reference = new DomFieldReference(owner.Properties[i]);
			}
			if(reference == null)
				return null;
			// A private member reached from outside, on a type other than the instance type, is
			// reported, but the reference is still returned.
			if(!Inside && !reference.IsPublic && owner != InstanceType)
				Error(Node, "MemberNotAccessible", "'{0}' is private to {1}", Name, owner.Name);
			reference.TargetObject = Target;
			reference.SetDefiningType(owner.Reference);
			return Ranged(reference, Node);
		}

		/// <summary>
		/// A field or property of a library; Target is the object for a library type's member and
		/// null for a static library's.
		/// </summary>
		CodeExpression BuildLibraryField(ParseNode Node, CodeExpression Target, ExtensionType Library, string Name)
		{
			DomTypeReference fieldType = null;
			// When several members match ignoring case, the last one's type is used; methods are
			// ignored.
			foreach(CodeTypeMember member in Library.TypeDeclaration.Members)
			{
				if(string.Compare(member.Name, Name, true) != 0)
					continue;
				if(member is CodeMemberField)
					fieldType = FromLibraryReference(((CodeMemberField)member).Type);
				else if(member is CodeMemberProperty)
					fieldType = FromLibraryReference(((CodeMemberProperty)member).Type);
			}
			// No field or property of that name: null is returned, and the caller reports it.
			if(fieldType == null)
				return null;
			DomFieldReference reference = new DomFieldReference(Library, Name, fieldType);
			if(Target != null)
				reference.TargetObject = Target;
			reference.SetDefiningType(new DomTypeReference(Library));
			return Ranged(reference, Node);
		}

		CodeExpression ConvertMemberAccess(ParseNode Node, bool ForWrite)
		{
			ParseNode targetNode = Node.Nodes[0];
			ParseNode nameNode = Node.Nodes[Node.Nodes.Count - 1];
			CodeExpression target = ConvertReference(targetNode, false);
			if(target == null)
				return null;
			DomTypeReference targetType = ResolveExpressionType(target);
			string name = nameNode.Text;

			CodeExpression member = null;
			// After a type name only library members are found. A program type's name yields
			// nothing, which is reported as not a member.
			if(target is DomTypeReferenceExpression)
			{
				if(targetType.LibraryType != null)
					member = BuildLibraryField(Node, null, targetType.LibraryType, name);
			}
			else if(targetType.TypeBuilder != null)
			{
				// Private members are reachable only through Me.
				member = FindInstanceMember(Node, target, targetType, name, target is DomThisReference);
			}
			else if(targetType.LibraryType != null)
			{
				member = BuildLibraryField(Node, target, targetType.LibraryType, name);
			}
			if(member == null)
			{
				Error(nameNode, "UndefinedMember", "'{0}' is not a member of {1}", name, targetType);
				return null;
			}
			DomFieldReference field = member as DomFieldReference;
			// Readability is checked only when not assigning, so a property that cannot be read
			// may be a target but not a value.
			if(field != null && !ForWrite && !field.IsReadable)
			{
				Error(Node, "MemberNotReadable", "The value of '{0}' cannot be read", name);
				return null;
			}
			return member;
		}

		CodeExpression ConvertArrayIndex(ParseNode Node)
		{
			int errorCount = errors.Count;
			CodeExpression target = ConvertReference(Node.Nodes[0], false);
			if(target == null)
				return null;
			DomTypeReference targetType = ResolveExpressionType(target);
			ParseNodeList indexNodes = ListItems(Node.SelectFirst(SymbolKey.ExpressionList));
			if(!targetType.IsArray)
			{
				Error(Node, "NotAnArray", "{0} is not an array", target.ToString());
				return null;
			}
			// The number of indexes must equal the rank: a(1, 2) fits a rank-2 array, and a(1) on
			// it is reported.
			if(indexNodes.Count != targetType.ArrayRank)
			{
				Error(Node, "WrongIndexCount", "An array of {0} dimensions needs {0} indexes", targetType.ArrayRank);
				return null;
			}
			DomArrayIndex index = new DomArrayIndex(target, targetType.ElementType);
			for(int i = 0; i < indexNodes.Count; i++)
			{
				// Each index must convert to Integer; the first one that fails ends the build.
				CodeExpression position = ConvertTo(indexNodes[i], DomTypeResolver.intType, "TypeMismatch");
				if(position == null)
					return null;
				index.Indices.Add(position);
			}
			return Ranged(index, Node);
		}

		/// <summary>
		/// A call: NameNode is what is called (a name, or a member of something), Arguments the
		/// argument expressions.
		/// </summary>
		CodeExpression ConvertInvoke(ParseNode Node, ParseNode NameNode, ParseNodeList Arguments)
		{
			NameNode = Unwrap(NameNode);
			CodeExpression target;
			DomTypeReference targetType;
			string name;
			ParseNode nameTerminal;
			List<CodeMemberMethod> candidates = new List<CodeMemberMethod>();

			// A call of a type's name makes a new object with that type's constructor:
			// TextOutputFile("out.txt").
			DomTypeReference created = NameNode.Key == SymbolKey.MemberAccess || NameNode.Key == SymbolKey.Variable || NameNode.Key == SymbolKey.Identifier ?
				resolver.Resolve(GetDottedName(NameNode)) : null;
			// A call of a type's name makes an object unless the type is a library. For a plain
			// name, a method of that name on the instance type or among library globals wins.
			if(created != null && !created.IsLibrary && (created.TypeBuilder != null || created.LibraryType != null) &&
				(NameNode.Key == SymbolKey.MemberAccess || !HasMethod(GetDottedName(NameNode))))
				return ConvertObjectCreate(Node, created, Arguments);

			if(NameNode.Key == SymbolKey.MemberAccess)
			{
				target = ConvertReference(NameNode.Nodes[0], false);
				if(target == null)
					return null;
				targetType = ResolveExpressionType(target);
				nameTerminal = NameNode.Nodes[NameNode.Nodes.Count - 1];
				name = nameTerminal.Text;
				// Members of a program type cannot be called through the type's name; only library
				// types allow that.
				if(target is DomTypeReferenceExpression && targetType.TypeBuilder != null)
				{
					Error(nameTerminal, "UndefinedMember", "'{0}' is not a member of {1}", name, targetType);
					return null;
				}
				CollectMethods(targetType, name, candidates);
			}
			else if(NameNode.Key == SymbolKey.Variable || NameNode.Key == SymbolKey.Identifier)
			{
				nameTerminal = NameNode.IsTerminal ? NameNode : NameNode.Terminal;
				name = nameTerminal.Text;
				target = new DomThisReference(InstanceType);
				targetType = InstanceType.Reference;
				// A plain name is looked for among the instance type's methods first, then as a
				// global library method.
				CollectMethods(targetType, name, candidates);
				if(candidates.Count == 0)
				{
					MemberInfo global = null;
					try
					{
						global = LibraryManager.GetGlobalMember(name);
					}
					catch(Exception ex)
					{
						Utilities.LogException(ex);
					}
					ExtensionType library = global is MethodInfo ? LibraryManager.GetType(global.DeclaringType) : null;
					if(library != null)
					{
						targetType = new DomTypeReference(library);
						target = new DomTypeReferenceExpression(targetType);
						CollectMethods(targetType, name, candidates);
					}
				}
			}
			else
			{
				Error(NameNode, "NotAMethod", "{0} is not a method", NameNode.Text);
				return null;
			}

			if(candidates.Count == 0)
			{
				Error(nameTerminal, "MethodNotFound", "Could not find a match for method {0}", name);
				return null;
			}

			int errorCount = errors.Count;
			// Arguments are built before the overload is chosen, because the choice depends on
			// their types; the first argument that fails ends the call.
			CodeExpression[] arguments = new CodeExpression[Arguments.Count];
			for(int i = 0; i < arguments.Length; i++)
			{
				arguments[i] = ConvertExpression(Arguments[i]);
				if(arguments[i] == null)
					return null;
			}

			CodeMemberMethod signature = ChooseOverload(candidates, arguments);
			if(signature == null)
			{
				// No overload has as many parameters as there are arguments.
				Error(Node, "WrongArgumentCount", "Method {0}() does not take {1} arguments", name, arguments.Length);
				return null;
			}

			DomMethodReference reference = new DomMethodReference(targetType, target, signature);
			((ISettableRange)reference).SetRange(nameTerminal);
			// Library methods get their return type from the CodeDom description; program methods
			// carry their own.
			if(!(signature is DomMethodBuilder))
				reference.SetResolvedExpressionType(FromLibraryReference(signature.ReturnType));
			DomMethodInvoke invoke = new DomMethodInvoke(reference);

			for(int i = 0; i < arguments.Length; i++)
			{
				CodeParameterDeclarationExpression parameter = signature.Parameters[i];
				DomTypeReference parameterType = parameter.Type as DomTypeReference ?? FromLibraryReference(parameter.Type);
				// A ByRef argument must be a variable of exactly the parameter's type, and no
				// conversion is applied; fields and array elements are refused.
				if(parameter.Direction == FieldDirection.Ref)
				{
					if(!(arguments[i] is DomVariableReference) || !DomTypeResolver.AreEqual(parameterType, ResolveExpressionType(arguments[i])))
					{
						Error(Arguments[i], "InvalidByRefArgument", "A ByRef argument must be a variable of type {0}", parameterType);
						return null;
					}
					invoke.Parameters.Add(arguments[i]);
					continue;
				}
				// The current error count is passed, so a mismatch on this argument is always
				// reported.
				CodeExpression argument = Coerce(Arguments[i], arguments[i], parameterType, "ArgumentTypeMismatch", errors.Count);
				if(argument == null)
					return null;
				invoke.Parameters.Add(argument);
			}
			return Ranged(invoke, Node);
		}

		bool HasMethod(string Name)
		{
			List<CodeMemberMethod> methods = new List<CodeMemberMethod>();
			CollectMethods(InstanceType.Reference, Name, methods);
			// A global library method (Drawing's Circle) wins over the library type of that name.
			return methods.Count > 0 || LibraryManager.GetGlobalMember(Name) is MethodInfo;
		}

		/// <summary>
		/// A new object of Type made by the constructor that takes the arguments.
		/// </summary>
		CodeExpression ConvertObjectCreate(ParseNode Node, DomTypeReference Type, ParseNodeList Arguments)
		{
			if(Type.IsInterface)
			{
				Error(Node, "CannotCreateInterface", "An object of interface {0} cannot be made", Type);
				return null;
			}
			List<CodeMemberMethod> constructors = new List<CodeMemberMethod>();
			CodeTypeMemberCollection members = Type.TypeBuilder != null ? Type.TypeBuilder.Members : Type.LibraryType.TypeDeclaration.Members;
			for(int i = 0; i < members.Count; i++)
			{
				if(members[i] is CodeConstructor)
					constructors.Add((CodeConstructor)members[i]);
			}
			CodeExpression[] arguments = new CodeExpression[Arguments.Count];
			for(int i = 0; i < arguments.Length; i++)
			{
				arguments[i] = ConvertExpression(Arguments[i]);
				if(arguments[i] == null)
					return null;
			}
			// A class of the program without a constructor has the one that takes nothing.
			CodeConstructor constructor = (CodeConstructor)ChooseOverload(constructors, arguments);
			// With no matching constructor, zero arguments are still accepted for a program class,
			// or for a library type that declares no constructors; the object is then made without
			// a constructor set.
			if(constructor == null && !(arguments.Length == 0 && (constructors.Count == 0 || Type.TypeBuilder != null)))
			{
				Error(Node, "WrongArgumentCount", "Method {0}() does not take {1} arguments", Type, arguments.Length);
				return null;
			}
			DomObjectCreateExpression create = new DomObjectCreateExpression(Type);
			if(constructor != null)
			{
				create.SetConstructor(constructor);
				create.ReferenceTarget = constructor;
				for(int i = 0; i < arguments.Length; i++)
				{
					DomTypeReference parameterType = constructor.Parameters[i].Type as DomTypeReference ?? FromLibraryReference(constructor.Parameters[i].Type);
					CodeExpression argument = Coerce(Arguments[i], arguments[i], parameterType, "ArgumentTypeMismatch", errors.Count);
					if(argument == null)
						return null;
					create.Parameters.Add(argument);
				}
			}
			return Ranged(create, Node);
		}

		/// <summary>
		/// The methods called Name that a type of the program or a library defines.
		/// </summary>
		void CollectMethods(DomTypeReference Owner, string Name, List<CodeMemberMethod> Candidates)
		{
			if(Owner.TypeBuilder != null)
			{
				DomTypeBuilder owner = Owner.TypeBuilder;
				for(int i = 0; i < owner.Methods.Count; i++)
				{
					DomMethodBuilder method = owner.Methods[i];
					// The entry point method is never a candidate.
					if(string.Compare(method.Name, Name, true) == 0 && !method.IsEntryPointMethod)
						Candidates.Add(method);
				}
				// Members of an interface are all methods of its declaration.
				if(owner.IsInterface && Candidates.Count == 0)
				{
					for(int i = 0; i < owner.Members.Count; i++)
					{
						if(owner.Members[i] is DomMethodBuilder && string.Compare(owner.Members[i].Name, Name, true) == 0)
							Candidates.Add((DomMethodBuilder)owner.Members[i]);
					}
				}
			}
			else if(Owner.LibraryType != null && Owner.LibraryType.TypeDeclaration != null)
			{
				Candidates.AddRange(Owner.LibraryType.GetMethods(Name));
			}
		}

		/// <summary>
		/// The overload whose parameters take the arguments: an exact match first, then one the
		/// arguments can be converted to, then any with as many parameters (its argument errors
		/// are reported later); null when none has as many parameters.
		/// </summary>
		CodeMemberMethod ChooseOverload(List<CodeMemberMethod> Candidates, CodeExpression[] Arguments)
		{
			CodeMemberMethod convertible = null;
			CodeMemberMethod counted = null;
			for(int i = 0; i < Candidates.Count; i++)
			{
				CodeMemberMethod candidate = Candidates[i];
				// Only candidates with the right parameter count are weighed, and the first of
				// them is the last fallback.
				if(candidate.Parameters.Count != Arguments.Length)
					continue;
				if(counted == null)
					counted = candidate;
				bool exact = true;
				bool fits = true;
				for(int j = 0; j < Arguments.Length; j++)
				{
					DomTypeReference parameterType = candidate.Parameters[j].Type as DomTypeReference ?? FromLibraryReference(candidate.Parameters[j].Type);
					DomTypeReference argumentType = ResolveExpressionType(Arguments[j]);
					if(!DomTypeResolver.AreEqual(parameterType, argumentType))
					{
						exact = false;
						if(!parameterType.CanAssign(argumentType))
							fits = false;
					}
				}
				// An exact match returns at once, even after an earlier candidate merely fit: for
				// f(3) with f(Decimal) listed before f(Integer), f(Integer) is chosen.
				if(exact)
					return candidate;
				if(fits && convertible == null)
					convertible = candidate;
			}
			return convertible != null ? convertible : counted;
		}

		#endregion

		#region Arrays

		/// <summary>
		/// A one-dimensional array made of the listed values: { 1, 2, 3 }.
		/// </summary>
		public CodeExpression ParseArrayInitExpression(DomTypeReference ArrayType, ParseNode Node)
		{
			if(!ArrayType.IsArray)
			{
				Error(Node, "LhsNotArray", "Cannot assign an array to a non-array variable");
				return null;
			}
			if(ArrayType.ArrayRank != 1)
			{
				Error(Node, "MultipleDimensionArrayAssign", "Cannot assign multiple-dimensional arrays");
				return null;
			}
			DomTypeReference elementType = ArrayType.ElementType;
			CodeExpressionCollection elements = new CodeExpressionCollection();
			// Each listed value is converted to the element type, and one failure drops the whole
			// array.
			ParseNodeList items = ListItems(Node.SelectFirst(SymbolKey.ExpressionList));
			for(int i = 0; i < items.Count; i++)
			{
				CodeExpression element = ConvertTo(items[i], elementType, "TypeMismatch");
				if(element == null)
					return null;
				elements.Add(element);
			}
			// The created array is one-dimensional of the element type, with the listed values as
			// its elements.
			DomTypeReference createType = new DomTypeReference(elementType, 1);
			return Ranged(new DomArrayCreateExpression(createType, elements), Node);
		}

		public CodeArrayCreateExpression ParseArrayCreateExpression(ParseNode Node, DomTypeReference ArrayType)
		{
			// Gives null when building the initializer failed.
			return ParseArrayInitExpression(ArrayType, Node) as CodeArrayCreateExpression;
		}

		#endregion
	}
}
