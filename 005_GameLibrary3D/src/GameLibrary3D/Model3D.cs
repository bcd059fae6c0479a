using System;
using KPL.Extensibility;
using Game3D.Collision;
using Ixvozo;

namespace GameLibrary3D
{
	/// <summary>
	/// A model in the 3D scene, made by Game3D's Create methods or loaded from a file. Game3D's
	/// RenderFrame updates and draws it, and it is registered with the collision manager.
	/// </summary>
	[NamespaceAlias("Game3D"), Extension]
	public class Model3D : ObjectBase
	{
		private Model model;

		internal Model3D(Model Source)
		{
			model = Source;
			Game3D.GameObjects.Add(model);
			Game3D.CollisionManager.AddEntity(new CollisionEntity(this, model));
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
	}
}
