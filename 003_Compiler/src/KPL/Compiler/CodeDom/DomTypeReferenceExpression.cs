/*
 * Wraps a DomTypeReference as a type reference expression that has settable source ranges and
 * compares equal by type. The type is passed to the base and also kept in a separate field. The
 * new Type property, ExpressionType, both Equals overloads and ToString all read that field.
 */
using System;
using System.CodeDom;
using KPL.Compiler.Parsing;
namespace KPL.Compiler.CodeDom
{
	[Serializable]
	public class DomTypeReferenceExpression : CodeTypeReferenceExpression, ITypedObject, IEquatable<DomTypeReferenceExpression>, IEquatable<DomTypeReference>, ISettableRange
	{
		public DomTypeReferenceExpression()
		{
			throw new NotSupportedException();
		}

		internal DomTypeReferenceExpression(DomTypeReference Type)
			: base(Type)
		{
			this.m_Type = Type;
		}

		/// <summary>
		/// Hides the base Type. Setting it changes only the local field, so the base class keeps
		/// the type given at construction.
		/// </summary>
		public virtual new DomTypeReference Type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		#region IEquatable<DomTypeReferenceExpression> Members

		/// <summary>
		/// Two expressions are equal when their types are equal, whatever their ranges.
		/// </summary>
		public bool Equals(DomTypeReferenceExpression other)
		{
			return this.Type.Equals(other.Type);
		}

		#endregion

		#region IEquatable<DomTypeReference> Members

		public bool Equals(DomTypeReference other)
		{
			return this.Type.Equals(other);
		}

		#endregion

		#region ITypedObject Members

		/// <summary>
		/// Gets the data type for this expression
		/// </summary>
		public DomTypeReference ExpressionType
		{
			get { return m_Type; }
		}

		#endregion

		public override string ToString()
		{
			return m_Type.ToString();
		}

		#region Fields and Ranges

		private DomTypeReference m_Type;
		private SourceRange m_ExtendedRange;
		/// <summary>
		/// Both ranges keep their default value until SetRange is called, because the constructor
		/// sets neither.
		/// </summary>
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
			get { return m_Range; }
		}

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
