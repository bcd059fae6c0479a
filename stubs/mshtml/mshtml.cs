// Stand-in for the Windows-only COM interop assembly mshtml: empty interfaces that Elrora's unused
// IHTMLEditServices declaration names as parameter types. Nothing calls them.
namespace mshtml
{
	public interface IHTMLEditDesigner { }
	public interface IMarkupContainer { }
	public interface IMarkupPointer { }
}
