namespace RuntimeLibrary
{
    using Velrenor;
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;

    /// <summary>
    /// Static entry points exposed to learner programs under the alias Shell.
    /// </summary>
    [KPL.Extensibility.NamespaceAlias("Shell"), KPL.Extensibility.Extension(true)]
    public class Shell
    {
        // Allow inner classes access the ProgramWindow instance
        internal static ProgramWindow Window;

        /// <summary>
        /// The static constructor creates or shows the program window the first time any Shell
        /// member is used.
        /// </summary>
        [KPL.Extensibility.HiddenMember]
        static Shell()
        {
            Window = ProgramWindow.Instance;
        }

        /// <summary> Run a pass of the event loop to receive events (GUI loop equivalent)</summary>
        public static void DoEvents()
        {
            MouseLibrary.Mouse.ProcessEvents();
        }

        /// <summary> Hides the toolbar of the main window</summary>
        public static void HideToolbar()
        {
            Window.HideToolbar();
        }

        /// <summary> Converts a value to a decimal</summary>
        public static double ConvertToDecimal(object Value)
        {
            return Convert.ToDouble(Value);
        }

        /// <summary> Converts a value to an integer</summary>
        public static int ConvertToInteger(object Value)
        {
            return Convert.ToInt32(Value);
        }

        /// <summary> Converts a value to a Boolean (true or false)</summary>
        public static bool ConvertToBoolean(object Value)
        {
            return Convert.ToBoolean(Value);
        }

        /// <summary> Converts a value to a string</summary>
        public static string ConvertToString(object Value)
        {
            return Convert.ToString(Value);
        }


        /// <summary> Stops the program immediately</summary>
        public static void Stop()
        {
            OutputMessageService.Instance.Send(ResourceStrings.GetFormattedMessage("General", "ProgramHalted", "The program has been halted"));
            // The process exits right after the message is sent, so no cleanup handlers run.
            Environment.Exit(0);
        }

        /// <summary> Trace the specified message to the debugger</summary>
        public static void Trace(string Text)
        {
            if (Debugger.IsAttached)
            {
                if (Debugger.IsLogging())
                {
                    Debugger.Log(0, "Velrenor", Text);
                }
            }
        }

        /// <summary> Breaks into the debugger </summary>
        public static void DebugBreak()
        {
            // This breaks only when a debugger is attached; otherwise the call does nothing.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        /// <summary> Create a random name that can be used for a temporary file</summary>
        public static string CreateTemporaryName()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary> Sets the taskbar title of the main window</summary>
        public static void SetWindowTitle(string Title)
        {
            ProgramWindow.Instance.SetTitle(Title);
        }

        /// <summary> Assert, that is, if false throw a run-time exception</summary>
        public static void Assert(bool Condition, string ErrorMessage)
        {
            if (!Condition)
            {
                // Throws the plain Exception type with the caller's text.
                throw new Exception(ErrorMessage);
            }
        }

        /// <summary> Displays an alert message to the user</summary>
        public static void Alert(string Message, string Title)
        {
            // Key events are cleared before and after the dialog, so keys pressed while it was
            // open don't reach the program.
            KeyboardLibrary.Keyboard.ClearKeyboardEvents();

            Window.RefreshScreen();

            // A brief TopMost toggle brings the owner window forward, so the dialog isn't hidden
            // behind other windows.
            Window.TopMost = true;
            Window.Activate();
            Application.DoEvents();
            Window.TopMost = false;

            MessageBox.Show(Window, Message, Title, MessageBoxButtons.OK);
            KeyboardLibrary.Keyboard.ClearKeyboardEvents();
        }

        /// <summary> Confirms an action by asking the user to press Yes or No</summary>
        public static bool Confirm(string Message, string Title)
        {
            Window.RefreshScreen();

            return MessageBox.Show(Window, Message, Title, MessageBoxButtons.YesNo) == DialogResult.Yes;
        }


        /// <summary> Prepares for a new frame to be drawn</summary>
        public static void BeginFrame()
        {
            Window.BeginFrame();
        }

        /// <summary> Updates the screen with any newly applied changes</summary>
        public static void RefreshScreen()
        {
            Window.RefreshScreen();
        }

        /// <summary> Maximize the main window</summary>
        public static void Maximize()
        {
            Window.Maximize();
        }

        /// <summary> Resize the main window to the specified dimensions</summary>
        /// <param name="Width">Width of the window in pizels</param>
        /// <param name="Height">Height of the window in pizels</param>
        public static void SetScreenSize(int Width, int Height)
        {
            Window.SetScreenSize(Width, Height);
        }

        /// <summary> Returns the width of the screen, in pixels</summary>
        public static int ScreenWidth()
        {
            return Window.ScreenWidth();
        }

        /// <summary> Returns the height of the screen, in pixels</summary>
        public static int ScreenHeight()
        {
            return Window.ScreenHeight();
        }

        /// <summary> Sets the cartesian-origin (0, 0) location for use by graphics functions</summary>
        /// <param name="XOffset">The horizontal coordinate of the device location of the cartesian origin</param>
        /// <param name="YOffset">The vertical coordinate of the device location of the cartesian origin</param>
        /// <param name="FlipXAxis">Whether or not the X axis should be the opposite sense of its device counterpart</param>
        /// <param name="FlipYAxis">Whether or not the Y axis should be the opposite sense of its device counterpart</param>
        public static void SetOrigin(int XOffset, int YOffset, bool FlipXAxis, bool FlipYAxis)
        {
            Window.SetOrigin(XOffset, YOffset, FlipXAxis, FlipYAxis);
        }

        /// <summary> Sets the origin to the Device Coordinates System (i.e. the Upper-Left corner of the window)</summary>
        public static void SetDeviceCoordinates()
        {
            Window.SetDeviceCoordinates();
        }

        /// <summary> Sets the origin to the Algebra Coordinates System (i.e. the middle of the Canvas with the Y axis inverted)</summary>
        public static void SetAlgebraCoordinates()
        {
            Window.SetAlgebraCoordinates();
        }

        /// <summary>
        /// Returns the length of an array in the specified dimension
        /// </summary>
        /// <param name="List">The array to observe</param>
        /// <param name="Dimension">The dimension of the array from which to return the length. Must be greater than 0</param>
        public static int ArrayLength(object List, int Dimension)
        {
            if (!(List is Array))
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "NotAnArray", "List must be an array"));
            }

            var list = (Array)List;
            // Dimension is 1-based. For a 3x4 array, Dimension 2 returns 4, while 0 and 3 both
            // throw.
            if ((Dimension < 1) || (Dimension > list.Rank))
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "InvalidDimension", "{0} is not a valid value for Dimension", Dimension));
            }
            return list.GetLength(Dimension - 1);
        }

        /// <summary>
        /// Returns the length of a single dimension array
        /// </summary>
        /// <param name="List">The array to observe</param>
        public static int ArrayLength([KPL.Extensibility.ArrayTypeAlias("Any")] Array List)
        {
            // Multi-dimensional arrays are rejected here, even though Length would return their
            // total element count.
            if (List.Rank != 1)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "NotSingleDimensional", "You can only use this version of ArrayLength on single-dimension Arrays"));
            }

            return List.Length;
        }


        public static void Delay(int Milliseconds)
        {
            Window.Delay(Milliseconds);
        }

        public static void Status(string Text)
        {
            Window.Status(Text);
        }

      
    }
}
