/*
 * A user control that frames a GraphicsPanel drawing surface with 10-pixel ruler strips on the top
 * and left edges and a status bar below it. Nearly every public method forwards straight to the
 * panel: sprites, pen, text, fills and origin. The control paints the ruler ticks itself in
 * OnPaint, at the ruler boxes' bounds, and it hides those boxes on Load. Mouse moves over the
 * panel are deduplicated, reported through the TrackMouse event via the PositionChanged field, and
 * raised again as the control's own mouse events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using KPL.Extensibility;

internal class RulerCanvas : UserControl
{
    internal PictureBox HorizontalRuler;
    internal PictureBox VerticalRuler;
    internal StatusBar StatusBarControl;
    internal GraphicsPanel Picture;
    internal System.ComponentModel.Container Components;

    public RulerCanvas()
    {
        // Creates every child control that the other members dereference, so it must run before
        // any of them.
        InitializeComponent();

        // ResizeRedraw repaints the whole control on resize so the ruler ticks match the new size.
        // AllPaintingInWmPaint with UserPaint skips the separate background erase.
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
    }

    protected override void Dispose(bool disposing)
    {
        // Base disposal handles the child controls in Controls, so only the component container
        // needs explicit disposal here.
        if (disposing && Components != null)
        {
            Components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The fixed layout adds up: 10 + 820 = 830 wide and 10 + 550 + 25 = 585 high, the same as the
    /// control's size. BeginInit/EndInit and SuspendLayout/ResumeLayout stop layout from being
    /// recomputed after each property set.
    /// </summary>
    internal void InitializeComponent()
    {
        HorizontalRuler = new PictureBox();
        VerticalRuler = new PictureBox();
        StatusBarControl = new StatusBar();
        Picture = new GraphicsPanel();
        ((System.ComponentModel.ISupportInitialize)HorizontalRuler).BeginInit();
        ((System.ComponentModel.ISupportInitialize)VerticalRuler).BeginInit();
        SuspendLayout();
        // 
        // HRuler
        // 
        HorizontalRuler.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        HorizontalRuler.Location = new Point(10, 0);
        HorizontalRuler.Margin = new Padding(0);
        HorizontalRuler.Name = "HRuler";
        HorizontalRuler.Size = new Size(820, 10);
        HorizontalRuler.TabIndex = 1;
        HorizontalRuler.TabStop = false;
        HorizontalRuler.MouseMove += new MouseEventHandler(HandleHorizontalRulerMove);
        // 
        // VRuler
        // 
        VerticalRuler.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
        VerticalRuler.Location = new Point(0, 10);
        VerticalRuler.Margin = new Padding(0);
        VerticalRuler.Name = "VRuler";
        VerticalRuler.Size = new Size(10, 550);
        VerticalRuler.TabIndex = 2;
        VerticalRuler.TabStop = false;
        VerticalRuler.MouseMove += HandleVerticalRulerMove;
        // 
        // Statusbar
        // 
        StatusBarControl.Location = new Point(0, 560);
        StatusBarControl.Margin = new Padding(0);
        StatusBarControl.Name = "Statusbar";
        StatusBarControl.Size = new Size(830, 25);
        StatusBarControl.SizingGrip = false;
        StatusBarControl.TabIndex = 3;
        // 
        // Picture
        // 
        Picture.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        Picture.BackColor = Color.White;
        Picture.CausesValidation = false;
        Picture.Location = new Point(10, 10);
        Picture.Margin = new Padding(0);
        Picture.Name = "Picture";
        Picture.Size = new Size(820, 550);
        Picture.TabIndex = 4;
        Picture.MouseDown += HandlePictureMouseDown;
        Picture.MouseMove += HandlePictureMouseMove;
        Picture.MouseUp += HandlePictureMouseUp;
        // 
        // Canvas
        // 
        Controls.Add(Picture);
        Controls.Add(StatusBarControl);
        Controls.Add(VerticalRuler);
        Controls.Add(HorizontalRuler);
        Name = "Canvas";
        Size = new Size(830, 585);
        Load += new System.EventHandler(HandleLoad);
        ((System.ComponentModel.ISupportInitialize)HorizontalRuler).EndInit();
        ((System.ComponentModel.ISupportInitialize)VerticalRuler).EndInit();
        ResumeLayout(false);
    }

    //** Draw Rulers and hide them
    internal PositionChangedHandler PositionChanged;

    /// <summary>
    /// Coordinates are relative to the control that raised the move, so they are relative to the
    /// panel or the ruler and not to this control.
    /// </summary>
    public delegate void PositionChangedHandler(int x, int y);

    /// <summary>
    /// Add and remove lock on the instance so that concurrent subscriptions cannot overwrite each
    /// other's combined delegate.
    /// </summary>
    public event PositionChangedHandler TrackMouse
    {
        add { lock (this) { PositionChanged += value; } }
        remove { lock (this) { PositionChanged -= value; } }
    }

    internal void HandleLoad(object sender, System.EventArgs e)
    {
        // Once hidden, the ruler boxes get no mouse input, so their move handlers stay idle unless
        // the boxes are shown again.
        HorizontalRuler.Visible = false;
        VerticalRuler.Visible = false;
        ClearOverlay();
        RefreshPicture();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // Fills the 10x10 corner that neither ruler covers, since the horizontal ruler starts at
        // x=10 and the vertical ruler at y=10.
        e.Graphics.FillRectangle(SystemBrushes.Control, 0, 0, 10, 10);
        DrawHorizontalRuler(e);
        DrawVerticalRuler(e);
        // Called last so that Paint subscribers draw on top of the rulers.
        base.OnPaint(e);
    }

    /// <summary>
    /// Steps through each pixel of the ruler's width and offsets it by the ruler's left edge. Every
    /// 100 pixels it draws a full-height line; every other tenth pixel it draws a tick from
    /// Height-2 up to Height/2-1, which is y=8 to y=4 at height 10.
    /// </summary>
    internal void DrawHorizontalRuler(PaintEventArgs e)
    {
        var pen = new Pen(new SolidBrush(Color.Black), 1f);
        int left = HorizontalRuler.Bounds.Left;

        Graphics g = e.Graphics;

        g.FillRectangle(new SolidBrush(Color.FromArgb(250, 250, 250)), HorizontalRuler.Bounds);

        for (int i = 0, loopTo = HorizontalRuler.Width; i < loopTo; i++)
        {
            if (i % 100 == 0)
            {
                g.DrawLine(pen, i + left, 0, i + left, HorizontalRuler.Height);
            }
            else if (i % 10 == 0)
            {
                g.DrawLine(pen, i + left, HorizontalRuler.Height - 2, i + left, HorizontalRuler.Height / 2 - 1);
            }
        }
    }

    /// <summary>
    /// This is the horizontal ruler's logic turned sideways: minor ticks run from x=Width-2 to
    /// Width/2-1, which is 8 to 4 at width 10.
    /// </summary>
    internal void DrawVerticalRuler(PaintEventArgs e)
    {
        var pen = new Pen(new SolidBrush(Color.Black), 1f);
        int top = VerticalRuler.Bounds.Top;

        Graphics g = e.Graphics;

        g.FillRectangle(new SolidBrush(Color.FromArgb(250, 250, 250)), VerticalRuler.Bounds);

        for (int i = 0, loopTo = VerticalRuler.Height; i < loopTo; i++)
        {
            if (i % 100 == 0)
            {
                g.DrawLine(pen, 0, i + top, VerticalRuler.Width, i + top);
            }
            else if (i % 10 == 0)
            {
                g.DrawLine(pen, VerticalRuler.Width - 2, i + top, VerticalRuler.Width / 2 - 1, i + top);
            }
        }
    }

    internal void ClearOverlay()
    {
    }

    /// <summary>
    /// Client size minus the panel's client size. With the default layout that is 830x585 - 820x550
    /// = 10x35, where 35 is the ruler plus the status bar.
    /// </summary>
    internal Size BorderSize
    {
        get
        {
            return ClientRectangle.Size - PictureBounds.Size;
        }
    }

    internal Rectangle PictureBounds
    {
        get
        {
            return Picture.ClientRectangle;
        }
    }

    public void RefreshPicture()
    {
        Picture.InitializeGraphics();
    }

    /// <summary>
    /// This method and the sprite methods after it pass the sprite name straight to the panel.
    /// </summary>
    public bool SpritesOverlap(string lefthand, string righthand)
    {
        return Picture.SpritesOverlap(lefthand, righthand);
    }

    public void CreateSprite(string name, string url)
    {
        Picture.CreateSprite(name, url);
    }

    public void DestroySprite(string name)
    {
        Picture.DestroySprite(name);
    }

    public void ShowSprite(string name)
    {
        Picture.ShowSprite(name);
    }

    public void SetSpriteRotation(string name, int angle)
    {
        Picture.SetSpriteRotation(name, angle);
    }

    public void DisableSprite(string name)
    {
        Picture.DisableSprite(name);
    }

    public void MoveSpriteBy(string name, int dx, int dy)
    {
        Picture.MoveSpriteBy(name, dx, dy);
    }

    public void SetSpritePosition(string name, int x, int y)
    {
        Picture.SetSpritePosition(name, x, y);
    }

    public GraphicsPanel Panel
    {
        get
        {
            return Picture;
        }
    }

    public int StatusBarHeight()
    {
        return StatusBarControl.Height;
    }

    /// <summary>
    /// Client width minus the vertical ruler plus 2, so the default layout gives 830 - 10 + 2 =
    /// 822.
    /// </summary>
    public int CanvasWidth()
    {
        return ClientRectangle.Width - VerticalRuler.Width + 2;
    }

    public int CanvasHeight()
    {
        // With the default layout this is 585 - 10 - 25 = 550, the panel's height.
        return ClientRectangle.Height - HorizontalRuler.Height - StatusBarHeight();
    }

    public int OriginX
    {
        get
        {
            return Picture.OriginX;
        }
    }

    public int OriginY
    {
        get
        {
            return Picture.OriginY;
        }
    }

    public void SetOrigin(int x, int y, bool flipX, bool flipY)
    {
        Picture.SetOrigin(x, y, flipX, flipY);
    }

    public void FillRect(int x, int y, int w, int h, Color col)
    {
        Picture.FillRect(x, y, w, h, col);
    }

    public void CopyRegion(int fromX, int fromY, int w, int h, int toX, int toY)
    {
        Picture.CopyRegion(fromX, fromY, w, h, toX, toY);
    }

    public void SetStatus(string text)
    {
        // The status bar has no panels configured, so its Text is what appears.
        StatusBarControl.Text = text;
    }

    public void PrintText(string text, bool moveVertical)
    {
        Picture.PrintText(text, moveVertical);
    }

    public void DrawText(string text, int x, int y, int width, int height)
    {
        Picture.DrawText(text, x, y, width, height);
    }

    public void MovePenTo(int x, int y)
    {
        Picture.MovePenTo(x, y);
    }

    public void DrawRect(int w, int h, bool fill)
    {
        Picture.DrawRect(w, h, fill);
    }

    public void DrawEllipseAtPen(int w, int h, bool fill)
    {
        Picture.DrawEllipseAtPen(w, h, fill);
    }

    public void PenUp()
    {
        Picture.PenUp();
    }

    public void PenDown()
    {
        Picture.PenDown();
    }

    public Point PenLocation
    {
        get
        {
            return Picture.PenLocation;
        }
    }

    public void SetPenWidth(int width)
    {
        Picture.SetPenWidth(width);
    }

    public void ResetPenPoint()
    {
        Picture.ResetPenPoint();
    }

    public void PlotPoint(int x, int y)
    {
        Picture.PlotPoint(x, y);
    }

    public void ClearScreen(Color color)
    {
        Picture.ClearScreen(color);
    }

    public void SetPenColor(Color color)
    {
        Picture.SetPenColor(color);
    }

    public void MovePenBy(int dx, int dy)
    {
        Picture.MovePenBy(dx, dy);
    }

    public void DrawSegmentTo(int x, int y)
    {
        Picture.MovePenTo(x, y);
    }

    //** Mouse events

    internal int LastMouseX;
    /// <summary>
    /// Last position forwarded by HandlePictureMouseMove. Both start at 0, so a first move reported
    /// at exactly (0,0) is dropped as a repeat.
    /// </summary>
    internal int LastMouseY;

    /// <summary>
    /// The ruler handlers report one axis only and pass 0 for the other one.
    /// </summary>
    internal void HandleHorizontalRulerMove(object sender, MouseEventArgs e)
    {
        if (PositionChanged != null)
        {
            PositionChanged(e.X, 0);
        }
    }

    internal void HandleVerticalRulerMove(object sender, MouseEventArgs e)
    {
        if (PositionChanged != null)
        {
            PositionChanged(0, e.Y);
        }
    }

    /// <summary>
    /// Moves at an unchanged position return early, so neither TrackMouse subscribers nor MouseMove
    /// listeners see them.
    /// </summary>
    internal void HandlePictureMouseMove(object sender, MouseEventArgs e)
    {
        if (e.X == LastMouseX && e.Y == LastMouseY)
        {
            return;
        }
        // The position is stored before the event is raised, so any move a handler triggers
        // compares against the new point.
        LastMouseX = e.X;
        LastMouseY = e.Y;

        if (PositionChanged != null)
        {
            PositionChanged(e.X, e.Y);
        }

        // Raises this control's MouseMove with the same arguments, so its coordinates stay
        // relative to the panel, offset by 10 in each axis from this control's client area.
        OnMouseMove(e);
    }

    internal void HandlePictureMouseDown(object sender, MouseEventArgs e)
    {
        // Down and up are passed on unfiltered, also in panel-relative coordinates.
        OnMouseDown(e);
    }

    internal void HandlePictureMouseUp(object sender, MouseEventArgs e)
    {
        OnMouseUp(e);
    }
}
