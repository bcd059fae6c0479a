/*
 * Provides two wizard steps: a base step that sets the wizard to the standard style when shown,
 * and a confirmation step that displays a summary of the work the wizard will do. The confirmation
 * step builds its text in a StringBuilder through the Append methods and shows or hides the
 * summary panel as text is set or added. It only copies that text into the read-only text box when
 * UpdateSummary runs. When shown with AutoLoad on, it clears the summary and rebuilds it from the
 * wizard's groups, stages and tasks; resetting the step clears it.
 */
using System;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Elrora.Windows.Forms.Wizard
{
	/// <summary>
	/// A step in a wizard that defaults the desired look to a "standard" look.
	/// </summary>
	public class StandardStep : WizardStep
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public StandardStep()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// StandardStep
			// 
			this.Name = "StandardStep";
		}
		#endregion

		protected internal override void OnShowStep(EventArgs e)
		{
			base.OnShowStep(e);

			// Set after the base call so this is the style in effect once the step is shown.
			Wizard.WizardStyle = WizardStyle.Standard;
		}
	}

	/// <summary>
	/// A step for confirmation during a Wizard.
	/// </summary>
	public class ConfirmStep : StandardStep
	{
		private System.Windows.Forms.Panel summaryPanel;
		private System.Windows.Forms.Label summaryLabel;
		private System.Windows.Forms.TextBox summary;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label _note;
		private bool _autoLoad = true;

		private System.Text.StringBuilder summaryBuilder = new StringBuilder();

		public ConfirmStep()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._note = new System.Windows.Forms.Label();
			this.summaryPanel = new System.Windows.Forms.Panel();
			this.summary = new System.Windows.Forms.TextBox();
			this.summaryLabel = new System.Windows.Forms.Label();
			this.summaryPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _note
			// 
			this._note.Dock = System.Windows.Forms.DockStyle.Top;
			this._note.Name = "_note";
			this._note.Size = new System.Drawing.Size(546, 64);
			this._note.TabIndex = 0;
			this._note.Text = "The wizard has gathered all the required information and is now ready to perform " +
				"the requsted tasks. When you are ready click \"Next\" to begin.";
			this._note.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// summaryPanel
			// 
			this.summaryPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.summary,
																					 this.summaryLabel});
			this.summaryPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.summaryPanel.Location = new System.Drawing.Point(0, 64);
			this.summaryPanel.Name = "mmaryPanel";
			this.summaryPanel.Size = new System.Drawing.Size(546, 288);
			this.summaryPanel.TabIndex = 1;
			// 
			// summary
			// 
			this.summary.Dock = System.Windows.Forms.DockStyle.Fill;
			this.summary.Location = new System.Drawing.Point(0, 16);
			this.summary.Multiline = true;
			this.summary.Name = "mmary";
			this.summary.ReadOnly = true;
			this.summary.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.summary.Size = new System.Drawing.Size(546, 272);
			this.summary.TabIndex = 1;
			this.summary.Text = "";
			// 
			// summaryLabel
			// 
			this.summaryLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.summaryLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.summaryLabel.Name = "mmaryLabel";
			this.summaryLabel.Size = new System.Drawing.Size(546, 16);
			this.summaryLabel.TabIndex = 0;
			this.summaryLabel.Text = "Summary";
			// 
			// ConfirmStep
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.summaryPanel,
																		  this._note});
			this.Name = "ConfirmStep";
			this.SubTitle = "Confirm the requested tasks";
			this.Title = "Confirm";
			this.summaryPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		[Category("Wizard")]
		[Description("Indicates if the summary text should be displayed.")]
		public bool ShowSummary
		{
			get { return summaryPanel.Visible; }
			set { summaryPanel.Visible = value; }
		}

		[Category("Wizard")]
		[Description("The text to display in the summary")]
		public string Summary
		{
			get { return summaryBuilder.ToString(); }
			set
			{
				summaryBuilder.Length = 0;

				if (value != null)
					summaryBuilder.Append(value);

				// Null and empty both hide the panel, so clearing the summary also hides it.
				if (value == null || value == "")
					ShowSummary = false;
				else
					ShowSummary = true;
			}
		}

		public bool AutoLoad
		{
			get { return _autoLoad; }
			set { _autoLoad = value; }
		}

		public void AppendSummary(string text, params object[] args)
		{
			// Each entry ends with a line break, so the extra one here leaves a blank line between
			// entries; the first entry gets none.
			if (summaryBuilder.Length > 0)
				summaryBuilder.Append("\r\n");

			summaryBuilder.AppendFormat(text + "\r\n", args);

			ShowSummary = true;
		}

		public void AppendSubSummary(string text, params object[] args)
		{
			// The text "~" adds nothing and leaves the panel visibility as it was; other text is
			// formatted with args and written as an indented dash line under the previous entry.
			if (text == "~") return;
			summaryBuilder.AppendFormat("    - {0}\r\n", String.Format(text, args));

			ShowSummary = true;
		}

		public void AppendSeparator()
		{
			summaryBuilder.Append("\r\n----------\r\n");
			ShowSummary = true;
		}

		protected void AppendWizardData()
		{
			foreach (Group group in Wizard.WizardData.Groups)
			{
				if (group.Name != null && group.Name != "")
				{
					AppendSeparator();
					// AppendSummary adds its own line break after this one, so the group name is
					// followed by a blank line.
					AppendSummary(group.Name + "\r\n");
				}

				foreach (Stage stage in group.Stages)
				{
					if (stage.Name != null && stage.Name != "")
						AppendSummary(stage.Name);

					foreach (Task task in stage.Tasks)
					{
						if (task.ShowInSummary)
							AppendSubSummary(task.GetTaskDescription(false));
					}
				}
			}
		}

		public void UpdateSummary()
		{
			summary.Text = Summary;
		}

		protected internal override void OnShowStep(EventArgs e)
		{
			base.OnShowStep(e);

			if (AutoLoad)
			{
				Summary = "";
				AppendWizardData();
			}

			UpdateSummary();
		}

		protected internal override void OnResetStep(EventArgs e)
		{
			base.OnResetStep(e);
			Summary = "";
		}
	}
}
