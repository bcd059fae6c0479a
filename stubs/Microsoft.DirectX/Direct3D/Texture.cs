// Stand-in for Managed DirectX's textures and fonts (written from 005's callers): a texture checks
// that its image file is there and keeps its filter setting; a font keeps its GDI+ font and draws
// nothing.
using System;
using System.Drawing;

namespace Microsoft.DirectX.Direct3D
{
	public class BaseTexture
	{
		public TextureFilter AutoGenerateFilterType;
	}

	public class Texture : BaseTexture
	{
	}

	public static class TextureLoader
	{
		public static Texture FromFile(Device device, string srcFile)
		{
			if (!System.IO.File.Exists(srcFile))
				throw new GraphicsException("The file was not found: " + srcFile, -2005529767);
			return new Texture();
		}
	}

	public class Sprite
	{
	}

	public class Font : IDisposable
	{
		private System.Drawing.Font description;

		public Font(Device device, System.Drawing.Font font)
		{
			description = font;
		}

		public System.Drawing.Font Description { get { return description; } }

		/// <summary>Returns the height of the text, as Direct3D does; nothing is drawn.</summary>
		public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
		{
			return string.IsNullOrEmpty(text) ? 0 : description.Height * text.Split('\n').Length;
		}

		public void Dispose() { }
	}
}
