using System.Drawing;
using System;
using RuntimeLibrary;

namespace DrawingLibrary
{
    /// <summary>
    /// Class that manages the draw line.
    /// </summary>
    /// <remarks>
    /// The Line class is a 2-dimensional object that is used for as a line segment between
    /// two Class Points.
    /// 
    /// Constructing a Line can be accomplished by either directly constructing one by:
    /// <code language="KPL">
    ///DECLARE Line AS Drawing.Line
    ///
    ///Line = NEW Drawing.Line()
    /// - or -
    ///Line = NEW Drawing.Line(Start, End)
    /// - or -
    ///Line = NEW Drawing.Line(X1, Y1, X2, Y2)
    /// - or -
    ///Line = Drawing.CreateLine(Start, End)
    ///</code>
    /// </remarks>
    [KPL.Extensibility.Extension]
    [KPL.Extensibility.NamespaceAlias("Drawing")]
    public class Line : IEquatable<Line>
    {
        /// <summary>
        /// Start and End are held as objects, so a point stored through the property setters stays
        /// shared with the caller.
        /// </summary>
        internal Point Start;
        internal Point End;
        internal int ColorIndex;
        internal float Thickness = 1;

        #region Constructors

        public Line()
        {
            this.Start = new Point();
            this.End   = new Point();
            ColorIndex = Constants.Colors.DefaultColor;
        }

        public Line(Point Start, Point End)
        {
            this.Start = Start.Clone();
            this.End   = End.Clone();
            ColorIndex = Constants.Colors.DefaultColor;
        }

        public Line(double X1, double Y1, double X2, double Y2)
        {
            this.Start = new Point(X1, Y1);
            this.End   = new Point(X2, Y2);
            ColorIndex = Constants.Colors.DefaultColor;
        }

        internal Line( PointF start, PointF end )
        {
            // Each coordinate truncates to a whole number, so (2.7, -1.5) becomes (2, -1).
            this.Start = new Point((float)(int)start.X, (float)(int)start.Y);
            this.End = new Point((float)(int)end.X, (float)(int)end.Y);
            ColorIndex = Constants.Colors.DefaultColor;
        }
        #endregion

        /// <summary>
        /// Property for getting and setting the starting Point of the line.
        /// </summary>
        public Point StartPoint
        {
            get
            {
                return this.Start;
            }
            set
            {
                // This stores the caller's point, so later changes to that point move this line.
                this.Start = value;
            }
        }

        /// <summary>
        /// Property for getting and setting the End of the line.
        /// </summary>
        public Point EndPoint
        {
            get
            {
                return this.End;
            }
            set
            {
                this.End = value;
            }
        }

        /// <summary>
        /// Property for getting and setting the color of the line.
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
        /// Property for getting and setting the line width of the line.
        /// </summary>
        public double LineWidth
        {
            get
            {
                return this.Thickness;
            }
            set
            {
                this.Thickness = (float)value;
            }
        }

        /// <summary>
        /// Swaps the start and end points of the line.
        /// </summary>
        public void SwapPoints()
        {
            Point temp = this.End;
            this.End = this.Start;
            this.Start = temp;
        }

        /// <summary>
        /// Check to see if two lines intersect each other.
        /// </summary>
        /// <param name="Test">The line that will be tested for intersection coordinats with this one.</param>
        /// <returns>True if they intersect; False if not.</returns>
        public bool IntersectsLine(Line Test)
        {
            // A cheap check on the whole-pixel bounding boxes comes first. Segments whose boxes do
            // not overlap cannot cross.
            if (!this.ToNativeBounds().IntersectsWith(Test.ToNativeBounds()))
            {
                return false;
            }
            PointF A = this.Start.GetNativePoint();
            PointF B = this.End.GetNativePoint();

            PointF C = Test.Start.GetNativePoint();
            PointF D = Test.End.GetNativePoint();

            // E is a normal to AB and F = E·A, so E·P − F is zero on line AB and its sign gives
            // P's side. For example, with A=(0,0) and B=(2,0), E=(0,−2) and F=0, and the point
            // (1,1) gives −2.
            PointF E = new PointF((B.Y - A.Y), (A.X - B.X));
            double F = A.X * E.X + A.Y * E.Y;

            PointF G = new PointF((D.Y - C.Y), (C.X - D.X));
            double H = C.X * G.X + C.Y * G.Y;

            double I = A.X * G.X + A.Y * G.Y - H;
            double J = B.X * G.X + B.Y * G.Y - H;

            double K = C.X * E.X + C.Y * E.Y - F;
            double L = D.X * E.X + D.Y * E.Y - F;

            I = Math.Sign(I);
            J = Math.Sign(J);
            K = Math.Sign(K);
            L = Math.Sign(L);

            // If both endpoints lie strictly on the same side of the other line, the segments
            // cannot meet.
            if ((I == J) && (I != 0 || J != 0))
            {
                return false;
            }

            if ((K == L) && (K != 0 || L != 0))
            {
                return false;
            }

            // If all four values are zero, the segments are collinear, and they meet only if their
            // ranges on one axis overlap.
            if (I == 0 && J == 0 && K == 0 && L == 0)
            {
                // A shared X means the common line is vertical, so only the Y ranges separate the
                // segments.
                if (C.X == A.X)
                {
                    // After ordering, A and C are the low ends. The segments overlap if either low
                    // end lies within the other segment.
                    OrderByY(ref A, ref B);
                    OrderByY(ref C, ref D);
                    if (C.Y >= A.Y && C.Y <= B.Y)
                    {
                        return true;
                    }
                    else if (A.Y >= C.Y && A.Y <= D.Y)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    OrderByX(ref A, ref B);
                    OrderByX(ref C, ref D);
                    if (C.X >= A.X && C.X <= B.X)
                    {
                        return true;
                    }
                    else if (A.X >= C.X && A.X <= D.X)
                    {
                        return true;
                    }
                    return false;
                }
            }

            // Each segment straddles or touches the other's line here, so touching at an endpoint
            // counts as an intersection.
            return true;
        }

        /// <summary>
        /// Returns the length of the line.
        /// </summary>
        public double Length()
        {
            return StartPoint.GetDistance(EndPoint);
        }

        /// <summary>
        /// Draws the line on the screen.
        /// </summary>
        public void Draw()
        {
            Drawing.Surface.DrawLineSegment(
                    Constants.Colors.MapIndexToColor(this.ColorIndex), // Color of pen
                    this.Thickness, // Width of pen
                    (int)this.Start.X,
                    (int)this.Start.Y,
                    (int)this.End.X,
                    (int)this.End.Y );
            ProgramWindow.Instance.RefreshIfDue();
        }

        public bool Equals(Line Line)
        {
            // Direction is ignored, and colour and thickness are not compared.
            if (this.Start.Equals(Line.Start) && this.End.Equals(Line.End))
                return true;
            if (this.Start.Equals(Line.End) && this.End.Equals(Line.Start))
                return true;
            return false;
        }

        public Rectangle GetBounds()
        {
            float X = (float)Math.Min(this.Start.X, this.End.X);
            float Y = (float)Math.Min(this.Start.Y, this.End.Y);
            // The +1 gives an axis-aligned line a width or height of 1. For example, (2,5)-(6,5)
            // gives width 5 and height 1.
            float Width = ((float)Math.Max(this.Start.X, this.End.X) - X) + 1;
            float Height = ((float)Math.Max(this.Start.Y, this.End.Y) - Y) + 1;
            return new Rectangle(new System.Drawing.RectangleF(X, Y, Width, Height));
        }

        internal System.Drawing.Rectangle ToNativeBounds()
        {
            // The casts truncate toward zero before the min and max are used.
            int X = (int)Math.Min(this.Start.X, this.End.X);
            int Y = (int)Math.Min(this.Start.Y, this.End.Y);
            int Width = ((int)Math.Max(this.Start.X, this.End.X) - X) + 1;
            int Height = ((int)Math.Max(this.Start.Y, this.End.Y) - Y) + 1;
            return new System.Drawing.Rectangle(X, Y, Width, Height);
        }

        internal void OrderByY(ref PointF point1, ref PointF point2)
        {
            if (point1.Y > point2.Y)
            {
                PointF swap = point2;
                point2 = point1;
                point1 = swap;
            }
        }

        internal void OrderByX(ref PointF point1, ref PointF point2)
        {
            if (point1.X > point2.X)
            {
                PointF swap = point2;
                point2 = point1;
                point1 = swap;
            }
        }

        public override string ToString()
        {
            return string.Format("[{0} to {1}]", this.Start, this.End);
        }

        bool IEquatable<Line>.Equals(Line other)
        {
            // This is the comparison List.Contains uses. It checks the start and end points,
            // thickness and colour.
            return this.Start.Equals(other.Start) &&
                this.End.Equals(other.End) &&
                this.Thickness == other.Thickness &&
                this.ColorIndex == other.ColorIndex;
        }

        /// <summary>
        /// Clones the line.
        /// </summary>
        /// <returns>Line</returns>
        public Line Clone()
        {
            // The constructor clones both points, and colour and thickness take their defaults.
            return new Line(this.Start, this.End);
        }
    }
}
