/*
 * Represents one row of an AdvancedListView as a collection of sub-items, where sub-item 0 holds
 * the row's text and font. The row getters for Text, Font and the colors read index 0, so
 * constructors that take no array always add one sub-item, and the array constructors that check
 * for an empty array add a blank one. Appearance setters call Invalidate, which repaints through
 * the owning list view only after _listView is set. Selected and SortPosition likewise hand off to
 * that list view. When no explicit Image is set, the image is looked up by index in the list
 * view's ImageList, or in its Images collection when there is no ImageList.
 */
#region Using Directives
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
#endregion

namespace Elrora.Windows.Forms
{
	[ToolboxItem(false)]
	[TypeConverter(typeof(AdvancedListViewItemConverter))]
	[DefaultProperty("Text"), DesignTimeVisible(false)]
	public class AdvancedListViewItem : IDisposable
	{
		#region Private Members
		private AdvancedSubItemCollection	_items				= null;
		private object						_tag				= null;
		private int							_imageIndex			= -1;
		private Image						_image				= null;
		/// <summary>
		/// Internal, so the list view can change the flag without going back through the Selected
		/// setter.
		/// </summary>
		internal bool						_selected			= false;
		private SortPosition				_sortPosition		= SortPosition.SortOrder;

		internal bool						_hot				= false;
		internal AdvancedListView				_listView			= null;
		internal Rectangle					_bounds				= Rectangle.Empty;
		#endregion

		#region Constructors
		public AdvancedListViewItem()
		{
			_items = new AdvancedSubItemCollection(this);
			_items.Add(new AdvancedSubItem());
		}
  
		public AdvancedListViewItem(object value, int imageIndex)
		{
			_imageIndex = imageIndex;
			_items = new AdvancedSubItemCollection(this);
			_items.Add(new AdvancedSubItem(value));
		}

		public AdvancedListViewItem(object value)
		{
			_items = new AdvancedSubItemCollection(this);
			_items.Add(new AdvancedSubItem(value));
		}

		public AdvancedListViewItem(AdvancedSubItem[] su_items, int imageIndex)
		{
			_imageIndex = imageIndex;

			_items = new AdvancedSubItemCollection(this);
			_items.AddRange(su_items);
		}
  
		public AdvancedListViewItem(AdvancedSubItem[] su_items, int imageIndex, bool selected, SortPosition sortPosition)
		{
			_imageIndex = imageIndex;
			_selected = selected;
			_sortPosition = sortPosition;
  
			// Even when the array is empty, the item ends up with one blank sub-item because the
			// row-level getters index 0.
			_items = new AdvancedSubItemCollection(this);
			_items.AddRange(su_items);
			if (_items.Count == 0)
				_items.Add(new AdvancedSubItem());
		}
  
		public AdvancedListViewItem(AdvancedSubItem[] su_items)
		{
			_items = new AdvancedSubItemCollection(this);
			_items.AddRange(su_items);
			if (_items.Count == 0)
				_items.Add(new AdvancedSubItem());
		}
		#endregion

		#region Public Interface
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the explicit image and each sub-item only on the disposing path. The finalizer
		/// passes false and touches no managed objects.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_image != null)
					_image.Dispose();
				for(int i = 0; i < _items.Count; i++)
					_items[i].Dispose();
			}
		}
    
		~AdvancedListViewItem()
		{
			Dispose(false);
		}
    
		[Category("Behavior"),Description("Determines where the object will be sorted to during sorting."),DefaultValue(SortPosition.SortOrder)]
		public SortPosition SortPosition
		{
			get
			{
				return _sortPosition;
			}
			set
			{
				// When attached, every change re-sorts the whole list at once.
				_sortPosition = value;
				if (_listView != null)
					_listView.Sort();
			}
		}
    
		[Category("Appearance"),Description("The font to use for the item.")]
		public Font Font
		{
			get
			{
				return _items[0].Font;
			}
			set
			{
				// Changes only sub-item 0 and does not call Invalidate, unlike the color setters.
				_items[0].Font = value;
			}
		}
    
		private bool ShouldSerializeFont()
		{
			return _items[0].ShouldSerializeFont();
		}
    
		private void ResetFont()
		{
			_items[0].ResetFont();
		}
    
		[Category("Appearance"),Description("Fore color for the list item.")]
		public Color ForeColor
		{
			get
			{
				return _items[0].ForeColor;
			}
			set
			{
				// Applies the color to every sub-item so the row stays uniform, then repaints
				// once.
				for(int i = 0; i < _items.Count; i++)
				{
					_items[i].ForeColor = value;
				}
				Invalidate();
			}
		}
    
		private bool ShouldSerializeForeColor()
		{
			return ForeColor != Color.Empty;
		}
    
		[Category("Appearance"),Description("Back color for the list item.")]
		public Color BackColor
		{
			get
			{
				return _items[0].BackColor;
			}
			set
			{
				for(int i = 0; i < _items.Count; i++)
				{
					_items[i].BackColor = value;
				}
				Invalidate();
			}
		}
    
		private bool ShouldSerializeBackColor()
		{
			return BackColor != Color.Empty;
		}
    
		[Category("Appearance"), Description("Text to display in the header")]
		public string Text
		{
			get
			{
				return _items[0].Text;
			}
			set
			{
				_items[0].Text = value;
			}
		}
    
		[Browsable(false)]
		public object Tag
		{
			get
			{
				return _tag;
			}
			set
			{
				_tag = value;
			}
		}

		[Category("Appearance"), DefaultValue(false), Description("Indicates if the item is selected.")]
		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				// When attached, the list view's SetSelected decides how _selected changes. Only a
				// detached item stores the flag directly.
				if (_listView != null)
					_listView.SetSelected(this, value);
				else
					_selected = value;
			}
		}
    
		[Category("Appearance"),DefaultValue(-1),Description("The image index to use.")]
		public int ImageIndex
		{
			get
			{
				return _imageIndex;
			}
			set
			{
				_imageIndex = value;
				Invalidate();
			}
		}
    
		[Category("Appearance"),Browsable(false),
		Description("Gets or sets the image to use for the item.")]
		public Image Image
		{
			get
			{
				// An explicit _image wins. Example: _image null, _imageIndex 2 and an ImageList
				// holding 3 images returns Images[2]. If the ImageList holds only 2 images, there
				// is no fallback to the list view's Images collection, and null is returned.
				if (_image == null && _imageIndex != -1 && _listView != null)
				{
					if (_listView.ImageList != null && _listView.ImageList.Images.Count > _imageIndex)
						return _listView.ImageList.Images[_imageIndex];
					else if (_listView.ImageList == null && _listView.Images.Count > _imageIndex)
						return _listView.Images[_imageIndex];
				}
				return _image;
			}
			set
			{
				// Clears the index to -1 so the lookup by index cannot replace the assigned image.
				_image = value;
				_imageIndex = -1;
				Invalidate();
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

		[Browsable(false)]
		public int ListIndex
		{
			get
			{
				// Linear search by reference. Returns -1 when detached or not found, and the cost
				// grows with the number of items.
				if (_listView == null)
					return -1;
				for(int i = 0; i < _listView.Items.Count; i++)
				{
					if (_listView.Items[i] == this)
						return i;
				}
				return -1;
			}
		}

		[Category("Data")]
		public AdvancedSubItemCollection SubItems
		{
			get
			{
				return _items;
			}
		}

		public override string ToString()
		{
			return Text;
		}

		public void Invalidate()
		{
			if (_listView != null)
				_listView.InvalidateItem(this, null);
		}

		public void ScrollIntoView()
		{
			if (_listView != null)
				_listView.ScrollIntoView(this);
		}
		#endregion
	}
}
