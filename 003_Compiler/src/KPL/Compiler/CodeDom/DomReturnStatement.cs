/*
 * A method return statement that records its source range and the type of the value it returns,
 * which is exposed as `ExpressionType`.
 */
using System;
using System.CodeDom;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom {
	[Serializable()]
	public class DomReturnStatement : CodeMethodReturnStatement, ITypedObject, ISettableRange {
		DomTypeReference m_returnType;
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
		#region Constructor
		/// <summary>
		/// With no return value given, the statement is typed as void and its `Expression` is left
		/// unset.
		/// </summary>
		internal DomReturnStatement() {
			m_returnType=DomTypeResolver.voidType;
		}
		internal DomReturnStatement(CodeExpression returnValue, DomTypeReference returnType) {
			Expression=returnValue;
			m_returnType=returnType;
		}
		/// <summary>
		/// For example, this produces "Return" followed by a space and the type's text, and just
		/// "Return" when the type is null.
		/// </summary>
		public override string ToString() {
			string output="Return";
			if ( ExpressionType!=null )
				output+=" "+ExpressionType;
			return output;
		}
		#endregion
		#region Public Properties
		public DomTypeReference ExpressionType {
			get {
				return m_returnType;
			}
		}

		#endregion
	}
}
