/*
 * Shows a fixed-size dialog holding a read-only text of product, version, licence, system, runtime
 * and library details, built once by Details() when the dialog is constructed. Copy puts the whole
 * text on the clipboard. Close ends the dialog with OK, and Escape does the same because Close is
 * the CancelButton. Details() detects Mono by looking up its runtime type by reflection and asks
 * it for a display name.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Velrenor.HelperClasses;

namespace Velrenor.Forms
{
	/// <summary>
	/// Help > Technical Support: what a support request needs (product, version, licence, the
	/// system and runtime, the loaded libraries) as text to copy.
	/// </summary>
	internal class TechSupport : Form
	{
		private TextBox txtDetails;

		public TechSupport()
		{
			Text = Localization.Localize("TechSupport", "Title", "Technical Support");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(440, 320);

			Label lblInfo = new Label();
			lblInfo.Bounds = new Rectangle(12, 12, 416, 32);
			lblInfo.Text = Localization.Localize("TechSupport", "Info",
				"Please copy these details into your support request.");

			txtDetails = new TextBox();
			txtDetails.Bounds = new Rectangle(12, 48, 416, 222);
			txtDetails.Multiline = true;
			txtDetails.ReadOnly = true;
			txtDetails.ScrollBars = ScrollBars.Vertical;
			// Details() runs only here, so the text reflects the moment the dialog was built and
			// is not refreshed while it stays open.
			txtDetails.Text = Details();

			Button btnCopy = new Button();
			btnCopy.Location = new Point(272, 283);
			btnCopy.Text = Localization.Localize("TechSupport", "Copy", "Copy");
			btnCopy.Click += new EventHandler(btnCopy_Click);

			Button btnClose = new Button();
			// In a modal dialog, setting DialogResult is enough for the button to close the form
			// with OK; no click handler is needed.
			btnClose.DialogResult = DialogResult.OK;
			btnClose.Location = new Point(353, 283);
			btnClose.Text = Localization.Localize("TechSupport", "Close", "Close");
			CancelButton = btnClose;

			Controls.AddRange(new Control[] { lblInfo, txtDetails, btnCopy, btnClose });
			// Focus starts on Copy, so the details are not shown selected.
			ActiveControl = btnCopy;
		}

		private void btnCopy_Click(object sender, EventArgs e)
		{
			// Copies the box's full text, not just any selected part.
			Clipboard.SetText(txtDetails.Text);
		}

		private static string Details()
		{
			// Mono names itself through an internal method; on .NET the type is absent.
			Type mono = Type.GetType("Mono.Runtime");
			// When the type is found, its non-public static GetDisplayName is invoked with no
			// arguments, and its result is appended after "Mono ".
			string runtime = mono == null ? ".NET Framework" :
				"Mono " + mono.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

			StringBuilder details = new StringBuilder();
			details.Append(Application.ProductName + "\r\n");
			details.Append(About.ProductDetails() + "\r\n\r\n");
			details.Append("Operating system: " + Environment.OSVersion + "\r\n");
			details.Append("Runtime: " + runtime + ", CLR " + Environment.Version + "\r\n\r\n");
			details.Append("Libraries:\r\n");
			foreach (string[] library in About.Libraries())
			{
				// Each library's strings are joined by two spaces after a two-space indent, so
				// {"A", "1.0"} becomes "  A  1.0".
				details.Append("  " + string.Join("  ", library) + "\r\n");
			}
			return details.ToString();
		}
	}
}
