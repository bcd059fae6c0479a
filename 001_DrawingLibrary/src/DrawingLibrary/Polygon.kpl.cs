/*
 * Holds a polygon's raw vertices and derives drawable geometry from them. Recompute normalizes the
 * vertices to their bounding box and builds a matrix from scale, rotation, offset and any parent's
 * matrix. It then stores the transformed points, their bounds, a GraphicsPath outline and the edge
 * segments. Members that need this geometry call Recompute first when IsDirty is set; Refresh
 * invalidates the current bounds on the program window and leaves IsDirty set, so each setter
 * forces a fresh computation on next use. Children listen to the parent's Changed event, which
 * Recompute raises. Non-floating polygons paint in Draw, floating ones through IRenderable.Render.
 */
using System;

namespace DrawingLibrary
{
    [global::KPL.Extensibility.NamespaceAlias("Drawing")]
	[global::KPL.Extensibility.Extension]
	public class Polygon : IRenderable, System.IDisposable
	{
		// How much to scale the X of the polygon
		internal float ScaleXFactor = 1.00F;
		
		// How much to scale the Y of the polygon
		internal float ScaleYFactor = 1.00F;
		
		// Whether or not the polygon should be drawn
		internal bool IsVisible = true;
		
		/// <summary>
		/// Pen width used by Draw for outlines.
		/// </summary>
		internal float LineWeight = 1.00F;
		
		/// <summary>
		/// True while this polygon is registered in GraphicsPanel.Renderables. Draw skips painting
		/// it in that state.
		/// </summary>
		internal bool FloatingState = false;
		
		/// <summary>
		/// Offset that Recompute applies as a translation; it is read and written through X and Y.
		/// </summary>
		internal float OffsetX = 1.00F;
		
		internal float OffsetY = 1.00F;

		// Whenever a point is added to the polygon, IsDirty will be set to true; the next time something wants to intersect this polygon, it will be 
		// recalculated
		internal bool IsDirty = true;
		
		/// <summary>
		/// Raised at the end of each Recompute that has vertices. ApplyParent attaches a child's
		/// OnParentChanged to it.
		/// </summary>
		internal event System.EventHandler Changed;

		/// <summary>
		/// Bounds of the transformed points, with position and size truncated to integers. It stays
		/// empty until the first Recompute that has vertices, and Refresh and AddPoint only touch
		/// the window once it is non-empty.
		/// </summary>
		internal System.Drawing.RectangleF BoundsRect = default(System.Drawing.RectangleF);
		
		// Whether or not the polygon is filled
		internal bool IsFilled = false;
		
		internal int ColorIndex = Constants.Colors.DefaultColor;
		
		/// <summary>
		/// Angle in degrees, passed to Matrix.RotateAt.
		/// </summary>
		internal float RotationAngle;
		
		/// <summary>
		/// Pivot in normalized coordinates, that is, relative to the top-left of the vertex bounds
		/// before scale and offset are applied.
		/// </summary>
		internal System.Drawing.PointF RotationAnchor;
		
		/// <summary>
		/// Untransformed vertices as they were added by AddPoint.
		/// </summary>
		internal System.Collections.Generic.List<System.Drawing.PointF> Vertices = new System.Collections.Generic.List<System.Drawing.PointF>();

		/// <summary>
		/// Vertices after normalization and the transform. Null until the first Recompute that has
		/// vertices.
		/// </summary>
		internal System.Drawing.PointF[] Points;

		/// <summary>
		/// Closed chain of edges over Points, rebuilt by each Recompute.
		/// </summary>
		internal System.Collections.Generic.List<Line> Segments;
		
		internal System.Drawing.Drawing2D.Matrix Transform;
		
		// Keeps track of the parent polygon
		internal Polygon ParentPolygon;
		
		/// <summary>
		/// Cleared by every Recompute and filled again by GetBoundingCircle.
		/// </summary>
		internal Circle BoundingCircleCache;
		
		internal bool HasRotationAnchor = false;
		
		// Cached graphics path
		internal System.Drawing.Drawing2D.GraphicsPath Outline;

		public PointList CreatePointList()
		{
			if (IsDirty) {
				Recompute();
			}
			// Wraps the transformed points, not the raw vertices.
			return new PointList(Points);
		}
		
		void System.IDisposable.Dispose()
		{
			GC.SuppressFinalize(this);
			if (Vertices != null) {
				Vertices.Clear();
				Vertices = null;
			}
			
			if (Segments != null) {
				Segments.Clear();
				Segments = null;
			}
			
			if (Points != null) {
				Points = null;
			}
			
			if (Transform != null) {
				Transform = null;
			}
			
			if (ParentPolygon != null) {
				// Removing the handler stops the parent from calling back into this disposed
				// polygon.
				ParentPolygon.Changed -= new System.EventHandler(this.OnParentChanged);
				ParentPolygon = null;
			}
			
			if (Outline != null) {
				Outline.Dispose();
				Outline = null;
			}
		}
		
		~Polygon()
		{
			Segments = null;
			Vertices = null;
			Outline = null;
			ParentPolygon = null;
			Transform = null;
			BoundingCircleCache = null;
			Points = null;
		}

		public bool Visible
		{
			get
			{
				return IsVisible;
			}
			set
			{
				IsVisible = value;
				Refresh();
			}
		}

		public float LineWidth
		{
			get
			{
				return LineWeight;
			}
			set
			{
				LineWeight = value;
			}
		}

		public bool IsFloating
		{
			get
			{
				return FloatingState;
			}
			set
			{
				// Turning floating off removes the polygon from the panel. Turning it on adds it
				// only when it is absent, so repeated sets do not list it twice.
				if (!value) {
					global::GraphicsPanel.Renderables.Remove(this);
				} else if (!global::GraphicsPanel.Renderables.Contains(this)) {
					global::GraphicsPanel.Renderables.Add(this);
				}
				FloatingState = value;
				Refresh();
			}
		}
		
		internal System.Collections.Generic.List<Line> BuildSegments()
		{
			System.Collections.Generic.List<Line> local_list = new System.Collections.Generic.List<Line>();

			System.Drawing.PointF last_point = default(System.Drawing.PointF);

			// For points A, B and C this yields edges B–A, C–B and then the closing edge C–A. A
			// single point yields one zero-length edge. Recompute calls this only after Points has
			// at least one entry, which Points[0] needs.
			for (int i = 0; i <= Points.Length - 1; i++) {
				if (i == 0) {
					last_point = Points[i];
					continue;
				}

				local_list.Add(new Line(Points[i], last_point));
				last_point = Points[i];
			}

			local_list.Add(new Line(last_point, Points[0]));

			return local_list;
		}
		
		internal System.Collections.Generic.List<System.Drawing.PointF> GetNormalizedPoints()
		{
			// Shifts every vertex so that the bounds' top-left becomes the origin: vertices (10,
			// 20) and (30, 50) become (0, 0) and (20, 30).
			System.Drawing.RectangleF local_bounds = this.ComputeBounds(Vertices);

			System.Collections.Generic.List<System.Drawing.PointF> local_points = new System.Collections.Generic.List<System.Drawing.PointF>(Vertices.Count);

			for (int i = 0; i <= Vertices.Count - 1; i++) {
				System.Drawing.PointF local_point;
				local_point = new System.Drawing.PointF(Vertices[i].X - local_bounds.X, Vertices[i].Y - local_bounds.Y);
				local_points.Add(local_point);
			}

			return local_points;
		}
		
		internal void Refresh()
		{
			if (IsDirty) {
				Recompute();
			}

			if (!BoundsRect.IsEmpty) {
				RuntimeLibrary.ProgramWindow.Instance.InvalidateRectangle(BoundsRect);
				RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
			}

			// Setters change state before calling this. When the polygon was clean, the rectangle
			// invalidated above is the old bounds, and setting IsDirty here makes the next use
			// recompute with the new state.
			IsDirty = true;
		}
		
		internal void Recompute()
		{
			// The cache is dropped even when there are no vertices. In that case IsDirty stays set
			// and nothing else changes.
			BoundingCircleCache = null;

			if (Vertices.Count == 0) {
				return;
			}

			IsDirty = false;

			// Seeding the bounds from the raw vertices gives Refresh a non-empty area until the
			// transformed bounds below replace it.
			if (BoundsRect.IsEmpty) {
				BoundsRect = this.ComputeBounds(Vertices.ToArray());
			}

			System.Collections.Generic.List<System.Drawing.PointF> unscaled_points = this.GetNormalizedPoints();
			System.Drawing.RectangleF unscaled_bounds = this.ComputeBounds(unscaled_points);

			if (!HasRotationAnchor) {
				// The default pivot is the center of the normalized box, so a 21 by 31 box pivots
				// at (10.5, 15.5).
				RotationAnchor = new System.Drawing.PointF(unscaled_bounds.Width / 2, unscaled_bounds.Height / 2);
			}

			System.Drawing.PointF d = new System.Drawing.PointF((float)this.X, (float)this.Y);

			if (ParentPolygon != null) {
				// The parent is brought up to date first so that the matrix this one starts from
				// reflects the parent's current state.
				if (ParentPolygon.IsDirty) {
					ParentPolygon.Recompute();
				}

				Transform = ParentPolygon.Transform.Clone();
			} else {
				Transform = new System.Drawing.Drawing2D.Matrix();
			}

			float local_scalex = this.ScaleXFactor;
			float local_scaley = this.ScaleYFactor;

			if (ParentPolygon != null) {
				Polygon local_polygon = ParentPolygon;
				while (local_polygon != null) {
					// Divides out every ancestor's scale and then multiplies the direct parent's
					// back in. With own 2, parent 0.5 and grandparent 4, this gives 2 / 0.5 / 4 *
					// 0.5 = 0.5.
					local_scalex = local_scalex / local_polygon.ScaleXFactor;
					local_scaley = local_scaley / local_polygon.ScaleYFactor;

					local_polygon = local_polygon.ParentPolygon;
				}

				local_scalex = local_scalex * ParentPolygon.ScaleXFactor;
				local_scaley = local_scaley * ParentPolygon.ScaleYFactor;
			}

			// Prepend applies the new operation before the existing ones. Points are therefore
			// rotated about the anchor first, then scaled, then put through the parent's matrix.
			Transform.Scale(local_scalex, local_scaley, System.Drawing.Drawing2D.MatrixOrder.Prepend);
			
			if (this.RotationAngle != 0) {
				Transform.RotateAt(this.RotationAngle, RotationAnchor, System.Drawing.Drawing2D.MatrixOrder.Prepend);
			}

			if (ParentPolygon == null) {
				// Without a parent, the offset is appended and applies last, in screen units. With
				// a parent, it is prepended, so it is applied before rotation and scale and then
				// moves with the parent's transform.
				Transform.Translate(d.X, d.Y, System.Drawing.Drawing2D.MatrixOrder.Append);
			} else {
				Transform.Translate(d.X, d.Y, System.Drawing.Drawing2D.MatrixOrder.Prepend);
			}

			// The normalized points are copied into a new array, which is then transformed in
			// place.
			Points = unscaled_points.ToArray();
			Transform.TransformPoints(Points);

			BoundsRect = this.ComputeBounds(Points);

			Outline = new System.Drawing.Drawing2D.GraphicsPath();
			Outline.AddPolygon(Points);
			Outline.CloseFigure();

			Segments = this.BuildSegments();

			// Raising Changed lets each child refresh against the new matrix.
			if (Changed != null) {
				Changed(this, System.EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// Position and size are truncated to integers, and the size counts both end pixels: x
		/// values 10 through 30 give X 10 and Width 21. Callers reach this only with vertices
		/// present; an empty input would fail at points[0].
		/// </summary>
		internal System.Drawing.RectangleF ComputeBounds(System.Collections.Generic.List<System.Drawing.PointF> points)
		{
			double min_x;
			double max_x;
			double min_y;
			double max_y;
			int i;

			min_x = points[0].X;
			max_x = points[0].X;
			min_y = points[0].Y;
			max_y = points[0].Y;

			for (i = 0; i <= points.Count - 1; i++) {
				min_x = Math.Min(min_x, points[i].X);
				max_x = Math.Max(max_x, points[i].X);
				min_y = Math.Min(min_y, points[i].Y);
				max_y = Math.Max(max_y, points[i].Y);
			}

			return new System.Drawing.RectangleF((int)min_x, (int)min_y, (int)(max_x - min_x + 1), (int)(max_y - min_y + 1));
		}
		
		/// <summary>
		/// Array form of the list overload above, with the same rules.
		/// </summary>
		internal System.Drawing.RectangleF ComputeBounds(System.Drawing.PointF[] points)
		{
			double min_x = points[0].X;
			double max_x = points[0].X;
			double min_y = points[0].Y;
			double max_y = points[0].Y;

			for (int i = 0; i <= points.Length - 1; i++) {
				min_x = Math.Min(min_x, points[i].X);
				max_x = Math.Max(max_x, points[i].X);
				min_y = Math.Min(min_y, points[i].Y);
				max_y = Math.Max(max_y, points[i].Y);
			}

			return new System.Drawing.RectangleF((int)min_x, (int)min_y, (int)(max_x - min_x + 1), (int)(max_y - min_y + 1));
		}
		
		internal void OnParentChanged(object sender, System.EventArgs e)
		{
			this.Refresh();
		}

		public void Draw()
		{
			if (IsDirty) {
				Recompute();
			}

			// Floating polygons are painted by Render instead, and a polygon with a single vertex
			// draws nothing.
			if (!IsFloating && IsVisible && Vertices.Count > 1) {
				if (IsFilled) {
					// The brush and pen are created for each call and disposed by using.
					using (System.Drawing.Brush brush = new System.Drawing.SolidBrush(Constants.Colors.MapIndexToColor(ColorIndex))) {
						Drawing.GraphicsContext.FillPolygon(brush, Points);
					}
				} else {
					using (System.Drawing.Pen pen = new System.Drawing.Pen(Constants.Colors.MapIndexToColor(ColorIndex), LineWeight)) {
						Drawing.GraphicsContext.DrawPolygon(pen, Points);
					}
				}
			}

			Refresh();
		}

		/// <summary>
		/// Shared by every polygon. Render overwrites DefaultPen's color and replaces DefaultBrush
		/// on each call, so their values follow the most recent render.
		/// </summary>
		internal static System.Drawing.Pen DefaultPen = new System.Drawing.Pen(System.Drawing.Color.Black);

		internal static System.Drawing.Brush DefaultBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);

		public bool IntersectsPolygon(Polygon Test)
		{
			if ((Vertices.Count <= 1) || (Test.Vertices.Count <= 1)) {
				return false;
			}

			if (IsDirty) {
				Recompute();
			}

			if (Test.IsDirty) {
				Test.Recompute();
			}
			
			// The cheapest tests run first: bounding circles and then boxes reject far-apart
			// shapes before any per-point work.
			if (!GetBoundingCircle().Intersects(Test.GetBoundingCircle())) {
				return false;
			}

			if (!BoundsRect.IntersectsWith(Test.BoundsRect)) {
				return false;
			}

			// A vertex of either polygon lying inside the other proves overlap. This also catches
			// one polygon wholly containing the other, where no edges cross.
			for (int i = 0; i <= Test.Points.Length - 1; i++) {
				if (BoundsRect.Contains(Test.Points[i]) && (Outline.IsVisible(Test.Points[i]))) {
					return true;
				}
			}

			for (int i = 0; i <= Points.Length - 1; i++) {
				if (Test.BoundsRect.Contains(Points[i]) && (Test.Outline.IsVisible(Points[i]))) {
					return true;
				}
			}

			// Only edges whose box meets Test's box are compared against Test's edges.
			for (int i = 0; i <= Segments.Count - 1; i++) {
				if (Test.BoundsRect.IntersectsWith(Segments[i].ToNativeBounds())) {
					for (int j = 0; j <= Test.Segments.Count - 1; j++) {
						if (Segments[i].IntersectsLine(Test.Segments[j])) {
							return true;
						}
					}
				}
			}
			return false;
		}

		public bool IntersectsLine(Line Test)
		{
			if (Vertices.Count <= 1) {
				return false;
			}

			if (IsDirty) {
				Recompute();
			}

			if (!BoundsRect.IntersectsWith(Test.ToNativeBounds())) {
				return false;
			}

			// An endpoint inside the polygon covers lines that lie wholly within it, where no edge
			// crosses.
			if (ContainsPoint(Test.StartPoint)) {
				return true;
			}

			if (ContainsPoint(Test.EndPoint)) {
				return true;
			}

			for (int i = 0; i <= Segments.Count - 1; i++) {
				if (Segments[i].IntersectsLine(Test)) {
					return true;
				}
			}
			return false;
		}

		public void SetParent(Polygon Parent)
		{
			ApplyParent(Parent);
		}
		
		public Polygon GetParent()
		{
			if (ParentPolygon == null) {
				throw new System.Exception(ResourceStrings.GetFormattedMessage("Polygon", "NullParent", "This {0} does not have a Parent.  Use HasParent to check first.", new object[]{this.GetType().Name}));
			}
			return ParentPolygon;
		}

		internal Polygon GetParentOrThrow()
		{
			if (ParentPolygon == null) {
				throw new System.Exception(ResourceStrings.GetFormattedMessage("Polygon", "NullParent", "This {0} does not have a Parent.  Use HasParent to check first.", new object[]{this.GetType().Name}));
			}
			return ParentPolygon;
		}

		internal void ApplyParent(Polygon parent)
		{
			// The old subscription is removed before the new one is added. Passing null detaches
			// from any parent.
			if (ParentPolygon != null) {
				ParentPolygon.Changed -= new System.EventHandler(this.OnParentChanged);
			}

			ParentPolygon = parent;

			if (ParentPolygon != null) {
				ParentPolygon.Changed += new System.EventHandler(this.OnParentChanged);
			}

			Refresh();
		}
		
		public void Scale(int Percent)
		{
			// Dividing by 100f keeps the fraction, so 150 becomes 1.5 rather than 1.
			float local_scales = Percent / 100f;

			ScaleXFactor = local_scales;
			ScaleYFactor = local_scales;

			Refresh();
		}

		public Polygon Clone()
		{
			if (IsDirty) {
				Recompute();
			}

			Polygon local_return = new Polygon();
			// The vertex list is copied and the outline is cloned. The Points array is shared
			// until the clone's own Recompute replaces it, which setting IsDirty below forces.
			local_return.Vertices = new System.Collections.Generic.List<System.Drawing.PointF>(Vertices);
			local_return.BoundsRect = BoundsRect;
			local_return.Points = Points;
			local_return.Outline = (System.Drawing.Drawing2D.GraphicsPath) Outline.Clone();
			local_return.RotationAnchor = RotationAnchor;

			local_return.ColorIndex = ColorIndex;
			local_return.IsFilled = IsFilled;
			
			local_return.OffsetX = OffsetX;
			local_return.OffsetY = OffsetY;
			local_return.ScaleXFactor = ScaleXFactor;
			local_return.ScaleYFactor = ScaleYFactor;
			
			local_return.RotationAngle = RotationAngle;

			local_return.IsDirty = true;

			local_return.HasRotationAnchor = HasRotationAnchor;
			local_return.ParentPolygon = ParentPolygon;

			return local_return;
		}
		
		public Circle GetBoundingCircle()
		{
			if (IsDirty) {
				Recompute();
			} else if (BoundingCircleCache != null) {
				return BoundingCircleCache;
			}

			if (Points == null) {
				// With no points yet, this returns a zero-radius circle at the origin and caches
				// nothing.
				return new Circle();
			}

			// Fits a circle around the transformed points, not the raw vertices.
			BoundingCircleCache = CircleFitting.FitMinimumCircle(new System.Collections.Generic.List<System.Drawing.PointF>(Points));
			return BoundingCircleCache;
		}
		
		public double Width
		{
			get
			{
				if (IsDirty) {
					Recompute();
				}
				// Width of the transformed bounds, including the extra pixel that ComputeBounds
				// adds.
				return BoundsRect.Width;
			}
		}
		
		public double Height
		{
			get
			{
				if (IsDirty) {
					Recompute();
				}
				return BoundsRect.Height;
			}
		}
		
		public double X
		{
			get
			{
				return OffsetX;
			}
			set
			{
				this.OffsetX = (float) value;
				Refresh();
			}
		}
		
		public double Y
		{
			get
			{
				return OffsetY;
			}
			set
			{
				OffsetY = (float) value;
				Refresh();
			}
		}
		
		public double Rotation
		{
			get
			{
				return RotationAngle;
			}
			set
			{
				// Only one 360 shift is applied: -30 becomes 330, and 370 becomes 10.
				if (value < 0) {
					value = value + 360;
				} else if (value > 360) {
					value = value - 360;
				}

				RotationAngle = (float) value;

				Refresh();
			}
		}
		
		public double ScaleX
		{
			get
			{
				return ScaleXFactor * 100d;
			}
			set
			{
				// The public value is a percentage, so 250 stores a factor of 2.5.
				ScaleXFactor = (float) value / 100;
				Refresh();
			}
		}
		
		public double ScaleY
		{
			get
			{
				return ScaleYFactor * 100d;
			}
			set
			{
				ScaleYFactor = (float) value / 100;
				Refresh();
			}
		}
		
		public int Color
		{
			get
			{
				return ColorIndex;
			}
			set
			{
				ColorIndex = value;
				Refresh();
			}
		}
		
		public bool Filled
		{
			get
			{
				return IsFilled;
			}
			set
			{
				IsFilled = value;
				Refresh();
			}
		}

		internal System.Drawing.Drawing2D.Matrix get_matrix()
		{
			// Null until the first Recompute that has vertices.
			return Transform;
		}

		public void AddPoint(int X, int Y)
		{
			Vertices.Add(new System.Drawing.PointF(X, Y));

			IsDirty = true;

			// No invalidation happens before the first bounds are computed, so adding vertices
			// before the first draw does no window work.
			if (!BoundsRect.IsEmpty) {
				Refresh();
			}
		}
		
		public bool ContainsPoint(Point Test)
		{
			if (IsDirty) {
				Recompute();
			}

			// The box test runs first to skip the costlier path test. With no vertices the bounds
			// are empty and the result is false.
			if (!BoundsRect.Contains(Test.GetNativePoint())) {
				return false;
			}
			return Outline.IsVisible(Test.GetNativePoint());
		}
		
		public Point GetCenter()
		{
			if (IsDirty) {
				Recompute();
			}
			// Center of the transformed bounding box, not the vertex centroid: X 10 with Width 21
			// gives 20.5.
			return new Point(new System.Drawing.PointF((BoundsRect.Width / 2) + BoundsRect.X, (BoundsRect.Height / 2) + BoundsRect.Y));
		}

		public bool HasParent
		{
			get
			{
				return !(ParentPolygon == null);
			}
		}
		
		public void SetRotationAnchor(double X, double Y)
		{
			HasRotationAnchor = true;
			// Coordinates are in normalized space, relative to the top-left of the vertex bounds
			// before scale and offset.
			RotationAnchor = new System.Drawing.PointF((float)X, (float)Y);

			Refresh();
		}

		void IRenderable.Render(System.Drawing.Graphics Target)
		{
			if (Vertices.Count <= 1) {
				return;
			}

			if (IsDirty) {
				Recompute();
			}

			System.Drawing.Color renderColor = Constants.Colors.MapIndexToColor(ColorIndex);

			if (IsFilled) {
				// Assigns a new brush to the shared static field on each filled render.
				DefaultBrush = new System.Drawing.SolidBrush(renderColor);
				Target.FillPolygon(DefaultBrush, Points);
			} else {
				DefaultPen.Color = renderColor;
				Target.DrawPolygon(DefaultPen, Points);
			}
		}

		System.Drawing.Rectangle IRenderable.Bounds {
			get {
				if (IsDirty) { this.Recompute(); }
				// Grows the box by one pixel on each side, so (10, 20, 21, 31) becomes (9, 19, 23,
				// 33).
				return new System.Drawing.Rectangle((int)BoundsRect.X - 1, (int)BoundsRect.Y - 1, (int)BoundsRect.Width + 2, (int)BoundsRect.Height + 2);
			}
		}

		bool IRenderable.Visible {
			get { return this.IsVisible; }
		}

		int IRenderable.ZIndex {
			get { return 0; }
		}
    }
}
