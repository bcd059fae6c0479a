/*
 * Shows a scrollable list of name/value rows inside a DataTipForm and draws all of it itself,
 * including two scroll buttons. Adding to Rows gives each row an index and expand/collapse
 * handlers, then queues a size recalculation through BeginInvoke. OnPaint measures both columns
 * and records each visible row's Bounds, and HandleMouseMove uses those bounds to pick the
 * selected row. One hover timer, re-armed on every move, calls MouseRested, which either scrolls
 * one row (repeating every 100 ms over a scroll button) or expands the selected row. Changing the
 * selection collapses all rows, activates the parent form and closes its child forms.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Velrenor.Controls
{
    public class DataTipContainer : Control
    {
        /// <summary>
        /// Width of the left strip for expand/collapse images; layout uses it only when some row
        /// can expand, and a 3-pixel margin otherwise.
        /// </summary>
        private const int STATE_IMAGE_WIDTH = 20;
        /// <summary>
        /// Space kept for a row icon whether or not one is drawn; the name column starts after it.
        /// </summary>
        private const int ICON_WIDTH = 20;
        /// <summary>
        /// Caps the name column before padding; the value column is then capped at 600 minus the
        /// padded name width.
        /// </summary>
        private const int MAX_COLUMN_WIDTH = 300;

        // Fires once the mouse has rested for the time ResetMouseHover asks.
        private Timer hoverTimer;

        private CollectionWithEvents<DataTipRow> rows;

        private ImageList images;

        /// <summary>
        /// Index of the top drawn row; the scroll paths keep it between 0 and Rows.Count -
        /// maxVisibleRows.
        /// </summary>
        private int firstVisibleIndex;
        /// <summary>
        /// Set by RecalculateSize and read by OnPaint, so it stays 0 until the first recalculation.
        /// </summary>
        private int rowHeight;

        /// <summary>
        /// Last position seen by HandleMouseMove; MouseRested tests this stored point against the
        /// scroll buttons, not the live cursor.
        /// </summary>
        private Point mouseLocation;

        /// <summary>
        /// Hosting form cached in OnParentChanged; FindForm() as DataTipForm gives null when the
        /// form is another type.
        /// </summary>
        private DataTipForm parentForm;

        private IContainer components;
        /// <summary>
        /// Drawn through RenderButton and hit-tested only by their Bounds in this class, which
        /// RenderScrollButtons sets during paint.
        /// </summary>
        private ScrollButtonControl btnScrollUp;
        private ScrollButtonControl btnScrollDown;
        /// <summary>
        /// OnPaint takes image 0 for an expanded row and image 1 for a collapsed one.
        /// </summary>
        private ImageList listStateImages;

        public DataTipContainer()
        {
            // All drawing happens in OnPaint; ResizeRedraw makes every Size change from
            // RecalculateSize repaint.
            SetStyle(
                ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer 
                , true);

            InitializeComponent();
            // InitializeComponent must run first because it creates components; the timer then
            // goes away with components in Dispose.
            hoverTimer = new Timer(components);
            hoverTimer.Tick += new EventHandler(hoverTimer_Tick);

            rows = new CollectionWithEvents<DataTipRow>();
            rows.Added += new EventHandler<CollectionItemEventArgs<DataTipRow>>(rows_Added);
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);            
            parentForm = FindForm() as DataTipForm;
        }

        void rows_Added(object sender, CollectionItemEventArgs<DataTipRow> e)
        {
            // Index is taken from Count after the add, so when a fourth row arrives Count is 4 and
            // the row gets Index 3.
            e.Item.Index = rows.Count - 1;
            e.Item.Expand += new EventHandler(Item_Expand);
            e.Item.Collapse += new EventHandler(Item_Collapse);
            
            // A row added while the control is not in a DataTipForm, or while that form closes,
            // keeps its index and handlers but gets no ParentDataTipForm and causes no resize.
            DataTipForm form = FindForm() as DataTipForm;
            if (form != null)
            {
                // don't add any rows if the form is about to close
                if (form.IsClosing) return;
                e.Item.ParentDataTipForm = form;
            }
            else
                return;         
         
            if (!Created) Show();

            // Only rows landing inside or just past the visible window resize the control: with 10
            // visible rows from index 0, rows 0 through 10 do and row 11 does not. The work is
            // deferred to the message loop, which needs a window handle.
            if (e.Item.Index <= maxVisibleRows + firstVisibleIndex)
                BeginInvoke((MethodInvoker)delegate
                {
                     RecalculateSize();

                     Refresh();
                });
        }

        void Item_Collapse(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Keeps at most one row expanded by collapsing every row except the sender.
        /// </summary>
        void Item_Expand(object sender, EventArgs e)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i] != sender)
                    rows[i].Expanded = false;
            }

            Invalidate();
        }

        [RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        [DefaultValue("")]
        public ImageList ImageList {
            get { return images; }
            set { images = value; }
        }

        public CollectionWithEvents<DataTipRow> Rows
        {
            get { return rows; }
        }

        public int FirstVisibleIndex
        {
            get { return firstVisibleIndex; }
        }

        /// <summary>
        /// GetVisibleRowCount reads the property, while the scroll bounds read this field directly.
        /// </summary>
        private int maxVisibleRows = 10;
        public int MaxVisibleRows
        {
            get { return maxVisibleRows; }
            set { maxVisibleRows = value; }
        }

        /// <summary>
        /// -1 means no row is selected.
        /// </summary>
        private int selectedIndex = -1;
        public DataTipRow SelectedItem
        {
            get { 
                if(selectedIndex == -1)
                    return null;

                return rows[selectedIndex];
            }
        }

        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            // Assigning the current value does nothing; any change collapses every row, the newly
            // selected one included, so it expands only after MouseRested sees the mouse rest.
            set
            {
                if (value != selectedIndex)
                {
                    // collapse all rows
                    for (int i = 0; i < rows.Count; i++)
                    {
                        rows[i].Expanded = false;
                    }
                    
                    selectedIndex = value;
                    Invalidate();

                    // activate the parent form so it receives focus
                    if (!parentForm.IsActive)
                        parentForm.Activate();

                    // close any child forms if necessary
                    DataTips.CloseChildForms(FindForm() as DataTipForm);
                }
            }
        }

        /// <summary>
        /// With 25 rows and MaxVisibleRows 10 this returns 10; with 4 rows it returns 4.
        /// </summary>
        internal int GetVisibleRowCount()
        {
            return Math.Min(Rows.Count, MaxVisibleRows);
        }

        /// <summary>
        /// Height is visible rows times rowHeight plus a 1-pixel gap between rows: 10 rows of 18
        /// pixels give 180 + 9 = 189, and 28 more for the two 14-pixel scroll buttons when rows are
        /// hidden.
        /// </summary>
        internal void RecalculateSize()
        {
            if (DesignMode || Globals.InDesignMode())
                return;

            const int ROW_PADDING = 2;

            using (Graphics graphics = CreateGraphics())
            {
                // The row padding is added only when an ImageList is set.
                rowHeight = graphics.MeasureString("XXXXX", Font).ToSize().Height;

                if(images != null)
                    rowHeight = Math.Max(rowHeight, images.ImageSize.Height) + ROW_PADDING;


                int maxNameWidth = CalculateColumnWidths(graphics, 0);
                int maxValueWidth = CalculateColumnWidths(graphics, 1);

                // Example: a 350-pixel name becomes 300 + 6 = 306, so the value limit is 600 - 306
                // = 294 and a 500-pixel value becomes 294 + 6 = 300.
                maxNameWidth = Math.Min(MAX_COLUMN_WIDTH, maxNameWidth) + 6;
                maxValueWidth = Math.Min(600 - maxNameWidth, maxValueWidth) + 6;

                int visibleRows = GetVisibleRowCount();

                int buttonArea = STATE_IMAGE_WIDTH;

                if (!HasExpandableItems)
                    buttonArea = 3;


                int width = buttonArea + ICON_WIDTH + maxNameWidth + maxValueWidth;
                int height = (visibleRows * rowHeight) + visibleRows - 1;

                if (Rows.Count > visibleRows)
                    height += btnScrollUp.Height + btnScrollDown.Height;

                // Setting Size only on change keeps ResizeRedraw from repainting when nothing
                // moved.
                if (Width != width || Height != height)
                    Size = new Size(width, height);
            }
        }

        /// <summary>
        /// Walks every row and is read several times per paint; true as soon as one row has
        /// ShowExpand.
        /// </summary>
        private bool HasExpandableItems
        {
            get
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    if (rows[i].ShowExpand)
                        return true;
                }
                return false;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics graphics = e.Graphics;

            // Widths are measured again on each paint so rows whose text has changed are taken
            // into account.
            int maxNameWidth = CalculateColumnWidths(e.Graphics, 0);
            int maxValueWidth = CalculateColumnWidths(e.Graphics, 1);

            maxNameWidth = Math.Min(MAX_COLUMN_WIDTH, maxNameWidth) + 6;
            maxValueWidth = Math.Min(600 - maxNameWidth, maxValueWidth) + 6;

            int buttonArea = STATE_IMAGE_WIDTH;

            if (!HasExpandableItems)
                buttonArea = 3;

            // make sure the size is up to date
            if (ClientSize.Width < buttonArea + ICON_WIDTH + maxNameWidth + maxValueWidth)
            {
                RecalculateSize();
                return;
            }
            graphics.FillRectangle(SystemBrushes.Window, ClientRectangle);

            // endIndex is a count and end an exclusive index: with firstVisibleIndex 5 and 10
            // visible rows, rows 5 to 14 are drawn.
            int endIndex = GetVisibleRowCount();
            int end = firstVisibleIndex + endIndex;

            int y = 0;

            // Leaves room for the up button plus a 1-pixel gap.
            if (Rows.Count > endIndex)
            {
                y += btnScrollUp.Height + 1;
            }

            // reset the bounds
            for (int i = 0; i < Rows.Count; i++)
            {
                Rows[i].Bounds = Rectangle.Empty;   
            }

            for (int i = firstVisibleIndex; i < end; i++)
            {
                DataTipRow row = Rows[i];

                bool selected = (i == selectedIndex);

                if (selected)
                {
                    // draw the highlight width accounting for the state image
                    int start = HasExpandableItems ? buttonArea : 0;

                    Rectangle rect = new Rectangle(start, y, ClientSize.Width - start, rowHeight);

                    Brush brush = SystemBrushes.Highlight;
                    // The form is not active, so the row gets a gray fill and its text is drawn as
                    // unselected.
                    if (!parentForm.IsActive)
                    {
                        // use gray highlighting instead
                        brush = new SolidBrush(Color.WhiteSmoke);
                        selected = false;
                    }

                    graphics.FillRectangle(brush, rect);
                }

                if (row.ShowExpand)
                {
                    // use the appropriate expanded/collapsed image
                    Image img = listStateImages.Images[row.Expanded ? 0 : 1];
                    // Centers the image in the strip: a 16-pixel image in the 20-pixel strip sits
                    // at x = 2.
                    graphics.DrawImageUnscaled(img,
                        (buttonArea - img.Width) / 2,
                        y + (rowHeight - img.Height) / 2);
                }

                if (images != null && row.ImageIndex >= 0 && row.ImageIndex < images.Images.Count)
                {
                    // The icon sits 2 pixels into the icon space at the row's top edge, with no
                    // vertical centering.
                    graphics.DrawImageUnscaled(images.Images[row.ImageIndex], buttonArea + 2, y);    
                }

                // The name column follows the icon's ICON_WIDTH, and 2 pixels separate the icon from
                // the name column.
                Rectangle rect2 = new Rectangle(buttonArea + ICON_WIDTH + 2, y, maxNameWidth, rowHeight);
                row.RenderColumn(graphics, Font, rect2, selected, 0);

                // Separator 3 pixels inside the name column's right edge, running one pixel past
                // the bottom across the row gap.
                graphics.DrawLine(SystemPens.ControlLight, rect2.Right - 3, rect2.Top,
                    rect2.Right - 3, rect2.Bottom + 1);

                // The value column starts where the name column ends and takes the remaining
                // width.
                rect2.X += maxNameWidth;

                // Right square.
                rect2.Width = ClientSize.Width - rect2.X;
                row.RenderColumn(graphics, Font, rect2, selected, 1);

                // Full-width bounds are what HandleMouseMove hit-tests.
                row.Bounds = new Rectangle(0, y, ClientSize.Width, rowHeight);

                // The extra pixel is the same row gap counted in RecalculateSize.
                y += rowHeight + 1;
            }

            // Drawn after the rows so the buttons lie over them.
            if (Rows.Count > endIndex)
                RenderScrollButtons(e.Graphics);
        }

        private void RenderScrollButtons(Graphics graphics)
        {
            // The up button is enabled only when rows are hidden above.
            btnScrollUp.Enabled = firstVisibleIndex != 0;
            btnScrollUp.Location = ClientRectangle.Location;
            btnScrollUp.Width = ClientSize.Width;

            // Scrolling down is possible only while rows remain below the last visible one. The
            // same bound limits scrolling in MouseRested and OnMouseWheel.
            btnScrollDown.Enabled = firstVisibleIndex < Rows.Count - maxVisibleRows;

            btnScrollDown.Location =
                new Point(ClientRectangle.Left, ClientRectangle.Bottom - btnScrollDown.Height);
            btnScrollDown.Width = ClientSize.Width;

            btnScrollDown.RenderButton(graphics);
            btnScrollUp.RenderButton(graphics);            
        }

        int CalculateColumnWidths(Graphics graphics, int index)
        {
            // A column is at least 30 pixels wide, even with no rows.
            int width = 30;

            for (int i = 0; i < Rows.Count; i++)
            {
                SizeF size = Rows[i].MeasureColumn(graphics, Font, index);

                width = Math.Max(width, (int)size.Width);
            }

            return width;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // make sure the tip appears darker now that the mouse is clicking on it
            parentForm.SetOpacity(1.00);           

            // A click toggles expansion of the selected row.
            if (selectedIndex != -1)
            {
                rows[selectedIndex].Expanded = !rows[selectedIndex].Expanded;
            }
        }

        /// <summary>
        /// Arms one hover: MouseRested runs when the mouse has stayed over the control this long,
        /// as every move re-arms the timer. Each hover has to be armed again by calling this.
        /// </summary>
        void ResetMouseHover(int milliseconds)
        {
            // Before the handle exists nothing is armed.
            if (!Created) return;

            hoverTimer.Stop();
            hoverTimer.Interval = milliseconds;
            hoverTimer.Start();
        }

        void hoverTimer_Tick(object sender, EventArgs e)
        {
            // One-shot: the timer stays stopped until ResetMouseHover arms it again, and
            // MouseRested runs only if the cursor is still inside.
            hoverTimer.Stop();
            if (ClientRectangle.Contains(PointToClient(MousePosition)))
                MouseRested();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            // make sure on mouse hover occurs
            ResetMouseHover(1500);

            // activate the parent form
            FindForm().Activate();
        }


        private void MouseRested()
        {
            // While the form is faded, resting does nothing but wait again; OnMouseClick raises
            // opacity to 1.
            if (FindForm().Opacity < 1)
            {
                ResetMouseHover(1500);
                return;
            }

            Rectangle rect = btnScrollUp.Bounds;

            // Resting over the up button repeats every 100 ms, scrolling one row per tick; at the
            // top it falls through to the expand step.
            if (rect.Contains(mouseLocation))
            {
                ResetMouseHover(100);
                if (firstVisibleIndex > 0)
                {
                    firstVisibleIndex--;
                    Invalidate();
                    return;
                }
            }

            if (btnScrollDown.Bounds.Contains(mouseLocation))
            {
                ResetMouseHover(100);
                if (firstVisibleIndex < Rows.Count - maxVisibleRows)
                {
                    firstVisibleIndex++;
                    Invalidate();
                    return;
                }
            }

            // expand nested rows if we can
            if (SelectedItem != null && SelectedItem.ShowExpand)
                SelectedItem.Expanded = true;
            
            ResetMouseHover(1500);
        }


        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // Each wheel notch moves one row whatever the delta's size: negative scrolls down,
            // positive up, and either clears the selection.
            if (e.Delta < 0)
            {
                if (firstVisibleIndex < Rows.Count - maxVisibleRows)
                {
                    firstVisibleIndex++;
                    Invalidate();
                    SelectedIndex = -1;
                }
            }
            else if (e.Delta > 0)
            {
                if (firstVisibleIndex > 0)
                {
                    firstVisibleIndex--;
                    Invalidate();
                    SelectedIndex = -1;
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            HandleMouseMove(e);
        }

        internal void HandleMouseMove(MouseEventArgs e)
        {
            mouseLocation = e.Location;

            // Handle Scroll hover logic
            if(HandleScrollButtonMouseMove(e))
            {
                ResetMouseHover(100);
                SelectedIndex = -1;
                return;
            }

            // reset the mouse so the form isn't closed by accident
            ResetMouseHover(1500);

            // Bounds are inclusive at both edges, so the 1-pixel gap below a row selects that row;
            // hovering the already selected row changes nothing.
            for (int i = 0; i < Rows.Count; i++)
            {
                Rectangle rect = Rows[i].Bounds;

                if (rect.Top <= e.Location.Y)
                {
                    if (Rows[i].Bounds.Bottom >= e.Location.Y
                        && i != selectedIndex)
                    {
                        SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        private bool HandleScrollButtonMouseMove(MouseEventArgs e)
        {
            // When every row fits no scroll buttons are drawn, so their last bounds are ignored.
            if (Rows.Count <= GetVisibleRowCount())
            {
                return false;
            }

            Rectangle upArea = btnScrollUp.Bounds;

            if (upArea.Contains(e.Location))
            {
                return true;
            }
            
            if (btnScrollDown.Bounds.Contains(e.Location))
            {
                return true;
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // components owns the hover timer and the state image list.
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The 14-pixel button height set here feeds the height added in RecalculateSize and the
        /// row offset in OnPaint.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataTipContainer));
            this.btnScrollUp = new ScrollButtonControl();
            this.btnScrollDown = new ScrollButtonControl();
            this.listStateImages = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // btnScrollUp
            // 
            this.btnScrollUp.Arrow = System.Windows.Forms.ScrollButton.Up;
            this.btnScrollUp.Location = new System.Drawing.Point(0, 0);
            this.btnScrollUp.Name = "btnScrollUp";
            this.btnScrollUp.Size = new System.Drawing.Size(90, 14);
            this.btnScrollUp.TabIndex = 0;
            this.btnScrollUp.TabStop = false;
            // 
            // btnScrollDown
            // 
            this.btnScrollDown.Arrow = System.Windows.Forms.ScrollButton.Down;
            this.btnScrollDown.Location = new System.Drawing.Point(0, 0);
            this.btnScrollDown.Name = "btnScrollDown";
            this.btnScrollDown.Size = new System.Drawing.Size(90, 14);
            this.btnScrollDown.TabIndex = 0;
            this.btnScrollDown.TabStop = false;
            // 
            // listStateImages
            // 
            this.listStateImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("listStateImages.ImageStream")));
            this.listStateImages.TransparentColor = System.Drawing.Color.Transparent;
            this.listStateImages.Images.SetKeyName(0, "");
            this.listStateImages.Images.SetKeyName(1, "");
            this.ResumeLayout(false);

        }
    }
}
