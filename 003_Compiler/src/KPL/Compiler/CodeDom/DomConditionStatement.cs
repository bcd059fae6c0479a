/*
 * Wraps a CodeDom if/else statement so that it carries source ranges and can report whether every
 * branch returns a value. When no range has been set, `Range` falls back to the condition's range.
 * `AllPathsReturnValue` checks the true and false branches through `CheckPathsReturn`, and nested
 * conditions are checked recursively through their own `AllPathsReturnValue`.
 */
using System;
using System.CodeDom;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom {
	[Serializable()]
	public class DomConditionStatement : CodeConditionStatement, ISettableRange {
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
				// The condition's range is used only while no range has been set, and only if the
				// condition itself exposes a range.
				if ( range.IsEmpty && Condition is IHasRange ) {
					range.Union(((IHasRange)(Condition)).Range);
				}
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
		public DomConditionStatement() {
		}

		public DomConditionStatement(CodeExpression condition, params CodeStatement[] trueStatements) : base(condition ,trueStatements){
		}

		public DomConditionStatement(CodeExpression condition, CodeStatement[] trueStatements, CodeStatement[] falseStatements)
			: base(condition, trueStatements, falseStatements){
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// Checks whether both the true and the false branch return a value
		/// </summary>
		public bool AllPathsReturnValue {
			get {
				return CheckAllPathsReturn();
			}
		}
		#endregion
		#region Internal Stuff
		/// <summary>
		/// An empty false branch yields false, so an `if` with no `else` never counts as returning
		/// on all paths.
		/// </summary>
		internal bool CheckAllPathsReturn() {
			return CheckPathsReturn(TrueStatements) && CheckPathsReturn(FalseStatements);
		}
		/// <summary>
		/// The result comes from the last statement in the list that is either a nested condition
		/// or a return; any other statement leaves it unchanged. For example, `[return 1; x=2]`
		/// gives true, `[return 1; return;]` gives false, and an empty list gives false.
		/// </summary>
		internal bool CheckPathsReturn(CodeStatementCollection stmts) {
			bool found=false;
			for ( int i=0;i<stmts.Count;i++ ) {
				CodeStatement code=stmts[i];
				if ( code is DomConditionStatement ) {//nested condition
					found=((DomConditionStatement)(code)).AllPathsReturnValue;
				} else if ( code is CodeMethodReturnStatement ) {//return stmt
					CodeMethodReturnStatement stmt=(CodeMethodReturnStatement)(code);
					// A bare `return;` has no expression, so it does not count as returning a
					// value.
					found=(stmt.Expression!=null);
				}
			}
			return found;
		}

		#endregion
	}
}
