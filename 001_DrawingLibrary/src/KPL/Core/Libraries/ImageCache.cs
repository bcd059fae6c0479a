/*
 * Loads each bitmap once and keeps it in a static dictionary keyed by the lower-cased file name.
 * Later requests for the same name, in any letter case, return the same shared Bitmap. Clear
 * disposes every cached bitmap, which invalidates instances handed out earlier.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.IO;

using Velrenor;

namespace KPL.Core.Libraries
{
	public class ImageCache
	{
		static internal Dictionary<string, System.Drawing.Bitmap> imageCache;
		static ImageCache()
		{
			imageCache = new Dictionary<string, Bitmap>();
		}

		public static System.Drawing.Bitmap GetImage(string Filename)
		{
			string FileLower = Filename.ToLower();
			if(imageCache.ContainsKey(FileLower))
				return imageCache[FileLower];

			// Only a cache miss reaches the file lookup. A failed load is never added, so it is
			// retried on the next call.
			string Filepath = MediaHelper.FindFile(Filename, true, false);

			if(Filepath == "" || !File.Exists(Filepath))
				throw new Exception(ResourceStrings.GetFormattedMessage("Images", "FileNotFound", "The image file '{0}' does not exist", Filename));

			Bitmap b;
			try
			{
				b = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(Filepath);
				imageCache.Add(FileLower, b);
				return b;
			}
			catch(System.IO.FileNotFoundException)
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("Images", "FileNotFound", "The image file '{0}' does not exist", Filename));
			}
			catch
			{
				throw;
			}
		}

		public static System.Drawing.Image GetImage(string Filename, Rectangle SourceRect)
		{
			Bitmap b = GetImage(Filename);
			Rectangle imageBounds = new Rectangle(0, 0, b.Width, b.Height);
			// Clips the rect to the image: for a 100x50 image, SourceRect (80,40,50,50) becomes
			// the 20x10 area at (80,40). A rect wholly outside the image becomes empty and throws.
			// The clone is a new bitmap, separate from the cached one.
			SourceRect.Intersect(imageBounds);
			if(SourceRect.IsEmpty)
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("Images", "SourceRectInvalid", "The area described by SourceRect is not within the image area"));
			}
			return b.Clone(SourceRect, PixelFormat.Format32bppPArgb);
		}

		public static void Clear()
		{
			foreach(Bitmap bmp in imageCache.Values)
			{
				bmp.Dispose();
			}
			imageCache.Clear();
		}
	}
}
