using System;

namespace Elrora
{
	/// <summary>
	/// Only a static helper; the protected constructor keeps it from being created directly.
	/// </summary>
	public abstract class PhoneNumberParse
	{
		// required default constructor
		protected PhoneNumberParse()
		{
		}

		/// <summary>
		/// Parses a String and returns a phone number.
		/// </summary>
		public static PhoneNumber Parse(string phoneNumber, string defaultCountryCode, string defaultAreaCode, IFormatProvider provider)
		{
			// Works on a clone so the shared Empty instance is never changed.
			PhoneNumber result = (PhoneNumber)PhoneNumber.Empty.Clone();

			if ( phoneNumber != null ) phoneNumber = phoneNumber.Trim();
			if ( phoneNumber == null || phoneNumber.Length == 0)
			{
				// Blank or null input returns the empty number without applying the defaults.
				return result;
			}

			if ( provider == null || !( provider is PhoneNumberInfo ) )
			{
				provider = PhoneNumberInfo.CurrentInfo;
			}
			
			PhoneNumberInfo phoneService = provider as PhoneNumberInfo;

			System.Text.StringBuilder phoneBuilder = new System.Text.StringBuilder(phoneNumber);

			//handle the phone type
			if ( Char.IsLetter(phoneBuilder[phoneBuilder.Length - 1]) )
			{
				int lastSpace = phoneBuilder.ToString().LastIndexOf(' ');
				if ( lastSpace > -1 )
				{
					string phoneTypeCode = phoneBuilder.ToString().Substring(lastSpace + 1);
					for ( int i = 0; i < PhoneNumber.TypeCodes.Length; i ++ )
					{
						if (string.Compare(PhoneNumber.TypeCodes[i], phoneTypeCode, true, System.Globalization.CultureInfo.InvariantCulture) == 0
							|| string.Compare(PhoneNumber.TypeNames[i], phoneTypeCode, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
						{
							result.PhoneType = (PhoneNumberType)i;
							phoneBuilder.Length = lastSpace;
							break;
						}
					}
				}
			}

			//check for a typical extension
			foreach ( string commonExtPrefix in _commonExtPrefixes )
			{
				int prefixLoc = phoneBuilder.ToString().LastIndexOf(commonExtPrefix);
				if ( prefixLoc > -1 )
				{
					if ( phoneBuilder.Length > prefixLoc + commonExtPrefix.Length)
					{
						result.Extension = phoneBuilder.ToString().Substring(prefixLoc + commonExtPrefix.Length).Trim();
					}
					phoneBuilder.Length = prefixLoc;
					break;
				}
			}

			//handle the international prefix
			if ( phoneBuilder.ToString().IndexOf(phoneService.InternationalPrefix) > -1 )
			{
				int currentPosition = phoneBuilder.ToString().IndexOf(phoneService.InternationalPrefix);
				//skip non-numeric
				while( currentPosition < phoneBuilder.Length && ( phoneBuilder[currentPosition] < '0' || phoneBuilder[currentPosition] > '9' ) ) currentPosition++;
				if ( currentPosition < phoneBuilder.Length )
				{
					int newPosition = currentPosition;
					//gather all the number
					while( currentPosition < phoneBuilder.Length && phoneBuilder[currentPosition] >= '0' && phoneBuilder[currentPosition] <= '9' ) currentPosition++;
					result.CountryCode = phoneBuilder.ToString().Substring(newPosition, currentPosition - newPosition);
					//remove the international prefix and country code from the string now
					phoneBuilder.Remove(0, currentPosition);
				}
			}

			//convert any non-numeric character to a space
			for ( int i=0; i < phoneBuilder.Length; i++ )
			{
				if ( phoneBuilder[i] < '0' || phoneBuilder[i] > '9' )
				{
					//don't want to sandwich a number between two spaces (it'd be a complete ripple effect of remove or replace)
					if ( i > 0 && phoneBuilder[i-1] == ' ' )
					{
						phoneBuilder.Remove(i, 1);
						i--;
					}
					else
					{
						phoneBuilder[i] = ' ';
					}
				}
			}

			string parseString = phoneBuilder.ToString().Replace("  "," ").Trim();


			//this is the list of parts, 
			string[] parts = parseString.Split(' ');

			//reverse once, so will be by: <number>, <prefix>, <areaCode>, <countryCode>
			Array.Reverse(parts);

			if ( parts.Length > 0 )	result.Number = parts[0];

			// When false, only the last digit group is kept; earlier groups are dropped.
			if ( phoneService.UsesSubscriberPrefix )
			{
				if ( parts.Length > 1 )
				{
					result.Prefix = parts[1];
				}
				if ( parts.Length > 2 )
				{
					result.AreaCode = parts[2];
				}
				if ( parts.Length > 3 )
				{
					result.CountryCode = parts[3];
				}
			}

			//if a country code was parsed, but no area code, move the prefix to area-code, if there is one
			if ( result.CountryCode != null && result.AreaCode == null )
			{
				result.AreaCode = result.Prefix;
				result.Prefix = null;
			}


			//if area-code == null, but there is a full 'number', split it up according to lengths below..
			if ( result.Number != null && result.Number.Length > phoneService.NumberLength && result.CountryCode == null )
			{
				string digits = result.Number;
				if ( result.Prefix != null ) digits = result.Prefix.Trim() + digits;
				if ( result.AreaCode != null ) digits = result.AreaCode.Trim() + digits;

				if ( digits.Length > phoneService.NumberLength + phoneService.PrefixLength + phoneService.AreaCodeLength )
				{
					//this means that there is a country code here
					result.CountryCode = digits.Substring(0, digits.Length - ( phoneService.NumberLength + phoneService.PrefixLength + phoneService.AreaCodeLength ));
					result.AreaCode = digits.Substring(result.CountryCode.Length, phoneService.AreaCodeLength);
					result.Prefix = digits.Substring(result.CountryCode.Length + result.AreaCode.Length, phoneService.PrefixLength);
					result.Number = digits.Substring(digits.Length - phoneService.NumberLength);
				}
				else if ( digits.Length == phoneService.NumberLength + phoneService.PrefixLength + phoneService.AreaCodeLength )
				{
					//this means there is an area code and a prefix
					result.AreaCode = digits.Substring(0, phoneService.AreaCodeLength);
					result.Prefix = digits.Substring(phoneService.AreaCodeLength, phoneService.PrefixLength);
					result.Number = digits.Substring(phoneService.PrefixLength + phoneService.AreaCodeLength);
				}
				else if ( digits.Length >= phoneService.NumberLength + phoneService.PrefixLength )
				{
					//this means the prefix can still be parced out, but the area-code is deficient
					result.Number = digits.Substring(digits.Length - phoneService.NumberLength);
					result.Prefix = digits.Substring(digits.Length - phoneService.NumberLength - phoneService.PrefixLength, phoneService.PrefixLength);
					result.AreaCode = digits.Substring(0, digits.Length - phoneService.NumberLength - phoneService.PrefixLength);
				}
				else
				{
					//this means that there is simply a number or a number with a prefix, but area-code was ommitted...  so can't do anything.
					result.Number = digits.Substring(digits.Length - phoneService.NumberLength);
					result.Prefix = digits.Substring(0, digits.Length - phoneService.NumberLength);
				}

			}

			//if a country code and area code could not be parsed from the number, put in the default area codes
			//this assumes that there is some sort of a fixed length international calling area code system for a country
			if ( result.CountryCode == null || result.CountryCode.Length == 0 )
			{
				result.CountryCode = defaultCountryCode;
				if ( result.AreaCode == null || result.AreaCode.Length == 0 ) result.AreaCode = defaultAreaCode;
			}

			// normalize the country code - since 0 would be an impossibility, set it to null
			if ( result.CountryCode == "0" )
			{
				result.CountryCode = null;
			}

			return result;
		}

		/// <summary>
		/// Order matters: longer prefixes come first so "ext." is cut whole rather than at its "x"
		/// or "e".
		/// </summary>
		private static readonly string[] _commonExtPrefixes = new string[]{"ext.","ext","x", "e"};
		private static void ShuffleParts(bool up, ref string[] parts)
		{
			//make the hole
			if ( up )
			{
				Array.Copy(parts, 0, parts, 1, parts.Length - 1);	// shift up
			}
			else
			{
				Array.Copy(parts, 1, parts, 0, parts.Length - 1);	// shift down
			}
		}

	}
}
