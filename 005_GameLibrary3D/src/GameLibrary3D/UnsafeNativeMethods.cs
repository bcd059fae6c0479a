namespace GameLibrary3D
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    internal class UnsafeNativeMethods
    {
        /// <summary>
        /// This value is the Win32 WM_CHAR message, despite the name.
        /// </summary>
        public static int WM_KEYPRESS = 0x0102;

        /// <summary>
        /// The layout must match the Win32 PAINTSTRUCT exactly. The eight reserved ints pad out the
        /// rgbReserved[32] byte array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PAINTSTRUCT
        {
            public IntPtr hdc;
            public Int32 fErase;
            public RECT rcPaint;
            public Int32 fRestore;
            public Int32 fIncUpdate;
            public Int32 Reserved1;
            public Int32 Reserved2;
            public Int32 Reserved3;
            public Int32 Reserved4;
            public Int32 Reserved5;
            public Int32 Reserved6;
            public Int32 Reserved7;
            public Int32 Reserved8;
        }

        /// <summary>
        /// The field order left, top, right, bottom must match the Win32 RECT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;   //x1 
            public int top;	   //y1
            public int right;  //x2
            public int bottom; //y2
        }

        [DllImport( "user32.dll" )]
        public static extern bool GetInputState();

        [DllImport( "user32.dll", SetLastError = false )]
        public static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Retrieves the text of the specified window's title bar (if it has one).
        /// If the specified window is a control, the text of the control is retrieved.
        /// However, GetWindowText cannot retrieve the text of a control in another application.
        /// </summary>
        /// <param name="hwnd">Handle to the window or control containing the text.</param>
        /// <param name="lpString">Pointer to the buffer that will receive the text</param>
        /// <param name="bufferSize">The maximum number of characters to copy to the buffer, 
        /// including the NULL character.</param>
        /// <returns>If the function succeeds, the return value is the length, in characters, 
        /// of the copied string, not including the terminating null character. If the window has no 
        /// title bar or text, if the title bar is empty, or if the window or control handle is invalid,
        /// the return value is zero.</returns>
        [DllImport("user32")]
        public static extern int GetWindowText(int hwnd, StringBuilder lpString, uint bufferSize);

        [DllImport("user32.dll")]
        public static extern int EnumWindows(EnumWindowsCallback callback, int lParam);

        /// <summary>
        /// Returning false from the callback stops the enumeration.
        /// </summary>
        public delegate bool EnumWindowsCallback(int hwnd, int lParam);

        [DllImport("User32.dll")]
        public extern static int EnumChildWindows(int hWndParent,
            EnumWindowsCallback callback, int lParam);

        [DllImport("User32.dll")]
        public extern static int RealGetWindowClass(int hWnd,
            StringBuilder pszType, uint bufferSize);

        /// <summary>
        /// lParam is marshalled as an ANSI string pointer, so this overload only suits messages
        /// whose lParam is a narrow string.
        /// </summary>
        [DllImport("User32.dll")]
        public extern static int SendMessage(int hwnd, int uMsg,
            int wParam, [MarshalAs(UnmanagedType.LPStr)] string lParam);

        [DllImport("user32.dll")]
        public extern static int GetWindowThreadProcessId(int hWnd, ref int lpdwProcessId);

        [DllImport("user32.dll")]
        public extern static int FindWindow(string lpClassName, string WindowName);

        [DllImport("user32.dll")]
        public extern static int FindWindowEx(int hWnd, int hWnd2, string lpsz, string lpsz2);

        [DllImport("user32.dll")]
        public extern static int SetWindowText(int hWnd, string lpsz);

        [DllImport("user32.dll")]
        public extern static IntPtr GetForegroundWindow();

        public static IntPtr ActiveWindow
        {
            get
            {
                return GetForegroundWindow();
            }
        }

        [DllImport("user32.dll")]
        public extern static IntPtr GetWindowDC(IntPtr hwnd);

        [DllImport("user32.dll")]
        public extern static IntPtr GetDC(IntPtr hwnd);

        [DllImport("user32.dll")]
        public extern static int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("User32.dll")]
        public static extern int GetUpdateRect(IntPtr hwnd, ref RECT rect, bool erase);

        [DllImport("User32.dll", SetLastError = true)]
        public static extern bool GetWindowRect(
            IntPtr handle, ref RECT rect);

        [DllImport("User32.dll")]
        public static extern IntPtr BeginPaint(IntPtr hWnd, ref PAINTSTRUCT paintStruct);

        [DllImport("User32.dll")]
        public static extern bool EndPaint(IntPtr hWnd, ref PAINTSTRUCT paintStruct);

        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll", ExactSpelling = true)]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hObject, int width, int height);

        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern int SetPixel(IntPtr hdc, int X, int Y, int Color);

        /// <summary>
        ///     The enumPixelPatterns enumeration defines the raster operation codes supported by the StretchBlt and BitBlt functions.
        /// </summary>
        public enum TernaryRasterOperations
        {
            //[ ]=[ ]OP[ ]pattern

            /// <summary> Dest = Source </summary>
            SRCCOPY = 0x00CC0020,

            /// <summary> Dest = Source OR Dest </summary>
            SRCPAINT = 0x00EE0086,

            /// <summary> Dest = Source AND Dest</summary>
            SRCAND = 0x008800C6,

            /// <summary> Dest = Source XOR Dest</summary>
            SRCINVERT = 0x00660046,

            /// <summary> Dest = Source AND (!Dest)</summary>
            SRCERASE = 0x00440328,

            /// <summary> Dest  = (!Source)</summary>
            NOTSRCCOPY = 0x00330008,

            /// <summary> Dest  = (!Source) AND (!Dest)</summary>
            NOTSRCERASE = 0x001100A6,

            /// <summary> Dest  = Source AND pattern</summary>
            MERGECOPY = 0x00C000CA,

            /// <summary> Dest = (NOT source) OR dest </summary>
            MERGEPAINT = 0x00BB0226,

            /// <summary> Dest = Pattern</summary>
            PATCOPY = 0x00F00021,

            /// <summary> Dest = Pattern OR (!Source) OR Dest</summary>
            PATPAINT = 0x00FB0A09,

            /// <summary> Dest = Pattern XOR Dest</summary>
            PATINVERT = 0x005A0049,

            /// <summary> Dest  = (!Dest)</summary>
            DSTINVERT = 0x00550009,

            /// <summary> Dest  = BLACK</summary>
            BLACKNESS = 0x00000042,

            /// <summary> Dest  = WHITE</summary>
            WHITENESS = 0x00FF0062,
        }

        /// <summary>
        ///     The BitBlt function performs a bit-block transfer of the color data corresponding to a rectangle of 
        ///     pixels from the specified source device context into a destination device context.
        /// </summary>
        /// <param name="hDestDC">Handle to the destination device context.</param>
        /// <param name="nXDest">Specifies the x-coordinate, in logical units, of the upper-left corner of the destination rectangle.</param>
        /// <param name="nYDest">Specifies the y-coordinate, in logical units, of the upper-left corner of the destination rectangle.</param>
        /// <param name="nWidth">Specifies the width, in logical units, of the source and destination rectangles.</param>
        /// <param name="nHeight">Specifies the height, in logical units, of the source and the destination rectangles.</param>
        /// <param name="hSourceDC">Handle to the source device context.</param>
        /// <param name="nXSrc">Specifies the x-coordinate, in logical units, of the upper-left corner of the source rectangle.</param>
        /// <param name="nYSrc">Specifies the y-coordinate, in logical units, of the upper-left corner of the source rectangle.</param>
        /// <param name="dwRop">Specifies a raster-operation code. </param>
        /// <returns>True if the operation succeeded, false otherwise. To get extended error information, call GetLastError. </returns>
        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern bool BitBlt(
            IntPtr hDestDC,
            int nXDest,
            int nYDest,
            int nWidth,
            int nHeight,
            IntPtr hSourceDC,
            int nXSrc,
            int nYSrc,
            TernaryRasterOperations dwRop);

        [DllImport("gdi32.dll")]
        public static extern bool StretchBlt(
            IntPtr hdcDest,
            int nXOriginDest,
            int nYOriginDest,
            int nWidthDest,
            int nHeightDest,
            IntPtr hdcSrc,
            int nXOriginSrc,
            int nYOriginSrc,
            int nWidthSrc,
            int nHeightSrc,
            TernaryRasterOperations dwRop
            );

        /// <summary>
        /// GetInputState reports pending mouse or keyboard input. Pumping only when it is true
        /// avoids the cost of Application.DoEvents on idle frames. The return value tells the
        /// caller whether the message pump ran.
        /// </summary>
        public static bool DoEvents()
        {
            // To avoid unnecessary message revocation,
            // make sure there's input on queue
            if ( GetInputState() )
            {
                System.Windows.Forms.Application.DoEvents();
                return true;
            }
            else
                return false;
        }

        public static int ProcessID
        {
            get
            {
                return System.Diagnostics.Process.GetCurrentProcess().Id;
            }
        }

        public static bool ProcessHasInputFocus()
        {
            // If GetWindowThreadProcessId fails or no window has focus, pID stays -1. That never
            // equals a real process id, so the result is false.
            int pID = -1;
            // ToInt32 throws an OverflowException if a 64-bit handle value does not fit in 32
            // bits.
            GetWindowThreadProcessId( GetForegroundWindow().ToInt32(), ref pID );
            if ( pID == System.Diagnostics.Process.GetCurrentProcess().Id )
                return true;
            else
                return false;

        }
    }
}
