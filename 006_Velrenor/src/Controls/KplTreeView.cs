using System;
using System.Windows.Forms;

namespace Velrenor.Controls
{
    /// <summary>
    /// A double-buffered TreeView whose updates can be locked in nested pairs. The old user32
    /// painting path (GetUpdateRect, BeginPaint, WM_PRINTCLIENT into an off-screen bitmap) is gone:
    /// under Mono it throws in the message loop, and the double-buffer styles do the same job.
    /// </summary>
    internal class KplTreeView : TreeView
    {
        int updateLockCount;

        public KplTreeView()
        {
            ControlStyles controlStyles =
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer;
            SetStyle(controlStyles, true);
        }

        public void LockUpdate()
        {
            // Lock calls nest. BeginUpdate only runs for the outermost lock and EndUpdate only for
            // the matching last unlock, so every LockUpdate needs exactly one UnlockUpdate.
            if (updateLockCount == 0)
            {
                BeginUpdate();
            }
            updateLockCount++;
        }

        public void UnlockUpdate()
        {
            updateLockCount--;
            if (updateLockCount == 0)
            {
                EndUpdate();
            }
        }
    }

}
