using System;
using System.Collections.Generic;
using System.Drawing;
using KPL.Core.Libraries;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

/// <summary>
/// A class that wraps and image so it can be moved and rotated easily within a game.  Also supports easy pixel collision
/// detection.
/// </summary>
class Sprite2 : IDisposable, IComparable<Sprite2>
{
    #region Member Variables

    /// <summary>
    /// The sprite definition this sprite belongs to.
    /// </summary>
    internal SpriteLibrary.Sprite SpriteDef;
    /// <summary>
    /// The name of this sprite.
    /// </summary>
    public string Name = "";
    /// <summary>
    /// A rectangle representing the bounds of this sprite.
    /// </summary>
    public Rectangle Area = new Rectangle(0, 0, 0, 0);
    /// <summary>
    /// The panel that contains this sprite.
    /// </summary>
    public GraphicsPanel Container;
    /// <summary>
    /// A flag that determines if this object takes part in pixel collision.
    /// </summary>
    internal bool EnabledFlag = true;
    /// <summary>
    /// Sprite frame data.
    /// </summary>
    internal List<Image> Frames;
    /// <summary>
    /// The X position of this sprite.
    /// </summary>
    internal int PosX;
    /// <summary>
    /// The Y position of this sprite.
    /// </summary>
    internal int PosY;
    /// <summary>
    /// The layer (or z-index) of this sprite.
    /// </summary>
    internal int SortIndex;
    /// <summary>
    /// A flag that determines if this sprite can be hit tested.
    /// </summary>
    internal bool IsHitTestable = false;
    /// <summary>
    /// Used to make this sprite partially transparent.
    /// </summary>
    internal ImageAttributes ColorAttributes;
    /// <summary>
    /// The destination points (upper-left, upper-right, lower-left) used to draw this sprite.
    /// </summary>
    internal PointF[] Corners = new PointF[3];
    /// <summary>
    /// The point this sprite is rotated around.
    /// </summary>
    internal PointF OriginPoint;
    /// <summary>
    /// The opacity level of this sprite.
    /// </summary>
    internal float Alpha = 1F;
    /// <summary>
    /// The scale of this sprite.
    /// </summary>
    internal float ScaleFactorX = 1, ScaleFactorY = 1;
    /// <summary>
    /// The center point of this sprite's image.
    /// </summary>
    internal PointF CenterPoint;
    /// <summary>
    /// The rotation value of this sprite.
    /// </summary>
    internal float RotationAngle;
    /// <summary>
    /// The base angle of this sprite.
    /// </summary>
    internal float BaseAngle;
    /// <summary>
    /// A flag that determines if this sprite should animate or not.
    /// </summary>
    internal bool TimelineActive;
    /// <summary>
    /// An alpha mask that contains the current drawn area of this sprite and its image.
    /// </summary>
    internal AlphaMask MaskBuffer;
    /// <summary>
    /// The index of the currently visible frame in the Frames collection.
    /// </summary>
    internal int FrameIndex;
    /// <summary>
    /// A flag that determines if the sprite will repeat this animation or not.
    /// </summary>
    internal bool IsLooping;
    /// <summary>
    /// An integer Array that represents a timing sequence for playing frames.
    /// </summary>
    internal int[] FrameTimes = null;
    /// <summary>
    /// The tick count at which the current frame was shown.
    /// </summary>
    internal int LastTick;
    /// <summary>
    /// The rectangle of the image that will be drawn.
    /// </summary>
    internal RectangleF LocalBounds;
    /// <summary>
    /// A flag that is used to determine if we should recalculate the transformation.
    /// </summary>
    internal bool Dirty = true;
    /// <summary>
    /// Determines if a point has been set to offset the sprite by.
    /// </summary>
    internal bool OffsetPending;
    /// <summary>
    /// A PointF value that represents a point to offset the sprite by.
    /// </summary>
    internal PointF PendingOffset;

    #endregion

    #region Constructors and Finalizers

    /// <summary>
    /// Creates a new Sprite instance.
    /// </summary>
    private Sprite2()
    { }

    /// <summary>
    /// Creates a new Sprite instance.
    /// </summary>
    /// <param name="Name">The name of the sprite.</param>
    /// <param name="Filename">The image file to use to initialize the sprite. The file is loaded through the image cache.</param>
    public Sprite2(string Name, string Filename)
    {
        this.Name = Name;
        this.Initialize(ImageCache.GetImage(Filename));
    }

    /// <summary>
    /// Creates a new Sprite instance.
    /// </summary>
    /// <param name="Name">The name of the sprite.</param>
    /// <param name="BaseImage">An image to be used as the sprite's first frame.</param>
    internal Sprite2(string Name, Image BaseImage)
    {
        this.Name = Name;
        this.Initialize(BaseImage);
    }

    internal void Initialize(Image BaseImage)
    {
        Corners = new PointF[]{
			new PointF(0, 0),
			new PointF(BaseImage.Width, 0),
			new PointF(0, BaseImage.Height)
		};
        FrameDimension dim = new FrameDimension(BaseImage.FrameDimensionsList[0]);
        int FrameCount = BaseImage.GetFrameCount(dim);
        FrameIndex = 0;
        //make sure we don't animate by default
        IsLooping = false;
        TimelineActive = false;
        FrameTimes = null;
        LastTick = Environment.TickCount;
        LocalBounds = new RectangleF(0, 0, BaseImage.Width, BaseImage.Height);
        GraphicsUnit pxl = GraphicsUnit.Pixel;
        //load all frames into the list
        Frames = new List<Image>(FrameCount);
        for (int i = 0; i < FrameCount; i++)
        {
            try
            {
                // Frame selection changes which frame the Bitmap constructor copies from
                // BaseImage. Frames must therefore be selected and copied one at a time, in this
                // order.
                BaseImage.SelectActiveFrame(dim, i);
                Bitmap Img = new Bitmap(BaseImage);
                // Every loaded frame is converted to premultiplied 32-bit ARGB, the same format as
                // the collision mask bitmap.
                Img = Img.Clone(Img.GetBounds(ref pxl), PixelFormat.Format32bppPArgb);
                Frames.Add(Img);
            }
            catch (Exception ex)
            {
                //log the error
                ErrorLogger.LogMessage(ResourceStrings.GetFormattedMessage("Sprite", "FrameLoadError", "There was an error loading frame {0} of sprite {1}: {2}", new object[] { i + 1, this.Name, ex.Message }));
            }
        }
        //initialize our various properties
        this.Bounds = this.GetFrameRect();
        MaskBuffer = new AlphaMask(this);
    }

    #endregion

    #region Class properties

    /// <summary>
    /// The point this sprite is rotated around.
    /// </summary>
    internal PointF Origin
    {
        get { return OriginPoint; }
        set { OriginPoint = value; }
    }

    /// <summary>
    /// The currently visible Image in this Sprite.
    /// </summary>
    internal Image CurrentFrameImage
    {
        get
        {
            return Frames[FrameIndex];
        }
    }

    /// <summary>
    /// The sprite definition that this sprite belongs to.
    /// </summary>
    internal SpriteLibrary.Sprite Definition
    {
        get { return SpriteDef; }
        set { SpriteDef = value; }
    }

    /// <summary>
    /// A rectangle representing the area that this sprite is contained in.
    /// </summary>
    internal Rectangle Bounds
    {
        //gets or sets the representative rectangle of this sprite.  Take care when setting this value manually!
        get
        {
            // The getter recomputes a stale transform, while the setter stores the value without
            // any recalculation.
            if (Dirty) this.UpdateTransform();
            return this.Area;
        }
        set
        {
            this.Area = value;
        }
    }

    /// <summary>
    /// The base angle of this sprite, kept between 0-360 degrees.
    /// </summary>
    internal float Angle
    {
        get { return BaseAngle; }
        set { BaseAngle = this.NormalizeAngle(value); }
    }

    /// <summary>
    /// Obtains the attached alpha mask for this sprite. Using this within your loop is an easy way to determine
    /// collision.
    /// </summary>
    internal AlphaMask Mask
    {
        get
        {
            if (MaskBuffer.IsDirty) MaskBuffer.Rebuild();
            return this.MaskBuffer;
        }
    }

    /// <summary>
    /// The opacity of this sprite, where 1 is fully opaque.
    /// </summary>
    public float Opacity
    {
        get { return Alpha; }
        set
        {
            if (Alpha == value)
            {
                return;
            }
            Alpha = value;
            // A fresh ImageAttributes with no matrix draws the image unchanged. This is what is
            // used when the opacity returns to 1.
            ColorAttributes = new ImageAttributes();
            if (value != 1F)
            {
                // A new ColorMatrix starts as the identity. Only Matrix33 changes, which scales
                // each pixel's alpha. For example, 0.5 halves it.
                ColorMatrix matrix = new ColorMatrix();
                matrix.Matrix00 = matrix.Matrix11 = matrix.Matrix22 = matrix.Matrix44 = 1F;
                matrix.Matrix33 = value;
                ColorAttributes.SetColorMatrix(matrix);
            }
            this.Invalidate(new Rectangle[] { this.Bounds });
        }
    }

    /// <summary>
    /// The center point of this sprite's image, relative to the sprite.
    /// </summary>
    internal PointF ImageCenter
    {
        get { return CenterPoint; }
    }

    /// <summary>
    /// The center point of the Image in this sprite.
    /// </summary>
    public PointF ScreenCenter
    {
        //returns the center point of this sprite, should only be used for display purposes
        get
        {
            PointF temp = CenterPoint;
            temp.X += this.X;
            temp.Y += this.Y;
            return temp;
        }
    }

    /// <summary>
    /// A flag that determines if this sprite is animating or not.
    /// </summary>
    public bool HasTimeline
    {
        //determines if the sprite is animating or not
        get { return TimelineActive; }
        set { TimelineActive = value; }
    }

    /// <summary>
    /// The layer (or z-index) for this sprite.
    /// </summary>
    public int Order
    {
        get { return SortIndex; }
        set { SortIndex = value; }
    }

    /// <summary>
    /// A flag that determines if this sprite takes part in pixel collision.
    /// </summary>
    public bool Enabled
    {
        get { return EnabledFlag; }
        set
        {
            // Enabling forces the mask to be rebuilt on the next Mask read. Disabling
            // clears the flag, because PixelCollidesWith returns early for disabled sprites.
            MaskBuffer.IsDirty = value;
            EnabledFlag = value;
        }
    }

    /// <summary>
    /// The number of frames in this sprite.
    /// </summary>
    public int FrameCount
    {
        get { return Frames.Count; }
    }

    /// <summary>
    /// A flag that determines if this sprite will repeat its animation or not.
    /// </summary>
    public bool Looping
    {
        get { return IsLooping; }
        set { IsLooping = value; }
    }

    /// <summary>
    /// The actively visible frame in this sprite (as an integer).
    /// </summary>
    public int ActiveFrame
    {
        // This is 1-based, the same numbering SetFrameNumber accepts.
        get { return FrameIndex + 1; }
    }

    /// <summary>
    /// Sets which frame is the currently visible frame in this sprite.
    /// </summary>
    /// <param name="Number">The number of the new frame to set visible.</param>
    public void SetFrameNumber(int Number)
    {
        // Out-of-range numbers leave the current frame as it is. The exception thrown below is
        // caught here and never reaches the caller.
        try
        {
            // Frame numbers are 1-based, while FrameIndex is 0-based.
            if ((Number >= 1) && (Number <= this.FrameCount))
            {
                FrameIndex = Number - 1;
                MaskBuffer.IsDirty = true;
                LocalBounds = new RectangleF(0, 0, this.Width, this.Height);
                //update the sprite's display area
                this.Invalidate(new Rectangle[] { this.Bounds });
            }
            else
            {
                //invalid frame number
                string Msg = ResourceStrings.GetFormattedMessage("Sprite", "SetFrameInvalidFrameNumber", "Invalid frame number: Image {0} contains {1} frames.", new object[] { this.Name, this.FrameCount });
                throw new Exception(Msg);
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// The sprite's X position.
    /// </summary>
    public int X
    {
        //gets or sets the x position for this sprite.
        get { return PosX; }
        // RefreshArea runs UpdateTransform immediately and then sets Dirty again, so the next
        // Bounds read recomputes once more.
        set { Dirty = (value != PosX); PosX = value; this.RefreshArea(); }
    }

    /// <summary>
    /// The sprite's Y position.
    /// </summary>
    public int Y
    {
        //gets or sets the y position for this sprite.
        get { return PosY; }
        set { Dirty = (value != PosY); PosY = value; this.RefreshArea(); }
    }

    /// <summary>
    /// Horizontal scale for this sprite.
    /// </summary>
    public float ScaleX
    {
        //gets or sets the horizontal scale of the sprite
        get { return ScaleFactorX; }
        set
        {
            Dirty = (ScaleFactorX != value);
            ScaleFactorX = value;
        }
    }

    /// <summary>
    /// Vertical scale for this sprite.
    /// </summary>
    public float ScaleY
    {
        //gets or sets the vertical scale of the sprite
        get { return ScaleFactorY; }
        set
        {
            Dirty = (ScaleFactorY != value);
            ScaleFactorY = value;
        }
    }

    /// <summary>
    /// Rotation value for this sprite.
    /// </summary>
    public float Rotation
    {
        //gets or sets the rotation value of this sprite.
        get { return RotationAngle; }
        set { this.SetRotation(value); }
    }

    /// <summary>
    /// Clone method that creates a new sprite instance that is held by this sprite instance's container.
    /// </summary>
    /// <returns>A new Sprite instance with the same data as this sprite.</returns>
    public Sprite2 Duplicate()
    {
        // The constructor copies frame 0 to build a valid initial state. Its frame list is then
        // replaced below.
        Sprite2 copySprite = new Sprite2(Guid.NewGuid().ToString(), Frames[0]);
        copySprite.Area = Area;
        copySprite.EnabledFlag = EnabledFlag;
        copySprite.CenterPoint = CenterPoint;
        copySprite.FrameIndex = FrameIndex;
        copySprite.BaseAngle = BaseAngle;
        copySprite.RotationAngle = RotationAngle;
        // Each frame is copied, so disposing either sprite leaves the other's frames intact, and
        // in-place edits such as FillColor, FlipHorizontal or MakeTransparent show in one only.
        copySprite.Frames = this.Frames.ConvertAll(frame => (Image)frame.Clone());
        copySprite.ColorAttributes = new ImageAttributes();
        copySprite.Corners = (PointF[])this.Corners.Clone();
        copySprite.TimelineActive = TimelineActive;
        copySprite.LastTick = this.LastTick;
        copySprite.PosX = this.PosX;
        copySprite.MaskBuffer = new AlphaMask(copySprite);
        copySprite.Dirty = true;
        copySprite.Container = this.Container;
        copySprite.IsLooping = this.IsLooping;
        copySprite.OriginPoint = this.OriginPoint;
        copySprite.ScaleFactorX = this.ScaleFactorX;
        copySprite.ScaleFactorY = this.ScaleFactorY;
        copySprite.LocalBounds = this.LocalBounds;
        copySprite.PosY = this.PosY;
        copySprite.IsHitTestable = this.IsHitTestable;
        copySprite.SortIndex = this.SortIndex;
        //set the transparency
        copySprite.Opacity = this.Alpha;
        if (this.FrameTimes != null)
        {
            copySprite.FrameTimes = (int[])this.FrameTimes.Clone();
        }
        else
        {
            copySprite.FrameTimes = null;
        }

        //add the sprite to our container
        Container.Sprites.Add(copySprite);
        //return the new sprite
        return copySprite;
    }

    /// <summary>
    /// Crops the current frame's image to the given rectangle.
    /// </summary>
    /// <param name="X">The x coordinate to set the rectangle's x value to. This coordinate will be relative to the current frame of this sprite.</param>
    /// <param name="Y">The y coordinate to set the rectangle's y value to. This coordinate will be relative to the current frame of this sprite.</param>
    /// <param name="Width">The width of the rectangle. Only the width of the image will be taken if larger than this sprite's image.</param>
    /// <param name="Height">The height of the rectangle. Only the height of the image will be taken if larger than this sprite's image.</param>
    public void Crop(int X, int Y, int Width, int Height)
    {
        Bitmap ImageToCrop = (Bitmap)this.CurrentFrameImage;
        Rectangle cropArea = new Rectangle(X, Y, Width, Height);
        Rectangle imageArea = new Rectangle(0, 0, ImageToCrop.Width, ImageToCrop.Height);
        // A rectangle with no overlap at all is rejected first. Otherwise it is clipped to the
        // image. For example, cropping a 100×50 image to (80,40,50,50) gives (80,40,20,10).
        if (!imageArea.IntersectsWith(cropArea))
        {
            throw new Exception(ResourceStrings.GetFormattedMessage("Sprite", "CropAreaInvalid", "The specified rectangle is not part of the image rectangle {0}", new object[] { imageArea }));
        }
        cropArea.Intersect(imageArea);
        // The IsEmpty check catches zero-width or zero-height requests that survive the
        // intersection.
        if (cropArea.IsEmpty)
        {
            throw new Exception(ResourceStrings.GetFormattedMessage("Sprite", "CropAreaEmpty", "The specified rectangle is empty", new object[0]));
        }
        //extract the bits of the image within the rectangle we should crop
        Bitmap Temp = ImageToCrop.Clone(cropArea, this.CurrentFrameImage.PixelFormat);
        //clone the data back into our image frames list
        Frames[FrameIndex] = Temp;
    }

    /// <summary>
    /// Adds a new frame from an external location (like an image editor) to this sprite.
    /// </summary>
    /// <param name="Image">The image to add as a new frame.</param>
    public void AddFrame(Image Image)
    {
        // Crop, MakeTransparent and MakeTransparentAt cast frames to Bitmap, so other Image types
        // are copied into a Bitmap. Bitmap instances are stored as the same reference.
        if (Image is Bitmap)
        {
            Frames.Add(Image);
        }
        else
        {
            Frames.Add(new Bitmap(Image));
        }
    }

    public void RemoveFrame(int frameIndex)
    {
        if (Frames.Count == 1)
        {
            throw new Exception(ResourceStrings.GetFormattedMessage("Sprite", "CannotRemoveLastFrame", "You may not remove the only frame in a Sprite", new object[0]));
        }
        // frameIndex is 1-based here, like SetFrameNumber.
        if ((frameIndex >= 1) && (frameIndex <= this.FrameCount))
        {
            //remove the frame
            this.Frames.RemoveAt(frameIndex - 1);
            // If the visible frame no longer exists, the last remaining frame is shown. For
            // example, with 3 frames showing index 2, removing frame 3 leaves index 1.
            if (this.FrameIndex >= this.Frames.Count)
            {
                this.FrameIndex = this.Frames.Count - 1;
            }
            //Provide this sprite with new corner points
            this.Corners = new PointF[]{
			    new PointF(0, 0),
			    new PointF(this.Width, 0),
			    new PointF(0, this.Height)
		    };
            //update the destination rectangle
            this.LocalBounds = new RectangleF(0, 0, this.Width, this.Height);
            //tell the sprite to recalculate its transformation
            Dirty = true;
        }
        else
        {
            //invalid frame number
            string Msg = ResourceStrings.GetFormattedMessage("Sprite", "InvalidFrameNumber", "Invalid frame number: Image {0} contains {1} frames.", new object[] { this.Name, this.FrameCount });
            throw new Exception(Msg);
        }
    }

    /// <summary>
    /// Stores an offset point and moves the sprite to the given coordinates.  The sprite is shifted by half its size on the next transformation update.
    /// </summary>
    /// <param name="X">A float value to set the x coordinate with.</param>
    /// <param name="Y">A float value to set the y coordinate with.</param>
    public void Offset(float X, float Y)
    {
        PendingOffset = new PointF(X, Y);
        OffsetPending = true;
        // The sprite is placed at (X, Y) and then shifted up-left by half its frame size on the
        // next transform. For example, a 40×20 frame with Offset(100, 100) ends at (80, 90).
        this.SetPosition((int)X, (int)Y);
    }

    /// <summary>
    /// Erases the sprite's image data and sets the color of the sprite to the specified color.
    /// </summary>
    /// <param name="EraseWith">The color to fill this sprite's image data.</param>
    public void FillColor(Color EraseWith)
    {
        using (Graphics g = Graphics.FromImage(this.CurrentFrameImage))
        {
            g.Clear(EraseWith);
        }
    }

    /// <summary>
    /// Determines if a pixel located at the given coordinates would hit this sprite, only in 2D.
    /// </summary>
    /// <param name="X">The X coordinate to test.</param>
    /// <param name="Y">The Y coordinate to test.</param>
    /// <returns>True if a hit was detected.  False if no collidable pixels where in the area.</returns>
    /// <remarks>If HitTestable is set to False or the sprite is fully transparent, this method will always return False.</remarks>
    public bool HitTest(int X, int Y)
    {
        if (!this.IsHitTestable || this.Alpha == 0)
        {
            return false;
        }
        if (this.Dirty) this.UpdateTransform();
        Rectangle bounds = this.Bounds;
        if (!bounds.Contains(X, Y))
        {
            return false;
        }
        // The point is converted to mask coordinates, because the mask's pixel (0, 0) is the
        // upper-left corner of Bounds.
        X -= this.Bounds.X;
        Y -= this.Bounds.Y;
        return this.Mask.GetAlpha(X, Y) > 0;
    }

    /// <summary>
    /// Determines if two sprite objects have intersected by detecting if their abstract bounding rectangles have bounded.
    /// </summary>
    /// <param name="Target">A Sprite object to compare this sprite to.</param>
    /// <returns>True if the bounding rectangles of both sprites intersected.  False if not.</returns>
    public bool CollidesBounds(Sprite2 Target)
    {
        return this.Bounds.IntersectsWith(Target.Bounds);
    }

    /// <summary>
    /// Flips the image data in this sprite 180 degrees on the horizontal axis.
    /// </summary>
    public void FlipHorizontal()
    {
        this.Dirty = true;
        foreach (Image im in this.Frames)
        {
            im.RotateFlip(RotateFlipType.RotateNoneFlipX);
        }
    }

    /// <summary>
    /// Flips the image data in this sprite 180 degrees on the vertial axis.
    /// </summary>
    public void FlipVertical()
    {
        this.Dirty = true;
        foreach (Image im in this.Frames)
        {
            // Rotating 180 degrees and then mirroring on X leaves the image mirrored top to
            // bottom.
            im.RotateFlip(RotateFlipType.Rotate180FlipX);
        }
    }

    /// <summary>
    /// Performs a more advanced hit test between two sprites.
    /// </summary>
    /// <remarks>Supports arbitrary rotation and alpha-channel based hit testing.  This method is slower than its
    /// counterpart CollidesBounds.</remarks>
    /// <param name="target">The target sprite to check for collision.</param>
    /// <returns>True if a hit is made.  False if no hit is made.</returns>
    public bool PixelCollidesWith(Sprite2 target)
    {
        if (this.EnabledFlag == false || target.Enabled == false || this.HitTestable == false || target.HitTestable == false)
        {
            return false;
        }
        // This runs after the flag checks, so a sprite never reports a collision with itself.
        if (target == this)
        {
            return false;
        }
        Rectangle PolyBound1 = Rectangle.Intersect(this.Bounds, target.Bounds);
        if (PolyBound1.IsEmpty)
        {
            return false;
        }
        // These are the intersection's position inside each sprite's mask. For example, this
        // Bounds (10,10,20,20) and target (25,15,20,20) intersect at (25,15,5,15), giving origins
        // (15,5) and (0,0).
        Point PolyOrigin1 = new Point((PolyBound1.X - this.Bounds.X), (PolyBound1.Y - this.Bounds.Y));
        Point PolyOrigin2 = new Point((PolyBound1.X - target.Bounds.X), (PolyBound1.Y - target.Bounds.Y));
        AlphaMask path1 = this.Mask;
        AlphaMask path2 = target.Mask;
        for (int j = 0; j < PolyBound1.Height; j++)
        {
            for (int i = 0; i < PolyBound1.Width; i++)
            {
                Byte pixelByte1 = path1.GetAlpha((i + PolyOrigin1.X), (j + PolyOrigin1.Y));
                Byte pixelByte2 = path2.GetAlpha((i + PolyOrigin2.X), (j + PolyOrigin2.Y));
                // A hit needs both masks to have a non-zero alpha at the same screen pixel. The
                // scan stops at the first such pixel.
                if ((pixelByte1 > 0) && (pixelByte2 > 0))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Moves this sprite by the given number of pixels.
    /// </summary>
    /// <param name="dx">The number of pixels to move this sprite on the X axis.</param>
    /// <param name="dy">The number of pixels to move this sprite on the Y axis.</param>
    public void Move(int dx, int dy)
    {
        this.SetPosition(PosX + dx, PosY + dy);
    }

    /// <summary>
    /// Sets the X and Y properties of this sprite to the specified arguments.
    /// </summary>
    /// <param name="x">X coordinate to set.</param>
    /// <param name="y">Y coordinate to set.</param>
    public void SetPosition(int x, int y)
    {
        Dirty = ((x != PosX) || (y != PosY));
        PosX = x;
        PosY = y;
    }

    /// <summary>
    /// Sets the horizontal and vertical scale of this sprite.
    /// </summary>
    /// <param name="dx">The horizontal scale.</param>
    /// <param name="dy">The vertical scale.</param>
    public void SetScale(float dx, float dy)
    {
        Dirty = ((ScaleFactorX != dx) || (ScaleFactorY != dy));
        ScaleFactorX = dx;
        ScaleFactorY = dy;
    }

    /// <summary>
    /// The amount that is added to the current rotation will rotate the sprite clockwise.
    /// </summary>
    /// <param name="Amount">The amount to rotate this sprite by in degrees.</param>
    public void Rotate(float Amount)
    {
        this.SetRotation(RotationAngle + Amount);
    }

    /// <summary>
    /// Sets the rotation of the sprite.
    /// </summary>
    /// <param name="Amount">The new rotation of this sprite in degrees.</param>
    public void SetRotation(float Amount)
    {
        //register the previous location as dirty region so it will be redrawn
        Rectangle[] RegionsToRedraw = new Rectangle[] { this.Area };
        this.Invalidate(RegionsToRedraw);
        //update the rotation
        Amount = this.NormalizeAngle(Amount);
        Dirty = true;
        RotationAngle = Amount;
    }

    /// <summary>
    /// Per-frame update: a sprite whose definition has a timeline follows it, any other sprite
    /// only brings its transformation up to date.
    /// </summary>
    internal void Update()
    {
        if (this.SpriteDef != null && this.SpriteDef.AnimationTimeline != null)
            this.SyncWithTimeline();
        else
            this.UpdateIfDirty();
    }

    /// <summary>
    /// Recalculates the transformation if it is out of date.
    /// </summary>
    internal void UpdateIfDirty()
    {
        if (Dirty) this.UpdateTransform();
    }

    /// <summary>
    /// Ensures numeric purity of the given rotation integer to between 0-360 degrees.
    /// </summary>
    /// <param name="Amount">The amount to rotate this sprite by in degrees.</param>
    /// <returns>A safe rotation value that is between 0-360 degrees.</returns>
    internal float NormalizeAngle(float Amount)
    {
        // At most one turn of 360 is added or removed. For example, -30 becomes 330 and 400
        // becomes 40.
        if (Amount < 0)
        {
            Amount += 360;
        }
        else if (Amount > 360)
        {
            Amount -= 360;
        }
        return Amount;
    }

    /// <summary>
    /// Gets the point this sprite is rotated around.
    /// </summary>
    internal PointF GetOrigin()
    {
        return OriginPoint;
    }

    /// <summary>
    /// Updates this sprite object's internal transformation.
    /// </summary>
    /// <remarks>Only called if this.Dirty == true</remarks>
    internal void UpdateTransform()
    {
        // Dirty is cleared before anything else because the Bounds getter calls UpdateTransform
        // while Dirty is set; clearing it later would make the Bounds read below recurse back
        // into this method.
        Dirty = false;
        //corners always start at 0 so the matrix transform works out; they are the frame's own
        //size, since Bounds already holds the last transform's result
        PointF[] destPoints = {
            new PointF(0, 0), 
            new PointF(this.Width, 0),
            new PointF(0, this.Height), 
            new PointF(this.Width, this.Height)
        };
        //update center
        CenterPoint = new PointF(this.Width / 2.0F * this.ScaleFactorX, this.Height / 2.0F * this.ScaleFactorY);
        int x = this.PosX;
        int y = this.PosY;
        float rotate = this.RotationAngle;
        //hack for negatively scaling object
        if (this.ScaleFactorX < 0)
        {
            // A negative scale mirrors the image to the left of the anchor, so the anchor is
            // pushed right by the scaled width. For example, width 30 and ScaleX -2 add 60 to x.
            // The int cast truncates, so a scale of -0.5 adds nothing.
            x += (this.Width * (int)Math.Abs(this.ScaleFactorX));
            // Each mirrored axis reverses the rotation direction, so two negative axes cancel out
            // and leave the sign unchanged.
            rotate = -rotate;
        }
        if (this.ScaleFactorY < 0)
        {
            y += (this.Height * (int)Math.Abs(this.ScaleFactorY));
            rotate = -rotate;
        }
        //translate, then rotate around the origin point, then scale
        Matrix buildTransform = new Matrix();
        // Matrix calls prepend by default, so points are transformed in reverse call order: scaled
        // first, then rotated around the origin point, then translated to the sprite position.
        buildTransform.Translate(x, y);
        if (this.RotationAngle != 0)
        {
            buildTransform.RotateAt(rotate, this.GetOrigin());
        }
        if (this.ScaleFactorX != 1 || this.ScaleFactorY != 1)
        {
            buildTransform.Scale(this.ScaleFactorX, this.ScaleFactorY);
        }
        //now transform our points
        buildTransform.TransformPoints(destPoints);
        if (this.ScaleFactorX != 1 || this.ScaleFactorY != 1)
        {
            PointF[] nudgePoint = new PointF[] { this.CenterPoint };
            buildTransform.TransformPoints(nudgePoint);
            this.CenterPoint = nudgePoint[0];
        }
        //make the rectangle a bit bigger (inflating it) to account for quick rotations in the collision detection system.
        Rectangle fullRect = this.Bounds;
        fullRect.Inflate(new System.Drawing.Size(3, 3));
        // The pending offset shifts every corner back by half the current frame size. The matching
        // change to PosX and PosY happens further down, so later transforms stay in the same
        // place.
        if (this.OffsetPending)
        {
            for (int i = 0; i < destPoints.Length; i++)
            {
                destPoints[i].X -= this.Width / 2;
                destPoints[i].Y -= this.Height / 2;
            }
        }
        //obtain a rectangle that contains the outer most points from the destPoints array
        this.Bounds = this.GetBoundingRect(destPoints);
        this.MaskBuffer.IsDirty = true;
        //handle the sprite offset
        if (this.OffsetPending)
        {
            // The flag is cleared once the shift has been applied to the position, so the
            // half-size shift happens only once per Offset call.
            this.OffsetPending = false;
            PosX -= (this.Width / 2);
            PosY -= (this.Height / 2);
        }
        this.CenterPoint = new PointF((this.Area.Right - this.Area.Left) / 2F, (this.Area.Bottom - this.Area.Top) / 2F);
        // DrawImage takes three points (upper-left, upper-right, lower-left) as a parallelogram.
        // The fourth corner is only used to compute the bounding rectangle.
        Array.Copy(destPoints, 0, this.Corners, 0, 3);
        //register the combined rectangle as dirty area so the previous location will be rendered
        Rectangle[] RegionsToRedraw = new Rectangle[] { fullRect, this.Bounds };
        this.Invalidate(RegionsToRedraw);
    }

    /// <summary>
    /// Returns a rectangle that represents the visible pixels of this sprite alone, no offset applied.
    /// </summary>
    internal Rectangle GetHitBounds()
    {
        return this.Mask.GetOpaqueBounds();
    }

    /// <summary>
    /// Obtains a Rectangle from an array of points.
    /// </summary>
    /// <param name="clipPoints">An array of points to obtain the rectangle from.</param>
    /// <returns>A Rectangle instance.</returns>
    internal Rectangle GetBoundingRect(PointF[] clipPoints)
    {
        //find the farthest outside borders of the given points
        //and return a rectangle based on these values.
        double xMin = clipPoints[0].X;
        // The lowest and highest X and Y over all points form the rectangle. The int casts
        // truncate toward zero: X from -3.5 to 12.2 gives Left -3 and Width 15. The array must not
        // be empty.
        double xMax = clipPoints[0].X;
        double yMin = clipPoints[0].Y;
        double yMax = clipPoints[0].Y;
        for (int i = 0; i < clipPoints.Length; i++)
        {
            xMin = Math.Min(xMin, clipPoints[i].X);
            xMax = Math.Max(xMax, clipPoints[i].X);
            yMin = Math.Min(yMin, clipPoints[i].Y);
            yMax = Math.Max(yMax, clipPoints[i].Y);
        }
        return new Rectangle((int)xMin, (int)yMin, (int)(xMax - xMin), (int)(yMax - yMin));
    }

    /// <summary>
    /// A flag that determines if this sprite takes part in hit testing and pixel collision.
    /// </summary>
    public bool HitTestable
    {
        get
        {
            return this.IsHitTestable;
        }
        set
        {
            if (this.IsHitTestable == value)
            {
                //short circuit
                return;
            }
            this.IsHitTestable = value;
            // Marking the transform dirty also marks the mask for rebuilding on the next
            // transform.
            this.Dirty = true;
            //redraw
            this.Invalidate(new Rectangle[] { this.Bounds });
        }
    }

    /// <summary>
    /// Recalculates this sprite's transformation and redraws its area.
    /// </summary>
    internal void RefreshArea()
    {
        UpdateTransform();
        //register the rectangle as dirty area so it will be rendered
        Rectangle[] RegionsToRedraw = new Rectangle[] { this.Area };
        this.Invalidate(RegionsToRedraw);
        Dirty = true;
    }

    /// <summary>
    /// Draws this sprite onto a graphics object using its XY coordinate system.
    /// </summary>
    /// <param name="Target">A Graphics object to draw this sprite onto.</param>
    public void Draw(Graphics Target)
    {
        // The transform is brought up to date first, so Corners matches the current position,
        // scale and rotation before the frame is drawn.
        if (this.Dirty) this.UpdateTransform();
        if (this.TimelineActive) this.AdvanceTimeline();
        // LocalBounds selects the source pixels, which are mapped onto the Corners parallelogram.
        // libgdiplus leaves the world transform out when drawing onto points, so the corners are
        // mapped through it here and drawn with the identity transform.
        PointF[] corners = (PointF[])Corners.Clone();
        Matrix transform = Target.Transform;
        if (!transform.IsIdentity) { transform.TransformPoints(corners); Target.ResetTransform(); }
        Target.DrawImage(this.Frames[this.FrameIndex], corners, LocalBounds, GraphicsUnit.Pixel, ColorAttributes);
        if (!transform.IsIdentity) Target.Transform = transform;
    }

    /// <summary>
    /// Sets the animation timeline of this sprite.
    /// </summary>
    /// <param name="Loop">True to repeat the animation, False to play it once.</param>
    /// <param name="FrameTimes">An array of integer values representing frame switching times. An empty array stops the animation.</param>
    public void SetTimeline(bool Loop, int[] FrameTimes)
    {
        this.IsLooping = Loop;
        // An empty array turns the animation off. Any other array turns it on, and
        // SetFrameNumber(1) below restarts it from the first frame.
        this.TimelineActive = FrameTimes.Length > 0;
        //check for valid frame count
        if (FrameTimes.Length > Frames.Count)
        {
            string msg;
            msg = ResourceStrings.GetFormattedMessage("Sprite", "InvalidTimelineFrameCount", "You cannot set a timeline with {0} frames when the image only has {1} frames.", new object[] { FrameTimes.Length, Frames.Count });
            throw new Exception(msg);
        }
        this.FrameTimes = FrameTimes;
        this.SetFrameNumber(1);
    }

    /// <summary>
    /// Gets the width of the image of this sprite.
    /// </summary>
    public int Width
    {
        get { return this.CurrentFrameImage.Width; }
    }

    /// <summary>
    /// Gets the height of the image of this sprite.
    /// </summary>
    public int Height
    {
        get { return this.CurrentFrameImage.Height; }
    }

    /// <summary>
    /// Updates the frame of the active image if HasTimeline is set to True.
    /// </summary>
    internal void AdvanceTimeline()
    {
        // Environment.TickCount is in milliseconds. Subtracting in unchecked int arithmetic keeps
        // the difference correct even when the counter wraps to negative.
        int timeDiff = Environment.TickCount - LastTick;
        //check & see if we don't need to refresh still from last frame
        if (timeDiff < FrameTimes[FrameIndex])
        {
            return;
        }
        LastTick = Environment.TickCount;
        if ((FrameIndex < (FrameTimes.Length - 1)) && (FrameIndex < Frames.Count))
        {
            FrameIndex++;
        }
        else if (IsLooping)
        {
            FrameIndex = 0;
        }
        MaskBuffer.IsDirty = true;
    }

    /// <summary>
    /// Updates the sprite's animation based on the frame order of its assigned SpriteAnimationTimeline.
    /// </summary>
    /// <returns>False if a SpriteAnimationTimeline is not assigned or is empty, True if a frame was set.</returns>
    public bool SyncWithTimeline()
    {
        //make sure our data is correct
        if (Dirty) UpdateTransform();
        //Verify this sprite has a SpriteAnimationTimeline assigned
        if (this.SpriteDef.AnimationTimeline == null || this.SpriteDef.AnimationTimeline.FrameCount == 0)
        {
            return false;
        }
        //use this sprite's definition's Animation Timeline
        SpriteLibrary.SpriteAnimationTimeline Timeline = this.SpriteDef.AnimationTimeline;
        //advance the timeline
        if (!Timeline.AdvanceFrame())
        {
            return false;
        }
        //set the frame on the sprite
        this.SetFrameNumber(Timeline.ActiveFrame);
        //double-check and ensure new frame is within the frame collection
        if (this.ActiveFrame < 0 || this.ActiveFrame > this.Frames.Count)
        {
            this.SetFrameNumber(0);
            return false;
        }
        //update the dirty region
        Rectangle[] FullRect = new Rectangle[] { this.Bounds };
        this.Invalidate(FullRect);
        return true;
    }

    /// <summary>
    /// Gets a rectangle object representing the actual size of this sprite, instead of getting a combined supplied array of points.
    /// </summary>
    /// <returns>A rectangle object containing the X/Y coordinates and Width/Height of this sprite.</returns>
    internal Rectangle GetFrameRect()
    {
        return new Rectangle(PosX, PosY, this.Width, this.Height);
    }

    /// <summary>
    /// Sets a color to be transparent on this sprite's frame data.
    /// </summary>
    /// <param name="pixelColor">The color to make transparent.</param>
    internal void MakeTransparent(Color pixelColor)
    {
        for (int i = 0; i < Frames.Count; i++)
        {
            Bitmap bmp = (Bitmap)Frames[i];
            bmp.MakeTransparent(pixelColor);
        }
    }

    /// <summary>
    /// Makes the color at the specified pixel coordinate of the currently visible frame transparent on all frames.
    /// </summary>
    /// <param name="x">The X coordinate of the pixel to set the transparency to.</param>
    /// <param name="y">The Y coordinate of the pixel to set the transparency to.</param>
    internal void MakeTransparentAt(int x, int y)
    {
        Bitmap bmp = (Bitmap)Frames[FrameIndex];
        //make transparent
        this.MakeTransparent(bmp.GetPixel(x, y));
    }

    /// <summary>
    /// Calls the container's InvalidateRect method for each passed rectangle argument.
    /// </summary>
    /// <param name="dirtyAreas">An array of Rectangle objects that will be registered to the container.</param>
    internal void Invalidate(params Rectangle[] dirtyAreas)
    {
        //ensure we're not invalidating before the container has been assigned.
        if (this.Container == null)
        {
            return;
        }

        // A single area is passed straight to the container. With two or more, only the first two
        // are used.
        if (dirtyAreas.Length == 1)
        {
            this.Container.InvalidateRect(dirtyAreas[0]);
            return;
        }
        //enlarge the dirty area to cover potential problems between the old area and the new area
        int widthBetween = Math.Abs((dirtyAreas[0].X) - (dirtyAreas[1].X));
        int heightBetween = Math.Abs((dirtyAreas[0].Y) - (dirtyAreas[1].Y));
        // Two areas close together are redrawn as one union rectangle. Otherwise each one is
        // invalidated on its own.
        if (widthBetween < 10 || heightBetween < 10)
        {
            this.Container.InvalidateRect(Rectangle.Union(dirtyAreas[0], dirtyAreas[1]));
        }
        else
        {
            this.Container.InvalidateRect(dirtyAreas[0]);
            this.Container.InvalidateRect(dirtyAreas[1]);
        }
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Disposes of the resources (other than memory) used by the Sprite.
    /// </summary>
    public void Dispose()
    {
        // The finalizer also calls this method. Fields are set to null after release, so a second
        // call finds nothing left to dispose.
        GC.SuppressFinalize(this);
        //release our object references
        this.Container = null;
        this.SpriteDef = null;
        this.Corners = null;
        this.FrameTimes = null;
        if (this.MaskBuffer != null)
        {
            this.MaskBuffer.Dispose();
            this.MaskBuffer = null;
        }
        if (this.Frames != null)
        {
            foreach (Image f in this.Frames)
            {
                f.Dispose();
            }
            this.Frames = null;
        }
    }

    /// <summary>
    /// Provides destructor support for the Sprite class.  All this does is call Dispose.
    /// </summary>
    ~Sprite2()
    {
        this.Dispose();
    }

    #endregion

    #region IComparable Members

    /// <summary>
    /// Compares Sprite objects, usually internal for sorting operations.
    /// </summary>
    /// <param name="other">The other sprite to compare.</param>
    /// <returns>Executes CompareTo the layer property.</returns>
    public int CompareTo(Sprite2 other)
    {
        // Sprites are ordered by layer only. Equal layers compare as equal.
        return this.SortIndex.CompareTo(other.SortIndex);
    }

    #endregion
}

/// <summary>
/// Holds the alpha channel of a sprite's drawn area, used for pixel collision.
/// </summary>
class AlphaMask : IDisposable
{
    #region Internal Variables

    /// <summary>
    /// A bitmap the sprite is drawn onto.
    /// </summary>
    internal Bitmap MaskBitmap;
    /// <summary>
    /// A graphics tool used to draw the sprite onto the mask bitmap.
    /// </summary>
    internal Graphics MaskGraphics;
    /// <summary>
    /// The sprite that owns this mask.
    /// </summary>
    internal Sprite2 Owner;
    /// <summary>
    /// Each byte of the byte array represents the aplha channel of the drawable area.
    /// </summary>
    /// <remarks>Only the 4th byte in the Color32BGRA struct is saved to the bytes object.</remarks>
    internal byte[] AlphaBytes;
    /// <summary>
    /// The width of this mask's drawable area.
    /// </summary>
    internal int WidthPixels;
    /// <summary>
    /// The height of this mask's drawable area.
    /// </summary>
    internal int HeightPixels;
    /// <summary>
    /// A flag that determines if an update is necessary.
    /// </summary>
    internal bool NeedsRebuild = true;

    #endregion

    #region Constructors and Finalizers

    /// <summary>
    /// Creates an AlphaMask object.
    /// </summary>
    /// <param name="sprite">The Sprite object this mask belongs to.</param>
    public AlphaMask(Sprite2 sprite)
    {
        Owner = sprite;
    }

    #endregion

    #region Class Properties

    /// <summary>
    /// Width of this mask's drawable area.
    /// </summary>
    public int Width
    {
        get { return WidthPixels; }
    }
    /// <summary>
    /// Height of this mask's drawable area.
    /// </summary>
    public int Height
    {
        get { return HeightPixels; }
    }
    /// <summary>
    /// A flag that determines if this mask must be rebuilt.
    /// </summary>
    public bool IsDirty
    {
        get { return NeedsRebuild; }
        set { NeedsRebuild = value; }
    }
    #endregion

    /// <summary>
    /// Gets the alpha byte value of the pixel at the cooridnate location on this mask.
    /// </summary>
    /// <param name="X">Represents the x coordinate on this mask's drawable area.</param>
    /// <param name="Y">Represents the y coordinate on this mask's drawable area.</param>
    public byte GetAlpha(int X, int Y)
    {
        // The index is row-major with WidthPixels as the row length. For example, (5, 2) on a mask
        // 30 wide reads index 65. Callers must keep X and Y inside Width and Height.
        return AlphaBytes[(Y * WidthPixels + X)];
    }

    /// <summary>
    /// Updates all of this mask's internal data.
    /// </summary>
    public unsafe void Rebuild()
    {
        // The flag is cleared first, so any later mark from the owner during this rebuild leaves
        // the mask flagged for another rebuild.
        NeedsRebuild = false;
        //Set the bounds of this mask.
        WidthPixels = Owner.Bounds.Width;
        HeightPixels = Owner.Bounds.Height;
        int length = HeightPixels * WidthPixels;
        //Checks to see if the bytes object is null or not large enough to contain all of the pixels located in this mask's drawable area.
        if (AlphaBytes == null || AlphaBytes.Length < length)
        {
            // The array is reused when it is already large enough. Only the first Width × Height
            // entries are meaningful after a rebuild.
            AlphaBytes = new byte[length];
        }
        //Creates a rectangle that will be used to match the count of the drawable area.
        Rectangle rect = new Rectangle(0, 0, Owner.Bounds.Width, Owner.Bounds.Height);
        //Checks to see if the Bitmap object is null or not large enough to contain all of the pixels.
        if (MaskBitmap == null || MaskBitmap.Width < WidthPixels || MaskBitmap.Height < HeightPixels)
        {
            //Dispose of the old Bitmap, if it is not null, to create a new one.
            if (MaskBitmap != null)
            {
                MaskGraphics.Dispose();
                MaskBitmap.Dispose();
            }
            MaskBitmap = new Bitmap(WidthPixels, HeightPixels, PixelFormat.Format32bppPArgb);
            MaskGraphics = Graphics.FromImage(MaskBitmap);
        }
        else
        {
            // A reused bitmap still holds the previous drawing, so it is cleared to transparent. A
            // newly created bitmap already starts out transparent.
            MaskGraphics.Clear(Color.Transparent);
        }
        Matrix toMaskOrigin = new Matrix();
        // The sprite draws in container coordinates, so the transform is shifted by minus the
        // bounds position. This places the sprite's upper-left bounding corner at pixel (0, 0) of
        // the mask.
        toMaskOrigin.Translate(-Owner.Bounds.X, -Owner.Bounds.Y);
        MaskGraphics.Transform = toMaskOrigin;
        // Drawing through the owner's own Draw method makes the mask match exactly what is shown,
        // including rotation, scale and opacity. Draw may also advance the owner's timeline.
        Owner.Draw(MaskGraphics);
        BitmapData data = MaskBitmap.LockBits(rect, ImageLockMode.ReadOnly, MaskBitmap.PixelFormat);
        //read the bitmap's pixels as Color32BGRA structs
        Color32BGRA* pixels = (Color32BGRA*)data.Scan0;
        // The stride is in bytes, and each Color32BGRA is 4 bytes, so this is the row length in
        // pixels. It can be larger than WidthPixels when the bitmap is being reused at a bigger
        // size.
        int stride = data.Stride / 4;
        fixed (byte* alphaStart = AlphaBytes)
        {
            //this points to our byte table
            byte* alphaPtr = alphaStart;
            for (int y = 0; y < HeightPixels; y++)
            {
                Color32BGRA* pixel = pixels + (y * stride);
                for (int x = 0; x < WidthPixels; x++)
                {
                    *alphaPtr = (*pixel++).A;
                    alphaPtr++;
                }
            }
        }
        MaskBitmap.UnlockBits(data);
    }

    /// <summary>
    /// Gets a Rectangle object that represents the outermost alpha pixel area of this mask.
    /// </summary>
    /// <returns>A Rectangle object that represents the outermost alpha pixel area of this mask.</returns>
    internal Rectangle GetOpaqueBounds()
    {
        //Sets all of the bounds variables.
        int minX = WidthPixels, minY = HeightPixels, maxX = 0, maxY = 0;
        for (int y = 0; y < HeightPixels; y++)
        {
            int Location = y * WidthPixels;
            for (int x = 0; x < WidthPixels; x++)
            {
                // Only pixels with alpha above zero count. Right and Bottom are the last opaque
                // column and row themselves, so opaque columns 4 to 9 give Left 4, Right 9 and
                // Width 5.
                if (AlphaBytes[Location + x] > 0)
                {
                    minX = Math.Min(x, minX);
                    minY = Math.Min(y, minY);
                    maxX = Math.Max(x, maxX);
                    maxY = Math.Max(y, maxY);
                }
            }
        }
        return Rectangle.FromLTRB(minX, minY, maxX, maxY);
    }

    #region Private Structures

    /// <summary>
    /// A four byte BGRA struct, used by the Rebuild method.
    /// </summary>
    private struct Color32BGRA
    {
        /// <summary>
        /// The field order matches the in-memory byte order of a 32bpp ARGB pixel on little-endian
        /// Windows, so A reads the alpha byte.
        /// </summary>
        public byte B, G, R, A;
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Dispose of the resources (other than memory) used by this mask.
    /// </summary>
    public void Dispose()
    {
        Owner = null;
        AlphaBytes = null;
        if (MaskBitmap != null)
        {
            MaskBitmap.Dispose();
            MaskBitmap = null;
            MaskGraphics.Dispose();
            MaskGraphics = null;
        }
    }

    #endregion
}
