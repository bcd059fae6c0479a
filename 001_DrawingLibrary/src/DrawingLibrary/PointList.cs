using System.Drawing;
using KPL.Extensibility;
using System.Collections.Generic;
using System;

namespace DrawingLibrary
{
    /// <summary>
    /// PointList class that manages point list.
    /// </summary>
    [NamespaceAlias("Drawing")]
    [Extension]
    public class PointList : System.Collections.IEnumerable
    {
        /// <summary>
        /// Programs use 1-based indices, and every indexed member subtracts 1.
        /// </summary>
        internal List<Point> Points;

        /// <summary>
        /// Construct a PointList class.
        /// Note that PointList allows for duplicate points.
        /// </summary>
        public PointList()
        {
            this.Points = new List<Point>();
        }

        internal PointList(IEnumerable<Point> Points)
        {
            // The sequence is copied into a new list, but the Point objects are shared with the
            // caller.
            this.Points = new List<Point>(Points);
        }

        internal PointList(IEnumerable<PointF> Points)
        {
            // A null sequence gives an empty list. Each PointF is wrapped with the default colour.
            this.Points = new List<Point>();
            if(Points != null) {
                foreach(PointF point in Points) {
                    Add(new Point(point));
                }
            }
        }

        public Polygon CreatePolygon()
        {
            Polygon polygon = new Polygon();
            for(int i = 0; i < this.Points.Count; i++) {
                Point p = this.Points[i];
                // Coordinates truncate when added, so (2.7, -1.5) becomes (2, -1).
                polygon.AddPoint((int)p.X, (int)p.Y);
            }
            return polygon;
        }

        /// <summary>
        /// Property that returns the number of point in the point list.
        /// </summary>
        public int Count
        {
            get
            {
                return this.Points.Count;
            }
        }

        /// <summary>
        /// Set the point of specified index to the specified value.
        /// </summary>
        public void SetItem(int Index, Point Value)
        {
            if (Index < 1 || Index > this.Points.Count) { throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0])); }
            // This stores the caller's point itself, unlike Add and Insert, which store clones.
            this.Points[Index - 1] = Value;
        }

        public Point Item(int Index)
        {
            if (Index < 1 || Index > this.Points.Count) { throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0])); }
            return this.Points[Index - 1];
        }

        /// <summary>
        /// Clear the point list.
        /// </summary>
        public void Clear()
        {
            this.Points.Clear();
        }

        /// <summary>
        /// Add a point into the point list.
        /// </summary>
        /// <param name="Point">The point to be added.</param>
        public void Add(Point Point)
        {
            // Storing a clone means later changes to the caller's point leave the list untouched.
            this.Points.Add(Point.Clone());
        }

        public void AddNew(double X, double Y)
        {
            this.Points.Add(new Point(X, Y));
        }

        public void AddList(PointList List)
        {
            // Enumerating a list while adding to it throws, so a list cannot be added to itself.
            foreach (Point p in List)
            {
                Add(p);
            }
        }
        
        /// <summary>
        /// Insert a point into the point list at the specified index.
        /// </summary>
        /// <param name="Index">The index the point to be inserted.</param>
        /// <param name="Value">The point to be inserted.</param>
        public void Insert(int Index, Point Value)
        {
            if (Index < 1 || Index > this.Points.Count) { throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0])); }
            // The new point goes before the item currently at Index.
            this.Points.Insert(Index - 1, Value.Clone());
        }

        /// <summary>
        /// Remove a point from the point list.
        /// </summary>
        /// <param name="Point">The point to remove.</param>
        public void Remove(Point Point)
        {
            // The loop walks backward so that RemoveAt does not shift items it has yet to visit.
            // Every point within Equals' tolerance is removed, not just the first.
            for (int i = this.Points.Count - 1; i >= 0; --i)
            {
                if (this.Points[i].Equals(Point))
                {
                    this.Points.RemoveAt(i);
                }
            }
        }

        public Point RemoveAt(int Index)
        {
            if (Index < 1 || Index > this.Points.Count) { throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0])); }
            var obj = this.Points[Index - 1];
            this.Points.RemoveAt(Index - 1);
            return obj;
        }

        /// <summary>
        /// Reverse the order of the point list.
        /// </summary>
        public void Reverse()
        {
            this.Points.Reverse();
        }

        /// <summary>
        /// Check if a specified point is in the point list.
        /// </summary>
        /// <param name="Point">The point to be checked.</param>
        /// <returns>True if it existed, false if not.</returns>
        public bool Contains(Point Point)
        {
            // List.Contains goes through IEquatable<Point>, which compares coordinates exactly.
            // Remove uses the tolerant public Equals instead.
            return this.Points.Contains(Point);
        }

        /// <summary>
        /// Returns the circle that contains all of the points.
        /// </summary>
        /// <returns>Circle</returns>
        public Circle GetBoundingCircle()
        {
            return CircleFitting.FitMinimumCircle(this.Points);
        }

        [KPL.Extensibility.HiddenMember]
        public Point[] items
        {
            get
            {
                // Each read builds a new array, but the points in it are shared with the list.
                return this.Points.ToArray();
            }
        }

        internal PointF[] ToNativePoints()
        {
            PointF[] array = new PointF[this.Points.Count];
            for (int i = 0; i < this.Points.Count; ++i)
            {
                array[i] = this.Points[i].GetNativePoint();
            }
            return array;
        }

        /// <summary>
        /// Private class IEnumerable implement.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.Points.GetEnumerator();
        }
    }
}
