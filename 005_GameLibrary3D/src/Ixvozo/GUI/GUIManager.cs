/*
 * Holds a flat list of top-level UIElements, runs their Update and Render in list order, and
 * routes mouse and keyboard events from an attached Control to them. Hit testing asks each
 * top-level control in turn for the element under a point, and the first answer wins. A hover list
 * keeps the chain of elements under the cursor, parents before children through OffsetParent, so
 * enter and leave fire once per element as the pointer moves. Key presses go only to the element
 * given focus by RequestFocus. AttachForm must run before IsControlVisible is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Ixvozo.GUI {
	/// <summary>
	/// A class that manages user interface elements
	/// </summary>
	class GUIManager : IUpdatable, IRenderable, IDisposable {
		private Control ownerForm = null;
		/// <summary>
		/// Receives key presses; changed only through RequestFocus and Remove.
		/// </summary>
		private UIElement activeControl = null;
		private ArrayList controls = null;
		/// <summary>
		/// Elements the cursor is currently over, outermost first.
		/// </summary>
		private ArrayList hoverList = null;
		/// <summary>
		/// Last mouse position seen; reset to Point.Empty when the mouse leaves the form.
		/// </summary>
		private Point cursorPos = Point.Empty;

		public GUIManager() {
			controls = new ArrayList();
			activeControl = null;
			hoverList = new ArrayList();
			cursorPos = Point.Empty;
			this.activeControl = null;
		}

		public void AttachForm(Control OwnerForm) {
			ownerForm = OwnerForm;
			ownerForm.MouseMove += new MouseEventHandler(ownerForm_MouseMove);
			ownerForm.MouseDown += new MouseEventHandler(ownerForm_MouseDown);
			ownerForm.MouseUp += new MouseEventHandler(ownerForm_MouseUp);
			ownerForm.MouseWheel += new MouseEventHandler(ownerForm_MouseWheel);
			ownerForm.MouseLeave += new EventHandler(ownerForm_MouseLeave);
			ownerForm.KeyPress += new KeyPressEventHandler(ownerForm_KeyPress);
		}

		public bool IsControlVisible(UIElement Control) {
			// Dereferences ownerForm, so this throws until AttachForm has been called.
			return ownerForm.ClientRectangle.IntersectsWith(Control.ScreenRect);
		}

		public void RequestFocus(UIElement Control) {
			// Null clears focus, telling the previous holder it lost it.
			if (Control == null) {
				if (this.activeControl != null) {
					this.activeControl.HandleLostFocus();
				}
				this.activeControl = null;
				return;
			}
			// Unregistered or non-focusable elements are ignored and the current focus is kept.
			if (!this.controls.Contains(Control)) {
				return;
			}
			if (!Control.CanFocus) {
				return;
			}
			// Requesting focus for the element that already has it calls HandleLostFocus and then
			// HandleGotFocus on it.
			if (this.activeControl != null) {
				this.activeControl.HandleLostFocus();
			}
			this.activeControl = Control;
			Control.HandleGotFocus();
		}

		public void Add(UIElement Control) {
			// Adding an element twice is ignored.
			if (!this.controls.Contains(Control)) {
				Control.GuiManager = this;
				this.controls.Add(Control);
			}
		}

		public void Remove(UIElement Control) {
			if (this.controls.Contains(Control)) {
				// Focus is dropped first, so the element gets HandleLostFocus before its
				// GuiManager reference is cleared.
				if (this.activeControl == Control) {
					RequestFocus(null);
				}
				this.hoverList.Remove(Control);
				Control.GuiManager = null;
				this.controls.Remove(Control);
			}
		}

		public void Clear() {
			this.controls.Clear();
			this.hoverList.Clear();
		}

		#region IUpdatable Members

		public void Update(float DeltaT) {
			foreach (UIElement control in this.controls) {
				control.Update(DeltaT);
			}
		}

		#endregion

		#region IRenderable Members

		public void Render() {
			foreach (UIElement control in this.controls) {
				control.Render();
			}
		}

		#endregion

		public UIElement GetControlAtPoint(Point pt) {
			UIElement ctl = null;

			// Earlier-added controls are tested first, so they win where controls overlap.
			foreach (UIElement control in this.controls) {
				ctl = control.GetControlAtPoint(pt);
				if (ctl != null) {
					return ctl;
				}
			}

			return null;
		}

		private void ownerForm_MouseMove(object sender, MouseEventArgs e) {
			// Exceptions in this and the other input handlers are swallowed and never reach the
			// form's event dispatch.
			try {
				UIElement ctl = null;
				Point mousePos = new Point(e.X, e.Y);
				int i;

				// Walks backwards so RemoveAt does not shift entries still to be checked.
				for (i = hoverList.Count - 1; i >= 0; i--) {
					ctl = (UIElement)hoverList[i];
					if (ctl.ContainsPoint(mousePos) == false) {
						hoverList.RemoveAt(i);
						ctl.HandleMouseLeave(e);
					}
				}

				ArrayList newHoverList = new ArrayList();
				// Climbs from the hit element until one already hovered. Example: moving from
				// panel P onto button B inside P adds only B, so only B gets MouseEnter.
				for (ctl = GetControlAtPoint(mousePos);
						ctl != null && !hoverList.Contains(ctl);
						ctl = ctl.OffsetParent) {
					newHoverList.Add(ctl);
				}

				// Reversed so parents receive MouseEnter before their children.
				newHoverList.Reverse();
				foreach (UIElement item in newHoverList) {
					hoverList.Add(item);
					item.HandleMouseEnter(e);
				}

				this.cursorPos = mousePos;
			}
			catch { }
		}

		private void ownerForm_MouseDown(object sender, MouseEventArgs e) {
			try {
				Point mousePos = new Point(e.X, e.Y);
				UIElement ctl = GetControlAtPoint(mousePos);

				if (ctl != null) {
					// Mouse buttons go to the hit element only and do not change focus.
					ctl.HandleMouseDown(e);
				}
			}
			catch { }
		}

		private void ownerForm_MouseUp(object sender, MouseEventArgs e) {
			try {
				Point mousePos = new Point(e.X, e.Y);
				UIElement ctl = GetControlAtPoint(mousePos);

				if (ctl != null) {
					ctl.HandleMouseUp(e);
				}
			}
			catch { }
		}

		private void ownerForm_MouseWheel(object sender, MouseEventArgs e) {
			try {
				Point mousePos = new Point(e.X, e.Y);
				UIElement ctl = GetControlAtPoint(mousePos);

				if (ctl != null) {
					ctl.HandleMouseWheel(e);
				}
			}
			catch { }
		}

		private void ownerForm_KeyPress(object sender, KeyPressEventArgs e) {
			try {
				if (activeControl != null) {
					activeControl.HandleKeyPress(e);
				}
			}
			catch { }
		}

		private void ownerForm_MouseLeave(object sender, EventArgs e) {
			try {
				int i;
				UIElement ctl;

				// Releases the innermost element first, each with empty event arguments.
				for (i = hoverList.Count - 1; i >= 0; i--) {
					ctl = (UIElement)hoverList[i];
					hoverList.RemoveAt(i);
					ctl.HandleMouseLeave(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
				}
				cursorPos = Point.Empty;
			}
			catch { }
		}

		#region IDisposable Members

		public void Dispose() {
			if (ownerForm != null) {
				// Unsubscribing with new delegates works because delegates compare equal by target
				// and method.
				ownerForm.MouseMove -= new MouseEventHandler(ownerForm_MouseMove);
				ownerForm.MouseDown -= new MouseEventHandler(ownerForm_MouseDown);
				ownerForm.MouseUp -= new MouseEventHandler(ownerForm_MouseUp);
				ownerForm.MouseWheel -= new MouseEventHandler(ownerForm_MouseWheel);
				ownerForm.MouseLeave -= new EventHandler(ownerForm_MouseLeave);
				ownerForm.KeyPress -= new KeyPressEventHandler(ownerForm_KeyPress);
				ownerForm = null;
			}
			this.activeControl = null;
			this.controls.Clear();
			// Controls are not disposed, only released; the manager cannot be used after this.
			this.controls = null;
			this.hoverList.Clear();
			this.hoverList = null;
		}

		#endregion
	}
}
