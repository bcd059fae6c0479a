// Stand-in for Managed DirectX's Plane (written from 005's callers): the plane Ax + By + Cz + D = 0.
using System;

namespace Microsoft.DirectX
{
	public struct Plane
	{
		public float A;
		public float B;
		public float C;
		public float D;

		/// <summary>Scales the plane so that (A, B, C) has unit length and Dot gives distances.</summary>
		public static Plane Normalize(Plane p)
		{
			float length = (float)Math.Sqrt(p.A * p.A + p.B * p.B + p.C * p.C);
			if (length == 0) return p;
			p.A /= length;
			p.B /= length;
			p.C /= length;
			p.D /= length;
			return p;
		}

		public float Dot(Vector3 v)
		{
			return A * v.X + B * v.Y + C * v.Z + D;
		}
	}
}
