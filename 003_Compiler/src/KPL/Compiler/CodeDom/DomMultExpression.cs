/*
 * A binary operator expression in the code DOM that also carries a resolved result type and source
 * ranges. It is built only through the internal constructor, and its type is filled in afterwards
 * through SetExpressionType. Ranges are assigned through ISettableRange; if none was assigned,
 * Range is built from the operands.
 */
using System;
using System.CodeDom;
using KPL.Compiler.Parsing;


namespace KPL.Compiler.CodeDom {
	[Serializable]
	public class DomMultExpression:CodeBinaryOperatorExpression,ITypedObject,ISettableRange {

		private SourceRange m_ExtendedRange;
		private SourceRange m_Range;

		/// <summary>
		/// Reports void until SetExpressionType supplies the resolved type.
		/// </summary>
		private DomTypeReference m_CachedReturnType=DomTypeResolver.voidType;

		public DomMultExpression() {
			// Throws so that every instance must come from the internal constructor, which
			// supplies the operands and the operator.
			throw new NotSupportedException();
		}

		internal DomMultExpression(CodeExpression Left,CodeBinaryOperatorType Operator,CodeExpression Right) {
			this.Left=Left;
			this.Right=Right;
			this.Operator=Operator;
		}

		internal void SetExpressionType(DomTypeReference TypeRef) {
			m_CachedReturnType=TypeRef;
		}

		public DomTypeReference ExpressionType{
			get {
				return m_CachedReturnType;
			}
		}

		public SourceRange ExtendedRange{
			get {
				return m_ExtendedRange;
			}
		}

		public SourceRange Range {
			get {
				// With no range assigned, the ranges of the operands are unioned into m_Range, and
				// an operand that has no range is skipped.
				if (m_Range.IsEmpty) {
					if (Left is IHasRange) {
						m_Range.Union(((IHasRange)Left).Range);
					}
					if (Right is IHasRange) {
						m_Range.Union(((IHasRange)Right).Range);
					}
				}
				return m_Range;
			}
		}

		#region ISettableRange Members

		void ISettableRange.SetRange(SourceRange range, SourceRange extendedRange) {
			m_Range=range;
			m_ExtendedRange=extendedRange;
		}

		void ISettableRange.SetRange(ParseNode node) {
			m_Range=node.Range;
			m_ExtendedRange=node.ExtendedRange;
		}

		#endregion
	}
}
