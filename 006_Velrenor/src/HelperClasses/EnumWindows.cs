using System;
using System.Runtime.InteropServices;

namespace Velrenor.HelperClasses
{
	/// <summary>
	/// Collects window handles through user32 EnumWindows or EnumChildWindows. Each GetWindows call
	/// replaces Items with a fresh collection.
	/// </summary>
	internal class EnumWindows
	{
        #region Private classes
        private class UnManagedMethods {
            [DllImport("user32")]
            internal static extern int EnumWindows(EnumWindowsProc lpEnumFunc, int lParam);

            [DllImport("user32")]
            internal static extern int EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, int lParam);
        }
        private EnumWindowsCollection items;
        #endregion

        #region Public Methods
        ///<Summary>Enumerates the top-level windows.</Summary>
        internal void GetWindows() {
            items =new EnumWindowsCollection();
            // The delegate only needs to live for this call, because the enumeration finishes
            // before EnumWindows returns.
            UnManagedMethods.EnumWindows(new EnumWindowsProc(WindowEnum), 0);
        }

        internal void GetWindows(IntPtr hWndParent)
        {
            items = new EnumWindowsCollection();
            UnManagedMethods.EnumChildWindows(hWndParent, new EnumWindowsProc(WindowEnum), 0);
        }

        /// <Summary>EnumWindow Callback - This is the callback function for Enumwindows.</Summary>
        /// <returns>Returns a int:1 to keep enumerating or a int:0 to stop the enumeration.</returns>
        /// <param name="hWnd">The pointer to the window handle that should be enumerated.</param>
        /// <param name="lParam">The ignored - not needed for the callback used in this enumeration mitigation.</param>
        private int WindowEnum(IntPtr hWnd, int lParam) {
            // Returning 0 stops the enumeration. The base OnWindowEnum always returns true, so
            // every window is collected unless an override stops early.
            if(OnWindowEnum(hWnd)) {
                return 1;
            }
            else {
                return 0;
            }
        }
        #endregion

        #region Protected Methods
        private delegate int EnumWindowsProc(System.IntPtr hwnd,int lParam);

        protected virtual bool OnWindowEnum(IntPtr hWnd) {
            items.Add(hWnd);
            return true;
        }

        /// <summary>
        /// Null until GetWindows has been called.
        /// </summary>
        internal EnumWindowsCollection Items {
            get {return items;}
        }
        #endregion


	}
}
