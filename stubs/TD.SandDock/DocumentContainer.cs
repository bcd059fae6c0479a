// Stand-in for TD.SandDock's DocumentContainer, written from 006's calls: the document area, which
// fills the rest of the form and shows the manager's tabbed documents under a strip of tabs.
using System.Collections.Generic;
using System.Drawing;

namespace TD.SandDock
{
	public class DocumentContainer : DockContainer
	{
		public DocumentContainer()
		{
			BackColor = SystemColors.AppWorkspace;
			AllowDrop = true; // the IDE opens files dropped on the document area
		}

		internal override bool HoldsDocuments
		{
			get { return true; }
		}

		/// <summary>The selected document tab, or null when there is none.</summary>
		internal DockControl SelectedDocument
		{
			get
			{
				foreach (ControlLayoutSystem group in Groups)
					if (Selected(group) != null)
						return group.selected;
				return null;
			}
		}

		/// <summary>Puts a document in the first tab group, made when there is none yet.</summary>
		internal void Add(TabbedDocument document)
		{
			List<ControlLayoutSystem> groups = Groups;
			ControlLayoutSystem group = groups.Count > 0 ? groups[0] : null;
			if (group == null)
			{
				group = new ControlLayoutSystem(250, 400, new DockControl[0], null);
				LayoutSystem.children.Add(group);
			}
			group.controls.Add(document);
			document.group = group;
			if (Manager != null)
				Manager.OnDockControlAdded(document);
			Controls.Add(document);
		}

		/// <summary>Removes and disposes a closed document; the first remaining tab is selected.</summary>
		internal override void Close(DockControl control)
		{
			control.group.controls.Remove(control);
			control.group = null;
			Controls.Remove(control);
			UpdateArea();
			if (Manager != null)
			{
				Manager.UpdateActiveDocument();
				Manager.OnDockControlRemoved(control);
			}
			control.Dispose();
		}
	}
}
