using System;
using System.CodeDom;

using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// An operator a class defines ("Operator +(A As Money, B As Money) As Money"), emitted as a
	/// static special-name method; its Name becomes the CLR name (op_Addition) once
	/// DomTypeBuilder.ValidateOperators accepts it.
	/// </summary>
	[Serializable]
	public class DomOperatorBuilder : CodeMemberMethod, IReferenceTarget, ITypedObject, IHasExtendedRange, IHasRange, IExposesDefiningType
	{
		DomTypeBuilder parent;
		ParseNode node;
		ParseNode operatorToken;
		BuildContext context;
		DomLocals locals;
		string operatorKey;

		internal DomOperatorBuilder(DomTypeBuilder Parent, ParseNode Node)
		{
			parent = Parent;
			node = Node;
			locals = new DomLocals();
			context = new BuildContext(Parent);
			context.Parent = locals;
			context.Method = this;
			Attributes = MemberAttributes.Public | MemberAttributes.Static;

			// The operator symbol (+, -, ..., or the word Convert) follows the Operator keyword.
			operatorToken = Node.Nodes[1].IsTerminal ? Node.Nodes[1] : Node.Nodes[1].Terminal;
		}

		internal CompileErrorList CompileErrors
		{
			get { return parent.GetCompileErrors(); }
		}

		internal DomTypeBuilder Type
		{
			get { return parent; }
		}

		/// <summary>
		/// The node of the operator symbol, where errors about the operator are shown.
		/// </summary>
		internal ParseNode OperatorToken
		{
			get { return operatorToken != null ? operatorToken : node; }
		}

		/// <summary>
		/// The operator's symbol with its parameter and return types; two operators with the same
		/// key are duplicates.
		/// </summary>
		internal string OperatorKey
		{
			get { return operatorKey; }
		}

		internal ParseNode ParseTree
		{
			get { return node; }
		}

		/// <summary>
		/// Resolves the return and parameter types.
		/// </summary>
		internal void Declare()
		{
			// Named only now, so that the word Convert is not taken for a member's reserved name.
			Name = operatorToken.Text;
			if(node.SelectFirst(SymbolKey.ParamOrReturnTypeDeclaration) == null)
				ReturnType = DomTypeResolver.voidType;
			else
				ReturnType = DomTypeReference.FromParseNode(context, node);

			ParseNodeList parameters = node.Select(SymbolKey.Parameter, true);
			System.Text.StringBuilder key = new System.Text.StringBuilder(Name.ToLowerInvariant());
			for(int i = 0; i < parameters.Count; i++)
			{
				DomParameterBuilder param = new DomParameterBuilder(this, parameters[i]);
				locals.AddParameter(param);
				Parameters.Add(param);
				key.Append(",").Append(param.ExpressionType.BaseType.ToLowerInvariant());
			}
			key.Append(":").Append(ExpressionType.BaseType.ToLowerInvariant());
			operatorKey = key.ToString();
		}

		/// <summary>
		/// Builds the body.
		/// </summary>
		internal void Resolve()
		{
			ParseNode block = node.SelectFirst(SymbolKey.Statements);
			if(block != null)
			{
				for(int i = 0; i < block.Nodes.Count; i++)
				{
					CodeStatement statement = context.CreateStatement(block.Nodes[i]);
					if(statement != null)
						Statements.Add(statement);
				}
			}
			Statements.Add(new DomDebugLineInfo(node.Nodes[node.Nodes.Count - 1]));
		}

		public override string ToString()
		{
			return "Operator " + parent.Name + "." + (operatorToken != null ? operatorToken.Text : Name) + "() As " + ReturnType;
		}

		public DomTypeReference ExpressionType
		{
			get { return (DomTypeReference)ReturnType; }
		}

		public DomTypeReference DefiningType
		{
			get { return parent.Reference; }
		}

		public SourceRange Range
		{
			get { return node.Range; }
		}

		public SourceRange ExtendedRange
		{
			get { return node.ExtendedRange; }
		}
	}
}
