using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Velrenor.Controls
{
	/// <summary>
	/// The Picture Browser tab: the pictures of one folder as ImageBrowserItem tiles, the folder's
	/// path above them. It starts on My Programs; Synchronize moves it to a picture's folder.
	/// </summary>
	internal class ImageBrowser : UserControl
	{
		private Label lblFolder;
		private FlowLayoutPanel pnlImages;

		/// <summary>The folder whose pictures are shown; null before the first one.</summary>
		private string folder;

		public ImageBrowser()
		{
			this.lblFolder = new Label();
			this.pnlImages = new FlowLayoutPanel();
			this.SuspendLayout();

			this.lblFolder.AutoEllipsis = true;
			this.lblFolder.Dock = DockStyle.Top;
			this.lblFolder.Height = 22;
			this.lblFolder.Padding = new Padding(3, 0, 3, 0);
			this.lblFolder.TextAlign = ContentAlignment.MiddleLeft;

			this.pnlImages.AutoScroll = true;
			this.pnlImages.BackColor = SystemColors.Window;
			this.pnlImages.Dock = DockStyle.Fill;

			this.Controls.Add(this.pnlImages);
			this.Controls.Add(this.lblFolder);
			this.Name = "ImageBrowser";
			this.Size = new Size(524, 518);
			this.ResumeLayout(false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Opened from the View menu before any picture was picked.
			if (this.folder == null && !Globals.InDesignMode())
			{
				ShowFolder(Globals.MyProgramsFolder);
			}
		}

		/// <summary>
		/// Shows the pictures of the file's folder and selects the file's tile. The folder is read
		/// again when it is another one or the file is not among its tiles yet.
		/// </summary>
		public void Synchronize(string file)
		{
			ImageBrowserItem match = FindItem(file);
			if (match == null)
			{
				ShowFolder(Path.GetDirectoryName(file));
				match = FindItem(file);
			}
			if (match == null)
			{
				return;
			}
			foreach (ImageBrowserItem item in this.pnlImages.Controls)
			{
				item.Selected = item == match;
			}
			this.pnlImages.ScrollControlIntoView(match);
			match.Select();
		}

		private ImageBrowserItem FindItem(string file)
		{
			foreach (ImageBrowserItem item in this.pnlImages.Controls)
			{
				if (Globals.Compare(item.Filename, file) == 0)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Replaces the tiles with one per picture in the folder, in name order.
		/// </summary>
		private void ShowFolder(string path)
		{
			this.folder = path;
			this.lblFolder.Text = path;

			List<string> files = new List<string>();
			foreach (string file in Directory.GetFiles(path))
			{
				string extension = Path.GetExtension(file).ToLowerInvariant().TrimStart('.');
				if (FileExplorerTree.imageExtensions.Contains(extension))
				{
					files.Add(file);
				}
			}
			files.Sort(StringComparer.OrdinalIgnoreCase);

			this.pnlImages.SuspendLayout();
			// The old tiles hold their thumbnails, so they are disposed, not only removed.
			while (this.pnlImages.Controls.Count > 0)
			{
				this.pnlImages.Controls[0].Dispose();
			}
			foreach (string file in files)
			{
				ImageBrowserItem item = new ImageBrowserItem(file);
				try
				{
					item.EnsureImageLoaded();
				}
				catch (Exception ex)
				{
					// A picture that cannot be read keeps an empty tile.
					Logging.LogError(ex);
				}
				this.pnlImages.Controls.Add(item);
			}
			this.pnlImages.ResumeLayout();
		}
	}
}
