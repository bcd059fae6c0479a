// Stand-in for TD.SandDock's DockControl, written from 006's calls: the base of tool windows and
// tabbed documents. It is a child of its DockContainer, which shows it while its tab is selected.
using System;
using System.Windows.Forms;

namespace TD.SandDock
{
	public class DockControl : ContainerControl
	{
		string tabText;

		/// <summary>The tab group holding this control; null while it is in no container's layout.</summary>
		internal ControlLayoutSystem group;

		/// <summary>Set while a tool window is closed; it keeps its place in its group.</summary>
		internal bool closed;

		/// <summary>The tab's caption; Text when none is set.</summary>
		public string TabText
		{
			get { return string.IsNullOrEmpty(tabText) ? Text : tabText; }
			set
			{
				tabText = value;
				if (Parent != null)
					Parent.Invalidate();
			}
		}

		/// <summary>Shown when the mouse rests on the tab.</summary>
		public string ToolTipText { get; set; }

		public bool IsOpen
		{
			get { return group != null && !closed; }
		}

		/// <summary>Raised by Close before the manager's DockControlClosing.</summary>
		public event DockControlClosingEventHandler Closing;

		/// <summary>Raised when the control is first created on screen.</summary>
		public event EventHandler Load;

		/// <summary>There is no auto-hide, so this is never raised.</summary>
		public event EventHandler AutoHidePopupClosed
		{
			add { }
			remove { }
		}

		internal DockContainer DockParent
		{
			get { return Parent as DockContainer; }
		}

		/// <summary>Whether the tab strip offers a close button while this control is selected.</summary>
		internal virtual bool Closable
		{
			get { return true; }
		}

		/// <summary>Opens a closed window in its place and selects its tab.</summary>
		public void Open()
		{
			if (group == null)
				return;
			closed = false;
			DockParent.Select(this);
		}

		/// <summary>Selects the tab of an open control and gives it the focus.</summary>
		public void Activate()
		{
			if (!IsOpen)
				return;
			DockParent.Select(this);
			if (!ContainsFocus && !SelectNextControl(null, true, true, true, false))
				Focus();
		}

		/// <summary>
		/// Closes the control unless a Closing or DockControlClosing handler sets Cancel: a tool window
		/// is hidden, a tabbed document is removed and disposed.
		/// </summary>
		public void Close()
		{
			if (!IsOpen)
				return;
			DockContainer container = DockParent;
			DockControlClosingEventArgs e = new DockControlClosingEventArgs(this);
			if (Closing != null)
				Closing(this, e);
			if (!e.Cancel && container.Manager != null)
				container.Manager.OnDockControlClosing(e);
			if (e.Cancel)
				container.PerformLayout(); // shows it again if a handler hid it
			else
				container.Close(this);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			if (Parent != null)
				Parent.Invalidate();
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			if (Load != null)
				Load(this, EventArgs.Empty);
		}

		/// <summary>
		/// The IDE shows a window by setting Visible to true, so that opens it and selects its tab;
		/// the container itself shows only selected tabs.
		/// </summary>
		protected override void SetVisibleCore(bool value)
		{
			if (value && group != null && !DockParent.placing && !(IsOpen && DockParent.Selected(group) == this))
				Open();
			else
				base.SetVisibleCore(value);
		}
	}
}
