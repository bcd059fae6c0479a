/*
 * A panel that lists compiler errors and warnings for one file in a details list view and raises
 * an event when the user activates a row. DisplayErrors stores the two lists and the file names,
 * updates the count captions on the toolbar buttons and fills the list with errors, or with
 * warnings if there are no errors. The Errors and Warnings buttons rebuild the same list from
 * either stored list through RefreshList. Activating a row raises ItemActivated with the arguments
 * stored in that row's Tag. The Refresh button only raises RefreshErrors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Velrenor.Controls
{
	internal class ErrorPanel : UserControl
	{
		#region Public Event Declarations
		public delegate void ItemActivateEventHandler(object sender, ItemActivateEventArgs e);
		/// <summary>
		/// Handlers receive the ItemActivateEventArgs built in RefreshList, so they get the
		/// filename field and the error's range, not the displayed file name.
		/// </summary>
		public event ItemActivateEventHandler ItemActivated;

		/// <summary>
		/// The panel recomputes nothing itself; new results appear only when DisplayErrors or Clear
		/// is called again.
		/// </summary>
		public event EventHandler RefreshErrors;
		#endregion

		#region Data Members
		/// <summary>
		/// Shown in the File column of every row.
		/// </summary>
		private string displayedFile;
		/// <summary>
		/// Passed to ItemActivated through each row's Tag.
		/// </summary>
		private string filename;
		/// <summary>
		/// Both lists stay null until Clear or DisplayErrors runs, and the toolbar handlers and
		/// UpdateButtons read them.
		/// </summary>
		private List<KPL.Compiler.CodeDom.CompileError> errors;
		private List<KPL.Compiler.CodeDom.CompileError> warnings;

		private IContainer components = null;
		private TD.SandBar.ToolBar tbErrors;
		private TD.SandBar.ButtonItem ErrorsButton;
		private TD.SandBar.ButtonItem WarningsButton;
		private ListView lvwErrors;
		private ColumnHeader chItemIcon;
		private ColumnHeader DescriptionColumn;
		private ColumnHeader FileColumn;
		private ColumnHeader LineColumn;
		private ColumnHeader ColumnColumn;
		private ImageList imageList1;
		private Panel panel1;
		private TD.SandBar.ButtonItem RefreshButton;
		#endregion

		#region Constructor / Dispose
		public ErrorPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Localized text is loaded only at run time, so the designer keeps the literal
			// captions.
			if ((!DesignMode) && (! Globals.InDesignMode()))
			{
				LocalizeControl();
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ErrorPanel));
			this.tbErrors = new TD.SandBar.ToolBar();
			this.ErrorsButton = new TD.SandBar.ButtonItem();
			this.WarningsButton = new TD.SandBar.ButtonItem();
			this.RefreshButton = new TD.SandBar.ButtonItem();
			this.lvwErrors = new ListView();
			this.chItemIcon = new ColumnHeader();
			this.DescriptionColumn = new ColumnHeader();
			this.FileColumn = new ColumnHeader();
			this.LineColumn = new ColumnHeader();
			this.ColumnColumn = new ColumnHeader();
			this.imageList1 = new ImageList(this.components);
			this.panel1 = new Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tbErrors
			// 
			this.tbErrors.AddRemoveButtonsVisible = false;
			this.tbErrors.Closable = false;
			this.tbErrors.DockLine = 1;
			this.tbErrors.Guid = new Guid("e03782e3-bc8f-4e3e-bad7-4ba317e8d934");
			this.tbErrors.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
				this.ErrorsButton,
				this.WarningsButton,
				this.RefreshButton});
			this.tbErrors.Location = new Point(0, 0);
			this.tbErrors.Name = "tbErrors";
			this.tbErrors.Renderer = new TD.SandBar.WhidbeyRenderer();
			this.tbErrors.Resizable = false;
			this.tbErrors.Size = new Size(509, 24);
			this.tbErrors.TabIndex = 6;
			this.tbErrors.Tearable = false;
			this.tbErrors.Text = "Editor";
			// 
			// ErrorsButton
			// 
			this.ErrorsButton.BeginGroup = true;
			this.ErrorsButton.Checked = true;
			this.ErrorsButton.Icon = ((Icon)(resources.GetObject("ErrorsButton.Icon")));
			this.ErrorsButton.Text = "Errors";
			this.ErrorsButton.ToolTipText = "Display Errors";
			this.ErrorsButton.Activate += new EventHandler(this.tbbErrors_Activate);
			// 
			// WarningsButton
			// 
			this.WarningsButton.BeginGroup = true;
			this.WarningsButton.Icon = ((Icon)(resources.GetObject("WarningsButton.Icon")));
			this.WarningsButton.Text = "Warnings";
			this.WarningsButton.ToolTipText = "Display warnings";
			this.WarningsButton.Activate += new EventHandler(this.tbbWarnings_Activate);
			// 
			// RefreshButton
			// 
			this.RefreshButton.BeginGroup = true;
			this.RefreshButton.Image = ((Image)(resources.GetObject("RefreshButton.Image")));
			this.RefreshButton.ToolTipText = "Refresh the list of warnings and errors";
			this.RefreshButton.Activate += new EventHandler(this.tbbRefresh_Activate);
			// 
			// lvwErrors
			// 
			this.lvwErrors.Activation = ItemActivation.TwoClick;
			this.lvwErrors.BorderStyle = BorderStyle.None;
			this.lvwErrors.Columns.AddRange(new ColumnHeader[] {
				this.chItemIcon,
				this.DescriptionColumn,
				this.FileColumn,
				this.LineColumn,
				this.ColumnColumn});
			this.lvwErrors.Dock = DockStyle.Fill;
			this.lvwErrors.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.lvwErrors.FullRowSelect = true;
			this.lvwErrors.GridLines = true;
			this.lvwErrors.HideSelection = false;
			this.lvwErrors.Location = new Point(1, 1);
			this.lvwErrors.Margin = new Padding(1);
			this.lvwErrors.MultiSelect = false;
			this.lvwErrors.Name = "lvwErrors";
			this.lvwErrors.ShowGroups = false;
			this.lvwErrors.Size = new Size(507, 124);
			this.lvwErrors.SmallImageList = this.imageList1;
			this.lvwErrors.TabIndex = 7;
			this.lvwErrors.UseCompatibleStateImageBehavior = false;
			this.lvwErrors.View = View.Details;
			this.lvwErrors.ItemActivate += new EventHandler(this.lvwErrors_ItemActivate);
			this.lvwErrors.SelectedIndexChanged += new EventHandler(this.lvwErrors_SelectedIndexChanged);
			this.lvwErrors.MouseDown += new MouseEventHandler(this.lvwErrors_MouseDown);
			this.lvwErrors.Click += new EventHandler(this.lvwErrors_Click);
			// 
			// chItemIcon
			// 
			this.chItemIcon.Text = "";
			this.chItemIcon.Width = 20;
			// 
			// DescriptionColumn
			// 
			this.DescriptionColumn.Text = "Description";
			this.DescriptionColumn.Width = 240;
			// 
			// FileColumn
			// 
			this.FileColumn.Text = "File";
			this.FileColumn.Width = 120;
			// 
			// LineColumn
			// 
			this.LineColumn.Text = "Line";
			// 
			// ColumnColumn
			// 
			this.ColumnColumn.Text = "Column";
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "eventlogError.ico");
			this.imageList1.Images.SetKeyName(1, "eventlogWarn.ico");
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.lvwErrors);
			this.panel1.Dock = DockStyle.Fill;
			this.panel1.Location = new Point(0, 24);
			this.panel1.Name = "panel1";
			this.panel1.Padding = new Padding(1);
			this.panel1.Size = new Size(509, 126);
			this.panel1.TabIndex = 8;
			// 
			// ErrorPanel
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.ControlDark;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.tbErrors);
			this.Name = "ErrorPanel";
			this.Size = new Size(509, 150);
			this.Load += new EventHandler(this.ErrorPanel_Load);
			this.Resize += new EventHandler(this.ErrorPanel_Resize);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Methods
		private void LocalizeControl()
		{
			// The button captions set here are replaced by count captions as soon as UpdateButtons
			// runs.
			ErrorsButton.Text = HelperClasses.Localization.GetLocalizedProperty("ErrorPanel", "ErrorsButton", "Text");
			ErrorsButton.ToolTipText = HelperClasses.Localization.GetLocalizedProperty("ErrorPanel", "ErrorsButton", "ToolTipText");
			
			WarningsButton.Text = HelperClasses.Localization.GetLocalizedProperty("ErrorPanel", "WarningsButton", "Text");
			WarningsButton.ToolTipText = HelperClasses.Localization.GetLocalizedProperty("ErrorPanel", "WarningsButton", "ToolTipText");
						
			RefreshButton.Text = HelperClasses.Localization.GetLocalizedProperty("ErrorPanel", "RefreshButton", "Text");
			RefreshButton.ToolTipText = HelperClasses.Localization.GetLocalizedProperty("ErrorPanel", "RefreshButton", "ToolTipText");
						
			DescriptionColumn.Text = HelperClasses.Localization.GetLocalizedProperty("ErrorPanel", "DescriptionColumn", "Text");
			FileColumn.Text = HelperClasses.Localization.GetLocalizedProperty("ErrorPanel", "FileColumn", "Text");			
			LineColumn.Text = HelperClasses.Localization.GetLocalizedProperty("ErrorPanel", "LineColumn", "Text");			
			ColumnColumn.Text = HelperClasses.Localization.GetLocalizedProperty("ErrorPanel", "ColumnColumn", "Text");			
		}
		
		internal void Clear()
		{
			lvwErrors.Items.Clear();
			// Empty lists let UpdateButtons show "0 Errors" and "0 Warnings" and let the toolbar
			// handlers rebuild an empty list.
			errors = new List<KPL.Compiler.CodeDom.CompileError>();
			warnings = new List<KPL.Compiler.CodeDom.CompileError>();

			UpdateButtons();
		}
		private void UpdateButtons()
		{
			ErrorsButton.Text = string.Format("{0} Errors", errors.Count);
			WarningsButton.Text = string.Format("{0} Warnings", warnings.Count);
		}
		internal void DisplayErrors(string displayedFile, string filename, List<KPL.Compiler.CodeDom.CompileError> errors, List<KPL.Compiler.CodeDom.CompileError> warnings)
		{
			// First copy all the information
			this.displayedFile = displayedFile;
			this.filename = filename;
			// The caller's lists are kept by reference, and RefreshList sorts them in place, so
			// the caller sees them reordered.
			this.errors = errors;
			this.warnings = warnings;

			// Prepare the toolbar
			UpdateButtons();
			// Cleared here because when both lists are empty neither branch below fills the view,
			// and the buttons keep their previous checked state.
			lvwErrors.Items.Clear();

			// Populate the list view
			if (errors.Count > 0)
			{
				ErrorsButton.Checked = true;
				WarningsButton.Checked = false;

				RefreshList(errors);
			}
			else if (warnings.Count > 0)
			{
				ErrorsButton.Checked = false;
				WarningsButton.Checked = true;

				RefreshList(warnings);
			}
		}
		private void RefreshList(List<KPL.Compiler.CodeDom.CompileError> errors)
		{
			lock(this)
			{
				// Sort the errors list
				errors.Sort();

				// BeginUpdate stops repainting while rows are added, and the finally block makes
				// sure EndUpdate runs even if building a row throws.
				lvwErrors.BeginUpdate();
				try
				{
					lvwErrors.Items.Clear();

					int i;

					for(i = 0; i < errors.Count; i++)
					{
						KPL.Compiler.CodeDom.CompileError error = errors[i];

						// The index points into imageList1, where 0 is the error icon and 1 the
						// warning icon; it is chosen per entry by IsWarning, not by the list being
						// shown.
						int imageIndex = (error.IsWarning ? 1 : 0);

						ListViewItem item = new ListViewItem(" ",imageIndex);
						item.SubItems.Add(error.Message);
						item.SubItems.Add(displayedFile);
						// The range is zero-based and the display is one-based, so StartLine 4 is
						// shown as "5".
						item.SubItems.Add("" + (error.Range.StartLine + 1));
						item.SubItems.Add("" + (error.Range.StartColumn + 1));
						item.Tag = new ItemActivateEventArgs(filename, error.Range);
						
						lvwErrors.Items.Add(item);
					}
					
					// This fits the File column to its content first, then ResizeColumns raises it
					// back to its minimum if needed.
					lvwErrors.AutoResizeColumn(2, System.Windows.Forms.ColumnHeaderAutoResizeStyle.ColumnContent);
					ResizeColumns();
				}
				finally
				{
					lvwErrors.EndUpdate();	
				}
				


				UpdateButtons();
			}
		}
		private void ResizeColumns()
		{
			// The File column never drops below 120 pixels, even after content auto-sizing.
			if (FileColumn.Width < 120)
			{
				FileColumn.Width = 120;
			}
			
			int allOtherColumn = chItemIcon.Width + LineColumn.Width + FileColumn.Width + ColumnColumn.Width;
			// The description takes the leftover width with 20 pixels spare, but at least 240.
			// With a client width of 800 and 20+60+120+60 = 260 for the other columns, the result
			// is 800-260-20 = 520.
			DescriptionColumn.Width = Math.Max(240, ClientRectangle.Width - allOtherColumn - 20);
		}
		#endregion

		#region Event Handlers
		private void tbbErrors_Activate(object sender, EventArgs e)
		{
			ErrorsButton.Checked = true;
			WarningsButton.Checked = false;

			RefreshList(errors);
		}
		private void tbbWarnings_Activate(object sender, EventArgs e)
		{
			ErrorsButton.Checked = false;
			WarningsButton.Checked = true;

			RefreshList(warnings);
		}
		private void lvwErrors_SelectedIndexChanged(object sender, EventArgs e)
		{
			
		}
		private void lvwErrors_Click(object sender, EventArgs e)
		{
			
		}
		private void lvwErrors_MouseDown(object sender, MouseEventArgs e)
		{

		}
		private void ErrorPanel_Load(object sender, EventArgs e)
		{
			ResizeColumns();

			// Replaces the TwoClick activation set in InitializeComponent once the control loads.
			lvwErrors.Activation = System.Windows.Forms.ItemActivation.Standard;
		}
		private void ErrorPanel_Resize(object sender, EventArgs e)
		{
			ResizeColumns();
		}
		private void lvwErrors_ItemActivate(object sender, EventArgs e)
		{
			// Activation can fire with nothing selected, and then there is no Tag to send.
			if (lvwErrors.SelectedItems.Count == 0) return;
			
			if (ItemActivated != null)
			{
				// The cast relies on RefreshList setting an ItemActivateEventArgs as the Tag of
				// each row.
				ItemActivated(this, (ItemActivateEventArgs)(lvwErrors.SelectedItems[0].Tag));
			}
		}
		private void tbbRefresh_Activate(object sender, EventArgs e)
		{
			if (RefreshErrors != null)
			{
				RefreshErrors(this, EventArgs.Empty);
			}
		}
		#endregion
	}
}
