/*
 * Describes one column of an AdvancedListView: header text, width limits, alignment, and the
 * format, colors, font, sorter and display style used for its cells. As a designer component, it
 * uses DefaultValue attributes and ShouldSerialize methods to keep unchanged values out of
 * generated code. Once the column collection sets _listView, setters push changes back to the
 * list. Text, widths, limits and font call InvalidateMetrics. Visual settings repaint the whole
 * list, TextAlign repaints only this column, and Sorter becomes the list's sorter when this column
 * is the current sort column. Width and DisplayWidth are both clamped to the minimum and maximum
 * width.
 */
#region Using Directives
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
#endregion

namespace Elrora.Windows.Forms 
{
	[DesignTimeVisible(false),ToolboxItem(false),DefaultProperty("Text")]
	public class Column 
			: Component
	{
		#region Private Members
		private string						_text							= null;
		private int							_width							= 100;
		/// <summary>
		/// -1 means no separate display width, so DisplayWidth reports _width. The setter clamps to
		/// MinimumWidth, which is at least 0, so -1 can only be the initial state.
		/// </summary>
		private int							_displayWidth					= -1;
		private HorizontalAlignment			_textAlign						= HorizontalAlignment.Left;
		private int							_minimumWidth					= 0;
		private int							_maximumWidth					= int.MaxValue;
		private Color						_backColor						= Color.Empty;
		private Color						_foreColor						= Color.Empty;
		private Color						_altForeColor					= Color.Empty;
		private Font						_font							= null;
		private string						_format							= "{0}";
		private System.Type					_valueType						= null;
		private ListViewSorter				_sorter							= null;
		private ItemDisplayStyle			_displayStyle					= ItemDisplayStyle.Default;
	  
		internal Rectangle					_bounds							= Rectangle.Empty;
		internal Rectangle					_innerBounds					= Rectangle.Empty;
		internal bool						_hover							= false;
		internal bool						_down							= false;
		internal AdvancedListView				_listView						= null;
		#endregion

		#region Constructors
		public Column()
		{
		}
  
		public Column(string text, int width, HorizontalAlignment alignment)
		{
			_text = text;
			_width = width;
			_textAlign = alignment;
		}
		#endregion

		#region Public Interface
		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
		}
    
		[Category("Appearance"),DefaultValue(ItemDisplayStyle.Default),
		Description("Item display style.")]
		public ItemDisplayStyle DisplayStyle
		{
			get
			{
				return _displayStyle;
			}
			set
			{
				if (_displayStyle != value)
				{
					_displayStyle = value;
					Invalidate();
				}
			}
		}
    
		[Category("Behavior"), 
		Description("The sorting type to use on the column.")]
		public ListViewSorter Sorter
		{
			get
			{
				return _sorter;
			}
			set
			{
				// Takes effect immediately only if this column is the list's current sort column.
				// Otherwise it is just stored.
				_sorter = value;
				if (_listView != null && _listView.SortColumn == ColumnIndex)
					_listView.ListViewItemSorter = value;
			}
		}
    
		private bool ShouldSerializeSorter()
		{
			// Serializes only custom sorter subclasses. A null sorter or a plain ListViewSorter is
			// left out.
			return(
					_sorter != null && 
					_sorter.GetType() != typeof(ListViewSorter)
				);
		}
    
		[Category("Data"),Description("Gets the Type of the value stored by this column."),
		TypeConverter(typeof(TypeTypeConverter)),Browsable(true)]
		public System.Type ValueType
		{
			get
			{
				return _valueType;
			}
			set
			{
				// A null assignment becomes typeof(string). The field is still null until the
				// first assignment, and ShouldSerializeValueType then writes any non-null type,
				// including string.
				if (value == null)
					value = typeof(string);
				_valueType = value;
			}
		}

		internal bool ShouldSerializeValueType()
		{
			return (_valueType != null);
		}
    
		[Category("Appearance"),DefaultValue("{0}"),
		Description("The format to apply to the item data.")]
		public string ItemFormat
		{
			get
			{
				return _format;
			}
			set
			{
				_format = value;
				Invalidate();
			}
		}
    
		[Category("Appearance"),Description("The font to use when drawing the items in the column."),
		AmbientValue(null)]
		public Font ItemFont
		{
			get
			{
				// Null means the column inherits the list view's font. Assigning that same font
				// stores null, so the column keeps following later changes to the list view's
				// font.
				if (_listView != null && _font == null)
					return _listView.Font;
				return _font;
			}
			set
			{
				if (_listView != null && value == _listView.Font)
					value = null;
				_font = value;
				if (_listView != null)
					_listView.InvalidateMetrics();
			}
		}
    
		private bool ShouldSerializeItemFont()
		{
			return( _font != null );
		}
    
		[Category("Appearance"),Description("Fore color for the list item.")]
		public Color ItemForeColor
		{
			get
			{
				return _foreColor;
			}
			set
			{
				_foreColor = value;
				Invalidate();
			}
		}
    
		private bool ShouldSerializeItemForeColor()
		{
			return (_foreColor != Color.Empty );
		}
    
		[Category("Appearance"),Description("Alternate fore color for the list item.")]
		public Color ItemAltForeColor
		{
			get
			{
				// Empty stands for the Highlight system color. The setter maps Highlight back to
				// Empty, so the default is never serialized.
				if (_altForeColor == Color.Empty)
					return Color.FromKnownColor(KnownColor.Highlight);
				return _altForeColor;
			}
			set
			{
				if (value == Color.FromKnownColor(KnownColor.Highlight))
					value = Color.Empty;

				_altForeColor = value;
				Invalidate();
			}
		}
    
		private bool ShouldSerializeItemAltForeColor()
		{
			return (_altForeColor != Color.Empty);
		}
    
		[Category("Appearance"),Description("Back color for the list item.")]
		public Color ItemBackColor
		{
			get
			{
				return _backColor;
			}
			set
			{
				_backColor = value;
				Invalidate();
			}
		}
    
		private bool ShouldSerializeItemBackColor()
		{
			return _backColor != Color.Empty;
		}
    
		[Category("Appearance"),Description("Text to display in the header")]
		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
				if (_listView != null)
					_listView.InvalidateMetrics();
			}
		}
    
		[Category("Appearance"),DefaultValue(100),
		Description("Width of the header")]
		public int Width
		{
			get
			{
				return _width;
			}
			set
			{
				// The maximum is applied before the minimum, so if MinimumWidth exceeds
				// MaximumWidth, the minimum wins. Example: limits 50 and 200; setting 300 gives
				// 200 and setting 10 gives 50. An unchanged result does not invalidate.
				if (value > MaximumWidth)
					value = MaximumWidth;
				if (value < MinimumWidth)
					value = MinimumWidth;

				if (value != _width)
				{
					_width = value;
					if (_listView != null)
						_listView.InvalidateMetrics();
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)]
		public int DisplayWidth
		{
			get
			{
				if (_displayWidth == -1)
					return _width;
				return _displayWidth;
			}
			set
			{
				if (value > MaximumWidth)
					value = MaximumWidth;
				if (value < MinimumWidth)
					value = MinimumWidth;

				if (value != _displayWidth)
				{
					_displayWidth = value;
					if (_listView != null)
						_listView.InvalidateMetrics();
				}
			}
		}
    
		[Category("Appearance"),DefaultValue(0),
		Description("The minimum width of the column.")]
		public int MinimumWidth
		{
			get
			{
				return _minimumWidth;
			}
			set
			{
				// A negative minimum becomes 0. The following Width = Width re-clamps the current
				// width against the new limit.
				if (value < 0)
					value = 0;
				_minimumWidth = value;
				Width = Width;
				if (_listView != null)
					_listView.InvalidateMetrics();
			}
		}
    
		[Category("Appearance"),DefaultValue(2147483647),
		Description("The maximum width of the column.")]
		public int MaximumWidth
		{
			get
			{
				return _maximumWidth;
			}
			set
			{
				// The maximum is not checked against MinimumWidth. Width = Width re-applies both
				// limits.
				_maximumWidth = value;
				Width = Width;
				if (_listView != null)
					_listView.InvalidateMetrics();
			}
		}
    
		[Category("Appearance"),DefaultValue(HorizontalAlignment.Left),
		Description("Text alignment for the column")]
		public HorizontalAlignment TextAlign
		{
			get
			{
				return _textAlign;
			}
			set
			{
				_textAlign = value;
				if (_listView != null)
					_listView.InvalidateColumn(this);
			}
		}

		[Browsable(false)]
		public int ColumnIndex
		{
			get
			{
				// Linear search by reference through the owner's Columns. Returns -1 when
				// detached.
				if (_listView == null)
					return -1;
				for(int i = 0; i < _listView.Columns.Count; i++)
				{
					if (_listView.Columns[i] == this)
						return i;
				}
				return -1;
			}
		}

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AdvancedListView ListView
		{
			get
			{
				return _listView;
			}
		}

		public override string ToString()
		{
			return Text;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Repaints the whole list, not just this column.
		/// </summary>
		private void Invalidate()
		{
			if (_listView != null)
				_listView.Invalidate();
		}
		#endregion
	}
}
