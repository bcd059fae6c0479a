/*
 * Draws connected segments from a remembered position, with a System.Drawing.Pen holding its color
 * and width. MoveTo only updates the position, and DrawTo draws from that position to the target
 * and then moves there, so calls chain. Dispose releases the native pen, and the finalizer calls
 * Dispose if the caller never did.
 */
using System;
using System.Drawing;
using RuntimeLibrary;

namespace DrawingLibrary
{
    /// <summary>
    /// Class that manages the pen.
    /// </summary>
    [KPL.Extensibility.Extension]
    [KPL.Extensibility.NamespaceAlias("Drawing")]
    public class Pen : IDisposable, IEquatable<Pen>
    {
        internal Graphics Canvas;
        internal System.Drawing.Pen NativePen;
        internal Point Position;

        #region Constructors & Destructor
        /// <summary>
        /// Starts black, width 1, at (0,0).
        /// </summary>
        public Pen()
        {
            this.Canvas = Drawing.Surface.BuildingGraphics;
            this.Position = new Point(0, 0);
            this.NativePen = new System.Drawing.Pen(System.Drawing.Color.Black, 1);
        }

        /// <summary>
        /// The native pen created here has width 1.
        /// </summary>
        public Pen(int Color)
        {
            this.Canvas       = Drawing.Surface.BuildingGraphics;
            this.Position     = new Point(0, 0);
            this.NativePen    = new System.Drawing.Pen(Constants.Colors.MapIndexToColor(Color));
        }

        public Pen(int Color, int LineWidth)
        {
            this.Canvas       = Drawing.Surface.BuildingGraphics;
            this.Position     = new Point(0, 0);
            this.NativePen    = new System.Drawing.Pen(Constants.Colors.MapIndexToColor(Color));
            // Set through the property, which stores the value as a float width.
            this.LineWidth    = LineWidth;
        }

        internal Pen(System.Drawing.Pen Pen)
            : this()
        {
            // The wrapped pen replaces the one created by this(), and this Pen disposes it in
            // Dispose.
            this.NativePen    = Pen;
        }

        ~Pen()
        {
            // Dispose suppresses finalization, so this runs only for pens that were never
            // disposed.
            this.Dispose();
        }
        #endregion

        #region Properties
        public double LineWidth
        {
            get
            {
                return this.NativePen.Width;
            }
            set
            {
                this.NativePen.Width = (float)value;
            }
        }

        public int Color
        {
            get
            {
                // Maps the native color back to a palette index.
                return Constants.Colors.IndexOf(this.NativePen.Color);
            }
            set
            {
                this.NativePen.Color = Constants.Colors.MapIndexToColor(value);
            }
        }

        public Point Location
        {
            get
            {
                return this.Position;
            }
            set
            {
                // Stores the caller's Point object itself, so later MoveTo calls change that
                // object too.
                this.Position = value;
            }
        }
        #endregion

        #region Draw to and Move to
        /// <summary>
        /// Move the cursor to the specified X, Y location
        /// </summary>
        /// <param name="X">The X location</param>
        /// <param name="Y">The Y location</param>
        public void MoveTo(double X, double Y)
        {
            this.Position.X = X;
            this.Position.Y = Y;
        }

        /// <summary>
        /// Draw a line from the current pen location to the specified
        /// X,Y coordinates
        /// </summary>
        public void DrawTo(double X, double Y)
        {
            // Draws from the current position with the pen's own color and width; both endpoints
            // are cut to integers.
            ProgramWindow.Instance.GetDisplay().DrawLineSegment(
                    this.NativePen.Color,  // Color of pen
                    this.NativePen.Width, // Width of pen
                    (int)this.Position.X,
                    (int)this.Position.Y,
                    (int)X,
                    (int)Y );
            // Moving after drawing chains calls: from (0,0), DrawTo(10,0) then DrawTo(10,10) draws
            // two joined segments.
            this.MoveTo(X, Y);
            ProgramWindow.Instance.RefreshIfDue();
        }
        #endregion

        #region Class procedures

        /// <summary>
        /// Disposes the pen.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            if (this.NativePen != null)
            {
                this.NativePen.Dispose();
                // After this, LineWidth, Color and DrawTo fail because NativePen is null.
                this.NativePen = null;
            }
        }

        public bool Equals(Pen other)
        {
            // Width is not compared; positions use the tolerance-based Point.Equals, and colors
            // are then compared exactly.
            if (this.Position.Equals(other.Position) == false)
                return false;
            
            return this.NativePen.Color.Equals(other.NativePen.Color);
        }
        #endregion
    }
}
