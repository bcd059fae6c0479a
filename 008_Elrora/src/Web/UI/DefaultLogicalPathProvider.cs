/*
 * Turns a URL or path into a breadcrumb trail, written as one Folder element per path segment with
 * a display name and a link. AppendLogicalPath walks the segments and builds each link by adding
 * the segment to the link before it. It passes each segment to ProcessName, which a subclass can
 * override to rename it.
 */
using System;
using System.Text;
using System.Xml;


namespace Elrora.Web.UI
{
	/// <summary>
	/// Provides the functionality of knowing how to take a UrlReferencedPath and a url and giving the path a logical meaning.
	/// </summary>
	public class DefaultLogicalPathProvider : ILogicalPathProvider
	{
		private ILogicalPathProvider _chainProvider = null;


		public DefaultLogicalPathProvider()
		{
		}


		public ILogicalPathProvider ChainProvider
		{
			get { return _chainProvider; }
			set { _chainProvider = value; }
		}


		public void AppendLogicalPath( XmlWriter writer, string path, string baseUrl)
		{
			StringBuilder url = new System.Text.StringBuilder( baseUrl);

			if ( path.IndexOf( Uri.SchemeDelimiter) != -1)
				path = new Uri(path).AbsolutePath;

			string[] segments = path.Split('/');
			bool endsWithSlash = path.EndsWith("/");

			for ( int i = 0; i < segments.Length; i++)
			{
				// A trailing slash leaves an empty final segment, which is skipped, and the
				// segment before it then gets an ordinary name and link.
				if ( i != segments.Length - 1 || !endsWithSlash)
				{
					string segment = segments[i];
					if ( url.Length > 0)
						url.Append("/");
					url.Append( segment);
					writer.WriteStartElement("Folder");
					writer.WriteAttributeString( "name", this.ProcessName( segment, i, i == segments.Length - 1));
					if ( i == segments.Length - 1)
						writer.WriteAttributeString( "url", System.Web.HttpContext.Current.Request.Url.ToString());
					else
						writer.WriteAttributeString( "url", "/" + url.ToString());
					writer.WriteEndElement();
				}
			}
		}


		protected virtual string ProcessName( string name, int index, bool last)
		{
			if ( index == 0)
				return "Home";
			if ( last)
				return StringUtility.Capitalize(PageContext.Context.Title);
			return StringUtility.Capitalize( name);
		}
	}
}
