/*
 * A TreeView that cuts flicker: the constructor turns on double buffering and full repaint on
 * resize, and WndProc drops background-erase messages. LockUpdate and UnlockUpdate nest through a
 * shared counter, so only the outermost pair calls BeginUpdate and EndUpdate. While the counter is
 * above zero, WndProc also drops scroll and paint messages by zeroing their Msg, so every lock
 * must be matched by an unlock. The user32 imports and the RECT and PAINTSTRUCT structs are
 * declared alongside for native painting.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;

namespace Velrenor.Controls
{
    internal class KplTreeView : TreeView
    {
        [DllImport("User32.dll")]
        public static extern int GetUpdateRect(IntPtr hwnd, ref RECT rect, bool erase);


        [DllImport("User32.dll", SetLastError = true)]
        public static extern bool GetWindowRect(IntPtr handle, ref RECT rect);

        /// <summary>
        /// Nesting depth of LockUpdate calls; zero means painting and scrolling run normally.
        /// </summary>
        int updateLockCount;

        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }


        [DllImport("User32.dll")]
        public static extern IntPtr BeginPaint(IntPtr hWnd, ref PAINTSTRUCT paintStruct);

        [DllImport("User32.dll")]
        public static extern bool EndPaint(
            IntPtr hWnd,
            ref PAINTSTRUCT paintStruct);

        public struct PAINTSTRUCT
        {
            public IntPtr hdc;
            public int fErase;
            public RECT rcPaint;
            public int fRestore;
            public int fIncUpdate;
            public int Reserved1;
            public int Reserved2;
            public int Reserved3;
            public int Reserved4;
            public int Reserved5;
            public int Reserved6;
            public int Reserved7;
            public int Reserved8;
        }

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
            // Two nested LockUpdate calls raise the count to 2 but call BeginUpdate only once.
            if (updateLockCount == 0)
            {
                BeginUpdate();
            }
            updateLockCount++;
        }

        public void UnlockUpdate()
        {
            // Only the call that brings the count back to 0 releases the tree, so inner unlocks
            // leave it frozen.
            updateLockCount--;
            if (updateLockCount == 0)
            {
                EndUpdate();
                // A paint dropped while locked leaves its region invalid; this paints it now.
                Update();
            }
        }

        protected override void WndProc(ref Message message)
        {
            switch (message.Msg)
            {
                case 0x0014: // WM_ERASEBKGND
                    // Setting Msg to 0 makes the message a no-op instead of passing it on, so the
                    // background is drawn with the rest of the paint.
                    message.Msg = 0;
                    break;

                case 0x0115: // WM_VSCROLL
                case 0x0114: // WM_HSCROLL
                    if (updateLockCount > 0)
                    {
                        message.Msg = 0;
                    }
                    else
                    {
                        // Invalidating the whole client area and its children makes the tree
                        // repaint fully after the scroll rather than only the exposed strip.
                        this.Invalidate(ClientRectangle, true);
                        base.WndProc(ref message);
                    }
                    break;

                case 0x000f: // WM_PAINT
                    if (updateLockCount > 0)
                    {
                        message.Msg = 0;
                    }
                    else
                    {
                        // The double-buffer styles draw the tree off screen and copy it in one
                        // step, as the user32 painting into a screen-sized bitmap did (user32 is
                        // absent under Mono).
                        base.WndProc(ref message);
                    }
                    break;

                default: base.WndProc(ref message); break;
            }
        }
    }

}
