/*
 * A local variable declaration in the Dom that also carries compiler bookkeeping: a reference
 * object created with it, flags for whether the variable was referenced, declared earlier or is
 * unavailable, and source ranges that stay default until set through ISettableRange.
 */
using System;
using System.CodeDom;

using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// This is part of the Dom, used by the compiler to build code.
	/// </summary>
	[Serializable]
	public class DomVariableDeclaration : CodeVariableDeclarationStatement, IReferenceTarget, ITypedObject, ISettableRange, IHasExtendedRange, IHasRange
	{
		private ParseNode node;
		private DomTypeReference variableType;
		private DomVariableReference variableRef;
		private bool variableUnavailable;
		private bool variableHasBeenDeclaredPreviously;
		private bool wasReferenced;
		private SourceRange extendedRange;
		private SourceRange range;

		public DomVariableDeclaration()
		{
			throw new System.NotSupportedException();
		}


		internal DomVariableDeclaration(ParseNode Node, DomTypeReference Type, string Name)
			: base(Type, Name)
		{
			this.node = Node;
			variableType = Type;
			// Each declaration owns one reference built from itself, which Reference returns.
			variableRef = new DomVariableReference(this);
		}

		internal bool GetWasReferenced()
		{
			return this.wasReferenced;
		}

		internal void SetWasReferenced(bool value)
		{
			this.wasReferenced = value;
		}

		internal DomVariableReference Reference
		{
			get
			{
				return this.variableRef;
			}
		}

		internal ParseNode Node
		{
			get
			{
				return this.node;
			}
		}

		internal bool IsPreviouslyDeclared
		{
			get
			{
				return this.variableHasBeenDeclaredPreviously;
			}
			set
			{
				this.variableHasBeenDeclaredPreviously = value;
			}
		}

		/// <summary>
		/// Reports unavailable when the flag is set or when the declaration has no parse node;
		/// setting false cannot clear the second case.
		/// </summary>
		internal bool VarNotAvailable
		{
			get
			{
				return this.node == null || this.variableUnavailable;
			}
			set
			{
				this.variableUnavailable = value;
			}
		}

		/// <summary>
		/// For example, a variable named count gives "Local variable count As " followed by the
		/// type's text.
		/// </summary>
		public override string ToString()
		{
			return "Local variable " + this.Name + " As " + variableType;
		}

		public DomTypeReference ExpressionType
		{
			get
			{
				return variableType;
			}
		}

		public SourceRange ExtendedRange
		{
			get
			{
				return extendedRange;
			}
		}

		public SourceRange Range
		{
			get
			{
				return range;
			}
		}

		/// <summary>
		/// Both ranges are stored as given; the parse node overload copies them from the node
		/// instead.
		/// </summary>
		void ISettableRange.SetRange(SourceRange range, SourceRange extendedRange)
		{
			this.range = range;
			this.extendedRange = extendedRange;
		}

		void ISettableRange.SetRange(ParseNode node)
		{
			range = node.Range;
			extendedRange = node.ExtendedRange;
		}
	}
}
