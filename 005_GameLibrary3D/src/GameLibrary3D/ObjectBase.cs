namespace GameLibrary3D
{
	/// <summary>
	/// Base class for most types in this library. Defines common
	/// properties used by several types in this library.
	/// </summary>
	public class ObjectBase
	{
		/// <summary>
		/// Shared by every subclass and reset in the Game3D static constructor; it is not
		/// thread-safe.
		/// </summary>
		internal static int nextHandle;

		protected string name;
		protected object tag;
		protected int handle;

		protected ObjectBase()
		{
			// Pre-increment means handles start at 1, and the default name is the handle as text,
			// for example "1".
			handle = ++nextHandle;
			name = handle.ToString();
			// Defaults to an empty string rather than null, so reading Tag without setting it
			// first returns "".
			tag  = "";
		}

		/// <summary>
		/// Gets or sets the name of the object. Name is an arbitrary string
		/// specified by the user. This value has no systematic use in the
		/// library (it's intended as a storage location for program code to
		/// be able to look up the object).
		/// </summary>
		/// <seealso cref="Tag"/>
		public virtual string Name
		{
			get	{ return name; }
			set	{ name = value; }
		}

		/// <summary>
		/// Gets or sets an arbitrary object that can be associated with the
		/// Model3D object. The primary reason for this is so that collisions
		/// about Model3D object can be handled (it helps identify which one was hit).
		/// This can also be useful for referencing instances of more complex
		/// objects that were constructed around a single Model3D.
		/// </summary>
		/// <seealso cref="Name"/>
		public virtual object Tag
		{
			get { return tag; }
			set { tag = value; }
		}
	}
}
