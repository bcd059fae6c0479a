using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using KPL.Extensibility;
using Ixvozo;

namespace GameLibrary3D
{
	/// <summary>
	/// A backdrop image drawn on a large box that stays centred on the camera.
	/// </summary>
	[NamespaceAlias("Game3D"), Extension]
	public class Skybox3D : ObjectBase
	{
		/// <summary>
		/// Edge length of the box; its corners stay inside the camera's far clipping distance.
		/// </summary>
		private const float SIZE = 1000;

		private Texture texture;
		private Mesh mesh;

		public Skybox3D(string Filename)
		{
			texture = TextureCache.LoadFromFile(Game3D.ActiveDevice, Filename);
			mesh = Mesh.Box(Game3D.ActiveDevice, SIZE, SIZE, SIZE);
			Game3D.Renderer.Skybox = this;
		}

		internal void Render(Device Device, Vector3 CameraPosition)
		{
			Device.Transform.World = Matrix.Translation(CameraPosition);
			Device.SetTexture(0, texture);
			mesh.DrawSubset(0);
			Device.SetTexture(0, null);
		}
	}
}
