using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RuntimeLibrary;
using KPL.Extensibility;


using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Game3D.Collision;
using Ixvozo;
using Ixvozo.File;

using GameLibrary3D.Rendering;

namespace GameLibrary3D
{
	/// <summary>
	/// The Game3D namespace is a prototype "game engine" setup to make building
	/// 3D games easier to do.
	/// </summary>
	/// <remarks>
	/// This object is also the root object in the Game3D namespace. All of the
	/// other objects in the library can be used on their own, without using the
	/// features of the root object (though some objects do reference other
	/// objects). The point here was to provide a set of tools that would allow 
	/// people with a little programming knowledge to make a quick working game.
	/// </remarks>
	[NamespaceAlias("Game3D"), Extension(true)]
	public class Game3D
	{
		#region Implementation Details
		#region Static Member Variables

		/// <summary>
		/// Created by SwitchTo3D from the device; RenderFrame and the resize handler use it without
		/// a null check, so SwitchTo3D must run first.
		/// </summary>
		private static GameLibrary3D.Rendering.Renderer renderer;

		// Device and window member variables
		// used for rendering to the window,
		// no need to put these in the public
		// interface because you won't need
		// to access them from the Game object
		// in 90% of applications
		internal static Device		activeDevice	= null;
		internal static Ixvozo.Camera	activeCamera	= null;
		internal static List<Model>	gameObjects		= null;

		/// <summary>
		/// Only the texture filter flags are read from this in GetDevice; GetDevice sets it to the
		/// caps queried from the adapter.
		/// </summary>
		internal static Caps				Caps	= new Caps();

		/// <summary>
		/// Polygon count of the last full one-second window; polygonsPerSecond below is the running
		/// count for the current window.
		/// </summary>
		private static uint					lastPolygonsPerSecond = 0;
		private static uint					polygonsPerSecond = 0;
		private static float				frameTime = 0;
		private static float				lastTimerQuery = 0;
		private static int					lastFrameRate = 0;
		/// <summary>
		/// Timer value at the start of the current one-second counting window.
		/// </summary>
		private static float				lastFrameRateRollover = 0;
		private static int					frameAccumulator = 0;
		private static double				framesPerSecond = 0;
		private static float				averageRenderTimeAccumulator = 0;
		private static float				averageFrameTimeAccumulator = 0;

		private static CollisionManager		collisions;
	
		private static PictureBox			window;

		#endregion
		#region Static Constructor

		/// <summary>
		/// The static constructor is used to set up a few extra things
		/// when the Game3D namespace is first initialized.
		/// </summary>
		static Game3D()
		{
			// Restarts object handles so the first ObjectBase created gets handle 1.
			ObjectBase.nextHandle = 0;
			Application.DoEvents();
			frameAccumulator = 0;
			frameTime = 0;
			lastTimerQuery = 0;
			lastFrameRate = 0;
			lastFrameRateRollover = 0;
			// Goes through the property setter; the getter would also create the list lazily if it
			// were later set to null.
			GameObjects = new List<Model>();
			CollisionMasks.Clear();
			collisions = new CollisionManager();
			activeDevice = null;
		}

		#endregion
		#region Interface For Other Objects In This Library

		internal static CollisionManager CollisionManager
		{
			get { return collisions; }
		}

		/// <summary>
		/// Gets the Renderer for this Game3D instance.
		/// </summary>
		internal static GameLibrary3D.Rendering.Renderer Renderer
		{
			get { return renderer; }
		}

		internal static Control RenderWindow
		{
			get	{ return window; }
		}

		internal static List<Model> GameObjects
		{
			get	
			{
				// Shutdown sets the field to null, so this recreates an empty list for any later
				// access.
				if (gameObjects == null)
				{
					gameObjects = new List<Model>();
				}
				return gameObjects;
			}
			set
			{
				gameObjects = value;
			}
		}

		internal static Device ActiveDevice
		{
			get
			{
				// Created lazily from the window, so before SwitchTo3D has made the window there is
				// no device and this returns null.
				if (activeDevice == null && window != null)
				{
					activeDevice = GetDevice(window);
				}
				return activeDevice;
			}
			set
			{
				activeDevice = value;
			}
		}

		internal static Ixvozo.Camera ActiveCamera
		{
			get	{ return activeCamera; }
			set	{ activeCamera = value; }
		}
		#endregion
		#endregion

		#region Public Interface


		public static double FramesPerSecond
		{
			get { return framesPerSecond; }
		}




		/// <summary>
		/// Sets the ambient light color for the entire scene. Values can range from zero to 255.
		/// </summary>
		public static void SetAmbientLight(int RedAmount, int GreenAmount, int BlueAmount)
		{
			// Color.FromArgb would throw its own exception outside 0 to 255; checking first gives
			// a message written for the user.
			if ((RedAmount<0)||(RedAmount>255))
			{
				throw new Exception("Color component values must be between 0 and 255");
			}
			if ((GreenAmount<0)||(GreenAmount>255))
			{
				throw new Exception("Color component values must be between 0 and 255");
			}
			if ((BlueAmount<0)||(BlueAmount>255))
			{
				throw new Exception("Color component values must be between 0 and 255");
			}

			Game3D.Renderer.Ambient = Color.FromArgb(RedAmount, GreenAmount, BlueAmount);
		}

		public static Model3D GetModel(string Name)
		{
			throw new Exception("This method is not implemented");
		}

		public static Model3D CreateSphere(double Radius)
		{
			// 32 slices and 32 stacks; every sphere uses this fixed tessellation whatever its
			// radius.
			Model3D NewSphere = new Model3D(Model.Sphere(Game3D.ActiveDevice, (float)Radius, 32, 32));
			NewSphere.Visible = true;

			return NewSphere;
		}

		public static Model3D CreateBox(double Width, double Height, double Depth)
		{
			Model3D NewBox = new Model3D(Model.Box(Game3D.ActiveDevice, (float)Width, (float)Height, (float)Depth));
			NewBox.Visible = true;

			return NewBox;
		}

		public static Model3D CreateCylinder(double Length, double Radius1, double Radius2)
		{
			// Model.Cylinder takes the radii before the length, the reverse of this method's
			// parameter order; 32 slices and 8 stacks.
			Model3D NewCylinder = new Model3D(Model.Cylinder(Game3D.ActiveDevice, (float)Radius1, (float)Radius2, (float)Length, 32, 8));
			NewCylinder.Visible = true;

			return NewCylinder;
		}

		public static void SetGravity(double X, double Y, double Z)
		{
			collisions.SetGravity(new Vector3((float)X, (float)Y, (float)Z));
		}


		public static Point3D CreatePoint3D(double X, double Y, double Z)
		{
			return new Point3D(X, Y, Z);
		}

		public static DirectionalLight CreateDirectionalLight(int Red, int Green, int Blue)
		{
			DirectionalLight NewLight = new DirectionalLight();

			NewLight.SetDiffuse(Red, Green, Blue);

			return NewLight;
		}

		public static Camera CreateCamera(double X, double Y, double Z)
		{
			// The camera is not made active here; RenderFrame draws nothing until ActiveCamera is
			// set.
			Camera Cam = new Camera();
			Cam.MoveTo(X, Y, Z);
			return Cam;
		}

		public static Skybox3D LoadSkybox(string Filename)
		{
			return new Skybox3D(Filename);
		}


		/// <summary>
		/// Load a Model in a supported format from a disk file
		/// </summary>
		/// <param name="Filename">
		/// A filename for a model save in any of the supported formats
		/// </param>
		/// <returns>
		/// A Model object created from the supplied file
		/// </returns>
		public static Model3D LoadModel(string Filename)
		{
			return new Model3D(Filename);
		}


		#region Initialization Methods

		/// <summary>
		/// Sets up a window for drawing the 3D scene and initializes the DirectX device
		/// required to draw any 3D content.
		/// </summary>
		public static void SwitchTo3D()
		{
			// if we've already called this function then we're done
			if (activeDevice != null)
			{
				return;
			}

			ProgramWindow.Instance.Activate();

			// A PictureBox gives a plain child control whose handle Direct3D presents into.
			window = new PictureBox();
			ProgramWindow.Instance.AddControl(window);
			window.Focus();
			
			// The device is sized from the control's size at this moment; later size changes go
			// through DisplayWindow_Resize, which GetDevice hooks up.
			ActiveDevice = GetDevice(window);
			// The GUI is attached before the renderer exists, so it must not draw during this
			// call.
			GameUI3D.ActiveGUI.AttachForm(window);

			ProgramWindow.Instance.Refresh();
			Application.DoEvents();

			// The renderer must be created after the device, because it is built on that device.
			renderer = new GameLibrary3D.Rendering.Renderer(ActiveDevice);
		}


		/// <summary>
		/// Set the width and height of the current 3D output window.
		/// </summary>
		public static void SetWindowSize(int Width, int Height)
		{
			ProgramWindow.Instance.SetScreenSize(Width, Height);
			Application.DoEvents();
		}
		#endregion

		#region Frame Render Loop Method

		/// <summary>
		/// This method does all the work of rendering a frame in Game3D.
		/// Any transformations applied to 3D objects are also processed in
		/// this method (such as the Spin() and Move() methods).
		/// </summary>
		public static void RenderFrame()
		{
			// As far as any developers that use this library are concerned,
			// we're Microsoft, so they expect this to work like Window Forms
			Application.DoEvents();

			// Sleep(0) gives up the rest of the time slice so other ready threads can run between
			// frames.
			System.Threading.Thread.Sleep(0);

			AssertActiveDevice();

			// no camera, no render
			if (ActiveCamera == null) return;

			// DeltaTime is the time in seconds since the last call, so the first frame's delta is
			// the time since the timer started.
			float ElapsedTime = HiResTimer.Elapsed;
			float DeltaTime = ElapsedTime - lastTimerQuery;
			frameTime = DeltaTime;
			lastTimerQuery = ElapsedTime;


			// Collisions and gravity run before model updates, so models update from positions
			// that have already been resolved.
			collisions.Update(frameTime);

			// Apply any changes to the frame objects
			foreach (Model TestModel in GameObjects)
			{
				TestModel.Update(DeltaTime);
			}
			GameUI3D.ActiveGUI.Update(DeltaTime);

			// Do the frame render


			float renderStart = HiResTimer.Elapsed;

			// The camera updates before BeginFrame so the renderer gets this frame's view.
			ActiveCamera.Update(DeltaTime);
			ActiveCamera.Render();
		
			renderer.BeginFrame(ActiveCamera);
			foreach (Model TestModel in GameObjects)
			{
				renderer.AddToQueue(TestModel);
			}
			renderer.Render();
			polygonsPerSecond += renderer.PolygonsDrawnThisFrame;
			
			// The GUI draws after the scene and before EndFrame, which puts it on top of the 3D
			// content.
			GameUI3D.ActiveGUI.Render();
		
			renderer.EndFrame();

			// Only the draw section is timed here; the update steps above it are left out.
			averageRenderTimeAccumulator += HiResTimer.Elapsed - renderStart;
			UpdateFrameRateCount();
		}

		#endregion
		#endregion
		
		#region Private Implementation Methods

		private static void AssertActiveDevice()
		{
			if (ActiveDevice == null)
			{
				throw new Exception("You must create a graphics device using SwitchTo3D()");
			}
		}

		/// <summary>
		/// Each time a full second or more has passed, the counts are saved and reset. For example,
		/// 60 frames between 0.0s and 1.02s makes lastFrameRate 60. The frame that triggers the
		/// rollover is counted in the new window.
		/// </summary>
		private static void UpdateFrameRateCount()
		{
			if (HiResTimer.Elapsed - lastFrameRateRollover >= 1.0f)
			{
				lastPolygonsPerSecond = polygonsPerSecond;
				polygonsPerSecond = 0;
				lastFrameRate = frameAccumulator;
				lastFrameRateRollover = HiResTimer.Elapsed;
				frameAccumulator = 0;
			}
			frameAccumulator += 1;
			averageFrameTimeAccumulator += frameTime;
			// The public rate comes from the renderer, not from the frame counter kept here.
			framesPerSecond = renderer.FramesPerSecond;
		}


		/// <summary>
		/// Create a GraphicsDevice for drawing to a control on a Form.
		/// </summary>
		/// <param name="DisplayWindow">The control being drawn to.</param>
		/// <returns>A valid GraphicsDevice object</returns>
		private static Device GetDevice(Control DisplayWindow)
		{
			// Handlers are added each time this runs, so creating the device more than once
			// attaches more than one resize handler.
			DisplayWindow.Resize += new EventHandler(DisplayWindow_Resize);

			// Pick a graphics card to use (here it's just using the first
			// adapter, maybe this should give people more control)
			int graphicsDeviceSelected = Manager.Adapters[0].Adapter;

			CreateFlags VertexProcessing;

			// Check for the proper level of hardware support
			Caps DeviceCaps = Manager.GetDeviceCaps(graphicsDeviceSelected, DeviceType.Hardware);
			Game3D.Caps = TextureCache.Caps = DeviceCaps;
			// Hardware transform and lighting is used when available, and a pure device when the
			// card supports it; otherwise vertex processing falls back to software.
			if (DeviceCaps.DeviceCaps.SupportsHardwareTransformAndLight)
			{
				VertexProcessing = CreateFlags.HardwareVertexProcessing;
				if (DeviceCaps.DeviceCaps.SupportsPureDevice)
				{
					VertexProcessing = VertexProcessing | CreateFlags.PureDevice;
				}
			}
			else
			{
				VertexProcessing = CreateFlags.SoftwareVertexProcessing;
			}

			// error checking
			FilterCaps FCaps = Game3D.Caps.TextureFilterCaps;
			if ((!FCaps.SupportsMagnifyAnisotropic) || (!Game3D.Caps.TextureFilterCaps.SupportsMinifyAnisotropic))
			{
				Velrenor.OutputMessageService.Instance.Send("Graphics Card does not support texture filtering. Image quality will be reduced.");
			}

			// Create the device itself
			DisplayMode DisplaySetting = Manager.Adapters[0].CurrentDisplayMode;

			PresentParameters PresentParams = new PresentParameters();

			PresentParams.AutoDepthStencilFormat= DepthFormat.D16;
			// For a windowed device the back buffer format has to match the desktop's current
			// display format.
			PresentParams.BackBufferFormat		= DisplaySetting.Format;
			PresentParams.BackBufferCount		= 1;
			PresentParams.BackBufferHeight		= DisplayWindow.Height;
			PresentParams.BackBufferWidth		= DisplayWindow.Width;
			PresentParams.DeviceWindowHandle	= DisplayWindow.Handle;
			PresentParams.EnableAutoDepthStencil= true;
			PresentParams.ForceNoMultiThreadedFlag = false;
			// Immediate presentation turns off vsync, so the frame rate is not capped at the
			// refresh rate.
			PresentParams.PresentationInterval	= PresentInterval.Immediate;
			PresentParams.PresentFlag	= PresentFlag.DiscardDepthStencil;
			PresentParams.SwapEffect = SwapEffect.Discard;
			PresentParams.Windowed				= true;

			try
			{
				return new Device(graphicsDeviceSelected, DeviceType.Hardware, DisplayWindow.Handle, VertexProcessing, PresentParams);
			}
			catch (GraphicsException ex)
			{
				// Both catches wrap the error the same way; the original exception is kept as the
				// inner exception.
				throw new Game3DException("Error creating Device", ex);	
			}
			catch (Exception ex)
			{
				throw new Game3DException("Error creating Device", ex);	
			}
		}
		#endregion
		#region Native Interface Fragments
		/// <summary>
		/// This method cleans up any resources used by the component and performs any finalization
		/// steps that were not completed earlier in the Program. Releases memory used and shuts
		/// down the rendering device.
		/// </summary>
		[HiddenMember, Cleanup()]
		public static void Shutdown()
		{
			// Every model is disposed even when one of them throws, so one failure does not leak
			// the rest.
			if (gameObjects != null)
			{
				for (int GameObjectIndex = 0; GameObjectIndex < gameObjects.Count; GameObjectIndex++)
				{
					try	{gameObjects[GameObjectIndex].Dispose();}
					catch (Exception)	{}
				}
				gameObjects = null;
			}
			if (activeCamera != null)
			{
				activeCamera.Dispose();
				activeCamera = null;
			}
			// The device is released last, after the models and camera, which may hold resources
			// that belong to it.
			if (activeDevice != null)
			{
				activeDevice.Dispose();
				activeDevice = null;
			}
		}

		#endregion

		private static void DisplayWindow_Resize(object sender, EventArgs e)
		{
			try
			{
				if (ActiveCamera != null)
					{
					// A window with zero client height, such as a minimized one, gives an infinite
					// or NaN ratio; the empty catch below swallows any failure from this handler.
					ActiveCamera.AspectRatio = (float)window.ClientSize.Width/(float)window.ClientSize.Height;

					int GraphicsDeviceSelected = Manager.Adapters[0].Adapter;

					DisplayMode DisplaySetting = Manager.Adapters[0].CurrentDisplayMode;

					PresentParameters PresentParams = new PresentParameters();

					PresentParams.AutoDepthStencilFormat= DepthFormat.D16;
					PresentParams.BackBufferFormat		= DisplaySetting.Format;
					PresentParams.BackBufferCount		= 1;
					PresentParams.BackBufferHeight		= window.ClientSize.Height;
					PresentParams.BackBufferWidth		= window.ClientSize.Width;
					PresentParams.DeviceWindowHandle	= window.Handle;
					PresentParams.EnableAutoDepthStencil= true;
					PresentParams.ForceNoMultiThreadedFlag = false;
					PresentParams.PresentationInterval	= PresentInterval.Immediate;
					PresentParams.PresentFlag			= PresentFlag.DiscardDepthStencil;
					PresentParams.SwapEffect = SwapEffect.Discard;
					PresentParams.Windowed				= true;
					// Reset needs parameters that match the new client size; the renderer is reset
					// afterwards so it can rebuild anything tied to the device.
					ActiveDevice.Reset(PresentParams);
					renderer.Reset();
				}
			}
			catch {}
		}

	}
}
