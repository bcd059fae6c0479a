/*
 * Converts between text like "3.5cm" and float lengths, and supplies static helpers that parse
 * such text and convert among the units in the suffix table. ConvertFrom takes the property's
 * target unit from a TargetUnitAttribute, Parse splits the text into a number and a suffix, and
 * ParseTo converts the number into the target unit through Convert. ConvertTo only appends the
 * target unit's suffix and does not convert. The static suffixes table is filled once by the
 * static constructor and is shared with derived converters for both reading and writing.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Globalization;

namespace Elrora
{	
	public class UnitTypeConverter : TypeConverter
	{
		/// <summary>
		/// Maps each unit to the exact, case-sensitive suffix used for parsing and formatting;
		/// lookups compare the whole remaining text, so "pt" matches Points and never Picas ("p").
		/// </summary>
		internal static Hashtable suffixes = null;

		static UnitTypeConverter()
		{
			suffixes = new Hashtable();
			suffixes.Add( Units.Centimeters, "cm" );
			suffixes.Add( Units.Feet, "ft");
			suffixes.Add( Units.Inches, "in");
			suffixes.Add( Units.Kilometers, "km");
			suffixes.Add( Units.Meters, "m");
			suffixes.Add( Units.Millimeters, "mm");
			suffixes.Add( Units.Mils, "mil");
			suffixes.Add( Units.Points, "pt");
			suffixes.Add( Units.Pixels, "px");
			suffixes.Add( Units.Yards, "y");
			suffixes.Add( Units.Picas, "p");
		}

		public UnitTypeConverter() : base()
		{
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return false;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type type)
		{
			if (type == typeof(string))
				return true;
			return base.CanConvertFrom(context, type);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type type)
		{
			if (type == typeof(float))
				return true;
			return false;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if ( value == null ) return (float)0;

			// Non-string input is rejected with an ArgumentException built from the resource
			// provider's message instead of being passed to the base converter.
			if ( !(value is string) ) throw new ArgumentException(StaticResourceProvider.CurrentProvider.FormatResourceString( "E_UTC_ValueIsA", value.GetType() ), "value");
			if (value is string) 
			{
				// Centimeters applies when no TargetUnitAttribute is found, and if several are
				// present the last one enumerated wins; a non-null context must also carry a
				// PropertyDescriptor.
				Units defaultUnits = Units.Centimeters;

				if ( context != null )
					foreach( Attribute attr in context.PropertyDescriptor.Attributes )
					{
						if ( attr is TargetUnitAttribute )
						{
							TargetUnitAttribute tua = attr as TargetUnitAttribute;
							defaultUnits = tua.TargetUnit;
						}
					}

				// Passing the target unit as both default and desired means bare numbers are taken
				// in that unit and suffixed ones are converted to it, e.g. "1in" on a Pixels
				// property gives 96.
				return ParseTo( value as string, defaultUnits, defaultUnits, culture );
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string)) 
			{
				// The value is taken to be in the target unit already, so 2.5f on a Millimeters
				// property becomes "2.5mm" with no conversion.
				Units defaultUnits = Units.Centimeters;

				if ( context != null )
					foreach( Attribute attr in context.PropertyDescriptor.Attributes )
					{
						if ( attr is TargetUnitAttribute )
						{
							TargetUnitAttribute tua = attr as TargetUnitAttribute;
							defaultUnits = tua.TargetUnit;
						}
					}

				string val = null;
				// Only double and float are formatted; any other value leaves val null, so the
				// result is the suffix alone.
				if ( value is double ) val = ((double)value).ToString(culture);
				else if ( value is float ) val = ((float)value).ToString(culture);
				val = val + suffixes[ defaultUnits ];
				return val;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// Splits value into a numeric prefix and a unit suffix; parsedUnits reports the suffix's
		/// unit, or defaultUnits when the suffix is absent or unknown. Null or empty text yields 0,
		/// and a null culture falls back to the current culture.
		/// </summary>
		public static float Parse( string value, Units defaultUnits, out Units parsedUnits, CultureInfo culture )
		{
			parsedUnits = defaultUnits;
			if ( value == null || value.Length == 0 ) return 0;
			if ( culture == null ) culture = CultureInfo.CurrentCulture;
			int i = 0;
			// Trimming first keeps trailing spaces out of the suffix; spaces between number and
			// suffix are absorbed by the scan below.
			value = value.Trim();
			// For "2.5 in", i stops at 4 on 'i', the suffix "in" selects Inches, and "2.5 " is
			// trimmed and parsed as 2.5 under a culture that uses '.' as its decimal separator.
			for( i = 0; i < value.Length; i++ )
			{
				if ( (value[i] < '0' || value[i] > '9') && (value[i] != '.' && value[i] != ',' && value[i] != '-' && value[i] != ' ') ) break;
			}
			if ( i != value.Length )
			{
				foreach( DictionaryEntry de in suffixes )
				{
					if ( value.Substring(i) == de.Value as string )
					{
						parsedUnits = (Units)de.Key;
						break;
					}
				}
			}
			// float.Parse throws FormatException when the numeric part is not valid in the
			// culture, e.g. "--3", or text starting with a letter, which leaves i at 0 and an
			// empty string to parse.
			if ( i == value.Length )
				return float.Parse( value.Trim(), culture );
			else
				return float.Parse( value.Substring( 0, i ).Trim(), culture );
		}

		/// <summary>
		/// Same as the four-argument overload with a null culture, so the current culture's number
		/// format applies.
		/// </summary>
		public static float Parse( string value, Units defaultUnits, out Units parsedUnits )
		{
			return Parse( value, defaultUnits, out parsedUnits, null );
		}

		/// <summary>
		/// Converts only when the parsed unit differs from desiredUnits, using a fixed 96 dpi;
		/// "3ft" with desired Inches gives 36.
		/// </summary>
		public static float ParseTo( string value, Units defaultUnits, Units desiredUnits, CultureInfo culture )
		{
			Units parsedUnits;
			float parsedNumber = Parse( value, defaultUnits, out parsedUnits, culture );
			if ( parsedUnits != desiredUnits )
			{
				return Convert( parsedNumber, parsedUnits, desiredUnits, 96 );
			}
			return parsedNumber;
		}

		public static float ParseTo( string value, Units defaultUnits, Units desiredUnits )
		{
			return ParseTo( value, defaultUnits, desiredUnits, null );
		}

		public static float ParseTo( string value, Units defaultUnits )
		{
			return ParseTo( value, defaultUnits, defaultUnits );
		}


		/// <summary>
		/// Uses a nested switch on source then destination, and equal units return value at once.
		/// Inch-based units are related by 1 in = 2.54 cm = 1000 mil = 72 pt = 6 picas. dpi,
		/// meaning pixels per inch, is read only when Pixels is on one side. Results are
		/// single-precision, so factors such as 1 / 2.54 carry float rounding.
		/// </summary>
		public static float Convert( float value, Units source, Units destination, float dpi )
		{
			if ( source == destination ) return value;

			switch( source ) 
			{
				case Units.Centimeters:
					switch( destination ) 
					{
						case Units.Meters:
							return value * 1.0f / 100.0f;
						case Units.Millimeters:
							return value * 1.0f / 0.1f;
						case Units.Kilometers:
							return value * 1.0f / 100.0f / 1000.0f;
						case Units.Inches:
							return value * 1.0f / 2.54f;
						case Units.Feet:
							return value * 1.0f / 2.54f / 12f;
						case Units.Yards:
							return value * 1.0f / 2.54f / 12f / 3f;
						case Units.Mils:
							return value * 1.0f / 2.54f * 1000f;
						case Units.Pixels:
							// Divides by centimeters per pixel, so 2.54 cm at 96 dpi gives 2.54 /
							// (2.54 / 96) = 96 pixels.
							return value * 1.0f / (2.54f / dpi);
						case Units.Points:
							return value * 1.0f / 2.54f * 72f;
						case Units.Picas:
							return value * 1.0f / 2.54f * 72f / 12f;
					}
					break;
				case Units.Feet:
					switch( destination ) 
					{
						case Units.Inches:
							return value * 12f;
						case Units.Yards:
							return value / 3f;
						case Units.Centimeters:
							return value * 2.54f * 12f;
						case Units.Meters:
							return value * 2.54f * 12f * 0.01f;
						case Units.Millimeters:
							return value * 2.54f * 12f * 10f ;
						case Units.Kilometers:
							return value * 2.54f * 12f * 0.00001f;
						case Units.Mils:
							// 1 ft = 12 in = 12000 mil; the Pixels, Points and Picas cases below
							// also scale through 12 inches.
							return value * 12f * 1000f ;
						case Units.Pixels:
							return value * 12 * dpi;
						case Units.Points:
							return value * 12 * 72;
						case Units.Picas:
							return value * 12 * 6;
					}
					break;
				case Units.Inches:
					switch( destination ) 
					{
						case Units.Feet:
							return value / 12f;
						case Units.Yards:
							return value / 36f;
						case Units.Centimeters:
							return value * 2.54f;
						case Units.Meters:
							return value * 2.54f * 0.01f;
						case Units.Millimeters:
							return value * 2.54f * 10f;
						case Units.Kilometers:
							return value * 2.54f * 0.00001f;
						case Units.Mils:
							return value * 1000;
						case Units.Pixels:
							return value * dpi;
						case Units.Points:
							return value * 72;
						case Units.Picas:
							return value * 6;
					}
					break;
				case Units.Kilometers:
					switch( destination ) 
					{
						case Units.Centimeters:
							// Dividing by 0.00001 multiplies by 100000, so 1 km gives 100000 cm;
							// the inch-based cases below reach centimeters the same way before
							// dividing by 2.54.
							return value * 1.0f / 0.00001f;
						case Units.Meters:
							return value * 1.0f / 0.001f;
						case Units.Millimeters:
							return value * 1.0f / 0.000001f;
						case Units.Inches:
							return value * 1.0f / 2.54f / 0.00001f;
						case Units.Feet:
							return value * 1.0f / 2.54f / 0.00001f / 12f;
						case Units.Yards:
							return value * 1.0f / 2.54f / 0.00001f / 36f;
						case Units.Mils:
							return value * 1.0f / 2.54f / 0.00001f * 1000f;
						case Units.Pixels:
							return value * 1.0f / (2.54f / dpi) / 0.00001f;
						case Units.Points:
							return value * 1.0f / 2.54f / 0.00001f * 72f;
						case Units.Picas:
							return value * 1.0f / 2.54f / 0.00001f * 72f / 12f;
					}
					break;
				case Units.Meters:
					switch( destination ) 
					{
						case Units.Centimeters:
							// 1 m gives 100 cm; the inch-based cases divide by 0.01 to reach
							// centimeters before dividing by 2.54.
							return value * 1.0f / 0.01f;
						case Units.Kilometers:
							return value * 1.0f / 1000.0f;
						case Units.Millimeters:
							return value * 1.0f / 0.001f;
						case Units.Inches:
							return value * 1.0f / 2.54f / 0.01f;
						case Units.Feet:
							return value * 1.0f / 2.54f / 0.01f / 12f;
						case Units.Yards:
							return value * 1.0f / 2.54f / 0.01f / 36f;
						case Units.Mils:
							return value * 1.0f / 2.54f / 0.01f * 1000f;
						case Units.Pixels:
							return value * 1.0f / (2.54f / dpi) / 0.01f;
						case Units.Points:
							return value * 1.0f / 2.54f / 0.01f * 72f;
						case Units.Picas:
							return value * 1.0f / 2.54f / 0.01f * 72f / 12f;
					}
					break;
				case Units.Millimeters:
					switch( destination ) 
					{
						case Units.Centimeters:
							return value * 0.1f;
						case Units.Meters:
							return value * 1.0f / 1000.0f;
						case Units.Kilometers:
							return value * 0.000001f;
						case Units.Inches:
							return value * 1.0f / 2.54f * 0.1f;
						case Units.Feet:
							return value * 1.0f / 2.54f * 0.1f / 12f;
						case Units.Yards:
							return value * 1.0f / 2.54f * 0.1f / 36f;
						case Units.Mils:
							// 25.4 mm gives 25.4 / 2.54 * 100 = 1000 mils, which is one inch.
							return value * 1.0f / 2.54f * 100f;
						case Units.Pixels:
							return value * 1.0f / (2.54f / dpi) * 0.1f;
						case Units.Points:
							return value * 1.0f / 2.54f * 0.1f * 72f;
						case Units.Picas:
							return value * 1.0f / 2.54f * 0.1f * 72f / 12f;
					}
					break;
				case Units.Mils:
					switch( destination ) 
					{
						case Units.Inches:
							return value * 0.001f;
						case Units.Feet:
							return value * 0.001f / 12f;
						case Units.Yards:
							return value * 0.001f / 36f;
						case Units.Centimeters:
							return value * 2.54f * 0.001f;
						case Units.Kilometers:
							return value * 2.54f * 0.00000001f;
						case Units.Meters:
							return value * 2.54f * 0.00001f;
						case Units.Millimeters:
							// 1000 mils is one inch, so 1000 * 2.54 * 0.01 = 25.4 mm.
							return value * 2.54f * 0.01f;
						case Units.Pixels:
							return value * 0.001f * dpi;
						case Units.Points:
							return value * 0.001f * 72f;
						case Units.Picas:
							return value * 0.001f * 6f;
					}
					break;
				case Units.Pixels:
					switch( destination ) 
					{
						case Units.Inches:
							// With the 96 dpi that ParseTo passes, 48 pixels is 0.5 in or 36
							// points.
							return value / dpi;
						case Units.Feet:
							return value / dpi / 12f;
						case Units.Yards:
							return value / dpi / 36f;
						case Units.Centimeters:
							return value / dpi * 2.54f;
						case Units.Kilometers:
							return value / dpi * 2.54f * 0.00001f;
						case Units.Meters:
							return value / dpi * 2.54f * 0.01f;
						case Units.Millimeters:
							return value / dpi * 2.54f * 10f;
						case Units.Mils:
							return value / dpi * 1000f;
						case Units.Points:
							return value / dpi * 72f;
						case Units.Picas:
							return value / dpi * 6f;
					}
					break;
				case Units.Points:
					switch( destination ) 
					{
						case Units.Inches:
							return value / 72f ;
						case Units.Feet:
							return value / 72f / 12f;
						case Units.Yards:
							return value / 72f / 36f;
						case Units.Centimeters:
							return value / 72f * 2.54f ;
						case Units.Kilometers:
							return value / 72f * 2.54f * 0.00001f;
						case Units.Meters:
							return value / 72f * 2.54f * 0.01f;
						case Units.Millimeters:
							return value / 72f * 2.54f * 10f;
						case Units.Mils:
							return value / 72f * 1000f;
						case Units.Pixels:
							return value / 72f * dpi;
						case Units.Picas:
							// 12 points make a pica, so 24 pt gives 2 picas.
							return value / 12f;
					}
					break;
				case Units.Picas:
					switch( destination ) 
					{
						case Units.Inches:
							return value / 6f ;
						case Units.Feet:
							return value / 6f / 12f;
						case Units.Yards:
							return value / 6f / 36f;
						case Units.Centimeters:
							return value / 6f * 2.54f ;
						case Units.Kilometers:
							return value / 6f * 2.54f * 0.00001f;
						case Units.Meters:
							return value / 6f * 2.54f * 0.01f;
						case Units.Millimeters:
							return value / 6f * 2.54f * 10f;
						case Units.Mils:
							return value / 6f * 1000f;
						case Units.Pixels:
							return value / 6f * dpi;
						case Units.Points:
							return value * 12f;
					}
					break;
				case Units.Yards:
					switch( destination ) 
					{
						case Units.Feet:
							return value * 3f;
						case Units.Inches:
							return value * 36f;
						case Units.Centimeters:
							return value * 36f * 2.54f;
						case Units.Meters:
							return value * 36f * 2.54f * 0.01f;
						case Units.Millimeters:
							return value * 36f * 2.54f * 10f;
						case Units.Kilometers:
							return value * 36f * 2.54f * 0.00001f;
						case Units.Mils:
							return value * 36f * 1000f;
						case Units.Pixels:
							// 1 yd = 36 in, so at 96 dpi one yard is 3456 pixels.
							return value * 36 * dpi;
						case Units.Points:
							return value * 36 * 72;
						case Units.Picas:
							return value * 36 * 6;
					}
					break;
			}
			// Reached when the source or destination has no case above; the value is returned
			// unconverted.
			return value;
		}
	}
}
