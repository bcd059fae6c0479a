using System;
using System.CodeDom;

using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// This is part of the Dom, used by the compiler to build code.
	/// </summary>
	[Serializable]
	public class DomObjectCreateExpression : CodeObjectCreateExpression, ITypedObject, ISettableRange, IHasExtendedRange, IHasRange, IReferencer
	{
		private CodeConstructor baseConstructor;
		private CodeObject referenceTarget;
		private SourceRange extendedRange;
		private SourceRange range;

		/// <summary>
		/// Throws so that every instance is built through the internal constructor, which sets the
		/// create type and reference target together.
		/// </summary>
		public DomObjectCreateExpression()
		{
			throw new System.NotSupportedException();
		}

		internal DomObjectCreateExpression(DomTypeReference CreateType, params CodeExpression[] Parameters)
			: base(CreateType, Parameters)
		{
			// The base constructor already sets CreateType; assigning it again keeps the
			// DomTypeReference instance that ExpressionType casts back.
			this.CreateType = CreateType;
			// The reference target starts as the created type and can be changed later through
			// ReferenceTarget.
			referenceTarget = CreateType;
		}

		/// <summary>
		/// Gets the constructor to use.
		/// </summary>
		internal CodeConstructor GetConstructor()
		{
			return baseConstructor;
		}

		/// <summary>
		/// Sets the constructor to use.
		/// </summary>
		internal void SetConstructor(CodeConstructor value)
		{
			baseConstructor = value;
		}

		/// <summary>
		/// DomTypeReference indicates the type of expression
		/// </summary>
		public DomTypeReference ExpressionType
		{
			get
			{
				return (DomTypeReference)CreateType;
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

		void ISettableRange.SetRange(SourceRange range, SourceRange extendedRange)
		{
			this.range = range;
			this.extendedRange = extendedRange;
		}

		/// <summary>
		/// Copies both ranges from the parse node so that Range and ExtendedRange describe the same
		/// source.
		/// </summary>
		void ISettableRange.SetRange(ParseNode node)
		{
			range = node.Range;
			extendedRange = node.ExtendedRange;
		}

		public override string ToString()
		{
			return "new " + ExpressionType;
		}

		public CodeObject ReferenceTarget
		{
			get
			{
				return referenceTarget;
			}
			set
			{
				referenceTarget = value;
			}
		}
	}
}
