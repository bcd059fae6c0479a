using System;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace Elrora
{
	/// <summary>
	/// Defines a telephone number and provides the ability to dissect it into component parts.
	/// </summary>
	[Serializable, TypeConverter( typeof(PhoneNumberConverter) )]
	public struct PhoneNumber : IFormattable, ICloneable, IComparable, IConvertible
	{
		#region Public Members
		/// <summary>
		/// International country access code,  e.g. +1
		/// </summary>
		public string CountryCode;
		/// <summary>
		/// Area or city code
		/// </summary>
		public string AreaCode;
		/// <summary>
		/// Prefix or exchange
		/// </summary>
		public string Prefix;
		/// <summary>
		/// The number itself (...suffix?)
		/// </summary>
		public string Number;
		/// <summary>
		/// Any extra bits that the user wants to dial (?)
		/// </summary>
		public string Extension;
		/// <summary>
		/// The type the phone number
		/// </summary>
		public PhoneNumberType PhoneType;

		/// <summary>
		/// Returns an empty PhoneNumber object. You could also use default. e.g. default(PhoneNumber)
		/// </summary>
		public static readonly PhoneNumber Empty;

		/// <summary>
		/// Array of the proper code for the types of phone numbers
		/// i.e. Home
		/// </summary>
		public static readonly string[] TypeCodes = new string[4] { "H", "M", "W", "F" };

		/// <summary>
		/// Array of the descriptive names of the types of phone numbers
		/// i.e. Home
		/// </summary>
		public static readonly string[] TypeNames = new string[4] { "Home", "Mobile", "Work", "Fax" };
		#endregion

		#region Constructors
		/// <summary>
		/// _countries and _codes are parallel: entry i of one belongs to entry i of the other, so
		/// both arrays must be edited at the same position. One code may serve several countries,
		/// as "+1" does for Canada and US.
		/// </summary>
		private static string[] _countries = new String[]{"Afghanistan","Albania","Algeria","Andorra","Angola","Antigua and Barbuda","Argentina","Armenia","Ascension Island","Australia","Austria","Azerbaijan","Bahamas","Bahrain","Bangladesh","Barbados","Barbuda","Belarus","Belgium","Belize","Benin","Bermuda","Bhutan","Bolivia","Bosnia and Herzegovina","Botswana","Brazil","British Virgin Islands","Brunei","Bulgaria","Burkina Faso","Burundi","Cambodia","Cameroon","Canada","Cape Verde Islands","Cayman Islands","Central African Republic","Chad","Chile","China","Colombia","Comoros","Congo","Cook Islands","Costa Rica","Cote d'Ivoire (Ivory Coast)","Croatia","Cuba","Cyprus","Czech Republic","Czechoslovakia (former)","Democratic People's Republic of Korea","Democratic Yemen","Denmark","Diego Garcia","Djibouti","Dominica","Dominican Republic","East Timor","Easter Island","Ecuador","Egypt","El Salvador","Equatorial Guinea","Estonia","Ethiopia","Faeroe Islands","Falkland Islands","Fiji","Finland","France","French Antilles","French Guiana","French Polynesia","Gabon","Gambia","Georgia","Germany (Democratic Republic of)","Germany (Federal Republic of)","Ghana","Gibraltar","Greece","Greenland","Grenada","Guadeloupe","Guam","Guantanamo Bay","Guatemala","Guinea","Guinea-Bissau","Guyana","Haiti","Honduras","Hong Kong","Hungary","Iceland","India","Indonesia","Iran","Iraq","Ireland","Israel","Italy","Iwo Jima (Ogasawara Guntou)","Jamaica","Japan","Jordan","Kazakhstan","Kenya","Kiribati","Kuwait","Kyrgyzstan","Laos","Latvia","Lebanon","Lesotho","Liberia","Libya","Liechtenstein","Lithuania","Luxembourg","Macau","Macedonia","Madagascar","Malawi","Malaysia","Maldives","Mali Republic","Malta","Martinique","Mauritania","Mauritius","Mayotte","Mexico","Micronesia","Midway Island","Moldova","Monaco","Mongolia","Montserrat","Morocco","Mozambique","Namibia","Nauru","Nepal","Netherlands","Netherlands Antilles","Nevis","New Zealand","Nicaragua","Niger","Nigeria","Niue","Norfolk Island","Norway","Oman","Pakistan","Palau","Panama","Papua New Guinea","Paraguay","People's Republic of Korea","Peru","Philippines","Poland","Portugal","Puerto Rico","Qatar","Republic of Korea (South Korea)","Reunion","Romania","Rota","Russia","Rwanda","Saipan","San Marino","Sao Tome and Principe","Satellite","Saudi Arabia","Senegal","Seychelles","Sierra Leone","Singapore","Slovak Republic","Slovenia","Solomon Islands","Somalia","South Africa","Spain","Sri Lanka","St Kitts and Nevis","St Helena","Saint Lucia","Saint Pierre and Miquelon","St. Vincent and the Grenadines","Sudan","Suriname","Swaziland","Sweden","Switzerland","Syria","Tajikistan","Tanzania","Thailand","Tinian","Togo","Tokelau","Tonga","Trinidad and Tobago","Tunisia","Turkey","Turkmenistan","Turks and Caicos Islands","Tuvalu","Uganda","Ukraine","United Arab Emirates","UK","US","US Virgin Islands","Uruguay","Uzbekistan","Vanuatu","Vatican City","Venezuela","Vietnam","Wake Island","Wallis and Futuna","Yemen","Yemen Arab Republic","Yugoslavia","Zaire","Zambia","Zanzibar","Zimbabwe"};
		private static string[] _codes = new String[]{"+93","+355","+213","+33","+244","+1268","+54","+374","+247","+61","+43","+994","+1242","+973","+880","+1246","+1268","+375","+32","+501","+229","+1441","+975","+591","+387","+267","+55","+1284","+673","+359","+226","+257","+855","+237","+1","+238","+1345","+236","+235","+56","+86","+57","+269","+242","+682","+506","+225","+385","+53","+357","+420","+42","+850","+969","+45","+246","+253","+1767","+1809","+670","+56","+593","+20","+503","+240","+372","+251","+298","+500","+679","+358","+33","+596","+594","+689","+241","+220","+995","+49","+49","+233","+350","+30","+299","+1472","+590","+1671","+5399","+502","+224","+245","+592","+509","+504","+852","+36","+354","+91","+62","+98","+964","+353","+972","+39","+298","+1876","+81","+962","+7","+254","+686","+965","+331","+856","+371","+961","+266","+231","+218","+423","+370","+352","+853","+389","+261","+265","+60","+960","+223","+356","+596","+222","+230","+269","+52","+691","+808","+373","+377","+976","+142","+212","+258","+264","+674","+977","+31","+599","+869","+64","+505","+227","+234","+683","+6723","+47","+968","+92","+680","+507","+675","+595","+82","+51","+63","+48","+351","+1787","+974","+82","+262","+40","+1671","+70","+250","+1670","+378","+239","+670","+966","+221","+248","+232","+65","+421","+386","+677","+252","+27","+34","+94","+1869","+290","+1758","+508","+784","+249","+597","+268","+46","+41","+963","+7","+255","+66","+1670","+228","+690","+676","+1868","+216","+90","+993","+1649","+688","+256","+380","+971","+44","+1","+1340","+598","+998","+678","+39","+58","+84","+808","+681","+969","+969","+382","+243","+260","+255","+263"};
		/// <summary>
		/// Constructor, given actual values for the phone number
		/// </summary>
		/// <param name="countryCode">International country code, e.g. +1</param>
		/// <param name="areaCode">Area or city code</param>
		/// <param name="prefix">Prefix or exchange</param>
		/// <param name="number">The number itself (...suffix?)</param>
		/// <param name="extension">Any extra bits that the user wants to dial</param>
		public PhoneNumber( string countryCode, string areaCode, string prefix, string number, string extension )
		{
			// PhoneType is always Home here. The InstanceDescriptor built by PhoneNumberConverter
			// names this constructor, so a number restored from designer code is Home whatever
			// type it had.
			CountryCode = countryCode;
			AreaCode = areaCode;
			Prefix = prefix;
			Number = number;
			Extension = extension;
			PhoneType = PhoneNumberType.Home;
		}

		/// <summary>
		/// Constructor, given phone number type, e.g. Home, Mobile, Work, and Fax
		/// </summary>
		/// <param name="phoneType">The type of phone number</param>
		public PhoneNumber( PhoneNumberType phoneType )
		{
			// A struct constructor must assign every field, hence the explicit nulls.
			this.CountryCode = null;
			this.AreaCode = null;
			this.Prefix = null;
			this.Number = null;
			this.Extension = null;
			this.PhoneType = phoneType;
		}

		/// <summary>
		/// Constructor, given a string representation of a complete phone number including extension
		/// </summary>
		/// <param name="number">Complete number with extension</param>
		public PhoneNumber( string number )
		{
			// Parses with no default country or area code and no format provider, then copies
			// every field from the result, PhoneType included.
			PhoneNumber newNumber = PhoneNumber.Parse( number );
			this.CountryCode = newNumber.CountryCode;
			this.AreaCode = newNumber.AreaCode;
			this.Prefix = newNumber.Prefix;
			this.Number = newNumber.Number;
			this.Extension = newNumber.Extension;
			this.PhoneType = newNumber.PhoneType;
		}

		/// <summary>
		/// Constructor, given a string representation of a complete phone number including extension and the type of phone number
		/// </summary>
		/// <param name="number">Complete number with extension, e.g. +1 (555) 555-1234 ext 101</param>
		/// <param name="phoneType">The type of phone number, e.g. Home, Mobile, Work, Fax</param>
		public PhoneNumber( string number, PhoneNumberType phoneType ) : this( number )
		{
			// The given type replaces whatever PhoneType the parse produced.
			this.PhoneType = phoneType;
		}
		#endregion

		#region Overloads
		/// <summary>
		/// Inequality test (less than)
		/// </summary>
		public static bool operator <(PhoneNumber phoneNumber, PhoneNumber phoneNumber2)
		{
			if (object.Equals(phoneNumber, null)) return false;
			// The operators follow CompareTo, which orders by country code, then area code,
			// prefix, number and extension.
			return phoneNumber.CompareTo(phoneNumber2) == -1;
		}
		/// <summary>
		/// Inequality test (less than or equal to)
		/// </summary>
		public static bool operator <=(PhoneNumber phoneNumber, PhoneNumber phoneNumber2)
		{
			if (object.Equals(phoneNumber, null)) return object.Equals(phoneNumber2, null);
			return phoneNumber.CompareTo(phoneNumber2) != 1;
		}
		/// <summary>
		/// Inequality test (greater than)
		/// </summary>
		public static bool operator >(PhoneNumber phoneNumber, PhoneNumber phoneNumber2)
		{
			if (object.Equals(phoneNumber, null)) return false;
			return phoneNumber.CompareTo(phoneNumber2) == 1;
		}
		/// <summary>
		/// Inequality test (greater than or equal to)
		/// </summary>
		public static bool operator >=(PhoneNumber phoneNumber, PhoneNumber phoneNumber2)
		{
			if (object.Equals(phoneNumber, null)) return object.Equals(phoneNumber2, null);
			return phoneNumber.CompareTo(phoneNumber2) != -1;
		}
		/// <summary>
		/// Equality test
		/// </summary>
		public static bool operator ==(PhoneNumber phoneNumber, PhoneNumber phoneNumber2)
		{
			if (object.Equals(phoneNumber, null)) return object.Equals(phoneNumber2, null);
			// PhoneType plays no part in equality, so a Home and a Fax number with the same parts
			// are equal.
			return phoneNumber.CompareTo(phoneNumber2) == 0;
		}
		/// <summary>
		/// Inequality test
		/// </summary>
		public static bool operator !=(PhoneNumber phoneNumber, PhoneNumber phoneNumber2)
		{
			if (object.Equals(phoneNumber, null)) return !object.Equals(phoneNumber2, null);
			return phoneNumber.CompareTo(phoneNumber2) != 0;
		}
		/// <summary>
		/// Determines whether two object instances are equal.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Null and anything that is not a PhoneNumber are unequal, because CompareTo returns 1
			// for them.
			return this.CompareTo(obj) == 0;
		}
		/// <summary>
		/// Gets the hash code of this object.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Hashes the same five fields that CompareTo compares, never PhoneType, so equal
			// values hash alike. Null fields are skipped, and all-null fields give 1. Overflow
			// wraps in the default unchecked context.
			int hashCode = 1;
			if (this.CountryCode != null) hashCode = (hashCode + this.CountryCode.GetHashCode()) * 101;
			if (this.AreaCode != null) hashCode = (hashCode + this.AreaCode.GetHashCode()) * 101;
			if (this.Prefix != null) hashCode = (hashCode + this.Prefix.GetHashCode()) * 101;
			if (this.Number != null) hashCode = (hashCode + this.Number.GetHashCode()) * 101;
			if (this.Extension != null) hashCode = (hashCode + this.Extension.GetHashCode()) * 101;
			return hashCode;
		}
		/// <summary>
		/// Compares this instance to a specified object and returns an indication of their relative values.
		/// </summary>
		/// <param name="obj">An object to compare, or null.</param>
		/// <returns></returns>
		public int CompareTo(object obj)
		{
			// Null or a non-PhoneNumber compares as smaller than this instance.
			if (obj == null) return 1;
			if (!(obj is PhoneNumber)) return 1;
			PhoneNumber phoneNumber = (PhoneNumber)obj;
			// Fields are compared by string value. A null field sorts before a non-null one: this
			// side returns -1 directly, and String.CompareTo(null) is positive. Non-null strings
			// compare under the current culture's rules.
			if (this.CountryCode != phoneNumber.CountryCode)
			{
				if (this.CountryCode == null) return -1;
				return this.CountryCode.CompareTo(phoneNumber.CountryCode);
			}
			if (this.AreaCode != phoneNumber.AreaCode)
			{
				if (this.AreaCode == null) return -1;
				return this.AreaCode.CompareTo(phoneNumber.AreaCode);
			}
			if (this.Prefix != phoneNumber.Prefix)
			{
				if (this.Prefix == null) return -1;
				return this.Prefix.CompareTo(phoneNumber.Prefix);
			}
			if (this.Number != phoneNumber.Number)
			{
				if (this.Number == null) return -1;
				return this.Number.CompareTo(phoneNumber.Number);
			}
			if (this.Extension != phoneNumber.Extension)
			{
				if (this.Extension == null) return -1;
				return this.Extension.CompareTo(phoneNumber.Extension);
			}
			// All five parts are equal; PhoneType is ignored.
			return 0;
		}

		/// <summary>
		/// Returns a String that represents the current Object. See ToString(string).
		/// </summary>
		/// <returns>A string representing the PhoneNumber object</returns>
		public override string ToString()
		{
			return this.ToString( null, null );
		}

		/// <summary>
		/// Uses the formatProvider to format the number.
		/// </summary>
		/// <param name="format">The format of the string</param>
		/// <param name="formatProvider">A string or object to be parsed to reveal the needed information</param>
		/// <returns></returns>
		public string ToString(string format, IFormatProvider formatProvider )
		{
			// Every ToString overload, the implicit string conversion and IConvertible.ToType end
			// up here.
			return PhoneNumberFormat.Format( this, format, PhoneNumberInfo.GetInstance( formatProvider ) );
		}

		/// <summary>
		/// Uses the format to style the number. See the IFormattable interface for more information.
		/// </summary>
		/// <param name="format">Formating string, e.g. S, D, P or ({area}) {prefix}-{number}</param>
		/// <returns></returns>
		public string ToString(string format)
		{
			return this.ToString(format, null);
		}
		/// <summary>
		/// Uses the formatProvider to format the number.
		/// </summary>
		/// <param name="formatProvider">A string or object to be parsed to reveal the needed information</param>
		/// <returns></returns>
		public string ToString(IFormatProvider formatProvider)
		{
			return this.ToString(null, formatProvider);
		}

		/// <summary>
		/// Creates a copy of the object.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Returns a boxed copy that shares the string references, which cannot change in
			// place.
			return this.MemberwiseClone();
		}
		#endregion

		#region IConvertible Members
		/// <summary>
		/// Of the IConvertible conversions, only ToType to string works; every other conversion
		/// throws InvalidCastException.
		/// </summary>
		ulong System.IConvertible.ToUInt64(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		sbyte System.IConvertible.ToSByte(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		double System.IConvertible.ToDouble(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		DateTime System.IConvertible.ToDateTime(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		float System.IConvertible.ToSingle(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		bool System.IConvertible.ToBoolean(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		int System.IConvertible.ToInt32(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		ushort System.IConvertible.ToUInt16(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		short System.IConvertible.ToInt16(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		byte System.IConvertible.ToByte(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		char System.IConvertible.ToChar(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		long System.IConvertible.ToInt64(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		TypeCode System.IConvertible.GetTypeCode()
		{
			// Object, because the value is not one of the primitive types.
			return TypeCode.Object;
		}
		decimal System.IConvertible.ToDecimal(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		object System.IConvertible.ToType(Type conversionType, IFormatProvider provider)
		{
			if (conversionType == typeof(string))
			{
				return this.ToString(provider);
			}
			else
				throw new InvalidCastException();
		}
		uint System.IConvertible.ToUInt32(System.IFormatProvider provider)
		{
			throw new InvalidCastException();
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Returns a Parse class instance of formated PhoneNumber class forms.
		/// </summary>
		/// <param name="phoneNumber">A string or character array containing the number to convert.</param>
		/// <param name="defaultCountryCode">The default country code to assume unless one is specified.</param>
		/// <param name="defaultAreaCode">The default area code to assume unless one is specified.</param>
		/// <param name="provider">Culture-specific formatting information.</param>
		/// <returns></returns>
		public static PhoneNumber Parse(string phoneNumber, string defaultCountryCode, string defaultAreaCode, IFormatProvider provider )
		{
			// All Parse overloads, the string constructors and the implicit conversion from string
			// arrive here, with any null argument passed along unchanged.
			return PhoneNumberParse.Parse( phoneNumber, defaultCountryCode, defaultAreaCode, PhoneNumberInfo.GetInstance( provider ) );
		}
		/// <summary>
		/// Returns a Parse class instance of formated PhoneNumber class forms.
		/// </summary>
		/// <param name="phoneNumber">A string or character array containing the number to convert.</param>
		/// <param name="defaultCountryCode">The default country code to assume unless one is specified.</param>
		/// <param name="defaultAreaCode">The default area code to assume unless one is specified.</param>
		/// <returns></returns>
		public static PhoneNumber Parse(string phoneNumber, string defaultCountryCode, string defaultAreaCode )
		{
			return PhoneNumber.Parse( phoneNumber, defaultCountryCode, defaultAreaCode, null );
		}
		/// <summary>
		/// Returns a Parse class instance of formated PhoneNumber class forms.
		/// </summary>
		/// <param name="phoneNumber">A string or character array containing the number to convert.</param>
		/// <returns></returns>
		public static PhoneNumber Parse(string phoneNumber)
		{
			return PhoneNumber.Parse( phoneNumber, null, null, null );
		}
		/// <summary>
		/// Returns a Parse class instance of formated PhoneNumber class forms.
		/// </summary>
		/// <param name="phoneNumber">A string or character array containing the number to convert.</param>
		/// <param name="provider">Culture-specific formatting information.</param>
		/// <returns></returns>
		public static PhoneNumber Parse(string phoneNumber, IFormatProvider provider)
		{
			return PhoneNumber.Parse( phoneNumber, null, null, provider );
		}

		/// <summary>
		/// Converts a phone number to a string implicitly.
		/// </summary>
		/// <param name="number">The phone number to convert to a string.</param>
		/// <returns></returns>
		public static implicit operator string(PhoneNumber number)
		{
			// The comparison value comes from parsing a null string through the implicit
			// conversion below. A number equal to it becomes a null string instead of formatted
			// text.
			if (number == (PhoneNumber)(string)null) return null;
			return number.ToString();
		}

		/// <summary>
		/// Converts a string to a phone number implicitly.
		/// </summary>
		/// <param name="number">The string to convert to a phone number.</param>
		/// <returns></returns>
		public static implicit operator PhoneNumber(string number)
		{
			// Parses with no default country or area code and no provider.
			return PhoneNumber.Parse(number );
		}
		#endregion

		#region Country Info
		/// <summary>
		/// Gets a list of all the country codes
		/// </summary>
		/// <returns></returns>
		public static string[] GetCountryCodes()
		{
			// Returns the internal array itself, so changing an element changes later lookups.
			// GetCountryNames behaves the same.
			return _codes;
		}

		/// <summary>
		/// Gets a list of all the country names
		/// </summary>
		/// <returns></returns>
		public static string[] GetCountryNames()
		{
			return _countries;
		}
		/// <summary>
		/// Gets the country code for the specified country name
		/// </summary>
		/// <param name="countryName">The name of the country</param>
		/// <returns></returns>
		public static string GetCountryCodeForCountry( string countryName )
		{
			// Matches the name case-insensitively under the invariant culture. The first match in
			// array order wins, and null is returned when none matches.
			for( int i = 0; i < _countries.Length; i++ )
			{
				if ( String.Compare( countryName, _countries[i], true, System.Globalization.CultureInfo.InvariantCulture ) == 0 )
				{
					return _codes[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Gets the country name for the specified country code
		/// </summary>
		/// <param name="countryCode">The International Access Code for the country</param>
		/// <returns></returns>
		public static string GetCountryNameForCode( string countryCode )
		{
			// The first match in array order wins, so a code shared by several countries always
			// gives the earliest name: "+1" returns "Canada", never "US".
			for( int i = 0; i < _codes.Length; i++ )
			{
				if ( String.Compare( countryCode, _codes[i], true, System.Globalization.CultureInfo.InvariantCulture ) == 0 )
				{
					return _countries[i];
				}
			}
			return null;
		}
		#endregion
	}

	/// <summary>
	/// The type converter for the ContactPhoneNumber types.
	/// </summary>
	public class PhoneNumberConverter : ExpandableObjectConverter
	{
		/// <summary>
		/// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
		/// <param name="sourceType">A Type that represents the type you want to convert from.</param>
		/// <returns>true if this converter can perform the conversion; otherwise, false. </returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Strings are parsed with the converter's culture as the format provider.
			if ( sourceType == typeof(string) ) return true;
			return base.CanConvertFrom (context, sourceType);
		}
		
		/// <summary>
		/// Returns whether this converter can convert the object to the specified type, using the specified context.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context. </param>
		/// <param name="destinationType">A Type that represents the type you want to convert to. </param>
		/// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// InstanceDescriptor support lets the designer write code that rebuilds the value.
			if ( destinationType == typeof(string) ||
				destinationType == typeof(PhoneNumber) ||
				destinationType == typeof(InstanceDescriptor) ) return true;
			return base.CanConvertTo (context, destinationType);
		}
		
		/// <summary>
		/// Converts the given object to the type of this converter, using the specified context and culture information.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context. </param>
		/// <param name="culture">The CultureInfo to use as the current culture. </param>
		/// <param name="value">The Object to convert.</param>
		/// <returns>An Object that represents the converted value.</returns>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// A null value converts to Empty, whose five parts are all null.
			if ( value == null ) return PhoneNumber.Empty;

			if (value is string) 
			{
				return PhoneNumber.Parse( value as string, culture );
			}
			return base.ConvertFrom (context, culture, value);
		}
		
		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
		/// <param name="culture">A CultureInfo object. If null is passed, the current culture is assumed.</param>
		/// <param name="value">The Object to convert.</param>
		/// <param name="destinationType">The Type to convert the value parameter to.</param>
		/// <returns>An Object that represents the converted value.</returns>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// A null value cannot be unboxed to PhoneNumber, so it is handled in the else branch.
			if (value != null)
			{
				if ( destinationType == typeof(string) )
				{
					return ((PhoneNumber)value).ToString( culture );
				}
				if (destinationType == typeof(InstanceDescriptor))
				{
					PhoneNumber phoneNumber = (PhoneNumber)value;
					// Since == ignores PhoneType, any number whose five parts are all null, such
					// as new PhoneNumber(PhoneNumberType.Fax), is written as a reference to Empty.
					if (phoneNumber == PhoneNumber.Empty)
					{
						return new InstanceDescriptor(typeof(PhoneNumber).GetField("Empty"), null, true);
					}
					// Values must follow the five-string constructor's parameter order: country,
					// area, prefix, number, extension. PhoneType is not passed, so the rebuilt
					// value is Home.
					object[] propValues = new object[] { phoneNumber.CountryCode, phoneNumber.AreaCode, phoneNumber.Prefix, phoneNumber.Number, phoneNumber.Extension };
					Type[] propTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string)};
					// true marks the descriptor as fully describing the value, so no further
					// property assignments are generated.
					return new InstanceDescriptor(typeof(PhoneNumber).GetConstructor(propTypes), propValues, true);
				}
			}
			//this is used to identify empty phone numbers
			//this prevents the "This object cannot be serialized..." when the form calls initializecomponent()
			else if (destinationType == typeof(InstanceDescriptor))
			{
				return new InstanceDescriptor(typeof(PhoneNumber).GetField("Empty"), null, true);
			}
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}
}
