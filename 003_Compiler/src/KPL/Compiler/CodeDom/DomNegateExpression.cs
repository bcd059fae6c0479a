using System;
using System.CodeDom;

using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	[Serializable]
	public class DomNegateExpression : CodeSnippetExpression, ITypedObject, ISettableRange, IHasExtendedRange, IHasRange
	{
		private CodeExpression expression;
		/// <summary>
		/// Starts as void, and the constructor replaces it.
		/// </summary>
		private DomTypeReference expType = DomTypeResolver.voidType;
		private SourceRange extendedRange;
		private SourceRange range;

		public DomNegateExpression()
		{
			// Throws so that every negation has an operand and a type.
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Constructor to build a new negation of an expression.
		/// </summary>
		/// <param name="Expression">The expression.</param>
		/// <param name="ExpressionType">The type of the expression.</param>
		public DomNegateExpression(CodeExpression Expression, DomTypeReference ExpressionType)
		{
			this.expression = Expression;
			this.expType = ExpressionType;
		}

		/// <summary>
		/// Expression contains the negated expression.
		/// </summary>
		public CodeExpression Expression
		{
			get
			{
				return expression;
			}
		}

		/// <summary>
		/// DomTypeReference indicates the type of expression
		/// </summary>
		public DomTypeReference ExpressionType
		{
			get
			{
				return expType;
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
				// While the range is still empty, it is taken from the operand's range the first
				// time it is read.
				if (range.IsEmpty && expression is IHasRange)
				{
					range.Union(((IHasRange)expression).Range);
				}
				return range;
			}
		}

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
