// Stand-in for TD.SandDock's TabbedDocument, written from 006's calls: a document shown as a tab
// in the manager's DocumentContainer.
using System.Windows.Forms;

namespace TD.SandDock
{
	public class TabbedDocument : DockControl
	{
		public TabbedDocument()
		{
		}

		/// <summary>A document showing control, which fills it, captioned text.</summary>
		public TabbedDocument(SandDockManager manager, Control control, string text)
		{
			Manager = manager;
			control.Dock = DockStyle.Fill;
			Controls.Add(control);
			Text = text;
		}

		/// <summary>The manager whose DocumentContainer Open puts the document in.</summary>
		public SandDockManager Manager { get; set; }

		/// <summary>Dispose, the only action: a closed document is removed and disposed.</summary>
		public DockControlCloseAction CloseAction { get; set; }

		/// <summary>Adds the document to the manager's document area (once) and activates its tab.</summary>
		public void Open(WindowOpenMethod openMethod)
		{
			if (group == null && Manager != null && Manager.DocumentContainer != null)
				Manager.DocumentContainer.Add(this);
			Activate();
		}
	}
}
