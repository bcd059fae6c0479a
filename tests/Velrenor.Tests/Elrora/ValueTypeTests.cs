/*
 * Tests Elrora's value types: PhoneNumber with its parsing, format strings and converter, the
 * country tables, TimeUnit with its conversions and text, TriBool, and the length unit converters.
 * Most checks parse text, format it back and compare the round trip. They also check which inputs
 * are refused and which exception type each one raises.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using Elrora;
using Xunit;

namespace Velrenor.Tests.Elrora
{
	public class ValueTypeTests
	{
		[Fact]
		public void PhoneNumberParsesFormatsAndConverts()
		{
			// The trailing "W" sets the work type. "ext" is read as the extension and is written
			// back as "x" by the default format.
			PhoneNumber work = PhoneNumber.Parse("+1 (555) 555-1234 ext 101 W", null, null);
			Assert.Equal("1", work.CountryCode);
			Assert.Equal("555", work.AreaCode);
			Assert.Equal("101", work.Extension);
			Assert.Equal(PhoneNumberType.Work, work.PhoneType);
			Assert.Equal("+1 (555) 555-1234 x 101", work.ToString());
			// Format "c" writes the type code alone.
			Assert.Equal("W", work.ToString("c"));

			PhoneNumber other = PhoneNumber.Parse("+1 (555) 555-1299", null, null);
			// The two numbers differ only in the last digits, and 1234 sorts before 1299.
			Assert.True(work.CompareTo(other) < 0);
			// Text written with "lx c" parses back to a number that compares equal to the
			// original.
			Assert.Equal(0, work.CompareTo(PhoneNumber.Parse(work.ToString("lx c"), null, null)));
			// The type's name, as format C writes it, parses back, and no provider means the current one.
			PhoneNumber named = PhoneNumber.Parse(work.ToString("lx C"), null, null);
			Assert.Equal(PhoneNumberType.Work, named.PhoneType);
			Assert.Equal("101", named.Extension);
			Assert.Equal(work.ToString(), PhoneNumberFormat.Format(work, "lx", null));

			TypeConverter converter = TypeDescriptor.GetConverter(typeof(PhoneNumber));
			// Input with no parentheses still parses, and the leading +44 becomes the country
			// code.
			PhoneNumber converted = (PhoneNumber)converter.ConvertFromInvariantString("+44 20 7946 0000");
			Assert.Equal("44", converted.CountryCode);
			Assert.Equal(converted.ToString(), converter.ConvertToInvariantString(converted));
		}

		[Fact]
		public void PhoneCountryTablesAgree()
		{
			// The names and codes arrays run in parallel, so their lengths must match.
			Assert.Equal(PhoneNumber.GetCountryNames().Length, PhoneNumber.GetCountryCodes().Length);
			Assert.Equal("+1", PhoneNumber.GetCountryCodeForCountry("US"));
			Assert.Equal("+44", PhoneNumber.GetCountryCodeForCountry("UK"));
			Assert.Equal("+263", PhoneNumber.GetCountryCodeForCountry("Zimbabwe"));
			Assert.Equal("Mexico", PhoneNumber.GetCountryNameForCode("+52"));
			// An unknown country gives null rather than an exception.
			Assert.Null(PhoneNumber.GetCountryCodeForCountry("Atlantis"));
		}

		[Fact]
		public void TimeUnitConvertsFormatsAndParses()
		{
			// 90 minutes is 1.5 hours, and DbValue stores seconds: 90 × 60 = 5400.
			TimeUnit t = new TimeUnit(90, TimeUnitType.Minutes);
			Assert.Equal(1.5, t.ToHours());
			Assert.Equal(5400, t.DbValue);
			// "D" gives the compact form of value plus unit code, which Parse reads back to an
			// equal TimeUnit.
			Assert.Equal("90m", t.ToString("D"));
			Assert.Equal(t, TimeUnit.Parse("90m"));
			Assert.Equal("90 minutes", t.ToString(CultureInfo.InvariantCulture));
			Assert.Equal("1 hour", new TimeUnit(1, TimeUnitType.Hours).ToString(CultureInfo.InvariantCulture));
			Assert.Equal(new TimeUnit(2, TimeUnitType.Weeks), TimeUnit.Parse("2 week", CultureInfo.InvariantCulture));
			Assert.True(TimeUnit.Parse("2 hours", CultureInfo.InvariantCulture) > t);
			// 1.5 hours and 90 minutes hash alike although their units differ.
			Assert.Equal(new TimeUnit(1.5f, TimeUnitType.Hours).GetHashCode(), t.GetHashCode());
			Assert.Equal("0.5 hours", new TimeUnit(0.5f, TimeUnitType.Hours).ToString(CultureInfo.InvariantCulture));

			// 7200 seconds comes back as 2 hours when no unit is given, or as 120 minutes when
			// Minutes is asked for.
			TimeUnit db = TimeUnit.FromDbValue(7200);
			Assert.Equal(TimeUnitType.Hours, db.Units);
			Assert.Equal(2f, db.Value);
			Assert.Equal(120f, TimeUnit.FromDbValue(7200, TimeUnitType.Minutes).Value);
		}

		[Fact]
		public void MalformedTimeUnitsAreRefused()
		{
			Assert.Throws<FormatException>(() => TimeUnit.Parse("5 parsecs", CultureInfo.InvariantCulture));
			Assert.Throws<FormatException>(() => TimeUnit.Parse(null));
			// An unknown unit code parses, but converting it is refused.
			TimeUnit odd = TimeUnit.Parse("5q");
			ElroraException e = Assert.Throws<ElroraException>(() => odd.ToSeconds());
			Assert.Contains("not a valid time unit", e.Message);
		}

		[Fact]
		public void TriBoolConvertsThroughItsConverter()
		{
			// A bool converts to TriBool implicitly, and the value is set.
			TriBool yes = true;
			Assert.True(yes.IsSet);
			Assert.True((bool)yes);
			Assert.Equal(TriBool.No, TriBool.FromString("N").Value);
			// "D" gives the unset Default value.
			Assert.False(TriBool.FromString("D").IsSet);

			TypeConverter converter = TypeDescriptor.GetConverter(typeof(TriBool));
			Assert.Equal(TriBoolValue.Default, ((TriBool)converter.ConvertFromInvariantString("default")).Value);
			Assert.Equal(TriBoolValue.Yes, ((TriBool)converter.ConvertFrom(true)).Value);
			// The three standard values are Yes, No and Default.
			Assert.Equal(3, converter.GetStandardValues().Count);

			// Default has no bool value, and unknown text is no TriBool.
			ElroraException e = Assert.Throws<ElroraException>(() => (bool)new TriBool(TriBoolValue.Default));
			Assert.Equal("The value is not set.", e.Message);
			Assert.Throws<InvalidCastException>(() => TriBool.FromString("maybe"));
		}

		[Fact]
		public void UnitConvertersReadLengths()
		{
			// One inch is 1000 mils, so 2.5in gives 2500.
			Assert.Equal(2500f, UnitTypeConverter.ParseTo("2.5in", Units.Mils, Units.Mils, CultureInfo.InvariantCulture), 3);
			// 25.4mm is one inch, which is 1000 mils.
			Assert.Equal(1000f, (float)new MilsTypeConverter().ConvertFrom(null, CultureInfo.InvariantCulture, "25.4mm"), 3);
			// UnitTypeConverter works in centimetres: 1in gives 2.54, and 3 is written as "3cm".
			Assert.Equal(2.54f, (float)new UnitTypeConverter().ConvertFrom(null, CultureInfo.InvariantCulture, "1in"), 3);
			Assert.Equal("3cm", new UnitTypeConverter().ConvertTo(null, CultureInfo.InvariantCulture, 3f, typeof(string)));
			// Converting an int rather than text throws ArgumentException.
			Assert.Throws<ArgumentException>(() => new UnitTypeConverter().ConvertFrom(null, CultureInfo.InvariantCulture, 5));
		}
	}
}
