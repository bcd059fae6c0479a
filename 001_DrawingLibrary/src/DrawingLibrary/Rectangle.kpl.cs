/*
 * Wraps a RectangleF together with a color, fill flag and line width that only Draw uses.
 * Coordinates are floats, but Location, ContainsPoint and ToSystemRectangle truncate them to whole
 * numbers. Right and Bottom report the last covered unit, while GetBottomRight reports the far
 * edge. The public Equals compares geometry within a tolerance; the interface Equals also compares
 * style exactly.
 */
using System;

using d = System.Drawing;

namespace DrawingLibrary
{
	[global::KPL.Extensibility.NamespaceAlias("Drawing")]
	[global::KPL.Extensibility.Extension]
	public class Rectangle : System.IEquatable<DrawingLibrary.Rectangle>
	{
		internal d::RectangleF Box;
		
		internal int ColorIndex = Constants.Colors.DefaultColor;
		
		internal bool IsFilled = false;
		
		internal float LineWeight = 1.00F;
		
		public double X
		{
			get
			{
				return Box.X;
			}
			set
			{
				Box.X = (float) value;
			}
		}
		
		public double Y
		{
			get
			{
				return Box.Y;
			}
			set
			{
				Box.Y = (float) value;
			}
		}
		
		public double Width
		{
			get
			{
				return Box.Width;
			}
			set
			{
				// Zero is allowed; only negative sizes throw.
				if (value < 0) {
					throw new System.Exception("Width must be a positive number");
				}
				Box.Width = (float) value;
			}
		}
		
		public double Height
		{
			get
			{
				return Box.Height;
			}
			set
			{
				if (value < 0) {
					throw new System.Exception("Height must be a positive number");
				}
				Box.Height = (float) value;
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
				// Zero and negative widths both throw.
				if (value <= 0) {
					throw new System.Exception("LineWidth must be greater than zero");
				}
				this.LineWeight = (float) value;
			}
		}
		
		public bool IsEmpty
		{
			get
			{
				// Both sides must be effectively zero, so a 0 by 5 rectangle is not empty here.
				// RectangleF.IsEmpty, by contrast, needs only one side.
				return (Width <= double.Epsilon) && (Height <= double.Epsilon);
			}
		}
		
		public Point Location
		{
			get
			{
				return new Point(Box.Location);
			}
			set
			{
				// Truncates toward zero: (3.7, -2.5) stores (3, -2).
				Box.Location = new System.Drawing.PointF((int)value.GetNativePoint().X, (int)value.GetNativePoint().Y);
			}
		}
		
		public double Left
		{
			get
			{
				return X;
			}
		}

		public double Top
		{
			get
			{
				return Y;
			}
		}

		public double Right
		{
			get
			{
				if (Width == 0) {
					return X;
				}
				// Last covered unit: X 10 with Width 5 gives 14, and a zero width gives X itself.
				return X + Width - 1;
			}
		}

		public double Bottom
		{
			get
			{
				if (Height == 0) {
					return Y;
				}
				return Y + Height - 1;
			}
		}

		public Point Min
		{
			get
			{
				return Location;
			}
			set
			{
				Location = value;
			}
		}

		public Point Max
		{
			get
			{
				return new Point(Right, Bottom);
			}
			set
			{
				// The sizes become the plain difference from the origin. The Width and Height
				// setters throw if the point lies left of or above it.
				Width = value.X - X;
				Height = value.Y - Y;
			}
		}

		public bool ContainsRectangle(Rectangle Rectangle)
		{
			return Box.Contains(Rectangle.GetBox());
		}
		
		public bool ContainsPoint(Point Test)
		{
			// Point coordinates are truncated first. RectangleF.Contains includes the left and top
			// edges but excludes the right and bottom.
			return Box.Contains(new System.Drawing.PointF((int)Test.X, (int)Test.Y));
		}
		
		public void Inflate(double Width, double Height)
		{
			// Each side moves outward by the given amount, so (10, 10, 5, 5) inflated by (1, 2)
			// becomes (9, 8, 7, 9).
			Box.Inflate((float) Width, (float) Height);
		}
		
		public bool IntersectsRectangle(Rectangle Rectangle)
		{
			d::RectangleF result = System.Drawing.RectangleF.Intersect(Box, Rectangle.Box);
			// An intersection with zero width or height counts as none, so rectangles that only
			// share an edge do not intersect.
			if (result.IsEmpty) {
				return false;
			}

			return true;
		}
		
		public Rectangle Intersection(Rectangle Rectangle)
		{
			d::RectangleF result = System.Drawing.RectangleF.Intersect(Box, Rectangle.Box);

			// The result has the default color, fill and line width, not those of either operand.
			// Union below works the same way.
			Rectangle local_rectangle = new Rectangle();
			local_rectangle.SetBox(result);

			return local_rectangle;
		}
		
		public Rectangle Union(Rectangle Rectangle)
		{
			System.Drawing.RectangleF result = System.Drawing.RectangleF.Union(Box, Rectangle.Box);

			Rectangle local_rectangle = new Rectangle();
			local_rectangle.SetBox(result);

			return local_rectangle;
		}
		
		public void Offset(double X, double Y)
		{
			Box.Offset((float) X, (float) Y);
		}
		
		public void Draw()
		{
			Drawing.Surface.DrawRectangleShape(Constants.Colors.MapIndexToColor(ColorIndex), LineWeight, ToSystemRectangle(), IsFilled);
			RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
		}

		public bool Equals(Rectangle Rectangle)
		{
			// necessary because of floating-point errors
			if ((Math.Abs(X - Rectangle.X) < 0.000000476837158203125)
				&& (Math.Abs(Y - Rectangle.Y) < 0.000000476837158203125)
				&& (Math.Abs(Width - Rectangle.Width) < 0.000000476837158203125)
				&& (Math.Abs(Height - Rectangle.Height) < 0.000000476837158203125)) {
				return true;				
			}
			return false;
		}
		
		public Point GetCenter()
		{
			// Right minus half the width equals X plus half the width, so (10, 20, 6, 4) gives
			// (13, 22).
			float x = Box.Right - (Box.Width/2);
			float y = Box.Bottom - (Box.Height/2);
			return new Point(x, y);
		}

		public Rectangle()
		{
			Box = new System.Drawing.RectangleF();
		}
		
		public Rectangle(double X, double Y, double Width, double Height)
		{
			this.Box = new System.Drawing.RectangleF((float)X, (float)Y, (float)Width, (float)Height );
		}
		
		internal System.Drawing.RectangleF GetBox()
		{
			return this.Box;
		}
		
		internal void SetBox(System.Drawing.RectangleF rectangle)
		{
			this.Box = rectangle;
		}
		
		internal Rectangle(System.Drawing.RectangleF Rectangle)
		{
			Box = Rectangle;
		}
		
		internal Rectangle(float X, float Y, float Width, float Height)
		{
			Box = new System.Drawing.RectangleF(X, Y, Width, Height);
		}

		internal Point GetTopLeft()
		{
			return new Point(Box.Left, Box.Top);
		}

		internal Point GetBottomRight()
		{
			// Far edges X + Width and Y + Height, which for a whole-number size lie one beyond
			// Right and Bottom.
			return new Point(Box.Right, Box.Bottom);
		}

		public override string ToString()
		{
			return Box.ToString();
		}

		internal System.Drawing.Rectangle ToSystemRectangle()
		{
			System.Drawing.RectangleF drawingRectangle = this.GetBox();
			// Each component is truncated on its own: (1.9, 2.9, 3.9, 4.9) becomes (1, 2, 3, 4).
			return new System.Drawing.Rectangle((int)drawingRectangle.X, (int)this.GetBox().Y, 
											    (int)this.GetBox().Width, (int)this.GetBox().Height);
		}

		bool System.IEquatable<DrawingLibrary.Rectangle>.Equals(DrawingLibrary.Rectangle other)
		{
			return (this.Box.Equals(other.Box) && (this.ColorIndex == other.ColorIndex) && (this.LineWeight == other.LineWeight) && (this.IsFilled == other.IsFilled));
		}

		public Rectangle Clone()
		{
			// Only the box is copied, so color, fill and line width start at their defaults.
			return new Rectangle(Box);
		}
	}
}
