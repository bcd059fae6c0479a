using System;
using System.ComponentModel;
using Elrora.ComponentModel;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// A collection of <see cref="AdvancedSubItem"/>s.
	/// </summary>
	public class AdvancedSubItemCollection : WithEventsCollection
	{
		private AdvancedListViewItem _listViewItem = null;
		/// <summary>
		/// Initializes a new instance of the <see cref="AdvancedSubItemCollection" /> class.
		/// </summary>
		public AdvancedSubItemCollection(AdvancedListViewItem listViewItem)
		{
			_listViewItem = listViewItem;
		}

		/// <summary>
		/// Gets or sets the <see cref="AdvancedSubItem"/> at the specified index.
		/// </summary>
		/// <param name="index">The index of the <see cref="AdvancedSubItem"/> to get or set.</param>
		public AdvancedSubItem this[int index]
		{
			// Returns null instead of throwing if the stored element is not an AdvancedSubItem.
			get { return List[index] as AdvancedSubItem; }
			set { List[index] = value; }
		}

		/// <summary>
		/// Called when a new <see cref="AdvancedSubItem"/> is added to the collection.
		/// </summary>
		/// <param name="e">argument</param>
		protected override void OnAdding(CollectionChangeEventArgs e)
		{
			base.OnAdding (e);
			// The owning item is set before the element enters the list, so it is already attached
			// when later handlers run; only the Add action assigns it.
			if (e.Action == CollectionChangeAction.Add)
				((AdvancedSubItem)e.Element)._listViewItem = (AdvancedListViewItem)_listViewItem;
		}

		/// <summary>
		/// Called after a new <see cref="AdvancedSubItem"/> is added to the collection.
		/// </summary>
		/// <param name="e">argument</param>
		protected override void OnAdded(CollectionChangeEventArgs e)
		{
			// Invalidation runs after the base handler, once the sub-item is in the collection, so
			// a repaint sees the new contents.
			base.OnAdded (e);
			((AdvancedSubItem)e.Element).Invalidate();
		}

		/// <summary>
		/// Called when an <see cref="AdvancedSubItem"/> is removed from the collection.
		/// </summary>
		/// <param name="e">argument</param>
		protected override void OnRemoved(CollectionChangeEventArgs e)
		{
			// The removed sub-item still refers to its former owner here, which lets it invalidate
			// the area it occupied.
			base.OnRemoved (e);
			((AdvancedSubItem)e.Element).Invalidate();
		}


		/// <summary>
		/// Adds an <see cref="AdvancedSubItem"/> to the end of the collection.
		/// </summary>
		/// <param name="item">The item to be added to the end of the collection.</param> 
		public int Add(AdvancedSubItem item)
		{
			return List.Add (item);
		}

		/// <summary>
		/// Adds an <see cref="AdvancedSubItem"/> to the end of the collection.
		/// </summary>
		/// <param name="value">The <see cref="AdvancedSubItem.Value"/> of the item to be added to the end of the collection.</param> 
		public AdvancedSubItem Add(object value)
		{
			// Wraps a bare value in a new sub-item and returns it so callers can set more
			// properties.
			AdvancedSubItem item = new AdvancedSubItem(value);
			Add(item);
			return item;
		}

		/// <summary>
		/// Adds an <see cref="AdvancedSubItem"/> to the end of the collection.
		/// </summary>
		/// <param name="value">The <see cref="AdvancedSubItem.Value"/> of the item to be added to the end of the collection.</param>
		/// <param name="minValue">The <see cref="AdvancedSubItem.MinValue"/> of the item to be added to the end of the collection.</param>
		/// <param name="maxValue">The <see cref="AdvancedSubItem.MaxValue"/> of the item to be added to the end of the collection.</param>
		public AdvancedSubItem Add(object value, object minValue, object maxValue)
		{
			AdvancedSubItem item = new AdvancedSubItem(value, minValue, maxValue);
			Add(item);
			return item;
		}

		/// <summary>
		/// Copies the elements of an array to the end of the <see cref="AdvancedSubItemCollection"/>.
		/// </summary>
		/// <param name="items">The array whose elements should be added to the end of the <see cref="AdvancedSubItemCollection"/>. 
		/// The array can be null, but should not contain any null elements.</param>
		public void AddRange(AdvancedSubItem[] items)
		{
			// A null array throws here despite the summary; a null element is passed on to Add
			// unchanged.
			foreach (AdvancedSubItem item in items)
				Add(item);
		}

		/// <summary>
		/// Copies the end elements of a collection to the end of the <see cref="AdvancedSubItemCollection"/>.
		/// </summary>
		/// <param name="items">The collection whose end elements should be added to the end of the <see cref="AdvancedSubItemCollection"/>.
		/// The collection can be null, but should not contain any null elements.</param>
		public void AddRange(AdvancedSubItemCollection items)
		{
			// Enumerating the collection passed in while adding to this one fails if both are the
			// same instance.
			foreach (AdvancedSubItem item in items)
				Add(item);
		}

		/// <summary>
		/// Inserts an <see cref="AdvancedSubItem"/> into the collection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="item">The <see cref="AdvancedSubItem"/> to insert.</param>
		public void Insert(int index, AdvancedSubItem item)
		{
			List.Insert (index, item);
		}

		/// <summary>
		/// Removes an <see cref="AdvancedSubItem"/> from the collection.
		/// </summary>
		/// <param name="item">The <see cref="AdvancedSubItem"/> to remove.</param>
		public void Remove(AdvancedSubItem item)
		{
			List.Remove (item);
		}

		/// <summary>
		/// Copies the <see cref="AdvancedSubItemCollection"/> or a portion of it to an array.
		/// </summary>
		/// <param name="array">The one-dimensional array that is the destination of the elements copied from 
		/// <see cref="AdvancedSubItemCollection"/>. The array must have zero-based indexing.</param>
		/// <param name="index">The zero-based index in array at which copying begins.</param>
		public void CopyTo(AdvancedSubItem[] array, int index)
		{
			List.CopyTo (array, index);
		}

		/// <summary>
		/// Returns the index of an <see cref="AdvancedSubItem"/> in the collection.
		/// </summary>
		/// <param name="item">The <see cref="AdvancedSubItem"/> to locate in the collection.</param>
		public int IndexOf(AdvancedSubItem item)
		{
			return List.IndexOf (item);
		}

		/// <summary>
		/// Determines whether an <see cref="AdvancedSubItem"/> is in the collection.
		/// </summary>
		/// <param name="item">The <see cref="AdvancedSubItem"/> to locate in the collection.</param>
		public bool Contains(AdvancedSubItem item)
		{
			return List.Contains (item);
		}
	}
}
