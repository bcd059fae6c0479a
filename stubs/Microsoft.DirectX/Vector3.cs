// Stand-in for Managed DirectX's Vector3 (written from 005's callers): a mutable 3D vector with
// Direct3D's conventions, where points are row vectors multiplied on the left of a matrix.
using System;

namespace Microsoft.DirectX
{
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float valueX, float valueY, float valueZ)
		{
			X = valueX;
			Y = valueY;
			Z = valueZ;
		}

		public static Vector3 Empty
		{
			get { return new Vector3(); }
		}

		public float Length()
		{
			return (float)Math.Sqrt(LengthSq());
		}

		public float LengthSq()
		{
			return X * X + Y * Y + Z * Z;
		}

		/// <summary>A zero vector stays zero.</summary>
		public static Vector3 Normalize(Vector3 source)
		{
			float length = source.Length();
			return length == 0 ? Empty : Multiply(source, 1 / length);
		}

		public static Vector3 Add(Vector3 left, Vector3 right)
		{
			return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
		}

		public static Vector3 Subtract(Vector3 left, Vector3 right)
		{
			return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
		}

		public static Vector3 Multiply(Vector3 source, float f)
		{
			return new Vector3(source.X * f, source.Y * f, source.Z * f);
		}

		public static Vector3 Scale(Vector3 source, float scalingFactor)
		{
			return Multiply(source, scalingFactor);
		}

		public static float Dot(Vector3 left, Vector3 right)
		{
			return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
		}

		public static Vector3 Cross(Vector3 left, Vector3 right)
		{
			return new Vector3(left.Y * right.Z - left.Z * right.Y,
				left.Z * right.X - left.X * right.Z,
				left.X * right.Y - left.Y * right.X);
		}

		/// <summary>Transforms the point (X, Y, Z, 1) and divides by the resulting w.</summary>
		public static Vector3 TransformCoordinate(Vector3 source, Matrix m)
		{
			float w = source.X * m.M14 + source.Y * m.M24 + source.Z * m.M34 + m.M44;
			Vector3 result = TransformNormal(source, m);
			result.X += m.M41;
			result.Y += m.M42;
			result.Z += m.M43;
			return w == 0 ? result : Multiply(result, 1 / w);
		}

		/// <summary>Transforms the direction (X, Y, Z, 0): translation is left out.</summary>
		public static Vector3 TransformNormal(Vector3 source, Matrix m)
		{
			return new Vector3(source.X * m.M11 + source.Y * m.M21 + source.Z * m.M31,
				source.X * m.M12 + source.Y * m.M22 + source.Z * m.M32,
				source.X * m.M13 + source.Y * m.M23 + source.Z * m.M33);
		}

		public static Vector3 operator +(Vector3 left, Vector3 right)
		{
			return Add(left, right);
		}

		public static Vector3 operator -(Vector3 left, Vector3 right)
		{
			return Subtract(left, right);
		}

		public static Vector3 operator *(Vector3 left, float right)
		{
			return Multiply(left, right);
		}

		public static bool operator ==(Vector3 left, Vector3 right)
		{
			return left.X == right.X && left.Y == right.Y && left.Z == right.Z;
		}

		public static bool operator !=(Vector3 left, Vector3 right)
		{
			return !(left == right);
		}

		public override bool Equals(object compare)
		{
			return compare is Vector3 && this == (Vector3)compare;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2);
		}

		public override string ToString()
		{
			return "X: " + X + " Y: " + Y + " Z: " + Z;
		}
	}
}
