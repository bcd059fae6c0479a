/*
 * A Windows Forms control that keeps a screen-sized off-screen bitmap. Its drawing calls paint
 * into that bitmap and record each changed area as a dirty rectangle. Redraw builds those areas
 * into a second bitmap: it copies the back buffer there, lays the shared renderables and visible
 * sprites over it, and copies the result onto the control. Callers use logical coordinates, which
 * ToDeviceCoords maps to device pixels through an origin offset and an optional flip of one axis.
 * A pen (position, up or down, colour, width) drives line, rectangle, ellipse and text output, and
 * sprites are kept by name in a list sorted by Order. InitializeGraphics must run before any
 * drawing: it builds the buffers, pen and font and starts a background loop that updates sprites
 * under the panel's lock, and ReleaseResources tears all of this down.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Threading;

/// <summary>
/// Double-buffered drawing surface with pen, text and sprite support.
/// </summary>
class GraphicsPanel : System.Windows.Forms.UserControl
{
	#region Constructors

	/// <summary>
	/// Painting goes only through OnPaint, which copies from the buffers. No buffers, pen brush or
	/// font exist until InitializeGraphics is called, so drawing methods need that call first.
	/// </summary>
	public GraphicsPanel()
	{
		// This call is required by the Windows.Forms Designer.
		InitializeControl();
		
		// With Selectable off, the panel does not take keyboard focus when clicked.
		SetStyle( ControlStyles.Selectable, false );
		// UserPaint with AllPaintingInWmPaint skips the separate background erase, so the control
		// is never wiped to BackColor between the buffer copies.
		ControlStyles cs = ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint;
		SetStyle( cs, true );
	}

	#endregion

	#region Public Fields

	/// <summary>
	/// Named sprites, re-sorted by Order after each add or order change. InitializeGraphics,
	/// ResetRenderables and ResetSprites replace the whole object, so a reference kept by a caller
	/// can go stale.
	/// </summary>
	public DrawingSurface Sprites = new DrawingSurface();
	/// <summary>
	/// Device-space rectangles drawn into since the last Redraw. Redraw and BlitBufferToForm copy
	/// only these areas and then empty the list.
	/// </summary>
	public IRectangleList DirtyRegions = new RegionList();
	public bool AllowRedraw;

	#endregion

	#region Required designer variable.

	internal System.ComponentModel.Container Components = null;

	#endregion

	#region Drawing State

	/// <summary>
	/// Static, so it is shared by every panel instance and replaced by each InitializeGraphics.
	/// Redraw draws each visible entry whose bounds meet a dirty area, before the sprites.
	/// </summary>
	internal static List<IRenderable> Renderables;

	/// <summary>
	/// BackBuffer holds the lasting picture that all drawing calls paint into.
	/// </summary>
	internal Graphics BufferGraphics;
	internal Bitmap BackBuffer;
	/// <summary>
	/// SecondaryBuffer is a scratch composite: Redraw copies dirty areas of BackBuffer into it and
	/// draws renderables and sprites on top, so these never become part of BackBuffer.
	/// </summary>
	internal Graphics SecondaryGraphics;
	internal Bitmap SecondaryBuffer;
	/// <summary>
	/// The size is that of the primary screen, not of the control, so the buffers cover the control
	/// at any size it is resized to.
	/// </summary>
	internal int ScreenWidth;
	internal int ScreenHeight;
	/// <summary>
	/// Dirty rectangles that do not touch this area are dropped by InvalidateRect and
	/// InvalidateRegion.
	/// </summary>
	internal Rectangle ScreenBounds;
	/// <summary>
	/// Created in InitializeGraphics. ReleaseResources treats a non-null value as the sign that the
	/// buffers exist, and printing reads its DPI.
	/// </summary>
	internal Graphics FormGraphics;
	/// <summary>
	/// Empty means no clip. When set, it limits only where Redraw draws sprites; it is in device
	/// pixels and is not mapped.
	/// </summary>
	internal Rectangle ClipBounds;
	internal Pen DrawPen = new Pen( Color.Black );
	internal Brush FillBrush;
	/// <summary>
	/// Held in logical coordinates and mapped to device pixels only when something is drawn.
	/// </summary>
	internal Point PenPosition = new Point( 0, 0 );
	internal System.Drawing.Font TextFont;
	internal bool IsPenDown;
	/// <summary>
	/// With no flip, device = offset + logical; on a flipped axis, device = offset − logical.
	/// </summary>
	internal int OffsetX;
	internal int OffsetY;
	internal bool IsXFlipped;
	internal bool IsYFlipped;
	/// <summary>
	/// Hides Control.IsDisposed. It stops ReleaseResources from running twice and ends the
	/// RenderLoop.
	/// </summary>
	internal new bool IsDisposed;
	internal bool IsHighQuality;
	internal Thread RefreshThread;

	#endregion

	#region Pixel copies

	/// <summary>
	/// Copies a block of pixels from Source onto Target unchanged, alpha included.
	/// </summary>
	private static void CopyPixels( Graphics Target, int x, int y, int w, int h, Image Source, int sx, int sy )
	{
		// Zero or negative sizes return before the Graphics is touched.
		if ( w <= 0 || h <= 0 )
			return;

		// SourceCopy replaces target pixels, alpha included, instead of blending them. The earlier
		// mode is put back so that later drawing on the same Graphics still blends.
		System.Drawing.Drawing2D.CompositingMode mode = Target.CompositingMode;
		Target.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
		Target.DrawImage( Source, new Rectangle( x, y, w, h ), sx, sy, w, h, GraphicsUnit.Pixel );
		Target.CompositingMode = mode;
	}

	/// <summary>
	/// Copies a block of the back buffer to another place in it, through a copy so that the two
	/// areas may overlap.
	/// </summary>
	private void CopyWithinBuffer( int x, int y, int w, int h, int sx, int sy )
	{
		if ( w <= 0 || h <= 0 )
			return;

		// The source block is first copied whole into a separate bitmap of the same format and
		// then copied to the target. All source pixels are therefore read before any are
		// overwritten, which is what lets the two areas overlap.
		using ( Bitmap part = new Bitmap( w, h, System.Drawing.Imaging.PixelFormat.Format32bppPArgb ) )
		{
			using ( Graphics g = Graphics.FromImage( part ) )
			{
				CopyPixels( g, 0, 0, w, h, BackBuffer, sx, sy );
			}
			CopyPixels( BufferGraphics, x, y, w, h, part, 0, 0 );
		}
	}

	#endregion

	#region Windows Form Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	internal void InitializeControl()
	{
		this.BackColor = System.Drawing.Color.White;
		this.CausesValidation = false;
		this.Name = "GraphicsPanel";
		this.Size = new System.Drawing.Size( 422, 390 );
		// The Load and SizeChanged handlers are attached here.
		this.Load += new System.EventHandler( HandleLoad );
		this.SizeChanged += new System.EventHandler( this.HandleSizeChanged );
		
	}
	#endregion

	#region Properties 

	/// <summary>
	/// Each read builds a new Bitmap copied from the back buffer, so it is a snapshot that must be
	/// read again after further drawing.
	/// </summary>
	internal Bitmap BackBufferImage
	{
		get
		{
			// Clone copies the pixels into a new Bitmap that the caller owns and should dispose.
			return ( Bitmap )BackBuffer.Clone();
		}
	}

	/// <summary>
	/// Returns the Graphics for the control's own surface. Anything drawn through it is not kept in
	/// the buffers and is covered by the next Redraw of that area.
	/// </summary>
	internal Graphics BitGraphics
	{
		get
		{
			return FormGraphics;
		}
	}

	/// <summary>
	/// The back buffer's Graphics. Drawing through it does not record any dirty area, so the caller
	/// must mark the area itself before Redraw shows it.
	/// </summary>
	internal Graphics BuildingGraphics
	{
		get
		{
			return BufferGraphics;
		}
	}

	internal DrawingSurface XSprites
	{
		get
		{
			return Sprites;
		}
	}

	public bool PenIsDown
	{
		get
		{
			return IsPenDown;
		}
	}

	public System.Drawing.Point PenLocation
	{
		get
		{
			return PenPosition;
		}
	}

	/// <summary>
	/// Device x of logical x = 0.
	/// </summary>
	public int OriginX
	{
		get
		{
			return OffsetX;
		}
	}

	public int OriginY
	{
		get
		{
			return OffsetY;
		}
	}

	/// <summary>
	/// The setter changes only BufferGraphics, so composite and sprite drawing keep their own
	/// settings. InitializeGraphics builds a new BufferGraphics with default settings but leaves
	/// IsHighQuality as it is, so the value has to be set again after that call.
	/// </summary>
	internal bool HighQualityRendering
	{
		get
		{
			return IsHighQuality;
		}
		set
		{
			IsHighQuality = value;
			if ( value )
			{
				BufferGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				BufferGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				BufferGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				BufferGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
			}
			else
			{
				BufferGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
				BufferGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
				BufferGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
				BufferGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
			}
		}
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Prints one page through HandlePrintPage to the default printer. Print returns once the page
	/// has been produced.
	/// </summary>
	public void PrintPanel()
	{
		PrintDocument pd = new PrintDocument();
		pd.PrintPage += new PrintPageEventHandler( this.HandlePrintPage );
		pd.Print();
	}

	/// <summary>
	/// Each vertex goes through TransformPointF, where NaN becomes 0 and values are truncated. The
	/// shape is filled with FillBrush or outlined with DrawPen, and a rectangle around it is marked
	/// dirty in device space.
	/// </summary>
	public void DrawPolygonShape( System.Drawing.PointF[] path, bool fill )
	{
		System.Drawing.PointF[] sPath = new System.Drawing.PointF[path.Length];

		for ( int i = 0; i < path.Length; i ++ )
		{
			sPath[i] = TransformPointF( path[i] );
		}

		if ( fill )
		{
			BufferGraphics.FillPolygon( FillBrush, sPath );
		}
		else
		{
			BufferGraphics.DrawPolygon( DrawPen, sPath );
		}

		// The limits start at the screen size and at 0. So if every point lies right of the
		// screen, minX stays ScreenWidth, and if every point lies left of 0, maxX stays 0.
		float minX = ScreenWidth;
		float minY = ScreenHeight;
		float maxX = 0;
		float maxY = 0;

		for ( int i = 0; i < path.Length; i ++ )
		{
			minX = Math.Min( minX, sPath[i].X );
			minY = Math.Min( minY, sPath[i].Y );
			maxX = Math.Max( maxX, sPath[i].X );
			maxY = Math.Max( maxY, sPath[i].Y );
		}

		// Traced: points (10,10), (50,10) and (30,40) with pen width 1 give Rectangle(9, 9, 51,
		// 41).
		Rectangle r = new Rectangle( ( int )( minX - DrawPen.Width ), ( int )( minY - DrawPen.Width ), ( int )( maxX + DrawPen.Width ), ( int )( maxY + DrawPen.Width ) );
		InvalidateRegion( r );
	}

	public void SetClipBounds( int x, int y, int w, int h )
	{
		ClipBounds = new Rectangle( x, y, w, h );
	}

	/// <summary>
	/// The file is loaded on each call. Source (srcX, srcY, w, h) is cut to the image, then to the
	/// target size, and repeated across the target. Example: a 100×80 image with srcX 20 and target
	/// (0,0,150,50) gives source (20,0,80,50), drawn once 80 wide at x 0 and once 70 wide at x 80.
	/// </summary>
	public void TileImageFromFile( string fileName, int x, int y, int w, int h, int srcX, int srcY )
	{
		Bitmap image = ( Bitmap )Image.FromFile( fileName );
		if ( image == null )
		{
			return;
		}

		// Pixels are copied at x, y without mapping, while this rectangle goes to InvalidateRect,
		// which applies origin and flip.
		Rectangle target = new Rectangle( x, y, w, h );
		Rectangle imageBounds = new Rectangle( 0, 0, image.Width, image.Height );
		Rectangle source = new Rectangle( srcX, srcY, w, h );
		source.Intersect( imageBounds );

		if ( source.Height > target.Height )
		{
			source.Height = target.Height;
		}
		if ( source.Width > target.Width )
		{
			source.Width = target.Width;
		}
		if ( source.IsEmpty )
		{
			return;
		}

		// Each step moves by one source tile. The last row and column are cut to what is left of
		// the target, as the Min calls below do.
		for ( int ty = y; ty < y + h; ty += source.Height )
		{
			for ( int tx = x; tx < x + w; tx += source.Width )
			{
				int width = Math.Min( source.Width, x + w - tx );
				int height = Math.Min( source.Height, y + h - ty );
				if ( width > 0 && height > 0 )
				{
					CopyPixels( BufferGraphics, tx, ty, width, height, image, source.X, source.Y );
				}
			}
		}

		InvalidateRect( target );
	}

	/// <summary>
	/// Stamps the sprite onto the back buffer repeatedly, starting dx, dy before the corner so that
	/// the pattern can be shifted. The clip trims partial tiles to the rectangle. The sprite's
	/// position is left at the last tile drawn, and its Bounds width and height must be positive
	/// for the loops to advance.
	/// </summary>
	public void TileSprite( string name, int x, int y, int w, int h, int dx, int dy )
	{
		// This sprite method, like the ones below it, looks the sprite up by name and throws the
		// same formatted message when none is loaded.
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}

		Rectangle r = new Rectangle( x, y, w, h );
		BufferGraphics.SetClip( r );

		// Example: x 0, w 100, dx 10 and a 40-wide sprite give columns at −10, 30 and 70, with the
		// first one clipped.
		for ( int j = y - dy; j < y + h; j += renderer.Bounds.Height )
		{
			for ( int i = x - dx; i < x + w; i += renderer.Bounds.Width )
			{
				renderer.SetPosition( i, j );
				renderer.Draw( BufferGraphics );
			}
		}
		BufferGraphics.ResetClip();
		InvalidateRect( r );
	}

	/// <summary>
	/// Copies a w×h block from (fromX, fromY) to (toX, toY) within the back buffer. Because
	/// CopyWithinBuffer goes through a temporary bitmap, the two areas may overlap.
	/// </summary>
	public void CopyRegion( int fromX, int fromY, int w, int h, int toX, int toY )
	{
		var r = new Rectangle( toX, toY, w, h );
		// Source and destination are the same buffer; the rectangles are passed straight through
		// with no origin or flip mapping, yet the dirty area below goes through InvalidateRect,
		// which does apply them.
		CopyWithinBuffer( toX, toY, w, h, fromX, fromY );
		InvalidateRect( r );
	}

	/// <summary>
	/// Shifts the contents of the rectangle by dx, dy. Pixels pushed past its edge are lost, and
	/// the strip left uncovered keeps its old pixels. Example: w 100 with dx 10 copies columns 0–89
	/// to 10–99, and with dx −10 copies 10–99 to 0–89.
	/// </summary>
	public void ScrollRegion( int x, int y, int w, int h, int dx, int dy )
	{
		var srcX = x;
		var srcY = y;
		var destX = x;
		var destY = y;
		if ( dx > 0 )
		{
			destX += dx;
		}
		else
		{
			srcX -= dx;
		}

		if ( dy > 0 )
		{
			destY += dy;
		}
		else
		{
			srcY -= dy;
		}

		// When |dx| ≥ w or |dy| ≥ h the size is zero or less and nothing is copied, but the whole
		// rectangle is still marked dirty.
		CopyWithinBuffer( destX, destY, w - Math.Abs( dx ), h - Math.Abs( dy ), srcX, srcY );
		InvalidateRect( new Rectangle( x, y, w, h ) );
	}

	/// <summary>
	/// A new brush is made for each call. Drawing uses x, y unmapped, and the dirty area goes
	/// through InvalidateRect.
	/// </summary>
	public void FillRect( int x, int y, int w, int h, System.Drawing.Color col )
	{
		BufferGraphics.FillRectangle( new System.Drawing.SolidBrush( col ), x, y, w, h );
		InvalidateRect( new System.Drawing.Rectangle( x, y, w, h ) );
	}

	public void ResetPenPoint()
	{
		PlotPoint( PenPosition.X, PenPosition.Y );
	}

	public void PlotPoint( int x, int y )
	{
	}

	/// <summary>
	/// Sprite names are unique, so a duplicate name throws before anything is added. The new sprite
	/// points back to this panel, and the list is re-sorted so that Order sets its drawing place.
	/// Redraw draws only sprites whose HitTestable is true, and ShowSprite is what sets it.
	/// </summary>
	public Sprite2 CreateSprite( string name, string url )
	{
		if ( Sprites.FindByName( name ) != null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "DuplicateSpriteName", "You have already loaded a sprite named '{0}'", new object[] { name } ) );
		}

		Sprite2 renderer = new Sprite2( name, url );
		renderer.Container = this;
		Sprites.Add( renderer );
		Sprites.Sort();
		return renderer;
	}

	/// <summary>
	/// Hidden first, then disposed and removed from the list.
	/// </summary>
	public void DestroySprite( string name )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}

		renderer.HitTestable = false;
		renderer.Dispose();
		Sprites.Remove( renderer );
	}

	/// <summary>
	/// After Sort, Order sets the sequence in which Redraw draws the sprites. A visible sprite's
	/// bounds are marked dirty so that the new stacking shows on the next Redraw. InvalidateRect
	/// leaves them unchanged when the origin is 0,0 with no flip, as ShowSprite requires.
	/// </summary>
	public void SetSpriteZIndex( string name, int zIndex )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}

		renderer.Order = zIndex;
		Sprites.Sort();

		if ( renderer.HitTestable )
		{
			InvalidateRect( renderer.Bounds );
		}
	}

	/// <summary>
	/// Sprite positions and bounds are device pixels, so any origin offset or flip is refused here.
	/// </summary>
	public void ShowSprite( string name )
	{
		if ( OriginX != 0 || OriginY != 0 || IsXFlipped || IsYFlipped )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NotUsingDeviceCoords", "You must be using device coordinates to use sprites.", new object[0] ) );
		}

		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.HitTestable = true;
	}

	public void FlipSpriteHorizontally( string name )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.FlipHorizontal();
	}

	public void FlipSpriteVertically( string name )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.FlipVertical();
	}

	public void ScaleSprite( string name, float scaleX, float scaleY )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.SetScale( scaleX, scaleY );
	}

	public void SetSpriteCanCollide( string name, bool canCollide )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.Enabled = canCollide;
	}

	public void SetSpriteFrames( string name, bool loop, int[] frames )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.SetTimeline( loop, frames );
	}

	/// <summary>
	/// Draws onto the back buffer, not the composite, so the image stays on the canvas after the
	/// sprite moves or is hidden.
	/// </summary>
	public void DrawSprite( string name )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.Draw( BufferGraphics );
		InvalidateRect( renderer.Bounds );
	}

	public void SetSpriteRotation( string name, float angle )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.SetRotation( angle );
	}

	public void RotateSpriteBy( string name, float amount )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.Rotate( amount );
	}

	public int GetSpriteFrameCount( string name )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		return renderer.FrameCount;
	}

	public void SetSpriteLayer( string name, int value )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.Order = value;
		Sprites.Sort();
	}

	/// <summary>
	/// Clearing HitTestable stops Redraw from drawing the sprite and makes FindOverlappingSprites
	/// return nothing for it. The sprite stays loaded.
	/// </summary>
	public void HideSprite( string name )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.HitTestable = false;
	}

	/// <summary>
	/// Has the same effect as HideSprite: only HitTestable is cleared.
	/// </summary>
	public void DisableSprite( string name )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.HitTestable = false;
	}

	/// <summary>
	/// These getters return the sprite's Bounds in device pixels.
	/// </summary>
	public int GetSpriteLeft( string name )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		return renderer.Bounds.Left;
	}

	public int GetSpriteTop( string name )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		return renderer.Bounds.Top;
	}

	public int GetSpriteWidth( string name )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		return renderer.Bounds.Width;
	}

	public int GetSpriteHeight( string name )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		return renderer.Bounds.Height;
	}

	public void SetSpritePosition( string name, int x, int y )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.SetPosition( x, y );
	}

	/// <summary>
	/// Color.FromArgb throws ArgumentException for any component outside 0–255, and the colour is
	/// fully opaque.
	/// </summary>
	public void SetSpriteColor( string name, int red, int green, int blue )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.FillColor( System.Drawing.Color.FromArgb( red, green, blue ) );
	}

	public void SetSpriteAlpha( string name, float opacity )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.Opacity = opacity;
	}

	public void MoveSpriteBy( string name, int dx, int dy )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		renderer.Move( dx, dy );
	}

	/// <summary>
	/// Returns an empty list when the named sprite is hidden. Otherwise it lists each other sprite
	/// that PixelCollidesWith reports, in Sprites order. The other sprites' HitTestable is not
	/// checked here.
	/// </summary>
	public System.Collections.Generic.List<string> FindOverlappingSprites( string name )
	{
		System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}

		if ( renderer.HitTestable == false )
		{
			return list;
		}

		for ( int i = 0; i < Sprites.Count; i ++ )
		{
			Sprite2 other = Sprites[i];
			if ( other != renderer && other.PixelCollidesWith( renderer ) )
			{
				list.Add( other.Name );
			}
		}

		return list;
	}

	public bool HitTestSprite( string name, int x, int y )
	{
		Sprite2 renderer = Sprites.FindByName( name );
		if ( renderer == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { name } ) );
		}
		return renderer.HitTest( x, y );
	}

	/// <summary>
	/// Unlike FindOverlappingSprites, neither sprite's HitTestable is checked.
	/// </summary>
	public bool SpritesOverlap( string lefthand, string righthand )
	{
		Sprite2 left = Sprites.FindByName( lefthand );
		if ( left == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { lefthand } ) );
		}
		Sprite2 right = Sprites.FindByName( righthand );
		if ( right == null )
		{
			throw new System.Exception( ResourceStrings.GetFormattedMessage( "Sprite", "NamedSpriteNotLoaded", "There is no loaded sprite named '{0}'", new object[] { righthand } ) );
		}
		return left.PixelCollidesWith( right );
	}

	/// <summary>
	/// Disposes the current font first, so TextFont must already exist, which InitializeGraphics
	/// ensures. The size uses the Font constructor's default unit, points.
	/// </summary>
	public void SetFont( string fontName, int fontSize, bool bold, bool italic, bool underline )
	{
		TextFont.Dispose();
		System.Drawing.FontStyle styles = System.Drawing.FontStyle.Regular;

		if ( bold )
			styles |= System.Drawing.FontStyle.Bold;
		if ( italic )
			styles = styles | System.Drawing.FontStyle.Italic;
		if ( underline )
			styles = styles | System.Drawing.FontStyle.Underline;

		TextFont = new System.Drawing.Font( fontName, fontSize, styles );
	}

	public void DrawText( string text, int x, int y, int width, int height )
	{
		// An extra "X" is measured so the layout box is about one character wider than the text.
		// Text wraps within width and height, is drawn with FillBrush at the unmapped x, y, and
		// the whole client area is marked dirty.
		System.Drawing.Size textSize = BufferGraphics.MeasureString( text + "X", TextFont, new System.Drawing.SizeF( width, height ) ).ToSize();
		// Width and height are given as x plus size; only rf is used for drawing, so r serves
		// only for its position.
		System.Drawing.Rectangle r = new System.Drawing.Rectangle( x, y, x + textSize.Width, y + textSize.Height );
		System.Drawing.RectangleF rf = new System.Drawing.RectangleF( r.X, r.Y, textSize.Width, textSize.Height );
		BufferGraphics.DrawString( text, TextFont, FillBrush, rf );
		InvalidateAll();
	}

	/// <summary>
	/// Draws at the pen position mapped by hand through origin and flip, the same mapping as
	/// ToDeviceCoords, then moves the pen by the measured size of the text plus a space. The world
	/// transform is saved and cleared so that it cannot shift the text.
	/// </summary>
	public void PrintText( string text, bool moveVertical )
	{
		System.Drawing.Drawing2D.Matrix oldMatrix = BufferGraphics.Transform;
		BufferGraphics.ResetTransform();

		int x = OriginX;
		int y = OriginY;

		if ( IsXFlipped )
		{
			x -= PenPosition.X;
		}
		else
		{
			x += PenPosition.X;
		}
		if ( IsYFlipped )
		{
			y -= PenPosition.Y;
		}
		else
		{
			y += PenPosition.Y;
		}

		System.Drawing.Size textSize = BufferGraphics.MeasureString( text + " ", TextFont ).ToSize();
		BufferGraphics.DrawString( text, TextFont, FillBrush, x, y );

		// Example: origin (100,200) with Y flipped and pen (10,20) draws at (110,180). A 15-high
		// line then moves the pen to Y 5, which is device 195, lower on screen. Offset works in
		// place because PenPosition is a field; on a property it would change a copy.
		if ( moveVertical )
			PenPosition.Offset( 0, IsYFlipped ? - textSize.Height : textSize.Height );
		else
			PenPosition.Offset( IsXFlipped ? - textSize.Width : textSize.Width, 0 );

		BufferGraphics.Transform = oldMatrix;
		InvalidateAll();
	}

	/// <summary>
	/// Moves the pen without drawing, whatever its up or down state.
	/// </summary>
	public void MovePenTo( int x, int y )
	{
		PenPosition = new System.Drawing.Point( x, y );
	}

	public void SetPixel( int x, int y, System.Drawing.Color c )
	{
		var pDest = ToDeviceCoords( x, y );
		// Points off the screen buffer are dropped.
		if ( pDest.X < 0 || pDest.Y < 0 || pDest.X >= ScreenWidth || pDest.Y >= ScreenHeight )
			return;

		// Alpha is dropped: the pixel is set fully opaque.
		BackBuffer.SetPixel( pDest.X, pDest.Y, Color.FromArgb( 255, c ) );

		// Built from logical x, y and mapped by InvalidateRect. Inflate(5,5) makes an 11×11 area
		// centred on the pixel, for example (3,4) becomes (−2,−1,11,11).
		System.Drawing.Rectangle r = new System.Drawing.Rectangle( x, y, 1, 1 );
		r.Inflate( 5, 5 );
		InvalidateRect( r );
	}

	/// <summary>
	/// NaN becomes 0 and values are truncated toward zero. Points off the buffer give Black instead
	/// of throwing. Only BackBuffer is read, so sprites and renderables are not seen.
	/// </summary>
	internal System.Drawing.Color GetPixel( double x, double y )
	{
		var pDest = TransformDoubles( x, y );
		if ( pDest.X < 0 || pDest.Y < 0 || pDest.X >= ScreenWidth || pDest.Y >= ScreenHeight )
			return System.Drawing.Color.Black;

		return BackBuffer.GetPixel( pDest.X, pDest.Y );
	}

	public void DrawPixel( int x, int y )
	{
		SetPixel( x, y, DrawPen.Color );
	}

	/// <summary>
	/// Both ends are mapped to device pixels, and the temporary pen is disposed after use. The
	/// dirty area is already in device space, so it goes through InvalidateRegion. Example:
	/// (0,0)–(10,0) with width 2 gives LTRB(0,0,10,0) inflated by 7, which is (−7,−7,24,14).
	/// </summary>
	internal void DrawLineSegment( System.Drawing.Color col, float nWidth, int x, int y, int x2, int y2 )
	{
		var p1 = ToDeviceCoords( x, y );
		var p2 = ToDeviceCoords( x2, y2 );

		using ( var pen = new System.Drawing.Pen( col, nWidth ) )
		{
			BufferGraphics.DrawLine( pen, p1, p2 );
		}

		var area = System.Drawing.Rectangle.FromLTRB( Math.Min( p1.X, p2.X ), Math.Min( p1.Y, p2.Y ), Math.Max( p1.X, p2.X ), Math.Max( p1.Y, p2.Y ) );
		area.Inflate( (int)nWidth + 5, (int)nWidth + 5 );
		InvalidateRegion( area );
	}

	/// <summary>
	/// Lifts the pen to move to the start, then puts it down to draw. The pen ends down whatever
	/// its state was before.
	/// </summary>
	public void SetPenLine( int x, int y, int x2, int y2 )
	{
		IsPenDown = false;
		LineTo( x, y );
		IsPenDown = true;
		LineTo( x2, y2 );
	}

	/// <summary>
	/// Only the corner is mapped and the size is kept, so on a flipped axis the rectangle still
	/// extends right or down from the mapped corner. Non-positive sizes draw nothing.
	/// </summary>
	internal void DrawRectangleShape( System.Drawing.Color col, float nWidth, System.Drawing.Rectangle r, bool fill )
	{
		var nr = TransformPoint( r.Location );
		var nr2 = new System.Drawing.Rectangle( nr, r.Size );
		if ( nr2.Width <= 0 || nr2.Height <= 0 )
			return;

		if ( fill )
		{
			BufferGraphics.FillRectangle( new System.Drawing.SolidBrush( col ), nr2 );
		}
		else
		{
			BufferGraphics.DrawRectangle( new System.Drawing.Pen( col, nWidth ), nr2 );
		}

		int fudge = (int)nWidth;
		var area = System.Drawing.Rectangle.Inflate( nr2, fudge + 3, fudge + 3 );

		InvalidateRegion( area );
	}

	/// <summary>
	/// Same as DrawRectangleShape but at the pen position with the current pen and brush. The pen
	/// does not move.
	/// </summary>
	public void DrawRect( int w, int h, bool fill )
	{
		if ( w <= 0 || h <= 0 )
			return;

		var nr = TransformPoint( PenPosition );
		var nr2 = new System.Drawing.Rectangle( nr, new System.Drawing.Size( w, h ) );

		if ( fill )
		{
			BufferGraphics.FillRectangle( FillBrush, nr2 );
		}
		else
		{
			BufferGraphics.DrawRectangle( DrawPen, nr2 );
		}

		int fudge = (int)DrawPen.Width;
		var area = System.Drawing.Rectangle.Inflate( nr2, fudge + 3, fudge + 3 );

		InvalidateRegion( area );
	}

	/// <summary>
	/// x, y is the centre. Example: centre (50,50), w 20, h 10 gives logical box (39,44,21,11). Odd
	/// sizes lose the half pixel through integer division. TransformRectangle re-orders the
	/// corners, so flipped axes still give a positive size.
	/// </summary>
	public void DrawEllipseShape( System.Drawing.Color col, float nWidth, int x, int y, int w, int h, bool fill )
	{
		var area = new System.Drawing.Rectangle( x - w / 2 - 1, y - h / 2 - 1, w + 1, h + 1 );

		area = TransformRectangle( area );

		if ( fill )
		{
			BufferGraphics.FillEllipse( new System.Drawing.SolidBrush( col ), area );
		}
		else
		{
			BufferGraphics.DrawEllipse( new System.Drawing.Pen( col, nWidth ), area );
		}

		area.Inflate( ( int )nWidth, ( int )nWidth );
		InvalidateRegion( area );
	}

	/// <summary>
	/// Same box rule as DrawEllipseShape, centred on the pen, which does not move.
	/// </summary>
	public void DrawEllipseAtPen( int w, int h, bool fill )
	{
		var area = new System.Drawing.Rectangle( PenPosition.X - w / 2 - 1, PenPosition.Y - h / 2 - 1, w + 1, h + 1 );

		area = TransformRectangle( area );

		if ( fill )
		{
			BufferGraphics.FillEllipse( FillBrush, area );
		}
		else
		{
			BufferGraphics.DrawEllipse( DrawPen, area );
		}

		int fudge = (int)DrawPen.Width;
		area.Inflate( fudge, fudge );
		InvalidateRegion( area );
	}

	public void PenUp()
	{
		IsPenDown = false;
	}

	public void PenDown()
	{
		IsPenDown = true;
	}

	/// <summary>
	/// Clears only the back buffer. Visible sprites and renderables are drawn over it again on the
	/// next Redraw.
	/// </summary>
	public void ClearScreen( System.Drawing.Color color )
	{
		BufferGraphics.Clear( color );
		InvalidateAll();
	}

	/// <summary>
	/// Hides every sprite before Redraw so that areas already dirty are repainted without them,
	/// then disposes and replaces the list. Redraw returns at once if no area is dirty.
	/// </summary>
	public void ResetSprites()
	{
		foreach ( Sprite2 r in Sprites )
		{
			r.HitTestable = false;
		}

		Redraw();

		Sprites.Dispose();
		Sprites = new DrawingSurface();
	}

	/// <summary>
	/// Keeps the colour; SetPenColor in turn keeps the width. Both the brush and the pen take the
	/// new colour.
	/// </summary>
	public void SetPenWidth( int width )
	{
		DrawPen.Width = width;
	}

	public void SetPenColor( System.Drawing.Color color )
	{
		FillBrush = new System.Drawing.SolidBrush( color );
		DrawPen = new System.Drawing.Pen( FillBrush, DrawPen.Width );
	}

	/// <summary>
	/// A relative move that draws only if the pen is down.
	/// </summary>
	public void MovePenBy( int dx, int dy )
	{
		LineTo( PenPosition.X + dx, PenPosition.Y + dy );
	}

	/// <summary>
	/// Draws in device pixels from the mapped pen position to the mapped target. The dirty
	/// rectangle is built in logical space, padded by the pen width and mapped by InvalidateRect.
	/// Example: pen (10,10) to (40,20) with width 2 gives (8,8,34,14). The pen moves whether or not
	/// anything was drawn.
	/// </summary>
	public void LineTo( int x, int y )
	{
		System.Drawing.Point target = ToDeviceCoords( x, y );
		if ( IsPenDown )
		{
			BufferGraphics.DrawLine( DrawPen, TransformPoint( PenPosition ), target );
			int minX = Math.Min( PenPosition.X, x );
			int minY = Math.Min( PenPosition.Y, y );
			int maxX = Math.Max( PenPosition.X, x );
			int maxY = Math.Max( PenPosition.Y, y );
			int fudge = (int)DrawPen.Width;
			System.Drawing.Rectangle r = new System.Drawing.Rectangle( minX - fudge, minY - fudge, maxX - minX + fudge * 2, maxY - minY + fudge * 2 );
			InvalidateRect( r );
		}
		PenPosition = new System.Drawing.Point( x, y );
	}

	/// <summary>
	/// The fields are stored before the check, so a request to flip both axes throws after the new
	/// offset and flips are already in place. Mapping is done by ToDeviceCoords, so any world
	/// transform on the back buffer is cleared.
	/// </summary>
	public void SetOrigin( int x, int y, bool flipX, bool flipY )
	{
		OffsetX = x;
		OffsetY = y;

		IsXFlipped = flipX;
		IsYFlipped = flipY;

		if ( flipX )
		{
			if ( flipY )
			{
				throw new System.Exception( ResourceStrings.GetFormattedMessage( "Drawing", "SetOriginParameterInvalid", "You may flip the X OR Y axis, but not both", new object[0] ) );
			}
		}

		BufferGraphics.ResetTransform();
	}

	/// <summary>
	/// The inverse of ToDeviceCoords. Example: origin (100,200) with Y flipped maps device
	/// (130,150) to logical (30,50).
	/// </summary>
	public System.Drawing.Point ToLogicalPoint( System.Drawing.Point pt )
	{
		return ToLogicalCoords( pt );
	}

	/// <summary>
	/// Runs once, guarded by IsDisposed. An exception partway stops the teardown and leaves the
	/// remaining fields as they are.
	/// </summary>
	public void ReleaseResources()
	{
		if ( IsDisposed )
		{
			return ;
		}

		IsDisposed = true;

		try
		{
			// IsDisposed is already true, so RenderLoop's condition fails on its next pass. Join
			// gives it 50 ms to end by itself before Abort.
			if ( RefreshThread != null && ! RefreshThread.Join( 50 ) )
			{
				RefreshThread.Abort();
			}

			// The buffers exist only if InitializeGraphics ran, and FormGraphics is what shows
			// that.
			if ( FormGraphics != null )
			{
				SecondaryGraphics.Dispose();
				SecondaryGraphics = null;

				BufferGraphics.Dispose();
				BufferGraphics = null;

				SecondaryBuffer.Dispose();
				SecondaryBuffer = null;

				BackBuffer.Dispose();
				BackBuffer = null;

				DirtyRegions.Clear();
				DirtyRegions = null;

				FormGraphics.Dispose();
				FormGraphics = null;

				DrawPen.Dispose();
				FillBrush.Dispose();

				DrawPen = null;
				FillBrush = null;

				Sprites.Dispose();
				Sprites = null;

				// Disposes each renderable that implements IDisposable.
				foreach ( object o in Renderables )
				{
					if ( o is System.IDisposable )
					{
						( ( System.IDisposable )o ).Dispose();
					}
				}

				Renderables = null;

				if ( Components != null )
				{
					Components.Dispose();
					Components = null;
				}
			}
		}
		catch ( System.Exception )
		{
			//apps shutting down. doesn't matter
		}
	}

	/// <summary>
	/// Holds the panel's lock throughout. Monitor is reentrant, so the nested calls that take it
	/// again succeed, while RenderLoop's TryEnter fails until this returns. The new thread
	/// therefore touches nothing before the pen, brush and font are set.
	/// </summary>
	public void InitializeGraphics()
	{
		Monitor.Enter( this );
		try
		{
			// Any earlier set of buffers is released first, so calling this again does not
			// leak them.
			if ( ! IsDisposed )
			{
				ReleaseResources();
			}
			// Must come after ReleaseResources, which sets the flag to true. Otherwise the new
			// render thread would stop at once.
			IsDisposed = false;

			Renderables = new List<IRenderable>();
			DirtyRegions = new RegionList();
			Sprites = new DrawingSurface();
			base.HandleDestroyed += new System.EventHandler( this.HandleDestroyed );

			//Go fullscreen
			ScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
			ScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
			ScreenBounds = new System.Drawing.Rectangle( 0, 0, ScreenWidth, ScreenHeight );

			FormGraphics = this.CreateGraphics();

			// Two bitmaps: one is the composite target, one is the drawing buffer.
			SecondaryBuffer = new System.Drawing.Bitmap( ScreenWidth, ScreenHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb );
			SecondaryGraphics = Graphics.FromImage( SecondaryBuffer );

			BackBuffer = new System.Drawing.Bitmap( ScreenWidth, ScreenHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb );
			BufferGraphics = Graphics.FromImage( BackBuffer );
			// The back buffer starts white so that unpainted areas match BackColor.
			BufferGraphics.Clear( Color.White );

			ClipBounds = Rectangle.Empty;

			RefreshThread = new System.Threading.Thread( new ThreadStart( RenderLoop ) );
			RefreshThread.IsBackground = true;
			RefreshThread.Priority = ThreadPriority.Normal;
			RefreshThread.Start();

			FillBrush = new System.Drawing.SolidBrush( System.Drawing.Color.Black );
			DrawPen = new System.Drawing.Pen( FillBrush, 1f );

			PenPosition = new System.Drawing.Point( 0, 0 );

			IsPenDown = true;
			TextFont = new System.Drawing.Font( "Arial", 10 );
			ClearScreen( System.Drawing.Color.White );
			InvalidateAll();
			ResetRenderables();
		}
		finally
		{
			System.Threading.Monitor.Exit( this );

		}
	}

	/// <summary>
	/// Takes the lock, then does nothing if no area is dirty. When there are no renderables or
	/// sprites, the back buffer is copied straight to the control. Otherwise it composes the dirty
	/// areas in SecondaryBuffer and copies them out. Any exception is swallowed before Clear, so
	/// the dirty areas stay listed and are tried again on the next call.
	/// </summary>
	public void Redraw()
	{
		Monitor.Enter( this );
		try
		{
			try
			{
				if ( DirtyRegions.Count == 0 )
				{
					return;
				}

				if ( Renderables.Count == 0 && Sprites.Count == 0 )
				{
					BlitBufferToForm();
					return;
				}

				for ( int i = 0; i < DirtyRegions.Count; i ++ )
				{
					Rectangle r = DirtyRegions[i];
					CopyPixels( SecondaryGraphics, r.X, r.Y, r.Width, r.Height, BackBuffer, r.X, r.Y );
				}

				// Renderables are clipped to the client area, while sprites below use ClipBounds
				// when it is set.
				SecondaryGraphics.SetClip( this.ClientRectangle );
				for ( int i = 0; i < Renderables.Count; i ++ )
				{
					IRenderable renderable = Renderables[i];
					if ( renderable.Visible && DirtyRegions.IntersectsWith( renderable.Bounds ) )
					{
						renderable.Render( SecondaryGraphics );
					}
				}

				if ( ! ClipBounds.IsEmpty )
				{
					SecondaryGraphics.SetClip( ClipBounds );
				}
				else
				{
					SecondaryGraphics.SetClip( this.ClientRectangle );
				}

				for ( int i = 0; i < Sprites.Count; i ++ )
				{
					Sprite2 renderer = Sprites[i];
					// A sprite is drawn only if HitTestable is true, its Alpha is not below 0.1,
					// and its bounds meet a dirty area.
					if ( renderer.HitTestable && ! ( renderer.Alpha < 0.1f ) && DirtyRegions.IntersectsWith( renderer.Bounds ) )
					{
						renderer.Draw( SecondaryGraphics );
					}
				}
				SecondaryGraphics.ResetClip();

				// A fresh Graphics for the control is made and disposed on each pass.
				using ( Graphics g = this.CreateGraphics() )
				{
					for ( int i = 0; i < DirtyRegions.Count; i ++ )
					{
						Rectangle r = DirtyRegions[i];
						CopyPixels( g, r.X, r.Y, r.Width, r.Height, SecondaryBuffer, r.X, r.Y );
					}
				}

				DirtyRegions.Clear();
			}
			catch
			{
				//drawing errors are ignored
			}
		}
		finally
		{
			Monitor.Exit( this );
		}
	}

	/// <summary>
	/// Called from RenderLoop while the panel's lock is held.
	/// </summary>
	public void UpdateAllSprites()
	{
		for ( int i = 0; i < Sprites.Count; i ++ )
		{
			Sprites[i].Update();
		}
	}

	#endregion

	#region Surface reset

	/// <summary>
	/// Renderables must not be null, because the foreach would throw. Each disposable renderable is
	/// disposed before the list is emptied.
	/// </summary>
	internal void ResetRenderables()
	{
		if ( Sprites != null )
		{
			Sprites.Dispose();
		}
		Sprites = new DrawingSurface();

		foreach ( object o in Renderables )
		{
			if ( o is System.IDisposable )
			{
				( ( System.IDisposable )o ).Dispose();
			}
		}

		Renderables.Clear();
	}

	#endregion

	#region Printing routines

	/// <summary>
	/// Copies the client area from the back buffer, so sprites and renderables are not printed.
	/// Size is scaled by the printer DPI over the screen DPI: a 400-pixel width with 96 and 600 DPI
	/// gives 2500. Errors are logged and shown in a message box. The finally block undoes TopMost
	/// and brings the form back.
	/// </summary>
	internal void HandlePrintPage( object sender, PrintPageEventArgs e )
	{
		try
		{
			try
			{
				//bring our window to the front so we can see it after the print dialog
				FindForm().TopMost = true;
				var old = ClientRectangle;
				Refresh();

				float scaleX = e.Graphics.DpiX / FormGraphics.DpiX;
				float scaleY = e.Graphics.DpiY / FormGraphics.DpiY;
				int width = ( int )( old.Width * scaleX );
				int height = ( int )( old.Height * scaleY );
				int left = e.MarginBounds.X;
				int top = e.MarginBounds.Y;
				// The drawing is printed from the back buffer.
				e.Graphics.DrawImage( BackBuffer, new Rectangle( left, top, width, height ), old, GraphicsUnit.Pixel );
				e.HasMorePages = false;
			}
			catch ( System.Exception ex1 )
			{
				ErrorLogger.LogException( ex1 );
				MessageBox.Show( ResourceStrings.GetFormattedMessage( "Printing", "UnexpectedError", "There was an unexpected error during printing", new object[0] ), Application.ProductName + " V" + Application.ProductVersion );
			}
		}
		finally
		{
			FindForm().TopMost = false;
			FindForm().Activate();
			FindForm().Focus();
		}
	}

	#endregion

	#region Private Methods

	#region Method Declarations

	internal void HandleLoad( object sender, System.EventArgs e )
	{

	}

	internal void HandleSizeChanged( object sender, System.EventArgs e )
	{
	}

	/// <summary>
	/// Aborts the render thread, then Dispose(true) runs ReleaseResources, which returns at once if
	/// the resources were already released.
	/// </summary>
	internal new void HandleDestroyed( object sender, System.EventArgs e )
	{
		try
		{
			if ( RefreshThread != null )
			{
				RefreshThread.Abort();
			}
		}
		catch ( System.Exception )
		{
			//the thread is self terminating
		}

		Dispose( true );
	}

	/// <summary>
	/// Loops while the panel is undisposed, created and visible and its form is visible, then ends.
	/// Only InitializeGraphics starts it again. If FindForm returns null, the exception ends the
	/// loop through the outer catch.
	/// </summary>
	internal void RenderLoop()
	{
		try//Ignore thread errors due to unexpected termination of the app
		{
			while ( ! IsDisposed && Created && Visible && FindForm().Visible )
			{
				// A pass whose lock on the panel is held elsewhere, as by Redraw, is skipped.
				if ( Monitor.TryEnter( this ) )
				{
					try
					{
						UpdateAllSprites();
					}
					catch ( System.Exception e )
					{
						ErrorLogger.LogException( e );
					}
					// Errors from the update are caught above, so the lock is always released
					// here.
					Monitor.Exit( this );
				}

				Application.DoEvents();
				Thread.Sleep( 15 );
			}
		}
		catch ( System.Exception )
		{
			//We could be being closed once the form is destroyed
		}
	}

	#endregion

	#region Helper Methods

	/// <summary>
	/// Releases the panel's own resources before the base class disposes the control.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		ReleaseResources();

		base.Dispose( disposing );
	}

	#endregion

	#endregion

	#region Event Handlers

	/// <summary>
	/// Replaces every dirty area with the whole client rectangle, so the next Redraw repaints all
	/// of it.
	/// </summary>
	internal void InvalidateAll()
	{
		Monitor.Enter( DirtyRegions );
		try
		{
			DirtyRegions.Clear();
			DirtyRegions.Add( this.ClientRectangle );
		}
		finally
		{
			Monitor.Exit( DirtyRegions );
		}
	}

	/// <summary>
	/// Used by Redraw when there is nothing to lay over the back buffer. The rectangles are copied
	/// unchanged and the list is then emptied.
	/// </summary>
	internal void BlitBufferToForm()
	{
		using ( Graphics g = this.CreateGraphics() )
		{
			for ( int i = 0; i < DirtyRegions.Count; i ++ )
			{
				System.Drawing.Rectangle r = DirtyRegions[i];
				CopyPixels( g, r.X, r.Y, r.Width, r.Height, BackBuffer, r.X, r.Y );
			}
		}

		DirtyRegions.Clear();
	}

	/// <summary>
	/// Takes device-space rectangles without mapping. A rectangle is kept whole if any part of it
	/// touches the screen, and dropped only if it lies fully outside.
	/// </summary>
	internal void InvalidateRegion( System.Drawing.Rectangle bounds )
	{
		Monitor.Enter( this );
		try
		{
			if ( ScreenBounds.IntersectsWith( bounds ) )
			{
				DirtyRegions.Add( bounds );
			}
		}
		finally
		{
			Monitor.Exit( this );

		}
	}

	/// <summary>
	/// Maps both corners and re-orders them so that a flipped axis still gives a positive size.
	/// Example: origin (100,100) with X flipped maps (10,0,20,5) to LTRB(70,100,90,105).
	/// </summary>
	internal System.Drawing.Rectangle TransformRectangle( System.Drawing.Rectangle r )
	{
		var p1 = ToDeviceCoords( r.Left, r.Top );
		var p2 = ToDeviceCoords( r.Right, r.Bottom );

		return System.Drawing.Rectangle.FromLTRB( Math.Min( p1.X, p2.X ), Math.Min( p1.Y, p2.Y ), Math.Max( p1.X, p2.X ), Math.Max( p1.Y, p2.Y ) );
	}

	internal System.Drawing.Rectangle TransformRectangleF( System.Drawing.RectangleF r )
	{
		System.Drawing.Point p1 = TransformCoords( r.Left, r.Top );
		System.Drawing.Point p2 = TransformCoords( r.Right, r.Bottom );

		return System.Drawing.Rectangle.FromLTRB( Math.Min( p1.X, p2.X ), Math.Min( p1.Y, p2.Y ), Math.Max( p1.X, p2.X ), Math.Max( p1.Y, p2.Y ) );
	}

	internal System.Drawing.Point TransformPoint( System.Drawing.Point p )
	{
		return ToDeviceCoords( p.X, p.Y );
	}

	internal System.Drawing.Point TransformPointF( System.Drawing.PointF p )
	{
		return TransformCoords( p.X, p.Y );
	}

	/// <summary>
	/// NaN becomes 0. The cast truncates toward zero, so −1.7 becomes −1.
	/// </summary>
	internal System.Drawing.Point TransformCoords( float x, float y )
	{
		if ( float.IsNaN( x ) )
		{
			x = 0;
		}
		if ( float.IsNaN( y ) )
		{
			y = 0;
		}
		return ToDeviceCoords(( int )x, ( int )y );
	}

	internal System.Drawing.Point TransformDoubles( double x, double y )
	{
		if ( Double.IsNaN( x ) )
		{
			x = 0;
		}
		if ( Double.IsNaN( y ) )
		{
			y = 0;
		}
		return ToDeviceCoords(( int )x, ( int )y );
	}

	/// <summary>
	/// Example: origin (100,200) with Y flipped maps (30,50) to (130,150).
	/// </summary>
	internal System.Drawing.Point ToDeviceCoords( int x, int y )
	{
		int normalizedX = x + OffsetX;
		int normalizedY = y + OffsetY;

		if ( IsXFlipped )
		{
			normalizedX = -x + OffsetX;
		}
		if ( IsYFlipped )
		{
			normalizedY = -y + OffsetY;
		}
		return new System.Drawing.Point( normalizedX, normalizedY );
	}

	internal System.Drawing.Point ToLogicalCoords( System.Drawing.Point pt )
	{
		int x = pt.X - OffsetX;
		int y = pt.Y - OffsetY;
		if ( IsXFlipped )
		{
			x = -x;
		}
		if ( IsYFlipped )
		{
			y = -y;
		}

		return new System.Drawing.Point( x, y );
	}

	/// <summary>
	/// Maps a logical rectangle to device space under the lock. On a flipped axis the mirrored
	/// corner is moved back by the size so that the same pixels are covered. Example: origin
	/// (100,0) with X flipped maps (10,0,20,5) to (70,0,20,5), which spans device x 70–90.
	/// </summary>
	internal void InvalidateRect( System.Drawing.Rectangle bounds )
	{
		Monitor.Enter( this );
		try
		{
			int x1 = bounds.X + OffsetX;
			int y1 = bounds.Y + OffsetY;
			if ( IsXFlipped )
			{
				x1 = -bounds.X + OffsetX - bounds.Width;
			}
			if ( IsYFlipped )
			{
				y1 = -bounds.Y + OffsetY - bounds.Height;
			}

			var area = new System.Drawing.Rectangle( x1, y1, bounds.Width, bounds.Height );

			if ( ! ScreenBounds.IntersectsWith( area ) )
			{
				return ;
			}
			DirtyRegions.Add( area );
		}
		finally
		{
			Monitor.Exit( this );

		}
	}

	///<summary>
	///Raised when Windows requests a portion of your application to be repainted.
	///</summary>
	protected override void OnPaint( System.Windows.Forms.PaintEventArgs e )
	{
		Monitor.Enter( this );
		try
		{
			if ( DesignMode )
			{
				e.Graphics.Clear( System.Drawing.Color.White );
				return ;
			}

			InvalidateRect( e.ClipRectangle );

			DirtyRegions.Add( e.ClipRectangle );

			Redraw();

			// Queues another Redraw on the UI thread after this handler returns, which picks up
			// areas marked dirty in the meantime.
			BeginInvoke( new System.Windows.Forms.MethodInvoker( Redraw ) );

			System.Windows.Forms.Application.DoEvents();
			System.Threading.Thread.Sleep( 1 );
		}
		finally
		{
			Monitor.Exit( this );
		}
	}

	#endregion
}
