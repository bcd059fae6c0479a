/*
 * A scrollable panel that arranges its child controls in a flow, leaving the spacing values
 * between them. OnLayout places the children in rows that wrap at the panel width, or in columns
 * that wrap at the panel height when Alignment is Left. It then sets AutoScrollMinSize so the
 * scrollbars cover the whole flow. Adding or removing a child, or changing Alignment or
 * KeepInColumns, triggers a new layout. The spacing values also set AutoScrollMargin.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Elrora.Windows.Forms;
using System.Security.Permissions;

namespace Elrora.Windows.Forms {
    /// <summary>
    /// Provides a flow layout Panel.
    /// </summary>
	public class FlowPanel : Panel, IThemedControl {
		private const int WM_HSCROLL = 0x0114;
		private const int WM_VSCROLL = 0x0115;

		private ListViewAlignment _alignment = ListViewAlignment.Default;
		private Rectangle _displayRectangle = Rectangle.Empty;
		private Point _nextAvailable = Point.Empty;
		private int _verticalSpacing = 10;
		private int _horizontalSpacing = 10;
		private bool _keepInColumns = true;
		
		/// <summary>
		/// This value is stored for IThemedControl through the explicit interface property at the
		/// end of the class. Nothing in this class reads it.
		/// </summary>
		int _themeGeneration = 0;

		/// <summary>
		/// Initializes a new instance of the <see cref="FlowPanel"></see> class.
		/// </summary>
		public FlowPanel() {
			this.AutoScroll = true;
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			// Full-drag scrolling moves the contents while the scroll thumb is being dragged, not
			// only when it is released.
			SetScrollState(ScrollStateFullDrag, true);
			this.AutoScrollMargin = new Size(this.HorizontalSpacing, this.VerticalSpacing);
		}

		/// <summary>
		/// Gets/Sets the layout alignment of the child controls.
		/// </summary>
		[Category("Layout"), DefaultValue(ListViewAlignment.Default),
		Description("Layout alignment of the child controls.")]
		public ListViewAlignment Alignment {
			get { return _alignment; }
			set {
				if (_alignment != value) {
					_alignment = value;
					this.PerformLayout();
				}
			}
		}

		/// <summary>
		/// Gets/Sets the minimum space between child controls. 
		/// </summary>
		[
		Category("Layout"),
		DefaultValue(10),
		Description("Minimum space between child controls."),
		RefreshProperties(RefreshProperties.Repaint)]
		public int VerticalSpacing {
			get { return _verticalSpacing; }
			set {
				if (_verticalSpacing != value) {
					_verticalSpacing = value;
					this.AutoScrollMargin = new Size(this.AutoScrollMargin.Width, value);
				}
			}
		}

		/// <summary>
		/// Gets/Sets the minimum space between child controls. 
		/// </summary>
		[Category("Layout"), DefaultValue(10), RefreshProperties(RefreshProperties.Repaint),
		Description("Minimum space between child controls.")]
		public int HorizontalSpacing {
			get { return _horizontalSpacing; }
			set {
				if (_horizontalSpacing != value) {
					_horizontalSpacing = value;
					this.AutoScrollMargin = new Size(value, this.AutoScrollMargin.Height);
				}
			}
		}

		/// <summary>
		/// Gets/Sets if the layout should attempt to keep controls aligned to columns (or rows when Alignment=Left).
		/// </summary>
		[Category("Layout"), DefaultValue(true), 
		Description("Indicates if the layout should attempt to keep controls aligned to columns (or rows when Alignment=Left).")]
		public bool KeepInColumns {
			get { return _keepInColumns; }
			set { 
				if (_keepInColumns != value) {
					_keepInColumns = value; 
					this.PerformLayout(); 
				}
			}
		}

		/// <summary>
		/// Gets/Sets if auto scrolling is enabled.
		/// </summary>
		[DefaultValue(true)]
		public override bool AutoScroll {
			get { return base.AutoScroll; }
			set { base.AutoScroll = value; }
		}

		/// <summary>
		/// Gets the child control that has current input focus.
		/// </summary>
		public Control GetSelectedControl() {
			if (!this.HasChildren) {
				return null;
			}
			for (int i = 0; i < Controls.Count; i++) {
				if (Controls[i].ContainsFocus) {
					return Controls[i];
				}
			}
			return null;
		}

		protected override void WndProc(ref Message m) {
			if (m.Msg == WM_HSCROLL || m.Msg == WM_VSCROLL) {
				// Full drag is set again on every horizontal or vertical scroll message, before
				// the base class handles it.
				SetScrollState(ScrollStateFullDrag, true);
			}
			base.WndProc(ref m);
		}

		protected override void OnLayout(LayoutEventArgs levent) {
			base.OnLayout (levent);
			// AutoScrollPosition is zero or negative once scrolled, so the children are placed in
			// scrolled client coordinates.
			int x = _horizontalSpacing + this.AutoScrollPosition.X;
			int y = _verticalSpacing + this.AutoScrollPosition.Y;
			int col = 0;
			int currentRowHeight = y;
			int row = 0;
			int currentColumnWidth = x;
			int maxRowWidth = 0;
			int maxColumnHeight = 0;
			if (_alignment != ListViewAlignment.Left) {
				// Children are placed from the last index to the first. In each row, the x
				// position moves right by width plus spacing, and the row height is the tallest
				// child so far.
				for (int i = this.Controls.Count - 1; i >= 0; i--) {
					Control child = this.Controls[i];

					// Take a width of 200, spacing of 10 and children 80 wide. They are placed at
					// x=10, then x=100, and the third wraps because 190+80>200. The col>0 test
					// places a child wider than the panel alone on its row instead of wrapping it
					// again.
					if (x + child.Width > this.Width && col > 0) {
						y = currentRowHeight + _verticalSpacing;
						x = _horizontalSpacing + this.AutoScrollPosition.X;
						col = 0;
					}
					if (child.Left != x || child.Top != y) {
						child.SetBounds(x, y, -1, -1, BoundsSpecified.Location);
					}
					x += child.Width + _horizontalSpacing;
					if (x > maxRowWidth) {
						maxRowWidth = x;
					}
					if (y + child.Height > currentRowHeight) {
						currentRowHeight = y + child.Height;
					}
					col++;
				}
				maxColumnHeight = currentRowHeight + _verticalSpacing;
			}
			else {
				for (int i = this.Controls.Count - 1; i >= 0; i--) {
					Control child = this.Controls[i];
					
					// This mirrors the row case: children stack downward and wrap to a new column
					// when the panel height would be exceeded. The next column begins past the
					// widest child so far.
					if (y + child.Height > this.Height && row > 0) {
						x = currentColumnWidth + _horizontalSpacing;
						y = _verticalSpacing + this.AutoScrollPosition.Y;
						row = 0;
					}
					if (child.Left != x || child.Top != y) {
						child.SetBounds(x, y, -1, -1, BoundsSpecified.Location);
					}
					if (y + child.Height > maxColumnHeight) {
						maxColumnHeight = y + child.Height;
					}
					y += child.Height + _verticalSpacing;
					if (x + child.Width > currentColumnWidth) {
						currentColumnWidth = x + child.Width;
					}
					row++;
				}
				maxRowWidth = currentColumnWidth + _horizontalSpacing;
			}
			// Subtracting the scroll offset turns the extents back into unscrolled content size.
			// Both extents already include the trailing spacing.
			this.AutoScrollMinSize = new Size(maxRowWidth - this.AutoScrollPosition.X, maxColumnHeight - this.AutoScrollPosition.Y);
		}

		protected override void OnControlAdded(ControlEventArgs e) {
			// Docking is cleared so that docking layout does not override the positions that
			// OnLayout assigns.
			e.Control.Dock = DockStyle.None;
			base.OnControlAdded(e);
			this.PerformLayout();
		}

		protected override void OnControlRemoved(ControlEventArgs e) {
			base.OnControlRemoved(e);
			this.PerformLayout();
		}

		protected override void OnSizeChanged(EventArgs e) {
			// Layout is suspended around the base handler so that ResumeLayout runs any pending
			// layout once, after the size change.
			this.SuspendLayout();
			base.OnSizeChanged (e);
			this.ResumeLayout();
			_displayRectangle = Rectangle.Empty;
		}

		int IThemedControl.ThemeGeneration {
			get { return _themeGeneration; }
			set { _themeGeneration = value; }
		}
	}
}
