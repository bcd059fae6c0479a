/*
 * Keeps an ordered list of AdvancedListViewItem objects for a list view. Every add, insert,
 * remove, copy and lookup forwards to the List of the WithEventsCollection base. The value-based
 * Add overloads only build an item and pass it to Add(AdvancedListViewItem).
 */
using System;

namespace Elrora.Windows.Forms
{
	public class AdvancedListViewItemCollection : WithEventsCollection
	{
		private AdvancedListView _listView = null;
		
		public AdvancedListViewItemCollection(AdvancedListView listView)
		{
			_listView = listView;
		}
		
		public AdvancedListViewItem this[int index]
		{
			// The as cast yields null if the slot holds something that is not an
			// AdvancedListViewItem.
			get { return this.List[index] as AdvancedListViewItem; }
			set { this.List[index] = value; }
		}

		public int Add(AdvancedListViewItem item)
		{
			return this.List.Add(item);
		}
		
		public AdvancedListViewItem Add(object value)
		{
			// An image index of -1 is passed when the caller gives none.
			AdvancedListViewItem item = new AdvancedListViewItem(value, -1);
			this.Add(item);
			return item;
		}

		public AdvancedListViewItem Add(object value, int imageIndex)
		{
			AdvancedListViewItem item = new AdvancedListViewItem(value, imageIndex);
			this.Add(item);
			return item;
		}

		public void AddRange(AdvancedListViewItem[] items)
		{
			foreach(AdvancedListViewItem item in items)
				this.Add(item);
		}
		
		public void AddRange(AdvancedListViewItemCollection items)
		{
			foreach(AdvancedListViewItem item in items)
				this.Add(item);
		}
		
		public void Insert(int index, AdvancedListViewItem item)
		{
			this.List.Insert(index, item);
		}

		public void Remove(AdvancedListViewItem item)
		{
			this.List.Remove(item);
		}

		public void CopyTo(AdvancedListViewItem[] array, int index)
		{
			this.List.CopyTo(array, index);
		}

		public int IndexOf(AdvancedListViewItem item)
		{
			return this.List.IndexOf(item);
		}
		
		public bool Contains(AdvancedListViewItem item)
		{
			return this.List.Contains(item);
		}
	}
}
