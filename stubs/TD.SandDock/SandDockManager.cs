// Stand-in for TD.SandDock's SandDockManager, written from 006's calls: it ties the containers
// whose Manager it is together, tracks the active document, raises the docking events, and saves
// and restores which tool windows are open and where.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace TD.SandDock
{
	public class SandDockManager
	{
		internal readonly List<DockContainer> containers = new List<DockContainer>();
		DockControl activeTabbedDocument;

		/// <summary>Kept only: the containers are placed by the form itself.</summary>
		public Control DockSystemContainer { get; set; }

		public Form OwnerForm { get; set; }

		public event EventHandler ActiveTabbedDocumentChanged;

		public event DockControlClosingEventHandler DockControlClosing;

		public event DockControlEventHandler DockControlAdded;

		public event DockControlEventHandler DockControlRemoved;

		public event ShowControlContextMenuEventHandler ShowControlContextMenu;

		/// <summary>Windows are never dragged, so this is never raised.</summary>
		public event EventHandler DockingFinished
		{
			add { }
			remove { }
		}

		/// <summary>The selected document tab, or null when no document is open.</summary>
		public DockControl ActiveTabbedDocument
		{
			get { return activeTabbedDocument; }
		}

		/// <summary>The open documents, in tab order; a new array on each call.</summary>
		public DockControl[] Documents
		{
			get
			{
				DocumentContainer documents = DocumentContainer;
				return documents == null ? new DockControl[0] : documents.DockControls.ToArray();
			}
		}

		internal DocumentContainer DocumentContainer
		{
			get { return (DocumentContainer)containers.Find(c => c is DocumentContainer); }
		}

		/// <summary>The tool windows and documents of all the manager's containers.</summary>
		public DockControl[] GetDockControls()
		{
			List<DockControl> controls = new List<DockControl>();
			foreach (DockContainer container in containers)
				controls.AddRange(container.DockControls);
			return controls.ToArray();
		}

		/// <summary>
		/// The tool windows' layout, one line each: "container Name Width Height", and
		/// "window Guid ContainerName GroupIndex Open(0|1) Selected(0|1)" in tab order.
		/// </summary>
		public string GetLayout()
		{
			StringBuilder layout = new StringBuilder();
			foreach (DockContainer container in containers)
			{
				if (container.HoldsDocuments)
					continue;
				layout.AppendFormat("container {0} {1} {2}\n", container.Name, container.Width, container.Height);
				List<ControlLayoutSystem> groups = container.Groups;
				for (int i = 0; i < groups.Count; i++)
				{
					foreach (DockControl control in groups[i].controls)
					{
						DockableWindow window = control as DockableWindow;
						if (window != null)
							layout.AppendFormat("window {0} {1} {2} {3} {4}\n", window.Guid, container.Name, i,
								window.IsOpen ? 1 : 0, container.Selected(groups[i]) == window ? 1 : 0);
					}
				}
			}
			return layout.ToString();
		}

		/// <summary>
		/// Restores a GetLayout string: the containers' sizes, and each named window's container,
		/// group, open state and selection. Unknown containers and windows are skipped; windows the
		/// string doesn't name stay in their groups, after the restored ones.
		/// </summary>
		public void SetLayout(string layout)
		{
			Dictionary<DockContainer, List<ControlLayoutSystem>> restored = new Dictionary<DockContainer, List<ControlLayoutSystem>>();
			foreach (string line in layout.Split('\n'))
			{
				string[] fields = line.Trim().Split(' ');
				bool isWindow = fields[0] == "window" && fields.Length == 6;
				if (!isWindow && !(fields[0] == "container" && fields.Length == 4))
					continue;
				DockContainer container = containers.Find(c => c.Name == fields[isWindow ? 2 : 1] && !c.HoldsDocuments);
				if (container == null)
					continue;
				if (!isWindow)
				{
					container.Size = new Size(int.Parse(fields[2]), int.Parse(fields[3]));
					continue;
				}
				Guid guid = new Guid(fields[1]);
				DockableWindow window = (DockableWindow)Array.Find(GetDockControls(), c => c is DockableWindow && ((DockableWindow)c).Guid == guid);
				if (window == null)
					continue;
				List<ControlLayoutSystem> groups;
				if (!restored.TryGetValue(container, out groups))
					restored[container] = groups = new List<ControlLayoutSystem>();
				int index = int.Parse(fields[3]);
				while (groups.Count <= index)
					groups.Add(new ControlLayoutSystem(100, 100, new DockControl[0], null));
				window.group.controls.Remove(window);
				groups[index].controls.Add(window);
				window.closed = fields[4] == "0";
				if (fields[5] == "1")
					groups[index].selected = window;
			}
			foreach (KeyValuePair<DockContainer, List<ControlLayoutSystem>> pair in restored)
			{
				SplitLayoutSystem old = pair.Key.LayoutSystem;
				pair.Value.AddRange(pair.Key.Groups);
				pair.Value.RemoveAll(g => g.controls.Count == 0);
				pair.Key.LayoutSystem = new SplitLayoutSystem(old.size.Width, old.size.Height, old.orientation, pair.Value.ToArray());
			}
			foreach (DockContainer container in containers)
				container.UpdateArea();
		}

		/// <summary>Follows the document area's selected tab, raising ActiveTabbedDocumentChanged.</summary>
		internal void UpdateActiveDocument()
		{
			DockControl active = DocumentContainer == null ? null : DocumentContainer.SelectedDocument;
			if (active == activeTabbedDocument)
				return;
			activeTabbedDocument = active;
			if (ActiveTabbedDocumentChanged != null)
				ActiveTabbedDocumentChanged(this, EventArgs.Empty);
		}

		internal void OnDockControlClosing(DockControlClosingEventArgs e)
		{
			if (DockControlClosing != null)
				DockControlClosing(this, e);
		}

		internal void OnDockControlAdded(DockControl control)
		{
			if (DockControlAdded != null)
				DockControlAdded(this, new DockControlEventArgs(control));
		}

		internal void OnDockControlRemoved(DockControl control)
		{
			if (DockControlRemoved != null)
				DockControlRemoved(this, new DockControlEventArgs(control));
		}

		internal void OnShowControlContextMenu(DockControl control, Point position)
		{
			if (ShowControlContextMenu != null)
				ShowControlContextMenu(this, new ShowControlContextMenuEventArgs(control, position));
		}
	}
}
