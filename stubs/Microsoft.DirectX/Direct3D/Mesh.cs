// Stand-in for Managed DirectX's Mesh (written from 005's callers): vertex and index buffers that
// hold real data (16-bit indices, position first in each vertex), the sphere, box and cylinder
// shapes built as real triangles centred on the origin (sphere poles and cylinder axis along Z, as
// Direct3D builds them), and text .x files read for their first mesh. Drawing does nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Microsoft.DirectX.Direct3D
{
	public class VertexBuffer
	{
		internal byte[] Data;

		internal VertexBuffer(int sizeInBytes)
		{
			Data = new byte[sizeInBytes];
		}

		public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
		{
			return new GraphicsStream(Data, offsetToLock);
		}

		public void Unlock() { }
	}

	public class IndexBuffer : VertexBuffer
	{
		internal IndexBuffer(int sizeInBytes) : base(sizeInBytes) { }
	}

	public class Mesh : IDisposable
	{
		private VertexFormats vertexFormat;
		private int numberVertices;
		private int numberFaces;
		private VertexBuffer vertexBuffer;
		private IndexBuffer indexBuffer;

		public Mesh(int numFaces, int numVertices, MeshFlags options, VertexFormats vertexFormat, Device device)
		{
			this.vertexFormat = vertexFormat;
			numberVertices = numVertices;
			numberFaces = numFaces;
			vertexBuffer = new VertexBuffer(numVertices * VertexInformation.GetFormatSize(vertexFormat));
			indexBuffer = new IndexBuffer(numFaces * 3 * sizeof(short));
		}

		public VertexBuffer VertexBuffer { get { return vertexBuffer; } }
		public IndexBuffer IndexBuffer { get { return indexBuffer; } }
		public VertexFormats VertexFormat { get { return vertexFormat; } }
		public int NumberVertices { get { return numberVertices; } }
		public int NumberFaces { get { return numberFaces; } }
		public int NumberBytesPerVertex { get { return VertexInformation.GetFormatSize(vertexFormat); } }

		public void DrawSubset(int attributeID) { }

		public void Dispose() { }

		/// <summary>Positions (and normals, for PositionNormal) go into the vertex buffer, indices into the index buffer.</summary>
		private static Mesh Build(Device device, List<Vector3> positions, List<Vector3> normals, List<int> indices)
		{
			VertexFormats format = normals == null ? VertexFormats.Position : VertexFormats.PositionNormal;
			Mesh mesh = new Mesh(indices.Count / 3, positions.Count, MeshFlags.Managed, format, device);
			int stride = mesh.NumberBytesPerVertex;
			for (int i = 0; i < positions.Count; i++)
			{
				Write(mesh.vertexBuffer.Data, i * stride, positions[i]);
				if (normals != null) Write(mesh.vertexBuffer.Data, i * stride + 12, normals[i]);
			}
			for (int i = 0; i < indices.Count; i++)
				BitConverter.GetBytes((short)indices[i]).CopyTo(mesh.indexBuffer.Data, i * 2);
			return mesh;
		}

		private static void Write(byte[] data, int offset, Vector3 v)
		{
			BitConverter.GetBytes(v.X).CopyTo(data, offset);
			BitConverter.GetBytes(v.Y).CopyTo(data, offset + 4);
			BitConverter.GetBytes(v.Z).CopyTo(data, offset + 8);
		}

		/// <summary>
		/// Rings of vertices around the Z axis from z0 to z1 with radii r0 to r1; caps (a centre and a
		/// ring) close the ends when asked. Faces wind clockwise seen from outside.
		/// </summary>
		private static void AddRings(List<Vector3> p, List<Vector3> n, List<int> idx, int slices, int stacks,
			Func<int, Vector3> ringCentre, Func<int, int, Vector3> ringPoint)
		{
			int first = p.Count;
			for (int stack = 0; stack <= stacks; stack++)
				for (int slice = 0; slice < slices; slice++)
				{
					Vector3 point = ringPoint(stack, slice);
					p.Add(point);
					n.Add(Vector3.Normalize(point - ringCentre(stack)));
				}
			for (int stack = 0; stack < stacks; stack++)
				for (int slice = 0; slice < slices; slice++)
				{
					int a = first + stack * slices + slice, b = first + stack * slices + (slice + 1) % slices;
					int c = a + slices, d = b + slices;
					idx.AddRange(new int[] { a, b, c, b, d, c });
				}
		}

		private static void AddCap(List<Vector3> p, List<Vector3> n, List<int> idx, int slices, float z, float radius, float facing)
		{
			int centre = p.Count;
			p.Add(new Vector3(0, 0, z));
			n.Add(new Vector3(0, 0, facing));
			for (int slice = 0; slice < slices; slice++)
			{
				double angle = 2 * Math.PI * slice / slices;
				p.Add(new Vector3((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)), z));
				n.Add(new Vector3(0, 0, facing));
			}
			for (int slice = 0; slice < slices; slice++)
			{
				int a = centre + 1 + slice, b = centre + 1 + (slice + 1) % slices;
				if (facing > 0) idx.AddRange(new int[] { centre, a, b });
				else idx.AddRange(new int[] { centre, b, a });
			}
		}

		public static Mesh Sphere(Device device, float radius, int slices, int stacks)
		{
			List<Vector3> p = new List<Vector3>(), n = new List<Vector3>();
			List<int> idx = new List<int>();
			AddRings(p, n, idx, slices, stacks, stack => Vector3.Empty, (stack, slice) =>
			{
				double theta = Math.PI * stack / stacks, phi = 2 * Math.PI * slice / slices;
				return new Vector3((float)(radius * Math.Sin(theta) * Math.Cos(phi)),
					(float)(radius * Math.Sin(theta) * Math.Sin(phi)), (float)(-radius * Math.Cos(theta)));
			});
			return Build(device, p, n, idx);
		}

		public static Mesh Cylinder(Device device, float radius1, float radius2, float length, int slices, int stacks)
		{
			List<Vector3> p = new List<Vector3>(), n = new List<Vector3>();
			List<int> idx = new List<int>();
			Func<int, float> z = stack => -length / 2 + length * stack / stacks;
			AddRings(p, n, idx, slices, stacks, stack => new Vector3(0, 0, z(stack)), (stack, slice) =>
			{
				double r = radius1 + (radius2 - radius1) * stack / stacks, phi = 2 * Math.PI * slice / slices;
				return new Vector3((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)), z(stack));
			});
			AddCap(p, n, idx, slices, -length / 2, radius1, -1);
			AddCap(p, n, idx, slices, length / 2, radius2, 1);
			return Build(device, p, n, idx);
		}

		public static Mesh Box(Device device, float width, float height, float depth)
		{
			List<Vector3> p = new List<Vector3>(), n = new List<Vector3>();
			List<int> idx = new List<int>();
			Vector3 half = new Vector3(width / 2, height / 2, depth / 2);
			Vector3[] axes = { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1) };
			for (int face = 0; face < 6; face++)
			{
				// Each face: its outward normal and two axes along it, u x v = normal.
				Vector3 normal = Vector3.Multiply(axes[face % 3], face < 3 ? 1 : -1);
				Vector3 u = axes[(face + 1) % 3], v = Vector3.Cross(normal, u);
				int first = p.Count;
				foreach (float[] corner in new float[][] { new float[] { -1, -1 }, new float[] { -1, 1 }, new float[] { 1, 1 }, new float[] { 1, -1 } })
				{
					Vector3 point = normal + Vector3.Multiply(u, corner[0]) + Vector3.Multiply(v, corner[1]);
					p.Add(new Vector3(point.X * half.X, point.Y * half.Y, point.Z * half.Z));
					n.Add(normal);
				}
				idx.AddRange(new int[] { first, first + 2, first + 1, first, first + 3, first + 2 });
			}
			return Build(device, p, n, idx);
		}

		/// <summary>
		/// Reads the first Mesh of a text .x file: its vertex list and its faces (polygons are split
		/// into fans of triangles). Frames, materials and other data are not read.
		/// </summary>
		public static Mesh FromFile(string filename, MeshFlags options, Device device)
		{
			string text = System.IO.File.ReadAllText(filename);
			Match header = Regex.Match(text, @"(?<!template\s+)\bMesh\b[^{};]*\{");
			if (!text.StartsWith("xof ") || !header.Success)
				throw new GraphicsException("The file holds no mesh that can be read: " + filename, -2005529767);

			string body = Regex.Replace(text.Substring(header.Index + header.Length), @"//.*|#.*", "");
			string[] tokens = body.Split(new char[] { ' ', '\t', '\r', '\n', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
			int at = 0;
			Func<float> next = () => float.Parse(tokens[at++], CultureInfo.InvariantCulture);

			List<Vector3> positions = new List<Vector3>();
			int vertexCount = (int)next();
			for (int i = 0; i < vertexCount; i++)
				positions.Add(new Vector3(next(), next(), next()));
			List<int> indices = new List<int>();
			int faceCount = (int)next();
			for (int i = 0; i < faceCount; i++)
			{
				int corners = (int)next();
				int[] face = new int[corners];
				for (int c = 0; c < corners; c++) face[c] = (int)next();
				for (int c = 2; c < corners; c++) indices.AddRange(new int[] { face[0], face[c - 1], face[c] });
			}
			return Build(device, positions, null, indices);
		}
	}
}
