namespace Elrora.ComponentModel
{
	/// <summary>
	/// Summary description for NamespaceDoc.
	/// </summary>
	public class NamespaceDoc
	{
		/// <summary>
		/// The class declares nothing beyond this empty constructor.
		/// </summary>
		public NamespaceDoc()
		{
		}
	}
}
