// Stand-in for TD.SandDock's DockableWindow, written from 006's calls: a tool window, docked as a
// tab in a DockContainer. Closing it hides it; Open shows it again in the same place.
using System;
using System.Drawing;

namespace TD.SandDock
{
	public class DockableWindow : DockControl
	{
		public DockableWindow()
		{
			AllowClose = true;
		}

		/// <summary>Whether the tab strip shows a close button for this window.</summary>
		public bool AllowClose { get; set; }

		/// <summary>Identifies the window in GetLayout's string.</summary>
		public Guid Guid { get; set; }

		/// <summary>Drawn at the left of the tab.</summary>
		public Image TabImage { get; set; }

		/// <summary>Kept only: windows don't float, have an options menu, or vary their border.</summary>
		public Size FloatingSize { get; set; }

		public bool ShowOptions { get; set; }

		public Rendering.BorderStyle BorderStyle { get; set; }

		/// <summary>Windows are never dragged elsewhere, so this is never raised.</summary>
		public event EventHandler DockSituationChanged
		{
			add { }
			remove { }
		}

		internal override bool Closable
		{
			get { return AllowClose; }
		}

		/// <summary>Windows only dock, so this is Open.</summary>
		public void OpenDocked()
		{
			Open();
		}
	}
}
