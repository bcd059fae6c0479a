/*
 * Keeps the columns of an AdvancedListView in a typed list and links each added column back to
 * that list view. Changes pass through the base collection's notification hooks: before an add,
 * the column is given its owner, and after an add or a removal the list view recomputes its
 * metrics. Both Add overloads and AddRange end in List.Add. A small event-args type carries the
 * column that a header click refers to.
 */
#region Using Directives
using System;
using System.ComponentModel;
using System.Windows.Forms;
#endregion

namespace Elrora.Windows.Forms
{
	public class ColumnCollection : WithEventsCollection
	{
		#region Private Members
		/// <summary>
		/// Owner given to the constructor. It is stamped into each added column and invalidated
		/// after adds and removals, so it must be non-null before the collection changes.
		/// </summary>
		private AdvancedListView		_listView				= null;
		#endregion

		#region Constructors
		public ColumnCollection(AdvancedListView listView)
		{
			_listView = listView;
		}
		#endregion

		#region Public Interface
		public Column this[int index]
		{
			get
			{
				// Uses as, so an element that is not a Column reads as null instead of throwing.
				return this.List[index] as Column;
			}
			set
			{
				this.List[index] = value;
			}
		}

		/// <summary>
		/// Runs the base hook first, then stamps the owner only when the event reports an Add.
		/// ItemFont, Width, Sorter and ColumnIndex on Column depend on that field.
		/// </summary>
		protected override void OnAdding(CollectionChangeEventArgs e)
		{
			base.OnAdding (e);

			if (e.Action == CollectionChangeAction.Add)
				((Column)e.Element)._listView = _listView;
		}
    
		protected override void OnAdded(CollectionChangeEventArgs e)
		{
			base.OnAdded (e);

			_listView.InvalidateMetrics();
		}
    
		protected override void OnRemoved(CollectionChangeEventArgs e)
		{
			base.OnRemoved (e);

			_listView.InvalidateMetrics();
		}

		public int Add(Column column)
		{
			return this.List.Add(column);
		}

		/// <summary>
		/// Returns the new column itself, not its index, so the caller can keep configuring it.
		/// </summary>
		public Column Add(string text, int width, HorizontalAlignment alignment)
		{
			Column column = new Column(text, width, alignment);
			Add(column);
			return column;
		}

		public void AddRange(Column[] columns)
		{
			foreach(Column column in columns)
				this.Add(column);
		}
  
		public void AddRange(ColumnCollection columns)
		{
			foreach(Column column in columns)
				this.Add(column);
		}
  
		public void Insert(int index, Column column)
		{
			this.List.Insert(index, column);
		}
    
		public void Remove(Column column)
		{
			this.List.Remove(column);
		}
    
		public void CopyTo(Column[] array, int index)
		{
			this.List.CopyTo(array, index);
		}
    
		public int IndexOf(Column column)
		{
			return this.List.IndexOf(column);
		}
    
		public bool Contains(Column column)
		{
			return this.List.Contains(column);
		}
    	    
		#endregion
	}

	#region AdvancedColumnClickEventArgs
	public class AdvancedColumnClickEventArgs : EventArgs
	{
		/// <summary>
		/// Stays null when the parameterless constructor is used and Column is never set.
		/// </summary>
		private Column				_column					= null;

		public AdvancedColumnClickEventArgs()
		{
		}

		public AdvancedColumnClickEventArgs(Column column)
		{
			_column = column;
		}

		public Column Column
		{
			get
			{
				return _column;
			}
			set
			{
				_column = value;
			}
		}
	}
	#endregion
}
