/*
 * Declares what an icon combo box exposes to its items: notifications when an item or its height
 * changes, row and grid drawing options, indentation, and column widths and order.
 */
using System.Windows.Forms;

namespace Velrenor.Controls
{
	interface IIconComboBox
	{
		void OnItemChanged(IIconComboItem item);
		void OnItemHeightChanged(IIconComboItem item);

		bool FullRowSelect
		{
			get;
		}

		bool GridLines
		{
			get;
		}

		IconComboBox.DrawingStyle HighlightStyle
		{
			get;
		}

		int IndentationSize
		{
			get;
		}

		int ColumnWidth(int index);
		int ColumnIndex(int order);
		int ColumnCount
		{
			get;
		}
	}
}
