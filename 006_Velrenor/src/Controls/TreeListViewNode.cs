/*
 * Tree node that keeps a list of extra strings beside its text and can append children of its own
 * type.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Velrenor.Controls
{
	public class TreeListViewNode : TreeNode
	{
		private List<string> subItems;

		public TreeListViewNode()
		{
			subItems = new List<string>();
		}
		public TreeListViewNode(string Text) : base(Text)
		{
			subItems = new List<string>();
		}

		public List<string> SubItems
		{
			get { return subItems; }
		}
        /// <summary>
        /// Returns the appended child so the caller can fill its SubItems.
        /// </summary>
        public TreeListViewNode AddNode(string text)
        {
            TreeListViewNode treeText = new TreeListViewNode(text);

            Nodes.Add(treeText);

            return treeText;
        }
    }
}
