using System;
using System.Drawing;
using RuntimeLibrary;

namespace DrawingLibrary
{
    /// <summary>
    /// Class that manages a single 2D point.
    /// </summary>
    [KPL.Extensibility.Extension]
    [KPL.Extensibility.NamespaceAlias("Drawing")]
    public class Point : IEquatable<Point>
    {
        /// <summary>
        /// Coordinates are stored as float, so doubles keep only about seven significant digits.
        /// </summary>
        internal PointF NativePoint;
        /// <summary>
        /// This is the point's own colour. It is independent of any pen.
        /// </summary>
        internal int ColorIndex;

        #region Constructors
        /// <summary>
        /// Default constructor for Point, sets the X and Y to 0.
        /// </summary>
        public Point()
        {
            this.NativePoint = new PointF();
            this.NativePoint.X = 0;
            this.NativePoint.Y = 0;
            this.ColorIndex = Constants.Colors.DefaultColor;
        }

        internal Point(PointF point)
        {
            this.NativePoint = point;
            this.ColorIndex = Constants.Colors.DefaultColor;
        }
        
        /// <summary>
        /// Constructor with param <X>X</X>
        /// </summary>
        /// <param name="X">The X position.</param>
        /// <param name="Y">The Y position.</param>
        internal Point(float X, float Y)
        {
            this.NativePoint = new PointF(X, Y);
            this.ColorIndex = Constants.Colors.DefaultColor;
        }

        /// <summary>
        /// The double values narrow to float here.
        /// </summary>
        public Point(double X, double Y)
            : this((float) X, (float) Y)
        {
        }
        #endregion

        internal PointF GetNativePoint()
        {
            return this.NativePoint;
        }

        /// <summary>
        /// Property for getting and setting the X position.
        /// </summary>
        public double X
        { 
            get
            {
                return this.NativePoint.X;
            }
            set
            {
                this.NativePoint.X = (float)value;
            }
        }

        /// <summary>
        /// Property for getting and setting the Y position.
        /// </summary>
        public double Y
        {
            get
            {
                return this.NativePoint.Y;
            }
            set
            {
                this.NativePoint.Y = (float)value;
            }
        }

        /// <summary>
        /// Property for getting and setting the point's color. Note that this 
        /// is the explicitly coded point color and not the pen color.
        /// </summary>
        public int Color
        {
            get
            {
                return this.ColorIndex;
            }
            set
            {
                this.ColorIndex = value;
            }
        }

        /// <summary>
        /// Converts the point to a vector.
        /// </summary>
        /// <returns>Vector</returns>
        public MathLibrary.Vector ToVector()
        {
            return new MathLibrary.Vector(this.NativePoint);
        }

        /// <summary>
        /// PointF is a struct, so the clone's coordinates are independent of this point's. The
        /// colour is copied too.
        /// </summary>
        public Point Clone()
        {
            var p = new Point(this.NativePoint);
            p.ColorIndex = this.ColorIndex;
            return p;
        }

        /// <summary>
        /// Offset a point by X and Y lengths.<newline/>
        /// <example><code language="KPL">
        ///Offset( DX: 2, DY: 3 )
        ///</code></example>
        /// </summary>
        /// <param name="DX">The delta X.</param>
        /// <param name="DY">The delta Y.</param>
        public void Offset(double DX, double DY)
        {
            // This changes the point in place, whereas Add returns a new point.
            this.NativePoint.X += (float)DX;
            this.NativePoint.Y += (float)DY;
        }

        /// <summary>
        /// Returns a point based on this one, plus X and Y.<newline/>
        /// The original point is not modified.
        /// </summary>
        /// <param name="X">The X position.</param>
        /// <param name="Y">The Y position.</param>
        /// <returns>Point</returns>
        public Point Add(double X, double Y)
        {
            // The new point gets the default colour, not this point's colour.
            return new Point(this.X + X, this.Y + Y);
        }

        /// <summary>
        /// Draws the point.
        /// </summary>
        public void Draw()
        {
            Drawing.Surface.SetPixel(
                    (int)this.X,
                    (int)this.Y,
                    Constants.Colors.MapIndexToColor(this.ColorIndex) );
            ProgramWindow.Instance.RefreshIfDue();
        }

        /// <summary>
        /// Compute the Pythagorean distance between the current point and 
        /// the specified point.
        /// </summary>
        /// <param name="Point">The second point used to compute the distance.</param>
        /// <returns>Double.</returns>
        public double GetDistance(Point Point)
        {
            // The differences are squared in float. For example, (0,0) to (3,4) gives 9 + 16 = 25,
            // and the square root of that is 5.
            float DistanceSquaredX = (float)(Point.X - this.X) * (float) ( Point.X - this.X);
            float DistanceSquaredY = (float) (Point.Y - this.Y) * (float) (Point.Y - this.Y);
            return Math.Sqrt(DistanceSquaredX + DistanceSquaredY);
        }

        #region General operator & internals methods

        internal Point Normalized()
        {
            Point Normalized = this.Clone();
            Normalized.Normalize();
            return Normalized;
        }

        internal void Normalize()
        {
            float Length = (float) Magnitude();
            // A zero-length vector is left as it is, because scaling by 1/0 would give infinities
            // or NaN.
            if( Length == 0.0f ) {
                return;
            }

            // Simulate division using a reverse multliply, which is faster
            Length = 1.0f / Length;
            this.NativePoint.X = this.NativePoint.X * Length;
            this.NativePoint.Y = this.NativePoint.Y * Length;
        }

        internal double Dot(Point Vector)
        {
            return this.X * Vector.X + this.Y * Vector.Y;
        }

        internal double Cross(Point Vector)
        {
            // The sign tells which side of this vector the other one lies on, and zero means they
            // are parallel. For example, (1,0) crossed with (0,1) gives 1.
            return this.X * Vector.Y - this.Y * Vector.X;
        }

        internal Point AddPoint(Point Vector)
        { 
            return new Point(this.NativePoint.X + Vector.NativePoint.X, this.NativePoint.Y + Vector.NativePoint.Y);
        }

        internal Point SubtractPoint(Point Vector)
        { 
            return new Point(this.NativePoint.X - Vector.NativePoint.X, this.NativePoint.Y - Vector.NativePoint.Y);
        }

        internal Point MultiplyComponents(Point Vector)
        {
            return new Point(this.NativePoint.X * Vector.NativePoint.X, this.NativePoint.Y * Vector.NativePoint.Y);
        }

        internal Point ScaleBy(double p)
        {
            return new Point(this.NativePoint.X * (float)p, this.NativePoint.Y * (float)p);
        }

        internal Point DivideComponents(Point Vector)
        {
            // Float division does not throw, so a zero component yields infinity or NaN.
            return new Point(this.NativePoint.X / Vector.NativePoint.X, this.NativePoint.Y / Vector.NativePoint.Y);
        }

        internal Point DivideBy(double p)
        {
            return new Point(this.NativePoint.X / (float)p, this.NativePoint.Y / (float)p);
        }
        
        internal double DistanceSquared(Point Vector)
        {
            float x = (float) (Vector.X - this.X) * (float) (Vector.X - this.X);
            float y = (float) (Vector.Y - this.Y) * (float) (Vector.Y - this.Y);

            return x + y;
        }

        public bool IsEmpty
        {
            get
            {
                // PointF counts (0,0) as empty, so the origin reports true here.
                return this.NativePoint.IsEmpty;
            }
        }

        internal double Magnitude()
        {
            return Math.Sqrt(this.X * this.X + this.Y * this.Y);
        }

        internal double MagnitudeSquared()
        {
            return this.X * this.X + this.Y * this.Y;
        }

        public bool Equals(Point Point)
        {
            // Each axis may differ by up to this tolerance, so equality is not transitive: a can
            // equal b and b equal c while a differs from c. Colour is ignored.
            return Math.Abs(X - Point.X) <= 4.76837158203125e-07 && Math.Abs(Y - Point.Y) <= 4.76837158203125e-07;
        }

        internal Point Negated()
        {
            return new Point(-NativePoint.X, -NativePoint.Y);
        }

        internal void NegateInPlace()
        {
            this.NativePoint = new System.Drawing.PointF(-NativePoint.X, -NativePoint.Y);
        }

        /// <summary>
        /// This builds a triangle from the two vectors and finds the third side with the law of
        /// cosines. It then returns the triangle's angle at the origin, between the two vectors. For
        /// example, with (1,0) and (0,1) the third side is √2, the cosine is (1+1-2)/2 = 0, and the
        /// result is 90 degrees. Cosine ignores sign, so the sign of AngleRadians does not change the result.
        /// </summary>
        internal double AngleToDegrees(Point Vector)
        {
            double AngleRadians = this.SignedAngleRadians(this, Vector);
            double ThisMagnitudeSquared = this.MagnitudeSquared();
            double ThisMagnitude = Math.Sqrt(ThisMagnitudeSquared);
            double OtherMagnitudeSquared = Vector.MagnitudeSquared();
            double OtherMagnitude = Math.Sqrt(OtherMagnitudeSquared);

            double TwiceMagnitudeProduct = 2 * ThisMagnitude * OtherMagnitude;
            double ThirdSideSquared = ThisMagnitudeSquared + OtherMagnitudeSquared -
                TwiceMagnitudeProduct * Math.Cos(AngleRadians);

            double Cosine = Math.Max(-1, Math.Min(1, (ThisMagnitudeSquared +
                OtherMagnitudeSquared - ThirdSideSquared) / TwiceMagnitudeProduct));
            double AngleBetweenRadians = Math.Acos(Cosine);
            return AngleBetweenRadians * (180.0 / System.Math.PI);
        }

        internal double SignedAngleRadians(Point Vector1, Point Vector2)
        {
            double DotProduct = Vector1.X * Vector2.X + Vector1.Y * Vector2.Y;
            double Cosine = DotProduct / Math.Sqrt(Vector1.MagnitudeSquared() * Vector2.MagnitudeSquared());
            // Rounding can push the ratio just past ±1, and Acos would return NaN there.
            if (Cosine > 1)
            {
                Cosine = 1;
            }
            else if (Cosine < -1)
            {
                Cosine = -1;
            }
            if (Vector1.X * Vector2.Y - Vector1.Y * Vector2.X < 0)
            {
                return -Math.Acos(Cosine);
            }
            return Math.Acos(Cosine);
        }

        public override string ToString()
        {
            return this.NativePoint.ToString();
        }
        #endregion

        #region Operators

        public static explicit operator MathLibrary.Vector(Point rhs)
        {
            return rhs.ToVector();
        }

        public static Point operator +(Point lhs, Point rhs)
        {
            return lhs.AddPoint(rhs);
        }

        public static Point operator -(Point lhs, Point rhs)
        {
            return lhs.SubtractPoint(rhs);
        }

        public static bool operator ==(Point lhs, Point rhs)
        {
            // The operators use the tolerant Equals, not the exact IEquatable version.
            if (ReferenceEquals(lhs, rhs)) return true;
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null)) return false;
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Point lhs, Point rhs)
        {
            return !(lhs == rhs);
        }

        bool IEquatable<Point>.Equals(Point other)
        {
            // This is the exact comparison that generic collections use, such as List.Contains.
            // Colour is ignored here too.
            return this.NativePoint.Equals(other.NativePoint);
        }

        #endregion
    }
}
