using System;

namespace Elrora
{
	/// <summary>
	/// The kind of a phone number. The values index PhoneNumber.TypeCodes and TypeNames.
	/// </summary>
	public enum PhoneNumberType
	{
		Home = 0,
		Mobile = 1,
		Work = 2,
		Fax = 3
	}

	/// <summary>
	/// The unit of a TimeUnit. Each value is the character code that the "D" format writes after
	/// the number and that Parse reads back.
	/// </summary>
	public enum TimeUnitType
	{
		Seconds = 's',
		Minutes = 'm',
		Hours = 'h',
		Days = 'd',
		Weeks = 'w',
		Months = 'M',
		Years = 'y'
	}

	/// <summary>
	/// The value of a TriBool: No and Yes match the integers 0 and 1.
	/// </summary>
	public enum TriBoolValue
	{
		No = 0,
		Yes = 1,
		Default = 2
	}

	/// <summary>
	/// Length units known to UnitTypeConverter and MilsTypeConverter.
	/// </summary>
	public enum Units
	{
		Centimeters,
		Feet,
		Inches,
		Kilometers,
		Meters,
		Millimeters,
		Mils,
		Points,
		Pixels,
		Yards,
		Picas
	}

	/// <summary>
	/// Names the unit that UnitTypeConverter converts a property's text into.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple=true)]
	public sealed class TargetUnitAttribute : Attribute
	{
		private Units _targetUnit;

		public TargetUnitAttribute(Units targetUnit)
		{
			_targetUnit = targetUnit;
		}

		public Units TargetUnit
		{
			get { return _targetUnit; }
		}
	}
}
