// Stand-in for TD.SandDock's layout systems, written from 006's calls: how a DockContainer
// arranges its windows. A ControlLayoutSystem is one tab group; a SplitLayoutSystem splits its
// area between its children, side by side (Orientation.Vertical) or stacked (Horizontal).
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandDock
{
	public abstract class LayoutSystemBase
	{
		/// <summary>The size asked for; it weighs the system against its siblings in a split.</summary>
		internal Size size;
	}

	public class SplitLayoutSystem : LayoutSystemBase
	{
		internal readonly Orientation orientation;
		internal readonly List<LayoutSystemBase> children;

		public SplitLayoutSystem(int width, int height, Orientation orientation, LayoutSystemBase[] layoutSystems)
		{
			size = new Size(width, height);
			this.orientation = orientation;
			children = new List<LayoutSystemBase>(layoutSystems);
		}
	}

	public class ControlLayoutSystem : LayoutSystemBase
	{
		internal readonly List<DockControl> controls;

		/// <summary>The selected tab; DockContainer.Selected corrects it when it is closed.</summary>
		internal DockControl selected;

		public ControlLayoutSystem(int width, int height, DockControl[] controls, DockControl selectedControl)
		{
			size = new Size(width, height);
			this.controls = new List<DockControl>(controls);
			selected = selectedControl;
		}
	}
}
