using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Window messages and focus queries for the program window, done through Windows Forms so they
/// also work where user32 is absent.
/// </summary>
internal static class InputGate
{
	private const int WM_ACTIVATE = 0x0006;
	private const int WM_PAINT = 0x000F;
	private const int WM_ACTIVATEAPP = 0x001C;

	/// <summary>
	/// Carries out the messages the window sends itself: activation brings the form forward and
	/// paint repaints it at once.
	/// </summary>
	internal static int SendMessage(int hWnd, int msg, int wParam, string lParam)
	{
		Control control = Control.FromHandle(new IntPtr(hWnd));
		if (control == null)
			return 0;

		switch (msg)
		{
			case WM_ACTIVATEAPP:
			case WM_ACTIVATE:
				Form form = control.FindForm();
				if (form != null)
					form.Activate();
				break;
			case WM_PAINT:
				control.Invalidate(true);
				control.Update();
				break;
		}
		return 0;
	}

	/// <summary>
	/// The handle of the control that has the keyboard focus in the active form, or its form when
	/// no child has it; IntPtr.Zero when no form of this program is active.
	/// </summary>
	internal static IntPtr GetFocus()
	{
		Form form = Form.ActiveForm;
		if (form == null || !form.ContainsFocus)
			return IntPtr.Zero;

		Control control = form;
		while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null)
			control = ((ContainerControl)control).ActiveControl;
		return control.Handle;
	}

	internal static bool ScreenToClient(int hWnd, ref Point point)
	{
		Control control = Control.FromHandle(new IntPtr(hWnd));
		if (control == null)
			return false;
		point = control.PointToClient(point);
		return true;
	}
}
