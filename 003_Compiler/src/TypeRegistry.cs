using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Reflection;
using System.CodeDom;
using KPL.Extensibility.Libraries;
using KPL.Compiler.CodeDom;

/// <summary>
/// Maps type names to reflected types and records which types and assemblies the compiled program
/// uses.
/// </summary>
internal class TypeRegistry : ISerializable
{
	internal List<Assembly> assemblies;
	internal List<Type> types;
	internal Dictionary<string, Type> typeLookup;

	public TypeRegistry()
	{
		assemblies = new List<Assembly>();
		types = new List<Type>();
		typeLookup = new Dictionary<string, Type>();

		// Library extensions are registered first, so the built-in names below replace any
		// extension registered under the same key.
		for (int i = 0; i < LibraryManager.Extensions.Count; i++)
		{
			ExtensionType ext;
			ext = LibraryManager.Extensions[i];
			RegisterType(ext.ReflectedType, ext.FullName, ext.Name);
		}

		RegisterType(typeof(object), DomTypeResolver.objectType.BaseType);
		RegisterType(typeof(void), DomTypeResolver.voidType.BaseType);
		RegisterType(typeof(int), DomTypeResolver.intType.BaseType);
		RegisterType(typeof(bool), DomTypeResolver.boolType.BaseType);
		RegisterType(typeof(string), DomTypeResolver.stringType.BaseType);
		// The language's decimal type is backed by double.
		RegisterType(typeof(double), DomTypeResolver.decimalType.BaseType);
	}

	#region Properties

	/// <summary>
	/// Gets the referenced assemblies.
	/// </summary>
	public List<Assembly> Assemblies
	{
		get { return assemblies; }
	}

	/// <summary>
	/// Gets the referenced library types.
	/// </summary>
	public List<ExtensionType> ReferencedLibraryTypes
	{
		// The list is rebuilt on every read. Types that are not library extensions are skipped,
		// and duplicates are removed.
		get
		{
			List<ExtensionType> extTypes = new List<ExtensionType>();
			for (int i = 0; i < types.Count; i++)
			{
				ExtensionType extType = LibraryManager.GetType(types[i]);
				if (extType != null && !extTypes.Contains(extType))
					extTypes.Add(extType);
			}
			return extTypes;
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Defines a type and its shortcut names.
	/// </summary>
	public void RegisterType(Type DefineAs)
	{
		RegisterType(DefineAs, DefineAs.Name);
		RegisterType(DefineAs, DefineAs.FullName);
	}

	/// <summary>
	/// Defines a type and its shortcut names.
	/// </summary>
	public void RegisterType(Type DefineAs, params string[] Shortcuts)
	{
		// The full name is always registered, and later registrations overwrite earlier ones with
		// the same key.
		typeLookup[DefineAs.FullName] = DefineAs;
		for (int i = 0; i < Shortcuts.Length; i++)
		{
			typeLookup[Shortcuts[i]] = DefineAs;
		}
	}

	/// <summary>
	/// Gets the type of the specified type name.
	/// </summary>
	public Type ResolveType(string TypeName)
	{
		return ResolveType(TypeName, true);
	}

	/// <summary>
	/// Gets the type of the specified type name.
	/// </summary>
	public Type ResolveType(string TypeName, bool useBuilder)
	{
		Type returnType;
		int typeIndex;
		// Everything from the first bracket onward is dropped, so "int[,]" resolves to a
		// one-dimensional int array.
		typeIndex = TypeName.IndexOf("[");
		if (typeIndex != -1)
			TypeName = TypeName.Substring(0, typeIndex);

		if (!typeLookup.ContainsKey(TypeName))
			throw new Exception(StringResources.GetString("Compiler", "TypeNotDefined", "Type {0} is not defined", new object[] { TypeName }));
		returnType = typeLookup[TypeName];

		// Emitted types are swapped for their builder unless useBuilder is false.
		if (useBuilder && returnType is EmittedType)
			returnType = ((EmittedType)returnType).GetBuilder();

		if (typeIndex != -1)
			returnType = returnType.MakeArrayType();

		// Each resolved type is tracked, which also records its assembly as a reference.
		TrackType(returnType);

		return returnType;
	}

	/// <summary>
	/// Gets the type of the specified type name.
	/// </summary>
	public Type ResolveType(CodeTypeReference TypeName)
	{
		return ResolveType(TypeName, true);
	}

	/// <summary>
	/// Gets the type of the specified type name.
	/// </summary>
	public Type ResolveType(CodeTypeReference TypeName, bool useBuilder)
	{
		Type returnType;
		// Any array type resolves to System.Array, without the element type or a builder swap, and
		// is not tracked.
		if (TypeName.ArrayRank != 0)
			return typeof(Array);

		if (!typeLookup.ContainsKey(TypeName.BaseType))
			throw new Exception(StringResources.GetString("Compiler", "TypeNotDefined", "Type {0} is not defined", new object[] { TypeName.BaseType }));
		returnType = typeLookup[TypeName.BaseType];

		if (useBuilder && returnType is EmittedType)
			returnType = ((EmittedType)returnType).GetBuilder();

		TrackType(returnType);

		return returnType;
	}

	/// <summary>
	/// Adds a type that should be resolved at runtime.
	/// </summary>
	public void TrackType(Type ReferencedType)
	{
		if (!types.Contains(ReferencedType))
			types.Add(ReferencedType);

		TrackAssembly(ReferencedType.Assembly);
	}

	/// <summary>
	/// Adds an assembly as a reference to the build state.
	/// </summary>
	/// <param name="ReferencedAssembly"></param>
	public void TrackAssembly(Assembly ReferencedAssembly)
	{
		// Assemblies are matched by simple name, ignoring case, so two assemblies with the same
		// name but different versions are recorded only once.
		string fileName = ReferencedAssembly.GetName().Name;
		// if this assembly has already been added...
		for (int i = 0; i < assemblies.Count; i++)
		{
			if (String.Compare(fileName, assemblies[i].GetName().Name, true) == 0)
				return;
		}

		if (!assemblies.Contains(ReferencedAssembly))
			assemblies.Add(ReferencedAssembly);
	}

	public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	{
	}

	#endregion
}
