using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// Provides arguments to initialize edit controls before being shown.
	/// </summary>
	public class EditEventArgs : CancelEventArgs
	{
		private AdvancedSubItem _item = null;
		private object _value = null;

		private Control _control = null;
		/// <summary>
		/// Empty bounds mean no editor placement has been given.
		/// </summary>
		private Rectangle _bounds = Rectangle.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="EditEventArgs"/> class.
		/// </summary>
		public EditEventArgs()
		{
		}

		/// <summary>
		/// A null item throws when its value is read.
		/// </summary>
		public EditEventArgs(AdvancedSubItem item, Control control, Rectangle bounds)
		{
			_item = item;
			// The value is copied from the sub-item at creation time; handlers change this copy,
			// not the sub-item itself.
			_value = item.Value;
			_control = control;
			_bounds = bounds;
		}

		/// <summary>
		/// Gets or sets the associated value for the edit control.
		/// </summary>
		public object Value
		{
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// Gets or sets the associated <see cref="AdvancedSubItem"/> that triggered this edit.
		/// </summary>
		public AdvancedSubItem Item
		{
			get { return _item; }
			set { _item = value; }
		}

		/// <summary>
		/// Gets or sets the control to use as the inplace editor for the <see cref="Item"/>.
		/// </summary>
		public Control Control
		{
			get { return _control; }
			set { _control = value; }
		}

		/// <summary>
		/// Gets or sets the client bounds of the inplace editor for the <see cref="Item"/>.
		/// </summary>
		public Rectangle Bounds
		{
			get { return _bounds; }
			set { _bounds = value; }
		}
	}
}
