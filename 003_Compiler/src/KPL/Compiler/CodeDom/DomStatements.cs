using System;
using System.CodeDom;

using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// An assignment of a value to a variable, field, property or array element.
	/// </summary>
	[Serializable]
	public class DomAssignStatement : CodeAssignStatement, ISettableRange
	{
		SourceRange range;
		SourceRange extendedRange;

		public DomAssignStatement(CodeExpression Left, CodeExpression Right)
			: base(Left, Right)
		{
		}

		public SourceRange Range
		{
			get { return range; }
		}

		public SourceRange ExtendedRange
		{
			get { return extendedRange; }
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

	/// <summary>
	/// Leaves the innermost loop ("Break"); the emitter sees it as a comment statement.
	/// </summary>
	[Serializable]
	public class DomBreakStatement : CodeCommentStatement, IHasRange
	{
		SourceRange range;

		internal DomBreakStatement(SourceRange Range)
		{
			range = Range;
			Comment = new CodeComment("Break");
		}

		public SourceRange Range
		{
			get { return range; }
		}
	}

	/// <summary>
	/// The absent init or increment part of a loop. An increment has the range of the loop's
	/// last line (End While, End Loop), so that line gets a sequence point.
	/// </summary>
	[Serializable]
	public class DomNullStatement : CodeSnippetStatement, IHasRange
	{
		SourceRange range;

		public DomNullStatement()
			: base("")
		{
		}

		internal DomNullStatement(SourceRange Range)
			: base("")
		{
			range = Range;
		}

		public SourceRange Range
		{
			get { return range; }
		}
	}

	/// <summary>
	/// Creates an array. Without an explicit initializer CreateType is the element type and the
	/// Initializers are the sizes of the dimensions; with one ({1, 2, 3}) CreateType is the array
	/// type and the Initializers are the elements.
	/// </summary>
	[Serializable]
	public class DomArrayCreateExpression : CodeArrayCreateExpression, ITypedObject, ISettableRange
	{
		DomTypeReference arrayType;
		bool isExplicitInitializer;
		SourceRange range;
		SourceRange extendedRange;

		/// <summary>
		/// An array of ArrayType with the given sizes.
		/// </summary>
		public DomArrayCreateExpression(DomTypeReference ArrayType, params CodeExpression[] Sizes)
			: base(ArrayType.ElementType, Sizes)
		{
			arrayType = ArrayType;
		}

		/// <summary>
		/// A one-dimensional array of ArrayType holding the Elements.
		/// </summary>
		public DomArrayCreateExpression(DomTypeReference ArrayType, CodeExpressionCollection Elements)
			: base(ArrayType)
		{
			arrayType = ArrayType;
			Initializers.AddRange(Elements);
			isExplicitInitializer = true;
		}

		public bool IsExplicitInitializer
		{
			get { return isExplicitInitializer; }
		}

		public DomTypeReference ExpressionType
		{
			get { return arrayType; }
		}

		public override string ToString()
		{
			return "new " + arrayType;
		}

		public SourceRange Range
		{
			get { return range; }
		}

		public SourceRange ExtendedRange
		{
			get { return extendedRange; }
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
