// Stand-in for Managed DirectX's Direct3D enumerations (written from 005's callers): only the
// members 005 names. Values follow Direct3D 9 where they mean something (vertex format bits,
// text format flags).
using System;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware = 1, Reference = 2, Software = 3 }

	[Flags]
	public enum CreateFlags { SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40, PureDevice = 0x10 }

	public enum DepthFormat { D16 = 80 }

	public enum Format { Unknown = 0, X8R8G8B8 = 22 }

	public enum PresentInterval { Immediate = unchecked((int)0x80000000) }

	[Flags]
	public enum PresentFlag { None = 0, DiscardDepthStencil = 2 }

	public enum SwapEffect { Discard = 1 }

	public enum LightType { Point = 1, Spot = 2, Directional = 3 }

	[Flags]
	public enum LockFlags { None = 0, ReadOnly = 0x10 }

	[Flags]
	public enum VertexFormats { None = 0, Position = 0x002, Normal = 0x010, Texture1 = 0x100, PositionNormal = 0x012 }

	public enum TextureFilter { None = 0, Point = 1, Linear = 2, Anisotropic = 3 }

	[Flags]
	public enum ClearFlags { Target = 1, ZBuffer = 2 }

	[Flags]
	public enum MeshFlags { Managed = 0x220 }

	[Flags]
	public enum DrawTextFormat { Left = 0, Top = 0, WordBreak = 0x10, SingleLine = 0x20, ExpandTabs = 0x40, NoClip = 0x100 }
}
