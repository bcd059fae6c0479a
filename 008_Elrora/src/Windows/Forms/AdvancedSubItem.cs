/*
 * Holds one cell value of a list view row, with optional minimum and maximum bounds and per-cell
 * appearance overrides. When left unset (null or Color.Empty), Format, Font, the colors and
 * ValueType fall back to the matching item settings of the cell's Column. Their setters store null
 * when given the column's own value, so the cell keeps following the column. The Column is found
 * lazily from the cell's position in its parent item's SubItems, so _listViewItem must be set
 * before any fallback applies. Changes clear the cached formatted text and _percent, then call
 * Invalidate to repaint the cell.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;

namespace Elrora.Windows.Forms
{
	[DefaultProperty("Text"), ToolboxItem(false), DesignTimeVisible(false)]
	[TypeConverter(typeof(AdvancedSubItemConverter))]
	public class AdvancedSubItem : IDisposable
	{
		#region Private Variables

		private object _value = null;
		
		private object _minValue = null;
		
		private object _maxValue = null;

		private Type _valueType = null;

		private Column _column = null;
		
		private Color _foreColor = Color.Empty;

		private Color _altForeColor = Color.Empty;
		
		private Color _backColor = Color.Empty;
		
		private Font _font = null;

		private string _format = null;

		private string _formattedText = null;

		/// <summary>
		/// Reset to -1 on each change to Value, MinValue or MaxValue; this class never computes it.
		/// </summary>
		internal double _percent = -1;

		internal Rectangle _bounds = Rectangle.Empty;
		
		internal Rectangle _innerBounds = Rectangle.Empty;
		
		internal AdvancedListViewItem _listViewItem = null;

		#endregion

		#region Constructors

		public AdvancedSubItem()
		{
		}

		public AdvancedSubItem(object value)
		{
			this._value = value;
		}

		public AdvancedSubItem(object value, object minValue, object maxValue)
		{
			this._value = value;
			this._minValue = minValue;
			this._maxValue = maxValue;
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public AdvancedSubItem(object value, object minValue, object maxValue, Color foreColor, Color altForeColor, Color backColor, Font font, Type valueType)
		{
			this._value = value;
			this._foreColor = foreColor;
			this._altForeColor = altForeColor;
			this._backColor = backColor;
			this._font = font;
			this._valueType = valueType;
			this._minValue = minValue;
			this._maxValue = maxValue;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the font held by this subitem is disposed; the finalizer passes false and releases
		/// nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(_font != null)
					_font.Dispose();
			}
		}
		
		~AdvancedSubItem()
		{
			Dispose(false);
		}

		#endregion

		#region Appearance Properties
		
		/// <summary>
		/// Format specifier for the item value.  Default: "{0}"
		/// </summary>
		[Category("Appearance"), Description("The format to apply to the item data."), DefaultValue("{0}")]
		public string Format
		{
			get
			{
				// Null means inherit: the column's ItemFormat if the subitem has a column,
				// otherwise the plain "{0}".
				if(_format == null)
				{
					if(this.Column != null)
						return this.Column.ItemFormat;
					return "{0}";
				}
				else
					return _format;
			}
			set
			{
				// Storing null for the column's own format keeps the subitem following later
				// column changes and makes ShouldSerializeFormat return false.
				if(this.Column != null && this.Column.ItemFormat == value)
					value = null;
				_format = value;
				_formattedText = null;
				Invalidate();
			}
		}

		private bool ShouldSerializeFormat()
		{
			return(_format != null);
		}

		/// <summary>
		/// Font to draw the subitem text.
		/// </summary>
		[Category("Appearance"), Description("The font to use when rendering the item."), AmbientValue(null)]
		public Font Font
		{
			get
			{
				if(_font == null && this.Column != null)
					return this.Column.ItemFont;
				return _font;
			}
			set
			{
				// As with Format, a font equal to the column's is stored as null, so the subitem
				// does not hold it itself and Dispose leaves it alone.
				if(this.Column != null && value == this.Column.ItemFont)
					value = null;
				_font = value;
				Invalidate();
			}
		}

		internal bool ShouldSerializeFont()
		{
			return(_font != null);
		}

		internal void ResetFont()
		{
			_font = null;
		}

		/// <summary>
		/// Color of the subitem text.
		/// </summary>
		[Category("Appearance"), Description("Fore color for the list item.")]
		public Color ForeColor
		{
			get
			{
				// Color.Empty means unset and falls back to the column's ItemForeColor.
				if(_foreColor == Color.Empty && this.Column != null)
					return this.Column.ItemForeColor;
				return _foreColor;
			}
			set
			{
				_foreColor = value;
				Invalidate();
			}
		}

		internal bool ShouldSerializeForeColor()
		{
			if(this.Column != null)
				return(_foreColor != this.Column.ItemForeColor);
			return(_foreColor != Color.Empty);
		}

		/// <summary>
		/// Alternate ForeColor for use in alternating rows.
		/// </summary>
		[Category("Appearance"), Description("Alternate fore color for the list item.")]
		public Color AltForeColor
		{
			get
			{
				if(_altForeColor == Color.Empty && this.Column != null)
					return this.Column.ItemAltForeColor;
				return _altForeColor;
			}
			set
			{
				_altForeColor = value;
				Invalidate();
			}
		}

		internal bool ShouldSerializeAltForeColor()
		{
			// Unlike ForeColor and BackColor, an Empty alternate color is never serialized, even
			// when a column is present.
			if(this.Column != null)
				return(_altForeColor != Color.Empty && _altForeColor != this.Column.ItemAltForeColor);
			return(_altForeColor != Color.Empty);
		}

		/// <summary>
		/// Background color of the item.
		/// </summary>
		[Category("Appearance"), Description("Back color for the list item.")]
		public Color BackColor
		{
			get
			{
				if(_backColor == Color.Empty && this.Column != null)
					return this.Column.ItemBackColor;
				return _backColor;
			}
			set
			{
				_backColor = value;
				Invalidate();
			}
		}

		internal bool ShouldSerializeBackColor()
		{
			if(this.Column != null)
				return(_backColor != this.Column.ItemBackColor);
			return(_backColor != Color.Empty);
		}

		/// <summary>
		/// Text to display inside the item.
		/// </summary>
		[Category("Appearance"), Description("Text to display in the header"), Browsable(false)]
		public string Text
		{
			get
			{
				// A null value reads as an empty string rather than null.
				if(_value == null)
					return "";
				return _value.ToString();
			}
			set
			{
				// Routing through Value applies the bounds check and cache reset, and the stored
				// value becomes the string itself.
				Value = value;
			}
		}

		[Browsable(false)]
		public string FormattedText
		{
			get
			{
				if(_formattedText == null)
				{
					string format = this.Format;
					// Booleans print as Yes or No only with the default format and when the list
					// view's BooleanIsYesNo is set. Any other case goes through string.Format; for
					// example, "{0:N2}" with 3.14159 gives "3.14".
					if(format == "{0}" && _value is bool && ListView != null && ListView.BooleanIsYesNo)
						_formattedText = ((bool)_value) ? "Yes" : "No";
					else
						_formattedText = string.Format(this.Format, _value);
				}
				return _formattedText;
			}
		}
		#endregion

		#region Data Properties

		/// <summary>
		/// Value of the item.
		/// </summary>
		[Category("Data"), Description("Value for the item."), DefaultValue(null), TypeConverter(typeof(UnknownTypeConverter)), Editor(typeof(UnknownTypeEditor), typeof(UITypeEditor))]
		public object Value
		{
			get { return _value; }
			set
			{
				// The bounds check runs before anything is stored, so a rejected value leaves the
				// subitem unchanged.
				if(!CheckBounds(value))
					throw new ArgumentOutOfRangeException("Value");
				// When neither the subitem nor its column has a type, the first non-null value
				// assigned sets the column's ValueType to the value's runtime type.
				if(ValueType == null && value != null && _column != null)
						this.Column.ValueType = value.GetType();
				
				_value = value;
				_percent = -1;
				_formattedText = null;
				Invalidate();
			}
		}
		
		private bool CheckBounds(object value)
		{
			//Bounds Checking
			if(this.MinValue == null || this.MaxValue == null || this.MinValue.GetType() != this.ValueType || this.MaxValue.GetType() != this.ValueType)
				return true;
			
			// All three are converted to ValueType before comparing. For example, with int,
			// MinValue 0 and MaxValue 100, a value of 150 compares above the maximum and returns
			// false, so the Value setter throws.
			object tmpValue = UnknownTypeConverter.ConvertValue(value, this.ValueType, null);
			object tmpMinValue = UnknownTypeConverter.ConvertValue(this.MinValue, this.ValueType, null);
			object tmpMaxValue = UnknownTypeConverter.ConvertValue(this.MaxValue, this.ValueType, null);
			
			// A value whose converted form is not IComparable is always accepted.
			if(tmpValue is IComparable)
				if(((IComparable)tmpValue).CompareTo(tmpMinValue) < 0 || ((IComparable)tmpValue).CompareTo(tmpMaxValue) > 0)
					return false;
				else
					return true;
			else
				return true;
		}

		/// <summary>
		/// Minimum value for this item.
		/// </summary>
		[Category("Data"), Description("Minimum value for the item."), TypeConverter(typeof(UnknownTypeConverter)), Editor(typeof(UnknownTypeEditor), typeof(UITypeEditor)), DefaultValue(null)]
		public object MinValue
		{
			get { return _minValue; }
			set
			{
				// The != compares object references, so a newly boxed equal value still counts as
				// a change.
				if(_minValue != value)
				{
					_minValue = value;
					_percent = -1;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Maximum value for this item.
		/// </summary>
		[Category("Data"), Description("Maximum value for the item."), TypeConverter(typeof(UnknownTypeConverter)), Editor(typeof(UnknownTypeEditor), typeof(UITypeEditor)), DefaultValue(null)]
		public object MaxValue
		{
			get { return _maxValue; }
			set
			{
				if(_maxValue != value)
				{
					_maxValue = value;
					_percent = -1;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets the expected Type of items added to this Item.  This property is designed for use
		/// by a Designer.
		/// </summary>
		[Category("Data"), Description("Gets the expected Type of the value stored by this item."), TypeConverter(typeof(TypeTypeConverter)), Browsable(false), Editor(typeof(UnknownTypeEditor), typeof(UITypeEditor))]
		public Type ValueType
		{
			get
			{
				if(_valueType == null && this.Column != null)
					return this.Column.ValueType;
				return _valueType;
			}
			set
			{
				// As with Format, the column's own type is stored as null so the subitem keeps
				// inheriting it.
				if(this.Column != null && value == this.Column.ValueType)
					value = null;
				_valueType = value;
			}
		}

		internal bool ShouldSerializeValueType()
		{
			if(this.Column != null)
				return(this.Column.ValueType != _valueType && _valueType != null);
			// Without a column, any type other than string is serialized, including null.
			return(_valueType != typeof(string));
		}
		
		/// <summary>
		/// This subitem's Column index.
		/// </summary>
		[Browsable(false)]
		public int ColumnIndex
		{
			get
			{
				if(_listViewItem == null)
					return -1;
				// The position in the parent item's SubItems is taken as the column index; -1
				// means the subitem is not attached to an item.
				return _listViewItem.SubItems.IndexOf(this);
			}
		}
		
		/// <summary>
		/// This subitem's Column.
		/// </summary>
		[Browsable(false)]
		public Column Column
		{
			get
			{
				if(_column == null)
				{
					int index = ColumnIndex;
					// The column is looked up only if the list view has that many columns; once
					// found, it stays cached in _column and is not resolved again.
					if(index > -1 && _listViewItem._listView != null && _listViewItem._listView.Columns.Count > index)
						_column = _listViewItem._listView.Columns[index];
				}
				return _column;
			}
		}
		
		/// <summary>
		/// This subitem's parent ListView control.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Elrora.Windows.Forms.AdvancedListView ListView
		{
			get { return _listViewItem == null ? null : _listViewItem._listView; }
		}
		
		/// <summary>
		/// This subitem's parent ListViewItem control.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AdvancedListViewItem ListViewItem
		{
			get { return _listViewItem; }
		}

		
		public void SetWithConvert(object value)
		{
			// Values already of an assignable type, or any value when no type is known, are stored
			// as they are. Everything else, null included, is converted to ValueType first.
			if(ValueType == null || (value != null && ValueType.IsAssignableFrom(value.GetType())))
				Value = value;
			else
				Value = (object)UnknownTypeConverter.ConvertValue(value, ValueType, null);
			_percent = -1;
		}

		#endregion

		public override string ToString()
		{
			return this.Text;
		}

		public void Invalidate()
		{
			// Repaints only when the subitem belongs to an item that sits in a list view; a
			// detached subitem changes silently.
			if(_listViewItem != null && _listViewItem._listView != null)
				_listViewItem._listView.InvalidateItem(_listViewItem, this);
		}
	}
}
