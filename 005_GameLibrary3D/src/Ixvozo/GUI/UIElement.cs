using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.Windows.Forms;

namespace Ixvozo.GUI
{
    /// <summary>
    /// Base control. Colours, opacity, visibility, enabled state, position and the GUIManager are
    /// inherited through the OffsetParent chain.
    /// </summary>
    class UIElement : IUpdatable,IRenderable
    {
        #region Variables

        public delegate void MouseEventHandler(object sender, MouseEventArgs e);
        public delegate void KeyEventHandler(object sender, KeyPressEventArgs e);

        protected GUIManager guiManager;

        protected Device device;

        protected Point location;
        protected Size size;
        protected Color ambientColor;
        protected Color disabledColor;

        protected string name;
        /// <summary>
        /// -1 means use the parent's value, or 100 at the root; the setter rejects anything else
        /// outside 0..100.
        /// </summary>
        protected int opacity; // In percents, 0 to 100

        protected bool isEnabled;
        protected bool isVisible;
        protected Microsoft.DirectX.Direct3D.Font font;

        /// <summary>
        /// Our parent! Could be a GuiPanel too.
        /// </summary>
        protected UIElement offsetParent;

        // Event tracking data
        /// <summary>
        /// Used to track clicking. @see HandleMouseDown
        /// </summary>
        protected MouseButtons mouseButtonPressed;
        /// <summary>
        /// TickCount is in milliseconds and can wrap around to negative. Starting at 0 makes a
        /// click within 250 ms of the counter's zero count as a double.
        /// </summary>
        protected int lastClickTime; // Tracks Environment.TickCount; if the difference is < 250, we have a DoubleClick.
        protected bool hasFocus;
        protected bool canFocus;

        #endregion

        #region Events
        public virtual event EventHandler GotFocus;
        public virtual event EventHandler LostFocus;
        public virtual event EventHandler Click;
        public virtual event EventHandler DoubleClick;

        public virtual event MouseEventHandler MouseEnter;
        public virtual event MouseEventHandler MouseLeave;
        public virtual event MouseEventHandler MouseMove;

        public virtual event MouseEventHandler MouseDown;
        public virtual event MouseEventHandler MouseUp;
        public virtual event MouseEventHandler MouseWheel;

        public virtual event KeyEventHandler KeyPressed;
        #endregion

        public UIElement(Device Device)
        {
            device = Device;

            // Initialize our default properties
            location = new Point(0, 0);
            // Gives each element a distinct default name.
            Name = Guid.NewGuid().ToString();
            isVisible = true;
            isEnabled = true;
            hasFocus = false;
            canFocus = true;
            lastClickTime = 0;

            opacity = -1; // Autodetect
            ambientColor = Color.Empty; // Autodetect
            disabledColor = Color.Empty; // Autodetect
            offsetParent = null;

            System.Drawing.Font drawingFont = new System.Drawing.Font("Arial", 12);
            // Each element creates its own Direct3D font on the given device.
            font = new Microsoft.DirectX.Direct3D.Font(Device, drawingFont);
        }

        #region Properties

        /// <summary>
        /// UIParameter used for offsets to control
        /// </summary>
        public virtual UIElement OffsetParent
        {
            get { return offsetParent; }
            set { 
                offsetParent = value;
                // Also copies the parent's manager into this element's own field, so later changes
                // to the parent's manager do not reach this element. A null value keeps the current manager.
                if (value != null)
                    GuiManager = value.GuiManager;
            }
        }

        /// <summary>
        /// Screen rect of control
        /// </summary>
        public virtual System.Drawing.Rectangle ScreenRect
        {
            get
            {
                int left = location.X;
                int top = location.Y;
                // Adds every ancestor's location, so Location is relative to the parent and the
                // result is in screen space.
                for (UIElement parent = OffsetParent; parent != null; parent = parent.OffsetParent)
                {
                    left += parent.location.X;
                    top += parent.location.Y;
                }

                return new Rectangle(left, top, size.Width, size.Height);
            }
        }

        /// <summary>
        /// Disabled ambient color
        /// </summary>
        public virtual Color DisabledColor
        {
            get
            {
                // Color.Empty means unset; the value is then taken from the parent chain, with
                // Gray at the root.
                if (disabledColor != Color.Empty)
                    return disabledColor;
                // If no disabled color is set, return the parent disabled color
                else if (OffsetParent != null)
                    return OffsetParent.DisabledColor;
                // Just gray otherwise
                else
                    return Color.Gray;
            }
            set { disabledColor = value; }
        }

        public virtual Color AmbientColor
        {
            get
            {
                if (ambientColor != Color.Empty)
                    return ambientColor;
                // ambient color
                else if (OffsetParent != null)
                    return OffsetParent.AmbientColor;
                else
                    return Color.White;
            }
            set { ambientColor = value; }
        }

        public virtual int Opacity
        {
            get
            {
                // -1 falls through to the parent; 0 is a real value and hides the element from hit
                // tests and clicks.
                if (opacity != -1)
                    return opacity;
                else if (OffsetParent != null)
                    return OffsetParent.Opacity;
                else
                    return 100;
            }
            set
            {
                if (value != -1 && (value < 0 || value > 100))
                    throw new System.ArgumentException("Value must be -1, or between 0 and 100 (percent)", "Value");

                opacity = value;
            }
        }

        public virtual bool CanFocus
        {
            get { return canFocus; }
        }

        public virtual bool HasFocus
        {
            get { return hasFocus;  }
            // Setting true asks the manager for focus when the element is unfocused; setting false
            // releases this element's focus. Needs a GuiManager reachable, or this throws.
            set
            {
                if (value && hasFocus == false)
                    GuiManager.RequestFocus(this);
                else if (!value && hasFocus)
                    GuiManager.RequestFocus(null);
            }
        }

        public virtual Device Device
        {
            get { return device; }
        }

        public virtual Microsoft.DirectX.Direct3D.Font Font
        {
            get { return font; }
            set { font = value; }
        }

        public virtual bool Visible
        {
            get 
            {
                // Hidden if any ancestor is hidden, whatever this element's own flag says.
                for (UIElement parent = OffsetParent; parent != null; parent = parent.OffsetParent)
                    if (parent.Visible == false)
                        return false;

                return isVisible;
            }
            set { isVisible = value; }
        }

        public virtual bool Enabled
        {
            get
            {
                for (UIElement parent = OffsetParent; parent != null; parent = parent.OffsetParent)
                    if (parent.Enabled == false)
                        return false;

                return isEnabled;
            }
            set { isEnabled = value; }
        }

        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        public virtual Point Location
        {
            get { return location; }
            set { location = value; }
        }

        public virtual Size Size
        {
            get { return size; }
            set { size = value; }
        }

        public virtual Rectangle Bounds
        {
            get { return new Rectangle(location, size); }
            set {
                location = value.Location;
                size = value.Size;
            }
        }

        /// <summary>
        /// Returns the value set, if nonnull. Otherwise returns OffsetParent.GuiManager.
        /// </summary>
        public virtual GUIManager GuiManager
        {
            get {
                if (guiManager != null)
                    return guiManager;
                // Otherwise get it from the parent if OffsetParent is non-null!
                else if (OffsetParent != null)
                    return OffsetParent.GuiManager;
                else
                    return null;
            }
            set { guiManager = value; }
        }
        #endregion

        /// <summary>
        /// Sets a new font ONLY for this GUI element
        /// </summary>
        public virtual void SetFont(System.Drawing.Font Font)
        {
            // The previous font is replaced without being disposed here.
            font = new Microsoft.DirectX.Direct3D.Font(device, Font);
        }

        public virtual bool ContainsPoint(Point pt)
        {
            return ScreenRect.Contains(pt);
        }

        public virtual UIElement GetControlAtPoint(Point pt)
        {
            // Uses only this element's own flag, not the ancestors' visibility, and ignores
            // Enabled.
            if (isVisible == false || Opacity == 0)
                return null;

            if (ScreenRect.Contains(pt))
                return this;
            
            return null;
        }

        #region Event Raisers

        /// <summary>
        /// Raise Event Click !
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseClick(EventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        /// <summary>
        /// Raise Event DoubleClick !
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseDoubleClick(EventArgs e)
        {
            if (DoubleClick != null)
                DoubleClick(this, e);
        }

        /// <summary>
        /// Raise Event MouseEnter !
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseMouseEnter(MouseEventArgs e)
        {
            if (MouseEnter != null)
                MouseEnter(this, e);
        }

        /// <summary>
        /// Raise Event MouseLeave !
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseMouseLeave(MouseEventArgs e)
        {
            if (MouseLeave != null)
                MouseLeave(this, e);
        }
        /// <summary>
        /// Raise Event MouseDown !
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseMouseDown(MouseEventArgs e)
        {
            if (MouseDown != null)
                MouseDown(this, e);
        }

        /// <summary>
        /// Raise Event MouseUp !
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseMouseUp(MouseEventArgs e)
        {
            if (MouseUp != null)
                MouseUp(this, e);
        }

        /// <summary>
        /// Raise Event MouseWheel !
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseMouseWheel(MouseEventArgs e)
        {
            if (MouseWheel != null)
                MouseWheel(this, e);
        }

        /// <summary>
        /// Raise Event KeyPressed !
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseKeyPressed(KeyPressEventArgs e)
        {
            if (KeyPressed != null)
                KeyPressed(this, e);
        }

        /// <summary>
        /// Raise Event GotFocus !
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseGotFocus(EventArgs e)
        {
            if (GotFocus != null)
                GotFocus(this, e);
        }

        /// <summary>
        /// Raise Event LostFocus !
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseLostFocus(EventArgs e)
        {
            if (LostFocus != null)
                LostFocus(this, e);
        }

        /// <summary>
        /// Raise Event MouseMove !
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseMouseMove(MouseEventArgs e)
        {
            if (MouseMove != null)
                MouseMove(this, e);
        }
        #endregion

        /// <summary>
        /// Raises GotFocus
        /// </summary>
        public virtual void HandleGotFocus()
        {
            if (canFocus && hasFocus == false && isEnabled == true)
            {
                hasFocus = true;
                RaiseGotFocus(EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Raises LostFocus
        /// </summary>
        public virtual void HandleLostFocus()
        {
            if(canFocus && hasFocus)
            {
                hasFocus = false;
                RaiseLostFocus(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handle events that are called when the mouse enter's this control
        /// </summary>
        /// <remarks>
        /// Should raise MouseEnter answer
        /// </remarks>
        public virtual bool HandleMouseEnter(MouseEventArgs e)
        {
            // Reset mouse pressed flag. @see HandleMouseDown
            mouseButtonPressed = MouseButtons.None;

            RaiseMouseEnter(e);

            return true;
        }

        /// <summary>
        /// Handle events that are called when the mouse leaves this control
        /// </summary>
        /// <remarks>
        /// Raises MouseLeave
        /// </remarks>
        public virtual bool HandleMouseLeave(MouseEventArgs e)
        {
            // Reset mouse pressed flag. @see HandleMouseDown
            mouseButtonPressed = MouseButtons.None;

            RaiseMouseLeave(e);

            return true;
        }

        /// <summary>
        /// Handle events that are called when the mouse moves while over
        /// the control.
        /// </summary>
        /// <remarks>Raises MouseMove</remarks>
        public virtual bool HandleMouseMove(MouseEventArgs e)
        {
            RaiseMouseMove(e);

            return true;
        }

        /// <summary>
        /// Handle events that are called when a mouse button is pressed
        /// </summary>
        public virtual bool HandleMouseDown(MouseEventArgs e)
        {
            // Asks for focus before raising MouseDown, so handlers see the focus change first.
            // Needs a GuiManager, or this throws.
            if (canFocus && !hasFocus)
                GuiManager.RequestFocus(this);

            // Set the mouseButtonPressed flag, indicating
            // that we may raise the Click event.
            // @see HandleMouseUp
            mouseButtonPressed = e.Button;

            RaiseMouseDown(e);

            return true;
        }

        /// <summary>
        /// Handle events that are called when a mouse button is released
        /// </summary>
        public virtual bool HandleMouseUp(MouseEventArgs e)
        {
            // MouseUp is raised even when no click follows.
            RaiseMouseUp(e);

            // The Click is handled only if the same mouse button
            // was pressed over this element.
            if (mouseButtonPressed == e.Button)
            {
                HandleClick(e);
            }

            mouseButtonPressed = MouseButtons.None;

            return true;
        }

        /// <summary>
        /// Handle events that are called when the mouse button is clicked while over this control.
        /// </summary>
        /// <remarks>Raises Click</remarks>
        public virtual bool HandleClick(MouseEventArgs e)
        {
            // Checks only this element's own flags, not inherited Visible or Enabled, but Opacity
            // is inherited.
            if (isVisible == false || isEnabled == false || Opacity == 0)
                return false;

            int clickTime = System.Environment.TickCount;
            // A second click within 250 ms becomes a double click instead of a Click. The timer
            // then resets, so a third quick click counts as a single click again.
            if (unchecked((uint)(clickTime - lastClickTime)) < 250)
            {
                lastClickTime = 0;
                HandleDoubleClick(e);
            }
            else
            {
                lastClickTime = clickTime;
                RaiseClick(e);
            }

            return true;
        }

        /// <summary>
        /// Handle events that are called when mouse button is double clicked while over this control.
        /// </summary>
        /// <remarks>
        /// Raises DoubleClick
        /// </remarks>
        public virtual bool HandleDoubleClick(MouseEventArgs e)
        {
            if (isVisible == false || isEnabled == false || Opacity == 0)
                return false;

            RaiseDoubleClick(e);

            return true;
        }

        /// <summary>
        /// Handle events that are called when the scroll wheel moves while over this control.
        /// </summary>
        /// <remarks>
        /// Raises MouseWheel
        /// </remarks>
        public virtual bool HandleMouseWheel(MouseEventArgs e)
        {
            RaiseMouseWheel(e);

            return true;
        }

        /// <summary>
        /// Handle Key Strokes that are called when the design receives a Key event.
        /// </summary>
        /// <remarks>
        /// Raises KeyPressed
        /// </remarks>
        public virtual bool HandleKeyPress(KeyPressEventArgs e)
        {
            if (isVisible == false || isEnabled == false || Opacity == 0)
                return false;

            RaiseKeyPressed(e);
            return true;
        }

        public virtual void Dispose()
        {
            // The font reference is dropped without being disposed here.
            if (device != null)
            {
                device = null;
                font = null;
            }
        }

        public virtual void Update(float DeltaT)
        {

        }

        public virtual void Render()
        {

        }
    }
}
