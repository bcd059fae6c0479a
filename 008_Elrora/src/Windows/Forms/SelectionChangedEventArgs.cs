using System;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// Provides details to a SelectionChanged event.
	/// </summary>
	public class SelectionChangedEventArgs : EventArgs
	{
		/// <summary>
		/// A private copy taken at construction, so later changes to the live selection do not
		/// alter what handlers see.
		/// </summary>
		private AdvancedListViewItemCollection _previousSelection = new AdvancedListViewItemCollection(null);

		public SelectionChangedEventArgs(AdvancedListViewItemCollection previousSelection)
		{
			if (previousSelection != null)
				_previousSelection.AddRange(previousSelection);
			// Made read-only even when empty, so handlers can never edit the snapshot.
			_previousSelection.MakeReadOnly();
		}

		/// <summary>
		/// Gets the previous selection.
		/// </summary>
		/// <value>The previous selection.</value>
		public AdvancedListViewItemCollection PreviousSelection
		{
			get { return _previousSelection; }
		}
	}
}
