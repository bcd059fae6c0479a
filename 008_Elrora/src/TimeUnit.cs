using System;
using System.Text;
using System.Globalization;

namespace Elrora {

	/////////////////////////////////////////////////////////
	//			TimeUnit Structure
	/// <summary>
	/// Structure which contains time unit [value (float)] and unit type [units (TimeUnitType)].
	/// Allow to make conversion between Time Units Types.
	/// </summary>
	/////////////////////////////////////////////////////////
	public struct TimeUnit : IComparable, IFormattable {
		#region variables
		/// <summary>
		/// Always read together with _value; the pair is one duration, and every conversion
		/// switches on this field.
		/// </summary>
		private TimeUnitType 	_units;
		private float			_value;

		/// <summary>
		/// A month counts as 30.5 days and a year as 366 days, so 12 months and 1 year are the same
		/// number of seconds.
		/// </summary>
		private const float 	DAYSPERMONTH	= 30.5f;	// Nb of days per month
		private const float 	DAYSPERYEAR		= 366.0f;	// Nb of days per year

		private const float 	SECONDSPERMINUTE= 60.0f;
		private const float		SECONDSPERHOUR	= 3600.0f;
		private const float		SECONDSPERDAY	= 86400.0f;
		private const float		SECONDSPERWEEK	= 604800.0f;
		/// <summary>
		/// 30.5 * 86400 = 2,635,200 seconds.
		/// </summary>
		private const float		SECONDSPERMONTH	= DAYSPERMONTH * SECONDSPERDAY;
		/// <summary>
		/// 366 * 86400 = 31,622,400 seconds, exactly 12 * SECONDSPERMONTH.
		/// </summary>
		private const float		SECONDSPERYEAR	= DAYSPERYEAR * SECONDSPERDAY;

		/// <summary>
		/// Equal in value to zero of any unit when the units differ, since CompareTo then compares
		/// seconds.
		/// </summary>
		public static readonly TimeUnit	Zero		= new TimeUnit(0, TimeUnitType.Minutes);
		public static readonly TimeUnit	MaxValue	= new TimeUnit(float.MaxValue, TimeUnitType.Years);
		public static readonly TimeUnit	MinValue	= new TimeUnit(float.MinValue, TimeUnitType.Years);
		#endregion variables

		#region construction
		/// <summary>Constructor</summary>
		public TimeUnit(float value, TimeUnitType units) {
			_units = units;
			_value = value;
		}
		/// <summary>Constructor</summary>
		public TimeUnit(float minutes) {
			_units	= TimeUnitType.Minutes;
			_value	= minutes;
		}
		#endregion construction

		#region properties
		public TimeUnitType Units {
			get { return _units; }
			set { _units = value; }
		}
		public float Value {
			get { return _value; }
			set { _value = value; }
		}
		
		/// <summary>Convert to DB Value. Return "Second" value</summary>
		public double DbValue {
			get { return ToSeconds(); }
			// Picks the largest unit that divides the seconds exactly, so the stored number reads
			// back in a natural unit. The order matters: 31,622,400 would also divide into 12
			// months, and 1,209,600 into 14 days, but they come back as 1 year and 2 weeks. Zero
			// divides by everything and comes back as 0 years. 7200 comes back as 2 hours, 90 as
			// 90 seconds.
			set {
				if (value % SECONDSPERYEAR == 0) {
					// Narrowing to float can round very large or very precise second counts.
					_value	= Convert.ToSingle(value / SECONDSPERYEAR);
					_units	= TimeUnitType.Years;
				} 
				else if (value % SECONDSPERMONTH == 0) {
					_value	= Convert.ToSingle(value / SECONDSPERMONTH);
					_units	= TimeUnitType.Months;
				}
				else if (value % SECONDSPERWEEK == 0) {
					_value	= Convert.ToSingle(value / SECONDSPERWEEK);
					_units	= TimeUnitType.Weeks;
				}
				else if (value % SECONDSPERDAY == 0) {
					_value	= Convert.ToSingle(value / SECONDSPERDAY);
					_units	= TimeUnitType.Days;
				}
				else if (value % SECONDSPERHOUR == 0) {
					_value	=  Convert.ToSingle(value / SECONDSPERHOUR);
					_units	= TimeUnitType.Hours;
				}
				else if (value % SECONDSPERMINUTE == 0) {
					_value	= Convert.ToSingle(value / SECONDSPERMINUTE);
					_units	= TimeUnitType.Minutes;
				}
				else {
					_value	= Convert.ToSingle(value);
					_units	= TimeUnitType.Seconds;
				}
			}
		}
		#endregion properties

		#region methods
		/// <summary>Converts the unit components to a new unit.</summary>
		public void SetUnitsWithConvert(TimeUnitType type) {
			// The To* calls read the old _units, so the value must be converted before _units is
			// changed.
			if (_units != type) {
				switch (type) {
					case TimeUnitType.Seconds:	_value = Convert.ToSingle(ToSeconds());	break;
					case TimeUnitType.Minutes:	_value = Convert.ToSingle(ToMinutes());	break;
					case TimeUnitType.Hours:	_value = Convert.ToSingle(ToHours());	break;
					case TimeUnitType.Days:		_value = Convert.ToSingle(ToDays());	break;
					case TimeUnitType.Weeks:	_value = Convert.ToSingle(ToWeeks());	break;
					case TimeUnitType.Months:	_value = Convert.ToSingle(ToMonths());	break;
					case TimeUnitType.Years:	_value = Convert.ToSingle(ToYears());	break;
				}
				_units = type;
			}
		}
		
		/// <summary>Returns a new unit from a dataBase value (seconds).</summary>
		public static TimeUnit FromDbValue(double value) {
			// The starting unit does not matter, because setting DbValue replaces both fields.
			TimeUnit u = new TimeUnit(0.0f);
			u.DbValue = value;
			return u;
		}
		
		/// <summary>Returns a new unit from a dataBase value (seconds).</summary>
		public static TimeUnit FromDbValue(double value, TimeUnitType units) {
			TimeUnit u = new TimeUnit(0.0f);
			u.DbValue = value;
			// Normalises first, then forces the caller's unit, e.g. 7200 seconds with Minutes
			// gives 120 minutes.
			u.SetUnitsWithConvert(units);
			return u;
		}
		#endregion methods

		#region operator_overload
		/// <summary>Implements the IComparable interface.</summary>
		public int CompareTo(object obj) {
			if (obj == null) 					return 1;
			if (object.ReferenceEquals(this, obj)) 	return 0;				// If refer same object
			if (object.ReferenceEquals(this, Zero)) return -1;
			if (object.ReferenceEquals(obj, Zero)) 	return 1;
			if (object.ReferenceEquals(this, MaxValue)) return 1;
			if (object.ReferenceEquals(obj, MaxValue))	return -1;
			if (object.ReferenceEquals(this, MinValue)) return -1;
			if (object.ReferenceEquals(obj, MinValue))	return -1;
			TimeUnit d = (TimeUnit)obj;
			// Same unit compares raw values, so no float rounding from conversion; otherwise both
			// sides go through seconds with the default month and year lengths.
			if (d._units == _units) return _value.CompareTo(d._value);
			else return ToSeconds().CompareTo(d.ToSeconds());
		}
		/// <summary>Compares this instance to another object for equality.<br/>((TimeUnitType.Hours) 120 == (TimeUnitType.Minutes) 7200)</summary>
		public override bool Equals(object obj) {
			return CompareTo(obj) == 0;
		}
		/// <summary>Serves as a hash function for a particular type</summary>
		public override int GetHashCode() {
			return ToSeconds().GetHashCode();
		}
		public static bool operator < (TimeUnit timeUnit, TimeUnit timeUnit2) {
			if (object.Equals(timeUnit, null)) return false;				// timeUnit is null
			return timeUnit.CompareTo(timeUnit2) == -1;
		}
		public static bool operator <= (TimeUnit timeUnit, TimeUnit timeUnit2) {
			if (!object.Equals(timeUnit, null)) 		// timeUnit is not NULL
				return (timeUnit.CompareTo(timeUnit2) != 1);
			else			// timeUnit is NULL
				return object.Equals(timeUnit2, null);
		}
		public static bool operator > (TimeUnit timeUnit, TimeUnit timeUnit2) {
			if (object.Equals(timeUnit, null)) 					// timeUnit is null
				return false;
			return (timeUnit.CompareTo(timeUnit2) == 1);
		}
		public static bool operator >= (TimeUnit timeUnit, TimeUnit timeUnit2) {
			if (!object.Equals(timeUnit, null)) 	// timeUnit is not NULL
				return (timeUnit.CompareTo(timeUnit2) != -1);
			else			// timeUnit is NULL
				return object.Equals(timeUnit2, null);
		}
		public static bool operator == (TimeUnit timeUnit, TimeUnit timeUnit2) {
			if (!object.Equals(timeUnit, null)) return (timeUnit.CompareTo(timeUnit2) == 0);
			else								// timeUnit is NULL
				return object.Equals(timeUnit2, null);	// if timeUnit2 is also NULL return true
		}
		public static bool operator != (TimeUnit timeUnit, TimeUnit timeUnit2) {
			if (!object.Equals(timeUnit, null)) return (timeUnit.CompareTo(timeUnit2) != 0);
			else								// timeUnit is NULL
				return !object.Equals(timeUnit2, null);		// if timeUnit2 is also NULL return false
		}
		#endregion operator_overload

		#region conversions
		/// <summary>Converts the unit components to a new unit.</summary>
		public double ToUnit(TimeUnitType unit, float daysPerMonth, float daysPerYear) {
			// daysPerMonth and daysPerYear only affect Months and Years, either as the source unit
			// or as the target.
			switch (unit) {
				case TimeUnitType.Minutes:	return ToMinutes(daysPerMonth, daysPerYear);
				case TimeUnitType.Hours:	return ToHours(daysPerMonth, daysPerYear);
				case TimeUnitType.Days:		return ToDays(daysPerMonth, daysPerYear);
				case TimeUnitType.Weeks:	return ToWeeks(daysPerMonth, daysPerYear);
				case TimeUnitType.Months:	return ToMonths(daysPerMonth, daysPerYear);
				case TimeUnitType.Years:	return ToYears(daysPerMonth, daysPerYear);
				case TimeUnitType.Seconds:	return ToSeconds(daysPerMonth, daysPerYear);
				default: throw new ElroraException ("E_InvalidTimeUnit", unit);
			}
		}
		/// <summary>Converts the unit components to a new unit.</summary>
		public double ToUnit(TimeUnitType unit) {
			return ToUnit(unit, DAYSPERMONTH, DAYSPERYEAR);
		}
		/// <summary>Converts to days.</summary>
		public double ToDays(float daysPerMonth, float daysPerYear) {
			// Every unit above hours is converted through days, so this is the one place month and
			// year lengths enter.
			switch(_units) {
				case TimeUnitType.Minutes:	return (_value/(60d*24));
				case TimeUnitType.Hours:	return (_value/24d);
				case TimeUnitType.Days:		return _value;
				case TimeUnitType.Seconds:	return (_value/(double)SECONDSPERDAY);
				case TimeUnitType.Weeks:	return (_value * 7d);
				case TimeUnitType.Months:	return ((double)_value * (double)daysPerMonth);
				case TimeUnitType.Years:	return ((double)_value * (double)daysPerYear);
				default: throw new ElroraException ("E_InvalidTimeUnit", _units);
			}
		}
		/// <summary>Converts to days.</summary>
		public double ToDays() { return ToDays(DAYSPERMONTH, DAYSPERYEAR); }
		/// <summary>Converts to minutes.</summary>
		public double ToMinutes(float daysPerMonth, float daysPerYear) {
			switch(_units) {
				case TimeUnitType.Hours:	return (_value * 60d);
				case TimeUnitType.Minutes:	return (_value);
				case TimeUnitType.Seconds:	return (_value / (double)SECONDSPERMINUTE);
				// Days, weeks, months and years go through ToDays, which throws for an unknown
				// unit.
				default:					return (ToDays(daysPerMonth, daysPerYear) * (60 * 24));
			}
		}
		/// <summary>Converts to minutes.</summary>
		public double ToMinutes() { return ToMinutes(DAYSPERMONTH, DAYSPERYEAR); }
		/// <summary>Converts to hours.</summary>
		public double ToHours(float daysPerMonth, float daysPerYear) {
			switch(_units) {
				case TimeUnitType.Minutes:	return (_value / 60d);
				case TimeUnitType.Hours:	return (_value);
				case TimeUnitType.Seconds:	return (_value/(double)SECONDSPERHOUR);
				default:					return (ToDays(daysPerMonth, daysPerYear) * 24);
			}
		}
		/// <summary>Converts to hours.</summary>
		public double ToHours() { return ToHours(DAYSPERMONTH, DAYSPERYEAR); }
		/// <summary>Converts to seconds.</summary>
		public double ToSeconds(float daysPerMonth, float daysPerYear) {
			switch(_units) {
				case TimeUnitType.Hours:	return (_value*(double)SECONDSPERHOUR);
				case TimeUnitType.Minutes:	return (_value*(double)SECONDSPERMINUTE);
				case TimeUnitType.Seconds:	return (_value);
				default:					return (ToDays(daysPerMonth, daysPerYear) * SECONDSPERDAY);
			}
		}
		/// <summary>Converts to seconds.</summary>
		public double ToSeconds() { return ToSeconds(DAYSPERMONTH, DAYSPERYEAR); }
		/// <summary>Converts to weeks.</summary>
		public double ToWeeks(float daysPerMonth, float daysPerYear) {
			switch(_units) {
				case TimeUnitType.Seconds:	return (_value/(double)SECONDSPERWEEK);
				case TimeUnitType.Minutes:	return (_value/(60d*24*7));
				case TimeUnitType.Hours:	return (_value/(24d*7));
				case TimeUnitType.Days:		return (_value/7d);
				default:					return (ToDays(daysPerMonth, daysPerYear) / 7);
			}
		}
		/// <summary>Converts to weeks.</summary>
		public double ToWeeks() { return ToWeeks(DAYSPERMONTH, DAYSPERYEAR); }
		/// <summary>Converts to months.</summary>
		public double ToMonths(float daysPerMonth, float daysPerYear) {
			switch(_units) {
				case TimeUnitType.Months:	return (_value);
				// Months and years convert to each other by a fixed 12, whatever daysPerYear is
				// given.
				case TimeUnitType.Years:	return (_value * 12d);
				// Smaller units go through days, e.g. 61 days / 30.5 = 2 months.
				default:					return (ToDays(daysPerMonth, daysPerYear) / daysPerMonth);
			}
		}
		/// <summary>Converts to months.</summary>
		public double ToMonths() { return ToMonths(DAYSPERMONTH, DAYSPERYEAR); }
		/// <summary>Converts to years.</summary>
		public double ToYears(float daysPerMonth, float daysPerYear) {
			switch(_units) {
				case TimeUnitType.Months:	return (_value / 12d);
				case TimeUnitType.Years:	return (_value);
				// e.g. 183 days / 366 = 0.5 years.
				default:					return (ToDays(daysPerMonth, daysPerYear) / daysPerYear);
			}
		}
		/// <summary>Converts to years.</summary>
		public double ToYears() { return ToYears(DAYSPERMONTH, DAYSPERYEAR); }
		#endregion conversions

		#region Formating & Parsing

		/// <summary>	format specifier	description	<br/>
		///				D					displays value followed by the unit code			<br/>
		///				L					displays value and unit in local language (default)	<br/>
		///				v					displays only time's value (NN)						<br/>
		///				u					displays only unit in local language				<br/>
		///				\					displays the next character as is					<br/>
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider) {
			char c;
			StringBuilder buff = new StringBuilder(16);

			// A null format behaves as "L", which expands to "v u".
			if (format == null)	format = "L";
			for (int i = 0; i < format.Length; i++) {
				c = format[i];
				switch (c) {
					case 'D':
						// Invariant culture keeps the decimal point fixed, so Parse can read the
						// "D" form back on any culture.
						buff.Append(_value.ToString(CultureInfo.InvariantCulture));
						// The unit code is the enum value taken as a char; Parse turns the last
						// char back into the unit the same way.
						buff.Append((char)_units);
						break;
					case 'L'
						:
						buff.Append(ToString("v u", formatProvider));
						break;
					case 'v':
						// Culture-formatted with at most three decimals, so the "v" form can lose
						// precision and is not meant to round-trip.
						buff.Append(_value.ToString("#,##0.###", formatProvider));
						break;
					case 'u':
						string s = _units.ToString(CultureInfo.InvariantCulture);	// get unit name
						// For exactly 1 the enum name loses its last char, e.g. "Hours" becomes
						// "Hour", giving the singular resource key "M_hour".
						if (_value == 1) {											// if _value == 1 
							s = s.Substring(0, s.Length - 1);										// remove last char 's'
						}
						buff.Append(StaticResourceProvider.CurrentProvider.GetString ("M_" + s.ToLower(CultureInfo.InvariantCulture)));		// append unit in local language
						break;
					case '\\':
						// A trailing backslash appends nothing and ends the loop.
						if ((i + 1) < format.Length) buff.Append(format[i + 1]);
						// Skips the escaped character so it is not read as a specifier.
						i++;
						break;
					default:
						buff.Append(c);
						break;
				}
			}
			return buff.ToString();

		}
		/// <summary>format specifier	description	<br/>
		///				D					displays value followed by the unit code			<br/>
		///				L					displays value and unit in local language (default)	<br/>
		///				v					displays only time's value (NN)						<br/>
		///				u					displays only unit in local language				<br/>
		///				\					displays the next character as is					<br/>
		/// </summary>
		public string ToString(string format) {	return ToString(format, CultureInfo.CurrentCulture); }
		/// <summary>displays value and unit in local language</summary>
		public override string ToString() {	return ToString(null, CultureInfo.CurrentCulture); }
		/// <summary>displays value and unit in local language</summary>
		public string ToString(IFormatProvider formatProvider) { return ToString(null, formatProvider); }
		/// <summary>Seeks value and unit in parsed string</summary>
		public static TimeUnit Parse(string value, IFormatProvider formatProvider) {
			if (value == null)	throw new FormatException();
			string str = value.Trim();
			// Splits on single spaces only, so "value unit" gives two parts.
			string[] parts = str.Split(new char[]{' '});
			if (parts.Length == 0) throw new FormatException();
			if (parts.Length == 1) {
				string val = parts[0].Trim();
				// A token ending in a non-digit is the "D" form: number in invariant culture
				// followed by the unit code char.
				if (val[val.Length - 1] < '0' || val[val.Length - 1] > '9') {
					TimeUnitType type = (TimeUnitType)val[val.Length - 1];
					return new TimeUnit(float.Parse(val.Substring(0, val.Length - 1), CultureInfo.InvariantCulture), type);
				}
				// A bare number is taken as minutes and read with the given culture.
				return new TimeUnit(float.Parse(val, formatProvider));
			} else {
				// The number before the unit is read with the given culture, matching the "v"
				// output.
				float number = float.Parse(parts[0], formatProvider);
				string unit = parts[1].Trim().ToLower(formatProvider as CultureInfo);
				// Accepts the local plural or the singular unit name, ignoring case, e.g. both
				// names for hours and hour.
				foreach (string unitName in Enum.GetNames(typeof(TimeUnitType))) {
					if (string.Compare(unit, StaticResourceProvider.CurrentProvider.GetString("M_" + unitName.ToLower(formatProvider as CultureInfo)), true, formatProvider as CultureInfo) == 0 ||				// if timeUnit names are equal // display second only
						string.Compare(unit, StaticResourceProvider.CurrentProvider.GetString("M_" + unitName.Substring(0, unitName.Length - 1).ToLower(formatProvider as CultureInfo)), true, formatProvider as CultureInfo) == 0)	// timeUnit is Equal, but "s" was removed
						return new TimeUnit(number, (TimeUnitType)Enum.Parse(typeof(TimeUnitType), unitName, true));
				}
			}
			// Reached when no unit name matched.
			throw new FormatException();
		}
		/// <summary>Seeks value and unit in parsed string using the current culture</summary>
		public static TimeUnit Parse(string value) { return Parse(value, CultureInfo.CurrentCulture); }
		#endregion Formating & Parsing

	}	// TimeUnit struct



}	// Elrora namespace
