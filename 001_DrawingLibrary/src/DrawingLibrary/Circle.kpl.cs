/*
 * Models a circle as a center Point and a float radius, plus color, fill and line width that only
 * Draw uses. The radius is stored both plain and squared. The Radius setter and the two-argument
 * constructor keep the two in step, and ContainsPoint uses the squared value so it needs no square
 * root. The public Equals matches circles by center and radius within a small tolerance, while the
 * interface Equals also compares the style fields exactly.
 */
using System;

namespace DrawingLibrary
{
	[global::KPL.Extensibility.Extension]
	[global::KPL.Extensibility.NamespaceAlias("Drawing")]
	public class Circle : System.IEquatable<DrawingLibrary.Circle>
	{
		internal float RadiusValue;
		
		internal float RadiusSquared;
		
		internal Point CenterPoint;
		
		internal int ColorIndex = Constants.Colors.DefaultColor;
		
		internal bool IsFilled = false;
		
		internal float LineWeight = 1.00F;

        public Point Center
        {
            get { return CenterPoint; }
            set { CenterPoint = value; }
        }
        public double Radius
        {
            get { return RadiusValue; }
            set {
                RadiusValue = (float)value;
                RadiusSquared = RadiusValue * RadiusValue;
            }
        }
		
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
		
		public bool Filled
		{
			get
			{
				return this.IsFilled;
			}
			set
			{
				this.IsFilled = value;
			}
		}
		
		public double LineWidth
		{
			get
			{
				return this.LineWeight;
			}
			set
			{
				this.LineWeight = (float) value;
			}
		}
		
		public bool Equals(Circle Circle)
		{
			// Radii that differ by less than a tiny tolerance count as equal. Color, fill and line
			// width are ignored, so list lookups that call this match circles by geometry alone.
			return CenterPoint.Equals(Circle.CenterPoint) && (Math.Abs(RadiusValue - Circle.RadiusValue) < 4.7683716e-07f);
		}
		
		public void Draw()
		{
			// A NaN radius or any radius below 1 draws nothing.
			if (float.IsNaN(RadiusValue) || RadiusValue < 1) {
				return;
			}

			// The cast binds before the multiply, so a radius of 2.7 gives a width and height of
			// 4.
			Drawing.Surface.DrawEllipseShape(Constants.Colors.MapIndexToColor(ColorIndex), LineWeight, (int)CenterPoint.X, (int)CenterPoint.Y, (int)RadiusValue * 2, (int)RadiusValue * 2, this.IsFilled);
			RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
		}
		
		public Rectangle GetBounds()
		{
			float x = (float)CenterPoint.X;
			float y = (float)CenterPoint.Y;
			// Center (10, 10) with radius 3 gives a box at (7, 7) sized 6 by 6.
			return new Rectangle(x - RadiusValue, y - RadiusValue, RadiusValue * 2, RadiusValue * 2);
		}
		
		public bool Intersects(Circle Circle)
		{
			double distance = Center.GetDistance(Circle.Center);

			double sumOfRadiuses = Radius + Circle.Radius;
			// Touching circles, where the distance equals the sum of the radii, count as
			// intersecting.
			return distance <= sumOfRadiuses;
		}

		public bool ContainsCircle(Circle Circle)
		{
			double distance = Center.GetDistance(Circle.Center);
			// If the other circle is larger, the right side is negative and the result is false.
			return distance <= Radius - Circle.Radius;
		}

		public bool ContainsPoint(Point Point)
		{
			return (Point - this.CenterPoint).MagnitudeSquared() <= RadiusSquared;
		}
		
		public bool ContainsRectangle(Rectangle Rectangle)
		{
			// Only the top-left and bottom-right corners are tested.
			return ContainsPoint(Rectangle.GetTopLeft()) && ContainsPoint(Rectangle.GetBottomRight());
		}
		
		public bool ContainsLine(Line Line)
		{
			return ContainsPoint(Line.StartPoint) && ContainsPoint(Line.EndPoint);
		}
		
		public override string ToString()
		{
			return string.Format("Circle( {0}, {1} )", CenterPoint, RadiusValue);
		}
		
		public Circle()
		{
			this.RadiusValue = 0;
			this.CenterPoint = new Point(0f, 0f);
		}
		
		public Circle(Point Center, double Radius)
		{
			this.RadiusValue = (float) Radius;
			this.RadiusSquared = this.RadiusValue * this.RadiusValue;
			this.CenterPoint = Center.Clone();
		}

		bool System.IEquatable<DrawingLibrary.Circle>.Equals(DrawingLibrary.Circle other)
		{
			return (this.CenterPoint.Equals(other.CenterPoint) && (this.RadiusValue == other.RadiusValue) && (this.ColorIndex == other.ColorIndex) && (this.IsFilled == other.IsFilled) && (this.LineWeight == other.LineWeight));
		}

		public Circle Clone()
		{
			// Copies center and radius only, so color, fill and line width start at their
			// defaults.
			return new Circle(CenterPoint.Clone(), RadiusValue);
		}
	}
}
