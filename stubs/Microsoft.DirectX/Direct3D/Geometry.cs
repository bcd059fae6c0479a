// Stand-in for Managed DirectX's Geometry and VertexInformation helpers (written from 005's
// callers): real maths over vertex data whose first 12 bytes per vertex are the position.
using System;

namespace Microsoft.DirectX.Direct3D
{
	public static class VertexInformation
	{
		public static int GetFormatSize(VertexFormats vertexFormat)
		{
			int size = 0;
			if ((vertexFormat & VertexFormats.Position) != 0) size += 12;
			if ((vertexFormat & VertexFormats.Normal) != 0) size += 12;
			if ((vertexFormat & VertexFormats.Texture1) != 0) size += 8;
			return size;
		}
	}

	public static class Geometry
	{
		public static float DegreeToRadian(float degree)
		{
			return (float)(degree * Math.PI / 180);
		}

		/// <summary>True when the ray from rayPosition along rayDirection (forwards only) meets the sphere.</summary>
		public static bool SphereBoundProbe(Vector3 center, float radius, Vector3 rayPosition, Vector3 rayDirection)
		{
			Vector3 toRay = rayPosition - center;
			float a = rayDirection.LengthSq();
			float b = Vector3.Dot(toRay, rayDirection);
			float c = toRay.LengthSq() - radius * radius;
			float discriminant = b * b - a * c;
			return discriminant > 0 && Math.Sqrt(discriminant) > b;
		}

		/// <summary>The centre is the average of the positions; the radius (returned) reaches the farthest one.</summary>
		public static unsafe float ComputeBoundingSphere(GraphicsStream pointsFvf, int numVertices, VertexFormats vertexFormat, out Vector3 center)
		{
			int stride = VertexInformation.GetFormatSize(vertexFormat);
			byte* data = (byte*)pointsFvf.InternalDataPointer;
			center = Vector3.Empty;
			for (int i = 0; i < numVertices; i++)
				center += *(Vector3*)(data + i * stride);
			if (numVertices > 0)
				center = Vector3.Multiply(center, 1f / numVertices);
			float radiusSq = 0;
			for (int i = 0; i < numVertices; i++)
				radiusSq = Math.Max(radiusSq, (*(Vector3*)(data + i * stride) - center).LengthSq());
			return (float)Math.Sqrt(radiusSq);
		}
	}
}
