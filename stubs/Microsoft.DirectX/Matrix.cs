// Stand-in for Managed DirectX's Matrix (written from 005's callers): a 4x4 matrix in Direct3D's
// row-vector convention (v' = v * M, translation in the fourth row), left-handed view and
// projection builders.
using System;

namespace Microsoft.DirectX
{
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity
		{
			get
			{
				Matrix m = new Matrix();
				m.M11 = m.M22 = m.M33 = m.M44 = 1;
				return m;
			}
		}

		public static Matrix operator *(Matrix left, Matrix right)
		{
			return Multiply(left, right);
		}

		public static Matrix Multiply(Matrix a, Matrix b)
		{
			Matrix r;
			r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
			r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
			r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
			r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
			r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
			r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
			r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
			r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
			r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
			r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
			r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
			r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
			r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
			r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
			r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
			r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
			return r;
		}

		public static Matrix Scaling(Vector3 v)
		{
			Matrix m = Identity;
			m.M11 = v.X;
			m.M22 = v.Y;
			m.M33 = v.Z;
			return m;
		}

		public static Matrix Translation(float offsetX, float offsetY, float offsetZ)
		{
			Matrix m = Identity;
			m.M41 = offsetX;
			m.M42 = offsetY;
			m.M43 = offsetZ;
			return m;
		}

		public static Matrix Translation(Vector3 v)
		{
			return Translation(v.X, v.Y, v.Z);
		}

		public static Matrix RotationQuaternion(Quaternion q)
		{
			Matrix m = Identity;
			m.M11 = 1 - 2 * (q.Y * q.Y + q.Z * q.Z);
			m.M12 = 2 * (q.X * q.Y + q.Z * q.W);
			m.M13 = 2 * (q.X * q.Z - q.Y * q.W);
			m.M21 = 2 * (q.X * q.Y - q.Z * q.W);
			m.M22 = 1 - 2 * (q.X * q.X + q.Z * q.Z);
			m.M23 = 2 * (q.Y * q.Z + q.X * q.W);
			m.M31 = 2 * (q.X * q.Z + q.Y * q.W);
			m.M32 = 2 * (q.Y * q.Z - q.X * q.W);
			m.M33 = 1 - 2 * (q.X * q.X + q.Y * q.Y);
			return m;
		}

		/// <summary>Left-handed view: the camera looks down its +Z axis.</summary>
		public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			Vector3 zAxis = Vector3.Normalize(cameraTarget - cameraPosition);
			Vector3 xAxis = Vector3.Normalize(Vector3.Cross(cameraUpVector, zAxis));
			Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
			Matrix m = Identity;
			m.M11 = xAxis.X; m.M12 = yAxis.X; m.M13 = zAxis.X;
			m.M21 = xAxis.Y; m.M22 = yAxis.Y; m.M23 = zAxis.Y;
			m.M31 = xAxis.Z; m.M32 = yAxis.Z; m.M33 = zAxis.Z;
			m.M41 = -Vector3.Dot(xAxis, cameraPosition);
			m.M42 = -Vector3.Dot(yAxis, cameraPosition);
			m.M43 = -Vector3.Dot(zAxis, cameraPosition);
			return m;
		}

		/// <summary>Left-handed perspective mapping view depth znearPlane..zfarPlane to 0..1.</summary>
		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
		{
			float yScale = (float)(1 / Math.Tan(fieldOfViewY / 2));
			Matrix m = new Matrix();
			m.M11 = yScale / aspectRatio;
			m.M22 = yScale;
			m.M33 = zfarPlane / (zfarPlane - znearPlane);
			m.M34 = 1;
			m.M43 = -znearPlane * zfarPlane / (zfarPlane - znearPlane);
			return m;
		}
	}
}
