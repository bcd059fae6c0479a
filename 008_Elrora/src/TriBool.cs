/*
 * Wraps a three-state value (yes, no or not set) in a struct and converts it to and from bool,
 * int, the TriBoolValue enum and strings, mostly through implicit operators. TriBoolConverter,
 * attached by the TypeConverter attribute, does the same conversions for designers and property
 * grids. It also offers the three states as a closed list and describes values through the
 * TriBoolValue constructor so they can be written back as code. Only Yes and No count as set.
 * Turning an unset value into bool either takes a caller's fallback through GetValue or throws.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.ComponentModel.Design.Serialization;
using System.Reflection;

namespace Elrora
{
	/// <summary>
	/// This type represents a "Tri-State" value, and is roughly analogous to a nullable Boolean.
	///</summary>

	[Serializable()]
	[TypeConverter(typeof(Elrora.TriBoolConverter))]
	[CLSCompliant(true)]

	public struct TriBool : IComparable, IFormattable
	{
		public const TriBoolValue No = TriBoolValue.No;
		public const TriBoolValue Yes = TriBoolValue.Yes;
		public const TriBoolValue Default = TriBoolValue.Default;

		private TriBoolValue _value;

		public TriBool(TriBoolValue value)
		{
			_value = value;
		}
		public TriBool(bool value)
		{
			_value = value ? TriBoolValue.Yes : TriBoolValue.No;
		}

		public TriBoolValue Value
		{
			get	{ return _value;	}
			set {_value = value;	}
		}

		public bool IsSet
		{
			get	{ return (_value != TriBoolValue.Default);	}
		}

		/// <summary>
		/// Unset values sort before set ones, and two unset values are equal; set values are then
		/// ordered by the enum's underlying numbers. The argument must be a boxed TriBool, since
		/// the unboxing cast throws for anything else, null included.
		/// </summary>
		public int CompareTo(object obj)
		{
			TriBool tb = (TriBool)obj;
			if(!this.IsSet && !tb.IsSet) return 0;
			if(!this.IsSet) return -1;
			if(!tb.IsSet) return 1;

			return this.Value.CompareTo(tb.Value);
		}		

		#region IFormattable Members

		public override string ToString()
		{
			return ToString("", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The format string is ignored; only the provider is passed to the enum's ToString, so the
		/// text is the enum's rendering of the stored member.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			return _value.ToString(formatProvider); 
		}

		#endregion
		
		
		/// <summary>
		/// If this value is not set, will return defaultValue. Otherwise, will
		/// return the value as a boolean
		/// </summary>
		public bool GetValue(bool defaultValue)
		{
			if(_value == TriBoolValue.Default)
				return defaultValue;

			return (_value == TriBoolValue.Yes);
		}

		#region Operators
		/// <summary>
		/// Although implicit, this conversion throws when the value is Default, so code such as if
		/// (tb) fails on an unset value; GetValue(fallback) is the non-throwing path.
		/// </summary>
		public static implicit operator bool (TriBool tb)
		{
			if(!tb.IsSet)
				throw new ElroraException("E_ValueNotSet", new object[0]);
			return (tb.Value == TriBoolValue.Yes);
		}

		public static implicit operator TriBool (bool b)
		{
			return new TriBool(b ? TriBoolValue.Yes : TriBoolValue.No);
		}
		/// <summary>
		/// Only the two integers equal to Yes and No map to those states; any other integer becomes
		/// Default rather than failing.
		/// </summary>
		public static implicit operator TriBool (int i)
		{
			if(i == (int)TriBoolValue.Yes) return (new TriBool(TriBoolValue.Yes));
			if(i == (int)TriBoolValue.No) return (new TriBool(TriBoolValue.No));
			return (TriBool)TriBoolValue.Default;
		}
		public static implicit operator int (TriBool tb)
		{
			return (int)tb.Value;
		}
		public static implicit operator TriBool (TriBoolValue v)
		{
			return new TriBool(v);
		}

		public static implicit operator TriBoolValue (TriBool tb)
		{
			return tb.Value;
		}

		#endregion
		
		#region Static Conversion

		/// <summary>
		/// Null and empty text give Default. Yes, True, No, False and Default match in any case,
		/// but the short forms T, Y, 1, F, N, 0 and D must match exactly, so "y" throws
		/// InvalidCastException like any other unknown text.
		/// </summary>
		public static TriBool FromString(string value)
		{
			if(value == null) return TriBool.Default;
			if(value.Length == 0) return TriBool.Default;
			if((String.Compare(value, "Yes", true) == 0) || (String.Compare(value, "True", true) == 0)
				|| (value == "T") || (value == "1")	|| (value == "Y")
				) return ((TriBool)true);

			if((String.Compare(value, "No", true) == 0) || (String.Compare(value, "False", true) == 0)
				|| (value == "F") || (value == "0")	|| (value == "N")
				) return TriBool.No;

			if((String.Compare(value, "Default", true) == 0)
				|| (value == "D"))
				return TriBool.Default;

			throw new InvalidCastException();
		}
		#endregion
		
	}

	#region TriBoolConverter

	public class TriBoolConverter : TypeConverter
	{
		public TriBoolConverter() : base()
		{
		}

		#region Type Conversion Members

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if(sourceType == typeof(string) || sourceType == typeof(bool) || sourceType == typeof(TriBoolValue)) return true;
			return base.CanConvertFrom (context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if(destinationType == typeof(string) || destinationType == typeof(bool) || destinationType == typeof(TriBoolValue) || destinationType == typeof(InstanceDescriptor)) return true;
			return base.CanConvertTo (context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Unlike FromString, strings here go through Enum.Parse ignoring case, so enum member
			// names are accepted in any case, while text such as True or Y makes Enum.Parse throw.
			if(value is string) return new TriBool((TriBoolValue)Enum.Parse(typeof(TriBoolValue), value as string,true));
			if(value is bool) return new TriBool((bool)value);
			if(value is TriBoolValue) return new TriBool((TriBoolValue)value);
			return base.ConvertFrom (context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == null) throw new ArgumentNullException("destinationType");
			
			if(destinationType == typeof(string))
			{
				return (value == null) ? null : ((TriBool)value).ToString(null,culture);
			}
			if(destinationType == typeof(bool))
			{
				// Goes through the implicit bool operator, so converting an unset value to bool
				// throws.
				return (bool)((TriBool)value);
			}
			if(destinationType == typeof(TriBoolValue))
			{
				return ((TriBool)value).Value;
			}
			// Describes the value as a call to the TriBool(TriBoolValue) constructor with the
			// stored member, which lets designer serialization emit code that rebuilds it.
			if(destinationType == typeof(InstanceDescriptor))
			{
				TriBool tri = (TriBool)value;
				object[] param = new Object[1];
				param[0] = tri.Value;

				Type[] types = new Type[1];
				types[0] = typeof(TriBoolValue);

				ConstructorInfo idConst = typeof(TriBool).GetConstructor(types);
				return new InstanceDescriptor(idConst, param);
			}
			return base.ConvertTo (context, culture, value, destinationType);
		}
		#endregion

		#region Standard Value Members

		/// <summary>
		/// Returning true here and from the exclusive check makes the property grid offer only the
		/// three values below, as a closed drop-down list.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			TriBool[] values = new TriBool[3];
			values[0] = new TriBool(TriBoolValue.Default);
			values[1] = new TriBool(TriBoolValue.Yes);
			values[2] = new TriBool(TriBoolValue.No);
			return new TypeConverter.StandardValuesCollection(values);
		}
		#endregion

	}
	#endregion
}
