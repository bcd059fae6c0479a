/*
 * Finds extension types in the DLLs of the application directory, keeps them in one static list,
 * and answers name-based lookups of types, namespaces and members over that list.
 * DiscoverExtensions clears the list, filters and loads each DLL, repeatedly prunes types left
 * with no members, builds type declarations, sorts, and then loads documentation for each
 * contributing assembly. It sets DoneLoading at the end even when discovery fails. Load and
 * failure notifications are raised while files load. The comparers at the end order types by name,
 * and members with fields and properties ahead of methods.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using KPL.Extensibility;
using KPL.Extensibility.Libraries;
using System.CodeDom;
using System.IO;

namespace KPL.Extensibility.Libraries
{
	public class LibraryManager
	{
		public delegate void LibraryLoadNotification(string Filename, ExtensionType Library);
		public delegate void LibraryLoadFailureNotification(string Filename, Exception Error);

		/// <summary>
		/// Backing multicast delegates for the two events below. LoadLibrariesFrom invokes them
		/// directly after checking for null.
		/// </summary>
		internal static LibraryLoadNotification LoadNotifications;
		internal static LibraryLoadFailureNotification LoadFailureNotifications;

		public static event LibraryLoadNotification OnLibraryLoad
		{
			// On a static accessor, Synchronized locks on the type, so concurrent subscribe and
			// unsubscribe calls cannot lose a handler.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				LoadNotifications += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				LoadNotifications -= value;
			}
		}

		public static event LibraryLoadFailureNotification OnLibraryLoadFailed
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				LoadFailureNotifications += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				LoadFailureNotifications -= value;
			}
		}

		/// <summary>
		/// Shared static state with no locking. DocComments reads this list through Extensions.
		/// </summary>
		internal static List<ExtensionType> LoadedExtensions = new List<ExtensionType>();
		/// <summary>
		/// Distinct assembly locations of the extensions that survive pruning, used to load
		/// documentation. DiscoverExtensions does not clear this list, so paths from earlier calls
		/// remain.
		/// </summary>
		internal static List<string> LoadedAssemblyPaths = new List<string>();
		internal static List<BrandingInformation> BrandingList = new List<BrandingInformation>();
		/// <summary>
		/// Set in the finally block of DiscoverExtensions, so it means discovery has ended, not
		/// that it succeeded.
		/// </summary>
		internal static bool LoadingComplete = false;

		public static List<BrandingInformation> BrandingInformation
		{
			get { return BrandingList; }
		}

		/// <summary>
		/// Returns the live list, not a copy, so any change a caller makes changes the manager's
		/// state.
		/// </summary>
		public static List<ExtensionType> Extensions
		{
			get
			{
				return LoadedExtensions;
			}
		}

		public static bool DoneLoading
		{
			get { return LoadingComplete; }
		}

		internal static bool ContainsExtensionType(Type type)
		{
			for (int i = 0; i < Extensions.Count; i++)
			{
				if (Extensions[i].ReflectedType.Equals(type))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Resolves "Namespace.Type.Member" or "Library.Member", with an optional parameter list.
		/// For example, "Lib.Gfx.Draw(System.Int32)" gives the types [Int32] and the parts Lib, Gfx
		/// and Draw. Types in namespace Lib, static ones included, are searched for Gfx, and then
		/// GetMethod is called with [Int32]. Any other number of parts returns null.
		/// </summary>
		public static MemberInfo GetMember(string MemberName)
		{
			// Removing ".#ctor" shortens the name by one part, so a constructor name is resolved
			// by the two-part rule below.
			if (MemberName.Contains("#ctor"))
				MemberName = MemberName.Replace(".#ctor", "");

			Type[] Parameters = Type.EmptyTypes;

			int ParameterIndex = MemberName.IndexOf("(");

			if (ParameterIndex != -1)
			{
				Parameters = ParseParameterTypes(MemberName);
				MemberName = MemberName.Substring(0, ParameterIndex);
			}

			string[] entries = MemberName.Split('.');

			if (entries.Length != 2 && entries.Length != 3)
				return null;

			List<ExtensionType> Types = GetNamespaceTypes(entries[0], true);

			if (entries.Length == 3)
			{
				for (int i = 0; i < Types.Count; i++)
				{
					if (string.Compare(Types[i].Name, entries[1], true) == 0)
					{
						if (Parameters.Length > 0)
							return Types[i].GetMethod(entries[2], Parameters);
						else
							return Types[i].GetMember(entries[2]);
					}
				}
			}
			else
			{
				// A two-part name needs a type whose name equals its own namespace. Its member is
				// then looked up without parameter types.
				for (int i = 0; i < Types.Count; i++)
				{
					if (string.Compare(Types[i].Name, entries[0], true) == 0)
						return Types[i].GetMember(entries[1]);
				}
			}

			return null;
		}

		/// <summary>
		/// Each comma-separated name is tried with Type.GetType and then as an extension name. A
		/// name that resolves to neither stays null, and a name that makes GetType throw becomes
		/// System.Object. Empty parentheses still give a one-element array, because splitting an
		/// empty string yields one empty entry.
		/// </summary>
		internal static Type[] ParseParameterTypes(string MemberName)
		{
			int ParameterIndex = MemberName.IndexOf("(");

			if (ParameterIndex == -1)
				return Type.EmptyTypes;

			MemberName = MemberName.Substring(ParameterIndex).Trim(' ', '(', ')');

			string[] parameters = MemberName.Split(',');

			Type[] types = new Type[parameters.Length];

			for (int i = 0; i < types.Length; i++)
			{
				try
				{
					types[i] = Type.GetType(parameters[i]);

					if (types[i] == null)
					{
						ExtensionType extension = LibraryManager.GetType(parameters[i].Trim());
						if (extension != null)
							types[i] = extension.ReflectedType;
					}
				}
				catch
				{
					types[i] = typeof(System.Object);
				}
			}

			return types;
		}

		/// <summary>
		/// Searches static library types in list order and returns the first member whose scope is
		/// Global, so an unqualified name resolves to the first library that defines it globally.
		/// </summary>
		public static MemberInfo GetGlobalMember(string MemberName)
		{
			for (int i = 0; i < Extensions.Count; i++)
			{
				if (Extensions[i].IsStaticClass)
				{
					MemberInfo info = Extensions[i].GetMember(MemberName);
					if (info != null && Extensions[i].GetMemberScope(info) == MemberScope.Global)
						return info;
				}
			}

			return null;
		}

		public static void DiscoverExtensions(bool allowCustomExtensions)
		{
			try
			{
				// Only the extension list is cleared here. Branding entries and assembly paths
				// from earlier calls remain.
				Extensions.Clear();

				foreach (string Library in Directory.GetFiles(HostUtilities.GetAppDirectory(), "*.dll"))
				{
					if (ShouldSkipLibrary(Library, allowCustomExtensions))
						continue;

					LoadLibrariesFrom(Library);
				}

				// Snapshot that tells whether a pruning pass removed any type.
				List<ExtensionType> extensions = new List<ExtensionType>(Extensions);

				// Repeats until a pass removes no type. Each pass runs RemoveUnsupportedMembers
				// again over the list that remains after the previous removals.
				while (true)
				{
					for (int i = 0; i < Extensions.Count; i++)
						Extensions[i].RemoveUnsupportedMembers();

					// Iterates over the snapshot, so removing from Extensions inside the loop does
					// not skip any entry.
					for (int i = 0; i < extensions.Count; i++)
					{
						ExtensionType type = extensions[i];

						if (type.Methods.Count == 0 &&
							type.Fields.Count == 0 &&
							type.Properties.Count == 0)
							Extensions.Remove(type);
					}

					if (extensions.Count == Extensions.Count)
						break;

					extensions = new List<ExtensionType>(Extensions);
				}

				// Declarations are built only after pruning has ended, so they reflect the final
				// set of members.
				for (int i = 0; i < Extensions.Count; i++)
				{
					Extensions[i].BuildTypeDeclaration();

					string assembly = Extensions[i].ReflectedType.Assembly.Location;

					if (!LoadedAssemblyPaths.Contains(assembly))
						LoadedAssemblyPaths.Add(assembly);
				}

				// The default sort relies on ExtensionType's own ordering.
				Extensions.Sort();

				// Documentation is loaded last because name normalization and generated documents
				// read the final extension list.
				for (int i = 0; i < LoadedAssemblyPaths.Count; i++)
					DocComments.LoadDocumentation(LoadedAssemblyPaths[i]);
			}
			catch (Exception ex)
			{
				HostUtilities.LogException(ex);
			}
			finally
			{
				LoadingComplete = true;
			}
		}

		/// <summary>
		/// Returns true when the file should be skipped. Names that contain either of two fixed
		/// substrings are always skipped. Without custom extensions, only the two listed DLLs and
		/// assemblies marked with AllowBasicAccessAttribute are kept. With custom extensions, every
		/// DLL is kept except those whose file name starts with a fixed prefix, ignoring case.
		/// </summary>
		internal static bool ShouldSkipLibrary(string Filename, bool allowCustomExtensions)
		{
			if (Filename.ToLower().Contains("elrora") ||
				Filename.ToLower().Contains("directx"))
				return true;

			if (allowCustomExtensions == false)
			{
				string[] basicLibraries = new string[] {
					"KPL.Core.Libraries.dll",
					"KPL.Game3D.dll" };

				for (int i = 0; i < basicLibraries.Length; i++)
				{
					if (string.Compare(Path.GetFileName(Filename), basicLibraries[i], true) == 0)
						return false;
				}

				return !IsBasicAccessAssembly(Filename);
			}
			else
			{
				// A name shorter than the prefix cannot start with it, and Substring would throw
				// on it.
				if (Path.GetFileName(Filename).Length < "ActiPro".Length)
					return false;

				string sub = Path.GetFileName(Filename).Substring(0, "ActiPro".Length);

				if (string.Compare(sub, "ActiPro", true) == 0)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Loads the assembly in order to read its attributes. Any load failure counts as not
		/// basic-access, and only failures other than a bad image format are logged. Branding
		/// attributes are collected as a side effect.
		/// </summary>
		internal static bool IsBasicAccessAssembly(string Filename)
		{
			try
			{
				Assembly asm = null;
				try
				{
					asm = Assembly.LoadFrom(Filename);
				}
				catch (BadImageFormatException)
				{
					return false;
				}
				catch (Exception exc)
				{
					HostUtilities.LogException(exc);
					return false;
				}

				if (asm == null)
					return false;

				LoadBrandingInformation(asm);

				object[] result = asm.GetCustomAttributes(typeof(AllowBasicAccessAttribute), false);

				return result != null && result.Length > 0;
			}
			catch (Exception exc)
			{
				HostUtilities.LogException(exc);
			}

			return false;
		}

		/// <summary>
		/// Collects members only from types whose namespace and name both equal the argument. The
		/// result lists fields and properties before methods, each group sorted by name ignoring
		/// case.
		/// </summary>
		public static List<MemberInfo> GetNamespaceMembers(string Namespace)
		{
			List<MemberInfo> members = new List<MemberInfo>();

			for (int i = 0; i < Extensions.Count; i++)
			{
				ExtensionType type = Extensions[i];

				if (string.Compare(type.Namespace, Namespace, true) == 0 &&
					string.Compare(type.Name, Namespace, true) == 0)
					type.CollectMembers(members);
			}

			members.Sort(new MemberInfoComparer());

			return members;
		}

		/// <summary>
		/// Returns the first static type with that name, ignoring case. The namespace is not
		/// compared.
		/// </summary>
		public static ExtensionType GetNamespaceLibrary(string namespaceName)
		{
			for (int i = 0; i < Extensions.Count; ++i)
			{
				ExtensionType type = Extensions[i];

				if (type.IsStaticClass && string.Compare(namespaceName, type.Name, true) == 0)
					return type;
			}

			return null;
		}

		public static List<ExtensionType> GetStaticLibraries()
		{
			List<ExtensionType> libraries = new List<ExtensionType>();

			for (int i = 0; i < Extensions.Count; i++)
			{
				ExtensionType type = Extensions[i];

				if (type.IsStaticClass)
					libraries.Add(type);
			}

			libraries.Sort(new ExtensionTypeNameComparer());

			return libraries;
		}

		/// <summary>
		/// When includeStaticLibraries is false, static-class types are left out. The result is
		/// sorted by name.
		/// </summary>
		public static List<ExtensionType> GetNamespaceTypes(string Namespace, bool includeStaticLibraries)
		{
			List<ExtensionType> types = new List<ExtensionType>();

			for (int i = 0; i < Extensions.Count; i++)
			{
				if (Extensions[i].IsStaticClass && !includeStaticLibraries)
					continue;

				if (string.Compare(Extensions[i].Namespace, Namespace, true) == 0)
					types.Add(Extensions[i]);
			}

			types.Sort(new ExtensionTypeNameComparer());

			return types;
		}

		public static List<string> GetNamespaces()
		{
			List<string> colNames = new List<string>();

			for (int i = 0; i < Extensions.Count; i++)
			{
				string namespaceName = Extensions[i].Namespace;
				if (!colNames.Contains(namespaceName))
					colNames.Add(namespaceName);
			}

			colNames.Sort();

			return colNames;
		}

		public static ExtensionType GetType(Type type)
		{
			for (int i = 0; i < Extensions.Count; i++)
			{
				if (Extensions[i].ReflectedType.Equals(type))
					return Extensions[i];
			}

			return null;
		}

		/// <summary>
		/// A name with no dot matches the short name only. A dotted name is tried first against the
		/// extension's full name and then against the reflected type's full name, so either form
		/// finds the type.
		/// </summary>
		public static ExtensionType GetType(string TypeName)
		{
			if (TypeName.IndexOf('.') == -1)
			{
				for (int i = 0; i < Extensions.Count; i++)
				{
					if (string.Compare(Extensions[i].Name, TypeName, true) == 0)
						return Extensions[i];
				}
				return null;
			}

			for (int i = 0; i < Extensions.Count; i++)
			{
				if (string.Compare(Extensions[i].FullName, TypeName, true) == 0)
					return Extensions[i];
			}

			for (int i = 0; i < Extensions.Count; i++)
			{
				if (string.Compare(Extensions[i].ReflectedType.FullName, TypeName, true) == 0)
					return Extensions[i];
			}

			return null;
		}

		/// <summary>
		/// Adds only public, visible classes that sit in a single-part namespace, carry
		/// ExtensionAttribute and expose at least one field, property or method. A load
		/// notification follows each one.
		/// </summary>
		internal static void LoadLibrariesFrom(string filename)
		{
			// Any exception after the assembly loads ends processing of this file. Types already
			// added remain, and the failure is logged and reported. A BadImageFormatException is
			// ignored silently.
			try
			{
				Assembly DefinedAssembly = null;
				try
				{
					DefinedAssembly = Assembly.LoadFrom(filename);
				}
				catch (BadImageFormatException)
				{
					return;
				}
				catch (Exception exc)
				{
					HostUtilities.LogException(exc);
					return;
				}

				if (DefinedAssembly == null)
					return;

				LoadBrandingInformation(DefinedAssembly);

				Type[] types = DefinedAssembly.GetExportedTypes();

				foreach (Type t in types)
				{
					if (t.IsClass == false)
						continue;

					if (t.IsVisible == false)
						continue;

					if (t.Namespace.IndexOf('.') != -1)
						continue;

					if (t.IsDefined(typeof(ExtensionAttribute), false) == false)
						continue;

					ExtensionType e = new ExtensionType(t);

					if (e.Methods.Count == 0 && e.Fields.Count == 0 && e.Properties.Count == 0)
						continue;

					Extensions.Add(e);

					if (LoadNotifications != null)
						LoadNotifications(filename, e);
				}
			}
			catch (BadImageFormatException)
			{
			}
			catch (Exception ex)
			{
				HostUtilities.LogException(ex);

				if (LoadFailureNotifications != null)
					LoadFailureNotifications(filename, ex);
			}
		}

		/// <summary>
		/// Appends every BrandingInformation attribute on the assembly. It does not check for
		/// entries that are already in the list.
		/// </summary>
		internal static void LoadBrandingInformation(Assembly asm)
		{
			try
			{
				object[] attributes = asm.GetCustomAttributes(typeof(BrandingInformation), false);

				foreach (BrandingInformation brand in attributes)
					BrandingList.Add(brand);
			}
			catch (Exception exc)
			{
				HostUtilities.LogException(exc);
			}
		}
	}
}

internal class ExtensionTypeNameComparer : IComparer<ExtensionType>
{
	/// <summary>
	/// Uses a culture-sensitive, case-sensitive comparison, unlike the other comparers in this
	/// file, which ignore case.
	/// </summary>
	public int Compare(ExtensionType x, ExtensionType y)
	{
		return x.Name.CompareTo(y.Name);
	}
}

internal class MemberInfoComparer : IComparer<MemberInfo>
{
	public int Compare(MemberInfo x, MemberInfo y)
	{
		// The same reference compares as 0. Fields and properties come before every other kind of
		// member, and within a group members are ordered by name ignoring case.
		if (x == y)
			return 0;

		if (IsFieldOrPropertyMember(x) && !IsFieldOrPropertyMember(y))
			return -1;

		if (!IsFieldOrPropertyMember(x) && IsFieldOrPropertyMember(y))
			return 1;

		return string.Compare(x.Name, y.Name, true);
	}

	internal static bool IsFieldOrPropertyMember(MemberInfo info)
	{
		return
			info is FieldInfo ||
			info is PropertyInfo;
	}
}

internal class FieldInfoComparer : IComparer<FieldInfo>
{
	public int Compare(FieldInfo x, FieldInfo y)
	{
		return string.Compare(x.Name, y.Name, true);
	}
}

internal class PropertyInfoComparer : IComparer<PropertyInfo>
{
	public int Compare(PropertyInfo x, PropertyInfo y)
	{
		return string.Compare(x.Name, y.Name, true);
	}
}

internal class MethodInfoComparer : IComparer<MethodInfo>
{
	public int Compare(MethodInfo x, MethodInfo y)
	{
		return string.Compare(x.Name, y.Name, true);
	}
}

internal class ConstructorInfoComparer : IComparer<ConstructorInfo>
{
	/// <summary>
	/// Orders constructors by parameter count only, so different constructors with the same count
	/// compare as 0.
	/// </summary>
	public int Compare(ConstructorInfo x, ConstructorInfo y)
	{
		if (x == y)
			return 0;

		int xValue = x.GetParameters().Length;
		int yValue = y.GetParameters().Length;

		return xValue.CompareTo(yValue);
	}
}
