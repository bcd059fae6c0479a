/*
 * Wraps a generic list of rectangles behind a 1-based index: Item, SetItem, Insert and RemoveAt
 * check the index and then subtract one. Add clones its argument, and AddNew and AddList both go
 * through Add, so those entries are copies. SetItem stores the given instance as it is. Remove and
 * Contains match through Rectangle's public Equals, which compares geometry only.
 */
using System;

namespace DrawingLibrary
{
	[global::KPL.Extensibility.NamespaceAlias("Drawing")]
	[global::KPL.Extensibility.Extension]
	public class RectangleList : System.Collections.IEnumerable
	{
		internal System.Collections.Generic.List<Rectangle> Rectangles;

		[KPL.Extensibility.HiddenMember]
		public Rectangle[] items { get { return Rectangles.ToArray(); } }

		public int Count
		{
			get
			{
				return Rectangles.Count;
			}
		}
		
		public void SetItem(int Index, Rectangle Value)
		{
			// Valid indexes run from 1 to Count, so an empty list rejects every index.
			if ((Index < 1) || (Index > Rectangles.Count)) {
				throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
			}
			
			Rectangles[Index - 1] = Value;
		}
		
		public Rectangle Item(int Index)
		{
			if ((Index < 1) || (Index > Rectangles.Count)) {
				throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
			}
			
			return Rectangles[Index - 1];
		}
		
		public void Clear()
		{
			this.Rectangles.Clear();
		}
		
		public void AddNew(double X, double Y, double Width, double Height)
		{
			this.Add(new Rectangle((float)X, (float)Y, (float)Width, (float)Height));
		}
		
		public int Add(Rectangle Rectangle)
		{
			// Returns the count before adding, which is zero-based. The first Add returns 0, one
			// below the index Item uses for that rectangle.
			int index = this.Rectangles.Count;
			// Clone copies only the box, so the stored rectangle loses the caller's color, fill
			// and line width.
			Rectangles.Add(Rectangle.Clone());

			return index;
		}
		
		public void AddList(RectangleList List)
		{
			foreach (Rectangle Rectangle in List) {
				this.Add(Rectangle);
			}
		}
		
		public void Remove(Rectangle Rectangle)
		{
			// Walking backwards means RemoveAt only shifts items that were already checked, so
			// every matching rectangle is removed, not just the first.
			for (int i = Rectangles.Count - 1; i >= 0; i--) {
				if (this.Rectangles[i].Equals(Rectangle)) {
					Rectangles.RemoveAt(i);
				}
			}
		}
		
		public Rectangle RemoveAt(int Index)
		{
			if ((Index < 1) || (Index > Rectangles.Count)) {
				throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
			}
			Rectangle removed = Rectangles[Index - 1];
			Rectangles.RemoveAt(Index - 1);
			return removed;
		}
		
		public void Reverse()
		{
			Rectangles.Reverse();
		}
		
		public void Insert(int Index, Rectangle Value)
		{
			// Index must name an existing item, so appending at Count + 1 is rejected. The new
			// rectangle goes before the one currently at Index.
			if ((Index < 1) || (Index > Rectangles.Count)) {
				throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
			}
			Rectangles.Insert(Index - 1, Value.Clone());
		}
		
		/// <summary>
		/// Matches by geometry, like Remove.
		/// </summary>
		public bool Contains(Rectangle Rectangle)
		{
			for (int i = 0; i < Rectangles.Count; i++) {
				if (this.Rectangles[i].Equals(Rectangle)) {
					return true;
				}
			}
			return false;
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return Rectangles.GetEnumerator();
		}
		
		public RectangleList()
		{
			Rectangles = new System.Collections.Generic.List<Rectangle>();
		}
	}
}
