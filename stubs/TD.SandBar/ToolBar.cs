// Stand-in for TD.SandBar's bars (SandBarManager, ToolBarContainer, ToolBar, MenuBar), written from
// 006's calls: each bar is a Control that hosts one of the framework's strips (a ToolStrip, or a
// MenuStrip for the menu bar, so Alt and the menu's mnemonics work) and is as tall as it.
// The settings of docking, tearing, moving and look (Guid, Renderer, Closable, DockLine, ...) are
// accepted and do nothing: the bars are laid out plainly, one under another, and drawn in the
// strips' own style.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TD.SandBar
{
	/// <summary>The form's bar manager; holds its settings only.</summary>
	public class SandBarManager : Component
	{
		public Form OwnerForm { get; set; }
		public WhidbeyRenderer Renderer { get; set; }
	}

	/// <summary>The strips' default (professional) drawing is this renderer's look already.</summary>
	public class WhidbeyRenderer
	{
	}

	/// <summary>An area along one side of the form that holds the bars docked in it.</summary>
	public class ToolBarContainer : Control
	{
		public ToolBarContainer()
		{
			Dock = DockStyle.Top;
		}

		public Guid Guid { get; set; }
		public SandBarManager Manager { get; set; }

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			// Sized to the bars in it, so that an empty container takes no room.
			bool vertical = Dock == DockStyle.Left || Dock == DockStyle.Right;
			int size = 0;
			foreach (Control bar in Controls)
			{
				size += vertical ? bar.Width : bar.Height;
			}
			if (vertical)
			{
				Width = size;
			}
			else
			{
				Height = size;
			}
		}
	}

	public class ToolBarItemEventArgs : EventArgs
	{
	}

	/// <summary>A toolbar: a Control showing its Items on a ToolStrip; docked at the top by default.</summary>
	public class ToolBar : Control
	{
		public delegate void ButtonClickEventHandler(object sender, ToolBarItemEventArgs e);

		/// <summary>Raised after the Activate of any item on the bar.</summary>
		public event ButtonClickEventHandler ButtonClick;

		internal readonly ToolStrip Strip;
		private readonly ToolbarItemCollection items;

		public ToolBar() : this(new ToolStrip())
		{
		}

		internal ToolBar(ToolStrip strip)
		{
			Strip = strip;
			strip.GripStyle = ToolStripGripStyle.Hidden;
			strip.Dock = DockStyle.Top;
			// The strip sizes itself to its items; the bar follows its height.
			strip.SizeChanged += delegate { Height = Strip.Height; };
			Controls.Add(strip);
			Height = strip.Height;
			Dock = DockStyle.Top;
			items = new ToolbarItemCollection(strip.Items, this);
		}

		public ToolbarItemCollection Items
		{
			get { return items; }
		}

		/// <summary>The images that the items' ImageIndex (and their menus' items') refer to.</summary>
		public ImageList ImageList
		{
			get { return Strip.ImageList; }
			set { Strip.ImageList = value; }
		}

		public Guid Guid { get; set; }
		public WhidbeyRenderer Renderer { get; set; }
		public bool AddRemoveButtonsVisible { get; set; }
		public bool Closable { get; set; }
		public int DockLine { get; set; }
		public bool DrawActionsButton { get; set; }
		public bool Resizable { get; set; }
		public bool Tearable { get; set; }

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			// Always as tall as the strip, whatever size the designer code gives.
			base.SetBoundsCore(x, y, width, Strip == null ? height : Strip.Height, specified);
		}

		internal void OnButtonClick()
		{
			if (ButtonClick != null)
			{
				ButtonClick(this, new ToolBarItemEventArgs());
			}
		}
	}

	/// <summary>The form's menu bar, on a MenuStrip; its items are MenuBarItems.</summary>
	public class MenuBar : ToolBar
	{
		private Form ownerForm;

		public MenuBar() : base(new MenuStrip())
		{
		}

		public bool Movable { get; set; }

		/// <summary>The form whose main menu this is.</summary>
		public Form OwnerForm
		{
			get { return ownerForm; }
			set
			{
				ownerForm = value;
				value.MainMenuStrip = (MenuStrip)Strip;
			}
		}
	}
}
