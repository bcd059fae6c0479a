using System;
using System.Drawing;
using KPL.Extensibility;
using DrawingLibrary;
using Point = DrawingLibrary.Point;

namespace MathLibrary
{
    /// <summary>
    /// Represents an vector object who has a value for both X and Y
    /// </summary>
    [Extension]
    [NamespaceAlias("Math")]
    public class Vector : IEquatable<Vector>
    {

        #region Fields
        /// <summary>
        /// Internal code can write these fields directly. The public X and Y properties are plain
        /// wrappers with no checks.
        /// </summary>
        internal double xValue;
        internal double yValue;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Vector
        /// </summary>
        public Vector()
            : this(0.0, 0.0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Vector
        /// </summary>
        /// <param name="point">Point to convert to Vector.</param>
        internal Vector(PointF point)
            : this((double)point.X, (double)point.Y)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Vector
        /// </summary>
        /// <param name="X">The X value of the Vector.</param>
        /// <param name="Y">The Y value of the Vector.</param>
        internal Vector(float X, float Y)
            : this((double)X, (double)Y)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Vector
        /// </summary>
        /// <param name="X">The X value of the Vector.</param>
        /// <param name="Y">The Y value of the Vector.</param>
        public Vector(double X, double Y)
        {
            xValue = X;
            yValue = Y;
        }

        #endregion

        #region Properties

        /// <summary>The X value of the Vector.</summary>
        public double X
        {
            get { return xValue; }
            set { xValue = value; }
        }

        /// <summary>The Y value of the Vector.</summary>
        public double Y
        {
            get { return yValue; }
            set { yValue = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Converts the Vector to a Point
        /// </summary>
        /// <returns>The converted Point</returns>
        public Point ToPoint()
        {
            // Point here is DrawingLibrary.Point, through the using alias, not
            // System.Drawing.Point.
            return new Point(X, Y);
        }

        /// <summary>
        /// Creates a copy of the Vector
        /// </summary>
        /// <returns>A Vector that is a copy of the current instance.</returns>
        public Vector Clone()
        {
            return new Vector(X, Y);
        }

        /// <summary>
        /// Offsets the vector by the given amounts
        /// </summary>
        /// <param name="dx">The X value to add</param>
        /// <param name="dy">The Y value to add</param>
        internal void Translate(double dx, double dy)
        {
            // Changes this vector in place. Translated returns a new vector and leaves this one
            // untouched.
            xValue += dx;
            yValue += dy;
        }

        /// <summary>
        /// Returns a new vector offset by the given amounts.
        /// </summary>
        /// <param name="dx">The X value to add</param>
        /// <param name="dy">The Y value to add</param>
        /// <returns>The new vector with the new values.</returns>
        internal Vector Translated(double dx, double dy)
        {
            return new Vector(X + dx, Y + dy);
        }

        /// <summary>
        /// Gets the distance between two Vectors.
        /// </summary>
        /// <param name="Vector">Vector to get the distance to.</param>
        /// <returns>Returns the distance between the two vectors.</returns>
        public double GetDistance(Vector Vector)
        {
            double dx = (Vector.X - X) * (Vector.X - X);
            double dy = (Vector.Y - Y) * (Vector.Y - Y);
            // Euclidean distance: from (1,1) to (4,5), dx is 9 and dy is 16, giving 5.
            return System.Math.Sqrt(dx + dy);
        }
        /// <summary>
        /// Gets the left-normal (-y) vector representing the tangent line.
        /// </summary>
        /// <returns>A normal Vector representing a left turn.</returns>
        public Vector GetLeftHandNormal()
        {
            // Swaps the components and negates the new Y: (1,0) gives (0,-1).
            return new Vector(Y, -X);
        }

        /// <summary>
        /// Gets the right-hand (+y) vector representing the tangent line to the curve.
        /// </summary>
        /// <returns>A normal Vector representing a right hand turn.</returns>
        public Vector GetRightHandNormal()
        {
            // Swaps the components and negates the new X: (1,0) gives (0,1).
            return new Vector(-Y, X);
        }

        /// <summary>
        /// Returns a vector with the same angle but with a length of one.
        /// </summary>
        /// <returns>A normal Vector.</returns>
        public Vector GetUnitVector()
        {
            // Works on a copy, so this vector is not changed. A zero vector gives a zero copy.
            Vector temp = Clone();
            temp.Normalize();
            return temp;
        }

        /// <summary>
        /// Normalizes the vector so its a length of one
        /// </summary>
        public void Normalize()
        {
            // A zero vector is left unchanged rather than divided by zero into NaN components.
            double length = Length;
            if (length == 0)
                return;
            // Multiplies by the reciprocal instead of dividing twice: (3,4) has length 5, giving
            // (0.6,0.8).
            length = 1 / length;
            X *= length;
            Y *= length;
        }

        /// <summary>
        /// Calculate then dot product of two Vectors
        /// </summary>
        /// <param name="Vector">Vector to get the dot product of.</param>
        /// <returns>The dot product of the the two vectors.</returns>
        public double DotProduct(Vector Vector)
        {
            return ((X * Vector.X) + (Y * Vector.Y));
        }

        /// <summary>
        /// Gets the cross product of two vectors
        /// </summary>
        /// <param name="Vector">The second vector we are combining.</param>
        /// <returns>The scalar cross product</returns>
        public double CrossProduct(Vector Vector)
        {
            // The z component of the 3D cross product. (1,0) crossed with (0,1) is 1, and swapping
            // the operands gives -1. The result is 0 for parallel vectors.
            return ((X * Vector.Y) - Y * Vector.X);
        }

        /// <summary>
        /// Adds two vectors together
        /// </summary>
        /// <param name="Vector">Second Vector.</param>
        /// <returns>The resultant vector from the additon.</returns>
        public Vector Add(Vector Vector)
        {
            return new Vector(this.xValue + Vector.xValue, this.yValue + Vector.yValue);
        }
        /// <summary>
        /// Adds a double value to the vector
        /// </summary>
        /// <param name="Value">Value to add to the vector</param>
        /// <returns>The resultant vector from the additon.</returns>
        public Vector AddScalar(double Value)
        {
            // The same value is added to both components: (1,2) + 3 gives (4,5).
            return new Vector(this.X + Value, this.Y + Value);
        }

        /// <summary>
        /// Subtracts to vectors
        /// </summary>
        /// <param name="Vector">The second Vector</param>
        /// <returns>The resultant vector from the subtraction</returns>
        public Vector Subtract(Vector Vector)
        {
            return new Vector(xValue - Vector.xValue, yValue - Vector.yValue);
        }
        /// <summary>
        /// Subtracts a value from the current Vector
        /// </summary>
        /// <param name="Value">The value to subtract from the Vector</param>
        /// <returns>The resultant Vector from the subtraction</returns>
        public Vector SubtractScalar(double Value)
        {
            return new Vector(this.X - Value, this.Y - Value);
        }

        /// <summary>
        /// Subtracts this from value
        /// </summary>
        /// <param name="Value">The value to subract this from</param>
        /// <returns>The resultant Vector from the subtraction</returns>
        internal Vector SubtractFromScalar(double Value)
        {
            // Value minus each component: 10 - (1,2) gives (9,8). Backs the operators with the
            // number on the left.
            return new Vector(Value - X, Value - Y);
        }

        /// <summary>
        /// Multiplies the components of two vectors
        /// </summary>
        /// <param name="Value">The Vector to multiply this Vector by</param>
        /// <returns>The resultant Vector from the multiplication</returns>
        internal Vector MultiplyComponents(Vector Value)
        {
            // Component-wise product, not the dot product: (2,3) * (4,5) gives (8,15).
            return new Vector(xValue * Value.xValue, yValue * Value.yValue);
        }
        /// <summary>
        /// Multiplies two vectors
        /// </summary>
        /// <param name="Value">Value to multiply this Vector by</param>
        /// <returns>The resultant Vector from the multiplication</returns>
        public Vector MultiplyScalar(double Value)
        {
            return new Vector(this.xValue * Value, this.yValue * Value);
        }

        /// <summary>
        /// Divides the components of this Vector by those of another
        /// </summary>
        /// <param name="Value">The Vector to divide this Vector by</param>
        /// <returns>The resultant Vector from the division</returns>
        internal Vector DivideComponents(Vector Value)
        {
            // Component-wise division. A zero component in Value gives infinity or NaN rather than
            // an exception.
            return new Vector(xValue / Value.xValue, yValue / Value.yValue);
        }

        /// <summary>
        /// Divides a vector by a value
        /// </summary>
        /// <param name="Value">The value to divide the Vector by</param>
        /// <returns>The resulting Vector from the division</returns>
        public Vector DivideScalar(double Value)
        {
            return new Vector(xValue / Value, yValue / Value);
        }

        /// <summary>
        /// Gets the distance squared between two vectors.
        /// </summary>
        /// <param name="Vector">The second Vector.</param>
        /// <returns>The distance between the two Vector squared</returns>
        public double GetDistanceSquared(Vector Vector)
        {
            double dx = (Vector.X - X) * (Vector.X - X);
            double dy = (Vector.Y - Y) * (Vector.Y - Y);
            // No square root, so this is cheaper for comparing distances and keeps their order.
            // From (1,1) to (4,5) the result is 25.
            return dx + dy;
        }

        /// <summary>
        /// Gets whether or not the Vector is empty
        /// </summary>
        public bool IsEmpty { get { return (X == 0) && (Y == 0); } }

        /// <summary>
        /// Gets the total length of the Vector
        /// </summary>
        public double Length
        {
            get
            {
                return System.Math.Sqrt(X * X + Y * Y);
            }
        }

        /// <summary>
        /// Gets the total length of the Vector (squared)
        /// </summary>
        public double LengthSquared { get { return X * X + Y * Y; } }
        /// <summary>
        /// Returns true if the Vector objects are equal
        /// </summary>
        /// <param name="Vector">The Vector object to compair to the current instance.</param>
        /// <returns>True if the vector objects are equal.</returns>
        public bool Equals(Vector Vector)
        {
            return Math.DecimalEqual(X, Vector.X)
                && Math.DecimalEqual(Y, Vector.Y);
        }
        /// <summary>
        /// Negate/Invert a vector by 180 degrees
        /// </summary>
        /// <returns>The updated vector.</returns>
        public Vector Negated()
        {
            return new Vector(-xValue, -yValue);
        }

        /// <summary>
        /// Projects the vector on to another vector.
        /// </summary>
        /// <param name="Vector">The vector the project onto</param>
        /// <returns>The updated Vector.</returns>
        public Vector Project(Vector Vector)
        {
            double lengthSquared = Vector.LengthSquared;
            double dotProduct = this.DotProduct(Vector);
            // Scales Vector by dot / |Vector|². For (2,3) onto (4,0): 8 / 16 = 0.5, giving (2,0).
            // A zero-length Vector makes the factor 0/0, so both components are NaN.
            return new Vector(dotProduct / lengthSquared * Vector.X, dotProduct / lengthSquared * Vector.Y);
        }

        #endregion

        #region Angle Helpers

        /// <summary>
        /// Negates the vector.
        /// </summary>
        public void Negate()
        {
            // Changes this vector in place. Negated returns a new vector instead.
            xValue *= -1;
            yValue *= -1;
        }

        /// <summary>
        /// Gets the angle between this vector and the provided vector.
        /// </summary>
        /// <param name="Vector">The vector to get the angle of the current Vector to.</param>
        /// <returns>The angle, in degrees, between the vectors.</returns>
        internal double GetAngleTo(Vector Vector)
        {
            // When either vector has zero length, GetSignedAngle yields NaN, and so does every
            // later step and the result.
            double radians = GetSignedAngle(this, Vector);
            double lengthSquaredA = this.LengthSquared;
            double lengthA = System.Math.Sqrt(lengthSquaredA);
            double lengthSquaredB = Vector.LengthSquared;
            double lengthB = System.Math.Sqrt(lengthSquaredB);
            double twiceLengthProduct = 2 * lengthA * lengthB;
            // Law of cosines: thirdSideSquared is the squared length of the side joining the tips
            // of the two vectors. For (3,0) and (0,4), thirdSideSquared is 9 + 16 - 0 = 25, so
            // thirdSide is 5.
            double thirdSideSquared = lengthSquaredA + lengthSquaredB - twiceLengthProduct * System.Math.Cos(radians);
            double thirdSide = System.Math.Sqrt(thirdSideSquared);
            // cosine is the cosine of the triangle's angle at the origin, between this vector and
            // Vector, from the law of cosines with sides lengthA, lengthB and thirdSide.
            double cosine = (lengthSquaredA + lengthSquaredB - thirdSideSquared) / twiceLengthProduct;
            if (cosine > 1)
                cosine = 1;
            else if (cosine < -1)
                cosine = -1;
            double angleBetween = System.Math.Acos(cosine);
            return angleBetween * (180 / System.Math.PI);
        }

        /// <summary>
        /// Gets the angle in radians between two vectors.
        /// </summary>
        /// <param name="VectorA">The first vector.</param>
        /// <param name="VectorB">The second vector.</param>
        /// <returns>The angle between the two vectors, in radians.</returns>
        internal double GetSignedAngle(Vector VectorA, Vector VectorB)
        {
            double dotProduct = VectorA.X * VectorB.X + VectorA.Y * VectorB.Y;
            // A zero-length vector makes this 0/0, which is NaN. NaN passes both clamp tests
            // unchanged, and Acos then returns NaN.
            double cosine = dotProduct / System.Math.Sqrt(VectorA.LengthSquared * VectorB.LengthSquared);
            // Rounding can push the cosine just outside [-1, 1], where Acos returns NaN. Clamping
            // keeps Acos defined for parallel vectors.
            if (cosine > 1)
                cosine = 1;
            else if (cosine < -1)
                cosine = -1;
            // Acos gives a magnitude in [0, π]. This test only picks the sign.
            if (VectorA.X * VectorB.Y - VectorA.Y * VectorB.X < 0)
                return -System.Math.Acos(cosine);
            else
                return System.Math.Acos(cosine);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Determines whether the specified Object is equal to the current
        /// Vector or not.
        /// </summary>
        /// <param name="obj">The Object to compare with the current
        /// Vector.</param>
        /// <returns>True if the specified Object is equal to the current
        /// Vector, and False otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Exact component comparison. For a non-Vector obj, base.Equals is reference equality,
            // so the result is false.
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }
            else if (obj is Vector)
            {
                Vector vector = (Vector)obj;
                if (vector.X == this.X && vector.Y == this.Y)
                    return true;
            }
            return base.Equals(obj);
        }
        /// <summary>
        /// Represents the vector with string values of X and Y
        /// </summary>
        /// <returns>The updated Vector as a string.</returns>
        public override string ToString()
        {
            return string.Format("[{0},{1}]", X, Y);
        }

        #endregion

        #region Operators

        #region +

        /// <summary>
        /// Adds two vector values
        /// </summary>
        /// <param name="lhs">The left hand side Vector</param>
        /// <param name="rhs">The right hand side Vector</param>
        /// <returns>The added Vector</returns>
        public static Vector operator +(Vector lhs, Vector rhs)
        {
            return lhs.Add(rhs);
        }

        public static Vector operator +(Vector lhs, double rhs)
        {
            return lhs.AddScalar(rhs);
        }

        public static Vector operator +(double lhs, Vector rhs)
        {
            // Scalar addition commutes, so the order of the operands does not matter here.
            return rhs.AddScalar(lhs);
        }

        public static Vector operator +(Vector lhs, int rhs)
        {
            return (lhs.AddScalar(rhs));
        }

        public static Vector operator +(int lhs, Vector rhs)
        {
            return (rhs.AddScalar(lhs));
        }
        #endregion

        #region -

        /// <summary>
        /// subtracts two Vector values
        /// </summary>
        /// <param name="lhs">The left hand side Vector</param>
        /// <param name="rhs">The right hand side Vector</param>
        /// <returns>The subtracted Vector</returns>
        public static Vector operator -(Vector lhs, Vector rhs)
        {
            return lhs.Subtract(rhs);
        }

        /// <summary>
        /// Subtracts a point value from a Vector
        /// </summary>
        /// <param name="lhs">The left hand side Vector</param>
        /// <param name="rhs">The right hand side Point</param>
        /// <returns>The subtracted Vector</returns>
        public static Vector operator -(Vector lhs, Point rhs)
        {
            return lhs.Subtract(rhs.ToVector());
        }

        /// <summary>
        /// Subtracts a Vector from a Point value
        /// </summary>
        /// <param name="lhs">The left hand side Point</param>
        /// <param name="rhs">The right hand side Vector</param>
        /// <returns>The subtracted Vector</returns>
        public static Vector operator -(Point lhs, Vector rhs)
        {
            return lhs.ToVector().Subtract(rhs);
        }

        public static Vector operator -(Vector lhs, double rhs)
        {
            return (lhs.SubtractScalar(rhs));
        }

        public static Vector operator -(double lhs, Vector rhs)
        {
            // Subtraction does not commute, so the number on the left goes through
            // SubtractFromScalar: 10 - (1,2) gives (9,8).
            return (rhs.SubtractFromScalar(lhs));
        }

        public static Vector operator -(Vector lhs, int rhs)
        {
            return (lhs.SubtractScalar(rhs));
        }

        public static Vector operator -(int lhs, Vector rhs)
        {
            return (rhs.SubtractFromScalar(lhs));
        }

        public static Vector operator -(Vector operand)
        {
            return operand.Negated();
        }
        #endregion

        #region *

        /// <summary>
        /// The same result as MultiplyScalar, computed inline.
        /// </summary>
        public static Vector operator *(Vector lhs, double rhs)
        {
            return new Vector(lhs.X * rhs, lhs.Y * rhs);
        }

        public static Vector operator *(Vector lhs, Vector rhs)
        {
            return (lhs.MultiplyComponents(rhs));
        }

        public static Vector operator *(double lhs, Vector rhs)
        {
            return new Vector(rhs.X * lhs, rhs.Y * lhs);
        }

        public static Vector operator *(Vector lhs, int rhs)
        {
            return lhs.MultiplyScalar(rhs);
        }

        public static Vector operator *(int lhs, Vector rhs)
        {
            return rhs.MultiplyScalar(lhs);
        }
        #endregion

        #region /

        public static Vector operator /(Vector lhs, Vector rhs)
        {
            return (lhs.DivideComponents(rhs));
        }

        public static Vector operator /(Vector lhs, double rhs)
        {
            return new Vector(lhs.X / rhs, lhs.Y / rhs);
        }

        public static Vector operator /(Vector lhs, int rhs)
        {
            return lhs.DivideScalar(rhs);
        }

        public static Vector operator /(double lhs, Vector rhs)
        {
            return new Vector(lhs / rhs.X, lhs / rhs.Y);
        }

        public static Vector operator /(int lhs, Vector rhs)
        {
            // rhs.X is a double, so lhs is widened and no integer division happens: 1 / (2,4)
            // gives (0.5,0.25). A zero component gives infinity or NaN, not an exception.
            return new Vector(lhs / rhs.X, lhs / rhs.Y);
        }
        #endregion

        #region =

        /// <summary>
        /// Neither operand may be null: lhs.Equals and Equals(Vector) read members without
        /// checking. This goes through Math.DecimalEqual, not the exact comparison used by
        /// Equals(object) and IEquatable.
        /// </summary>
        public static bool operator ==(Vector lhs, Vector rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null)) return false;
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Vector lhs, Vector rhs)
        {
            return !(lhs == rhs);
        }
        #endregion

        #region Comparators

        /// <summary>
        /// Orders by squared length, which gives the same order as length without a square root:
        /// (3,4) &gt; (0,4.9) since 25 &gt; 24.01. Two vectors of equal length but different
        /// direction give false for both &lt; and &gt;, and true for both &lt;= and &gt;=.
        /// </summary>
        public static bool operator >(Vector lhs, Vector rhs)
        {
            return (lhs.LengthSquared > rhs.LengthSquared);
        }

        public static bool operator >=(Vector lhs, Vector rhs)
        {
            return (lhs.LengthSquared >= rhs.LengthSquared);
        }

        public static bool operator <(Vector lhs, Vector rhs)
        {
            return (lhs.LengthSquared < rhs.LengthSquared);
        }

        public static bool operator <=(Vector lhs, Vector rhs)
        {
            return (lhs.LengthSquared <= rhs.LengthSquared);
        }

        #endregion

        #region Casts

        /// <summary>
        /// Explicitly converts a Vector to a Point
        /// </summary>
        /// <param name="rhs">Vector to convert to a Point</param>
        /// <returns>The Vector rhs converted to Point</returns>
        public static explicit operator Point(Vector rhs)
        {
            return rhs.ToPoint();
        }

        /// <summary>
        /// Explicitly converts a Point to a Vector
        /// </summary>
        /// <param name="rhs">Point to convert to a Vector</param>
        /// <returns>The Point rhs converted to a Vector</returns>
        public static explicit operator Vector(Point rhs)
        {
            return rhs.ToVector();
        }

        /// <summary>
        /// Produces the same "[x,y]" text that the explicit conversion from String parses.
        /// </summary>
        public static explicit operator String(Vector Vector)
        {
            return Vector.ToString();
        }

        public static explicit operator Vector(String Data)
        {
            // Trim strips brackets, braces and spaces from the ends only. "[3, 4]" becomes "3, 4",
            // and double.TryParse accepts the leading space left on " 4". A null Data throws here.
            Data = Data.Trim(new char[] { '[', ']', ' ', '{', '}' });
            string[] parts = Data.Split(new char[] { ',' });

            // Anything other than exactly one comma is rejected, including "[]" and "[1,2,3]".
            if (parts.Length != 2)
                throw new Exception(ResourceStrings.GetFormattedMessage("Vector", "InvalidStringFormat", "Invalid string format for a Vector", new object[0]));

            // These initial values are always overwritten, because TryParse assigns its out
            // argument.
            double x = 0f, y = 0f;
            // Both this parse and ToString use the current culture's number format. Where that
            // format writes a comma as the decimal separator, the text has more than two
            // comma-separated parts.
            if (!double.TryParse(parts[0], out x))
                throw new Exception(ResourceStrings.GetFormattedMessage("Vector", "InvalidStringFormat", "Invalid string format for a Vector", new object[0]));
            if (!double.TryParse(parts[1], out y))
                throw new Exception(ResourceStrings.GetFormattedMessage("Vector", "InvalidStringFormat", "Invalid string format for a Vector", new object[0]));

            return new Vector(x, y);
        }

        #endregion

        #endregion

        #region IEquatable<Vector> Members

        /// <summary>
        /// Explicit interface form: it compares the fields exactly, unlike the public
        /// Equals(Vector), which goes through Math.DecimalEqual.
        /// </summary>
        bool IEquatable<Vector>.Equals(Vector other)
        {
            return this.xValue == other.xValue && this.yValue == other.yValue;
        }

        #endregion

    }
}
