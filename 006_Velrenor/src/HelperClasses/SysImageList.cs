using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Velrenor.HelperClasses
{
	/// <summary>
	/// Small file icons by extension, drawn in managed code. It stands where the shell's system
	/// image list was, whose icons Mono cannot read: programs get the application icon, other files
	/// a page whose fold is coloured by their extension.
	/// </summary>
	internal class SysImageList
	{
		private ImageList imageList = new ImageList();

		public SysImageList()
		{
			imageList.ColorDepth = ColorDepth.Depth32Bit;
			imageList.ImageSize = new Size(16, 16);
		}

		public ImageList ImageList
		{
			get { return imageList; }
		}

		/// <summary>
		/// The index of the icon for the file's extension; each extension is drawn once.
		/// </summary>
		public int IconIndex(string path)
		{
			string extension = Path.GetExtension(path).ToLowerInvariant();
			int index = imageList.Images.IndexOfKey(extension);
			if (index < 0)
			{
				imageList.Images.Add(extension, DrawIcon(extension));
				index = imageList.Images.Count - 1;
			}
			return index;
		}

		private static Bitmap DrawIcon(string extension)
		{
			Bitmap icon = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(icon))
			{
				if (extension == ".exe")
				{
					using (Icon application = new Icon(SystemIcons.Application, 16, 16))
					{
						g.DrawIcon(application, new Rectangle(0, 0, 16, 16));
					}
					return icon;
				}
				// A page with its top right corner folded over.
				Point[] page = { new Point(2, 0), new Point(10, 0), new Point(13, 3), new Point(13, 15), new Point(2, 15) };
				g.FillPolygon(Brushes.White, page);
				g.DrawPolygon(Pens.Gray, page);
				// The same extension always gets the same hue.
				int hash = 0;
				foreach (char c in extension)
				{
					hash = hash * 31 + c;
				}
				Color colour = Color.FromArgb(255, 60 + (hash & 0x7F), 60 + ((hash >> 7) & 0x7F), 60 + ((hash >> 14) & 0x7F));
				using (Brush brush = new SolidBrush(colour))
				{
					g.FillRectangle(brush, 4, 6, 7, 7);
				}
				g.FillPolygon(Brushes.LightGray, new Point[] { new Point(10, 0), new Point(10, 3), new Point(13, 3) });
			}
			return icon;
		}
	}

	internal static class SysImageListHelper
	{
		/// <summary>
		/// Gives the list view the icons as its small images, or as its state images.
		/// </summary>
		public static void SetListViewImageList(ListView listView, SysImageList imageList, bool forStateImages)
		{
			if (forStateImages)
			{
				listView.StateImageList = imageList.ImageList;
			}
			else
			{
				listView.SmallImageList = imageList.ImageList;
			}
		}
	}
}
