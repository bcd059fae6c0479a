/*
 * A thumbnail tile for one image file inside a parent container, with a file-name label
 * underneath. The image is loaded and scaled to fit 64x64 only the first time the tile is
 * selected. Focus drives selection: a mouse down calls Select, Enter marks the tile selected with
 * highlight colours, and Leave clears it. Double-clicks, Return, Space, and optionally selection
 * itself raise Activate. Home and End move the selection to the first or last sibling in the
 * parent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace Velrenor.Controls
{
	public class ImageBrowserItem : UserControl
	{
		#region Public Event Declarations
		public event EventHandler Activate;
		#endregion

		#region Data Members
		private string path = "";
		private bool selected = false;
		/// <summary>
		/// Set once a load has been attempted, whether it succeeded or failed.
		/// </summary>
		private bool isImageLoaded = false;
		private bool activateOnSelect = false;

		private IContainer components = null;
		private PictureBox Icon;
		private Label txtFilename;
		#endregion

		#region Property Declarations
		public string Filename
		{
			get
			{
				return path;
			}
			set
			{
				path = value;
			}
		}
		public bool Selected
		{
			get
			{
				return selected;
			}
			set
			{
				// The first selection, including focus via Enter, loads the thumbnail, so reading
				// the file is deferred until then.
				EnsureImageLoaded();

				selected = value;
				if (value)
				{
					BackColor = SystemColors.Highlight;
					txtFilename.BackColor = SystemColors.Highlight;
					txtFilename.ForeColor = SystemColors.HighlightText;

					// With ActivateOnSelect on, just focusing the tile raises Activate, the same
					// as a double-click.
					if (activateOnSelect)
					{
						OnActivate();
					}
				}
				else
				{
					BackColor = SystemColors.Window;
					txtFilename.BackColor = SystemColors.Window;
					txtFilename.ForeColor = SystemColors.WindowText;
				}
			}
		}
		public bool ActivateOnSelect
		{
			get
			{
				return activateOnSelect;
			}
			set
			{
				activateOnSelect = value;
			}
		}
		#endregion

		#region Constructor / Dispose
		public ImageBrowserItem(string Filename)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The label shows only the file name; path keeps the full path for loading the image.
			txtFilename.Text = Path.GetFileName(Filename);
			path = Filename;

			BackColor = SystemColors.Window;
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.Icon = new PictureBox();
			this.txtFilename = new Label();
			((ISupportInitialize)(this.Icon)).BeginInit();
			this.SuspendLayout();
			// 
			// Icon
			// 
			this.Icon.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.Icon.BackColor = SystemColors.Window;
			this.Icon.BorderStyle = BorderStyle.FixedSingle;
			this.Icon.Location = new Point(33, 6);
			this.Icon.Name = "Icon";
			this.Icon.Size = new Size(64, 64);
			this.Icon.SizeMode = PictureBoxSizeMode.CenterImage;
			this.Icon.TabIndex = 0;
			this.Icon.TabStop = false;
			this.Icon.DoubleClick += new EventHandler(this.Icon_DoubleClick);
			this.Icon.Click += new EventHandler(this.Icon_Click);
			this.Icon.MouseDown += new MouseEventHandler(this.Icon_MouseDown);
			// 
			// txtFilename
			// 
			this.txtFilename.BackColor = SystemColors.Window;
			this.txtFilename.Dock = DockStyle.Bottom;
			this.txtFilename.Location = new Point(0, 75);
			this.txtFilename.Name = "txtFilename";
			this.txtFilename.Size = new Size(128, 25);
			this.txtFilename.TabIndex = 1;
			this.txtFilename.Text = "Filename.bmp";
			this.txtFilename.TextAlign = ContentAlignment.TopCenter;
			this.txtFilename.DoubleClick += new EventHandler(this.txtFilename_DoubleClick);
			this.txtFilename.MouseDown += new MouseEventHandler(this.Filename_MouseDown);
			// 
			// ImageBrowserItem
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.InactiveBorder;
			this.Controls.Add(this.txtFilename);
			this.Controls.Add(this.Icon);
			this.Name = "ImageBrowserItem";
			this.Size = new Size(128, 100);
			this.Enter += new EventHandler(this.ImageBrowserItem_Enter);
			this.DoubleClick += new EventHandler(this.ImageBrowserItem_DoubleClick);
			this.MouseDown += new MouseEventHandler(this.ImageBrowserItem_MouseDown);
			this.Leave += new EventHandler(this.ImageBrowserItem_Leave);
			this.KeyDown += new KeyEventHandler(this.ImageBrowserItem_KeyDown);
			((ISupportInitialize)(this.Icon)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		#region Methods
		private bool AbortThumb()
		{
			// Thumbnail creation is never aborted.
			return false;
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Taking focus raises Enter, which selects the tile. Losing focus deselects it. Select,
		/// not Focus: Mono raises Enter and Leave only when the container's active control changes.
		/// </summary>
		private void Icon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Select();
		}
		private void Filename_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Select();
		}
		private void ImageBrowserItem_MouseDown(object sender, MouseEventArgs e)
		{
			Select();
		}
		private void ImageBrowserItem_Enter(object sender, EventArgs e)
		{
			Selected = true;
		}
		private void ImageBrowserItem_Leave(object sender, EventArgs e)
		{
			Selected = false;
		}
		private void ImageBrowserItem_DoubleClick(object sender, EventArgs e)
		{
			OnActivate();
		}
		private void Icon_Click(object sender, EventArgs e)
		{

		}
		private void Icon_DoubleClick(object sender, EventArgs e)
		{
			OnActivate();
		}
		private void txtFilename_DoubleClick(object sender, EventArgs e)
		{
			OnActivate();
		}
		private void OnActivate()
		{
			if (Activate != null)
			{
				Activate(this, EventArgs.Empty);
			}
		}
		private void ImageBrowserItem_KeyDown(object sender, KeyEventArgs e)
		{
			// Return and Space activate the tile, the same as a double-click.
			if ((e.KeyCode == Keys.Return) || (e.KeyCode == Keys.Space))
			{
				OnActivate();
			}
			else if (e.KeyCode == Keys.Home)
			{
				// Move to front
				Parent.Controls[0].Select();
			}
			else if (e.KeyCode == Keys.End)
			{
				// Move to end
				
				Control parent = Parent;
				// Selecting the last sibling moves focus there, so this tile gets Leave and is
				// deselected, and that one gets Enter.
				parent.Controls[parent.Controls.Count-1].Select();
			}
		}
		#endregion

		#region Private Methods
		internal void EnsureImageLoaded()
		{
			if (isImageLoaded)
			{
				return;
			}
			
			// The flag is set before loading so a file that fails is not retried on every later
			// selection.
			isImageLoaded = true;

			Image image = Image.FromFile(path, true);
			try
			{
				int width = image.Width;
				int height = image.Height;

				float widthRatio = width / 64f;
				float heightRatio = height / 64f;

				// The larger ratio scales both sides by the same amount, and the clamp at 1 stops
				// small images from being enlarged. A 256x128 image gives ratios 4 and 2, so it
				// becomes 64x32; a 32x16 image gives 0.5, which is raised to 1, so it stays 32x16.
				float imageRatio = Math.Max(widthRatio, heightRatio);
				if (imageRatio < 1)
				{
					imageRatio = 1;
				}
				
				int actualWidth = (int)(width / imageRatio);
				int actualHeight = (int)(height / imageRatio);

				// GetThumbnailImage returns a separate image, which is why the source can be
				// disposed in the finally block.
				Icon.Image = image.GetThumbnailImage(actualWidth, actualHeight, new Image.GetThumbnailImageAbort(AbortThumb), IntPtr.Zero);
			}
			catch (Exception ex)
			{
				// If scaling fails, the picture box shows its ErrorImage and the exception is
				// logged.
				Icon.Image = Icon.ErrorImage;
				Logging.LogError(ex);
			}
			finally
			{
				image.Dispose();
			}

			Invalidate();
		}
		#endregion
	}
}
