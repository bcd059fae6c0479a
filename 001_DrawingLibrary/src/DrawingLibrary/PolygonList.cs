using KPL.Extensibility;
using System.Collections.Generic;

namespace DrawingLibrary
{
    /// <summary>
    /// PolygonList class that manages polygon list.
    /// </summary>
    [Extension]
    [NamespaceAlias("Drawing")]
    public class PolygonList : System.Collections.IEnumerable
    {
        /// <summary>
        /// Polygons are stored by reference, without cloning. Changes made through a list show in
        /// every place that holds the same polygon.
        /// </summary>
        internal List<Polygon> Polygons;

        /// <summary>
        /// Construct a PolygonList class.
        /// </summary>
        public PolygonList()
        {
            this.Polygons = new List<Polygon>();
        }

        /// <summary>
        /// Property that returns the number of polygon in the polygon list.
        /// </summary>
        public int Count
        {
            get
            {
                return this.Polygons.Count;
            }
        }

        /// <summary>
        /// Set the polygon of specified index to the specified value.
        /// </summary>
        public void SetItem(int Index, Polygon Value)
        {
            if (Index < 1 || Index > this.Polygons.Count) { throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0])); }
            // Programs use 1-based indices, so 1 maps to element 0.
            this.Polygons[Index - 1] = Value;
        }

        public Polygon Item(int Index)
        {
            if (Index < 1 || Index > this.Polygons.Count) { throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0])); }
            return this.Polygons[Index - 1];
        }

        /// <summary>
        /// Clear the polygon list.
        /// </summary>
        public void Clear()
        {
            this.Polygons.Clear();
        }

        /// <summary>
        /// Add a polygon into the polygon list.
        /// </summary>
        /// <param name="Polygon">The polygon to be added.</param>
        public void Add(Polygon Polygon)
        {
            this.Polygons.Add(Polygon);
        }

        public void AddList(PolygonList List)
        {
            // The other list's polygons are shared, not copied.
            this.Polygons.AddRange(List.Polygons);
        }

        /// <summary>
        /// Insert a polygon into the polygon at the specified index.
        /// </summary>
        /// <param name="Index">The index the polygon to be inserted.</param>
        /// <param name="Value">The polygon to be inserted.</param>
        public void Insert(int Index, Polygon Value)
        {
            if (Index < 1 || Index > this.Polygons.Count) { throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0])); }
            // The new polygon goes before the item currently at Index.
            this.Polygons.Insert(Index - 1, Value);
        }

        /// <summary>
        /// Remove a polygon from the polygon list.
        /// </summary>
        /// <param name="Polygon">The polygon to remove.</param>
        public void Remove(Polygon Polygon)
        {
            // Only the first matching polygon is removed, whereas the point and line lists remove
            // every match.
            this.Polygons.Remove(Polygon);
        }

        public Polygon RemoveAt(int Index)
        {
            if (Index < 1 || Index > this.Polygons.Count) { throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0])); }
            var obj = this.Polygons[Index - 1];
            this.Polygons.RemoveAt(Index - 1);
            return obj;
        }

        /// <summary>
        /// Reverse the order of the polygon list.
        /// </summary>
        public void Reverse()
        {
            this.Polygons.Reverse();
        }

        /// <summary>
        /// Check if a specified polygon is in the polygon list.
        /// </summary>
        /// <param name="Polygon">The polygon to be checked.</param>
        /// <returns>True if it existed, false if not.</returns>
        public bool Contains(Polygon Polygon)
        {
            return this.Polygons.Contains(Polygon);
        }

        /// <summary>
        /// Private class IEnumerable implement.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.Polygons.GetEnumerator();
        }
        /// <summary>
        /// Returns an array of all the polygons
        /// </summary>
        [HiddenMember]
        public Polygon[] items
        {
            get
            {
                // Each read builds a new array, but the polygons in it are shared with the list.
                return this.Polygons.ToArray();
            }
        }
    }
}
