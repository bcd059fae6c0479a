/*
 * Converts between strings and System.Version values for design-time property editing: a string is
 * parsed into a new Version, and a value is written back as its ToString text. Standard values are
 * not offered, so the property grid shows a free text field.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Elrora.Design
{
	/// <summary>
	/// A type converter for objects such as System.Version that cannot be initialized using an empty constructor.
	/// </summary>
	public class VersionTypeConverter : TypeConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return false;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type type)
		{
			if (type == typeof (string))
				return true;

			return base.CanConvertFrom(context, type);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type type)
		{
			if (type.IsSubclassOf(typeof (Version)))
				return true;

			return false;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// A string that the Version constructor cannot parse throws there; other source types
			// go to the base converter.
			if (value is string)
				return new Version(value as string);

			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof (string))
				return ((Version) value).ToString();

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
