using System;
using System.CodeDom;

using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// This is part of the Dom, used by the compiler to build code.
	/// </summary>
	[Serializable]
	public class DomIterationStatement : CodeIterationStatement, ISettableRange, IHasExtendedRange, IHasRange
	{
		private SourceRange extendedRange;
		private SourceRange range;

		public DomIterationStatement()
		{
		}

		/// <summary>
		/// Initializes a new CodeIterationStatement object.
		/// </summary>
		public DomIterationStatement(CodeStatement init, CodeExpression test, CodeStatement increment)
			: base(init, test, increment, new CodeStatement[0])
		{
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
		/// Takes both ranges from the node; until one SetRange overload is called, both ranges keep
		/// their default values.
		/// </summary>
		void ISettableRange.SetRange(ParseNode node)
		{
			range = node.Range;
			extendedRange = node.ExtendedRange;
		}
	}
}
