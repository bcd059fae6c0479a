namespace MathLibrary
{
	using System;
	using KPL.Extensibility;

	/// <summary>
	/// Provides functions to perform the standard mathematical operations
	/// </summary>
	[NamespaceAlias("Math")]
	[Extension(true)]
	public class Math
	{
		#region Public Members

		/// <summary>
		/// The constant Pi, which represents the ratio of the circumference of a circle to its diameter.
		/// </summary>
		public const double Pi = 3.141592653589793;

		/// <summary>
		/// Scaled by magnitude in DecimalEqual, and added to the upper bound in RandomDecimal.
		/// </summary>
		public const double Epsilon = 4.94065645841247E-324;

		/// <summary>
		/// The constant E, which represents the logarithmic base natural (A.K.A) Euler's Number 
		/// </summary>
		public const double EulerNumber = 2.718281828459045;

		/// <summary>
		/// The only two values AngleMeasureUnit accepts. The default, set in AngleUnit, is Radians.
		/// </summary>
		public const Int32 Degrees = 1;
		public const Int32 Radians = 2;

		/// <summary>
		/// Determines whether angles are measured in Degrees or Radians
		/// </summary>
		public static Int32 AngleMeasureUnit
		{
			get
			{
				return AngleUnit;
			}
			set
			{
				// A rejected value throws and leaves the current unit unchanged.
				if (value != Degrees && value != Radians)
				{
					throw new Exception(ResourceStrings.GetFormattedMessage("Math", "InvalidAngleMeasureUnit", "Valid values are {0} or {1}", new Object[] { Degrees.ToString(), Radians.ToString() }));
				}

				AngleUnit = value;
			}
		}

		/// <summary>
		/// Calculates the principal value of the arc cosine of that double. (Shortcut for Microsoft .NET Math.ACos())
		/// </summary>
		/// <param name="d">A number representing a cosine, where d must be greater than or equal to -1 but less than or equal to 1.</param>
		/// <returns>The angle, measured in radians, whose cosine is a. The return value is also the angle whose cosine is a. 
		/// The angle is always between 0 and pi.</returns>
		public static Double ArcCos(Double d)
		{
			// Inverse functions return their angle in the current unit. For example, ArcCos(0)
			// gives 90 in Degrees mode and pi/2 in Radians mode.
			if (AngleUnit == Degrees)
			{
				return RadiansToDegrees(System.Math.Acos(d));
			}
			else
			{
				return System.Math.Acos(d);
			}
		}

		/// <summary>
		/// Calculates the arc tangent of a specified number. (Shortcut for Microsoft .NET Math.Atan())
		/// </summary>
		/// <param name="d">A number representing a tangent.</param>
		/// <returns>The angle whose tangent is d. 
		/// The angle is between -pi / 2 and pi / 2.</returns>
		public static Double ArcTan(Double d)
		{
			if (AngleUnit == Degrees)
			{
				return RadiansToDegrees(System.Math.Atan(d));
			}
			else
			{
				return System.Math.Atan(d);
			}
		}

		/// <summary>
		/// Calculates the principal value of the arc sine of the specified number. (Shortcut for Microsoft .NET Math.ASin())
		/// </summary>
		/// <param name="d">A number representing a sine, where d must be greater than or equal to -1 but less than or equal to 1.</param>
		/// <returns>The angle whose sine is a.</returns>
		public static Double ArcSin(Double d)
		{
			if (AngleUnit == Degrees)
			{
				return RadiansToDegrees(System.Math.Asin(d));
			}
			else
			{
				return System.Math.Asin(d);
			}
		}

		/// <summary>
		/// Returns the angle whose tangent is the quotient of two specified numbers. (Shortcut for Microsoft .NET Math.ATan2())
		/// </summary>
		/// <param name="y">The y coordinate of the point</param>
		/// <param name="x">The x coordinate of the point</param>
		/// <returns>An angle, θ, measured in radians, such that -pi &lt;= θ &lt;= pi, and tan(θ) = a / b, where (b, a) is a point in the Cartesian plane.</returns>
		public static Double ArcTan2(Double y, Double x)
		{
			// For example, ArcTan2(1, -1) gives 135 in Degrees mode and 3pi/4 in Radians mode.
			if (AngleUnit == Degrees)
			{
				return RadiansToDegrees(System.Math.Atan2(y, x));
			}
			else
			{
				return System.Math.Atan2(y, x);
			}
		}

		/// <summary>
		/// Calculates the hyperbolic cosine of a number. (Shortcut for Microsoft .NET Math.Cosh())
		/// </summary>
		/// <param name="value">A number that specifies an angle.</param>
		public static Double Cosh(Double value)
		{
			// In Degrees mode the argument is converted first, so Cosh(180) returns cosh(pi).
			if (AngleUnit == Degrees)
			{
				value = DegreesToRadians(value);
			}
			return System.Math.Cosh(value);
		}

		/// <summary>
		/// Calculates the cosine of a number. (Shortcut for Microsoft .NET Math.Cos())
		/// </summary>
		public static Double Cos(Double d)
		{
			// In Degrees mode, Cos(60) is about 0.5.
			if (AngleUnit == Degrees)
			{
				d = DegreesToRadians(d);
			}

			return System.Math.Cos(d);
		}

		/// <summary>
		/// Calculates the sine of an angle (Shortcut for Microsoft .NET Math.Sin())
		/// </summary>
		/// <param name="a">Angle</param>
		/// <returns>Overload method to calculate the sine of the specified angle.</returns>
		public static Double Sin(Double a)
		{
			if (AngleUnit == Degrees)
			{
				a = DegreesToRadians(a);
			}
			return System.Math.Sin(a);
		}

		/// <summary>
		/// Calculates the tangent of a number (Shortcut for Microsoft .NET Math.Tan())
		/// </summary>
		/// <param name="a">Angle</param>
		/// <returns>Overload method to calculate the tangent of the specified angle.</returns>
		public static Double Tan(Double a)
		{
			if (AngleUnit == Degrees)
			{
				a = DegreesToRadians(a);
			}
			return System.Math.Tan(a);
		}

		/// <summary>
		/// Returns the hyperbolic tangent of the specified angle (Shortcut for Microsoft .NET Math.Tanh())
		/// </summary>
		/// <param name="value">A number that specifies an angle in radians</param>
		/// <returns>The hyperbolic tangent of the specified angle</returns>
		public static Double Tanh(Double value)
		{
			// Unlike Cosh, the argument is never converted, whatever AngleMeasureUnit is.
			return System.Math.Tanh(value);
		}

		/// <summary>
		/// Creates and returns an instance of the Vector structure from the given XValue and YValue.
		/// </summary>
		/// <param name="X">The x value of the vector</param>
		/// <param name="Y">The y value of the vector</param>
		/// <returns>An instance of the Vector structure</returns>
		public static Vector CreateVector(double X, double Y)
		{
			// NaN coordinates become 0; infinities pass through unchanged.
			if (Double.IsNaN(X))
			{
				X = 0;
			}

			if (Double.IsNaN(Y))
			{
				Y = 0;
			}

			return new Vector(X, Y);
		}

		/// <summary>
		/// Compares the values of two Decimals to see if they are equal within a value of Double.Epsilon
		/// </summary>
		/// <param name="Value1">First value to compare</param>
		/// <param name="Value2">Second value to compare</param>
		/// <returns>Returns true if the values are the same as each other to within Double.Epsilon, false otherwise</returns>
		public static Boolean DecimalEqual(Double Value1, Double Value2)
		{
			// The tolerance scales with the larger magnitude and is never below Epsilon. For
			// example, comparing 1000 with a nearby value allows a difference of 1000 * Epsilon.
			Double Epsilon = Math.Epsilon * Max(1, Max(Abs(Value1), Abs(Value2)));

			return System.Math.Abs(Value1 - Value2) <= Epsilon;
		}

		/// <summary>
		/// Performs linear interpolation between the specified start point and end point by a specified amount
		/// formula: StartPoint * (1 - Amount) + EndPoint * Amount
		/// </summary>
		/// <param name="StartPoint">The point to interpolate from</param>
		/// <param name="EndPoint">The point to interpolate to</param>
		/// <param name="Amount">The amount of interpolation</param>
		/// <returns>The interpolated value</returns>
		public static Double LinearInterpolation(Double StartPoint, Double EndPoint, Double Amount)
		{
			// NaN passes this check, because every comparison with NaN is false.
			if (Amount < 0 || Amount > 1)
			{
				throw new Exception("The Amount parameter must be a Decimal value between 0 and 1 inclusive");
			}

			// For example, (10, 20, 0.25) gives 12.5.
			return StartPoint * (1 - Amount) + EndPoint * Amount;
		}

		/// <summary>
		/// Converts from Degrees to Radians
		/// </summary>
		/// <param name="Degrees">The Degrees to Convert</param>
		/// <returns>The equivalent Radians of the given Degrees</returns>
		public static Double DegreesToRadians(Double Degrees)
		{
			// For example, 180 degrees gives pi.
			return Degrees * (System.Math.PI / 180);
		}

		/// <summary>
		/// Converts from Radians to Degrees
		/// </summary>
		/// <param name="Radians">The Radians to Convert</param>
		/// <returns>The equivalent Degrees of the given Radians</returns>
		public static Double RadiansToDegrees(Double Radians)
		{
			return Radians * (180 / System.Math.PI);
		}

		/// <summary>
		/// Calculates the magnitude a the given value
		/// </summary>
		/// <returns>The absolute value of Value</returns>
		public static Double Abs(Double Value)
		{
			return System.Math.Abs(Value);
		}

		/// <summary>
		/// Determines the lesser of the two decimal values and returns it
		/// </summary>
		/// <returns>The lesser of Value1 and Value2</returns>
		public static Double Min(Double Value1, Double Value2)
		{
			return System.Math.Min(Value1, Value2);
		}

		/// <summary>
		/// Returns the larger of the two decimal values
		/// </summary>
		/// <returns>The greater of Value1 and Value2</returns>
		public static Double Max(Double Value1, Double Value2)
		{
			return System.Math.Max(Value1, Value2);
		}

		/// <summary>
		/// Provides a method to retrieve random integer values
		/// </summary>
		/// <returns>A random value between MinimumValue and MaximumValue</returns>
		public static Int32 Random(Int32 MinimumValue, Int32 MaximumValue)
		{
			// Next excludes its upper bound, so adding 1 makes MaximumValue reachable: Random(1,
			// 6) returns 1 to 6. Next throws when MinimumValue exceeds MaximumValue. An
			// Int32.MaxValue maximum wraps in the default unchecked context, after which Next
			// throws.
			return RandomGenerator.Next(MinimumValue, MaximumValue + 1);
		}

		/// <summary>
		/// Provides a method to retrieve random Decimal values
		/// </summary>
		/// <returns>A random value between MinimumValue and MaximumValue</returns>
		public static Double RandomDecimal(Double MinimumValue, Double MaximumValue)
		{
			//The RandomNumber is returned as a fraction  of 1
			Double RandomNumber = RandomGenerator.NextDouble();

			// NextDouble lies in [0, 1), so with minimum 2 and maximum 4, a draw of 0.5 gives 3.
			return LinearInterpolation(MinimumValue, MaximumValue + Math.Epsilon, RandomNumber);
		}
		#endregion

		#region Private Members

		/// <summary>
		/// One generator, seeded once, is shared by Random and RandomDecimal.
		/// </summary>
		internal static System.Random RandomGenerator = new System.Random();
		/// <summary>
		/// Static, so a unit change affects every caller.
		/// </summary>
		internal static Int32 AngleUnit = Radians;
		#endregion
		#region Math Functions

		/// <summary>
		/// Return  Ceiling of input value (upper bound)
		/// </summary>
		public static Double Ceiling(Double a)
		{
			return System.Math.Ceiling(a);
		}

		/// <summary>
		/// returns floor value (lower bound)
		/// </summary>
		public static Double Floor(Double d)
		{
			return System.Math.Floor(d);
		}

		/// <summary>
		/// Returns the natural (base e) logarithm of a specified number.
		/// </summary>
		/// <param name="d">The number whose logarithm is to be found.</param>
		public static Double Log(Double d)
		{
			return System.Math.Log(d);
		}

		/// <summary>
		/// Returns the logarithm of a specified number in a specified base.
		/// </summary>
		/// <param name="a">The number whose logarithm is to be found.</param>
		/// <param name="NewBase">The base of the logarithm.</param>
		/// <returns> Log Base</returns>
		public static Double LogBase(Double a, Double NewBase)
		{
			return System.Math.Log(a, NewBase);
		}

		/// <summary>
		/// Returns the base 10 logarithm of a specified number.
		/// </summary>
		public static Double Log10(Double d)
		{
			return System.Math.Log10(d);
		}

		/// <summary>
		/// Returns a specified number raised to the specified power
		/// </summary>
		/// <param name="Value">A number to be raised to a power</param>
		/// <param name="Power">The power to raise the number to</param>
		public static Double Power(Double Value, Double Power)
		{
			return System.Math.Pow(Value, Power);
		}

		/// <summary>
		/// Returns the number rounded to the nearest integer
		/// </summary>
		public static Double Round(Double d)
		{
			// Midpoints round to the even neighbour: Round(2.5) is 2 and Round(3.5) is 4.
			return System.Math.Round(d);
		}

		/// <summary>
		/// Returns the number rounded off to the value of type Decimal
		/// </summary>
		/// <param name="DecimalPlaces">Number of decimal places to round the value to</param>
		/// <returns>Overload method to round value to type Decimal</returns>
		public static Double RoundToPlace(Double Value, Int32 DecimalPlaces)
		{
			// DecimalPlaces must be 0 to 15, or System.Math.Round throws
			// ArgumentOutOfRangeException.
			return System.Math.Round(Value, DecimalPlaces);
		}

		/// <summary>
		/// Returns the square root of a specified number.
		/// </summary>
		public static Double Sqrt(Double d)
		{
			return System.Math.Sqrt(d);
		}

		/// <summary>
		/// Returns 1 if the specified number is positive, 0 if the number is exactly zero
		/// and -1 if the specified number is negative
		/// </summary>
		/// <returns>Overload to detect the sign of a specified number</returns>
		public static Int32 Sign(Double Value)
		{
			// A NaN argument throws ArithmeticException.
			return System.Math.Sign(Value);
		}

		/// <summary>
		/// Returns the base of the natural logarithm raised to the specified power
		/// </summary>
		/// <param name="d">A number specifying a positive power</param>
		/// <returns>Overload to calculate the value of e raised to the power specified as an argument</returns>
		public static Double Exp(Double d)
		{
			return System.Math.Exp(d);
		}
		#endregion
	}
}
