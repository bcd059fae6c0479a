using System;
using System.CodeDom;
using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// Represents an expression that compares two objects
	/// </summary>
	[Serializable]
	public class DomCompareExpression : CodeBinaryOperatorExpression, ITypedObject, ISettableRange
	{
		public DomCompareExpression()
		{
			// Without an explicit operator, the comparison defaults to value equality.
			this.Operator = CodeBinaryOperatorType.ValueEquality;
		}

		public DomCompareExpression(CodeExpression Left, CodeExpression Right)
			: base(Left, CodeBinaryOperatorType.ValueEquality, Right)
		{
		}

		public DomCompareExpression(CodeExpression Left, CodeBinaryOperatorType Operator, CodeExpression Right)
		{
			this.Left = Left;
			this.Right = Right;
			this.Operator = Operator;
		}

		/// <summary>
		/// Gets the resulting type of this expression
		/// </summary>
		public DomTypeReference ExpressionType
		{
			// A comparison always has a boolean result, whatever its operand types.
			get { return DomTypeResolver.boolType; }
		}

		#region Fields and Ranges

		private SourceRange m_ExtendedRange;
		private SourceRange m_Range;

		/// <summary>
		/// Gets the extended source range information for the type reference.
		/// </summary>
		public SourceRange ExtendedRange
		{
			get { return m_ExtendedRange; }
		}


		/// <summary>
		/// Gets the source range information for the type reference.
		/// </summary>
		public SourceRange Range
		{
			get
			{
				// When no range was set, the range is built as the union of both operands' ranges
				// on first read and then cached. An operand without a range adds nothing.
				if (m_Range.IsEmpty)
				{
					if (Left is IHasRange)
						m_Range.Union(((IHasRange) Left).Range);

					if (Right is IHasRange)
						m_Range.Union(((IHasRange)Right).Range);
				}

				return m_Range;
			}
		}

		/// <summary>
		/// Setting a range here replaces any range that was computed from the operands.
		/// </summary>
		void ISettableRange.SetRange(SourceRange range, SourceRange extendedRange)
		{
			m_Range = range;
			m_ExtendedRange = extendedRange;
		}

		void ISettableRange.SetRange(ParseNode node)
		{
			m_Range = node.Range;
			m_ExtendedRange = node.ExtendedRange;
		}

		#endregion
	}
}
