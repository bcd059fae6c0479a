/*
 * Stores items of type T in an octree of axis-aligned boxes, placing each item at the deepest
 * volume where it overlaps a single child. A tree is built by constructing a root box and calling
 * Split, which divides a box into eight equal octants linked back to their parent. AddNode then
 * pushes each item down through the children while its box overlaps exactly one child, and
 * otherwise keeps it at the current level. QueryAABB and QuerySphere walk the same tree, skipping
 * any subtree whose box misses the query and gathering the whole node lists of the volumes they
 * reach. Prune, Remove, Clear and Reset shrink or empty the tree, EnsureFit widens a single
 * volume's bounds, and spheres are first turned into their enclosing box.
 */
using System;
using Microsoft.DirectX;
using System.Collections.Generic;

namespace Game3D.Collision
{
    /// <summary>
    /// Axis-aligned bounding volume tree used for space partitioning and intersection tests.
    /// </summary>
    class BoundingVolume<T>
    {
        /// <summary>
        /// Set only by Split on the octants it creates; stays null for a volume built directly, and
        /// GetNodes(true) stops its upward walk there.
        /// </summary>
        BoundingVolume<T> parent;
        /// <summary>
        /// Empty for a leaf, and AddNode stores every item it receives directly in a volume whose
        /// list is empty, so this list decides whether items go further down.
        /// </summary>
        List<BoundingVolume<T>> children;
        /// <summary>
        /// On a leaf this holds everything routed here; on an inner volume it holds items whose box
        /// overlaps two or more children, or none of them.
        /// </summary>
        List<T> nodes;

        /// <summary>
        /// Kept with min &lt;= max on each axis by the float and corner constructors; the Vector3
        /// constructor takes its arguments as given, and EnsureFit only widens them.
        /// </summary>
        Vector3 min;
        Vector3 max;

        // Helper variables used for space partitioning and culling.
        Vector3 boundingSphereCenter;
        /// <summary>
        /// Squared half-diagonal of the box, recomputed by CalculateBoundingSphere each time min or
        /// max change.
        /// </summary>
        float boundingSphereRadiusSq;

        /// <summary>
        /// Leaves min and max at their zero defaults and the sphere fields unset.
        /// </summary>
        BoundingVolume()
        {
            children = new List<BoundingVolume<T>>(8);
            nodes = new List<T>();
        }

        /// <summary>
        /// Uses the corners exactly as passed, with no per-axis ordering, so the intersection tests
        /// only behave if Min &lt;= Max on every axis.
        /// </summary>
        internal BoundingVolume(Vector3 Min, Vector3 Max)
        {
            children = new List<BoundingVolume<T>>(8);
            nodes = new List<T>();

            min = Min;
            max = Max;

            CalculateBoundingSphere();
        }

        /// <summary>
        /// Each axis pair is ordered, so the corners may arrive in either order; for example, minX
        /// 5 and maxX 2 give min.X 2 and max.X 5.
        /// </summary>
        internal BoundingVolume(float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            children = new List<BoundingVolume<T>>(8);
            nodes = new List<T>();

            min = new Vector3(minX < maxX ? minX : maxX, minY < maxY ? minY : maxY, minZ < maxZ ? minZ : maxZ);
            max = new Vector3(maxX > minX ? maxX : minX, maxY > minY ? maxY : minY, maxZ > minZ ? maxZ : minZ);

            CalculateBoundingSphere();
        }

        /// <summary>
        /// Extents may be negative, and each axis spans from Corner to Corner plus the extent in
        /// whichever direction that goes; for example, Corner.X 4 with Width -3 gives X from 1 to
        /// 4. Split builds its octants with this constructor.
        /// </summary>
        internal BoundingVolume(Vector3 Corner, float Width, float Height, float Depth)
        {
            children = new List<BoundingVolume<T>>(8);
            nodes = new List<T>();

            float minX = Math.Min(Corner.X, Corner.X + Width);
            float maxX = Math.Max(Corner.X, Corner.X + Width);
            float minY = Math.Min(Corner.Y, Corner.Y + Height);
            float maxY = Math.Max(Corner.Y, Corner.Y + Height);
            float minZ = Math.Min(Corner.Z, Corner.Z + Depth);
            float maxZ = Math.Max(Corner.Z, Corner.Z + Depth);

            min = new Vector3(minX, minY, minZ);
            max = new Vector3(maxX, maxY, maxZ);

            CalculateBoundingSphere();
        }

        public BoundingVolume<T> Parent
        {
            get { return parent; }
        }

        public Vector3 Min
        {
            get { return min; }
        }

        public Vector3 Max
        {
            get { return max; }
        }

        public float Width
        {
            get { return max.X - min.X; }
        }

        public float Height
        {
            get { return max.Y - min.Y; }
        }

        public float Depth
        {
            get { return max.Z - min.Z; }
        }

        /// <summary>
        /// Returns the live list, so changes made through it alter the tree directly.
        /// </summary>
        public List<BoundingVolume<T>> Children
        {
            get { return children; }
        }

        public List<T> QuerySphere(Vector3 Position, float Radius)
        {
            List<T> list = new List<T>(nodes.Count);
            QuerySphere(list, Position, Radius);
            return list;
        }

        /// <summary>
        /// The sphere is widened to its enclosing box before the test, so volumes touching only the
        /// box's corner regions are reached too.
        /// </summary>
        public void QuerySphere(List<T> List, Vector3 Position, float Radius)
        {
            // Calculate the AAB of the sphere as well!
            Vector3[] bounds = CalculateSphereAABB(Position, Radius);

            QueryAABB(List, bounds[0], bounds[1]);
        }

        public List<T> QueryAABB(Vector3 MinExtent, Vector3 MaxExtent)
        {
            List<T> list = new List<T>(nodes.Count);
            QueryAABB(list, MinExtent, MaxExtent);
            return list;
        }

        public void QueryAABB(List<T> List, Vector3 MinExtent, Vector3 MaxExtent)
        {
            // A miss here cuts off the whole subtree, which depends on each child lying inside its
            // parent's box as Split builds them.
            if (!IntersectsBox(MinExtent, MaxExtent))
                return;

            // Depth-first: the results of the children come before this volume's own items.
            // Children with no items and no children are skipped without a box test.
            foreach (BoundingVolume<T> e in children)
                if (e.nodes.Count > 0 || e.children.Count > 0)
                    e.QueryAABB(List, MinExtent, MaxExtent);

            // Items are not tested one by one, so every item of a reached volume is returned,
            // whether or not its own box meets the query.
            foreach (T t in nodes)
                List.Add(t);
        }

        /// <summary>
        /// Returns the stored list itself, so adding to it or clearing it changes this volume.
        /// </summary>
        public List<T> GetNodes()
        {
            return nodes;
        }

        public List<T> GetNodes(bool ThisLevelAndUp)
        {
            if (!ThisLevelAndUp)
                return GetNodes();

            List<T> list = new List<T>();

            // Collects this volume's items first, then each ancestor's, up to the volume whose
            // parent is null.
            for (BoundingVolume<T> cur = this; cur != null; cur = cur.parent)
                list.AddRange(cur.nodes);

            return list;
        }

        /// <summary>
        /// Removes the node from this volume's node list and optionally from all children.
        /// </summary>
        public void Remove(T Node, bool Recursive)
        {
            // List.Remove drops only the first matching entry, so a node added twice needs two
            // calls.
            nodes.Remove(Node);

            if (!Recursive)
                return;

            // Visits every child rather than following the node's box, so it finds the node
            // wherever AddNode placed it.
            foreach (BoundingVolume<T> e in children)
                e.Remove(Node, true);
        }

        /// <summary>
        /// Removes all children and nodes.
        /// </summary>
        public void Reset()
        {
            // Clear empties the items of every descendant first; the new list then drops the whole
            // subtree, leaving this volume a leaf with unchanged bounds.
            Clear();
            children = new List<BoundingVolume<T>>(8);
        }

        /// <summary>
        /// Removes all nodes.
        /// </summary>
        public void Clear()
        {
            // Keeps the tree shape, so a later AddNode still routes items through the existing
            // children.
            nodes.Clear();
            foreach (BoundingVolume<T> e in children)
                e.Clear();
        }

        public BoundingVolume<T> AddNode(Vector3 Position, float Radius, T Node)
        {
            Vector3[] extents = CalculateSphereAABB(Position, Radius);
            return AddNode(extents[0], extents[1], Node);
        }

        public BoundingVolume<T> AddNode(Vector3 MinExtent, Vector3 MaxExtent, T Node)
        {
            // A leaf keeps every item handed to it, even one whose box lies partly or wholly
            // outside the leaf.
            if (children.Count == 0)
            {
                nodes.Add(Node);
                return this;
            }

            BoundingVolume<T> intersected = null;

            foreach (BoundingVolume<T> vol in children)
                if (vol.IntersectsBox(MinExtent, MaxExtent))
                {
                    // A second overlapping child was found. For example, with a root from 0 to 8
                    // split into 4-unit octants, an item spanning X 3..5 and Y, Z 1..2 overlaps
                    // the octants at (0,0,0) and (4,0,0), so it stays at the root. Because
                    // IntersectsBox counts touching as overlap, an item ending exactly at X 4 also
                    // stays here.
                    if (intersected != null)
                    {
                        // We've surpassed the single child intersection, meaning that this
                        // object intersects multiple child volumes. So we just put it in this
                        // volume's node list.

                        nodes.Add(Node);
                        return this;
                    }

                    // First overlapping child; the loop keeps scanning to make sure no second
                    // child also overlaps.
                    intersected = vol;
                }

            if (intersected != null)
            {
                // We found the matching child volume, pass it along!
                intersected.AddNode(MinExtent, MaxExtent, Node);
                // Returns this volume, not the one the item finally lands in; the return value of
                // the child's call is dropped.
                return this;
            }
            else
            {
                // We didn't find this node's child volume, meaning that it probably
                // is entirely outside the root volume, or just close "enough".

                nodes.Add(Node);
                // Null marks that no child overlapped, but the item is still stored here, so a
                // null result does not mean the add failed.
                return null;
            }
        }

        /// <summary>
        /// Depth counts levels. Split(2) on a 16-unit cube gives 8 children of 8 units, each split
        /// once more into 64 grandchildren of 4 units. A negative Depth never reaches zero, so
        /// splitting goes on until Split() refuses at the 1-unit edge limit.
        /// </summary>
        public void Split(int Depth)
        {
            if (Depth == 0)
                return;

            Split();
            Depth--;

            // Stops before the children are visited once the last requested level has been split.
            if (Depth == 0)
                return;

            foreach (BoundingVolume<T> e in children)
                e.Split(Depth);
        }

        /// <summary>
        /// Refuses when any edge is 1 unit or shorter; a 2x2x1 box is not split. Items already
        /// stored here stay in place, and only items added afterwards are routed into the new
        /// octants.
        /// </summary>
        public void Split()
        {
            // This function splits the node into 8 children, as long as the
            // bounding volume has an edge length larger than the min. size.

            if (this.Width <= 1.0f || this.Height <= 1.0f || this.Depth <= 1.0f)
                return;

            // Calculate child node and bounding volume parameters.
            float w = (max.X - min.X) * 0.5f;
            // Half-extents per axis; for example, min (0,0,0) and max (8,4,2) give 4, 2 and 1, so
            // the resulting octants have depth 1 and will not split further.
            float h = (max.Y - min.Y) * 0.5f;
            float d = (max.Z - min.Z) * 0.5f;

            // Each octant's corner is min plus either zero or one half-extent per axis. In the
            // order below X varies first, then Z, then Y.
            float x = min.X;
            float y = min.Y;
            float z = min.Z;

            // Add the eight boxes!
            children.Add(new BoundingVolume<T>(new Vector3(x, y, z), w, h, d));
            children.Add(new BoundingVolume<T>(new Vector3(x + w, y, z), w, h, d));
            children.Add(new BoundingVolume<T>(new Vector3(x, y, z + d), w, h, d));
            children.Add(new BoundingVolume<T>(new Vector3(x + w, y, z + d), w, h, d));
            children.Add(new BoundingVolume<T>(new Vector3(x, y + h, z), w, h, d));
            children.Add(new BoundingVolume<T>(new Vector3(x + w, y + h, z), w, h, d));
            children.Add(new BoundingVolume<T>(new Vector3(x, y + h, z + d), w, h, d));
            children.Add(new BoundingVolume<T>(new Vector3(x + w, y + h, z + d), w, h, d));

            // Set parents!
            foreach (BoundingVolume<T> vol in children)
                vol.parent = this;
        }

        public void Prune()
        {
            // With MinCount 0 no child ever moves its items up, so this only removes children that
            // are empty.
            Prune(0);
        }

        /// <summary>
        /// Removes empty child nodes recursively.
        /// </summary>
        /// <param name="MinCount">Minimum amount of nodes a child should have, moving them up if they have less than this and destroying the child.</param>
        public void Prune(int MinCount)
        {
            // Remove empty child nodes recursively!
            foreach (BoundingVolume<T> vol in children)
                vol.Prune(MinCount);

            // And remove the now empty child nodes from this node!
            for (int i = children.Count - 1; i >= 0; i--)
            {
                // Children were pruned first, so a child emptied by its own pruning is removed in
                // this same call. The loop runs backwards so that RemoveAt does not shift entries
                // still to be visited.
                BoundingVolume<T> vol = children[i];

                // Move back to our node list if it has less than this many child nodes.
                if (vol.nodes.Count > 0 && vol.nodes.Count < MinCount)
                {
                    // For example, with MinCount 3 a child holding 2 items hands them to this
                    // volume, while a child holding 0 or 3 or more keeps them. A child that gives
                    // up its items but still has children of its own is kept.
                    nodes.AddRange(vol.nodes);
                    vol.nodes.Clear();
                }

                if (vol.nodes.Count == 0 && vol.children.Count == 0)
                    children.RemoveAt(i);
            }

            // Releases spare capacity left after the removals and the items moved up.
            children.TrimExcess();
            nodes.TrimExcess();
        }

        public void EnsureFit(Vector3 Position, float Radius)
        {
            EnsureFit(CalculateSphereAABB(Position, Radius));
        }

        public void EnsureFit(Vector3 MinExtent, Vector3 MaxExtent)
        {
            EnsureFit(new Vector3[] { MinExtent, MaxExtent });
        }

        /// <summary>
        /// Only this volume's bounds grow; its children keep theirs. Both points are folded in, so
        /// their order does not matter, and only the first two entries are read. For example, box
        /// 0..1 with extents (-2,0,0) and (0.5,3,0.5) becomes min (-2,0,0) and max (1,3,1).
        /// </summary>
        public void EnsureFit(Vector3[] Extents)
        {
            for (int i = 0; i < 2; i++)
            {
                min.X = min.X < Extents[i].X ? min.X : Extents[i].X;
                min.Y = min.Y < Extents[i].Y ? min.Y : Extents[i].Y;
                min.Z = min.Z < Extents[i].Z ? min.Z : Extents[i].Z;
                max.X = max.X > Extents[i].X ? max.X : Extents[i].X;
                max.Y = max.Y > Extents[i].Y ? max.Y : Extents[i].Y;
                max.Z = max.Z > Extents[i].Z ? max.Z : Extents[i].Z;
            }

            CalculateBoundingSphere();
        }

        /// <summary>
        /// Lists, in pre-order, the volumes that hold at least one item; volumes with only children
        /// are passed through but not listed.
        /// </summary>
        public List<BoundingVolume<T>> Walk()
        {
            List<BoundingVolume<T>> list = new List<BoundingVolume<T>>(nodes.Count);
            Walk(list);
            return list;
        }

        /// <summary>
        /// Bounds are inclusive, so a point on a face counts as inside.
        /// </summary>
        public bool IntersectsPoint(Vector3 Point)
        {
            if (Point.X < this.min.X || Point.X > this.max.X)
                return false;

            if (Point.Y < this.min.Y || Point.Y > this.max.Y)
                return false;

            if (Point.Z < this.min.Z || Point.Z > this.max.Z)
                return false;

            return true;
        }

        public bool IntersectsRay(Vector3 RayOrigin, Vector3 RayDirection)
        {
            float bestLength = 0.0f;
            float length;
            bool matched = false;
            Vector3 intersection;

            // Check if the origin is already inside the volume.
            if (this.IntersectsPoint(RayOrigin))
                return true;

            // Check each axial plane and see where the intersection point lies (if any).
            // Checking if the other two axial components lie within the range is done after
            // the intersection test.

            // X-axial planes
            if (RayOrigin.X < min.X && RayDirection.X > 0.0f)
            {
                // The sign checks above make the ray parameter positive. For example, origin
                // (-5,0.5,0.5) and direction (2,0,0) against box 0..1 give length 2.5 and the
                // point (0,0.5,0.5), which lies in the Y and Z ranges, so the result is true.
                length = (min.X - RayOrigin.X) / RayDirection.X;

                if (length > 0.0f)
                {
                    intersection = RayOrigin + RayDirection * length;

                    // The other two axes are checked inclusively, so a ray grazing an edge counts,
                    // and the first face hit returns true.
                    if (intersection.Y >= min.Y && intersection.Y <= max.Y && intersection.Z >= min.Z && intersection.Z <= max.Z)
                        if (!matched || length < bestLength)
                            return true;
                }
            }

            // A zero direction component on an axis skips both faces of that axis, since the ray
            // can never reach them.
            if (RayOrigin.X > max.X && RayDirection.X < 0.0f)
            {
                length = (max.X - RayOrigin.X) / RayDirection.X;

                if (length > 0.0f)
                {
                    intersection = RayOrigin + RayDirection * length;

                    if (intersection.Y >= min.Y && intersection.Y <= max.Y && intersection.Z >= min.Z && intersection.Z <= max.Z)
                        if (!matched || length < bestLength)
                            return true;
                }
            }

            // Y-axial planes
            if (RayOrigin.Y < min.Y && RayDirection.Y > 0.0f)
            {
                length = (min.Y - RayOrigin.Y) / RayDirection.Y;

                if (length > 0.0f)
                {
                    intersection = RayOrigin + RayDirection * length;

                    if (intersection.X >= min.X && intersection.X <= max.X && intersection.Z >= min.Z && intersection.Z <= max.Z)
                        if (!matched || length < bestLength)
                            return true;
                }
            }

            if (RayOrigin.Y > max.Y && RayDirection.Y < 0.0f)
            {
                length = (max.Y - RayOrigin.Y) / RayDirection.Y;

                if (length > 0.0f)
                {
                    intersection = RayOrigin + RayDirection * length;

                    if (intersection.X >= min.X && intersection.X <= max.X && intersection.Z >= min.Z && intersection.Z <= max.Z)
                        if (!matched || length < bestLength)
                            return true;
                }
            }

            // Z-axial planes
            if (RayOrigin.Z < min.Z && RayDirection.Z > 0.0f)
            {
                length = (min.Z - RayOrigin.Z) / RayDirection.Z;

                if (length > 0.0f)
                {
                    intersection = RayOrigin + RayDirection * length;

                    if (intersection.X >= min.X && intersection.X <= max.X && intersection.Y >= min.Y && intersection.Y <= max.Y)
                        if (!matched || length < bestLength)
                            return true;
                }
            }

            if (RayOrigin.Z > max.Z && RayDirection.Z < 0.0f)
            {
                length = (max.Z - RayOrigin.Z) / RayDirection.Z;

                if (length > 0.0f)
                {
                    intersection = RayOrigin + RayDirection * length;

                    if (intersection.X >= min.X && intersection.X <= max.X && intersection.Y >= min.Y && intersection.Y <= max.Y)
                        if (!matched || length < bestLength)
                            return true;
                }
            }

            // No face turned toward the origin was hit within the box.
            return false;
        }

        /// <summary>
        /// Compares the gap on each axis with the radius separately, which tests the sphere's
        /// enclosing box. For example, box 0..1 and center (2,2,2) with radius 1.2 pass on every
        /// axis (gap 1), though the true distance to the corner is about 1.73.
        /// </summary>
        public bool IntersectsSphere(Vector3 Center, float Radius)
        {
            // X axis
            if (Center.X < this.min.X && this.min.X - Center.X > Radius)
                return false;

            if (Center.X > this.max.X && Center.X - this.max.X > Radius)
                return false;

            // Y axis
            if (Center.Y < this.min.Y && this.min.Y - Center.Y > Radius)
                return false;

            if (Center.Y > this.max.Y && Center.Y - this.max.Y > Radius)
                return false;

            // Z axis
            if (Center.Z < this.min.Z && this.min.Z - Center.Z > Radius)
                return false;

            if (Center.Z > this.max.Z && Center.Z - this.max.Z > Radius)
                return false;

            return true;
        }

        /// <summary>
        /// Touching counts, so boxes that share only a face, an edge or a corner intersect.
        /// MinExtent must not exceed MaxExtent on any axis.
        /// </summary>
        public bool IntersectsBox(Vector3 MinExtent, Vector3 MaxExtent)
        {
            // Termination tests
            if (MinExtent.X > this.max.X || MinExtent.Y > this.max.Y || MinExtent.Z > this.max.Z)
                return false;
            if (MaxExtent.X < this.min.X || MaxExtent.Y < this.min.Y || MaxExtent.Z < this.min.Z)
                return false;

            return true;
        }

        public bool IntersectsBox(BoundingVolume<T> Volume)
        {
            return IntersectsBox(Volume.Min, Volume.Max);
        }

        /// <summary>
        /// Pre-order: this volume is listed before its descendants.
        /// </summary>
        private void Walk(List<BoundingVolume<T>> List)
        {
            // Add us if we contain stuff!
            if (nodes.Count > 0)
                List.Add(this);

            // Loop through each child
            foreach (BoundingVolume<T> vol in children)
                vol.Walk(List);
        }

        private void CalculateBoundingSphere()
        {
            // For example, min (0,0,0) and max (2,2,2) give center (1,1,1) and squared radius 3.
            boundingSphereCenter = Vector3.Multiply(max + min, 0.5f);
            boundingSphereRadiusSq = (max - boundingSphereCenter).LengthSq();
        }

        /// <summary>
        /// Returns min at index 0 and max at index 1, the layout that AddNode, QuerySphere and
        /// EnsureFit index into. For example, position (1,2,3) with radius 0.5 gives (0.5,1.5,2.5)
        /// and (1.5,2.5,3.5).
        /// </summary>
        private Vector3[] CalculateSphereAABB(Vector3 Position, float Radius)
        {
            // These locals hide the fields of the same name, so the volume's own bounds are
            // untouched.
            Vector3 min = Vector3.Empty;
            Vector3 max = Vector3.Empty;
            float coordinate = 0.0f;

            coordinate = Position.X;
            min.X = coordinate - Radius;
            max.X = coordinate + Radius;

            coordinate = Position.Y;
            min.Y = coordinate - Radius;
            max.Y = coordinate + Radius;

            coordinate = Position.Z;
            min.Z = coordinate - Radius;
            max.Z = coordinate + Radius;

            return new Vector3[] { min, max};
        }
    }
}
