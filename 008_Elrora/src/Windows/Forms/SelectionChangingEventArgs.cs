using System.ComponentModel;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// Provides details to a SelectionChanging event.
	/// </summary>
	public class SelectionChangingEventArgs : CancelEventArgs
	{
		/// <summary>
		/// Copied and frozen at construction, independent of the collection passed in.
		/// </summary>
		private AdvancedListViewItemCollection _newSelection = new AdvancedListViewItemCollection(null);
		/// <summary>
		/// Defaults to selecting when no value is supplied.
		/// </summary>
		private bool _selected = true;

		public SelectionChangingEventArgs(AdvancedListViewItemCollection newSelection, bool selected)
		{
			if (newSelection != null)
				_newSelection.AddRange(newSelection);
			// Read-only so handlers can only cancel the change, not alter which items it covers.
			_newSelection.MakeReadOnly();

			_selected = selected;
		}

		/// <summary>
		/// Gets the new selection.
		/// </summary>
		/// <value>The new selection.</value>
		public AdvancedListViewItemCollection NewSelection
		{
			get { return _newSelection; }
		}

		/// <summary>
		/// Indicates whether <see cref="NewSelection"/> is being selected (<b>true</b>) or deselected (<b>false</b>).
		/// </summary>
		/// <value><b>true</b> if items are being <b>selected</b>; otherwise <b>false</b> if items are being <b>deselected</b>.</value>
		public bool Selected
		{
			get { return _selected; }
		}
	}
}
