using System;
using KPL.Extensibility;

namespace GameLibrary3D
{
	/// <summary>
	/// A camera for viewing the 3D scene. RenderFrame draws from the camera made active with
	/// Activate; a new camera looks along the Z axis.
	/// </summary>
	[NamespaceAlias("Game3D"), Extension]
	public class Camera : ObjectBase
	{
		private Ixvozo.Camera camera;

		public Camera()
		{
			camera = new Ixvozo.Camera(Game3D.ActiveDevice);
		}

		public void MoveTo(double X, double Y, double Z)
		{
			camera.Move((float)X, (float)Y, (float)Z);
		}

		/// <summary>
		/// Makes this the camera that RenderFrame draws the scene from.
		/// </summary>
		public void Activate()
		{
			Game3D.ActiveCamera = camera;
		}
	}
}
