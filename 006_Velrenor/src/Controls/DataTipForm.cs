/*
 * A borderless popup that lists rows in a DataTipContainer and can chain into child popups, with
 * each popup keeping a link to its parent. Each new instance adds itself to DataTips. A popup
 * closes when the mouse leaves its host and no child popup holds the mouse. Its OnClosing then
 * closes the parent too, unless the mouse is over it. Holding Ctrl fades the whole chain through
 * SetOpacity. The form's size follows the host's bounds plus a one-pixel border, and its position
 * is pulled back inside the screen's working area after showing or resizing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Velrenor.Controls
{
	public class DataTipForm:Form
	{
		private IContainer components;
		public DataTipContainer DataTipHost;

		public event EventHandler Closing;
		private DataTipForm parentDataTip;
		// The datatip that spawned this one.
		private DataTipRow row;
		// The row in the parent control that we are showing details about.

		private bool isActive;
		private object tag;
		/// <summary>
		/// Set once by the first OnClosing call, so any later close request on this form is
		/// cancelled.
		/// </summary>
		private bool isClosing;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.DataTipHost = new DataTipContainer();
			this.SuspendLayout();

			//
			// DataTipContainer
			//
			this.DataTipHost.BackColor = System.Drawing.SystemColors.Window;
			this.DataTipHost.ImageList = null;
			this.DataTipHost.Location = new System.Drawing.Point(16, 15);
			this.DataTipHost.Margin = new System.Windows.Forms.Padding(4);
			this.DataTipHost.MaxVisibleRows = 10;
			this.DataTipHost.Name = "DataTipHost";
			this.DataTipHost.SelectedIndex = -1;
			this.DataTipHost.Size = new System.Drawing.Size(100, 81);
			this.DataTipHost.TabIndex = 0;
			this.DataTipHost.Text = "DataTip";
			this.DataTipHost.Resize += new System.EventHandler(this.DataTips_Resize);

			//
			// DataTipForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CausesValidation = false;
			this.ClientSize = new System.Drawing.Size(179, 126);
			this.ControlBox = false;
			this.Controls.Add(this.DataTipHost);
			this.DoubleBuffered = true;
			this.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ForeColor = System.Drawing.SystemColors.WindowText;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Margin = new System.Windows.Forms.Padding(4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DataTipForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Load += new System.EventHandler(this.DataTipForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		public DataTipForm()
		{
			InitializeComponent();
			this.SetStyle(ControlStyles.Selectable, false);
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
			DataTipHost.MouseLeave += new System.EventHandler(this.DataTipHost_MouseLeave);
			DataTipHost.MouseEnter += new System.EventHandler(this.DataTipHost_MouseEnter);

			// Every constructed form is added to DataTips.
			DataTips.Add(this);
		}

		protected override bool ShowWithoutActivation
		{
			get
			{
				// Showing the form does not take focus. It is activated only when the mouse enters
				// the host.
				return true;
			}
		}

		private void DataTipHost_MouseEnter(object sender, EventArgs e)
		{
			// Skips activating and repainting when the form is already active.
			if(!isActive)
			{
				this.Activate();
				this.Invalidate();
			}
		}

		private void DataTipHost_MouseLeave(object sender, EventArgs e)
		{
			// If a child popup holds the mouse, this form stays open so the user can move into the
			// child. Otherwise it closes, and OnClosing then continues the cascade upward.
			if (ChildForm == null || !ChildForm.ContainsMouse)
			{
				Close();
			}
			else
			{
				DataTipHost.Refresh();
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParam = base.CreateParams;
				if(Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					Version v = Environment.OSVersion.Version;
					// The drop-shadow class style is added only on Windows NT 5.1 or later. For
					// example, 6.0 passes through Major > 5, while 5.0 fails both tests.
					if(v.Major > 5 || (v.Major == 5 && v.Minor >= 1))
						createParam.ClassStyle |= 0x00020000; // Drop Shadow
				}
				return createParam;
			}
		}

		public object Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		/// <summary>Get/Set the Image List</summary>
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.Repaint)]
		public ImageList ImageList
		{
			get
			{
				return DataTipHost.ImageList;
			}
			set
			{
				DataTipHost.ImageList = value;
			}
		}

		/// <summary>
		/// Determine if this datatipform is in the process of closing
		/// </summary>
		internal bool IsClosing
		{
			get
			{
				return this.isClosing;
			}
		}

		/// <summary>
		/// Get/Set the parent data tip (the one that spawned us)
		/// </summary>
		public DataTipForm ParentDataTipForm
		{
			get
			{
				return parentDataTip;
			}
			set
			{
				parentDataTip = value;
			}
		}

		/// <summary>
		/// Get/Set the parent data tip row (the one that we exist for)
		/// </summary>
		public DataTipRow ParentDataTipRow
		{
			get
			{
				return row;
			}
			set
			{
				row = value;
			}
		}

		internal int FirstVisibleRow
		{
			get
			{
				return DataTipHost.FirstVisibleIndex;
			}
		}

		internal int LastVisibleRow
		{
			get
			{
				// For example, first 3 with 10 visible gives 12. With 0 visible it gives first
				// minus one.
				return this.FirstVisibleRow + this.VisibleRowCount - 1;
			}
		}

		internal int VisibleRowCount
		{
			get
			{
				return DataTipHost.GetVisibleRowCount();
			}
		}

		internal CollectionWithEvents<DataTipRow> Rows
		{
			get
			{
				return DataTipHost.Rows;
			}
		}

		internal bool IsActive
		{
			get
			{
				return this.isActive;
			}
		}

		internal DataTipRow SelectedRow
		{
			get
			{
				return DataTipHost.SelectedItem;
			}
		}


		internal DataTipForm ChildForm
		{
			get
			{
				if (this.SelectedRow == null)
					return null;
				return this.SelectedRow.ChildForm;
			}
		}

		/// <summary>
		/// Determine if the mouse is within the DataTipForm
		/// </summary>
		internal bool ContainsMouse
		{
			get
			{
				// MousePosition is in screen coordinates, which match Bounds for a top-level
				// form.
				return this.Bounds.Contains(Control.MousePosition);
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			lock (this)
			{
				// The Closing event is raised at most once per form.
				if(isClosing)
				{
					e.Cancel = true;
					return;
				}

				isClosing = true;
				if(Closing != null)
					Closing(this, EventArgs.Empty);
			}

			// If the mouse is not over the parent, the parent closes, and its own OnClosing
			// repeats this check for its parent.
			if (this.ParentDataTipForm != null)
			{
				if (!this.ParentDataTipForm.ContainsMouse)
					this.ParentDataTipForm.Close();
			}

			base.OnClosing(e);
		}
		
		private void DataTips_Resize(object sender, EventArgs e)
		{
			CalculateSize();
		}

		private void CalculateSize()
		{
			Rectangle size = DataTipHost.Bounds;
			// Grows the rectangle by one pixel on every side, so a 100x81 host gives a 102x83
			// client area. Moving the host to (1,1) leaves room for the 3D border drawn in
			// OnPaint.
			size.Inflate(1,1);
			this.DataTipHost.Location = new Point(1, 1);
			this.ClientSize = size.Size;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			// Releasing any key restores full opacity. Pressing a key with Ctrl held fades to
			// 0.15.
			SetOpacity(1.0);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if(e.Control)
				SetOpacity(0.15);
		}

		internal void SetOpacity(double value)
		{
			Opacity = value;
			// Recurses through the parent links, so every ancestor takes the same opacity.
			if(ParentDataTipForm != null)
				ParentDataTipForm.SetOpacity(value);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			EnsureFitsOnScreen();
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown (e);
			DataTipHost.RecalculateSize();
			this.CalculateSize();
			this.EnsureFitsOnScreen();
		}

		private void EnsureFitsOnScreen()
		{
			// The deferred call and Screen.FromHandle both need a window handle.
			if(!Created)
				return;

			// Runs after the current resize or show handling has finished, using the final bounds.
			this.BeginInvoke(new MethodInvoker(delegate
			{
				Rectangle workingArea = Screen.FromHandle(this.Handle).WorkingArea;
				if(!workingArea.Contains(Bounds))
				{
					// Clamps each axis separately, and the left and top edges take priority. For
					// example, with a working-area right of 1920, Width 200 and Right 2000, Left
					// becomes 1720.
					if(Left < workingArea.Left)
						Left = workingArea.Left;
					else if(Right > workingArea.Right)
						Left = workingArea.Right - Width;
					if(Top < workingArea.Top)
						Top = workingArea.Top;
					else if(Bottom > workingArea.Bottom)
						Top = workingArea.Bottom - Height;
				}
			}));
		}

		protected override void OnActivated(EventArgs e)
		{
			isActive = true;
			base.OnActivated (e);
			// Repaints the parent so it can redraw now that its child is active.
			if(ParentDataTipForm != null)
				ParentDataTipForm.Invalidate();
		}

		protected override void OnDeactivate(EventArgs e)
		{
			isActive = false;
			base.OnDeactivate (e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			lock (this)
			{
				base.OnPaint(e);
				e.Graphics.FillRectangle(SystemBrushes.Window, this.ClientRectangle);
				ControlPaint.DrawBorder3D(e.Graphics, this.ClientRectangle, Border3DStyle.RaisedOuter);
				// The window background and border are drawn first, then the host repaints on top
				// of them.
				DataTipHost.Refresh();
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			// Mouse moves over the form's own border are passed on to the host.
			DataTipHost.HandleMouseMove(e);
		}

		private void DataTipForm_Load(object sender, EventArgs e)
		{
			DataTipHost.RecalculateSize();
		}

		internal void RefreshForm()
		{
			// When called off the UI thread, the refresh is queued to the form's thread instead.
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new MethodInvoker(this.Refresh));
				return;
			}
			this.Refresh();
		}
	}
}
