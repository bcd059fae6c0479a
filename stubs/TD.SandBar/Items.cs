// Stand-in for TD.SandBar's bar and menu items, written from 006's calls: each item is a Component
// that wraps one of the framework's ToolStrip items (a button, a menu item, a split button or a
// combo box), and passes its settings on to it. BeginGroup shows a separator before the item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandBar
{
	/// <summary>The items of a bar or a menu, shown in the framework collection it wraps.</summary>
	public class ToolbarItemCollection : IEnumerable<ToolbarItemBase>
	{
		private readonly List<ToolbarItemBase> list = new List<ToolbarItemBase>();
		private readonly ToolStripItemCollection target;
		private readonly ToolBar bar;

		/// <param name="bar">the toolbar the items are on, or null for a menu's items</param>
		internal ToolbarItemCollection(ToolStripItemCollection target, ToolBar bar)
		{
			this.target = target;
			this.bar = bar;
		}

		public void Add(ToolbarItemBase item)
		{
			list.Add(item);
			item.Bar = bar;
			target.Add(item.Separator);
			target.Add(item.Item);
		}

		public void AddRange(ToolbarItemBase[] items)
		{
			foreach (ToolbarItemBase item in items)
			{
				Add(item);
			}
		}

		public void Clear()
		{
			list.Clear();
			target.Clear();
		}

		public IEnumerator<ToolbarItemBase> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	public abstract class ToolbarItemBase : Component
	{
		/// <summary>Raised when the user clicks the (enabled) item.</summary>
		public event EventHandler Activate;

		internal readonly ToolStripItem Item;
		internal readonly ToolStripSeparator Separator = new ToolStripSeparator();
		internal ToolBar Bar;
		private bool visible = true;
		private bool beginGroup;
		private Icon icon;

		protected ToolbarItemBase(ToolStripItem item)
		{
			Item = item;
			Separator.Available = false;
			// A split button's arrow opens its menu; only its button part activates it.
			if (item is ToolStripSplitButton)
			{
				((ToolStripSplitButton)item).ButtonClick += OnClick;
			}
			else
			{
				item.Click += OnClick;
			}
		}

		public object Tag { get; set; }

		public string Text
		{
			get { return Item.Text; }
			set { Item.Text = value; }
		}

		public string ToolTipText
		{
			get { return Item.ToolTipText; }
			set { Item.ToolTipText = value; }
		}

		public bool Enabled
		{
			get { return Item.Enabled; }
			set { Item.Enabled = value; }
		}

		public bool Visible
		{
			get { return visible; }
			set
			{
				visible = value;
				Item.Available = value;
				Separator.Available = value && beginGroup;
			}
		}

		/// <summary>Whether a separator comes before the item.</summary>
		public bool BeginGroup
		{
			get { return beginGroup; }
			set
			{
				beginGroup = value;
				Separator.Available = visible && value;
			}
		}

		public Image Image
		{
			get { return Item.Image; }
			set { Item.Image = value; }
		}

		public Icon Icon
		{
			get { return icon; }
			set
			{
				icon = value;
				Item.Image = value == null ? null : value.ToBitmap();
			}
		}

		/// <summary>The item's image in the ImageList of the bar it is on, or of the bar its menu opens from.</summary>
		public int ImageIndex
		{
			get { return Item.ImageIndex; }
			set { Item.ImageIndex = value; }
		}

		private void OnClick(object sender, EventArgs e)
		{
			if (!Item.Enabled)
			{
				return;
			}
			if (Activate != null)
			{
				Activate(this, EventArgs.Empty);
			}
			if (Bar != null)
			{
				Bar.OnButtonClick();
			}
		}
	}

	/// <summary>A toolbar button.</summary>
	public class ButtonItem : ToolbarItemBase
	{
		public ButtonItem() : base(new ToolStripButton())
		{
		}

		/// <summary>Shows the button pressed.</summary>
		public bool Checked
		{
			get { return ((ToolStripButton)Item).Checked; }
			set { ((ToolStripButton)Item).Checked = value; }
		}
	}

	/// <summary>A combo box on a toolbar.</summary>
	public class ComboBoxItem : ToolbarItemBase
	{
		public ComboBoxItem() : base(new ToolStripComboBox())
		{
		}

		/// <summary>Accepted; the combo box keeps its own height.</summary>
		public int ControlHeight { get; set; }

		public int MinimumControlWidth
		{
			get { return Item.Width; }
			set { Item.Width = value; }
		}
	}

	public class MenuPopupEventArgs : EventArgs
	{
	}

	/// <summary>An item that opens a menu of Items.</summary>
	public abstract class MenuItemBase : ToolbarItemBase
	{
		public delegate void BeforePopupEventHandler(object sender, MenuPopupEventArgs e);

		/// <summary>Raised before the menu opens, so that its items can be changed or refilled.</summary>
		public event BeforePopupEventHandler BeforePopup;

		private readonly ToolbarItemCollection items;

		protected MenuItemBase(ToolStripDropDownItem item) : base(item)
		{
			items = new ToolbarItemCollection(item.DropDownItems, null);
			item.DropDownOpening += delegate { OnBeforePopup(); };
		}

		public ToolbarItemCollection Items
		{
			get { return items; }
		}

		internal void OnBeforePopup()
		{
			// The menu's items take their ImageIndex images from the list of the bar or menu it opens from.
			ToolStripDropDownItem item = (ToolStripDropDownItem)Item;
			item.DropDown.ImageList = item.Owner == null ? null : item.Owner.ImageList;
			if (BeforePopup != null)
			{
				BeforePopup(this, new MenuPopupEventArgs());
			}
		}
	}

	/// <summary>A menu on the menu bar.</summary>
	public class MenuBarItem : MenuItemBase
	{
		public MenuBarItem() : base(new ToolStripMenuItem())
		{
		}

		/// <summary>Accepted; the IDE fills its window list itself.</summary>
		public bool ShowIconsOnMdiWindowList { get; set; }
	}

	/// <summary>A menu item; with Items of its own it opens a submenu.</summary>
	public class MenuButtonItem : MenuItemBase
	{
		public MenuButtonItem() : base(new ToolStripMenuItem())
		{
		}

		public MenuButtonItem(string text) : this()
		{
			Text = text;
		}

		/// <summary>Shows a check before the item.</summary>
		public bool Checked
		{
			get { return ((ToolStripMenuItem)Item).Checked; }
			set { ((ToolStripMenuItem)Item).Checked = value; }
		}
	}

	/// <summary>A toolbar button with an arrow that opens a menu of Items.</summary>
	public class DropDownMenuItem : MenuItemBase
	{
		public DropDownMenuItem() : base(new ToolStripSplitButton())
		{
		}
	}

	/// <summary>A menu that pops up on its own, such as an editor's context menu.</summary>
	public class ContextMenuBarItem : MenuBarItem
	{
		public ContextMenuBarItem()
		{
			// It pops up only through Show, never as an entry of the bar it is on.
			Item.Available = false;
		}

		/// <summary>Raises BeforePopup and pops the Items up at point, in control's coordinates.</summary>
		public void Show(Control control, Point point)
		{
			OnBeforePopup();
			// Shown apart from its owner item, which is on no shown strip: Mono's menu drawing fails on that.
			ToolStripDropDown menu = ((ToolStripMenuItem)Item).DropDown;
			menu.OwnerItem = null;
			menu.Show(control, point);
		}
	}
}
