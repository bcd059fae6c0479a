/*
 * Lets a property grid edit a Type-valued property, such as Column.ValueType, through a drop-down
 * of five fixed types. Values convert between Type objects and their assembly-qualified names.
 * When a context is supplied, the list is both supported and exclusive, so the user can pick only
 * from it. Without a context, the base answers apply.
 */
#region Using Directives
using System;
using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace Elrora.Windows.Forms
{
	public class TypeTypeConverter : TypeConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) 
		{
			if (context != null)
				return true;
			else
				return base.GetStandardValuesSupported (context);
		}
    
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) 
		{
			if (context != null)
				return true;
			else
				return base.GetStandardValuesExclusive (context);
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) 
		{
			Type[] list = { typeof(string), typeof(int), typeof(double), typeof(bool), typeof(DateTime)
							  };
			return new StandardValuesCollection(list);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) 
		{
			if (destinationType == typeof(Type))
				return true;
			return base.CanConvertTo (context, destinationType);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) 
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom (context, sourceType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, 
			System.Globalization.CultureInfo culture, object value, Type destinationType) 
		{
			if (destinationType == typeof(string)) 
			{
				// A null type is written as an empty string.
				if (value != null)
					return ((Type)value).AssemblyQualifiedName;
				else
					return "";
			}
			return base.ConvertTo (context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, 
			System.Globalization.CultureInfo culture, object value) 
		{
			if (value is string) 
			{
				// Type.GetType returns null for a name it cannot resolve, so an unresolvable
				// stored name reads back as no type.
				return Type.GetType(value as string);
			}
			return base.ConvertFrom (context, culture, value);
		}
	}
}
