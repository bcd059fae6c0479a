/*
 * A modeless find and replace dialog tied to one SourceDocument. Its buttons pass the find text,
 * the replace text and the match-case setting to the document's FindNext, ReplaceNext and
 * ReplaceAll, then report "not found" or a replace count in the status label. ShowFor has to run
 * before each showing: it sets the title, shows or hides the replace controls, and lays everything
 * out for that mode. A close by the user only hides the form, so the same instance and its text
 * are reused. Find in Files sends a FindInFilesMessage through MessageService.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Velrenor.HelperClasses;
using Velrenor.Messages;

namespace Velrenor.Forms
{
	/// <summary>
	/// The find dialog of a document (Edit > Find), with its replace part for Edit > Replace. It
	/// stays open beside the IDE; Find in Files hands the text to the IDE's search of the Files
	/// window's folders.
	/// </summary>
	internal class FindReplaceForm : Form
	{
		private readonly SourceDocument document;
		private Label lblFind;
		private Label lblReplace;
		private Label lblStatus;
		internal TextBox txtFind;
		internal TextBox txtReplace;
		internal CheckBox chkMatchCase;
		internal Button btnFindNext;
		internal Button btnReplace;
		internal Button btnReplaceAll;
		internal Button btnFindInFiles;
		private Button btnClose;

		public FindReplaceForm(SourceDocument document)
		{
			this.document = document;
			InitializeComponent();
		}

		private static string Localize(string key, string defaultText, params object[] args)
		{
			return Localization.Localize("FindReplaceForm", key, defaultText, args);
		}

		/// <summary>
		/// Only texts, sizes and handlers are set here; the locations of the check box, the status
		/// and the buttons, and the client size, are left to ShowFor, which sets them per mode.
		/// </summary>
		private void InitializeComponent()
		{
			lblFind = new Label();
			lblReplace = new Label();
			lblStatus = new Label();
			txtFind = new TextBox();
			txtReplace = new TextBox();
			chkMatchCase = new CheckBox();
			btnFindNext = new Button();
			btnReplace = new Button();
			btnReplaceAll = new Button();
			btnFindInFiles = new Button();
			btnClose = new Button();
			SuspendLayout();

			lblFind.AutoSize = true;
			lblFind.Location = new Point(10, 14);
			lblFind.Text = Localize("lblFind", "Fi&nd what:");
			txtFind.Location = new Point(100, 10);
			txtFind.Width = 220;
			txtFind.TextChanged += delegate { lblStatus.Text = ""; };
			lblReplace.AutoSize = true;
			lblReplace.Location = new Point(10, 44);
			lblReplace.Text = Localize("lblReplace", "Re&place with:");
			txtReplace.Location = new Point(100, 40);
			txtReplace.Width = 220;
			chkMatchCase.AutoSize = true;
			chkMatchCase.Text = Localize("chkMatchCase", "Match &case");
			lblStatus.AutoSize = false;
			lblStatus.Size = new Size(220, 34);
			lblStatus.ForeColor = Color.DarkRed;

			btnFindNext.Text = Localize("btnFindNext", "&Find Next");
			btnFindNext.Click += new EventHandler(btnFindNext_Click);
			btnReplace.Text = Localize("btnReplace", "&Replace");
			btnReplace.Click += new EventHandler(btnReplace_Click);
			btnReplaceAll.Text = Localize("btnReplaceAll", "Replace &All");
			btnReplaceAll.Click += new EventHandler(btnReplaceAll_Click);
			btnFindInFiles.Text = Localize("btnFindInFiles", "Find in F&iles");
			btnFindInFiles.Click += new EventHandler(btnFindInFiles_Click);
			btnClose.Text = Localize("btnClose", "Close");
			btnClose.Click += delegate { Hide(); };
			foreach (Button button in new Button[] { btnFindNext, btnReplace, btnReplaceAll, btnFindInFiles, btnClose })
				button.Size = new Size(100, 25);

			AcceptButton = btnFindNext;
			CancelButton = btnClose;
			Controls.AddRange(new Control[] { lblFind, txtFind, lblReplace, txtReplace, chkMatchCase, lblStatus,
				btnFindNext, btnReplace, btnReplaceAll, btnFindInFiles, btnClose });
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ResumeLayout(false);
		}

		/// <summary>
		/// Shows the dialog (with the replace part or without) over owner, looking for text.
		/// </summary>
		internal void ShowFor(Form owner, bool replace, string text)
		{
			Text = replace ? Localize("ReplaceTitle", "Replace") : Localize("FindTitle", "Find");
			lblReplace.Visible = txtReplace.Visible = replace;
			btnReplace.Visible = btnReplaceAll.Visible = replace;

			// The check box and the status go under the text boxes, the visible buttons down the
			// right.
			int top = replace ? 70 : 40;
			chkMatchCase.Location = new Point(100, top);
			lblStatus.Location = new Point(100, top + 24);
			int y = 8;
			foreach (Button button in new Button[] { btnFindNext, btnReplace, btnReplaceAll, btnFindInFiles, btnClose })
			{
				// Visible reads false until the form is shown, so the mode decides.
				if (!replace && (button == btnReplace || button == btnReplaceAll))
					continue;
				button.Location = new Point(335, y);
				y += 30;
			}
			// Find mode: top is 40, three buttons leave y at 98, so the height is Math.Max(98,
			// 102) = 102. Replace mode: top is 70, five buttons leave y at 158, and Math.Max(158,
			// 132) = 158.
			ClientSize = new Size(445, Math.Max(y, top + 62));

			// An empty text keeps the previous search in the box.
			if (text.Length > 0)
				txtFind.Text = text;
			lblStatus.Text = "";
			// A dialog that is already open is not shown again; it is only activated and
			// refocused.
			if (!Visible)
				Show(owner);
			Activate();
			txtFind.Focus();
			txtFind.SelectAll();
		}

		private void ShowNotFound()
		{
			lblStatus.Text = Localize("NotFound", "The text was not found.");
		}

		private void btnFindNext_Click(object sender, EventArgs e)
		{
			// Clears an earlier message, so a stale "not found" does not remain after a successful
			// search.
			lblStatus.Text = "";
			if (!document.FindNext(txtFind.Text, chkMatchCase.Checked))
				ShowNotFound();
		}

		private void btnReplace_Click(object sender, EventArgs e)
		{
			lblStatus.Text = "";
			if (!document.ReplaceNext(txtFind.Text, txtReplace.Text, chkMatchCase.Checked))
				ShowNotFound();
		}

		private void btnReplaceAll_Click(object sender, EventArgs e)
		{
			int count = document.ReplaceAll(txtFind.Text, txtReplace.Text, chkMatchCase.Checked);
			// A count of zero from ReplaceAll is reported as not found.
			if (count == 0)
				ShowNotFound();
			else
				lblStatus.Text = Localize("Replaced", "{0} replaced.", count);
		}

		private void btnFindInFiles_Click(object sender, EventArgs e)
		{
			// An empty find box sends no message.
			if (txtFind.Text.Length > 0)
				MessageService.Instance.Send(new FindInFilesMessage(document, txtFind.Text));
		}

		/// <summary>
		/// Closing only hides the dialog, which keeps its text for the next time.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Only a close by the user is cancelled; any other reason lets the form close.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
			base.OnFormClosing(e);
		}
	}
}
