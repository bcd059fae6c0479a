/*
 * Turns a constructor's parse node into a CodeDom constructor of its parent type. BuildSignature
 * should run before FinishBody, because it adds each parameter to the locals that the build
 * context is tied to, and FinishBody converts the statements through that context.
 */
using System;
using System.CodeDom;

using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// A constructor a class defines.
	/// </summary>
	[Serializable]
	public class DomConstructorBuilder : CodeConstructor, IReferenceTarget, IHasExtendedRange, IHasRange, IExposesDefiningType
	{
		DomTypeBuilder parent;
		ParseNode node;
		BuildContext context;
		DomLocals locals;

		internal DomConstructorBuilder(DomTypeBuilder Parent, ParseNode Node)
		{
			parent = Parent;
			node = Node;
			// Each constructor gets its own locals and context, so the parameters of one
			// constructor are kept apart from another's.
			locals = new DomLocals();
			context = new BuildContext(Parent);
			context.Parent = locals;
			context.Method = this;
			Name = "Constructor";
			Attributes = MemberAttributes.Public;
		}

		internal CompileErrorList CompileErrors
		{
			get { return parent.GetCompileErrors(); }
		}

		internal DomTypeBuilder Type
		{
			get { return parent; }
		}

		internal ParseNode ParseTree
		{
			get { return node; }
		}

		/// <summary>
		/// Resolves the parameters.
		/// </summary>
		internal void BuildSignature()
		{
			ParseNodeList parameters = node.Select(SymbolKey.Parameter, true);
			for(int i = 0; i < parameters.Count; i++)
			{
				DomParameterBuilder param = new DomParameterBuilder(this, parameters[i]);
				locals.AddParameter(param);
				Parameters.Add(param);
			}
		}

		/// <summary>
		/// Builds the body.
		/// </summary>
		internal void FinishBody()
		{
			ParseNode block = node.SelectFirst(SymbolKey.Statements);
			// A constructor with no statements block leaves Statements empty.
			if(block == null)
				return;
			for(int i = 0; i < block.Nodes.Count; i++)
			{
				CodeStatement statement = context.CreateStatement(block.Nodes[i]);
				// Nodes that CreateStatement turns into null are skipped rather than added.
				if(statement != null)
					Statements.Add(statement);
			}
		}

		public override string ToString()
		{
			// The parameters are not listed, so the text always ends in empty parentheses.
			return "Constructor " + parent.Name + "()";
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
