using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using GameLibrary3D.Rendering;
using KPL.Extensibility;

namespace GameLibrary3D
{
	/// <summary>
	/// Directional lights can be used to add general illumination to the scene using
	/// a simple diffuse light. The geomety of the scene can be acted upon by the 
	/// directional lights instead of having everything uniformly lit.
	/// </summary>
	[NamespaceAlias("Game3D"), Extension()]
	public class DirectionalLight : Light
	{
		/// <summary>
		/// Create a DirectionalLight using the standard library rendering interface.
		/// </summary>
		public DirectionalLight() : base()
		{
			// The constructor adds this light to the renderer's light list, so Game3D.Renderer
			// must already exist, which means SwitchTo3D has been called.
			type = LightType.Directional;
			Game3D.Renderer.Lights.Add(this);
		}

		/// <summary>
		///Sets or gets the the DirectionalLight light direction in a 3-dimensional space.
		/// </summary>
		public Point3D Direction
		{
			get { return new Point3D(direction); }
			// The direction is stored normalized, so only its heading matters: (0,-5,0) reads back
			// as (0,-1,0). A zero vector has no direction to normalize to.
			set { direction = Vector3.Normalize(value.Base); }
		}

		/// <summary>
		/// Set the ambient light for the DirectionalLight.
		/// </summary>
		/// <param name="Red">Red color value (0-255).</param>
		/// <param name="Green">Green color value (0-255).</param>
		/// <param name="Blue">Blue color value (0-255).</param>
		public void SetAmbient(int Red, int Green, int Blue)
		{
			// Color.FromArgb throws for values outside 0 to 255; unlike SetAmbientLight, this
			// method does no check of its own.
			ambient = Color.FromArgb(Red, Green, Blue);
		}

		/// <summary>
		/// Set the diffuse color for the DirectionalLight.
		/// </summary>
		/// <param name="Red">Red color value (0-255).</param>
		/// <param name="Green">Green color value (0-255).</param>
		/// <param name="Blue">Blue color value (0-255).</param>
		public void SetDiffuse(int Red, int Green, int Blue)
		{
			diffuse = Color.FromArgb(Red, Green, Blue);
		}

		/// <summary>
		/// Sets the specular color for the DirectionalLight.
		/// </summary>
		/// <param name="Red">Red color value (0-255).</param>
		/// <param name="Green">Green color value (0-255).</param>
		/// <param name="Blue">Blue color value (0-255).</param>
		public void SetSpecular(int Red, int Green, int Blue)
		{
			specular = Color.FromArgb(Red, Green, Blue);
		}
	}
}
