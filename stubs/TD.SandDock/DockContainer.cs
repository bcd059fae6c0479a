// Stand-in for TD.SandDock's DockContainer, written from 006's calls: a docked area of the form
// holding tool windows. Its LayoutSystem gives the tab groups; each group shows its selected open
// window above a strip of tabs. The area hides while no window in it is open, and its inner edge
// can be dragged to resize it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandDock
{
	public class DockContainer : Control
	{
		/// <summary>Width of the draggable inner edge.</summary>
		const int GripSize = 4;

		/// <summary>A tab, or a group's close button when Control is null, as last painted.</summary>
		sealed class Tab
		{
			public Rectangle Bounds;
			public DockControl Control;
			public ControlLayoutSystem Group;
		}

		SplitLayoutSystem layoutSystem;
		SandDockManager manager;
		readonly Dictionary<ControlLayoutSystem, Rectangle> strips = new Dictionary<ControlLayoutSystem, Rectangle>();
		readonly List<Tab> tabs = new List<Tab>();
		readonly ToolTip toolTip = new ToolTip();
		string toolTipText;
		bool resizing;
		Point resizeFrom;
		Size resizeSize;

		/// <summary>Set while the layout shows and hides windows, which DockControl must let pass.</summary>
		internal bool placing;

		public DockContainer()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		public SplitLayoutSystem LayoutSystem
		{
			get { return layoutSystem; }
			set
			{
				layoutSystem = value;
				foreach (ControlLayoutSystem group in Groups)
				{
					foreach (DockControl control in group.controls)
					{
						control.group = group;
						if (control.Parent != this)
							Controls.Add(control);
					}
				}
				UpdateArea();
			}
		}

		public SandDockManager Manager
		{
			get { return manager; }
			set
			{
				if (manager != null)
					manager.containers.Remove(this);
				manager = value;
				if (manager != null)
					manager.containers.Add(this);
			}
		}

		/// <summary>Windows are never dragged, so this is never raised.</summary>
		public event EventHandler DockingFinished
		{
			// The accessors keep no handler, so nothing added here is ever called; SandDock's own
			// container raises this event when the user finishes docking a dragged window.
			add { }
			remove { }
		}

		/// <summary>True for the document area: tabs on top, never hidden, tabs removed when closed.</summary>
		internal virtual bool HoldsDocuments
		{
			get { return false; }
		}

		internal List<ControlLayoutSystem> Groups
		{
			get
			{
				List<ControlLayoutSystem> groups = new List<ControlLayoutSystem>();
				Collect(layoutSystem, groups);
				return groups;
			}
		}

		internal List<DockControl> DockControls
		{
			get
			{
				List<DockControl> controls = new List<DockControl>();
				foreach (ControlLayoutSystem group in Groups)
					controls.AddRange(group.controls);
				return controls;
			}
		}

		static void Collect(LayoutSystemBase system, List<ControlLayoutSystem> groups)
		{
			if (system is ControlLayoutSystem)
				groups.Add((ControlLayoutSystem)system);
			else if (system != null)
				foreach (LayoutSystemBase child in ((SplitLayoutSystem)system).children)
					Collect(child, groups);
		}

		static bool HasOpen(LayoutSystemBase system)
		{
			List<ControlLayoutSystem> groups = new List<ControlLayoutSystem>();
			Collect(system, groups);
			return groups.Exists(g => g.controls.Exists(c => c.IsOpen));
		}

		/// <summary>The group's selected tab, moved to its first open one when it is closed or gone.</summary>
		internal DockControl Selected(ControlLayoutSystem group)
		{
			if (group.selected == null || !group.selected.IsOpen || group.selected.group != group)
				group.selected = group.controls.Find(c => c.IsOpen);
			return group.selected;
		}

		internal void Select(DockControl control)
		{
			control.group.selected = control;
			UpdateArea();
			if (HoldsDocuments && manager != null)
				manager.UpdateActiveDocument();
		}

		internal virtual void Close(DockControl control)
		{
			control.closed = true;
			UpdateArea();
		}

		internal void UpdateArea()
		{
			if (!HoldsDocuments)
				Visible = layoutSystem != null && HasOpen(layoutSystem);
			PerformLayout();
			Invalidate();
		}

		int StripHeight
		{
			get { return Font.Height + 8; }
		}

		/// <summary>The inner edge, by which the area is resized.</summary>
		Rectangle Grip
		{
			get
			{
				switch (Dock)
				{
					case DockStyle.Left: return new Rectangle(Width - GripSize, 0, GripSize, Height);
					case DockStyle.Right: return new Rectangle(0, 0, GripSize, Height);
					case DockStyle.Top: return new Rectangle(0, Height - GripSize, Width, GripSize);
					case DockStyle.Bottom: return new Rectangle(0, 0, Width, GripSize);
					default: return Rectangle.Empty;
				}
			}
		}

		/// <summary>A layout asked for while the form's designer code held layouts back is done now.</summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			PerformLayout();
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			strips.Clear();
			if (layoutSystem == null)
				return;
			Rectangle area = ClientRectangle;
			Rectangle grip = Grip;
			if (Dock == DockStyle.Left || Dock == DockStyle.Right)
				area.Width -= grip.Width;
			else
				area.Height -= grip.Height;
			if (Dock == DockStyle.Right)
				area.X = grip.Right;
			if (Dock == DockStyle.Bottom)
				area.Y = grip.Bottom;
			placing = true;
			try
			{
				foreach (ControlLayoutSystem group in Groups)
					foreach (DockControl control in group.controls)
						if (control != Selected(group))
							control.Visible = false;
				Place(layoutSystem, area);
			}
			finally
			{
				placing = false;
			}
		}

		/// <summary>Shares the area among the systems with open windows, by their asked-for sizes.</summary>
		void Place(LayoutSystemBase system, Rectangle area)
		{
			ControlLayoutSystem group = system as ControlLayoutSystem;
			if (group == null)
			{
				SplitLayoutSystem split = (SplitLayoutSystem)system;
				List<LayoutSystemBase> shown = split.children.FindAll(HasOpen);
				bool sideBySide = split.orientation == Orientation.Vertical;
				int total = 0;
				foreach (LayoutSystemBase child in shown)
					total += sideBySide ? child.size.Width : child.size.Height;
				int length = sideBySide ? area.Width : area.Height;
				int used = 0, start = 0;
				foreach (LayoutSystemBase child in shown)
				{
					used += sideBySide ? child.size.Width : child.size.Height;
					int end = total == 0 ? length : length * used / total;
					Place(child, sideBySide
						? new Rectangle(area.X + start, area.Y, end - start, area.Height)
						: new Rectangle(area.X, area.Y + start, area.Width, end - start));
					start = end;
				}
				return;
			}
			int stripHeight = StripHeight;
			Rectangle strip = new Rectangle(area.X, HoldsDocuments ? area.Y : area.Bottom - stripHeight, area.Width, stripHeight);
			strips[group] = strip;
			DockControl selected = Selected(group);
			selected.Bounds = new Rectangle(area.X, HoldsDocuments ? strip.Bottom : area.Y, area.Width, Math.Max(0, area.Height - stripHeight));
			selected.Visible = true;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			tabs.Clear();
			foreach (KeyValuePair<ControlLayoutSystem, Rectangle> strip in strips)
				PaintStrip(e.Graphics, strip.Key, strip.Value);
		}

		/// <summary>Draws a group's tabs, squeezed when they don't fit, and its close button.</summary>
		void PaintStrip(Graphics g, ControlLayoutSystem group, Rectangle strip)
		{
			g.FillRectangle(SystemBrushes.Control, strip);
			int lineY = HoldsDocuments ? strip.Bottom - 1 : strip.Top;
			g.DrawLine(SystemPens.ControlDark, strip.Left, lineY, strip.Right, lineY);
			DockControl selected = Selected(group);
			int room = strip.Width;
			if (selected.Closable)
			{
				Rectangle box = new Rectangle(strip.Right - strip.Height, strip.Y, strip.Height, strip.Height);
				tabs.Add(new Tab { Bounds = box, Group = group });
				room -= box.Width;
				box.Inflate(-7, -7);
				using (Pen pen = new Pen(SystemColors.ControlText, 2))
				{
					g.DrawLine(pen, box.Left, box.Top, box.Right, box.Bottom);
					g.DrawLine(pen, box.Left, box.Bottom, box.Right, box.Top);
				}
			}
			List<DockControl> open = group.controls.FindAll(c => c.IsOpen);
			int[] widths = new int[open.Count];
			int total = 0;
			for (int i = 0; i < open.Count; i++)
			{
				widths[i] = TextRenderer.MeasureText(open[i].TabText, Font).Width + 12 + (TabImage(open[i]) != null ? 18 : 0);
				total += widths[i];
			}
			int x = strip.X;
			for (int i = 0; i < open.Count; i++)
			{
				int width = total > room ? widths[i] * room / total : widths[i];
				Rectangle bounds = new Rectangle(x, strip.Y, width, strip.Height);
				if (open[i] == selected)
				{
					g.FillRectangle(SystemBrushes.Window, bounds);
					g.DrawRectangle(SystemPens.ControlDark, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
				}
				int textX = bounds.X + 6;
				Image image = TabImage(open[i]);
				if (image != null)
				{
					g.DrawImage(image, textX, bounds.Y + (bounds.Height - 16) / 2, 16, 16);
					textX += 18;
				}
				TextRenderer.DrawText(g, open[i].TabText, Font, new Rectangle(textX, bounds.Y, bounds.Right - textX, bounds.Height),
					SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
				tabs.Add(new Tab { Bounds = bounds, Control = open[i], Group = group });
				x += width;
			}
		}

		static Image TabImage(DockControl control)
		{
			DockableWindow window = control as DockableWindow;
			return window == null ? null : window.TabImage;
		}

		Tab TabAt(Point location)
		{
			return tabs.Find(t => t.Bounds.Contains(location));
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left)
				return;
			Tab tab = TabAt(e.Location);
			if (tab != null && tab.Control != null)
				tab.Control.Activate();
			else if (Grip.Contains(e.Location))
			{
				resizing = true;
				resizeFrom = MousePosition;
				resizeSize = Size;
			}
		}

		/// <summary>A right click on a document's tab activates it and asks the manager for its menu.</summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			resizing = false;
			Tab tab = TabAt(e.Location);
			if (tab == null)
				return;
			if (tab.Control == null && e.Button == MouseButtons.Left)
				Selected(tab.Group).Close();
			else if (tab.Control != null && e.Button == MouseButtons.Right && HoldsDocuments && manager != null)
			{
				tab.Control.Activate();
				manager.OnShowControlContextMenu(tab.Control, tab.Control.PointToClient(PointToScreen(e.Location)));
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (resizing)
			{
				Point moved = new Point(MousePosition.X - resizeFrom.X, MousePosition.Y - resizeFrom.Y);
				switch (Dock)
				{
					case DockStyle.Left: Width = Math.Max(GripSize, resizeSize.Width + moved.X); break;
					case DockStyle.Right: Width = Math.Max(GripSize, resizeSize.Width - moved.X); break;
					case DockStyle.Top: Height = Math.Max(GripSize, resizeSize.Height + moved.Y); break;
					case DockStyle.Bottom: Height = Math.Max(GripSize, resizeSize.Height - moved.Y); break;
				}
				return;
			}
			if (Grip.Contains(e.Location))
				Cursor = Dock == DockStyle.Left || Dock == DockStyle.Right ? Cursors.VSplit : Cursors.HSplit;
			else if (!HoldsDocuments)
				Cursor = Cursors.Default;
			Tab tab = TabAt(e.Location);
			string text = tab == null || tab.Control == null ? null : tab.Control.ToolTipText;
			if (text != toolTipText)
			{
				toolTipText = text;
				toolTip.SetToolTip(this, text);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				toolTip.Dispose();
			base.Dispose(disposing);
		}
	}
}
