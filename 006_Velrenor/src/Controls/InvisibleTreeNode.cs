/*
 * Tree node type adding no fields, members or behaviour beyond TreeNode.
 */
using System.Windows.Forms;

namespace Velrenor.Controls
{
    internal class InvisibleTreeNode : TreeNode
    {
        public InvisibleTreeNode()
        {

        }
    }
}
