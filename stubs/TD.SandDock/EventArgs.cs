// Stand-in for TD.SandDock's event types and small enums, written from 006's calls.
using System;
using System.Drawing;

namespace TD.SandDock
{
	public delegate void DockControlEventHandler(object sender, DockControlEventArgs e);

	public delegate void DockControlClosingEventHandler(object sender, DockControlClosingEventArgs e);

	public delegate void ShowControlContextMenuEventHandler(object sender, ShowControlContextMenuEventArgs e);

	public class DockControlEventArgs : EventArgs
	{
		internal DockControlEventArgs(DockControl dockControl)
		{
			DockControl = dockControl;
		}

		public DockControl DockControl { get; private set; }
	}

	/// <summary>Raised before a dock control closes; setting Cancel keeps it open.</summary>
	public class DockControlClosingEventArgs : DockControlEventArgs
	{
		internal DockControlClosingEventArgs(DockControl dockControl) : base(dockControl)
		{
		}

		public bool Cancel { get; set; }
	}

	/// <summary>A right click on a document tab; Position is relative to the DockControl.</summary>
	public class ShowControlContextMenuEventArgs : EventArgs
	{
		internal ShowControlContextMenuEventArgs(DockControl dockControl, Point position)
		{
			DockControl = dockControl;
			Position = position;
		}

		public DockControl DockControl { get; private set; }

		public Point Position { get; private set; }
	}

	/// <summary>What closing a tabbed document does: it is removed and disposed.</summary>
	public enum DockControlCloseAction
	{
		Dispose
	}

	/// <summary>How a tabbed document opens: as the selected tab, with the focus.</summary>
	public enum WindowOpenMethod
	{
		OnScreenActivate
	}
}
