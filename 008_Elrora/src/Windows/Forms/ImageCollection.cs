using System;
using System.ComponentModel;
using System.Drawing;
using Elrora.ComponentModel;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// A collection of <see cref="Image"/>s.
	/// </summary>
	[Editor(typeof(ImageCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public class ImageCollection : WithEventsCollection
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImageCollection"/> class.
		/// </summary>
		public ImageCollection()
		{
		}

		/// <summary>
		/// Gets or sets the <see cref="Image"/> at the specified index.
		/// </summary>
		/// <param name="index">The index of the <see cref="Image"/> to get or set.</param>
		public Image this[int index]
		{
			get { return List[index] as Image; }
			set { List[index] = value; }
		}

		/// <summary>
		/// Adds an <see cref="Image"/> to the end of the collection.
		/// </summary>
		/// <param name="image">The item to be added to the end of the collection.</param> 
		public int Add(Image image)
		{
			return List.Add (image);
		}

        public void AddStrip(Bitmap image)
        {
            // A null strip adds nothing.
            if (image == null)
                return;

            // The strip is cut into square frames whose side equals the strip height; a 64x16
            // strip gives 4 frames, and leftover columns narrower than the height are dropped.
            int frameCount = image.Width / image.Height;
            Rectangle src = new Rectangle(0, 0, image.Height, image.Height);            

            for (int i = 0; i < frameCount; i++)
            {
                // Each frame is a new bitmap owned by this collection; the source strip is not
                // kept and stays owned by the caller.
                Bitmap frame = new Bitmap(image.Height, image.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                using (Graphics g = Graphics.FromImage(frame))
                    g.DrawImage(image, new Rectangle(0, 0, image.Height, image.Height), src, GraphicsUnit.Pixel);
                this.Add(frame);
                // Moves the source window one frame width to the right.
                src.X += image.Height;
            }
        }

        public Bitmap MakeStrip(int start, int count)
        {
            // Checks run in order so a bad start is reported before count; start equal to Count
            // passes when count is zero.
            if (start > this.Count)
                throw new ArgumentOutOfRangeException("start");
            if (start + count > this.Count)
                throw new ArgumentOutOfRangeException("count");

            // The strip size comes from the first image, so all images are expected to share its
            // size; an empty collection throws here.
            Bitmap strip = new Bitmap(this[0].Width * count, this[0].Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            int position = 0;
            using (Graphics g = Graphics.FromImage(strip))
            {
                for (int i = start; i < start + count; i++)
                {
                    g.DrawImage(this[i], new Rectangle(position, 0, this[i].Width, this[i].Height), new Rectangle(0, 0, this[i].Width, this[i].Height), System.Drawing.GraphicsUnit.Pixel);
                    // Frames are laid left to right, each advancing by its own width.
                    position += this[i].Width;
                }
            }
            return strip;            
        }

		/// <summary>
		/// Copies the elements of an array to the end of the <see cref="ImageCollection"/>.
		/// </summary>
		/// <param name="images">The array whose elements should be added to the end of the <see cref="ImageCollection"/>. 
		/// The array can be null, but should not contain any null elements.</param>
		public void AddRange(Image[] images)
		{
			// A null array throws on enumeration.
			foreach (Image image in images)
				Add(image);
		}

		/// <summary>
		/// Copies the end elements of a collection to the end of the <see cref="ImageCollection"/>.
		/// </summary>
		/// <param name="images">The collection whose end elements should be added to the end of the <see cref="ImageCollection"/>.
		/// The collection can be null, but should not contain any null elements.</param>
		public void AddRange(ImageCollection images)
		{
			foreach (Image image in images)
				Add(image);
		}

		/// <summary>
		/// Inserts an <see cref="Image"/> into the collection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="image">The <see cref="Image"/> to insert.</param>
		public void Insert(int index, Image image)
		{
			List.Insert (index, image);
		}

		/// <summary>
		/// Removes an <see cref="Image"/> from the collection.
		/// </summary>
		/// <param name="image">The <see cref="Image"/> to remove.</param>
		public void Remove(Image image)
		{
			List.Remove (image);
		}

		/// <summary>
		/// Copies the <see cref="ImageCollection"/> or a portion of it to an array.
		/// </summary>
		/// <param name="array">The one-dimensional array that is the destination of the elements copied from 
		/// <see cref="ImageCollection"/>. The array must have zero-based indexing.</param>
		/// <param name="index">The zero-based index in array at which copying begins.</param>
		public void CopyTo(Image[] array, int index)
		{
			List.CopyTo (array, index);
		}

		/// <summary>
		/// Returns the index of an <see cref="Image"/> in the collection.
		/// </summary>
		/// <param name="image">The <see cref="Image"/> to locate in the collection.</param>
		public int IndexOf(Image image)
		{
			return List.IndexOf (image);
		}

		/// <summary>
		/// Determines whether an <see cref="Image"/> is in the collection.
		/// </summary>
		/// <param name="image">The <see cref="Image"/> to locate in the collection.</param>
		public bool Contains(Image image)
		{
			return List.Contains (image);
		}
	}
}
