/*
 * Declares a class or global variable from its parse node and builds its typed initializer. The
 * constructor reads the name and access modifier from the node. ResolveFieldType must run before
 * ResolveInitializer, BuildInitializerAt or BuildArrayInitializer, because those read the resolved
 * type through _expressionType and Type. Problems are reported to the build context's error list,
 * except in BuildArrayInitializer, which reports through DefiningClass.GetCompileErrors().
 * DomFieldReference sets IsPreinitialized when it refers to this field, while the initializer flag
 * is set only when an explicit initializer produced an expression.
 */
using System;
using System.CodeDom;
using System.Text;
using System.Reflection;
using KPL.Extensibility;

using KPL.Extensibility.Libraries;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom
{
	[System.Serializable]
	public class DomFieldBuilder : CodeMemberField, IReferenceTarget, ITypedObject, IHasExtendedRange,IHasRange, IExposesDefiningType
	{
		DomTypeBuilder DefiningClass;

		DomTypeReference _expressionType;
		ParseNode ReferenceNode;
		/// <summary>
		/// Build context used to parse and type the initializer; its scope instance is the defining
		/// type.
		/// </summary>
		BuildContext context;
		/// <summary>
		/// Set by DomFieldReference when a reference to this field is built or its target is read.
		/// </summary>
		bool isInit;
		/// <summary>
		/// True only after an explicit "= value" initializer produced an expression.
		/// </summary>
		bool assigned;
		bool isCompilerBuiltin;

		public DomFieldBuilder()
		{
			throw new NotSupportedException();
		}
		
		public DomFieldBuilder(DomTypeBuilder Parent, ParseNode Node)
		{
			this.DefiningClass = Parent;
			this.ReferenceNode = Node;
			this.context = new BuildContext(this.DefiningClass);
			this.context.SetScopeInstance(Parent);
			ParseNode FieldIdNode = null;
			// Where the identifier sits depends on the node kind: a VariableDeclaration holds it
			// under its first child, and a ConstantDeclaration also marks the field as a compiler
			// builtin constant. The node must be one of these three kinds, or FieldIdNode is still
			// null when the name is read.
			if (this.ReferenceNode.Key == SymbolKey.Field)
				FieldIdNode = this.ReferenceNode.SelectFirst(SymbolKey.Identifier);
			else if (this.ReferenceNode.Key == SymbolKey.VariableDeclaration)
				FieldIdNode = this.ReferenceNode.Nodes[0].SelectFirst(SymbolKey.Identifier);
			else if (this.ReferenceNode.Key == SymbolKey.ConstantDeclaration) {
				FieldIdNode = this.ReferenceNode.SelectFirst(SymbolKey.Identifier);
				this.isCompilerBuiltin = true;
			}
				
			ParseNode Modifier = this.ReferenceNode.SelectFirst(SymbolKey.AccessModifier);
			// Modifier text is matched ignoring case. With no modifier the field is public, and a
			// modifier other than public or private leaves Attributes unchanged.
			if (Modifier != null) {
				if (String.Compare(Modifier.Text, "public", true) == 0)
					this.Attributes = MemberAttributes.Public;
				else if (String.Compare(Modifier.Text, "private", true) == 0)
					this.Attributes = MemberAttributes.Private;
			} else {
				this.Attributes = MemberAttributes.Public;
			}
			this.Name = FieldIdNode.Terminal.Text;
		}
		
		public bool IsPublic
		{
			get
			{
				// Public (0x6000) and Private (0x5000) share access bits, so masking one with the
				// other gives 0x4000; each test is therefore true only for its own modifier.
				return (this.Attributes & System.CodeDom.MemberAttributes.Public) == MemberAttributes.Public;
			}
		}

		public bool IsPrivate
		{
			get
			{
				return (this.Attributes & System.CodeDom.MemberAttributes.Private) == MemberAttributes.Private;
			}
		}
		
		internal bool IsCompilerBuiltinConstant
		{
			get
			{
				return this.isCompilerBuiltin;
			}
			set
			{
				this.isCompilerBuiltin = value;
			}
		}

		internal bool GetHasInitializer()
		{
			return this.assigned;
		}

		internal void SetHasInitializer(bool value)
		{
			this.assigned = value;
		}

		internal bool IsPreinitialized
		{
			get
			{
				return this.isInit;
			}
			set
			{
				this.isInit = value;
			}
		}

		internal ParseNode ReferenceParseNode
		{
			get
			{
				return ReferenceNode;
			}
		}

		internal void ResolveFieldType()
		{
			_expressionType = DomTypeReference.FromParseNode(this.context, this.ReferenceNode);
			if(!context.Context.IsValidVariableType(_expressionType))
			{
				this.context.Context.Add(
					this.ReferenceNode, "InvalidVariableType", StringResources.GetString("Compiler", "InvalidVariableType", "{0} is not a valid variable type", _expressionType.ToString()));
			}
			// Type is stored even after an invalid-type error, so later steps still have a type to
			// work with.
			this.Type = _expressionType;
		}

		public override string ToString()
		{
			string sig = "";
			// Entry-class fields print as e.g. "Global Variable x As Integer" and others as "Class
			// variable Foo.x As Integer"; a Type that is still null shows as Unknown.
			if(this.DefiningClass.IsEntryClass)
				sig += "Global Variable ";
			else
				sig += "Class variable " + this.DefiningClass.Name + ".";
			sig += this.Name + " As " + (this.Type != null ? this.Type.ToString() : "Unknown");
			return sig;
		}

		internal void ResolveInitializer()
		{
			// The initializer is the child right after "=", so a trailing "=" with no value counts
			// as no initializer. Without one, non-interface types get their default value,
			// interface types get no InitExpression, and assigned is not set.
			int c = this.ReferenceNode.IndexOf(SymbolKey.Eq);
			if (c != -1 && c + 1 < this.ReferenceNode.Nodes.Count) {
				this.BuildInitializerAt(c + 1);
				this.assigned = this.InitExpression != null;
			} else if (!this.ExpressionType.IsInterface) {
				this.InitExpression = _expressionType.CreateDefaultValue(this.context, true);
			}
			// Rejects a field whose type is the defining class, compared as a whole reference or
			// by base type name. For example, class Node with a field of type Node gets
			// ClassSelfReference.
			if (this._expressionType.Equals(DefiningClass.Reference) || this._expressionType.BaseType == DefiningClass.Reference.BaseType)
				context.Context.Add(ReferenceNode, "ClassSelfReference", StringResources.GetString("Compiler", "ClassSelfReference", "KPL does not support classes with fields of the same type as the defining class"));
		}
		
		internal void BuildInitializerAt(int AssignValueNode)
		{	
			// The error count taken before parsing lets the mismatch error below be skipped when
			// parsing the value already reported one.
			int ErrorCount = this.context.Context.Count;
			ParseNode AssignValueParseNode = this.ReferenceNode.Nodes[AssignValueNode];
			CodeExpression Value = null;
			// Array initializer lists are parsed against the field's type; every other value goes
			// through PreParse.
			if(AssignValueParseNode.Key ==SymbolKey.ArrayInitExpression)
				Value = this.context.ParseArrayInitExpression(_expressionType, AssignValueParseNode);
			else
				Value = this.context.PreParse(AssignValueParseNode);
			DomTypeReference ValueExpressionType = context.Context.ResolveExpressionType(Value);
			// Only one-dimensional arrays may be initialized here. A rank-2 field always gets
			// MultipleDimensionArrayAssign, whatever the value is.
			if(_expressionType.IsArray && _expressionType.ArrayRank != 1)
			{
				context.Context.Add(AssignValueParseNode, "MultipleDimensionArrayAssign", StringResources.GetString("Compiler", "MultipleDimensionArrayAssign",
					"Cannot assign multiple-dimensional arrays"));
			}
			else if(!_expressionType.Equals(ValueExpressionType))
			{
				// When the types differ, an explicit cast is looked up first on the value's type
				// and then on the field's type. IsSubAssign records that a cast was built, so no
				// other conversion or error applies.
				bool IsSubAssign = false;
				if(ValueExpressionType.IsExplicitCastDefined(ValueExpressionType, _expressionType))
				{	
					Value = ValueExpressionType.BuildExplicitCast(ValueExpressionType, _expressionType, Value);
					ValueExpressionType = _expressionType;
					IsSubAssign = true;
				}
				else if(_expressionType.IsExplicitCastDefined(ValueExpressionType, _expressionType))
				{
					Value = _expressionType.BuildExplicitCast(ValueExpressionType, _expressionType, Value);
					ValueExpressionType = _expressionType;
					IsSubAssign = true;
				}
				if(!IsSubAssign && !_expressionType.CanAssign(ValueExpressionType))
				{
					// For a value that cannot be assigned: a string field converts it to string, a
					// value of the Any type gets a warning and a runtime cast, and any other value
					// reports AssignTypeMismatch.
					if(_expressionType.IsString)
					{
						Value = context.BuildCast(AssignValueParseNode, ValueExpressionType, DomTypeResolver.stringType, Value);
						ValueExpressionType = DomTypeResolver.stringType;
					} else if (ValueExpressionType.IsAny) {
						context.AddWarning(AssignValueParseNode, "WarningObjectCast", StringResources.GetString("Compiler", "WarningObjectCast", "This value is of type {0}. An error may occur when it is converted to type {1}", ValueExpressionType.BaseType, this.GetTypeDisplayName(_expressionType)));
						Value = new DomCastExpression(_expressionType, ValueExpressionType, Value);
						ValueExpressionType = _expressionType;
					}
					else if(context.Context.Count == ErrorCount)
					{
						context.Context.Add(this.ReferenceNode, "AssignTypeMismatch",
							StringResources.GetString("Compiler", "AssignTypeMismatch", "Cannot assign a value of type {0} to a variable of type {1}", ValueExpressionType, _expressionType));
					}
				}
				else if(!IsSubAssign)
				{
					// Assignable but different types still get an explicit conversion, e.g. an
					// integer value into a decimal field, or any value into a string field.
					if(_expressionType.IsNumeric && ValueExpressionType.IsNumeric)
					{
						Value = context.BuildCast(AssignValueParseNode, ValueExpressionType, _expressionType, Value);
						ValueExpressionType = _expressionType;
					}
					else if(_expressionType.IsString)
					{
						Value = context.BuildCast(AssignValueParseNode, ValueExpressionType, DomTypeResolver.stringType, Value);
						ValueExpressionType = DomTypeResolver.stringType;
					}
				}
			}
			// Values of library types go through PreParseASPObject after any conversion.
			if(Value!=null && ValueExpressionType.IsLibraryType)
			{
				Value = context.PreParseASPObject(Value, ValueExpressionType);
			}
			// InitExpression is set even when errors were reported, so it may hold an unconverted
			// value.
			this.InitExpression = Value;
		}

		internal CodeExpression BuildConversionCall(MethodInfo m,
		                                       DomTypeReference DefiningType,
		                                       CodeExpression Expression,
		                                       DomTypeReference ArgumentType)
		{
			DomTypeReference target = this._expressionType;
			// Builds a static call to m on DefiningType through a signature made on the spot. The
			// signature has one parameter named Value of ArgumentType and returns the field's
			// type, which is also set as the call's resolved type.
			CodeMemberMethod callerMethod = new CodeMemberMethod();
			callerMethod.Name = m.Name;
			callerMethod.ReturnType = target;
			callerMethod.Parameters.Add(new CodeParameterDeclarationExpression(ArgumentType, "Value"));
			DomMethodReference methodRef = new DomMethodReference(DefiningType, new DomTypeReferenceExpression(DefiningType), callerMethod);
			methodRef.SetResolvedExpressionType(target);
			DomMethodInvoke methodInvoke = new DomMethodInvoke(methodRef);
			methodInvoke.Parameters.Add(Expression);
			methodInvoke.IsStatic = true;
			return methodInvoke;
		}

		internal string GetTypeDisplayName(DomTypeReference e)
		{
			return StripNamespace(e.ToString());
		}

		internal string StripNamespace(string e)
		{
			// Keeps the text after the last dot, so "System.Int32" gives "Int32"; text with no dot
			// comes back whole.
			int i = e.LastIndexOf('.');
			if(i == -1) return e;
			return e.Substring(i+1);
		}

		internal void BuildArrayInitializer(ParseNode AssignValue)
		{
			// The rank is read from Type. A non-array field gets LhsNotArray and no initializer.
			if(((DomTypeReference)Type).ArrayRank == 0)
			{
				this.DefiningClass.GetCompileErrors().Add(AssignValue, "LhsNotArray", StringResources.GetString("Compiler", "LhsNotArray", "Cannot assign an array to a non-array variable"));
				return;
			}
			CodeArrayCreateExpression Value = this.context.ParseArrayCreateExpression(AssignValue, _expressionType);
			DomTypeReference ValueExpressionType = this.context.ResolveExpressionType(Value);
			// On a type mismatch the error is reported and InitExpression is left as it was.
			if(!_expressionType.CanAssign(ValueExpressionType))
			{
				this.DefiningClass.GetCompileErrors().Add(AssignValue, "TypeMismatch",
					StringResources.GetString("Compiler", "TypeMismatch", "Cannot assign a value of type {0} to a variable of type {1}", ValueExpressionType, _expressionType));
				return;
			}
			this.InitExpression = Value;
		}
		
		#region ITypedObject Members

		public DomTypeReference ExpressionType
		{
			get
			{
				return (DomTypeReference)this.Type;
			}
		}

		#endregion

		#region IHasRange Members

		public SourceRange Range
		{
			get
			{
				// Both ranges come straight from the declaring parse node.
				return this.ReferenceNode.Range;
			}
		}

		#endregion

		#region IHasExtendedRange Members

		public SourceRange ExtendedRange
		{
			get
			{
				return this.ReferenceNode.ExtendedRange;
			}
		}

		#endregion

		#region IExposesDefiningType Members

		public DomTypeReference DefiningType
		{
			get
			{
				return this.DefiningClass.Reference;
			}
		}

		#endregion
	}
}
