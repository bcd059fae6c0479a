namespace Ixvozo
{
    using KPL.Core.Libraries;

	/// <summary>
	/// This class represents a texture resource manager.
	/// This will keep an index of loaded textures, and returns
	/// a shared instances of requested textures
	/// </summary>
	internal class TextureCache
	{
        /// <summary>
        /// The adapter's caps, set by Game3D when it creates the device; the anisotropic checks
        /// read them.
        /// </summary>
        internal static Microsoft.DirectX.Direct3D.Caps Caps = new Microsoft.DirectX.Direct3D.Caps();

		static TextureCache()
		{
			textureFiles = new System.Collections.Hashtable();
		}

		/// <summary>
		/// This clears all textures from the cache
		/// </summary>
		public static void Clear()
		{
			textureFiles.Clear();
		}

		/// <summary>
		/// This returns the Texture for the given texture name
		/// This is loaded from the current path
		/// </summary>
		/// <param name="device">
		/// This is the device to use for rendering.
		/// </param>
		/// <param name="Filename">
		/// This is the file to load texture from
		/// </param>
		/// <returns>
		/// This function returns a manged DirectX texture instance
		/// that encodes the given DDS file for later use.
		/// </returns>
		public static Microsoft.DirectX.Direct3D.Texture LoadFromFile( Microsoft.DirectX.Direct3D.Device device, string Filename )
		{
			// The name is resolved to a real path first, so that different relative spellings of
			// one file share a single cache entry.
			string fileName = MediaHelper.FindFile( Filename, true, false );
			if ( string.IsNullOrEmpty( fileName ) || !System.IO.File.Exists( fileName ) )
			{
				throw new System.Exception( "The texture file does not exist: " + System.IO.Path.GetFileName( Filename ) );
			}


			// Make sure it's lowercased for speed and case insensitivity
			Filename = fileName.ToLower();

			// Check if the texture is already here
			if ( textureFiles.ContainsKey( Filename ) )
				return ( Microsoft.DirectX.Direct3D.Texture )textureFiles[ Filename ];

			// The texture isn't loaded yet, so go ahead and load it (from the path as found: the
			// lowercased key would miss the file on a case-sensitive file system).
            Microsoft.DirectX.Direct3D.Texture toReturn = Microsoft.DirectX.Direct3D.TextureLoader.FromFile( device, fileName );

			// In addition, we set the mipmapping filter by
			// default here in the LoadFromFile function
			// We use anisotropic mipmapping where available
			Microsoft.DirectX.Direct3D.FilterCaps filtering = Caps.TextureFilterCaps;
			// Anisotropic mip generation is requested only when both magnify and minify
			// anisotropic filtering are reported.
			if ( filtering.SupportsMagnifyAnisotropic &&
				Caps.TextureFilterCaps.SupportsMinifyAnisotropic )
			{
				toReturn.AutoGenerateFilterType = Microsoft.DirectX.Direct3D.TextureFilter.Anisotropic;
			}

			// Save to the filename index
			textureFiles[ Filename ] = toReturn;

			// Return the texture we just made to the caller
			return toReturn;
		}

		private static System.Collections.Hashtable textureFiles;
	}
}
