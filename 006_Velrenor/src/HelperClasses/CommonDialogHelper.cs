using System.Windows.Forms;

namespace Velrenor.HelperClasses
{
    /// <summary>
    /// Shows a common dialog (open, save, folder) modally over its owner.
    /// </summary>
    class CommonDialogHelper
    {
        public DialogResult ShowDialog(CommonDialog dialog, IWin32Window owner)
        {
            return dialog.ShowDialog(owner);
        }
    }
}
