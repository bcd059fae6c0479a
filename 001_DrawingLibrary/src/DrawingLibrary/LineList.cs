using KPL.Extensibility;
using System.Collections.Generic;

namespace DrawingLibrary
{
    /// <summary>
    /// A 1-based list of lines. Add and Insert store clones, while SetItem and AddNew store new or
    /// given objects.
    /// </summary>
    [Extension]
    [NamespaceAlias("Drawing")]
    public class LineList : System.Collections.IEnumerable
    {
        internal List<Line> Lines;
        public LineList()
        {
            this.Lines = new List<Line>();
        }

        /// <summary>
        /// Property that returns the number of line in the line list.
        /// </summary>
        public int Count
        {
            get
            {
                return this.Lines.Count;
            }
        }

        /// <summary>
        /// Set the line of specified index to the specified value.
        /// </summary>
        public void SetItem(int Index, Line Value)
        {
            if (Index < 1 || Index > this.Lines.Count) { throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0])); }
            // This stores the caller's line itself, not a clone.
            this.Lines[Index - 1] = Value;
        }

        public Line Item(int Index)
        {
            if (Index < 1 || Index > this.Lines.Count) { throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0])); }
            return this.Lines[Index - 1];
        }

        /// <summary>
        /// Clear the line list.
        /// </summary>
        public void Clear()
        {
            this.Lines.Clear();
        }

        /// <summary>
        /// Add a line into the line list.
        /// </summary>
        /// <param name="Line">The line to be added to the list.</param>
        public void Add(Line Line)
        {
            // A clone keeps only the endpoints, so the stored line has the default colour and a
            // thickness of 1.
            this.Lines.Add(Line.Clone());
        }

        public void AddList(LineList List)
        {
            // Enumerating a list while adding to it throws, so a list cannot be added to itself.
            foreach (Line item in List)
            {
                Add(item);
            }
        }

        public void AddNew(Point Start, Point End)
        {
            // The Line constructor clones both points, so later changes to Start or End do not
            // move this line.
            this.Lines.Add(new Line(Start, End));
        }

        /// <summary>
        /// Insert a line into the line list at the specified index.
        /// </summary>
        /// <param name="Index">The index to where the line should be inserted.</param>
        /// <param name="Value">The line to be inserted.</param>
        public void Insert(int Index, Line Value)
        {
            if (Index < 1 || Index > this.Lines.Count) { throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0])); }
            this.Lines.Insert(Index - 1, Value.Clone());
        }

        /// <summary>
        /// Remove a line from the line list.
        /// </summary>
        /// <param name="Line">The line to be removed from the list.</param>
        public void Remove(Line Line)
        {
            // The loop walks backward so that removal does not skip items. Equals ignores
            // direction, so A→B also removes B→A.
            for (int i = this.Lines.Count - 1; i >= 0; --i)
            {
                if (this.Lines[i].Equals(Line))
                {
                    this.Lines.RemoveAt(i);
                }
            }
        }

        public Line RemoveAt(int Index)
        {
            if (Index < 1 || Index > this.Lines.Count) { throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0])); }
            var obj = this.Lines[Index - 1];
            this.Lines.RemoveAt(Index - 1);
            return obj;
        }

        /// <summary>
        /// Reverse the order of the line list.
        /// </summary>
        public void Reverse()
        {
            this.Lines.Reverse();
        }

        [KPL.Extensibility.HiddenMember]
        public Line[] items
        {
            get
            {
                return this.Lines.ToArray();
            }
        }

        /// <summary>
        /// Check if a specified line is in the line list.
        /// </summary>
        /// <param name="Line">The line to be checked.</param>
        /// <returns>True if it existed, false if not.</returns>
        public bool Contains(Line Line)
        {
            // Matches by geometry, like Remove.
            for (int i = 0; i < this.Lines.Count; i++)
            {
                if (this.Lines[i].Equals(Line))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Private class IEnumerable implement.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.Lines.GetEnumerator();
        }
    }
}
