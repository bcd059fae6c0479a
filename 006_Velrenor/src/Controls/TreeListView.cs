/*
 * Builds a multi-column tree from a TreeView that fills the control and a header strip docked
 * above it. The TreeView draws its own lines and icons but hands each node's text to
 * tree_DrawNode, which cuts the row into cells using the running sum of the column widths. Column
 * changes travel from each TreeListColumnHeader to its owning collection, whose events make the
 * tree repaint, so widths set by AutoGrowColumns or anywhere else show at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Velrenor.Controls
{
    /// <summary>
    /// A tree with columns (the Locals window): a strip of column headers over a tree whose
    /// nodes are TreeListViewNodes. A node's text fills the first column and its SubItems the
    /// others, in order.
    /// </summary>
    public class TreeListView : Control
    {
        private TreeListColumnHeaders headers;
        private TreeView tree;

        public TreeListView()
        {
            tree = new TreeView();
            tree.Dock = DockStyle.Fill;
            tree.HideSelection = false;
            // Only the text is owner-drawn. HideSelection off keeps the selected row highlighted
            // after the tree loses focus.
            tree.DrawMode = TreeViewDrawMode.OwnerDrawText;
            tree.DrawNode += new DrawTreeNodeEventHandler(tree_DrawNode);
            headers = new TreeListColumnHeaders();
            headers.Dock = DockStyle.Top;
            headers.Columns.ColumnWidthChanged += new EventHandler(columns_Changed);
            headers.Columns.ColumnAdded += new EventHandler(columns_Changed);
            // The control added last is docked first, so the headers take the top.
            Controls.Add(tree);
            Controls.Add(headers);
        }

        public TreeListColumnHeadersCollection Columns
        {
            get { return headers.Columns; }
        }

        public TreeNodeCollection Nodes
        {
            get { return tree.Nodes; }
        }

        public ImageList ImageList
        {
            get { return tree.ImageList; }
            set { tree.ImageList = value; }
        }

        public string PathSeparator
        {
            get { return tree.PathSeparator; }
            set { tree.PathSeparator = value; }
        }

        public event TreeViewCancelEventHandler BeforeExpand
        {
            add { tree.BeforeExpand += value; }
            remove { tree.BeforeExpand -= value; }
        }

        public event TreeViewEventHandler AfterExpand
        {
            add { tree.AfterExpand += value; }
            remove { tree.AfterExpand -= value; }
        }

        /// <summary>
        /// The node whose FullPath (texts joined by PathSeparator) is path, or null.
        /// </summary>
        public TreeListViewNode FindNode(string path)
        {
            return FindNode(tree.Nodes, path);
        }

        /// <summary>
        /// Searches depth first, each node before its children. The first node whose FullPath
        /// matches ends the search, and if that node is a plain TreeNode the result is null.
        /// </summary>
        private static TreeListViewNode FindNode(TreeNodeCollection nodes, string path)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.FullPath == path)
                    return node as TreeListViewNode;
                TreeListViewNode found = FindNode(node.Nodes, path);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Widens each column to the widest text it shows in the nodes that are open to view.
        /// </summary>
        public void AutoGrowColumns()
        {
            // Each column keeps a running maximum that starts at 0, so columns only ever widen
            // here; a narrower text never shrinks a column.
            int[] widths = new int[Columns.Count];
            GrowWidths(tree.Nodes, widths);
            for (int i = 0; i < widths.Length; i++)
            {
                if (widths[i] > Columns[i].Width)
                    Columns[i].Width = widths[i];
            }
        }

        private void GrowWidths(TreeNodeCollection nodes, int[] widths)
        {
            foreach (TreeNode node in nodes)
            {
                // The first column's width counts from the tree's left edge to the end of the
                // label, so indentation is included. A label at x 38 whose text measures 60 needs
                // 38 + 60 + 8 = 106.
                if (widths.Length > 0)
                    widths[0] = Math.Max(widths[0], node.Bounds.Left + TextWidth(node.Text));
                TreeListViewNode listNode = node as TreeListViewNode;
                // Column i shows SubItems[i - 1], so a node with fewer sub-items adds nothing to
                // the later columns.
                for (int i = 1; listNode != null && i < widths.Length && i <= listNode.SubItems.Count; i++)
                    widths[i] = Math.Max(widths[i], TextWidth(listNode.SubItems[i - 1]));
                // Children of collapsed nodes are not on screen and are not measured.
                if (node.IsExpanded)
                    GrowWidths(node.Nodes, widths);
            }
        }

        private int TextWidth(string text)
        {
            return TextRenderer.MeasureText(text, tree.Font).Width + 8;
        }

        private void columns_Changed(object sender, EventArgs e)
        {
            tree.Invalidate();
        }

        /// <summary>
        /// Draws the node's text from its label to the end of the first column, and each sub-item
        /// in its own column.
        /// </summary>
        private void tree_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // With no columns, or with a node drawn with empty bounds, the TreeView draws the node
            // itself.
            if (Columns.Count == 0 || e.Bounds.IsEmpty)
            {
                e.DrawDefault = true;
                return;
            }
            bool selected = (e.State & TreeNodeStates.Selected) != 0;
            TreeListViewNode node = e.Node as TreeListViewNode;
            TextFormatFlags flags = TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
            int left = 0;
            for (int i = 0; i < Columns.Count; i++)
            {
                int right = left + Columns[i].Width;
                // Column 0 starts at the label, after indentation and icon; the other cells start
                // 2 pixels inside their column, and each cell stops 2 pixels before the column's
                // right edge. With widths 100 and 80 and a label at x 40, the cells run from 40 to
                // 98 and from 102 to 178.
                Rectangle cell = Rectangle.FromLTRB((i == 0) ? e.Bounds.Left : left + 2, e.Bounds.Top, right - 2, e.Bounds.Bottom);
                // Nodes that are not TreeListViewNodes, and columns past the last sub-item, show
                // empty cells.
                string text = (i == 0) ? e.Node.Text : (node != null && i <= node.SubItems.Count) ? node.SubItems[i - 1] : "";
                // A label that starts past the end of the first column gives a cell with no width,
                // and that cell is skipped.
                if (cell.Width > 0)
                {
                    // Selection is highlighted in the first column only.
                    if (selected && i == 0)
                        e.Graphics.FillRectangle(SystemBrushes.Highlight, cell);
                    TextRenderer.DrawText(e.Graphics, text, tree.Font, cell, (selected && i == 0) ? SystemColors.HighlightText : tree.ForeColor, flags);
                }
                left = right;
            }
        }
    }

    /// <summary>
    /// The columns of a TreeListView; each change to a column is announced, so that the headers
    /// and the tree repaint.
    /// </summary>
    public class TreeListColumnHeadersCollection : Collection<TreeListColumnHeader>
    {
        public event EventHandler ColumnAdded;
        public event EventHandler ColumnTextChanged;
        public event EventHandler ColumnWidthChanged;

        /// <param name="owner">The header strip that shows the columns.</param>
        public TreeListColumnHeadersCollection(Control owner)
        {
        }

        public TreeListColumnHeader Add(string text)
        {
            TreeListColumnHeader column = new TreeListColumnHeader();
            column.Text = text;
            Add(column);
            return column;
        }

        protected override void InsertItem(int index, TreeListColumnHeader item)
        {
            base.InsertItem(index, item);
            // Setting Owner lets the column's Text and Width setters report later changes.
            // Add(string) sets the text before the column joins, so only ColumnAdded is raised for
            // it.
            item.Owner = this;
            Raise(ColumnAdded, item);
        }

        internal void OnColumnTextChanged(TreeListColumnHeader column)
        {
            Raise(ColumnTextChanged, column);
        }

        internal void OnColumnWidthChanged(TreeListColumnHeader column)
        {
            Raise(ColumnWidthChanged, column);
        }

        private static void Raise(EventHandler handler, TreeListColumnHeader column)
        {
            // The changed column is passed as the sender.
            if (handler != null)
                handler(column, EventArgs.Empty);
        }
    }

    public class TreeListColumnHeader
    {
        private string text = "";
        private int width = 100;
        private int minimumWidth = 20;
        internal TreeListColumnHeadersCollection Owner;

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                if (Owner != null)
                    Owner.OnColumnTextChanged(this);
            }
        }

        public int Width
        {
            get { return width; }
            set
            {
                // Width is clamped from below: asking for 5 with MinimumWidth 20 stores 20, and
                // the event is raised even when the value stays the same. A later MinimumWidth
                // change does not touch the stored width.
                width = Math.Max(value, minimumWidth);
                if (Owner != null)
                    Owner.OnColumnWidthChanged(this);
            }
        }

        public int MinimumWidth
        {
            get { return minimumWidth; }
            set { minimumWidth = value; }
        }

        /// <summary>
        /// Draws the header as a button face with its text.
        /// </summary>
        internal void Paint(Graphics graphics, Rectangle bounds)
        {
            graphics.FillRectangle(SystemBrushes.Control, bounds);
            // The text is inset 3 pixels on each side and cut with an ellipsis when it is too
            // long.
            TextRenderer.DrawText(graphics, text, SystemFonts.DefaultFont, Rectangle.Inflate(bounds, -3, 0), SystemColors.ControlText,
                TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }
}
