/*
 * Parses text such as "12mm" or "0.5 in" into a float measured in mils, and writes floats back as
 * text ending in the "mil" suffix. It reuses the suffix table and the Convert method of
 * UnitTypeConverter. Unlike its base class, it never reads a target-unit attribute, so mils are
 * the unit for both directions.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Text;
using System.Globalization;

namespace Elrora
{	
	public class MilsTypeConverter : UnitTypeConverter
	{
		public MilsTypeConverter() : base()
		{
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if ( value == null ) return (float)0;

			if ( !(value is string) ) throw new ArgumentException(StaticResourceProvider.CurrentProvider.FormatResourceString( "E_UTC_ValueIsA", value.GetType() ), "value");
			if (value is string) 
			{
				Units desiredUnits = Units.Mils;
				Units parsedUnits = desiredUnits;
				int i = 0;
				float val = 0;

				string strval = (value as string);
				if ( strval == null || strval.Length == 0 ) return (float)0;
				// Scans the leading run of digits, '.', ',', '-' and spaces, stopping at the first
				// other character; for "12 mm" i ends at 3 and the remaining "mm" is looked up as
				// a suffix.
				for( i = 0; i < strval.Length; i++ )
				{
					if ( (strval[i] < '0' || strval[i] > '9') && (strval[i] != '.' && strval[i] != ',' && strval[i] != '-' && strval[i] != ' ') ) break;
				}
				if ( i != strval.Length )
				{
					foreach( DictionaryEntry de in UnitTypeConverter.suffixes )
					{
						if ( strval.Substring(i) == de.Value as string )
						{
							parsedUnits = (Units)de.Key;
							break;
						}
					}
				}
				if ( i == strval.Length )
					val = float.Parse( strval.Trim(), culture );
				else
					val = float.Parse( strval.Substring( 0, i ).Trim(), culture );
				// Convert returns the value unchanged when the units match; for "12mm" it gives 12
				// / 2.54 * 100, about 472.4 mils, and the 96 dpi matters only for pixel input.
				return UnitTypeConverter.Convert( val, parsedUnits, desiredUnits, 96 );		
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string)) 
			{
				Units defaultUnits = Units.Mils;

				string val = null;
				if ( value is double ) val = ((double)value).ToString(culture);
				else if ( value is float ) val = ((float)value).ToString(culture);
				val = val + UnitTypeConverter.suffixes[ defaultUnits ];
				return val;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
