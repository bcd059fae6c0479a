/*
 * Builds a parameter declaration from a parse node for an operator, a constructor or a method.
 * Each constructor takes the name from the first Identifier node and resolves the type through a
 * BuildContext made from the parent's type. It records a compile error when the type is not a
 * valid variable type. A ByRef marker is an error in operators and constructors, while in methods
 * it sets the Ref direction; parameters of the entry-point Main are reported as errors.
 * CreateExpression later checks the array sizes, and the source ranges are always read from the
 * stored parse node.
 */
using System;
using System.Text;
using System.CodeDom;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;
namespace KPL.Compiler.CodeDom
{
	[Serializable]
	public class DomParameterBuilder : CodeParameterDeclarationExpression, IReferenceTarget, ITypedObject
	{
		public DomParameterBuilder()
		{
			// Refused because the name, type and context all come from a parse node and a parent.
			throw new NotSupportedException();
		}

		internal DomParameterBuilder(DomOperatorBuilder Parent, ParseNode Node)
		{
			// The context is made from the parent's type, so type names in the parameter resolve
			// against the declaring type.
			m_Context = new BuildContext(Parent.Type);
			this.m_Node = Node;

			// Precondition: the node contains an Identifier, and the parameter's name is that
			// terminal's text.
			ParseNode nameNode = this.m_Node.SelectFirst(SymbolKey.Identifier);
			this.Name = nameNode.Terminal.Text;

			DomTypeReference type = DomTypeReference.FromParseNode(m_Context, this.m_Node);
			this.Type = type;
			// The type is stored even when it is invalid, so later steps still see a type while
			// the error is reported.
			if (!m_Context.CompileErrors.IsValidVariableType(type))
				m_Context.CompileErrors.Add(this.m_Node, "InvalidVariableType", StringResources.GetString("Compiler", "InvalidVariableType", "{0} is not a valid variable type", new object[] { type.ToString() }));

			// In operators ByRef is only reported, and Direction keeps its default of In.
			if (Node.SelectFirst(SymbolKey.ByRef) != null)
				Parent.CompileErrors.Add(Node, "InvalidByRefParamInOperator", StringResources.GetString("Compiler", "InvalidByRefParamInOperator", "ByRef parameters are not allowed in operators", new object[0]));
		}

		internal DomParameterBuilder(DomConstructorBuilder Parent, ParseNode Node)
		{
			m_Context = new BuildContext(Parent.Type);
			this.m_Node = Node;

			ParseNode nameNode = this.m_Node.SelectFirst(SymbolKey.Identifier);
			this.Name = nameNode.Terminal.Text;

			DomTypeReference type = DomTypeReference.FromParseNode(m_Context, this.m_Node);
			this.Type = type;
			if (!m_Context.CompileErrors.IsValidVariableType(type))
				m_Context.CompileErrors.Add(this.m_Node, "InvalidVariableType", StringResources.GetString("Compiler", "InvalidVariableType", "{0} is not a valid variable type", new object[] { type.ToString() }));

			// Constructors handle ByRef the same way as operators: an error is reported and the
			// direction is left unchanged.
			if (Node.SelectFirst(SymbolKey.ByRef) != null)
				Parent.CompileErrors.Add(Node, "InvalidByRefParamInConstructor", StringResources.GetString("Compiler", "InvalidByRefParamInConstructor", "ByRef parameters are not allowed in constructors", new object[0]));
		}

		internal DomParameterBuilder(DomMethodBuilder Parent, ParseNode Node)
		{
			m_Context = new BuildContext(Parent.Type);
			this.m_Node = Node;

			ParseNode nameNode = this.m_Node.SelectFirst(SymbolKey.Identifier);
			this.Name = nameNode.Terminal.Text;

			DomTypeReference type = DomTypeReference.FromParseNode(m_Context, this.m_Node);
			this.Type = type;
			// Every parameter built for the entry point adds this error, so a Main with two
			// parameters reports it twice.
			if (Parent.IsEntryPointMethod)
				m_Context.CompileErrors.Add(Node, "InvalidParamInMethodMain", StringResources.GetString("Compiler", "InvalidParamInMethodMain", "Method Main() cannot have any parameters", new object[0]));

			if (!m_Context.CompileErrors.IsValidVariableType(type))
				m_Context.CompileErrors.Add(this.m_Node, "InvalidVariableType", StringResources.GetString("Compiler", "InvalidVariableType", "{0} is not a valid variable type", new object[] { type.ToString() }));

			// Only methods accept ByRef; it becomes the Ref direction that IsByReference and
			// ToString read.
			if (Node.SelectFirst(SymbolKey.ByRef) != null)
				Direction = FieldDirection.Ref;
		}

		internal ParseNode Node
		{
			get { return m_Node; }
		}

		/// <summary>
		/// Starts false; nothing in this class sets it after construction.
		/// </summary>
		internal bool WasReferenced
		{
			get { return m_WasReferenced; }
			set { m_WasReferenced = value; }
		}

		/// <summary>
		/// Gets if this parameter is passed by reference.
		/// </summary>
		public bool IsByReference
		{
			get { return Direction == FieldDirection.Ref; }
		}

		internal void ValidateArraySizes(BuildContext Context)
		{
			// A type without rank specifiers has no sizes to check.
			if (ExpressionType.RankSpecifiers.Count == 0)
				return;

			ParseNodeList rankSpecifiers = ExpressionType.RankSpecifiers;

			for (int i = 0; i < rankSpecifiers.Count; i++)
			{
				// Each size expression is converted through the caller's context rather than the
				// stored one. Any result that is not a DomPrimitive is reported, with one error
				// for each failing specifier.
				CodeExpression expr = Context.ConvertExpression(rankSpecifiers[i]);
				if (!(expr is DomPrimitive))
				{
					Context.CompileErrors.Add(rankSpecifiers[i], "InvalidTypeRankSpecifier", StringResources.GetString("Compiler", "InvalidTypeRankSpecifier", "Invalid array size expression", new object[0]));
				}
			}
		}

		/// <summary>
		/// Checks the array sizes of the parameter's type; called before the body is built.
		/// </summary>
		internal void CreateExpression(BuildContext Context)
		{
			// The array-size check is the only work done at this step.
			ValidateArraySizes(Context);
		}

		public override string ToString()
		{
			// A Ref parameter named count prints as "ByRef Parameter count As " followed by the
			// type's text; other parameters have no prefix.
			return (Direction == FieldDirection.Ref ? "ByRef " : "") + "Parameter " + this.Name + " As " + this.Type.ToString();
		}

		/// <summary>
		/// Gets the data type for this expression
		/// </summary>
		public DomTypeReference ExpressionType
		{
			// Every constructor assigns a DomTypeReference to Type, so this cast back holds unless
			// Type is replaced later.
			get { return (DomTypeReference)base.Type; }
		}

		/// <summary>
		/// Gets the source range information for the type reference.
		/// </summary>
		public SourceRange Range
		{
			// Ranges are read from the parse node each time instead of being copied, so they
			// always match the node given at construction.
			get { return m_Node.Range; }
		}


		/// <summary>
		/// Gets the extended source range information for the type reference.
		/// </summary>
		public SourceRange ExtendedRange
		{
			get { return m_Node.ExtendedRange; }
		}

		private ParseNode m_Node;
		private bool m_WasReferenced;
		private BuildContext m_Context;
	}
}
