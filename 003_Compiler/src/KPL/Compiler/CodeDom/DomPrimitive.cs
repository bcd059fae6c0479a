/*
 * Wraps a literal value together with its language type, which is exposed as ExpressionType. The
 * Parse methods turn literal text into a typed primitive, or return null when the text does not
 * fit. The typed factories all go through the two-argument constructor, which unescapes string
 * values with StringLiteralDecoder.
 */
using System;
using System.CodeDom;

using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;
using System.Globalization;

namespace KPL.Compiler.CodeDom
{
	[System.Serializable]
	public class DomPrimitive : CodePrimitiveExpression, ITypedObject, ISettableRange, IHasExtendedRange, IHasRange
	{
		DomTypeReference Type;

		SourceRange _er;
		SourceRange _r;

		/// <summary>
		/// With no value, the type is object and Value is null.
		/// </summary>
		public DomPrimitive()
		{
			Type = DomTypeResolver.objectType;
			base.Value = null;
		}

		public DomPrimitive(object Value)
		{
			// The type is inferred from the CLR type, and a double maps to the decimal type.
			// Strings passed to this constructor are stored as given, not unescaped.
			if(Value is int)
				Type = DomTypeResolver.intType;
			else if(Value is double)
				Type = DomTypeResolver.decimalType;
			else if(Value is bool)
				Type = DomTypeResolver.boolType;
			else if(Value is string)
				Type = DomTypeResolver.stringType;
			else
				Type = DomTypeResolver.objectType;
			base.Value = Value;
		}

		public DomPrimitive(DomTypeReference Type, object Value) : base(Value)
		{
			this.Type = Type;
			// Only string values are unescaped, and an invalid escape makes the decoder throw
			// here.
			if(Value is string)
				base.Value = StringLiteralDecoder.UnescapeString((string)Value);
		}

		public bool IsInteger
		{
			get
			{
				return this.Type.IsInteger;
			}
		}

		public bool IsDecimal
		{
			get
			{
				return this.Type.IsDecimal;
			}
		}

		public bool IsNumeric
		{
			get
			{
				return this.Type.IsNumeric;
			}
		}

		public bool IsString
		{
			get
			{
				return this.Type.IsString;
			}
		}

		public bool IsBoolean
		{
			get
			{
				return this.Type.IsBoolean;
			}
		}

		internal static DomPrimitive FromBool(bool Value)
		{
			return new DomPrimitive(DomTypeResolver.boolType, Value);
		}

		internal static DomPrimitive FromInt(int Value)
		{
			return new DomPrimitive(DomTypeResolver.intType, Value);
		}

		internal static DomPrimitive FromDouble(double Value)
		{
			return new DomPrimitive(DomTypeResolver.decimalType, Value);
		}

		internal static DomPrimitive FromString(string Value)
		{
			return new DomPrimitive(DomTypeResolver.stringType, Value);
		}

		internal static DomPrimitive ParseInteger(string Literal)
		{
			int Value = 0;

			// Parsing uses the invariant culture. Text that is not an Int32, such as "3000000000",
			// which overflows, falls back to a double literal, and null comes back when neither
			// parse succeeds.
			if(Int32.TryParse(Literal, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out Value))
				return FromInt(Value);
			else
				return ParseDouble(Literal);
		}

		internal static DomPrimitive ParseDouble(string Literal)
		{
			double Value = 0;

			if(Double.TryParse(Literal, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out Value))
				return FromDouble(Value);
			else
				return null;
		}

		internal static DomPrimitive ParseString(string Literal)
		{
			return FromString(Literal);
		}

		internal static DomPrimitive ParseBoolean(string Literal)
		{
			// Accepts On or True and Off or False in any case; any other text gives null.
			if (String.Compare(Literal, "On", true) == 0 || String.Compare(Literal, "True", true) == 0)
				return DomPrimitive.FromBool(true);
			else if (String.Compare(Literal, "Off", true) == 0 || String.Compare(Literal, "False", true) == 0)
				return DomPrimitive.FromBool(false);
			else
				return null;
		}

		public override string ToString()
		{
			// String literals are shown in quotes, and any other value through its own ToString.
			if(Type.IsString)
				return "String Literal: \"" + Value + "\"";
			else
				return "Literal Value: " + Value.ToString();
		}

		#region ITypedObject Members

		public DomTypeReference ExpressionType
		{
			get
			{
				return Type;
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
				return _r;
			}
		}

		#endregion
	}
}
