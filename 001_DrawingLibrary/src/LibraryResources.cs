/*
 * Gives access to one resource set, "RENROVEL.Core.Libraries.Properties.Resources", through a
 * ResourceManager built from this class's assembly. The manager is created on first use and then
 * reused. A culture can be stored and read back through SetCulture and GetCulture, but nothing
 * shown passes it to the manager.
 */
using System.Reflection;
using System.Resources;
using KPL.Extensibility;

/// <summary>
/// Overall container class for Resources
/// </summary>
[System.Diagnostics.DebuggerNonUserCode(), System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
internal class LibraryResources
{
	
	/// <summary>
	/// Null until ResourceManager is first read.
	/// </summary>
	internal static System.Resources.ResourceManager Manager;
	
	/// <summary>
	/// Null until SetCulture is called.
	/// </summary>
	internal static System.Globalization.CultureInfo Culture;
	
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
	internal LibraryResources() {
	}
	
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	internal static System.Resources.ResourceManager ResourceManager {
		get {
			// Only the first read builds the manager; every later read returns the same cached
			// instance.
			if (object.ReferenceEquals(Manager, null)) {
				System.Resources.ResourceManager temp = new System.Resources.ResourceManager("RENROVEL.Core.Libraries.Properties.Resources", typeof(LibraryResources).Assembly);
				Manager = temp;
			}
			return Manager;
		}
	}
	
	internal static System.Globalization.CultureInfo GetCulture() {
		return Culture;
	}
	
	internal static void SetCulture(System.Globalization.CultureInfo value) {
		Culture = value;
	}
}
