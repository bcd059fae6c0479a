using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using KPL.Extensibility;
using KPL.Core.Libraries;
using RuntimeLibrary;
namespace SpriteLibrary 
{
	/// <summary>
	/// A picture sprite on the program's display. Members that change the image call EnsureLoaded
	/// and throw when no image is loaded; most getters return 0, false or an empty value instead.
	/// </summary>
	[
		NamespaceAlias("Sprites"),
		Extension()
	]
	public class Sprite : IDisposable
	{
		/// <summary>
		/// Degrees to radians: 90 * DegreesToRadians is π/2.
		/// </summary>
		internal const double DegreesToRadians = Math.PI / 180.0;
		
		/// <summary>
		/// Shared by all sprites and only ever increased, so default names run BaseSprite1,
		/// BaseSprite2 and so on, even after sprites are unloaded.
		/// </summary>
		internal static int spriteCount = 0;
		
		internal Sprite2 image;
		internal string spriteName;
		
		/// <summary>
		/// Positions are kept as doubles while the image gets them truncated to int, so small steps
		/// add up: three moves of 0.4 leave X at 1.2 and the image at 1, where truncating each time
		/// would leave it at 0.
		/// </summary>
		internal double positionX = 0;
		internal double positionY = 0;
		
		internal SpriteAnimationTimeline timeline = null;
		
		public Sprite ()
		{
			spriteCount++;
			spriteName = "BaseSprite" + spriteCount;
			
			image = null;
			
			// The setter stores a clone, so the keyframe is added through the field, which holds
			// that clone, not through the object just created.
			AnimationTimeline = new SpriteAnimationTimeline ();
			timeline.AddKeyFrame (1, 1000);
		}
		
		public Sprite (string ImageFile)
		{
			// The default name is set before Load, which creates the image under spriteName.
			spriteCount++;
			spriteName = "BaseSprite" + spriteCount;
			
			this.Load (ImageFile);
		}
		
		/// <summary>
		/// Wraps an existing image and takes its name; spriteCount is not advanced, and the image
		/// is linked back to this sprite through Definition.
		/// </summary>
		internal Sprite (Sprite2 Base)
		{
			image = Base;
			spriteName = image.Name;
			image.Definition = this;
			
			// AutoRewind is set before assigning because the setter clones, and Clone copies the
			// auto-rewind flag.
			SpriteAnimationTimeline sat = new SpriteAnimationTimeline ();
			sat.AddKeyFrame (1, 1000);
			sat.AutoRewind = true;
			AnimationTimeline = sat;
		}
		
		/// <summary>
		/// Only drops the reference; the image is disposed through Dispose or Unload.
		/// </summary>
		~Sprite ()
		{
			image = null;
		}
		
		/// <summary>
		/// Gets or sets the animation frames sequence for this Sprite
		/// </summary>
		public SpriteAnimationTimeline AnimationTimeline
		{
			get
			{
				return timeline;
			}
			set
			{
				// Stores a clone, so later changes to the timeline passed in do not reach this
				// sprite; the frame-change handler is attached to the clone. A null value throws.
				timeline = value.Clone();
				timeline.ActiveFrameManuallySet += new EventHandler (OnAnimationFrameChanged);
			}
		}
		
		/// <summary>
		/// Raised only when ActiveFrame is set by hand; SetFrameNumber passes the one-based frame on to
		/// the image.
		/// </summary>
		internal void OnAnimationFrameChanged (object sender, EventArgs e)
		{
			if (image != null)
			{
				SetFrameNumber (AnimationTimeline.ActiveFrame);
			}
		}
		
		/// <summary>
		/// Gets or sets sprite's name in string format
		/// </summary>
		public string Name
		{
			get
			{
				return spriteName;
			}
			set
			{
				// Checked before any field changes, so a rejected name leaves both the sprite and
				// its image unchanged.
				if ((ProgramWindow.Instance.GetDisplay().Sprites.ContainsName (value)))
				{
					throw new Exception (ResourceStrings.GetFormattedMessage ("Sprite", "DuplicateSpriteName", "There is already a loaded Sprite with the name {0}", new object[] { value }));
				}
				spriteName = value;
				
				if (image != null)
				{
					image.Name = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the sprite's location as a Point object
		/// </summary>
		public DrawingLibrary.Point Location
		{
			get
			{
				if (image == null)
				{
					return new DrawingLibrary.Point ();
				}
				
				return new DrawingLibrary.Point ((float)image.X, (float)image.Y);
			}
			set
			{
				EnsureLoaded ();
				MoveTo (value.X, value.Y);
			}
		}
		
		/// <summary>
		/// Gets or sets the sprite's X location in number format
		/// </summary>
		public double X
		{
			get
			{
				return positionX;
			}
			set
			{
				positionX = value;
				
				if (image != null)
				{
					// Truncates toward zero: 3.9 gives 3 and -0.5 gives 0.
					image.X = (int)positionX;
				}
				
				ProgramWindow.Instance.RefreshIfDue();
			}
		}
		
		/// <summary>
		/// Gets or sets the sprite's Y location in number format
		/// </summary>
		public double Y
		{
			get
			{
				return positionY;
			}
			set
			{
				positionY = value;
				
				if (image != null)
				{
					image.Y = (int)positionY;
				}
				
				ProgramWindow.Instance.RefreshIfDue();
			}
		}
		
		/// <summary>
		/// Gets the sprite's image direction
		/// </summary>
		public double ForwardDirection
		{
			get
			{
				if (image == null)
				{
					return 0;
				}
				
				return image.Angle;
			}
			set
			{
				EnsureLoaded();
				image.Angle = (float)value;
			}
		}
		
		/// <summary>
		/// Gets or sets the horizontal scaling factor as a whole number percentage
		/// </summary>
		public double ScaleX
		{
			get
			{
				if (image == null)
				{
					return 0;
				}
				
				// A stored factor of 1.5 reads back as 150.
				return image.ScaleX * 100.0;
			}
			set
			{
				EnsureLoaded();
				// Stored as a factor: 150 becomes 1.5. Values below 0.1 percent, including zero
				// and negatives, become 0.001.
				image.ScaleX = (float)Math.Max (value, 0.1) / 100.0f;
				ProgramWindow.Instance.RefreshIfDue();
			}
		}
		
		/// <summary>
		/// Gets or sets the vertical scaling factor as a whole number percentage
		/// </summary>
		public double ScaleY
		{
			get
			{
				if (image == null)
				{
					return 0;
				}
				
				return image.ScaleY * 100.0;
			}
			set
			{
				EnsureLoaded();
				image.ScaleY = (float)Math.Max (value, 0.1) / 100.0f;
				ProgramWindow.Instance.RefreshIfDue();
			}
		}
		
		/// <summary>
		/// Gets or sets the sprite's rotation relative to the up position
		/// </summary>
		public double Rotation
		{
			get
			{
				if (image == null)
				{
					return 0;
				}
				
				return image.Rotation;
			}
			set
			{
				// NormalizeAngle wraps once, so 400 is stored as 40 and -30 as 330.
				image.Rotation = (float)NormalizeAngle (value);
				ProgramWindow.Instance.RefreshIfDue();
			}
		}
		
		/// <summary>
		/// Gets or sets the sprite's visibility
		/// </summary>
		public bool Visible
		{
			get
			{
				if (image == null)
				{
					return false;
				}
				
				// Visibility is the image's HitTestable flag; Show and Hide set the same flag.
				return image.HitTestable;
			}
			set
			{
				EnsureLoaded();
				image.HitTestable = value;
				ProgramWindow.Instance.RefreshIfDue();
			}
		}
		
		/// <summary>
		/// Gets or sets the sprite's alpha transparency and opaqueness as a whole percentage
		/// </summary>
		public int Opacity
		{
			get
			{
				if (image == null)
				{
					return 0;
				}
				
				// Truncates: an opacity of 0.333 reads as 33.
				return (int)(image.Opacity * 100f);
			}
			set
			{
				EnsureLoaded();
				// 50 gives 0.5; negative values become 0.
				image.Opacity = Math.Max (value, 0) / 100.0f;
				ProgramWindow.Instance.RefreshIfDue();
			}
		}
		
		/// <summary>
		/// Gets or sets the image's painter zorder.
		/// </summary>
		public int ZIndex
		{
			get
			{
				if (image == null)
				{
					return -1;
				}
				
				return image.Order;
			}
			set
			{
				EnsureLoaded();
				image.Order = value;
				// Re-sorts the display's list so the new order is used when drawing.
				ProgramWindow.Instance.GetDisplay().Sprites.Sort ();
				ProgramWindow.Instance.RefreshIfDue();
			}
		}

		/// <summary>
		/// Gets or sets the Sprite's animation frame to be displayed
		/// </summary>
		public int ActiveFrame
		{
			get
			{
				return timeline.ActiveFrame;
			}
			set
			{
				timeline.ActiveFrame = value;
			}
		}

		internal int GetFrameNumber ()
		{
			if (image == null)
			{
				return 0;
			}
			
			// Reads and writes the image's frame number; these methods do not touch the draw order
			// that ZIndex uses.
			return image.ActiveFrame;
		}
		
		internal void SetFrameNumber (int value)
		{
			EnsureLoaded();
			image.SetFrameNumber (value);
			ProgramWindow.Instance.RefreshIfDue();
		}
		
		/// <summary>
		/// Gets or sets whether the Sprites animation frames will automatically rewind back to frame 1 after reaching the last frame in the animation timeline
		/// </summary>
		public bool AutoRewindAnimation
		{
			get
			{
				// Returns false when no image is loaded even if a timeline exists.
				if (image == null || timeline == null)
				{
					return false;
				}
				
				return timeline.AutoRewind;
			}
			set
			{
				EnsureLoaded();
				if (timeline != null)
				{
					timeline.AutoRewind = value;
				}
			}
		}
		#region Methods
		
		/// <summary>
		/// Makes the color at a chosen pixel location transparent so the pixel color doesn't appear during collision detections, etc.
		/// </summary>
		/// <param name="X">an x-axis pixel coordinate to make transparent</param>
		/// <param name="Y">a y-axis pixel coordinate to make transparent</param>
		public void MakeTransparent (int X, int Y)
		{
			EnsureLoaded();
			image.MakeTransparentAt (X, Y);
		}
		
		/// <summary>
		/// Makes a chosen color on the palette transparent so that color doesn't appear during collision detections, etc.
		/// </summary>
		/// <param name="Color">a palette color index to make transparent</param>
		public void MakeTransparent (int Color)
		{
			EnsureLoaded();
			image.MakeTransparent (Constants.Colors.MapIndexToColor(Color));
		}
		
		/// <summary>
		/// Creates and return a new copy of the active sprite in the same location
		/// </summary>
		public Sprite Clone ()
		{
			// The new sprite gets a default timeline from its constructor, which is then replaced
			// by a copy of this one. Needs a loaded image.
			Sprite copy = new Sprite (image.Duplicate());
			copy.AnimationTimeline = AnimationTimeline.Clone();
			
			return copy;
		}
		
		/// <summary>
		/// Returns the distance between two sprites' centers in number format
		/// </summary>
		public double Distance (Sprite Sprite)
		{
			EnsureLoaded();
			Sprite.EnsureLoaded();
			return this.GetCenter().GetDistance (Sprite.GetCenter ());
		}
		
		internal void LoadImageRegion (string ImageFile, int X, int Y, int Width, int Height)
		{
			EnsureLoaded();
			Rectangle rect = new Rectangle (X, Y, Width, Height);
			Bitmap img = (Bitmap)ImageCache.GetImage (ImageFile, rect);
			// The region's top-left pixel color becomes transparent in the whole frame.
			img.MakeTransparent (img.GetPixel (0, 0));
			image.AddFrame (img);
		}
		
		/// <summary>
		/// Makes a sub-rectangle of the sprite's active frame only visible and in use.  The visible part of the sprite image is determined by the given X, Y, Width and Height.
		/// </summary>
		public void CropToArea (int X, int Y, int Width, int Height)
		{
			EnsureLoaded();
			image.Crop (X, Y, Width, Height);
		}
		
		/// <summary>
		/// Appends the contents of the named image file as a new frame at the end of the sprite frame animations as determined by the image file width and height.
		/// </summary>
		public void AddFrame (string ImageFile)
		{
			EnsureLoaded();
			
			// The cached bitmap is shared, so the sprite gets a copy of its own to dispose.
			Bitmap img = (Bitmap)ImageCache.GetImage (ImageFile).Clone();
			image.AddFrame (img);
		}
		
		/// <summary>
		/// Appends the contents of the current canvas visible image in the indicated region as a new frame at the end of the sprite frame animations as determined by the given width and height.  Throws an error if the requested region is not on the screen.
		/// </summary>
		public void CaptureFrame (int X, int Y, int Width, int Height)
		{
			EnsureLoaded();
			
			Bitmap capture = ProgramWindow.Instance.GetDisplay().BackBufferImage;
			
			Rectangle screen_area = new Rectangle (0, 0, capture.Width, capture.Height);
			Rectangle selection_area = new Rectangle (X, Y, Width, Height);
			// A region partly off the back buffer is clipped: (-10, -10, 50, 50) on a 640 by 480
			// canvas becomes (0, 0, 40, 40). Only a region with nothing on screen throws.
			selection_area.Intersect (screen_area);
			
			if (selection_area.IsEmpty)
			{throw new Exception (ResourceStrings.GetFormattedMessage ("Sprite", "RegionNotOnScreen", "The indicated region is not on the screen", new object[0]));}
			
			Image clone = capture.Clone (selection_area, capture.PixelFormat);
			image.AddFrame (clone);
		}

		/// <summary>
		/// Deletes the sprite image frame indicated at the index position.
		/// </summary>
		/// <param name="FrameIndex">The image frame index to be deleted.</param>
		public void RemoveFrame (int FrameIndex)
		{
			EnsureLoaded ();
			
			image.RemoveFrame (FrameIndex);
		}
		
		/// <summary>
		/// Copies this sprite image to its current location on the game canvas.  This actually copies the active image frame
		/// not the animation overall.
		/// </summary>
		public void Stamp ()
		{
			EnsureLoaded();
			// Draws by name, which is why the Name setter refuses names already on the display.
			ProgramWindow.Instance.GetDisplay().DrawSprite (this.spriteName);
		}
		
		/// <summary>
		/// Moves the sprite by the given X and Y number of pixel amounts
		/// </summary>
		public void MoveByAmount (double X, double Y)
		{
			EnsureLoaded();
			// Updates the stored doubles first; MoveTo then passes them back through X and Y so
			// the image follows.
			this.positionX += X;
			this.positionY += Y;
			this.MoveTo (positionX, positionY);
		}

		/// <summary>
		/// Moves the sprite to the X and Y pixel location on the game canvas
		/// </summary>
		public void MoveTo (double X, double Y)
		{
			EnsureLoaded();
			// Called before and after the move so the area at the old position and at the new one
			// are both refreshed.
			image.RefreshArea();
			
			this.X = X;
			this.Y = Y;
			
			image.RefreshArea();
			ProgramWindow.Instance.RefreshIfDue();
		}
		
		/// <summary>
		/// Moves the sprite to the left horizontally by the indicated number of pixels in the local sprite coordinate axis.  If the sprite is rotated this will move it to the left from the sprite image perspective.
		/// </summary>
		public void MoveLeft (double NumberOfPixels)
		{
			EnsureLoaded();
			// Screen y grows downward. With Angle 0 and Rotation 0, dir is 0 and the step is (+N,
			// 0).
			double dir = image.Angle - image.Rotation;
			double angle = -(dir * DegreesToRadians);
			
			double changeX = Math.Cos (angle) * NumberOfPixels;
			double changeY = Math.Sin (angle) * NumberOfPixels;
			
			this.X += changeX;
			this.Y += changeY;
			
			image.RefreshArea();
			
			ProgramWindow.Instance.RefreshIfDue();
		}

		/// <summary>
		/// Moves the sprite to the right horizontally by the indicated number of pixels in the local sprite coordinate axis.  If the sprite is rotated this will move it to the right from the sprite image perspective.
		/// </summary>
		public void MoveRight (double NumberOfPixels)
		{
			EnsureLoaded();
			// Differs from MoveLeft by 180 degrees, so the step is the exact opposite: with Angle
			// 0 and Rotation 0 it is (-N, 0).
			double dir = image.Angle - image.Rotation - 180;
			double angle = -(dir * DegreesToRadians);
			
			double changeX = Math.Cos (angle) * NumberOfPixels;
			double changeY = Math.Sin (angle) * NumberOfPixels;
			
			this.X += changeX;
			this.Y += changeY;
			
			image.RefreshArea();
			
			ProgramWindow.Instance.RefreshIfDue();
		}
		
		/// <summary>
		/// Moves the sprite forward by the indicated number of pixels in the local sprite coordinate axis.  If the sprite is rotated this will move it in the forward direction of the sprite image.
		/// </summary>
		public void Forward (double NumberOfPixels)
		{
			EnsureLoaded();
			// With Angle 0 and Rotation 0, dir is -90, angle is +π/2, and the step is (0, +N).
			double dir = image.Angle - image.Rotation - 90;
			double angle = -(dir * DegreesToRadians);
			
			double changeX = Math.Cos (angle) * NumberOfPixels;
			double changeY = Math.Sin (angle) * NumberOfPixels;
			
			this.X += changeX;
			this.Y += changeY;
			
			image.RefreshArea();
			
			ProgramWindow.Instance.RefreshIfDue();
		}
		
		/// <summary>
		/// Moves the sprite the indicated number of pixels toward (but never away from) the indicated point on the game canvas
		/// </summary>
		public void MoveToward (DrawingLibrary.Point Location, double NumberOfPixels)
		{
			EnsureLoaded();

			DrawingLibrary.Point center = this.GetCenter();
			// Within one step of the target, the center snaps onto it so the sprite never
			// overshoots.
			if (center.GetDistance (Location) < NumberOfPixels)
			{
				this.CenterAt (Location.X, Location.Y);
				return;
			}
			
			DrawingLibrary.Point diff = Location - center;
			// Atan2 gives radians, turned to degrees here and back to radians below; the direction
			// is taken from the center, but the step is added to X and Y.
			double towardDirection = 180.0 / Math.PI * Math.Atan2 (diff.Y, diff.X);
			
			double angle = towardDirection * DegreesToRadians;
			
			double changeX = Math.Cos (angle) * NumberOfPixels;
			double changeY = Math.Sin (angle) * NumberOfPixels;
			
			this.MoveTo (this.X + changeX, this.Y + changeY);
		}

		/// <summary>
		/// Moves the sprite backward by the indicated number of pixels in the local sprite coordinate axis
		/// </summary>
		public void Back (double NumberOfPixels)
		{
			EnsureLoaded();
			// Uses the same angle as Forward and subtracts the step, so Back(N) undoes Forward(N).
			double dir = image.Angle - image.Rotation - 90;
			double angle = -(dir * DegreesToRadians);
			
			double changeX = Math.Cos (angle) * NumberOfPixels;
			double changeY = Math.Sin (angle) * NumberOfPixels;
			
			this.X -= changeX;
			this.Y -= changeY;
			
			image.RefreshArea();
			
			ProgramWindow.Instance.RefreshIfDue();
		}

		/// <summary>
		/// Turns the sprite to the left by the indicated number of degrees turning CounterClockwise on the sprite relative to image top
		/// </summary>
		public void TurnLeft (double Degrees)
		{
			EnsureLoaded();
			// Neither turn goes through NormalizeAngle, so values outside 0 to 360 reach the image
			// unchanged.
			float newRotation = image.Rotation - (float)Degrees;
			image.SetRotation (newRotation);
			ProgramWindow.Instance.RefreshIfDue();
		}

		/// <summary>
		/// Turns the sprite to the right by the indicated number of degrees turning Clockwise on the sprite relative to image top
		/// </summary>
		public void TurnRight (double Degrees)
		{
			EnsureLoaded();
			image.Rotation = image.Rotation + (float)Degrees;
			ProgramWindow.Instance.RefreshIfDue();
		}

		/// <summary>
		/// Gets the sprite image's total Left X pixel location when active on the screen
		/// </summary>
		public int Left
		{
			get
			{
				if (image == null)
				{
					return 0;
				}
				
				image.UpdateIfDirty();
				return image.Bounds.Left;
			}
		}

		/// <summary>
		/// Gets the sprite image's total Top Y pixel location when active on the screen
		/// </summary>
		public int Top
		{
			get
			{
				if (image == null)
				{
					return 0;
				}
				
				image.UpdateIfDirty();
				return image.Bounds.Top;
			}
		}

		/// <summary>
		/// Gets the sprite image's current zoom pixel width when active on the screen
		/// </summary>
		public int Width
		{
			get
			{
				if (image == null)
				{
					return 0;
				}
				
				image.UpdateIfDirty();
				return image.Bounds.Width;
			}
		}

		/// <summary>
		/// Gets the sprite image's current zoom pixel height when active on the screen
		/// </summary>
		public int Height
		{
			get
			{
				if (image == null)
				{
					return 0;
				}
				
				image.UpdateIfDirty();
				return image.Bounds.Height;
			}
		}
		
		/// <summary>
		/// Scales the sprite image horizontally and vertically by the given percentages
		/// </summary>
		public void Scale (double ScaleX, double ScaleY)
		{
			EnsureLoaded();
			// Clamped at 0 rather than 0.1; 50 gives a factor of 0.5.
			image.SetScale ((float)Math.Max (0, ScaleX) / 100.0f, (float)Math.Max (0, ScaleY) / 100.0f);
			ProgramWindow.Instance.RefreshIfDue();
		}
		
		/// <summary>
		/// Reverses the sprite image horizontally
		/// </summary>
		public void FlipHorizontal ()
		{
			EnsureLoaded();
			image.FlipHorizontal();
			ProgramWindow.Instance.RefreshIfDue();
		}

		/// <summary>
		/// Reverses the sprite image vertically
		/// </summary>
		public void FlipVertical ()
		{
			EnsureLoaded();
			image.FlipVertical();
			ProgramWindow.Instance.RefreshIfDue();
		}
		
		/// <summary>
		/// Gets the total number of animation frames stored in the sprite
		/// </summary>
		public int FrameCount
		{
			get
			{
				if (image == null)
				{
					return 0;
				}
				return image.FrameCount;
			}
		}

		/// <summary>
		/// Makes the sprite visible in the game canvas
		/// </summary>
		public void Show ()
		{
			EnsureLoaded();
			image.HitTestable = true;
			ProgramWindow.Instance.RefreshIfDue();
		}
		
		/// <summary>
		/// Hides the sprite image from view in the game canvas
		/// </summary>
		public void Hide ()
		{
			EnsureLoaded();
			image.HitTestable = false;
			ProgramWindow.Instance.RefreshIfDue();
		}
		
		/// <summary>
		/// Loads a grid of image frames as an animated sprite to be played from upper left frame to the lower right frame.
		/// Resets any animations, location, rotation, direction, etc. that were previously in place for the sprite.
		/// </summary>
		public void Load (string Filename)
		{
			// Unload first so a reload releases the previous image and removes it from the
			// display.
			Unload();
			
			string filepath = MediaHelper.FindFile (Filename, true, false);
			
			if (!File.Exists (filepath))
			{
				// The message shows only the file name, not the searched path.
				throw new Exception (ResourceStrings.GetFormattedMessage ("Sprite", "ImageFileNotFound", "The image file '{0}' could not be found", new object[] { Path.GetFileName(Filename) }));
			}
			
			image = new Sprite2 (spriteName, filepath);
			image.Definition = this;
			image.Container = ProgramWindow.Instance.GetDisplay();
			ProgramWindow.Instance.GetDisplay().Sprites.Add (image);
			
			// One keyframe per image frame, numbered 1 to FrameCount, each shown for 1000 ms.
			AnimationTimeline = new SpriteAnimationTimeline();
			for (int a = 0; a < image.FrameCount; a++)
			{
				timeline.AddKeyFrame (a + 1, 1000);
			}
		}

		/// <summary>
		/// Clears the currently loaded image from the game canvas and any modifications to the screen for locations
		/// </summary>
		public void Unload ()
		{
			if (image != null)
			{
				this.Hide();
				if (ProgramWindow.Instance.GetDisplay().Sprites.Contains (image))
				{
					ProgramWindow.Instance.GetDisplay().Sprites.Remove (image);
				}
				image.Dispose();
				image = null;
			}
		}
		
		/// <summary>
		/// Returns a boolean value depending on whether this sprite's drawn area collides with the given sprite's drawn area
		/// </summary>
		public bool Intersects (Sprite Sprite)
		{
			EnsureLoaded();
			
			if (image == null)
			{
				return false;
			}
			
			// Another sprite without an image gives false, while this sprite without one throws
			// from EnsureLoaded.
			if (Sprite.image == null)
			{
				return false;
			}
			
			return image.PixelCollidesWith (Sprite.image);
		}
		
		/// <summary>
		/// Returns a boolean value depending on whether this sprite's drawn area contains the indicated X and Y position
		/// </summary>
		public bool ContainsPoint (int X, int Y)
		{
			EnsureLoaded();
			return image.HitTest (X, Y);
		}
		
		/// <summary>
		/// Moves the sprite so that the center of its current area will be located at the indicated X and Y position
		/// </summary>
		public void CenterAt (double X, double Y)
		{
			EnsureLoaded();
			// Bounds are updated before Offset so centering uses the current size.
			image.UpdateIfDirty();
			image.Offset ((float)X, (float)Y);
		}
		
		/// <summary>
		/// Returns a boolean value depending on whether the given location is pointed at from this sprite's center within the given allowed tolerance in degrees (0 - 180)
		/// </summary>
		public bool IsFacing (DrawingLibrary.Point Location, double Tolerance)
		{
			EnsureLoaded();
			
			// direct deg
			DrawingLibrary.Point center = this.GetCenter();
			DrawingLibrary.Point diff = Location - center;
			// Adding 180 maps the -180 to 180 range of Atan2 onto 0 to 360: a target straight to
			// the right gives 180. The result is compared with Rotation without wrapping.
			double towardDirection = 180 + 180.0 / Math.PI * Math.Atan2 (diff.Y, diff.X);
			// float.Epsilon keeps an exact match at the tolerance limit inside.
			if (Math.Abs (this.Rotation - towardDirection) <= Tolerance + float.Epsilon)
			{
				return true;
			}
			
			// west deg
			diff = Location - this.GetOffset (0, -Tolerance * 2);
			towardDirection = 180 + 180.0 / Math.PI * Math.Atan2 (diff.Y, diff.X);
			if (Math.Abs (this.Rotation - towardDirection) <= Tolerance + float.Epsilon)
			{
				return true;
			}
			
			// east deg
			diff = Location - this.GetOffset (0, Tolerance * 2);
			towardDirection = 180 + 180.0 / Math.PI * Math.Atan2 (diff.Y, diff.X);
			if (Math.Abs (this.Rotation - towardDirection) <= Tolerance + float.Epsilon)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Sets this sprite's rotation to point directly at the indicated position
		/// </summary>
		public void PointAt (DrawingLibrary.Point Location)
		{
			EnsureLoaded();
			DrawingLibrary.Point center = this.GetCenter();
			DrawingLibrary.Point diff = Location - center;
			// A target straight below the center gives 90 + 90 = 180; ForwardDirection is
			// subtracted so an image drawn facing another way still points at the target. The
			// Rotation setter wraps negative results, so -90 becomes 270.
			double towardDirection = 90 + 180.0 / Math.PI * Math.Atan2 (diff.Y, diff.X);
			towardDirection -= this.ForwardDirection;
			
			this.Rotation = towardDirection;
			
			image.RefreshArea();
			
			ProgramWindow.Instance.RefreshIfDue();
		}
		
		/// <summary>
		/// Moves this sprite's rotation the indicated number of degrees toward the indicated Location
		/// </summary>
		public void TurnTowards (DrawingLibrary.Point Location, double Degrees)
		{
			EnsureLoaded();
			
			DrawingLibrary.Point center = this.GetCenter();
			// Does nothing when the target is within Max(2, Degrees) pixels of the center; the
			// pixel distance is compared with the degree count as it stands.
			if (center.GetDistance (Location) <= Math.Max (2, Degrees))
			{
				return;
			}
			
			DrawingLibrary.Point diff = Location - center;
			double towardDirection = 180 + 180.0 / Math.PI * Math.Atan2 (diff.Y, diff.X);
			double rotation = this.Rotation;
			
			double dirMult = 1;
			// Picks the turn direction; when the two angles differ by 180 or more, the sign
			// depends on whether they lie on the same side of 181.
			if (Math.Abs (rotation -  towardDirection) < 180)
			{//midways, with +- as mid 0 point overlapping
				dirMult = -Math.Sign (rotation - towardDirection);
			}
			else
			{//edge case that always has posible clockwise possitions if not midway
				if (Math.Sign (181 - towardDirection) != Math.Sign (181 - rotation))
				{//if on diff directional half
					dirMult = Math.Sign (rotation - towardDirection);
				}
				else
				{
					dirMult = -Math.Sign (rotation - towardDirection);
				}
			}
			
			double rotationChange = Degrees * dirMult;
			// The step is cut to the remaining difference so one call never turns past the target.
			if (Math.Abs(rotationChange) >= Math.Abs(towardDirection - rotation))
			{
				rotationChange = Math.Sign(rotationChange) * Math.Abs(towardDirection - rotation);
			}
			
			// If the step would still cross the target direction, rotation snaps onto it.
			if (Math.Sign (Rotation + rotationChange - towardDirection) != Math.Sign (Rotation - towardDirection))
			{
				this.Rotation = towardDirection;
			}
			else
			{
				this.Rotation += rotationChange;
			}
		}
		#endregion
		#region Getters
		
		/// <summary>
		/// Gets the current boundsrectangle this sprite is allotted to display in on the game canvas
		/// </summary>
		public DrawingLibrary.Rectangle GetBounds ()
		{
			EnsureLoaded();
			
			return new DrawingLibrary.Rectangle ((RectangleF)image.Bounds);
		}
		
		/// <summary>
		/// Gets the X,Y location of this sprite's orientation as a Point object
		/// </summary>
		public DrawingLibrary.Point GetLocation ()
		{
			EnsureLoaded();
			
			PointF point = new PointF ((float)this.X, (float)this.Y);
			return new DrawingLibrary.Point (point);
		}

		/// <summary>
		/// Gets the X,Y location of this sprite's center as a Point object
		/// </summary>
		public DrawingLibrary.Point GetCenter ()
		{
			EnsureLoaded();
			return GetOffset (0, 0);
		}
		
		/// <summary>
		/// Sets the sprite's rotation center at a given x and y pixel coordinate offset from its bounds upper left corner
		/// </summary>
		public void SetRotationOffset (double X, double Y)
		{
			EnsureLoaded();
			// Adds to the current Origin rather than replacing it: calling with (5, 0) twice moves
			// the origin 10 pixels.
			PointF offset = new PointF (image.Origin.X + (float)X, image.Origin.Y + (float)Y);
			image.Origin = offset;
		}
		
		/// <summary>
		/// Gets the X,Y location of this sprite's center transformed by the given X and Y pixel coordinate offset as a Point object
		/// </summary>
		public DrawingLibrary.Point GetOffset (double X, double Y)
		{
			// Returns the point at offset (X, Y) from the center of the image's area, turned with
			// the sprite. The offset is negated, and because Matrix.Scale and Matrix.Rotate
			// prepend by default, it is rotated by -dir first, then scaled by the absolute scale
			// factors, so flips are ignored, then moved to the area center by the appended
			// Translate. With Angle 0 and Rotation 0, dir is 90; an offset of (0, 0) always gives
			// the center itself.
			EnsureLoaded();
			image.RefreshArea();
			
			int width = image.Area.Width;
			int height = image.Area.Height;
			// Integer division: an area 5 wide at X 10 gives a center x of 12.
			int x = image.Area.X + width / 2;
			int y = image.Area.Y + height / 2;
			double dir = 90 + image.Angle - image.Rotation;
			
			PointF[] pts = new PointF[]{new PointF ((float)-X, (float)-Y)};
			System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix();
			matrix.Scale (Math.Abs (image.ScaleX), Math.Abs (image.ScaleY));
			matrix.Rotate ((float)-dir);
			
			matrix.Translate (x, y, System.Drawing.Drawing2D.MatrixOrder.Append);
			
			matrix.TransformPoints (pts);
			PointF p = pts[0];
			PointF translatedPoint = new PointF (p.X, p.Y);
			return new DrawingLibrary.Point (translatedPoint);
		}
		
		#endregion
		#region Functions
		
		internal double Lerp (double v0, double v1, double t)
		{
			// Lerp(10, 20, 0.25) is 12.5; t of 0 gives v0 and t of 1 gives v1.
			return v0 * (1.0 - t) + v1 * t;
		}
		
		internal double GetHeading ()
		{
			// Wraps once: a sum of 370 gives 10 and -20 gives 340.
			double rot = Rotation + ForwardDirection;
			if (rot < 0)
			{
				rot += 360;
			}
			else if (rot > 360)
			{
				rot -= 360;
			}
			
			return rot;
		}

		internal double NormalizeAngle (double rotationVal)
		{
			double rot = rotationVal;
			// Wraps once: -30 gives 330, 800 gives 440, and exactly 360 stays 360.
			if (rot < 0)
			{
				rot += 360;
			}
			else if (rot > 360)
			{
				rot -= 360;
			}
			
			return rot;
		}
		
		internal void EnsureLoaded ()
		{
			if (image == null)
			{
				throw new Exception (ResourceStrings.GetFormattedMessage ("Sprite", "SpriteNotLoaded", "This sprite has not been loaded", new object[0]));
			}
		}
		
		public override string ToString ()
		{
			return spriteName;
		}
		
		#endregion
		
		#region IDispose implementation

		void IDisposable.Dispose()
		{
			// Does not remove the image from the display's list; Unload does that before
			// disposing.
			GC.SuppressFinalize (this);
			if (image != null)
			{
				image.Dispose();
				image = null;
			}
		}
		
		#endregion
	}
	
	/// <summary>
	/// A list of sprites using one-based indexes; the sprites themselves are not copied.
	/// </summary>
	[
		NamespaceAlias("Sprites"),
		Extension()
	]
	public class SpriteList : IEnumerable
	{
		internal List<Sprite> sprites;
		
		public SpriteList ()
		{
			this.sprites = new List<Sprite> ();
		}
		
		/// <summary>
		/// Gets a count of how many sprites are currently in the collection of sprites
		/// </summary>
		public int Count
		{
			get { return sprites.Count; }
		}
		
		/// <summary>
		/// Sets the sprite at the given one-based index position in the sprite list
		/// </summary>
		public void SetItem (int Index, Sprite Value)
		{
			if (Index < 1 || Index > sprites.Count)
			{throw new System.Exception (ResourceStrings.GetFormattedMessage ("SpriteList", "IndexOutOfRange", "Index out of range", new object[0]));}
			
			// Index is one-based: 1 maps to sprites[0].
			sprites[Index-1] = Value;
		}
		
		public Sprite Item (int Index)
		{
			if (Index < 1 || Index > sprites.Count)
			{throw new System.Exception (ResourceStrings.GetFormattedMessage ("SpriteList", "IndexOutOfRange", "Index out of range", new object[0]));}
			
			return sprites[Index-1];
		}
		
		/// <summary>
		/// Clears all sprites currently in the sprite list
		/// </summary>
		public void Clear ()
		{
			sprites.Clear();
		}
		
		public void Add (Sprite Sprite)
		{
			sprites.Add (Sprite);
		}
		
		/// <summary>
		/// Adds the range of another sprite list to the current sprite list
		/// </summary>
		public void AddRange (SpriteList List)
		{
			sprites.AddRange (List.sprites);
		}
		
		public void Remove (Sprite Sprite)
		{
			sprites.Remove (Sprite);
		}
		
		public Sprite RemoveAt (int Index)
		{
			if (Index < 1 || Index > sprites.Count)
			{throw new System.Exception (ResourceStrings.GetFormattedMessage ("SpriteList", "IndexOutOfRange", "Index out of range", new object[0]));}
			
			Sprite temp = sprites[Index-1];
			sprites.RemoveAt (Index-1);
			
			return temp;
		}
		
		/// <summary>
		/// Reverses the order of the sprites in the current sprite list
		/// </summary>
		public void Reverse ()
		{
			sprites.Reverse ();
		}
		
		public void Insert (int Index, Sprite Sprite)
		{
			if (Index < 1 || Index > sprites.Count)
			{throw new System.Exception (ResourceStrings.GetFormattedMessage ("SpriteList", "IndexOutOfRange", "Index out of range", new object[0]));}
			
			sprites.Insert (Index-1, Sprite);
		}
		
		/// <summary>
		/// Determines if the sprite is in the sprite list and returns a boolean value
		/// </summary>
		public bool Contains (Sprite Sprite)
		{
			return sprites.Contains (Sprite);
		}
		
		/// <summary>
		/// Determines if a sprite by the specified name is in the sprite list and returns a boolean value
		/// </summary>
		public bool ContainsName (string SpriteName)
		{
			for (int a = 0; a < sprites.Count; a++)
			{
				// Case-insensitive: "Cat" matches "cat".
				if (string.Compare (SpriteName, sprites[a].Name, true) == 0)
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Gets a sprite by its name from the sprite list
		/// </summary>
		public Sprite ItemByName (string SpriteName)
		{
			for (int a = 0; a < sprites.Count; a++)
			{
				if (string.Compare (SpriteName, sprites[a].Name, true) == 0)
				{
					return sprites[a];
				}
			}
			
			throw new Exception (ResourceStrings.GetFormattedMessage ("SpriteList", "SpriteNotFound", "The named sprite does not exist in the list", new object[0]));
		}
		
		/// <summary>
		/// Gets a SpriteList of sprites that intersect with a given sprite
		/// </summary>
		public SpriteList Intersects (Sprite Sprite)
		{
			SpriteList intersects = new SpriteList ();
			
			for (int a = 0; a < sprites.Count; a++)
			{
				Sprite s = sprites[a];
				// Skips the given sprite by reference. Each listed sprite must be loaded, since
				// its Intersects throws otherwise; an unloaded given sprite gives no matches.
				if (s != Sprite)
				{
					if (s.Intersects (Sprite))
					{
						intersects.Add (s);
					}
				}
			}
			
			return intersects;
		}
		
		#region IEnumerable Support
		
		IEnumerator IEnumerable.GetEnumerator ()
		{
			return (IEnumerator)sprites.GetEnumerator ();
		}
		
		[
			HiddenMember()
		]
		public Sprite[] items
		{
			// Returns a new array, so changing it does not change the list.
			get { return this.sprites.ToArray(); }
		}
		
		#endregion
	}
}
