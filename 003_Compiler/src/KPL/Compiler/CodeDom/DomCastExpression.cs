/*
 * Represents a cast in the code model, built from a target type, the type the expression had
 * before the cast, and the expression itself. The constructor works out whether the cast boxes or
 * unboxes by comparing which of the two types is the Any type, and copies the source ranges from
 * the wrapped expression when it carries them. The static helpers build casts to the resolver's
 * integer, decimal, string and boolean types, and ISettableRange lets a later step replace the
 * copied ranges.
 */
using System;
using System.CodeDom;
using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	[Serializable]
	public class DomCastExpression : CodeCastExpression, ITypedObject, ISettableRange, IWrapsOtherObject
	{
		public DomCastExpression()
		{
			// Construction without types is refused, because the boxing flags and the original
			// type could not be worked out.
			throw new NotSupportedException();
		}

		public DomCastExpression(DomTypeReference TargetType, DomTypeReference CurrentType, CodeExpression Expression)
			: base(TargetType, Expression)
		{
			// Boxing is a cast to Any from a non-Any type, and unboxing is the reverse. For
			// example, casting an integer expression to Any gives Box true and Unbox false; if
			// both types are Any or neither is, both flags stay false.
			m_Boxed = TargetType.IsAny && !CurrentType.IsAny;
			m_Unboxed = !TargetType.IsAny && CurrentType.IsAny;
			m_OriginalType = CurrentType;
			// When the wrapped expression has no range, the cast gets SourceRange.Empty and has no
			// source position until SetRange is called.
			if (Expression is IHasRange)
				m_Range = ((IHasRange)Expression).Range;
			else
				m_Range = SourceRange.Empty;

			if (Expression is IHasExtendedRange)
				m_ExtendedRange = ((IHasExtendedRange)Expression).ExtendedRange;
			else
				m_ExtendedRange = SourceRange.Empty;

		}

		public DomTypeReference OriginalType
		{
			get { return m_OriginalType; }
		}

		public bool Box
		{
			get { return m_Boxed; }
		}

		public bool Unbox
		{
			get { return m_Unboxed; }
		}

		/// <summary>
		/// Gets the resulting data type of the rhs expression type.
		/// </summary>
		public DomTypeReference ExpressionType
		{
			// TargetType was set from a DomTypeReference in the constructor, so this cast back
			// holds as long as TargetType is not replaced by another kind of reference.
			get { return (DomTypeReference)TargetType; }
		}



		/// <summary>
		/// Each helper fixes the target to one of the resolver's shared types and passes the
		/// current type through, so the boxing flags depend only on whether currentType is Any.
		/// </summary>
		public static DomCastExpression ToInteger(DomTypeReference currentType, CodeExpression rhs)
		{
			return new DomCastExpression(DomTypeResolver.intType, currentType, rhs);
		}

		public static DomCastExpression ToDecimal(DomTypeReference currentType, CodeExpression rhs)
		{
			return new DomCastExpression(DomTypeResolver.decimalType, currentType, rhs);
		}

		/// <summary>
		/// This static ToString takes two arguments, so it overloads the parameterless override
		/// below rather than clashing with it.
		/// </summary>
		public static DomCastExpression ToString(DomTypeReference currentType, CodeExpression rhs)
		{
			return new DomCastExpression(DomTypeResolver.stringType, currentType, rhs);
		}

		public static DomCastExpression ToBoolean(DomTypeReference currentType, CodeExpression rhs)
		{
			return new DomCastExpression(DomTypeResolver.boolType, currentType, rhs);
		}

		public override string ToString()
		{
			return "Cast to " + ExpressionType;
		}

		void ISettableRange.SetRange(SourceRange range, SourceRange extendedRange)
		{
			this.m_Range = range;
			this.m_ExtendedRange = extendedRange;
		}

		/// <summary>
		/// Delegates to the range overload so that both entry points store ranges the same way.
		/// </summary>
		void ISettableRange.SetRange(ParseNode node)
		{
			((ISettableRange)this).SetRange(node.Range, node.ExtendedRange);
		}

		#region Fields, Range properties

		/// <summary>
		/// The type the expression had before the cast, which TargetType alone does not show.
		/// </summary>
		private DomTypeReference m_OriginalType;
		private SourceRange m_ExtendedRange;
		private SourceRange m_Range;
		private bool m_Boxed; // if this conversion includes a boxing conversion
		private bool m_Unboxed; // if this conversion includes an unboxing conversion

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
			get { return m_Range; }
		}

		#endregion

		#region IWrapsOtherObject Members

		/// <summary>
		/// Gets the wrapped object.
		/// </summary>
		public CodeObject WrappedObject
		{
			// The wrapped object is the expression being cast, which lets callers reach past the
			// cast to the original expression.
			get { return Expression; }
		}

		#endregion
	}
}
