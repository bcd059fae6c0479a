/*
 * Exposes static sprite commands that create, move, transform, query and remove sprites on the
 * single program window's display, plus an ImageSlicer that cuts sprites out of a screen or file
 * bitmap. The static constructor captures the window and its display once, and almost every
 * Sprites method then forwards a sprite name to that shared Display. Methods that change what is
 * drawn usually end with RefreshIfDue, while pure queries, collision toggles, clip changes and
 * timeline replacement do not. Every new sprite image is attached to the display by setting
 * Container and adding it to the display's Sprites collection before it is wrapped in a Sprite and
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Drawing.Imaging;

using System.IO;
using KPL.Core.Libraries;
using KPL.Extensibility;

namespace SpriteLibrary
{
    [NamespaceAlias("Sprites")]
    [Extension(true)]
    public class Sprites
    {
        /// <summary>
        /// Runs once, before any static member is used, and caches the window and display in the
        /// static fields below.
        /// </summary>
        static Sprites()
        {
            // EnsureInstance must run before Instance is read on the next lines, otherwise Window,
            // Surface and Display would be taken from an instance that may not exist yet.
            RuntimeLibrary.ProgramWindow.EnsureInstance();

            SpriteCounter = 0;
            Window = RuntimeLibrary.ProgramWindow.Instance;
            Surface = Window.GetDisplay().Sprites;
            Display = Window.GetDisplay();
        }

        /// <summary>
        /// Generates a name from the shared counter, which is pre-incremented, so the first unnamed
        /// load is "BaseSprite1", the next "BaseSprite2", and so on.
        /// </summary>
        public static Sprite LoadSprite(string Filename)
        {
            return LoadSprite("BaseSprite" + ++SpriteCounter, Filename);
        }

        public static Sprite LoadSprite(string SpriteName, string Filename)
        {
            // The resolved path is checked with File.Exists below, so a lookup that does not
            // produce an existing file ends in the localized "image file not found" error, which
            // reports only the file name part of Filename.
            string Path = MediaHelper.FindFile(Filename, true, false);
            
            if (!File.Exists(Path))
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("Sprites", "ImageFileNotFound", "The image file '{0}' could not be found", new object[] { System.IO.Path.GetFileName(Filename) }));
            }

            // The image is attached to the display and added to its sprite collection before the
            // wrapper is returned, so the sprite can be addressed by SpriteName from then on.
            Sprite2 SpriteImage = new Sprite2(SpriteName, Path);
            SpriteImage.Container = RuntimeLibrary.ProgramWindow.Instance.GetDisplay();
            RuntimeLibrary.ProgramWindow.Instance.GetDisplay().Sprites.Add(SpriteImage);

            return new Sprite(SpriteImage);
        }
    
        /// <summary>
        /// Copies a rectangle of the current back buffer into a new, uniquely named sprite that has
        /// a one-frame, auto-rewinding timeline.
        /// </summary>
        public static Sprite CaptureSprite(double X, double Y, double Width, double Height)
        {
            Bitmap Backbuffer = Display.BackBufferImage;
            Rectangle ScreenBounds = new Rectangle(0, 0, Backbuffer.Width, Backbuffer.Height);
            // Doubles are truncated toward zero, and the rectangle is then clipped to the back
            // buffer. For example, on a 640x480 buffer, X=-10, Y=0, Width=50, Height=20 clips to
            // (0,0,40,20).
            Rectangle SubBounds = new Rectangle((int)X, (int)Y, (int)Width, (int)Height);
            SubBounds.Intersect(ScreenBounds);

            // Only a region wholly off the buffer, or one with zero width or height after
            // clipping, reaches this error. A partial overlap is silently cropped.
            if (SubBounds.IsEmpty)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("Sprites", "RegionNotOnScreen", "The indicated region is not on the screen", new object[0]));
            }

            // Clone produces a separate bitmap, so later drawing on the back buffer does not
            // change the captured sprite.
            System.Drawing.Image SubImage = Backbuffer.Clone(SubBounds, Backbuffer.PixelFormat);
            // A fresh Guid is used as the name, so the caller must keep the returned Sprite to
            // refer to it.
            Sprite2 AnotherSpriteImage = new Sprite2(Guid.NewGuid().ToString(), SubImage);
            AnotherSpriteImage.Container = Display;
            Display.Sprites.Add(AnotherSpriteImage);

            Sprite AnotherSprite = new Sprite(AnotherSpriteImage);
            AnotherSprite.AnimationTimeline = new SpriteAnimationTimeline();
            // A single key frame for frame 1 with a delay of 1000, together with AutoRewind, keeps
            // the captured sprite on its only frame.
            AnotherSprite.AnimationTimeline.AddKeyFrame(1, 1000);
            AnotherSprite.AnimationTimeline.AutoRewind = true;
            return AnotherSprite;
        }

        public static bool SpriteContainsPoint(string SpriteName, double X, double Y)
        {
            // Coordinates are truncated toward zero before the hit test, so 10.9 tests pixel
            // column 10.
            return Display.HitTestSprite(SpriteName, (int)X, (int)Y);
        }

        public static bool SpritesIntersect(string SpriteName1, string SpriteName2)
        {
            return Display.SpritesOverlap(SpriteName1, SpriteName2);
        }

        /// <summary>
        /// Returns the names as a one-based string array to match the calling language's arrays. An
        /// empty result gives a zero-length array.
        /// </summary>
        [ArrayTypeAlias("String")]
        public static Array GetSpritesThatIntersectWith(string SpriteName)
        {
            List<string> IntersectingList = Display.FindOverlappingSprites(SpriteName);

            // The lower bound of 1 means element k of the list is stored at index k+1. For
            // example, two overlapping names end up at indices 1 and 2.
            Array ReturnArray = Array.CreateInstance(typeof(string), new int[] { IntersectingList.Count }, new int[] { 1 });
            for (int Index = 0; Index < IntersectingList.Count; Index++)
            {
                ReturnArray.SetValue(IntersectingList[Index], Index + 1);
            }

            return ReturnArray;
        }

        public static void UnloadSprite(string SpriteName)
        {
            Display.DestroySprite(SpriteName);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        public static void ClearSprites()
        {
            Display.ResetSprites();
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        public static void ShowSprite(string SpriteName)
        {
            Display.ShowSprite(SpriteName);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        public static int GetSpriteFrameCount(string SpriteName)
        {
            return Display.GetSpriteFrameCount(SpriteName);
        }

        /// <summary>
        /// Selects the frame through the sprite's timeline rather than the image, and turns
        /// AutoRewind off so the chosen frame is not replaced by a rewind.
        /// </summary>
        public static void SetSpriteActiveFrame(string SpriteName, int FrameNumber)
        {
            Sprite2 SpriteImage = Display.Sprites.FindByName(SpriteName);
            // Both a missing image and an image with no Sprite definition raise the same "not
            // loaded" message, so callers cannot tell the two cases apart.
            if (SpriteImage == null)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("Sprites", "SpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { SpriteName }));
            }

            Sprite Sprite = SpriteImage.Definition;
            if (Sprite == null)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("Sprites", "SpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { SpriteName }));
            }

            if (Sprite.AnimationTimeline == null)
            {
                // A sprite without a timeline gets a new one whose only key frame is FrameNumber
                // with a delay of 1000.
                SpriteAnimationTimeline NewTimeline = new SpriteAnimationTimeline();
                NewTimeline.AddKeyFrame(FrameNumber, 1000);
                NewTimeline.AutoRewind = false;
                Sprite.AnimationTimeline = NewTimeline;
            }
            else
            {
                // An existing timeline keeps its key frames and only has its active frame moved.
                Sprite.AnimationTimeline.ActiveFrame = FrameNumber;
                Sprite.AnimationTimeline.AutoRewind = false;
            }

            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        /// <summary>
        /// Uniform scaling passes the same factor for both axes, whereas StretchSprite below passes
        /// separate X and Y factors to the same display call.
        /// </summary>
        public static void ScaleSprite(string SpriteName, double ScaleFactor)
        {
            Display.ScaleSprite(SpriteName, (float)ScaleFactor, (float)ScaleFactor);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        public static void FlipSpriteHorizontally(string SpriteName)
        {
            Display.FlipSpriteHorizontally(SpriteName);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        public static void FlipSpriteVertically(string SpriteName)
        {
            Display.FlipSpriteVertically(SpriteName);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        public static void StretchSprite(string SpriteName, double ScaleFactorX, double ScaleFactorY)
        {
            Display.ScaleSprite(SpriteName, (float)ScaleFactorX, (float)ScaleFactorY);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        public static void SetSpriteZIndex(string SpriteName, int ZIndex)
        {
            Display.SetSpriteZIndex(SpriteName, ZIndex);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        public static void SetSpriteCanCollide(string SpriteName, bool CanCollide)
        {
            Display.SetSpriteCanCollide(SpriteName, CanCollide);
        }

        /// <summary>
        /// Pausing is skipped when there is no timeline, so calling this on a sprite that never had
        /// one is not an error, provided the sprite exists.
        /// </summary>
        public static void StopSpriteAnimation(string SpriteName)
        {
            Sprite2 SpriteImage = Display.Sprites.FindByName(SpriteName);
            if (SpriteImage == null)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("Sprites", "SpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { SpriteName }));
            }

            Sprite Sprite = SpriteImage.Definition;
            if (Sprite == null)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("Sprites", "SpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { SpriteName }));
            }

            if (Sprite.AnimationTimeline != null)
            {
                Sprite.AnimationTimeline.Paused = true;
            }
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        /// <summary>
        /// Replaces the sprite's whole timeline with one built from the given durations, starting
        /// at frame 1.
        /// </summary>
        public static void SetSpriteAnimationTimeline(string SpriteName, bool AutoRewind, [ArrayTypeAlias("Integer")] Array Timeline)
        {
            Sprite2 SpriteImage = Display.Sprites.FindByName(SpriteName);
            if (SpriteImage == null)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("Sprites", "SpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { SpriteName }));
            }

            Sprite Sprite = SpriteImage.Definition;
            if (Sprite == null)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("Sprites", "SpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { SpriteName }));
            }

            // The incoming Array may be one-based, so its elements are copied with foreach, which
            // ignores the lower bound, into a zero-based int[]. For example, a one-based {100,
            // 250} becomes [100, 250]. An element that is not an int fails the unboxing cast.
            int[] NativeTimeline = new int[Timeline.Length];
            int Index = 0;
            foreach (int Item in Timeline)
            {
                NativeTimeline[Index++] = Item;
            }

            {
                // ActiveFrame is set to 1 after creation, so a new timeline always starts at the
                // first frame, whatever frame was shown before.
                SpriteAnimationTimeline NewTimeline = SpriteAnimationTimeline.CreateFromDurations(NativeTimeline);
                NewTimeline.ActiveFrame = 1;
                NewTimeline.AutoRewind = AutoRewind;
                Sprite.AnimationTimeline = NewTimeline;
            }

        }

        /// <summary>
        /// Asks the display to draw the sprite's current image through DrawSprite.
        /// </summary>
        public static void StampSprite(string SpriteName)
        {
            Display.DrawSprite(SpriteName);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        /// <summary>
        /// RotateSprite passes an absolute angle to SetSpriteRotation, whereas RotateSpriteBy
        /// passes a change to RotateSpriteBy.
        /// </summary>
        public static void RotateSprite(string SpriteName, double RotationAmount)
        {
            Display.SetSpriteRotation(SpriteName, (float)RotationAmount);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        public static void RotateSpriteBy(string SpriteName, double AmountOfChange)
        {
            Display.RotateSpriteBy(SpriteName, (float)AmountOfChange);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        /// <summary>
        /// Hiding calls DisableSprite rather than DestroySprite, so the sprite stays loaded and
        /// ShowSprite can bring it back. UnloadSprite removes it instead.
        /// </summary>
        public static void HideSprite(string SpriteName)
        {
            Display.DisableSprite(SpriteName);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        public static int GetSpriteLeft(string SpriteName)
        {
            return Display.GetSpriteLeft(SpriteName);
        }

        public static int GetSpriteTop(string SpriteName)
        {
            return Display.GetSpriteTop(SpriteName);
        }

        public static int GetSpriteWidth(string SpriteName)
        {
            return Display.GetSpriteWidth(SpriteName);
        }

        public static int GetSpriteHeight(string SpriteName)
        {
            return Display.GetSpriteHeight(SpriteName);
        }

        public static void MoveSpriteByAmount(string SpriteName, double AmountX, double AmountY)
        {
            Display.MoveSpriteBy(SpriteName, (int)AmountX, (int)AmountY);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        public static void MoveSpriteToPoint(string SpriteName, double X, double Y)
        {
            Display.SetSpritePosition(SpriteName, (int)X, (int)Y);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        /// <summary>
        /// The range is checked on whole percents and then mapped to a 0 to 1 alpha. For example,
        /// 50 becomes 0.5f and 100 becomes 1.0f.
        /// </summary>
        public static void SetSpriteOpacity(string SpriteName, int OpacityPercent)
        {
            if (OpacityPercent < 0 || OpacityPercent > 100)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("Sprite", "InvalidOpacity", "Opacity must be a whole number between {0} and {1} (percent)", new object[] { 0, 100 }));
            }

            Display.SetSpriteAlpha(SpriteName, OpacityPercent / 100f);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        /// <summary>
        /// All seven arguments are truncated to int before tiling, so fractional offsets are
        /// dropped.
        /// </summary>
        public static void TileSprite(string SpriteName, double X, double Y, double Width, double Height, double OffsetX, double OffsetY)
        {
            Display.TileSprite(SpriteName, (int)X, (int)Y, (int)Width, (int)Height, (int)OffsetX, (int)OffsetY);
            RuntimeLibrary.ProgramWindow.Instance.RefreshIfDue();
        }

        /// <summary>
        /// Sets the display's clip bounds without requesting a refresh.
        /// </summary>
        public static void SetSpriteClip(double X, double Y, double Width, double Height)
        {
            Display.SetClipBounds((int)X, (int)Y, (int)Width, (int)Height);
        }

        /// <summary>
        /// Surface and Display both come from the same GetDisplay() call. Surface holds only its
        /// sprite collection.
        /// </summary>
        internal static DrawingSurface Surface;
        internal static RuntimeLibrary.ProgramWindow Window;
        /// <summary>
        /// Used only to number auto-named sprites. It starts at 0 and grows by one for each call to
        /// LoadSprite(Filename).
        /// </summary>
        internal static int SpriteCounter;
        internal static GraphicsPanel Display;
    }

    /// <summary>
    /// Holds a private source bitmap and cuts rectangles from it into new sprites registered on the
    /// program window's display.
    /// </summary>
    [NamespaceAlias("Sprites")]
    [Extension]
    public class ImageSlicer : IDisposable
    {
        /// <summary>
        /// Starts with a copy of the current back buffer, so SourceImage is set from construction
        /// and is null only after Dispose.
        /// </summary>
        public ImageSlicer()
        {
            SourceImage = new Bitmap(RuntimeLibrary.ProgramWindow.Instance.GetDisplay().BackBufferImage);
            Regions = new List<Rectangle>();
        }

        /// <summary>
        /// The finalizer calls the same Dispose as callers do, so the source bitmap is released
        /// even if Dispose is never called explicitly.
        /// </summary>
        ~ImageSlicer()
        {
            ((IDisposable)this).Dispose();
        }

        public void LoadImage(string Filename)
        {
            // The previous bitmap is disposed before being replaced, because this instance owns
            // it.
            if (SourceImage != null)
            {
                SourceImage.Dispose();
            }

            SourceImage = ImageCache.GetImage(Filename);
            GraphicsUnit unit = GraphicsUnit.Pixel;
            // Cloning into 32-bit premultiplied ARGB gives the slicer its own bitmap, so later
            // MakeTransparent calls and disposal act on the copy rather than on the object
            // ImageCache.GetImage returned.
            SourceImage = SourceImage.Clone(SourceImage.GetBounds(ref unit), PixelFormat.Format32bppPArgb);
        }

        public int GetPixel(double X, double Y)
        {
            if (SourceImage == null)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("ImageSlicer", "ImageNotLoaded", "No image has been loaded", new object[0]));
            }

            // The bounds are tested on the doubles before truncation, so X = -0.5 is rejected
            // while X = Width - 0.5 passes and reads column Width - 1.
            if (X < 0 || Y < 0 || X >= SourceImage.Width || Y >= SourceImage.Height)
            {
                throw new Exception(String.Format("[{0},{1}] is not within the image dimensions", X, Y));
            }

            Color Color = SourceImage.GetPixel((int)X, (int)Y);
            // The pixel color is mapped to an index through Constants.Colors.IndexOf.
            return Constants.Colors.IndexOf(Color);
        }

        public void MakeTransparent(int Color)
        {
            if (SourceImage == null)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("ImageSlicer", "ImageNotLoaded", "No image has been loaded", new object[0]));
            }

            // The color index is mapped back to a Color, and that exact color becomes transparent
            // across the whole source bitmap.
            SourceImage.MakeTransparent(Constants.Colors.MapIndexToColor(Color));
        }

        /// <summary>
        /// Delegates with a delay of 0, which builds no timed key frames.
        /// </summary>
        public Sprite CreateAnimatedSprite(DrawingLibrary.RectangleList FrameDimensions)
        {
            return CreateAnimatedSprite(FrameDimensions, 0);
        }

        public Sprite CreateAnimatedSprite(DrawingLibrary.RectangleList FrameDimensions, int DefaultFrameDelay)
        {
            if (SourceImage == null)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("ImageSlicer", "ImageNotLoaded", "No image has been loaded", new object[0]));
            }

            if (FrameDimensions.Count == 0)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("ImageSlicer", "EmptyFrameDimensions", "Cannot create a Sprite from an empty FrameDimensions collection", new object[0]));
            }

            int Index = 0;
            List<System.Drawing.Image> FrameImages = new List<System.Drawing.Image>(FrameDimensions.Count);
            // FrameDimensions is read one-based through Item(Index), and each rectangle is cropped
            // with the same clipping rules as CreateSprite.
            for (Index = 1; Index <= FrameDimensions.Count; Index++)
            {
                DrawingLibrary.Rectangle FrameDimension = FrameDimensions.Item(Index);
                System.Drawing.Image FrameImage = CropImage(FrameDimension.X, FrameDimension.Y, FrameDimension.Width, FrameDimension.Height);
                FrameImages.Add(FrameImage);
            }

            SpriteAnimationTimeline Timeline = new SpriteAnimationTimeline();

            // The first cropped frame creates the image, and the remaining frames are appended in
            // list order through AddFrame.
            Sprite2 SpriteImage = new Sprite2(Guid.NewGuid().ToString(), FrameImages[0]); 
            for (Index = 1; Index < FrameImages.Count; Index++)
            {
                SpriteImage.AddFrame(FrameImages[Index]);

                // Key frames are added only while appending frames after the first, numbered from
                // Timeline.FrameCount + 1. With a delay of 0 or less, the timeline gets no key
                // frames.
                if (DefaultFrameDelay > 0)
                {
                    Timeline.AddKeyFrame(Timeline.FrameCount + 1, DefaultFrameDelay);
                }
            }

            SpriteImage.Container = RuntimeLibrary.ProgramWindow.Instance.GetDisplay();
            RuntimeLibrary.ProgramWindow.Instance.GetDisplay().Sprites.Add(SpriteImage);

            Sprite Sprite = new Sprite(SpriteImage);
            Sprite.AnimationTimeline = Timeline;
            return Sprite;
        }

        /// <summary>
        /// Cuts one rectangle into a new single-frame sprite. Its timeline has one key frame for
        /// frame 1 with a delay of 1000 and, unlike CaptureSprite, does not turn AutoRewind on.
        /// </summary>
        public Sprite CreateSprite(double X, double Y, double Width, double Height)
        {
            if (SourceImage == null)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("ImageSlicer", "ImageNotLoaded", "No image has been loaded", new object[0]));
            }

            System.Drawing.Image SubImage = CropImage(X, Y, Width, Height);

            Sprite2 SpriteImage = new Sprite2(Guid.NewGuid().ToString(), SubImage);
            SpriteImage.Container = RuntimeLibrary.ProgramWindow.Instance.GetDisplay();
            RuntimeLibrary.ProgramWindow.Instance.GetDisplay().Sprites.Add(SpriteImage);

            SpriteAnimationTimeline Timeline = new SpriteAnimationTimeline();
            Timeline.AddKeyFrame(1, 1000);

            Sprite Sprite = new Sprite(SpriteImage);
            Sprite.AnimationTimeline = Timeline;
            return Sprite;
        }

        /// <summary>
        /// Callers must check SourceImage for null first. This method dereferences it directly and
        /// only validates the region.
        /// </summary>
        internal System.Drawing.Image CropImage(double X, double Y, double Width, double Height)
        {
            Rectangle Bounds = new Rectangle(0, 0, SourceImage.Width, SourceImage.Height);
            Rectangle SubBounds = new Rectangle((int)X, (int)Y, (int)Width, (int)Height);
            // Clipping works as in CaptureSprite, but against the loaded image. For example,
            // (90,90,20,20) on a 100x100 image becomes (90,90,10,10).
            SubBounds.Intersect(Bounds);

            if (SubBounds.IsEmpty)
            {
                throw new Exception(ResourceStrings.GetFormattedMessage("ImageSlicer", "InvalidRegion", "The indicated region is not part of the loaded image", new object[0]));
            }

            return SourceImage.Clone(SubBounds, SourceImage.PixelFormat);
        }

        /// <summary>
        /// Finalization is suppressed first, and SourceImage is then set to null, so a second call
        /// or a later finalizer run does nothing, and later calls to GetPixel, MakeTransparent,
        /// CreateSprite or CreateAnimatedSprite hit the "no image loaded" error.
        /// </summary>
        void IDisposable.Dispose()
        {
            GC.SuppressFinalize(this);
            if (SourceImage != null)
            {
                SourceImage.Dispose();
                SourceImage = null;
            }
        }

        internal List<Rectangle> Regions;
        internal Bitmap SourceImage;
    }
}
