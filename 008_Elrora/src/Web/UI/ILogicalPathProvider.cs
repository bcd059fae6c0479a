using System.Xml;

namespace Elrora.Web.UI
{
	/// <summary>
	/// Writes the logical path (the Folder elements of a breadcrumb) of a page; providers are
	/// chained, the newest first.
	/// </summary>
	public interface ILogicalPathProvider
	{
		ILogicalPathProvider ChainProvider { get; set; }

		void AppendLogicalPath(XmlWriter writer, string path, string baseUrl);
	}
}
