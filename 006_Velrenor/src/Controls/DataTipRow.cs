/*
 * A DataTipRow holds one row of string cells for a DataTipForm, measures and draws each cell with
 * carriage returns, line feeds and tabs shown as escapes, and can own a nested child DataTipForm.
 * Setting Expanded to true raises Expand only when the expand button is shown; every other change
 * raises Collapse and closes the child. Assigning ChildForm closes any previous child, links the
 * new one to this row and its parent form, and shows it just below the row on the parent's UI
 * thread. Rows sort by comparing their cells left to right.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Velrenor.Controls
{
    public class DataTipRow: IComparable<DataTipRow>
    {
        #region Private Fields
        private int m_imageIndex;
        private int m_index;
        private bool m_showExpandButton;
        private List<string> m_data;
        private object m_tag;
        private Rectangle m_bounds;
        private bool m_expanded;
        private DataTipForm m_childForm;
        private DataTipForm m_parentForm;
        #endregion

        #region Events
        public event EventHandler Expand;
        public event EventHandler Collapse;

        private void OnExpand()
        {
            // While the parent form is closing, no event is raised, and OnCollapse then leaves any
            // child form open.
            if (m_parentForm.IsClosing)
                return;
            if (Expand != null)
                Expand(this, EventArgs.Empty);
        }

        private void OnCollapse()
        {
            if (m_parentForm.IsClosing)
                return;
            if (Collapse != null)
                Collapse(this, EventArgs.Empty);
            if (m_childForm != null)
            {
                // The field is cleared before Close, so code that runs during the close never sees
                // a form that is being torn down.
                Form childForm = m_childForm;
                m_childForm = null;
                childForm.Close();
            }
        }
        #endregion

        #region Constructor
        public DataTipRow(int ImageIndex, bool ShowExpand, params string[] Data)
        {
            m_imageIndex = ImageIndex;
            m_showExpandButton = ShowExpand;
            m_data = new List<string>(Data);
        }
        #endregion

        #region Public Properties
        public int Index
        {
            get { return m_index; }
            set { m_index = value; }
        }
        public DataTipForm ChildForm
        {
            get { return m_childForm; }
            set { InternalSetChildForm(value); }
        }
        internal DataTipForm ParentDataTipForm
        {
            get { return m_parentForm; }
            set { m_parentForm = value; }
        }
        internal Rectangle Bounds
        {
            get { return m_bounds; }
            set { m_bounds = value; }
        }
        public Rectangle ScreenBounds
        {
            get { return m_parentForm.RectangleToScreen(m_bounds); }
        }
        public int ImageIndex
        {
            get { return m_imageIndex; }
        }
        public bool ShowExpand
        {
            get { return m_showExpandButton; }
            set
            {
                m_showExpandButton = value;
                if (m_parentForm != null && m_parentForm.Created)
                    m_parentForm.BeginInvoke(new MethodInvoker(m_parentForm.Invalidate));
            }
        }
        public bool Expanded
        {
            get { return m_expanded; }
            set
            {
                if (value != m_expanded)
                {
                    // The flag changes before any event is raised, so when childForm_Closing sets
                    // Expanded to false again it sees no change and does not recurse.
                    m_expanded = value;
                    // With ShowExpand false, setting Expanded to true takes the collapse path:
                    // Collapse is raised while Expanded still reads true.
                    if (value && m_showExpandButton)
                        OnExpand();
                    else
                        OnCollapse();
                }
            }
        }
        public string[] Data
        {
            // ToArray returns a new array, so editing it leaves the row unchanged; use SetValue
            // instead.
            get { return m_data.ToArray(); }
        }
        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }
        #endregion

        #region Public Methods
        public void SetValue(int column, string value)
        {
            // The column must be an index into the cells given to the constructor. A change
            // redraws only when the row is on screen: with rows 5 to 12 visible, a change to row 3
            // redraws nothing.
            bool changed = m_data[column] != value;
            m_data[column] = value;
            if(changed && m_parentForm != null && m_parentForm.Visible && m_index >= m_parentForm.FirstVisibleRow && m_index <= m_parentForm.LastVisibleRow)
                m_parentForm.RefreshForm();
        }
        #endregion

        #region Private Methods
        private void InternalSetChildForm(DataTipForm value)
        {
            if (m_childForm != null)
            {
                Form childForm = m_childForm;
                m_childForm = null;
                childForm.Close();
            }
            m_childForm = value;
            if (m_childForm != null)
            {
                m_childForm.ParentDataTipForm = this.ParentDataTipForm;
                m_childForm.ParentDataTipRow = this;
                m_childForm.Closing += new EventHandler(childForm_Closing);
                // Showing the child is queued with BeginInvoke, so it runs later on the parent's
                // thread. If the parent has not been created or is closing, the child is linked
                // but never shown.
                if (m_parentForm.Created && !m_parentForm.IsClosing)
                    m_parentForm.BeginInvoke(new MethodInvoker(
                        delegate
                        {
                            Point location = ScreenBounds.Location;
                            // For a row at screen (100, 200) with height 16, the child opens at
                            // (120, 216): indented and just below the row.
                            location.Offset(20, m_bounds.Height);
                            m_childForm.Location = location;
                            m_childForm.Show();
                        }));
            }
        }
        private void childForm_Closing(object sender, EventArgs e)
        {
            m_childForm = null;
            // The child closed itself, so the row collapses; m_childForm is already null, so
            // OnCollapse does not try to close it again.
            Expanded = false;
        }
        #endregion

        #region Internal Methods
        internal SizeF MeasureColumn(Graphics graphics, Font font, int index)
        {
            if (index >= m_data.Count)
                return SizeF.Empty;
            else
            {
                string text = m_data[index];

                // Cells are escaped here the same way as in RenderColumn, so measured widths match
                // the drawn text.
                text = text.Replace("\r", "\\r");
                text = text.Replace("\n", "\\n");
                text = text.Replace("\t", "\\t");
                return graphics.MeasureString(text, font);
            }
        }
        internal void RenderColumn(Graphics graphics,
                    Font font,
                    Rectangle bounds,
                    bool selected,
                    int index)
        {
            if (index >= m_data.Count)
                return;

            string text = m_data[index];

            text = text.Replace("\r", "\\r");
            text = text.Replace("\n", "\\n");
            text = text.Replace("\t", "\\t");
            text = TruncatedString(text, graphics, font, bounds);
            // The clip keeps text within the cell even when the shortest prefix is still too wide.
            graphics.SetClip(bounds);
            Brush textBrush = SystemBrushes.WindowText;
            if(selected)
            {
                textBrush = SystemBrushes.HighlightText;
            }
            SizeF textSize = graphics.MeasureString(text, font);
            // The text is centred vertically: bounds height 20 and text height 14 give an offset
            // of 3.
            graphics.DrawString(
                text,
                font,
                textBrush,
                bounds.X,
                bounds.Y + (((float)bounds.Height - textSize.Height) / 2));
            graphics.ResetClip();
        }

        private string TruncatedString(string text, Graphics graphics, Font font, Rectangle bounds)
        {
            // One character at a time is dropped from the end until the measured width is strictly
            // below the cell width. If even one character does not fit, the full text is returned.
            for (string test = text; test.Length >= 1; test = test.Substring(0, test.Length - 1))
            {
                SizeF size = graphics.MeasureString(test, font);
                if ((int)size.Width < bounds.Width)
                    return test;
            }
            return text;
        }
        #endregion

        public int CompareTo(DataTipRow other)
        {
            // Only the columns both rows share are compared, so rows that differ only in extra
            // columns compare as equal.
            for (int x = 0; x < m_data.Count && x < other.m_data.Count; x++)
            {
                int result = m_data[x].CompareTo(other.m_data[x]);
                if (result != 0)
                    return result;
            }
            return 0;
        }
        
    }
}
