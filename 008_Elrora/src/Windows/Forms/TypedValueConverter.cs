using System.ComponentModel.Design.Serialization;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// Holds no members beyond the designer-callable parameterless constructor.
	/// </summary>
	public class TypedValueConverter
	{
		/// <summary>
		/// designtime constructor - nothing special here.
		/// </summary>
		public TypedValueConverter()
		{
		}
	}
}
