/*
 * A `this` expression that knows which type it refers to and carries source ranges. That type is
 * reported both as the expression's type and as its defining type.
 */
using System;
using System.CodeDom;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom {
	[Serializable()]
	public class DomThisReference : CodeThisReferenceExpression, ITypedObject, ISettableRange, IExposesDefiningType {
		#region ISettableRange Members
		SourceRange extendedRange;
		public SourceRange ExtendedRange {
			get {
				return extendedRange;
			}
		}
		SourceRange range;
		public SourceRange Range {
			get {
				return range;
			}
		}
		void ISettableRange.SetRange(SourceRange range, SourceRange extendedRange) {
			this.range = range;
			this.extendedRange = extendedRange;
		}
		void ISettableRange.SetRange(ParseNode node) {
			this.range=node.Range;
			this.extendedRange=node.ExtendedRange;
		}

		#endregion
		#region Constructors
		/// <summary>
		/// This constructor always throws, so every instance must be given its type through one of
		/// the other two constructors.
		/// </summary>
		public DomThisReference() {
			throw new NotSupportedException();
		}
		/// <summary>
		/// Passing a type builder is the same as passing its `Reference`.
		/// </summary>
		public DomThisReference(DomTypeBuilder thisType) : this(thisType.Reference) {
		}
		public DomThisReference(DomTypeReference thisType) {
			m_thisType=thisType;
		}
		#endregion
		public override string ToString() {
			return "This(" + this.m_thisType + ")";
		}
		#region Private data
		DomTypeReference m_thisType;
		#endregion
		#region Public Properties
		public DomTypeReference ExpressionType {
			get {
				return m_thisType;
			}
		}

		/// <summary>
		/// Returns the same reference as `ExpressionType`.
		/// </summary>
		public DomTypeReference DefiningType {
			get {
				return m_thisType;
			}
		}
		#endregion
	}
}
