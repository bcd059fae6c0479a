/*
 * Draws column headers side by side from the Columns collection and lets the user resize them with
 * the mouse. Adding a column, or changing a column's text or width, repaints the strip. Hovering
 * over the 4-pixel strip at a header's right edge stores that column in resizeColumn, sets
 * resizing and shows the split cursor. Later mouse moves with capture and the left button held
 * then set that column's width. Double-clicking the same edge strip raises AutoResizeColumn with
 * the column index and leaves the new width to the subscribers.
 */
#pragma warning disable 414
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Velrenor.Controls
{
    // Col Headers
    [DefaultProperty("Columns")]
    public class TreeListColumnHeaders : Control
    {
        // designer support
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            SuspendLayout();
            // do not use system.drawing.systemcolors.control - will cause drawing issues.
            BackColor = SystemColors.Window;
            Name = "TreeListColumnHeaders";
            Size = new System.Drawing.Size(300, 20);
            ResumeLayout(false);
        }
        
        
        // internal data
        private TreeListColumnHeaders.AutoResizeColumnEventHander autoResizeColumnHandler;
        /// <summary>
        /// Created once in the constructor with this control as owner. GetHeaderRect and OnPaint
        /// lay the headers out in its order, each one starting where the widths of the previous
        /// ones end.
        /// </summary>
        private TreeListColumnHeadersCollection columns;
        /// <summary>
        /// Index of the column being dragged, -1 until a hover over an edge strip sets it.
        /// HandleMouseMoveWithCapture indexes columns with it, so it is read only after resizing
        /// has been set together with it.
        /// </summary>
        private int resizeColumn = -1;
        private bool resizing = false;
        public delegate void AutoResizeColumnEventHander(object sender, int Index);

        public event AutoResizeColumnEventHander AutoResizeColumn
        {
            // Synchronized locks on this instance, so concurrent subscribes and unsubscribes
            // cannot lose a handler while Delegate.Combine and Remove replace the field.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { autoResizeColumnHandler = (AutoResizeColumnEventHander) Delegate.Combine(autoResizeColumnHandler, value); }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { autoResizeColumnHandler = (AutoResizeColumnEventHander)Delegate.Remove(autoResizeColumnHandler, value); }
        }
        
        public TreeListColumnHeaders()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.UserMouse | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // designer support
            InitializeComponent();

            // create columns
            columns = new TreeListColumnHeadersCollection(this);

            // subscribe to events
            columns.ColumnAdded += new EventHandler(columns_ColumnAdded);
            // All three handlers just invalidate, so any of these changes repaints the whole
            // strip.
            columns.ColumnTextChanged += new EventHandler(columns_ColumnTextChanged);
            columns.ColumnWidthChanged += new EventHandler(columns_ColumnWidthChanged);
        }

        private void columns_ColumnWidthChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void columns_ColumnTextChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void columns_ColumnAdded(object sender, EventArgs e)
        {
            Invalidate();
        }

        // Behavior
        [Category("Behavior")]
        [Description("The collection of column headers.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor(typeof(System.ComponentModel.Design.CollectionEditor), (typeof(System.Drawing.Design.UITypeEditor)))]
        public TreeListColumnHeadersCollection Columns
        {
            get { return columns; }
        }

        // Other overrides
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            // call the base class
            base.OnDoubleClick(e);
            
            // release any current capture
            Capture = false;            
            TreeListColumnHeader foundColumnHeader = null;
            System.Drawing.Rectangle foundColumnHeaderRect = System.Drawing.Rectangle.Empty;
            // i is declared outside the loop because the break leaves it at the found column's
            // index, which the event below reports.
            int i = 0;

            // find the header that contains the mouse location
            for (i = 0; i < columns.Count; i++)
            {
                System.Drawing.Rectangle headerRect = GetHeaderRect(i);
                if (headerRect.Contains(e.Location))
                {
                    foundColumnHeader = columns[i];
                    foundColumnHeaderRect = headerRect;
                    break;
                }
            }

            if (foundColumnHeader == null) { Cursor = Cursors.Default; return; }  // no column header found        

            // The grip is the rightmost 4 pixels of the found header. With widths 100 and 80, a
            // point at X 178 falls in column 1 (X 100 to 179) and inside its grip (X 176 to 179).
            System.Drawing.Rectangle resizeRect = new System.Drawing.Rectangle(foundColumnHeaderRect.X + foundColumnHeaderRect.Width - 4, foundColumnHeaderRect.Y, 4, foundColumnHeaderRect.Height);
            if (!resizeRect.Contains(e.Location))
            {
                Cursor = Cursors.Default;
                return;
            }

            if (autoResizeColumnHandler != null)
            {
                autoResizeColumnHandler(this, i);
            } 
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // call the base class
            base.OnMouseMove(e);

            // Dragging needs all three: capture taken during the hover, the resizing flag set by
            // that hover, and the left button still down. Otherwise the pointer is treated as
            // hovering, which also releases capture.
            if (Capture && resizing && e.Button == MouseButtons.Left)
            {
                HandleMouseMoveWithCapture(e);
            }
            else
            {
                HandleMouseMoveNoCapture(e);
            }
        }

        /// <summary>
        /// Hit-tests the pointer against each header in turn. Outside every header, or outside the
        /// found header's grip, it restores the default cursor and returns with capture released.
        /// </summary>
        private void HandleMouseMoveNoCapture(MouseEventArgs e)
        {
            // release any current capture
            Capture = false;

            TreeListColumnHeader foundColumnHeader = null;
            System.Drawing.Rectangle foundColumnHeaderRect = System.Drawing.Rectangle.Empty;
            int i = 0;
            // find the header that contains the mouse location
            for (i = 0; i < columns.Count; i++)
            {
                System.Drawing.Rectangle headerRect = GetHeaderRect(i);
                if (headerRect.Contains(e.Location))
                {
                    foundColumnHeader = columns[i];
                    foundColumnHeaderRect = headerRect;
                    break;
                }
            }

            if (foundColumnHeader == null) { Cursor = Cursors.Default; return; }  // no column header found        

            System.Drawing.Rectangle resizeRect = new System.Drawing.Rectangle(foundColumnHeaderRect.X + foundColumnHeaderRect.Width - 4, foundColumnHeaderRect.Y, 4, foundColumnHeaderRect.Height);
            if (!resizeRect.Contains(e.Location))
            {
                Cursor = Cursors.Default;
                return;
            }

            resizing = true;
            resizeColumn = i;
            Cursor = Cursors.VSplit;            
            // Capture is taken only when the event reports exactly one click. Once it is held, the
            // following mouse moves go to HandleMouseMoveWithCapture.
            Capture = (e.Clicks == 1);   
        }

        /// <summary>
        /// The left edge is the sum of the widths of all earlier columns, so widths 100, 80 and 120
        /// put index 2 at X 180. The height is the full control height.
        /// </summary>
        private System.Drawing.Rectangle GetHeaderRect(int index)
        {
            // left position of the header
            int foundColumnHeaderLeft = 0;

            // calculate column headers left position
            for (int i = 0; i < index; i++)
                foundColumnHeaderLeft += columns[i].Width;

            // return rectangle of header
            return new System.Drawing.Rectangle(foundColumnHeaderLeft, 0, columns[index].Width, Height);
        }

        /// <summary>
        /// The new width is the pointer's X minus the column's left edge, with MinimumWidth as the
        /// floor. For a column starting at 100 with a minimum of 20, X 130 gives 30, and X 110 or
        /// anything left of the edge gives 20.
        /// </summary>
        private void HandleMouseMoveWithCapture(MouseEventArgs e)
        {
            // get the column header to be resized
            TreeListColumnHeader columnHeader = columns[resizeColumn];
            System.Drawing.Rectangle columnHeaderRect = GetHeaderRect(resizeColumn);

            // set new width
            columnHeaderRect.Width = Math.Max(columnHeader.MinimumWidth, e.X - columnHeaderRect.X);
            columnHeader.Width = columnHeaderRect.Width;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // call the base class
            base.OnPaint(e);

            // draw the background
            e.Graphics.FillRectangle(new SolidBrush(BackColor), ClientRectangle);
                     
            // iterate through the columns and draw them
            for (int p = 0, i = 0; i < columns.Count && p < Width; i++)
            {
                // p is the running left edge. The loop stops once p reaches the control width, so
                // columns past the visible area are not painted.
                System.Drawing.Rectangle headerRect = new System.Drawing.Rectangle(p, 0, columns[i].Width, Height);
                // Clipping to the client area trims the last visible header at the right edge. A
                // header lying wholly outside, or with zero width, becomes empty and is skipped
                // without advancing p.
                headerRect.Intersect(ClientRectangle);

                if (!headerRect.IsEmpty)
                {
                    columns[i].Paint(e.Graphics, headerRect);
                    p += columns[i].Width;                    
                    e.Graphics.DrawLine(SystemPens.ControlDark, p - 1, 0, p, Height * 2 - 1);                    
                }                
            }

            // bordering bottom
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, Height - 1, Width, Height - 1);            
        }
    }
}
