// Stand-in for Managed DirectX's Direct3D device (written from 005's callers): it opens on any
// window, keeps the transforms, lights and render states it is given and draws nothing. The adapter
// reports full support, so 005 takes its hardware paths.
using System;
using System.Drawing;

namespace Microsoft.DirectX.Direct3D
{
	public class GraphicsException : DirectXException
	{
		public GraphicsException(string message, int code) : base(message, code) { }
	}

	public class PresentParameters
	{
		public DepthFormat AutoDepthStencilFormat;
		public Format BackBufferFormat;
		public int BackBufferCount;
		public int BackBufferHeight;
		public int BackBufferWidth;
		public IntPtr DeviceWindowHandle;
		public bool EnableAutoDepthStencil;
		public bool ForceNoMultiThreadedFlag;
		public PresentInterval PresentationInterval;
		public PresentFlag PresentFlag;
		public SwapEffect SwapEffect;
		public bool Windowed;
	}

	public class Device : IDisposable
	{
		private Transforms transform = new Transforms();
		private LightsCollection lights = new LightsCollection();
		private RenderStateManager renderState = new RenderStateManager();
		private PresentParameters presentParameters;

		/// <summary>
		/// Never throws and keeps only the first present parameters, unlike Direct3D, whose device
		/// creation fails on settings it cannot use.
		/// </summary>
		public Device(int adapter, DeviceType deviceType, IntPtr renderWindowHandle, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
		{
			presentParameters = presentationParameters[0];
		}

		public Transforms Transform { get { return transform; } }
		public LightsCollection Lights { get { return lights; } }
		public RenderStateManager RenderState { get { return renderState; } }
		public PresentParameters PresentationParameters { get { return presentParameters; } }

		public void Reset(params PresentParameters[] presentationParameters)
		{
			presentParameters = presentationParameters[0];
		}

		/// <summary>
		/// These draw nothing in this stub, unlike Direct3D, which clears, renders and shows the
		/// back buffer.
		/// </summary>
		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) { }
		public void BeginScene() { }
		public void EndScene() { }
		public void Present() { }
		public void SetTexture(int stage, BaseTexture texture) { }
		public void Dispose() { }
	}

	public class Transforms
	{
		public Matrix World = Matrix.Identity;
		public Matrix View = Matrix.Identity;
		public Matrix Projection = Matrix.Identity;
	}

	public class RenderStateManager
	{
		public Color Ambient;
	}

	/// <summary>One of the device's light slots (named so as not to clash with 005's own Light).</summary>
	public class DeviceLight
	{
		public Color Ambient, Diffuse, Specular;
		public float Attenuation0, Attenuation1, Attenuation2, Falloff, InnerConeAngle, OuterConeAngle, Range;
		public Vector3 Position, Direction;
		public bool Enabled;
		public LightType Type;

		public void Update() { }
	}

	public class LightsCollection
	{
		private DeviceLight[] slots = new DeviceLight[8];

		public DeviceLight this[int index]
		{
			get { return slots[index] ?? (slots[index] = new DeviceLight()); }
		}
	}

	public struct DeviceCaps
	{
		public bool SupportsHardwareTransformAndLight;
		public bool SupportsPureDevice;
	}

	public struct FilterCaps
	{
		public bool SupportsMagnifyAnisotropic;
		public bool SupportsMinifyAnisotropic;
	}

	public struct Caps
	{
		public DeviceCaps DeviceCaps;
		public FilterCaps TextureFilterCaps;
	}

	public struct DisplayMode
	{
		public Format Format;
	}

	public class AdapterInformation
	{
		public int Adapter { get { return 0; } }

		public DisplayMode CurrentDisplayMode
		{
			// Always 32-bit here, unlike Direct3D, which gives the desktop's actual mode.
			get { DisplayMode mode = new DisplayMode(); mode.Format = Format.X8R8G8B8; return mode; }
		}
	}

	public class AdapterListCollection
	{
		public AdapterInformation this[int index]
		{
			get { return new AdapterInformation(); }
		}
	}

	public static class Manager
	{
		public static AdapterListCollection Adapters
		{
			get { return new AdapterListCollection(); }
		}

		/// <summary>
		/// Reports full support for any adapter and device type, unlike Direct3D, which asks the
		/// driver.
		/// </summary>
		public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			Caps caps = new Caps();
			caps.DeviceCaps.SupportsHardwareTransformAndLight = true;
			caps.DeviceCaps.SupportsPureDevice = true;
			caps.TextureFilterCaps.SupportsMagnifyAnisotropic = true;
			caps.TextureFilterCaps.SupportsMinifyAnisotropic = true;
			return caps;
		}
	}
}
