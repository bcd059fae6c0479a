using System;
using System.IO;
using System.Drawing;

namespace Elrora
{
	/// <summary>
	/// Provides access to embedded resources (such as images) that correspond to types/classes
	/// </summary>
	public class ResourceUtility
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public ResourceUtility(){}

		/// <summary>
		/// Returns a stream to a resource that has been embedded into the executable
		/// using the same namespace as the provided scopeType. Returns <code>null</code> if
		/// no such resource could be found.
		/// </summary>
		public static Stream GetEmbeddedResource(string resourceName, Type scopeType)
		{
			// Type.FullName returns <namespace>.<className>, so split and strip the class name
			// to get the namespace.
			string searchName = null;
			string[] splitNames = scopeType.FullName.Split('.');
			resourceName = FixupName(resourceName);
			// Candidates go from shortest to longest and the first hit wins. For type A.B.C and
			// "img.png" it tries ".img.png", "A.img.png", "A.B.img.png", then "A.B.C.img.png".
			for ( int i = 0; i <= splitNames.Length; i++ )
			{
				if ( searchName != null ) searchName += ".";
				if ( i > 0 ) searchName += splitNames[i-1];
				// Only the assembly that defines scopeType is searched.
				Stream resourceStream = scopeType.Assembly.GetManifestResourceStream( searchName + "." + resourceName);
				if ( resourceStream != null )
				{
					return resourceStream;
				}
			}
			return null;
		}

		/// <summary>
		/// Puts '_' before every dot-separated section that starts with a digit. "16x16.Open.png"
		/// becomes "_16x16.Open.png".
		/// </summary>
		private static string FixupName(string resourceName)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder(resourceName.Length);
			string[] sections = resourceName.Split('.');
			foreach ( string section in sections )
			{
				if ( builder.Length > 0 ) builder.Append('.');
				if ( section.Length > 0 && section[0] >= '0' && section[0] <= '9') builder.Append('_');
				builder.Append(section);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Returns an `Image' that has been embedded into the executable
		/// using the same namespace as the provided scopeType. Returns <code>null</code> if
		/// no such resource could be found.
		/// </summary>
		public static Image GetEmbeddedImage(string resourceName, Type scopeType)
		{
			Image embeddedImage = null;
			using ( Stream imageStream = GetEmbeddedResource(resourceName, scopeType)  )
			{
				// A missing resource gives null instead of an exception.
				if ( imageStream == null ) return null;
				// The image reads from its stream for as long as it lives, so give it an in-memory copy.
				MemoryStream imageCopy = new MemoryStream();
				imageStream.CopyTo(imageCopy);
				imageCopy.Position = 0;
				embeddedImage = Image.FromStream(imageCopy, true);
			}
			return embeddedImage;
		}

	}
}
