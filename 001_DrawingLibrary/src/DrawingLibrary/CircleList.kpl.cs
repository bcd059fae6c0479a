/*
 * Wraps a generic list of circles behind a 1-based index: Item, SetItem, Insert and RemoveAt check
 * the index and then subtract one. Add, Insert and AddNew store clones, so they drop the caller's
 * color, fill and line width. SetItem and AddList store the given instances as they are. Remove
 * and Contains match through Circle's public Equals, which compares center and radius only.
 */
using System;

namespace DrawingLibrary
{
	[global::KPL.Extensibility.NamespaceAlias("Drawing")]
	[global::KPL.Extensibility.Extension]
	public class CircleList : System.Collections.IEnumerable
	{
		internal System.Collections.Generic.List<Circle> Circles;

		[KPL.Extensibility.HiddenMember]
		public Circle[] items { get { return Circles.ToArray(); } }
		public int Count
		{
			get
			{
				return Circles.Count;
			}
		}
		
		public void SetItem(int Index, Circle Value)
		{
			// Valid indexes run from 1 to Count, so an empty list rejects every index.
			if ((Index < 1) || (Index > Circles.Count)) {
				throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
			}
			Circles[Index - 1] = Value;
		}
		
		public Circle Item(int Index)
		{
			if ((Index < 1) || (Index > Circles.Count)) {
				throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
			}
			return Circles[Index - 1];
		}
		
		public void Clear()
		{
			Circles.Clear();
		}
		
		public void Add(Circle Circle)
		{
			Circles.Add(Circle.Clone());
		}
		
		public void AddList(CircleList List)
		{
			foreach (Circle c in List) {
				Circles.Add(c);
			}
		}
		
		public void Insert(int Index, Circle Value)
		{
			// Index must name an existing item, so appending at Count + 1 is rejected. The new
			// circle goes before the item currently at Index.
			if ((Index < 1) || (Index > Circles.Count)) {
				throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
			}
			Circles.Insert(Index - 1, Value.Clone());
		}
		
		public void AddNew(Point Center, double Radius)
		{
			Circle c = new Circle();
			c.Center = Center.Clone();
			c.Radius = Radius;
			Add(c);		
		}
		
		public void Remove(Circle Circle)
		{
			// Walking backwards means RemoveAt only shifts items that were already checked, so
			// every matching circle is removed, not just the first.
			for (int i = Circles.Count - 1; i >= 0; i--) {
				if (Circles[i].Equals(Circle)) {
					Circles.RemoveAt(i);
				}
			}
		}
		
		public Circle RemoveAt(int Index)
		{
			if ((Index < 1) || (Index > Circles.Count)) {
				throw new System.Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
			}
			Circle removed = Circles[Index - 1];
			Circles.RemoveAt(Index - 1);
			return removed;
		}
		
		public void Reverse()
		{
			Circles.Reverse();
		}
		
		/// <summary>
		/// Matches by geometry, like Remove.
		/// </summary>
		public bool Contains(Circle Circle)
		{
			for (int i = 0; i < Circles.Count; i++) {
				if (Circles[i].Equals(Circle)) {
					return true;
				}
			}
			return false;
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return Circles.GetEnumerator();
		}
		
		public CircleList()
		{
			Circles = new System.Collections.Generic.List<Circle>();
		}
	}
}
