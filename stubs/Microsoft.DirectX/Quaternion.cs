// Stand-in for Managed DirectX's Quaternion (written from 005's callers): rotations that turn into
// the same matrices as Direct3D's, with products composed in Direct3D's order (a * b rotates by a,
// then by b).
using System;

namespace Microsoft.DirectX
{
	public struct Quaternion
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion(float valueX, float valueY, float valueZ, float valueW)
		{
			X = valueX;
			Y = valueY;
			Z = valueZ;
			W = valueW;
		}

		public static Quaternion Identity
		{
			get { return new Quaternion(0, 0, 0, 1); }
		}

		/// <summary>Roll about Z, then pitch about X, then yaw about Y.</summary>
		public static Quaternion RotationYawPitchRoll(float yaw, float pitch, float roll)
		{
			return RotationAxis(new Vector3(0, 0, 1), roll) * RotationAxis(new Vector3(1, 0, 0), pitch)
				* RotationAxis(new Vector3(0, 1, 0), yaw);
		}

		public static Quaternion RotationAxis(Vector3 axis, float angle)
		{
			Vector3 v = Vector3.Multiply(Vector3.Normalize(axis), (float)Math.Sin(angle / 2));
			return new Quaternion(v.X, v.Y, v.Z, (float)Math.Cos(angle / 2));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			// The Hamilton product b * a, so that a is applied first.
			return new Quaternion(
				b.W * a.X + b.X * a.W + b.Y * a.Z - b.Z * a.Y,
				b.W * a.Y - b.X * a.Z + b.Y * a.W + b.Z * a.X,
				b.W * a.Z + b.X * a.Y - b.Y * a.X + b.Z * a.W,
				b.W * a.W - b.X * a.X - b.Y * a.Y - b.Z * a.Z);
		}

		public void Normalize()
		{
			float length = (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
			if (length == 0) return;
			X /= length;
			Y /= length;
			Z /= length;
			W /= length;
		}
	}
}
