/*
 * Finds the smallest circle around all points by incremental growth. Each point outside the
 * current circle restarts the fit with that point on the boundary, then with a second point, then
 * with the circle through three points. A small tolerance in Inside stops rounding from forcing
 * needless refits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// The smallest circle that holds every point of a set (Welzl's incremental method).
/// </summary>
internal static class CircleFitting
{
	internal static DrawingLibrary.Circle FitMinimumCircle(List<DrawingLibrary.Point> Points)
	{
		List<PointF> native = new List<PointF>(Points.Count);
		foreach (DrawingLibrary.Point p in Points)
			native.Add(p.GetNativePoint());
		return FitMinimumCircle(native);
	}

	internal static DrawingLibrary.Circle FitMinimumCircle(List<PointF> Points)
	{
		// An empty list gives a default Circle. A single point gives radius 0 centred on it.
		if (Points.Count == 0)
			return new DrawingLibrary.Circle();

		double cx = Points[0].X, cy = Points[0].Y, r = 0;
		for (int i = 1; i < Points.Count; i++)
		{
			if (Inside(Points[i], cx, cy, r))
				continue;
			cx = Points[i].X; cy = Points[i].Y; r = 0;
			for (int j = 0; j < i; j++)
			{
				if (Inside(Points[j], cx, cy, r))
					continue;
				// Circle with Points[i] and Points[j] as its diameter; e.g. (0,0) and (4,0) give
				// centre (2,0) and radius 2.
				cx = (Points[i].X + Points[j].X) / 2.0;
				cy = (Points[i].Y + Points[j].Y) / 2.0;
				r = Distance(Points[i], cx, cy);
				for (int k = 0; k < j; k++)
				{
					if (Inside(Points[k], cx, cy, r))
						continue;
					Circumcircle(Points[i], Points[j], Points[k], out cx, out cy, out r);
				}
			}
		}
		return new DrawingLibrary.Circle(new DrawingLibrary.Point(cx, cy), r);
	}

	private static bool Inside(PointF p, double cx, double cy, double r)
	{
		// Relative plus absolute slack: a point 2.000001 from the centre of a radius-2 circle
		// still counts as inside.
		return Distance(p, cx, cy) <= r * (1 + 1e-9) + 1e-6;
	}

	private static double Distance(PointF p, double cx, double cy)
	{
		double dx = p.X - cx, dy = p.Y - cy;
		return Math.Sqrt(dx * dx + dy * dy);
	}

	private static void Circumcircle(PointF a, PointF b, PointF c, out double cx, out double cy, out double r)
	{
		double bx = b.X - a.X, by = b.Y - a.Y, qx = c.X - a.X, qy = c.Y - a.Y;
		// d is twice the cross product of ab and ac; near zero means the three points lie on one
		// line.
		double d = 2 * (bx * qy - by * qx);
		if (Math.Abs(d) < 1e-12)
		{
			// Collinear points: the circle on the two that lie furthest apart.
			PointF[] pts = { a, b, c };
			double best = -1; cx = a.X; cy = a.Y;
			for (int i = 0; i < 3; i++)
				for (int j = i + 1; j < 3; j++)
				{
					double dist = Distance(pts[i], pts[j].X, pts[j].Y);
					if (dist > best)
					{
						best = dist;
						cx = (pts[i].X + pts[j].X) / 2.0;
						cy = (pts[i].Y + pts[j].Y) / 2.0;
					}
				}
			r = best / 2;
			return;
		}
		double b2 = bx * bx + by * by, c2 = qx * qx + qy * qy;
		// Centre offset from a, from the perpendicular-bisector equations; e.g. a=(0,0), b=(2,0),
		// c=(0,2) gives d=8, u=(1,1) and r=√2.
		double ux = (qy * b2 - by * c2) / d, uy = (bx * c2 - qx * b2) / d;
		cx = a.X + ux; cy = a.Y + uy;
		r = Math.Sqrt(ux * ux + uy * uy);
	}
}
