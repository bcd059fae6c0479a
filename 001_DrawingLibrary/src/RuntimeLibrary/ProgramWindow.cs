/*
 * Hosts a drawing canvas with rulers, a hidden console and a toolbar with pause and exit buttons,
 * and passes drawing calls on to the canvas's picture panel. One shared window is created lazily
 * under a lock on the type and kept in a static field, which static callers reach through
 * Instance. Drawing methods draw on the picture and then call RefreshIfDue. That method redraws
 * only once the clock, in milliseconds, reaches NextRefreshTime, and otherwise just updates
 * sprites. BeginFrame pushes that deadline ten seconds ahead, and RefreshScreen pulls it back to
 * one millisecond. RefreshScreen also pumps the message loop so the window keeps responding while
 * drawing code runs on the UI thread.
 */
namespace RuntimeLibrary
{
    using KPL.Core.Libraries;
    using KPL.Core.Libraries.Graphics_Shell;
    using Velrenor;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// The form shared by the static Shell calls; drawing goes through Canvas, which CreateWindow
    /// adds after InitializeComponent has built the toolbar and console.
    /// </summary>
    public class ProgramWindow : Form
    {
        private const int WM_ACTIVATE = 0x0006;
        private const int WM_PAINT = 0x000F;
        private const int WM_ACTIVATEAPP = 0x001C;

        internal ImageList ButtonImages;
        internal IContainer Components;

        public ConsoleControl Console;
        internal ToolStrip ToolBar;
        internal ToolStripButton PauseButton;
        internal ToolStripButton ExitButton;
        internal RulerCanvas Canvas;

        /// <summary>
        /// The shared window; both the constructor and CreateWindow assign it, so the most recently
        /// built window becomes the one static callers use.
        /// </summary>
        internal static ProgramWindow ActiveWindow;
        /// <summary>
        /// Created only in CreateWindow, so AddPreRenderNotificationHandler needs a window built
        /// through that path.
        /// </summary>
        internal List<RenderNotificationHandler> RenderHandlers;
        /// <summary>
        /// Set by ProcessCmdKey just before the process ends; RefreshScreen returns early once it
        /// is set.
        /// </summary>
        internal bool IsExiting;
        /// <summary>
        /// True from CreateWindow until OnClosing; it gates refreshes and keeps the WaitForExit
        /// loop running.
        /// </summary>
        internal bool IsStarted;
        /// <summary>
        /// Set on the first Activated event and cleared by the IsRunning setter.
        /// </summary>
        internal bool HasActivated;
        /// <summary>
        /// Millisecond deadline on the high-resolution clock; RefreshIfDue redraws fully only once
        /// the clock reaches it.
        /// </summary>
        internal double NextRefreshTime;
        /// <summary>
        /// Remembered so that Maximize and SetScreenSize can re-centre the origin after the picture
        /// size changes.
        /// </summary>
        internal bool AlgebraMode;
        /// <summary>
        /// Compared with the raw clock reading in RefreshScreen to decide when to pump messages
        /// with an extra sleep.
        /// </summary>
        internal double NextPollTime;
        /// <summary>
        /// The last title passed to SetTitle, which OnResize fits again to the new width; empty
        /// means none has been set.
        /// </summary>
        internal string Title = "";

        /// <summary>
        /// Building a window makes it the shared one at once, before any canvas exists.
        /// </summary>
        public ProgramWindow()
        {
            this.InitializeComponent();
            ActiveWindow = this;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;

                // On XP and above, the window gets a drop shadow
                var osVersion = Environment.OSVersion;
                // Version check examples: 5.0 fails, 5.1 passes on minor, and 6.x passes on major;
                // platforms other than NT never get the flag.
                if ((osVersion.Platform == PlatformID.Win32NT)
                    && ((osVersion.Version.Major > 5) || ((osVersion.Version.Major == 5) && (osVersion.Version.Minor >= 1))))
                {
                    // Adds the class-style flag to whatever style bits the base form already set.
                    cp.ClassStyle |= 0x20000;
                }
                return cp;
            }

        }

        /// <summary>
        /// Components owns the button image list, so disposing it releases those images along with
        /// the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.Components != null)
            {
                this.Components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the toolbar and console are configured, then resumed once. The
        /// pause button toggles on click, and OnPauseClick reads images 1 and 2 from this list.
        /// </summary>
        internal void InitializeComponent()
        {
            this.Components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ProgramWindow));
            this.ButtonImages = new ImageList(this.Components);
            this.ToolBar = new ToolStrip();
            this.PauseButton = new ToolStripButton();
            this.ExitButton = new ToolStripButton();
            this.Console = new ConsoleControl();

            this.ToolBar.SuspendLayout();
            this.SuspendLayout();

            this.ButtonImages.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.ButtonImages.TransparentColor = System.Drawing.Color.Transparent;
            this.ButtonImages.Images.SetKeyName(0, "DeleteHS.png");
            this.ButtonImages.Images.SetKeyName(1, "FormRunHS.png");
            this.ButtonImages.Images.SetKeyName(2, "PauseHS.png");
            this.ButtonImages.Images.SetKeyName(3, "PrintHS.png");
            this.ButtonImages.Images.SetKeyName(4, "RestartHS.png");
            this.ButtonImages.Images.SetKeyName(5, "ShowRulerHS.png");
            this.ButtonImages.Images.SetKeyName(6, "StopHS.png");
            this.ButtonImages.Images.SetKeyName(7, "WarningHS.png");
            this.ButtonImages.Images.SetKeyName(8, "delete.ICO");

            this.ToolBar.CanOverflow = false;
            this.ToolBar.GripStyle = ToolStripGripStyle.Hidden;
            this.ToolBar.Items.AddRange(new ToolStripItem[] {
                this.PauseButton,
                this.ExitButton});
            this.ToolBar.Location = new Point(0, 0);
            this.ToolBar.Name = "tbMain";
            this.ToolBar.RenderMode = ToolStripRenderMode.System;
            this.ToolBar.Size = new Size(0x1e2, 0x19);
            this.ToolBar.TabIndex = 2;

            this.PauseButton.CheckOnClick = true;
            this.PauseButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.PauseButton.DoubleClickEnabled = true;
            this.PauseButton.Image = ((Image)(resources.GetObject("tbbPause.Image")));
            this.PauseButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.PauseButton.Name = "tbbPause";
            this.PauseButton.Size = new Size(0x17, 0x16);
            this.PauseButton.Text = "Pause";
            this.PauseButton.ToolTipText = "Pause the program";
            this.PauseButton.Click += new EventHandler(this.OnPauseClick);

            this.ExitButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.ExitButton.Image = ((Image)(resources.GetObject("tbbExit.Image")));
            this.ExitButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ExitButton.Name = "tbbExit";
            this.ExitButton.Size = new Size(0x17, 0x16);
            this.ExitButton.Text = "Exit";
            this.ExitButton.ToolTipText = "Exit the program and close this window";
            this.ExitButton.Click += new EventHandler(this.OnExitClick);

            this.Console.BackColor = System.Drawing.Color.Transparent;
            this.Console.Visible = false;
            this.Console.Dock = DockStyle.Bottom;
            this.Console.Location = new Point(0, 0x18);
            this.Console.Margin = new Padding(0);
            this.Console.Name = "Console";
            this.Console.ReadOnly = false;
            this.Console.Size = new Size(0x1e2, 0x16c);
            this.Console.TabIndex = 0;
            this.Console.Load += new EventHandler(this.OnConsoleLoad);

            this.AutoScaleBaseSize = new Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new Size(0x1e2, 0x184);
            this.Controls.Add(this.ToolBar);
            this.Controls.Add(this.Console);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgramWindow";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Velrenor";
            this.PreviewKeyDown += new PreviewKeyDownEventHandler(this.OnPreviewKeyDown);

            this.Activated += new EventHandler(this.OnActivated);
            this.VisibleChanged += new EventHandler(this.OnVisibleChanged);
            this.Closing += new CancelEventHandler(this.OnShutdown);
            this.KeyPress += new KeyPressEventHandler(this.OnKeyPressSuppress);
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.KeyDown += new KeyEventHandler(this.OnKeyDownHandler);
            this.Load += new EventHandler(this.OnLoadLocalize);

            this.ToolBar.ResumeLayout(false);
            this.ToolBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Creating the window on first use makes it visible; later calls reshow it only if it is
        /// still started but hidden.
        /// </summary>
        public static ProgramWindow Instance
        {
            get
            {
                EnsureInstance();

                if (ActiveWindow.IsRunning && !ActiveWindow.Visible)
                {
                    ActiveWindow.Show();
                }

                return ActiveWindow;
            }
        }

        /// <summary>
        /// Uses the same lock as CreateWindow; the lock is reentrant, so the Instance call inside
        /// CreateWindow finds ActiveWindow set and does not create a second window.
        /// </summary>
        public static void EnsureInstance()
        {
            lock (typeof(ProgramWindow))
            {
                if (ActiveWindow == null)
                {
                    ActiveWindow = CreateWindow();
                }
            }
        }

        internal static ProgramWindow CreateWindow()
        {
            GraphicsPanel painter;
            // Held for the whole set-up, so a second thread cannot see a half-built window through
            // EnsureInstance.
            lock (typeof(ProgramWindow))
            {
                ActiveWindow = new ProgramWindow();
                MediaHelper.WorkingFolder = Application.StartupPath;
                ActiveWindow.RenderHandlers = new List<RenderNotificationHandler>();

                // A window that has just been constructed has no canvas, because
                // InitializeComponent never creates one.
                if (ActiveWindow.Canvas != null)
                {
                    ActiveWindow.Controls.Remove(ActiveWindow.Canvas);
                    ActiveWindow.Canvas.Picture.ReleaseResources();
                    ActiveWindow.Canvas.Dispose();
                }

                // The size given here is replaced right away, because AddControl sets the bounds
                // to WorkingArea below the toolbar.
                ActiveWindow.Canvas = new RulerCanvas
                {
                    BorderStyle = BorderStyle.Fixed3D,
                    Location = new Point(0, 0),
                    Name = "canvas1",
                    Size = ActiveWindow.ClientSize,
                    TabIndex = 1,
                };
                ActiveWindow.AddControl(ActiveWindow.Canvas);

                // Must be set before SetScreenSize and the refresh calls below, because they
                // return early while it is false.
                ActiveWindow.IsStarted = true;

                HighResolutionClock.ResetBaseCounter();

                // Showing the window first makes Visible true, so the SetScreenSize call below
                // also refreshes the screen.
                ActiveWindow.Show();
                Application.DoEvents();

                ActiveWindow.SetScreenSize(640, 480);

                ActiveWindow.Canvas.SetStatus("");
                ActiveWindow.Console.Reset();

                GraphicsPanel.Renderables.Clear();

                ActiveWindow.Show();

                // Sends the activation and paint messages straight to the new handle, without
                // waiting for the system to activate the window.
                InputGate.SendMessage(ActiveWindow.Handle.ToInt32(), WM_ACTIVATEAPP, 0, null);
                InputGate.SendMessage(ActiveWindow.Handle.ToInt32(), WM_ACTIVATE, 0, null);
                InputGate.SendMessage(ActiveWindow.Handle.ToInt32(), WM_PAINT, 0, null);

                // Goes through Instance, which reenters the lock this thread already holds and
                // returns the window built above.
                painter = Instance.GetDisplay();
                painter.ClearScreen(Color.White);
            }

            return ActiveWindow;
        }

        /// <summary>
        /// Example: a 482x388 client area with a visible 25-pixel toolbar gives a rectangle at Y 25
        /// that is 363 high; with the toolbar hidden, it is the whole client area.
        /// </summary>
        public Rectangle WorkingArea
        {
            get
            {
                var workingArea = this.ClientRectangle;
                if (ToolBar.Visible)
                {
                    workingArea.Y += ToolBar.Height;
                    workingArea.Height -= ToolBar.Height;
                }
                return workingArea;
            }
        }

        public void AddControl(Control control)
        {
            MaximizeControl(control);
            this.Controls.Add(control);
            control.BringToFront();
            control.Show();
        }

        /// <summary>
        /// Anchoring on all four sides makes the control follow later window resizes.
        /// </summary>
        public void MaximizeControl(Control control)
        {
            control.Bounds = WorkingArea;
            control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right | AnchorStyles.Left;
        }

        /// <summary>
        /// Until RefreshScreen is called or ten seconds pass, drawing calls only update sprites, so
        /// a frame is drawn in one go.
        /// </summary>
        public void BeginFrame()
        {
            if (!this.IsStarted || this.IsDisposed) return;

            // RefreshIfDue compares NextRefreshTime against HighResolutionClock milliseconds, so
            // the deadline is taken from the same clock.
            this.NextRefreshTime = (HighResolutionClock.NowSeconds() * 1000 + (int)TimeSpan.FromSeconds(10).TotalMilliseconds);
        }

        /// <summary>
        /// Updates sprites before redrawing so that moved sprites appear in the same frame; any
        /// exception is logged and dropped, so a failed frame does not stop the program.
        /// </summary>
        public void RefreshScreen()
        {
            if (!this.IsStarted || this.IsDisposed || this.IsExiting) return;

            try
            {

                this.Canvas.Picture.UpdateAllSprites();

                this.Canvas.Picture.Redraw();

                // Sets the deadline one millisecond ahead, which ends a BeginFrame batch and makes
                // the next RefreshIfDue redraw again.
                this.ScheduleRefresh();

                // While another window has focus, or once the poll time has passed, the thread
                // yields a millisecond and pumps messages an extra time.
                if ((InputGate.GetFocus() != Handle) || (HighResolutionClock.NowSeconds() > NextPollTime))
                {
                    Thread.Sleep(1);
                    Application.DoEvents();

                    NextPollTime = HighResolutionClock.NowSeconds() + 100.0;
                }
                Application.DoEvents();
                Thread.Sleep(0);
            }
            catch (Exception e)
            {
                ErrorLogger.LogException(e);
            }
        }

        public void Maximize()
        {
            WindowState = FormWindowState.Maximized;
            if (AlgebraMode)
            {
                SetAlgebraCoordinates();
            }
        }

        /// <summary>
        /// The target size is worked out before the toolbar is hidden. Example: with a 25-pixel
        /// toolbar and a 482x388 client area, only controls at (0,25) sized 482x363 are stretched
        /// to fill the whole area.
        /// </summary>
        public void HideToolbar()
        {
            if (!ToolBar.Visible)
                return;

            Point toolbarLocation = new Point(0, ToolBar.Height);
            Size toolbarDetachedSize = new Size(ClientSize.Width, ClientSize.Height - ToolBar.Height);

            ToolBar.Visible = false;

            // Stretch the controls that filled the area below the toolbar
            foreach (Control c in Controls)
            {
                if (c.Location.Equals(toolbarLocation))
                    if (c.Size.Equals(toolbarDetachedSize))
                        MaximizeControl(c);
            }

            // Reenable the Close button on the control box
            ControlBox = true;
        }

        /// <summary>
        /// Example: WorkingArea 482x363 and a request of 640x480 give a delta of 158x117. The
        /// client area then becomes 482+158+4 by 363+25+117+4, that is 644x509 when the toolbar is
        /// 25 high.
        /// </summary>
        public void SetScreenSize(int Width, int Height)
        {
            WindowState = FormWindowState.Normal;

            var windowSize = this.WorkingArea.Size;
            var desiredSize = new Size(Width, Height);

            // If the canvas has focus, the space its rulers and status bar take around the
            // drawing panel is added on top of the requested size.
            if (this.ActiveControl is RulerCanvas) {
                desiredSize.Width += this.Canvas.BorderSize.Width;
                desiredSize.Height += this.Canvas.BorderSize.Height;
            } 

            var deltaSize = desiredSize - windowSize;

            // we actually need to expand the Client rectangle 
            Size newClientSize = new Size(ClientSize.Width + deltaSize.Width - 1 + 5,
                ClientSize.Height + deltaSize.Height - 1 + 5);
            ClientSize = newClientSize;

            this.MaximizeControl(this.Canvas);
            // The window is centred on the working area of the screen that holds its current
            // top-left corner.
            var screen = Screen.FromPoint(this.Location);
            this.Location = new Point(screen.Bounds.X + (screen.WorkingArea.Width - this.Width) / 2, screen.Bounds.Y + (screen.WorkingArea.Height - this.Height) / 2);

            if (AlgebraMode)
            {
                SetAlgebraCoordinates();
            }

            if (Visible)
            {
                this.Refresh();
                this.RefreshScreen();
            }
        }

        /// <summary>
        /// Reports the size of the drawing area, not of the window, so rulers and the status bar
        /// are left out.
        /// </summary>
        public int ScreenWidth()
        {
            return this.Canvas.PictureBounds.Size.Width;
        }

        public int ScreenHeight()
        {
            return Canvas.PictureBounds.Size.Height;
        }

        public void SetOrigin(int XOffset, int YOffset, bool FlipXAxis, bool FlipYAxis)
        {
            this.Canvas.Picture.SetOrigin(XOffset, YOffset, FlipXAxis, FlipYAxis);
        }

        public void SetDeviceCoordinates()
        {
            AlgebraMode = false;
            this.Canvas.Picture.SetOrigin(0, 0, false, false);
        }

        /// <summary>
        /// Example: a 640x480 picture puts the origin at (320,240), with Y growing upward.
        /// </summary>
        public void SetAlgebraCoordinates()
        {
            AlgebraMode = true;
            this.Canvas.Picture.SetOrigin(this.Canvas.PictureBounds.Width / 2, this.Canvas.PictureBounds.Height / 2, false, true);
        }

        /// <summary>
        /// The colour index is mapped through Constants.Colors before the screen is cleared.
        /// </summary>
        public void Clear(int Color)
        {
            var color = Constants.Colors.MapIndexToColor(Color);
            this.Canvas.Picture.ClearScreen(color);
            this.RefreshIfDue();
        }


        [Obsolete("This method is obsolete and marked for deletion.  Use Clear( Integer ) instead")]
        public void ClearRGB(int Red, int Green, int Blue)
        {
            // Color.FromArgb throws when any component is outside 0 to 255.
            this.Canvas.Picture.ClearScreen(Color.FromArgb(Red, Green, Blue));
            this.RefreshIfDue();
        }

        public void CopyRect(int SourceX, int SourceY, int Width, int Height, int TargetX, int TargetY)
        {
            this.Canvas.Picture.CopyRegion(SourceX, SourceY, Width, Height, TargetX, TargetY);
            this.RefreshIfDue();
        }

        public void ScrollBackground(int X, int Y, int Width, int Height, int ScrollX, int ScrollY)
        {
            Canvas.Picture.ScrollRegion(X, Y, Width, Height, ScrollX, ScrollY);
            RefreshIfDue();
        }

        public void TileBitmap(string Filename, int X, int Y, int Width, int Height, int SourceX, int SourceY)
        {
            this.Canvas.Picture.TileImageFromFile(Filename, X, Y, Width, Height, SourceX, SourceY);
            this.RefreshIfDue();
        }

        public void ClearRect(int x, int y, int width, int height, int color)
        {
            var c = Constants.Colors.MapIndexToColor(color);
            this.Canvas.Picture.FillRect(x, y, width, height, c);
            this.RefreshIfDue();
        }

        public void ClearRectRGB(int x, int y, int width, int height, int Red, int Green, int Blue)
        {
            var c = Color.FromArgb(Red, Green, Blue);
            this.Canvas.Picture.FillRect(x, y, width, height, c);
            this.RefreshIfDue();
        }

        public void Rectangle(int Width, int Height, bool Filled)
        {
            this.Canvas.Picture.DrawRect(Width, Height, Filled);
            this.RefreshIfDue();
        }

        /// <summary>
        /// Refreshes first so that what was drawn is visible during the wait. Zero or a negative
        /// value skips the loop, and the one-millisecond sleeps with message pumping keep the
        /// window responsive.
        /// </summary>
        public void Delay(int Milliseconds)
        {
            this.RefreshScreen();
            // TickCount wraps after about 24.9 days, so the time left is compared as a difference,
            // which stays right across the wrap.
            int targetTime = Environment.TickCount + Milliseconds;

            while (Environment.TickCount - targetTime < 0)
            {
                Thread.Sleep(1);
                Application.DoEvents();
            }

            RefreshIfDue();
        }

        public void Status(string Text)
        {
            this.Canvas.SetStatus(Text);
            this.RefreshIfDue();
        }

        public void SetFont(string FontName, int Size, bool Bold, bool Italic, bool Underline)
        {
            this.Canvas.Picture.SetFont(FontName, Size, Bold, Italic, Underline);
        }

        public void Print(string Text)
        {
            this.Canvas.Picture.PrintText(Text, false);
            this.RefreshIfDue();
        }

        public void PrintInRect(string Text, int X, int Y, int Width, int Height)
        {
            this.Canvas.Picture.DrawText(Text, X, Y, Width, Height);
            this.RefreshIfDue();
        }

        /// <summary>
        /// Differs from Print only in the flag passed to PrintText.
        /// </summary>
        public void PrintLine(string Text)
        {
            this.Canvas.Picture.PrintText(Text.ToString(), true);
            this.RefreshIfDue();
        }

        /// <summary>
        /// A hidden window is shown and activated first. Example: after RefreshScreen at 5000 ms
        /// the deadline is 5001, so a draw at 5000.5 only updates sprites and a draw at 5001
        /// redraws.
        /// </summary>
        internal void RefreshIfDue()
        {
            if (!this.IsStarted || this.IsDisposed)
            {
                return;
            }

            double currentTime = HighResolutionClock.NowSeconds() * 1000;

            if (!this.Visible)
            {
                base.Show();
                Application.DoEvents();
                Activate();
                Application.DoEvents();
            }

            bool refreshDue = false;

            if (currentTime >= this.NextRefreshTime)
            {
                refreshDue = true;
            }

            if (refreshDue)
            {
                // refresh the screen
                RefreshScreen();
            } else {
                Canvas.Picture.UpdateAllSprites();
            }
        }

        internal void ScheduleRefresh()
        {
            NextRefreshTime = HighResolutionClock.NowSeconds() * 1000.0 + 1.0;
        }

        internal GraphicsPanel GetDisplay()
        {
            return Canvas.Picture;
        }

        /// <summary>
        /// Exposes the picture's sprite surface, not a GDI+ Graphics object.
        /// </summary>
        internal DrawingSurface Graphics
        {
            get
            {
                return Canvas.Picture.Sprites;
            }
        }


        /// <summary>
        /// Widens the area by 5 pixels on each side after truncating to integers. Example:
        /// (10.7,10,20,20) becomes (5,5,30,30).
        /// </summary>
        internal void InvalidateRectangle(RectangleF Bounds)
        {
            RefreshIfDue();
            Canvas.Picture.InvalidateRect(new Rectangle((int)Bounds.X - 5, (int)Bounds.Y - 5, (int)Bounds.Width + 10, (int)Bounds.Height + 10));
        }

        /// <summary>
        /// Adds a one-pixel margin; it differs from InvalidateRegion only in calling the picture's
        /// region method rather than its rectangle method.
        /// </summary>
        public void InvalidateDeviceRegion(Rectangle Bounds)
        {
            this.RefreshIfDue();
            Canvas.Picture.InvalidateRegion(new Rectangle(Bounds.X - 1, Bounds.Y - 1, Bounds.Width + 2, Bounds.Height + 2));
        }

        public void InvalidateRegion(Rectangle Bounds)
        {
            this.RefreshIfDue();
            Canvas.Picture.InvalidateRect(new Rectangle(Bounds.X - 1, Bounds.Y - 1, Bounds.Width + 2, Bounds.Height + 2));
        }

        /// <summary>
        /// Does not call RefreshIfDue, so the polygon appears at the next refresh.
        /// </summary>
        public void DrawPolygon(PointF[] Points, bool Filled)
        {
            Canvas.Picture.DrawPolygonShape(Points, Filled);
        }

        /// <summary>
        /// The setter ignores its value and only clears HasActivated.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return this.IsStarted;
            }
            set
            {
                this.HasActivated = false;
            }
        }

        /// <summary>
        /// Runs when the form loads. Each resource lookup falls back to the given default, and the
        /// button texts fall back to empty. The caption is set directly rather than through
        /// SetTitle, so Title stays empty and OnResize does not refit it.
        /// </summary>
        internal void OnLoadLocalize(object sender, EventArgs e)
        {
            // reset form to proper state
            this.SetScreenSize(640, 480);

            // set console size
            Console.Height = ClientSize.Height - ToolBar.Height;
            Console.Width = ClientSize.Width;
            Console.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right | AnchorStyles.Left;
            Console.SendToBack();

            this.Text = Application.ProductName + " - Powered by Velrenor";
            ExitButton.Text = ResourceStrings.GetControlProperty("ProgramWindow", "ExitButton", "Text", "");
            ExitButton.ToolTipText = ResourceStrings.GetControlProperty("ProgramWindow", "ExitButton", "ToolTipText", ExitButton.ToolTipText);
            PauseButton.Text = ResourceStrings.GetControlProperty("ProgramWindow", "PauseButton", "Text", "");
            PauseButton.ToolTipText = ResourceStrings.GetControlProperty("ProgramWindow", "PauseButton", "ToolTipText", PauseButton.ToolTipText);
        }

        /// <summary>
        /// Keeps the console as wide as the client area and, when a title has been set, fits it
        /// again to the new width.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (Console != null) {
                ((Control)this.Console).Width = base.ClientSize.Width;
                if (this.Title != "") {
                    this.SetTitle(this.Title);
                }
            }
        }

        internal void OnActivated(object sender, EventArgs e)
        {
            if (this.HasActivated) return;
            HasActivated = true;
        }

        internal void OnVisibleChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Logs a notice to any attached debugger under its own category, then ends the process, so
        /// a Closing event never returns.
        /// </summary>
        internal void OnShutdown(object sender, CancelEventArgs e)
        {
            Debugger.Log(0, "KplDebugCommand", "NotifyShutdown");
            Application.DoEvents();
            Environment.Exit(0);
        }

        /// <summary>
        /// Marks every key press as handled so characters are not processed any further by the
        /// form.
        /// </summary>
        internal void OnKeyPressSuppress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Alt+F4 closes the form, which leads to OnShutdown; every other key is marked as handled.
        /// </summary>
        internal void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Alt && (e.KeyCode == Keys.F4))
            {
                this.Close();
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// The specified event sink will be invoked immediately prior to each frame being rendered
        /// </summary>
        public void AddPreRenderNotificationHandler(RenderNotificationHandler sink)
        {
            RenderHandlers.Add(sink);
        }

        internal void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.Alt)
            {
                // KeyCode is the key without its modifier flags.
                if ((e.KeyCode == Keys.X) || (e.KeyCode == Keys.F4))
                {
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// keyData includes the modifiers, so only Alt with X or F4 exactly matches; Alt+Shift+X
        /// does not.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (((keyData == (Keys.Alt | Keys.X)) || (keyData == (Keys.Alt | Keys.F4)))) {
                this.IsExiting = true;
                Environment.Exit(0);
                return false;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        internal void OnIdle(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes started by Application.Exit pass through. Any other reason ends the process, and
        /// the cancel flag is cleared only for a Windows shutdown.
        /// </summary>
        internal void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.ApplicationExitCall)
            {
                e.Cancel = !(e.CloseReason == CloseReason.WindowsShutDown);
                Environment.Exit(0);
            }
        }

        internal void OnConsoleLoad(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// CheckOnClick has already flipped Checked when this runs, so a checked button means
        /// paused and shows image 1. The loop keeps the handler running, which holds the program; a
        /// second click unchecks the button and ends it.
        /// </summary>
        internal void OnPauseClick(object sender, EventArgs e)
        {
            if (PauseButton.Checked)
            {
                PauseButton.Image = ButtonImages.Images[1];
                PauseButton.ToolTipText = "Continue the program";
            }
            else
            {
                PauseButton.Image = ButtonImages.Images[2];
                PauseButton.ToolTipText = "Pause the program";
            }

            // Hold the program here while the pause button stays pressed
            while (PauseButton.Checked)
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }
        }

        internal void OnEmptyEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs each public static OnProgramEnd that carries the cleanup attribute on the entry
        /// assembly's exported types. A failure in one type, including an ambiguous overload, is
        /// logged without stopping the others, and the process then exits.
        /// </summary>
        internal void OnExitClick(object sender, EventArgs e)
        {
            try
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                Type[] types = entryAssembly.GetExportedTypes();
                foreach (Type type in types)
                {
                    try
                    {
                        MethodInfo method = type.GetMethod("OnProgramEnd");
                        if ((method != null) && method.IsStatic
                            && method.IsDefined(typeof(KPL.Extensibility.CleanupAttribute), false))
                        {
                            method.Invoke(null, new object[0]);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.LogException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex);
            }

            Environment.Exit(0);
        }

        /// <summary>
        /// Clearing IsStarted stops further refreshes and ends the WaitForExit loop.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            this.IsStarted = false;
            base.OnClosing(e);
        }

        /// <summary>
        /// Returns at once if there is no window, it is not started, its toolbar is hidden or it is
        /// not visible. Otherwise it marks the title as stopped, disables pause and pumps messages
        /// every 100 ms until the window closes.
        /// </summary>
        public static void WaitForExit()
        {
            if (ActiveWindow == null)
            {
                return;
            }

            if (!ActiveWindow.IsStarted || !ActiveWindow.ToolBar.Visible) return;
            
            if (!ActiveWindow.Visible)
            {
                return;
            }

            ActiveWindow.Text = ActiveWindow.Text + " - " + ResourceStrings.GetFormattedMessage("General", "Stopped", "Stopped");
            ActiveWindow.PauseButton.Enabled = false;
            ActiveWindow.RefreshScreen();

            ActiveWindow.GetDisplay().Redraw();

            // Run a main loop until the user hits the Exit button
            while ((ActiveWindow != null) && ActiveWindow.IsStarted)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
        }

        internal void SetTitle(string title)
        {
            Title = title;
            this.Text = FitTitle(title) + " - Powered by Velrenor";
        }

        /// <summary>
        /// Removes one character at a time until the caption-font width is under the client width
        /// minus the brand width minus 50. Example: a 640 width and a 150 brand need under 440; if
        /// even one character does not fit, the result is empty.
        /// </summary>
        internal string FitTitle(string title)
        {
            var brand = " - Powered by Velrenor";
            using (var g = CreateGraphics())
            {
                var brandSize = g.MeasureString(brand, SystemFonts.CaptionFont);
                while (title.Length > 0)
                {
                    var titleSize = g.MeasureString(title, SystemFonts.CaptionFont);
                    if (titleSize.Width < (ClientSize.Width - brandSize.Width - 50))
                    {
                        return title;
                    }
                    title = title.Substring(0, title.Length - 1);
                }
                return "";
            }
        }

        internal Point ConvertPoint(Point p)
        {
            return this.GetDisplay().TransformPoint(p);
        }

        /// <summary>
        /// A point over the picture is converted to client and then logical coordinates. A point
        /// over another control is returned in that control's client coordinates when no canvas
        /// child lies there; every other case gives (0,0).
        /// </summary>
        internal Point TranslatePoint(IntPtr handle, Point point)
        {
            if (handle == this.GetDisplay().Handle)
            {
                InputGate.ScreenToClient(handle.ToInt32(), ref point);
                return this.GetDisplay().ToLogicalPoint(point);
            }
            if ((((handle != this.Handle) && (handle != this.ToolBar.Handle)) && (handle != this.Canvas.Handle)))
            {
                InputGate.ScreenToClient(handle.ToInt32(), ref point);
                if (Canvas.GetChildAtPoint(point) == null)
                {
                    return point;
                }
            }
            return new Point(0, 0);
        }

        /// <summary>
        /// Makes a window topmost and brings it to the foreground
        /// </summary>
        public new void BringToFront()
        {
            this.Show();
            base.BringToFront();

            /* 
                Making a TopMostWindow forces the window to the foreground and make it the active window. 
            */

            base.TopMost = true;
            Application.DoEvents();

            // TopMost is switched off again after one pass of pumped messages, so the window does
            // not stay above others.
            base.TopMost = false;
        }

        /// <summary>
        /// Sinks of this type are stored in RenderHandlers through AddPreRenderNotificationHandler.
        /// </summary>
        public delegate void RenderNotificationHandler();
    }
}
