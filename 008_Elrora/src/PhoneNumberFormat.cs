using System;

namespace Elrora
{
	/// <summary>
	/// Only a static helper; the protected constructor keeps it from being created directly.
	/// </summary>
	public abstract class PhoneNumberFormat
	{
		protected PhoneNumberFormat()
		{
		}

		/// <summary>
		/// Each character of the format is a token, and unknown characters are copied as they are.
		/// A null format means "lx", the local layout with extension.
		/// </summary>
		public static string Format(PhoneNumber phoneNumber, string format, IFormatProvider provider)
		{
			System.Text.StringBuilder formattedNumber = new System.Text.StringBuilder(16);
			PhoneNumberInfo phoneService = ( provider as PhoneNumberInfo ) ?? PhoneNumberInfo.CurrentInfo;

			if ( format == null )
			{
				format = "lx";
			}

			for ( int i = 0; i < format.Length; i++ )
			{
				char token = format[i];
				switch ( token )
				{
					case 'd':
						// An empty number gives no diagnostic output at all.
						if ( phoneNumber == PhoneNumber.Empty ) continue;
						// diagnostic mode - show the phone number parts, broken down with the original format
						string diagnosticFormat = null;
						if ( phoneNumber.CountryCode == null || phoneNumber.CountryCode.Length == 0 )
						{
							// set the country code to 0, so that it will definitely display in the diagnostic format
							phoneNumber.CountryCode = "0";
						}
						// Concatenating onto the null string yields just the right-hand text.
						// Invariant settings are used, and the extension is always included.
						diagnosticFormat += BuildInternationalFormat(phoneNumber, PhoneNumberInfo.GetPhoneNumberInfoForCulture(System.Globalization.CultureInfo.InvariantCulture), true);
						diagnosticFormat += " c";
						// Pads before the first 'o' token so the code takes three columns. For
						// country code "1", "+o" becomes "+  o", which prints "+  1".
						if ( phoneNumber.CountryCode.Length < 3 )
						{
							//so that formatting lines up correctly, we'll want the initial "+2" to have at least three digits
							int countryCodePlace = diagnosticFormat.IndexOf('o');
							if ( countryCodePlace > -1 ) diagnosticFormat = diagnosticFormat.Substring(0, countryCodePlace) + new string(' ', 3 - phoneNumber.CountryCode.Length) + diagnosticFormat.Substring(countryCodePlace);
						}
						formattedNumber.Append(Format(phoneNumber, diagnosticFormat, PhoneNumberInfo.GetPhoneNumberInfoForCulture(System.Globalization.CultureInfo.InvariantCulture)));
						break;
					case 'i':
						//by definition, includes the extension if the 'x' is next
						formattedNumber.Append(Format(phoneNumber, BuildInternationalFormat(phoneNumber, phoneService, ( i < format.Length -1 && format[i+1] == 'x')), provider));
						if ( i < format.Length -1 && format[i+1] == 'x' ) i++;	// the extension is already written
						continue;
					case 'c':
						// Indexed by the integer value of PhoneType, so TypeCodes and TypeNames
						// must follow the enum's order.
						formattedNumber.Append(PhoneNumber.TypeCodes[(int)phoneNumber.PhoneType]);
						continue;
					case 'C':
						formattedNumber.Append(PhoneNumber.TypeNames[(int)phoneNumber.PhoneType]);
						continue;
					case 'l':
						//by definition, includes the extension if the 'x' is next
						formattedNumber.Append(Format(phoneNumber, BuildLocalFormat(phoneNumber, phoneService, ( i < format.Length -1 && format[i+1] == 'x')), provider));
						if ( i < format.Length -1 && format[i+1] == 'x' ) i++;	// the extension is already written
						continue;
					case 'o':
						//country code portion
						if ( phoneNumber.CountryCode == null ) continue;
						// String.ToString(IFormatProvider) returns the string unchanged; the
						// provider has no effect here.
						formattedNumber.Append(phoneNumber.CountryCode.ToString(provider));
						continue;
					case 'a':
						//area code portion
						if ( phoneNumber.AreaCode == null ) continue;
						formattedNumber.Append(phoneNumber.AreaCode.ToString(provider));
						continue;
					case 'p':
						//prefix portion
						if ( phoneNumber.Prefix == null ) continue;
						formattedNumber.Append(phoneNumber.Prefix.ToString(provider));
						continue;
					case 'n':
						//number portion
						if ( phoneNumber.Number == null ) continue;
						formattedNumber.Append(phoneNumber.Number.ToString(provider));
						continue;
					case 'N':
						//prefix and number, with separators between
						if ( phoneNumber.Prefix != null && phoneNumber.Prefix.Length > 0 )
						{
							formattedNumber.Append(phoneNumber.Prefix);
							if ( phoneNumber.Number != null && phoneNumber.Number.Length > 0 ) formattedNumber.Append(phoneService.PrefixSeparator);
						}
						if ( phoneNumber.Number == null || phoneNumber.Number.Length <= 0 ) continue;
						formattedNumber.Append(phoneNumber.Number);
						continue;
					case 'x':
						if ( phoneNumber.Extension == null ) continue;
						formattedNumber.Append(phoneNumber.Extension.ToString(provider));
						continue;
					case '\\':
						//the next character is verbatim... if the backslash is the last character, it is ignored completely
						if ( i + 1 < format.Length ) formattedNumber.Append(format[i+1]);
						// Skips the escaped character. If the backslash was last, this just ends
						// the loop.
						i++;	// skip the next character
						continue;
					default:
						formattedNumber.Append(token);
						break;
				}
			}
			
			return formattedNumber.ToString();
		}

		//builds the local format from the parts present in the number
		private static string BuildLocalFormat(PhoneNumber phoneNumber, IFormatProvider provider, bool includeExtension)
		{
			// Any provider that is not a PhoneNumberInfo gets this fixed layout.
			if ( provider == null || !( provider is PhoneNumberInfo ) ) return "+o a N";

			System.Text.StringBuilder generatedFormat = new System.Text.StringBuilder(16);
			PhoneNumberInfo phoneService = provider as PhoneNumberInfo;

			if ( phoneNumber.CountryCode != null && phoneNumber.CountryCode.Length > 0 )
			{
				generatedFormat.Append(phoneService.InternationalPrefix);
				generatedFormat.Append('o');
				// Separators and OptionalFormat go in unescaped, so they must not contain token
				// letters or backslashes.
				generatedFormat.Append(phoneService.CountryCodeSeparator);
			}
			if ( phoneNumber.AreaCode != null && phoneNumber.AreaCode.Length > 0 )
			{
				// With the default OptionalFormat this appends "(a)".
				generatedFormat.Append(string.Format(phoneService.OptionalFormat, 'a'));
				generatedFormat.Append(phoneService.AreaCodeSeparator);
			}
			if ( phoneNumber.Prefix != null && phoneNumber.Prefix.Length > 0 )
			{
				generatedFormat.Append('p');
				if ( phoneNumber.Number != null && phoneNumber.Number.Length > 0 ) generatedFormat.Append(phoneService.PrefixSeparator);
			}
				
			if ( phoneNumber.Number != null && phoneNumber.Number.Length > 0 ) generatedFormat.Append('n');
			if ( includeExtension && phoneNumber.Extension != null && phoneNumber.Extension.Length > 0 )
			{
				generatedFormat.Append(EscapeLiteral(phoneService.ExtensionPrefix));
				generatedFormat.Append('x');	//don't need a separator here, because it is built into the extension prefix string
			}
			return generatedFormat.ToString();
		}

		//builds the international format from the parts present in the number
		private static string BuildInternationalFormat(PhoneNumber phoneNumber, IFormatProvider provider, bool includeExtension)
		{
			// Any provider that is not a PhoneNumberInfo gets this fixed layout.
			if ( provider == null || !( provider is PhoneNumberInfo ) ) return "+o a p n";

			System.Text.StringBuilder generatedFormat = new System.Text.StringBuilder(16);
			PhoneNumberInfo phoneService = provider as PhoneNumberInfo;

			if ( phoneNumber.CountryCode != null && phoneNumber.CountryCode.Length > 0 )
			{
				generatedFormat.Append(phoneService.InternationalPrefix);
				generatedFormat.Append('o');
				generatedFormat.Append(phoneService.InternationalCountryCodeSeparator);
			}
			if ( phoneNumber.AreaCode != null && phoneNumber.AreaCode.Length > 0 )
			{
				generatedFormat.Append('a');
				generatedFormat.Append(phoneService.InternationalAreaCodeSeparator);
			}
			if ( phoneNumber.Prefix != null && phoneNumber.Prefix.Length > 0 )
			{
				generatedFormat.Append('p');
				if ( phoneNumber.Number != null && phoneNumber.Number.Length > 0 ) generatedFormat.Append(phoneService.InternationalPrefixSeparator);
			}
				
			if ( phoneNumber.Number != null && phoneNumber.Number.Length > 0 ) generatedFormat.Append('n');
			if ( includeExtension && phoneNumber.Extension != null && phoneNumber.Extension.Length > 0 )
			{
				generatedFormat.Append(EscapeLiteral(phoneService.InternationalExtensionPrefix));
				generatedFormat.Append('x');	//don't need a separator here, because it is built into the extension prefix string
			}
			return generatedFormat.ToString();
		}

		// inserts a back-slash before each token character in the string, so that it will be output
		// as the verbatim token and not as a token in a format..
		private static string EscapeLiteral(string literal)
		{
			// The backslash itself is not escaped. Example: " ext. " becomes " e\xt. ".
			System.Text.StringBuilder escaped = new System.Text.StringBuilder(literal);
			for ( int i = 0; i < escaped.Length; i++ )
			{
				if ( @"ilcapnxoNC".IndexOf(escaped[i]) > -1 )
				{
					//insert an extra back-slash to escape the token, if necessary
					escaped.Insert(i, '\\');
					// After the insert the token sits at i + 1. Stepping past it keeps it from
					// being escaped again.
					i++;	//don't need to worry about inserted characters
				}
			}
			return escaped.ToString();
		}

	}
}
