using System;
using Microsoft.DirectX;

namespace Game3D.Collision {
	/// <summary>
	/// A simple Triangle class that supports closest point queries
	/// and bounding box extents
	/// </summary>

	class Triangle {
		// Convenience reference to the triangle's vertices
		public Vector3[] Points;
		// Normal
		public Vector3 Normal;
		//Cached versions of variables used for nearest point calculation
		private Vector3 Edge0;
		private Vector3 Edge1;
		private bool areValuesCached;
		private float A00, A01, A11, Det;
		//Axis Aligned Bounding Box
		private Vector3 min, max;
		private bool isAABBDirty;

		/// <summary>
		/// The normal follows the winding order V0, V1, V2. If the vertices are collinear, the
		/// cross product is zero and the normal is not a unit vector.
		/// </summary>
		public Triangle(Vector3 V0, Vector3 V1, Vector3 V2) {
			Points = new Vector3[] { V0, V1, V2 };
			Normal = Vector3.Normalize(Vector3.Cross(V1 - V0, V2 - V0));
			areValuesCached = false;
			isAABBDirty = true;
		}

		public Vector3 MinExtent {
			get {
				if (isAABBDirty) CalculateAABB();
				return min;
			}
		}
		public Vector3 MaxExtent {
			get {
				if (isAABBDirty) CalculateAABB();
				return max;
			}
		}

		/// <summary>
		/// Returns a point in the 3D space where the two parameters are
		/// corresponding points along the two edges of this triangle,
		/// ranging from 0.0 to 1.0 in each where 1.0 is a full traversal
		/// of the edge.  This means that where T = (0,0), the returned
		/// Vector3 will be the position of vertex 0, at T = (1,0) vertex
		/// 1 and at T = (0,1) vertex 2.
		/// </summary>
		/// <param name="s">
		/// The edge of the triangle along vertex 0->1, in range 0.0...1.0
		/// </param>
		/// <param name="t">
		/// The edge of the triangle along vertex 0->2, in range 0.0...1.0
		/// </param>
		/// <returns>
		/// Position corresponding to this traversal
		/// </returns>
		public Vector3 ToVector3(float s, float t) {
			return Points[0] + (Points[1] - Points[0]) * s +
				(Points[2] - Points[0]) * t;
		}

		/// <summary>
		/// Returns the squared distance from P to the nearest point of the triangle. u and v
		/// receive that point's weights along edges 0-&gt;1 and 0-&gt;2, which ToVector3 turns into
		/// a position. The edge terms are cached on the first call, so later changes to Points are
		/// not reflected.
		/// </summary>
		public float FindClosestPoint(Vector3 P, ref float u, ref float v) {
			Vector3 diff = Points[0] - P;
			if (!areValuesCached) {
				areValuesCached = true;

				Edge0 = Points[1] - Points[0];
				Edge1 = Points[2] - Points[0];
				A00 = Vector3.Dot(Edge0, Edge0);
				A01 = Vector3.Dot(Edge0, Edge1);
				A11 = Vector3.Dot(Edge1, Edge1);
				// Det is the Gram determinant of the two edges and is zero for a degenerate
				// triangle. Example: edges (1,0,0) and (0,1,0) give A00=1, A01=0, A11=1 and Det=1.
				Det = Math.Abs(A00 * A11 - A01 * A01);
			}

			float B0 = Vector3.Dot(diff, Edge0);
			float B1 = Vector3.Dot(diff, Edge1);
			float C = Vector3.Dot(diff, diff);

			// These are the unnormalised barycentric weights, scaled by Det. The branches below
			// pick the region around the triangle that P projects into, and clamp to a vertex or
			// an edge there.
			u = A01 * B1 - A11 * B0;
			v = A01 * B0 - A00 * B1;
			float sqrDistance;

			// u + v <= Det puts the projection on the near side of edge 1->2; the else branch
			// handles points beyond that edge.
			if (u + v <= Det) {
				if (u < 0.0f) {
					if (v < 0.0f) {
						if (B0 < 0.0f) {
							v = 0.0f;
							if (-B0 >= A00) {
								u = 1.0f;
								sqrDistance = A00 + 2.0f * B0 + C;
							} else {
								u = -B0 / A00;
								sqrDistance = B0 * u + C;
							}
						} else {
							u = 0.0f;
							if (B1 >= 0.0f) {
								v = 0.0f;
								sqrDistance = C;
							} else if (-B1 >= A11) {
								v = 1.0f;
								sqrDistance = A11 + 2.0f * B1 + C;
							} else {
								v = -B1 / A11;
								sqrDistance = B1 * v + C;
							}
						}
					} else {
						u = 0.0f;
						if (B1 >= 0.0f) {
							v = 0.0f;
							sqrDistance = C;
						} else if (-B1 >= A11) {
							v = 1.0f;
							sqrDistance = A11 + 2.0f * B1 + C;
						} else {
							v = -B1 / A11;
							sqrDistance = B1 * v + C;
						}
					}
				} else if (v < 0.0f) {
					v = 0.0f;
					if (B0 >= 0.0f) {
						u = 0.0f;
						sqrDistance = C;
					} else if (-B0 >= A00) {
						u = 1.0f;
						sqrDistance = A00 + 2.0f * B0 + C;
					} else {
						u = -B0 / A00;
						sqrDistance = B0 * u + C;
					}
				} else if (Det == 0) {
					u = 0.0f;
					v = 0.0f;
					sqrDistance = float.MaxValue;
				} else {
					float invDet = 1.0f / Det;
					u *= invDet;
					v *= invDet;
					sqrDistance = u * (A00 * u + A01 * v + 2.0f * B0) +
						v * (A01 * u + A11 * v + 2.0f * B1) + C;

				}
			} else {
				float tmp0, tmp1, numer, denom;

				if (u < 0.0f) {
					tmp0 = A01 + B0;
					tmp1 = A11 + B1;
					if (tmp1 > tmp0) {
						numer = tmp1 - tmp0;
						// This is the squared length of edge 1->2, used to clamp the parameter to
						// that edge between 0 and 1.
						denom = A00 - 2.0f * A01 + A11;
						if (numer >= denom) {
							u = 1.0f;
							v = 0;
							sqrDistance = A00 + 2.0f * B0 + C;
						} else {
							u = numer / denom;
							v = 1.0f - u;
							sqrDistance = u *
								(A00 * u + A01 * v + 2.0f * B0) +
								v * (A01 * u + A11 * v + 2.0f * B1) + C;
						}
					} else {
						u = 0.0f;
						if (tmp1 <= 0.0f) {
							v = 1.0f;
							sqrDistance = A11 + 2.0f * B1 + C;
						} else if (B1 >= 0.0f) {
							v = 0.0f;
							sqrDistance = C;
						} else {
							v = -B1 / A11;
							sqrDistance = B1 * v + C;
						}
					}
				} else if (v < 0.0f) {
					tmp0 = A01 + B1;
					tmp1 = A00 + B0;
					if (tmp1 > tmp0) {
						numer = tmp1 - tmp0;
						denom = A00 - 2.0f * A01 + A11;
						if (numer >= denom) {
							v = 1.0f;
							u = 0.0f;
							sqrDistance = A11 + 2.0f * B1 + C;
						} else {
							v = numer / denom;
							u = 1.0f - v;
							sqrDistance = u *
								(A00 * u + A01 * v + 2.0f * B0) +
								v * (A01 * u + A11 * v + 2.0f * B1) + C;
						}
					} else {
						v = 0.0f;
						if (tmp1 <= 0.0f) {
							u = 1.0f;
							sqrDistance = A00 + 2.0f * B0 + C;
						} else if (B0 >= 0.0f) {
							u = 0.0f;
							sqrDistance = C;
						} else {
							u = -B0 / A00;
							sqrDistance = B0 * u + C;
						}
					}
				} else {
					numer = A11 + B1 - A01 - B0;
					if (numer <= 0.0f) {
						u = 0.0f;
						v = 1.0f;
						sqrDistance = A11 + 2.0f * B1 + C;
					} else {
						denom = A00 - 2.0f * A01 + A11;
						if (numer >= denom) {
							u = 1.0f;
							v = 0.0f;
							sqrDistance = A00 + 2.0f * B0 + C;
						} else {
							u = numer / denom;
							v = 1.0f - u;
							sqrDistance = u *
								(A00 * u + A01 * v + 2.0f * B0) +
								v * (A01 * u + A11 * v + 2.0f * B1) + C;

						}
					}
				}
			}

			return sqrDistance;
		}

		private void CalculateAABB() {
			// Extents start at float.MaxValue and float.MinValue so that the first vertex always
			// replaces them.
			float[] minCorner = new float[3] { float.MaxValue, float.MaxValue, float.MaxValue };
			float[] maxCorner = new float[3] { float.MinValue, float.MinValue, float.MinValue };
			float curr = 0f;

			for (int i = 0; i < 3; i++) {
				curr = Points[i].X;
				if (curr < minCorner[0]) minCorner[0] = curr;
				if (curr > maxCorner[0]) maxCorner[0] = curr;

				curr = Points[i].Y;
				if (curr < minCorner[1]) minCorner[1] = curr;
				if (curr > maxCorner[1]) maxCorner[1] = curr;

				curr = Points[i].Z;
				if (curr < minCorner[2]) minCorner[2] = curr;
				if (curr > maxCorner[2]) maxCorner[2] = curr;
			}

			min = new Vector3(minCorner[0], minCorner[1], minCorner[2]);
			max = new Vector3(maxCorner[0], maxCorner[1], maxCorner[2]);
			isAABBDirty = false;
		}
	}

}
