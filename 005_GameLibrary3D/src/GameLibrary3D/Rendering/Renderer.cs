using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Ixvozo;

namespace GameLibrary3D.Rendering
{
	/// <summary>
	/// Draws a frame: BeginFrame takes the camera, AddToQueue keeps the models that the camera can
	/// see, Render sets the lights (nearest first) and draws the skybox and the queued models
	/// (nearest first), and EndFrame presents the frame and counts the frame rate.
	/// </summary>
	internal class Renderer
	{
		/// <summary>
		/// A Direct3D 9 device drives at least this many lights at once.
		/// </summary>
		private const int MAX_LIGHTS = 8;

		private Device device;
		private Ixvozo.Camera camera;
		private List<Light> lights = new List<Light>();
		private List<Model> queue = new List<Model>();
		private Color ambient = Color.Black;
		private uint polygonsDrawnThisFrame;
		private int frameCount;
		private float frameCountStart;
		private double framesPerSecond;
		internal Skybox3D Skybox;

		public Renderer(Device Device)
		{
			device = Device;
			Reset();
		}

		public Color Ambient
		{
			get { return ambient; }
			set
			{
				ambient = value;
				device.RenderState.Ambient = value;
			}
		}

		public List<Light> Lights
		{
			get { return lights; }
		}

		internal List<Model> Queue
		{
			get { return queue; }
		}

		public uint PolygonsDrawnThisFrame
		{
			get { return polygonsDrawnThisFrame; }
		}

		/// <summary>
		/// Frames per second over the last full second counted.
		/// </summary>
		public double FramesPerSecond
		{
			get { return framesPerSecond; }
		}

		public void BeginFrame(Ixvozo.Camera Camera)
		{
			camera = Camera;
			queue.Clear();
			polygonsDrawnThisFrame = 0;
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
			device.BeginScene();
		}

		public void AddToQueue(Model Model)
		{
			if (!Model.Visible || !camera.IsObjectVisible(Model.BoundingSphere))
				return;
			Model.DistanceFromCamera = camera.GetDistanceFromCamera(Model.Position);
			queue.Add(Model);
		}

		public void Render()
		{
			foreach (Light light in lights)
				light.SetSortDistance(camera.Position);
			lights.Sort();
			for (int i = 0; i < lights.Count && i < MAX_LIGHTS; i++)
				lights[i].Render(device, i);

			if (Skybox != null)
				Skybox.Render(device, camera.Position);

			queue.Sort(delegate(Model a, Model b) { return a.DistanceFromCamera.CompareTo(b.DistanceFromCamera); });
			foreach (Model model in queue)
			{
				model.Render();
				polygonsDrawnThisFrame += (uint)model.Mesh.NumberFaces;
			}
		}

		public void EndFrame()
		{
			device.EndScene();
			device.Present();

			frameCount++;
			float now = HiResTimer.Elapsed;
			if (now - frameCountStart >= 1.0f)
			{
				framesPerSecond = frameCount / (now - frameCountStart);
				frameCount = 0;
				frameCountStart = now;
			}
		}

		/// <summary>
		/// Puts back the device state that a device reset loses.
		/// </summary>
		public void Reset()
		{
			device.RenderState.Ambient = ambient;
		}
	}
}
