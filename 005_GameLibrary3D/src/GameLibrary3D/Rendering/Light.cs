/*
 * Holds the parameters of one Direct3D light and pushes them to the device. Render copies every
 * field into the device's light slot at the given index. SetSortDistance records how far a
 * non-directional light is from the camera, and CompareTo orders lights by that value, so sorting
 * a list puts the nearest lights first.
 */
#region Using Directives

using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

#endregion

namespace GameLibrary3D.Rendering
{
	/// <summary>
	///		Represents a light view in world space.
	/// </summary>
	public class Light : IComparable<Light>
	{
		#region Variables

		protected float			attenuation1;
		protected float			attenuation2;
		/// <summary>
		/// Squared distance to the camera, not the true distance: a light at (3,4,0) seen from the
		/// origin stores 25.
		/// </summary>
		protected float			sortDistance;

		protected LightType		type = LightType.Directional;

		protected System.Drawing.Color	ambient = System.Drawing.Color.Black;
		protected System.Drawing.Color	diffuse = System.Drawing.Color.LightGray;
		protected System.Drawing.Color	specular = System.Drawing.Color.Black;
		protected Vector3		position = Vector3.Empty;
		protected Vector3		direction = Vector3.Normalize( new Vector3( 1, -2, 1 ) );

		protected bool			enabled = true;
		protected float			range = 100f;
		protected float			falloff = 0.01f;
		protected float			attenuation0 = 1f;
		/// <summary>
		/// Cone angles are kept in radians, converted from degrees here.
		/// </summary>
		protected float			innerConeAngle = Geometry.DegreeToRadian( 30 );
		protected float			outerConeAngle = Geometry.DegreeToRadian( 45 );

		#endregion

		#region Construction

		public Light()
		{
		}

		#endregion

		#region Interface Properties

		/// <summary>
		///		Gets/sets whether the light is enabled or not.
		/// </summary>
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		#endregion

		#region Sorting

		internal void SetSortDistance( Vector3 CameraPos )
		{
			// Directional lights keep their last value, 0 if never set, so they sort ahead of
			// positioned lights.
			if ( type != LightType.Directional )
				sortDistance = Math.Abs( ( position - CameraPos ).LengthSq() );
		}

		#endregion

		#region Interface Methods

		internal void Render( Device Device, int Index )
		{
			Device.Lights[ Index ].Ambient = ambient;
			Device.Lights[ Index ].Diffuse = diffuse;
			Device.Lights[ Index ].Specular = specular;
			Device.Lights[ Index ].Attenuation0 = attenuation0;
			Device.Lights[ Index ].Attenuation1 = attenuation1;
			Device.Lights[ Index ].Attenuation2 = attenuation2;
			Device.Lights[ Index ].Position = position;
			Device.Lights[ Index ].Direction = direction;
			Device.Lights[ Index ].Enabled = enabled;
			Device.Lights[ Index ].Falloff = falloff;
			Device.Lights[ Index ].InnerConeAngle = innerConeAngle;
			Device.Lights[ Index ].OuterConeAngle = outerConeAngle;
			Device.Lights[ Index ].Range = range;
			Device.Lights[ Index ].Type = type;
			// Commits the values assigned above to the device's light slot.
			Device.Lights[ Index ].Update();
		}

		#endregion

		#region IComparable<Light> Members

		public int CompareTo( Light other )
		{
			// Ascending order, so nearer lights come first.
			return sortDistance.CompareTo( other.sortDistance );
		}

		#endregion
	}
}
