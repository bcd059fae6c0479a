/*
 * Represents a value-equality comparison as a CodeDom binary expression whose result type is
 * always the language's boolean type. Ranges come from ISettableRange.SetRange, given either
 * explicit ranges or a parse node. When no range was set, the plain range is built from the
 * operands.
 */
using System;
using System.CodeDom;

using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	[System.Serializable]
	public class DomEqualityExpression : CodeBinaryOperatorExpression, ITypedObject, ISettableRange, IHasExtendedRange, IHasRange
	{
		SourceRange _er;
		SourceRange _r;

		public DomEqualityExpression()
		{
			throw new NotSupportedException();
		}

		public DomEqualityExpression(CodeExpression Left, CodeBinaryOperatorType Operator, CodeExpression Right) : this(Left, Right)
		{
			// The operands are assigned first, through the internal constructor. The operator
			// argument is only checked: anything but ValueEquality throws.
			if(Operator != CodeBinaryOperatorType.ValueEquality)
				throw new Exception("An expression of type " + this.GetType() + " cannot have an Operator of type " + Operator);
		}

		internal DomEqualityExpression(CodeExpression Left, CodeExpression Right)
		{
			this.Left = Left;
			this.Right = Right;
			this.Operator = CodeBinaryOperatorType.ValueEquality;
		}

		#region ITypedObject Members

		public DomTypeReference ExpressionType
		{
			get
			{
				return DomTypeResolver.boolType;
			}
		}

		#endregion

		#region IHasExtendedRange Members

		public SourceRange ExtendedRange
		{
			get
			{
				return _er;
			}
		}

		#endregion

		#region IHasRange Members

		public SourceRange Range
		{
			get
			{
				// An empty range means SetRange was never called, so the range is built by
				// unioning the ranges of whichever operands carry one.
				if(_r.IsEmpty)
				{
					if(this.Left is IHasRange) _r.Union( ((IHasRange)Left).Range );
					if(this.Right is IHasRange) _r.Union( ((IHasRange)Right).Range );
				}
				return _r;
			}
		}

		#endregion

		#region ISettableRange Members

		void ISettableRange.SetRange(SourceRange range, SourceRange extendedRange)
		{
			_r = range;
			_er = extendedRange;
		}

		void ISettableRange.SetRange(ParseNode node)
		{
			_r = node.Range;
			_er = node.ExtendedRange;
		}

		#endregion
	}
}
