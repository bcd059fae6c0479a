using Microsoft.DirectX;
using KPL.Extensibility;

namespace GameLibrary3D
{
	/// <summary>
	/// Represents a point in three dimensions
	/// </summary>
	[NamespaceAlias("Game3D"), Extension()]
	public class Point3D
	{
		/// <summary>
		/// This is a value type, so the Point3D(Vector3) constructor and the Base getter both copy
		/// it.
		/// </summary>
		private Vector3 location;

		/// <summary>
		/// Create a new Point3D.
		/// </summary>
		public Point3D()
		{
			location = new Vector3();
		}

		/// <summary>
		/// Create a new Point3D from an existing Microsoft.DirectX.Vector3.
		/// </summary>
		/// <param name="Base">A Vector3 to use.</param>
		internal Point3D(Vector3 Base)
		{
			location = Base;
		}

		/// <summary>
		/// Create a new Point3D from the X, Y, and Z plane coordinates.
		/// </summary>
		/// <param name="X">The X coordinate.</param>
		/// <param name="Y">The Y coordinate.</param>
		/// <param name="Z">The Z coordinate.</param>
		internal Point3D(double X, double Y, double Z)
		{
			location = new Vector3((float)X, (float)Y, (float)Z);
		}

		/// <summary>
		/// Gets a Microsoft.DirectX.Vector3 that represents this Point3D.
		/// </summary>
		internal Vector3 Base
		{
			get { return location; }
		}

		/// <summary>
		/// Gets or sets the X plane coordinate of this point.
		/// </summary>
		public double X
		{
			get { return location.X; }
			set { location.X = (float)value; }
		}

		/// <summary>
		/// Gets or sets the Y plane coordinate of this point.
		/// </summary>
		public double Y
		{
			get { return location.Y; }
			set { location.Y = (float)value; }
		}

		/// <summary>
		/// Gets or sets the Z plane coordinate of this point.
		/// </summary>
		public double Z
		{
			get { return location.Z; }
			set { location.Z = (float)value; }
		}

		/// <summary>
		/// Gets the distance between two Point3D.
		/// </summary>
		/// <param name="Test">The Point3D to compare.</param>
		/// <returns>The distance between the two points.</returns>
		public double GetDistance(Point3D Test)
		{
			// Adding or removing the float cast changes the precision of the result, which widens
			// back to double.
			return (float)(Test.Base - this.location).Length();
		}

		/// <summary>
		/// Subtract a Point3D from this point.
		/// </summary>
		/// <param name="Point">The Point3D to subtract.</param>
		/// <returns>A new Point3D.</returns>
		public Point3D Subtract(Point3D Point)
		{
			return new Point3D(Vector3.Subtract(this.Base, Point.Base));
		}

		/// <summary>
		/// Add a Point3D to this point.
		/// </summary>
		/// <param name="Point">The Point3D to add.</param>
		/// <returns>A new Point3D.</returns>
		public Point3D Add(Point3D Point)
		{
			return new Point3D(Vector3.Add(this.Base, Point.Base));
		}

		/// <summary>
		/// Multiply this point by a double.
		/// </summary>
		/// <param name="Value">The double to multiply by.</param>
		/// <returns>A new Point3D.</returns>
		public Point3D Multiply(double Value)
		{
			return new Point3D(Vector3.Multiply(this.Base, (float)Value));
		}

		/// <summary>
		/// Calculate the distance from the origin in vector space.
		/// </summary>
		/// <returns>The distance from the origin</returns>
		public double Length()
		{
			return this.Base.Length();
		}

		/// <summary>
		/// Adjust the plane coordinates of this point by the given amounts.
		/// </summary>
		/// <param name="X">The amount to adjust the X plane coordinate by.</param>
		/// <param name="Y">The amount to adjust the Y plane coordinate by.</param>
		/// <param name="Z">The amount to adjust the Z plane coordinate by.</param>
		public void Offset(double X, double Y, double Z)
		{
			// Changes this point in place, unlike Add, Subtract, Multiply and Scale, which return
			// new points.
			location = Vector3.Add(location, new Vector3((float)X, (float)Y, (float)Z));
		}

		/// <summary>
		/// Scale all the plane coordinates of this point based on another value.
		/// </summary>
		/// <param name="Value">The double value to scale by.</param>
		/// <returns>A new Point3D.</returns>
		public Point3D Scale(double Value)
		{
			return new Point3D(Vector3.Scale(this.Base, (float)Value));
		}

		public override string ToString()
		{
			// Four decimal places each, for example [1.0000,2.5000,0.0000]. N4 uses the current
			// culture's separators, so some locales write commas inside the numbers.
			return string.Format("[{0:N4},{1:N4},{2:N4}]", Base.X, Base.Y, Base.Z);
		}

	}
}
