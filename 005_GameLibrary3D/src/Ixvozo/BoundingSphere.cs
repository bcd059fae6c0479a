using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Ixvozo {
    /// <summary>
    /// A bounding sphere.
    /// </summary>
    internal class BoundingSphere {
        #region member fields
        Vector3 center;
        float radius;
        float radiusSquared;
        #endregion

        #region constructors
        /// <summary>
        /// Defaults to a unit sphere at the origin; radiusSquared must always equal radius squared.
        /// </summary>
        public BoundingSphere() {
            center = Vector3.Empty;
            radius = 1;
            radiusSquared = 1;
        }
        public BoundingSphere(Vector3 CenterPoint, float Radius) {
            center = CenterPoint;
            radius = Radius;
            radiusSquared = Radius * Radius;
        }
        #endregion

        #region properties
        public Vector3 CenterPoint {
            get { return center; }
            set { center = value; }
        }

        public float Radius {
            get { return radius; }
            // Keeps radiusSquared in step; the center setter needs no such update.
            set { radius = value; radiusSquared = value * value; }
        }
        #endregion

        #region methods
        public void Scale(Vector3 Scale) {
            // Uses the largest axis factor so the sphere still encloses a non-uniformly scaled
            // object: a scale of (1,3,2) triples the radius.
            radius *= Math.Max(Math.Max(Scale.X, Scale.Y), Scale.Z);
            radiusSquared = radius * radius;
        }
        public BoundingSphere Clone() {
            return new BoundingSphere(center, radius);
        }
        /// <summary>
        /// Checks if a sphere with the given center and radius intersects this one.
        /// </summary>
        public bool Intersects(Vector3 Center, float Radius) {
            Vector3 d3 = Center - center;
            double ss = d3.LengthSq();
            // Squared distances are compared, so spheres that only touch count as intersecting.
            double rr = (radius + Radius) * (radius + Radius);
            return ss <= rr;
        }
        /// <summary>
        /// Checks if another bounding sphere intersects this one.
        /// </summary>
        public bool Intersects(BoundingSphere sphere) {
            Vector3 d3 = sphere.center - center;
            double ss = d3.LengthSq();
            double rr = (radius + sphere.radius) * (radius + sphere.radius);
            return ss <= rr;
        }
        /// <summary>
        /// Pretty obvious. Checks if point is within bounding sphere.
        /// </summary>
        public bool IntersectsPoint(Vector3 vector) {
            Vector3 d = (vector - center);
            return d.LengthSq() <= radiusSquared;
        }

        /// <summary>
        /// Checks if bounding sphere intersects the plane.
        /// </summary>
        public bool IntersectsPlane(Plane plane) {
            // Treats plane.Dot as the signed distance, which holds only for a normalised plane.
            return Math.Abs(plane.Dot(center)) <= radius;
        }

        /// <summary>
        /// Checks if bounding sphere intersects an axis aligned bounding box.
        /// </summary>
        public bool IntersectsBoundingBox(Vector3 BoundingBoxMin, Vector3 BoundingBoxMax) {
            // Each test rejects only when the center lies outside the slab by more than the radius
            // on that axis. Near box corners this can report a hit the exact test would not.
            if (center.X < BoundingBoxMin.X && BoundingBoxMin.X - center.X > radius) {
                return false;
            }
            if (center.X > BoundingBoxMax.X && center.X - BoundingBoxMax.X > radius) {
                return false;
            }
            if (center.Y < BoundingBoxMin.Y && BoundingBoxMin.Y - center.Y > radius) {
                return false;
            }
            if (center.Y > BoundingBoxMax.Y && center.Y - BoundingBoxMax.Y > radius) {
                return false;
            }
            if (center.Z < BoundingBoxMin.Z && BoundingBoxMin.Z - center.Z > radius) {
                return false;
            }
            if (center.Z > BoundingBoxMax.Z && center.Z - BoundingBoxMax.Z > radius) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if a ray intersects the bounding sphere.
        /// A zero-length direction never intersects.
        /// </summary>
        public bool IntersectsRay(Vector3 RayOrigin, Vector3 RayDirection) {
            if (RayDirection.LengthSq() == 0) {
                return false;
            }

            return Geometry.SphereBoundProbe(center,radius, RayOrigin, RayDirection);
        }
        #endregion
    }
}
