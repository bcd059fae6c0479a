using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using KPL.Extensibility;
using Game3D.Collision;
using Ixvozo;

namespace GameLibrary3D
{
	/// <summary>
	/// A model in the 3D scene, made by Game3D's Create methods or loaded from a file. Game3D's
	/// RenderFrame updates and draws it, and it takes part in collisions and gravity.
	/// </summary>
	[NamespaceAlias("Game3D"), Extension]
	public class Model3D : ObjectBase
	{
		private Model model;
		private CollisionEntity collision;

		internal Model3D(Model Source)
		{
			model = Source;
			Game3D.GameObjects.Add(model);
			collision = new CollisionEntity(this, model);
			Game3D.CollisionManager.AddEntity(collision);
		}

		/// <summary>
		/// Loads a model file (an .x file in text form) found through the program's media folders.
		/// </summary>
		public Model3D(string Filename) : this(Model.FromFile(Game3D.ActiveDevice, Filename))
		{
			Visible = true;
		}

		internal Model Model
		{
			get { return model; }
		}

		public bool Visible
		{
			get { return model.Visible; }
			set { model.Visible = value; }
		}

		public Point3D Position
		{
			get { return new Point3D(model.Position); }
		}

		/// <summary>
		/// Places the model at once; a jump like this takes no part in this frame's collisions.
		/// </summary>
		public void MoveTo(double X, double Y, double Z)
		{
			model.Move((float)X, (float)Y, (float)Z);
			collision.ExplicitMove = true;
		}

		/// <summary>
		/// Sets a steady movement in units per second, applied by every RenderFrame.
		/// </summary>
		public void Move(double X, double Y, double Z)
		{
			model.Velocity = new Vector3((float)X, (float)Y, (float)Z);
		}

		/// <summary>
		/// Sets a steady spin about each axis in degrees per second, applied by every RenderFrame.
		/// </summary>
		public void Spin(double X, double Y, double Z)
		{
			model.Spin = new Vector3(Geometry.DegreeToRadian((float)X), Geometry.DegreeToRadian((float)Y), Geometry.DegreeToRadian((float)Z));
		}

		public void Scale(double Amount)
		{
			model.Scale((float)Amount);
		}

		/// <summary>
		/// Puts the model in a collision category; models that collide with that category hit it.
		/// </summary>
		public void AddToCategory(string Category)
		{
			collision.AddCategory(Category);
		}

		/// <summary>
		/// Makes the model collide with the models of a category.
		/// </summary>
		public void CollideWith(string Category)
		{
			collision.EnableCollisions(Category);
		}

		/// <summary>
		/// A static model stays where it is; moving models that hit it are pushed back out of it.
		/// </summary>
		public bool IsStatic
		{
			get { return collision.IsStatic; }
			set { collision.IsStatic = value; }
		}

		public bool AffectedByGravity
		{
			get { return collision.IsAffectedByGravity; }
			set { collision.IsAffectedByGravity = value; }
		}

		/// <summary>
		/// The model this one ran into in the last frame, or null; its Name or Tag tells which it is.
		/// </summary>
		public Model3D CollidedWith
		{
			get { return collision.Collisions.Count > 0 ? collision.Collisions[0].Owner : null; }
		}
	}
}
