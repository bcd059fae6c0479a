// Stand-in for TD.SandDock.Rendering.BorderStyle, written from 006's calls. The stand-in draws
// every window the same way, so the value is only kept.
namespace TD.SandDock.Rendering
{
	public enum BorderStyle
	{
		Flat
	}
}
