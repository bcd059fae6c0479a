/*
 * Exposes static drawing calls that route to one shared display surface. The static constructor
 * takes that surface and its graphics context from the program window once, and every member then
 * works through them. Most calls either hand their arguments to ProgramWindow.Instance or to
 * Surface; the internal control-painting methods instead paint with ControlPaint onto
 * GraphicsContext and then invalidate the painted area. Fractional coordinates are cut to whole
 * pixels by int casts, so 3.9 becomes 3 and -0.5 becomes 0.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using KPL;
using KPL.Extensibility;
using DrawingLibrary;
using RuntimeLibrary;
using MathLibrary;

namespace DrawingLibrary
{
    [Extension( true )]
    [NamespaceAlias( "Drawing" )]
    public class Drawing
    {
        /// <summary>
        /// Set once by the static constructor and shared by every member here; the Pen constructors
        /// reach it as Drawing.Surface too.
        /// </summary>
        internal static GraphicsPanel Surface;
        /// <summary>
        /// ControlPaint draws through this context, so the host is told of each change with
        /// InvalidateDeviceRegion.
        /// </summary>
        internal static System.Drawing.Graphics GraphicsContext;

        [MemberVisibility(MemberScope.Advanced)]
        public static bool SmoothingEnabled
        {
            get
            {
                // Reads and writes the surface flag directly, with no refresh.
                return Surface.HighQualityRendering;
            }
            set
            {
                Surface.HighQualityRendering = value;
            }
        }

        /// <summary>
        /// Runs before the first use of any static member, so ProgramWindow.Instance must already
        /// exist; if this constructor throws, every later use of the class fails with a
        /// TypeInitializationException.
        /// </summary>
        static Drawing()
        {
            Surface = ProgramWindow.Instance.GetDisplay();
            GraphicsContext = Surface.BuildingGraphics;
        }

        /// <summary>
        /// State is cast straight to ButtonState with no range check.
        /// </summary>
        internal static void DrawButton(Rectangle Rectangle, int State)
        {
            // Convert KPL coordinates to System.Drawing coordinates
            System.Drawing.Rectangle Area = Rectangle.ToSystemRectangle();
            
            // Draw the push button
            ControlPaint.DrawButton(GraphicsContext, Area, (ButtonState)State);

            // Notify the host that our device context has changed so it
            // knows what to copy to the display
            ProgramWindow.Instance.InvalidateDeviceRegion(Area);
        }

        internal static void DrawCheckBox(Rectangle Rectangle, int State)
        {
            // Convert KPL coordinates to System.Drawing coordinates
            System.Drawing.Rectangle Area = Rectangle.ToSystemRectangle();
            
            // Draw the check box
            ControlPaint.DrawCheckBox(GraphicsContext, Area, (ButtonState)State);

            // Notify the host that our device context has changed so it
            // knows what to copy to the display
            ProgramWindow.Instance.InvalidateDeviceRegion(Area);
        }

        internal static void DrawRadioButton(Rectangle Rectangle, int State)
        {
            // Convert KPL coordinates to System.Drawing coordinates
            System.Drawing.Rectangle Area = Rectangle.ToSystemRectangle();
            
            // Draw the radio button
            ControlPaint.DrawRadioButton(GraphicsContext, Area, (ButtonState)State);

            // Notify the host that our device context has changed so it
            // knows what to copy to the display
            ProgramWindow.Instance.InvalidateDeviceRegion(Area);
        }

        internal static void DrawBorderWithColor(Rectangle Rectangle, int Color, int Style)
        {
            // Convert KPL coordinates to System.Drawing coordinates
            System.Drawing.Rectangle Area = Rectangle.ToSystemRectangle();
            // Maps the palette index to a color before painting; Style is cast to
            // ButtonBorderStyle unchecked.
            System.Drawing.Color TheColor = Constants.Colors.MapIndexToColor(Color);
            
            // Draw the 2-D border
            ControlPaint.DrawBorder(GraphicsContext, Area, TheColor, (ButtonBorderStyle)Style);

            // Notify the host that our device context has changed so it
            // knows what to copy to the display
            ProgramWindow.Instance.InvalidateDeviceRegion(Area);
        }

        internal static void DrawBorder3D(Rectangle Rectangle, int Style)
        {
            // Convert KPL coordinates to System.Drawing coordinates
            System.Drawing.Rectangle Area = Rectangle.ToSystemRectangle();
            
            // Draw the 3-D border
            ControlPaint.DrawBorder3D(GraphicsContext, Area, (Border3DStyle)Style);

            // Notify the host that our device context has changed so it
            // knows what to copy to the display
            ProgramWindow.Instance.InvalidateDeviceRegion(Area);
        }

        #region Shape constucting
        /// <summary>
        /// NaN becomes 0, but infinities pass through unchanged; the float narrowing drops
        /// precision, so CreatePoint(NaN, 2.5) yields (0, 2.5).
        /// </summary>
        public static Point CreatePoint(double X, double Y)
        {
            if (Double.IsNaN(X)) X = 0;
            if (Double.IsNaN(Y)) Y = 0;
            
            return new Point(new System.Drawing.PointF((float)X, (float)Y));
        }

        public static Line CreateLine(Point Start, Point End)
        {
            return new Line(Start, End);
        }

        public static Rectangle CreateRectangle(double X, double Y, double Width, double Height)
        {
            // Only negative sizes throw; a width or height of 0 is accepted.
            if (Width < 0) throw new Exception("Width must be a positive number");
            if (Height < 0) throw new Exception("Height must be a positive number");
            return new Rectangle((float)X, (float)Y, (float)Width, (float)Height);
        }

        public static Circle CreateCircle(Point Center, double Radius)
        {
            Circle tempCircle = new Circle();
            tempCircle.Center = Center;
            tempCircle.Radius = Radius;
            return tempCircle;
        }
        #endregion
        /// <summary>
        /// Chooses between the surface's PenDown and PenUp.
        /// </summary>
        public static void Pen(bool IsPenDown)
        {
            if (IsPenDown)
            {
                Surface.PenDown();
            }
            else
            {
                Surface.PenUp();
            }
        }

        /// <summary>
        /// Takes a palette index; ClearRGB below takes raw channel values instead.
        /// </summary>
        public static void ClearBackground(int Color)
        {
            ProgramWindow.Instance.Clear(Color);
        }

        [Obsolete("This method is obsolete and marked for deletion.  Use Clear( Integer ) instead")]
        public static void ClearRGB(int R, int G, int B)
        {
            ProgramWindow.Instance.ClearRGB(R, G, B);
        }

        /// <summary>
        /// This method and the ones below it up to Rectangle pass their arguments unchanged to the
        /// program window, with no refresh call here.
        /// </summary>
        public static void CopyRectangle(int SourceX, int SourceY, int Width, int Height, int TargetX, int TargetY)
        {
            ProgramWindow.Instance.CopyRect(SourceX, SourceY, Width, Height, TargetX, TargetY);
        }

        public static void ScrollBackground(int X, int Y, int Width, int Height, int ScrollX, int ScrollY)
        {
            ProgramWindow.Instance.ScrollBackground(X, Y, Width, Height, ScrollX, ScrollY);
        }

        public static void TileBitmap(string Filename, int X, int Y, int Width, int Height, int SourceX, int SourceY)
        {
            ProgramWindow.Instance.TileBitmap(Filename, X, Y, Width, Height, SourceX, SourceY);
        }

        public static void ClearRectangle(int x, int y, int width, int height, int color)
        {
            ProgramWindow.Instance.ClearRect(x, y, width, height, color);
        }

        public static void ClearRectangleRGB(int x, int y, int width, int height, int Red, int Green, int Blue)
        {
            ProgramWindow.Instance.ClearRectRGB(x, y, width, height, Red, Green, Blue);
        }

        public static void SetFont(string FontName, int Size, bool Bold, bool Italic, bool Underline)
        {
            ProgramWindow.Instance.SetFont(FontName, Size, Bold, Italic, Underline);
        }

        public static void Print(string Text)
        {
            ProgramWindow.Instance.Print(Text);
        }

        public static void PrintInRectangle(string Text, int X, int Y, int Width, int Height)
        {
            ProgramWindow.Instance.PrintInRect(Text, X, Y, Width, Height);
        }

        public static void PrintLine(string Text)
        {
            ProgramWindow.Instance.PrintLine(Text);
        }

        public static void Rectangle(int Width, int Height, bool Filled)
        {
            ProgramWindow.Instance.Rectangle(Width, Height, Filled);
        }

        [Obsolete("This method is obsolete and marked for deletion.  Use Color( Integer ) instead")]
        public static void ColorRGB(int Red, int Green, int Blue)
        {
            // Each channel is clamped to 0..255, so ColorRGB(300, -5, 128) gives (255, 0, 128);
            // the three-argument FromArgb makes the color fully opaque.
            System.Drawing.Color ARGB = System.Drawing.Color.FromArgb(System.Math.Max(0, System.Math.Min(Red, 255)), System.Math.Max(0, System.Math.Min(Green, 255)), System.Math.Max(0, System.Math.Min(Blue, 255)));
            Surface.SetPenColor(ARGB);
        }

        public static void PutPixel(double X, double Y)
        {
            Surface.DrawPixel((int)X, (int)Y);
            // Pixel, line, move and shape calls end with RefreshIfDue; Color, PenWidth, Pen and
            // DrawPolygon do not.
            ProgramWindow.Instance.RefreshIfDue();
        }

        public static void DrawPoint(double X, double Y, int Color)
        {
            // Writes the given color without changing the pen color, unlike PutPixel.
            Surface.SetPixel((int) X, (int) Y, Constants.Colors.MapIndexToColor( Color ));
            ProgramWindow.Instance.RefreshIfDue();
        }
        public static int GetPixelColor(double X, double Y)
        {
            // Passes the doubles through uncast and maps the color back to a palette index.
            System.Drawing.Color color = Surface.GetPixel(X, Y);
            return Constants.Colors.IndexOf(color);
        }

        public static void DrawLine(double StartX, double StartY, double EndX, double EndY)
        {
            // Each endpoint is truncated separately, so (1.7, 2.2)-(5.9, 8.1) draws (1, 2)-(5, 8).
            Surface.SetPenLine((int)StartX, (int)StartY, (int)EndX, (int)EndY);
            ProgramWindow.Instance.RefreshIfDue();
        }

        public static void MoveBy(double x, double y)
        {
            Surface.MovePenBy((int)x, (int)y);
            ProgramWindow.Instance.RefreshIfDue();
        }

        public static void MoveTo(double x, double y)
        {
            // Goes to the surface's LineTo with the target coordinates.
            Surface.LineTo((int)x, (int)y);
            ProgramWindow.Instance.RefreshIfDue();
        }

        public static void Color(int Color)
        {
            // Any exception from mapping or setting the color is swallowed; if the mapping throws,
            // SetPenColor is never reached and the old pen color stays.
            try
            {
                Surface.SetPenColor(Constants.Colors.MapIndexToColor(Color));
            }
            catch (Exception)
            {
            }
        }

        public static void Circle(double Size, bool Filled)
        {
            // Uses Size as both width and height; because Ellipse already calls RefreshIfDue, a
            // circle triggers it twice.
            Ellipse( Size, Size, Filled);
            ProgramWindow.Instance.RefreshIfDue();
        }

        public static void Ellipse(double Width, double Height, bool Filled)
        {
            Surface.DrawEllipseAtPen((int) Width, (int) Height, Filled);
            ProgramWindow.Instance.RefreshIfDue();
        }

        public static void PenWidth(double PenWidth)
        {
            // Truncated, so 2.7 gives a width of 2.
            Surface.SetPenWidth((int)PenWidth);
        }

        public static void DrawPolygon(PointList Points, bool Filled)
        {
            // ToNativePoints copies the points into an array in list order.
            Surface.DrawPolygonShape(Points.ToNativePoints(), Filled);
        }
    }
}
