/*
 * Holds the settings used to format and parse phone numbers: the literal separators and prefixes,
 * the pattern that wraps optional parts, and the digit lengths used to split an unbroken run of
 * digits. It is an IFormatProvider that answers only for its own type, so GetInstance can take it
 * from any provider and fall back to CurrentInfo otherwise. GetPhoneNumberInfoForCulture ignores
 * the culture and returns a fresh instance with the defaults, so each read of CurrentInfo yields a
 * new object and changes made to one read never carry over to the next.
 */
using System;

namespace Elrora
{
	public class PhoneNumberInfo : IFormatProvider
	{
		public static PhoneNumberInfo CurrentInfo
		{
			get
			{
				return GetPhoneNumberInfoForCulture(System.Threading.Thread.CurrentThread.CurrentCulture);
			}
		}

		private string _internationalPrefix = "+";
		public string InternationalPrefix
		{
			get
			{
				return _internationalPrefix;

			}
			set
			{
				_internationalPrefix = value;
			}
		}

		/// <summary>
		/// A composite format pattern with one {0} placeholder; with the default, the local format
		/// wraps the area-code token as "(a)".
		/// </summary>
		private string _optionalFormat = "({0})";

		private string _countryCodeSeparator = " ";

		private string _areaCodeSeparator = " ";

		private string _prefixSeparator = "-";

		/// <summary>
		/// Includes its own surrounding spaces, so no separator is added between the number and the
		/// extension.
		/// </summary>
		private string _extensionPrefix = " x ";

		private string _internationalCountryCodeSeparator = " ";

		private string _internationalAreaCodeSeparator = " ";

		private string _internationalPrefixSeparator = " ";

		private string _internationalExtensionPrefix = " ext. ";


		/// <summary>
		/// When false, the parser takes only the last digit group as the number and ignores the
		/// earlier groups.
		/// </summary>
		private bool _usesSubscriberPrefix = true;
		public bool UsesSubscriberPrefix
		{
			get
			{
				return _usesSubscriberPrefix;

			}
			set
			{
				_usesSubscriberPrefix = value;
			}
		}

		/// <summary>
		/// These defaults sum to 10; in parsing, a 12-digit run splits as a 2-digit country code,
		/// then 3, 3 and 4 digits.
		/// </summary>
		private int _numberLength = 4;

		private int _prefixLength = 3;

		private int _areaCodeLength = 3;

		public int PrefixLength
		{
			get
			{
				return _prefixLength;
			}
			set
			{
				_prefixLength = value;
			}
		}

		public int NumberLength
		{
			get
			{
				return _numberLength;
			}
			set
			{
				_numberLength = value;
			}
		}

		public int AreaCodeLength
		{
			get
			{
				return _areaCodeLength;
			}
			set
			{
				_areaCodeLength = value;
			}
		}

		public string OptionalFormat
		{
			get
			{
				return _optionalFormat;
			}
			set
			{
				_optionalFormat = value;
			}
		}

		public string CountryCodeSeparator
		{
			get
			{
				return _countryCodeSeparator;
			}
			set
			{
				_countryCodeSeparator = value;
			}
		}

		public string AreaCodeSeparator
		{
			get
			{
				return _areaCodeSeparator;
			}
			set
			{
				_areaCodeSeparator = value;
			}
		}

		public string PrefixSeparator
		{
			get
			{
				return _prefixSeparator;
			}
			set
			{
				_prefixSeparator = value;
			}
		}

		public string ExtensionPrefix
		{
			get
			{
				return _extensionPrefix;
			}
			set
			{
				_extensionPrefix = value;
			}
		}

		public string InternationalCountryCodeSeparator
		{
			get
			{
				return _internationalCountryCodeSeparator;
			}
			set
			{
				_internationalCountryCodeSeparator = value;
			}
		}

		public string InternationalAreaCodeSeparator
		{
			get
			{
				return _internationalAreaCodeSeparator;
			}
			set
			{
				_internationalAreaCodeSeparator = value;
			}
		}

		public string InternationalPrefixSeparator
		{
			get
			{
				return _internationalPrefixSeparator;
			}
			set
			{
				_internationalPrefixSeparator = value;
			}
		}

		public string InternationalExtensionPrefix
		{
			get
			{
				return _internationalExtensionPrefix;
			}
			set
			{
				_internationalExtensionPrefix = value;
			}
		}


		/// <summary>
		///  Gets a local phone number service for the specified culture.
		/// </summary>
		public static PhoneNumberInfo GetPhoneNumberInfoForCulture(System.Globalization.CultureInfo culture)
		{
			// Every call builds a new instance with default values, whatever culture is passed.
			return new PhoneNumberInfo();
		}

		/// <summary>
		/// Gets an PhoneNumberInfo instance wrapping the provided instance, or the Current
		/// instance if the provided instance does not contain one.
		/// </summary>
		public static PhoneNumberInfo GetInstance(IFormatProvider provider)
		{
			if ( provider != null )
			{
				object format = provider.GetFormat(typeof(PhoneNumberInfo));
				if ( format != null)
				{
					// If the provider hands back an object of another type, this returns null
					// rather than CurrentInfo.
					return format as PhoneNumberInfo;
				}
			}
			return CurrentInfo;
		}

		/// <summary>
		/// The phone number service that is described by this instance.
		/// </summary>
		public object GetFormat(Type formatType)
		{
			if (formatType == typeof(PhoneNumberInfo) )
			{
				return this;
			}
			//not the right type
			return null;
		}
	}
}
