using System;
using System.Collections;
using System.Windows.Forms;

namespace Velrenor.HelperClasses
{
	/// <summary>
	/// Orders a list view's items by the text of one column, ignoring case. With Order None it
	/// calls all items equal, so it does not order them.
	/// </summary>
	internal class ListViewColumnSorter : IComparer
	{
		private int sortColumn = 0;
		private SortOrder order = SortOrder.None;

		public int SortColumn
		{
			get { return sortColumn; }
			set { sortColumn = value; }
		}

		public SortOrder Order
		{
			get { return order; }
			set { order = value; }
		}

		public int Compare(object x, object y)
		{
			if (order == SortOrder.None)
			{
				return 0;
			}
			string textX = ((ListViewItem)x).SubItems[sortColumn].Text;
			string textY = ((ListViewItem)y).SubItems[sortColumn].Text;
			int result = string.Compare(textX, textY, StringComparison.CurrentCultureIgnoreCase);
			return order == SortOrder.Ascending ? result : -result;
		}
	}
}
