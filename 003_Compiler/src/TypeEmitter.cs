/*
 * Builds one runtime type in a `ModuleBuilder` from a CodeDom type declaration. The constructor
 * defines the `TypeBuilder` and registers it with the `TypeRegistry`. `DefineMembers` then creates
 * fields, properties, constructors and methods, and `AddInterfaces` attaches the resolved
 * interfaces. `EmitBodies` writes the IL, and `GetBuiltType` creates the finished type. The shared
 * `il` is the default constructor's generator; `DeclareLocal`, `DefineLabel` and
 * `EmitFieldInitializer` write through it, so they depend on `EmitBodies` having set it first.
 * `CompareTo` sorts interfaces ahead of classes.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections.Generic;
using System.Text;
using System.CodeDom;
using System.Diagnostics.SymbolStore;
using KPL.Compiler.CodeDom;
using KPL.Compiler.Parsing;

class TypeEmitter : IComparable<TypeEmitter> {
	internal ModuleBuilder module;
	internal TypeRegistry resolver;
	internal CodeTypeDeclaration typeDefinition;
	internal ConstructorBuilder constructorBuilder;
	internal ISymbolDocumentWriter documentWriter;
	internal EmittedType emittedType;
	internal List<MethodEmitter2> methods;
	internal List<FieldBuilder> fieldBuilders;
	internal List<PropertyEmitter> properties;
	internal List<MethodEmitter> constructors;
	/// <summary>
	/// Set only when one of the declared methods is the entry point.
	/// </summary>
	internal FieldBuilder globalField=null;
	internal List<CodeMemberField> fieldDefinitions;
	/// <summary>
	/// The ILGenerator of the default constructor, assigned in `EmitBodies` and null before that
	/// call and for interfaces.
	/// </summary>
	internal ILGenerator il;
	internal MethodScope localManager;
	internal ILEmitter expressionEmitter;
	internal MethodInfo entryPoint;

	public TypeEmitter(ModuleBuilder Module, TypeRegistry Resolver, CodeTypeDeclaration TypeDefinition) {
		resolver=Resolver;
		typeDefinition=TypeDefinition;
		module=Module;
		methods=new List<MethodEmitter2>();
		fieldBuilders=new List<FieldBuilder>();
		properties=new List<PropertyEmitter>();
		constructors=new List<MethodEmitter>();
		fieldDefinitions=new List<CodeMemberField>();
		// The scope's local and label callbacks go through `il`, so they work only once
		// `EmitBodies` has set it.
		localManager=new MethodScope(new LocalDeclarer(DeclareLocal),new LabelFactory(DefineLabel),false);
		entryPoint=null;
		bool isInterface=TypeDefinition.IsInterface;

		Type baseType=typeof(object);

		TypeAttributes typeflags=TypeAttributes.Public;

		// `ClassSemanticsMask` has the same bit as `TypeAttributes.Interface`, so interfaces are
		// defined as public abstract interfaces with no base type.
		if ( isInterface ) {
			typeflags=TypeAttributes.Public | TypeAttributes.ClassSemanticsMask | TypeAttributes.Abstract;
			baseType=null;
		}

		string name=TypeDefinition.Name;
		if ( TypeDefinition is DomTypeBuilder ) {
			name=((DomTypeBuilder)(TypeDefinition)).FullName;
		}

		TypeBuilder typeBuilder=module.DefineType(name,
			typeflags,
			baseType);
		emittedType=new EmittedType(this,typeBuilder);

		// The type is registered as soon as its builder exists, before any member of it is
		// defined.
		resolver.RegisterType(emittedType);
	}

	#region Properties
	[System.Runtime.CompilerServices.SpecialName]
	public MethodInfo Main {
		get {
			return entryPoint;
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	public FieldInfo GlobalField {
		get {
			return globalField;
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	public ModuleBuilder Module {
		get {
			return module;
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	public Type Type {
		get {
			// A DomTypeBuilder is looked up by its full name; any other
			// CodeTypeDeclaration by its plain name, as in the constructor.
			return module.GetType(typeDefinition is DomTypeBuilder ? ((DomTypeBuilder)(typeDefinition)).FullName : typeDefinition.Name);
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	public TypeRegistry Resolver {
		get {
			return resolver;
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	public ISymbolDocumentWriter SymbolDocument {
		get {
			return documentWriter;
		}
	}
	public void SetDocumentWriter(ISymbolDocumentWriter writer) {
		documentWriter=writer;
	}
	[System.Runtime.CompilerServices.SpecialName]
	public ConstructorBuilder ConstructorBuilder {
		get {
			return constructorBuilder;
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal TypeBuilder TypeBuilder {
		get {
			return emittedType.GetBuilder();
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal List<MethodEmitter2> Methods {
		get {
			return methods;
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal List<FieldBuilder> Fields {
		get {
			return fieldBuilders;
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal List<CodeMemberField> FieldDefinitions {
		get {
			return fieldDefinitions;
		}
	}
	#endregion
	#region Built Methods and Type


	public MethodInfo[] GetMethodInfos() {
		MethodInfo[] retVal=new MethodInfo[methods.Count];
		for ( int i=0;i<methods.Count;i++ ) {
			retVal[i]=methods[i].Method;
		}
		return retVal;
	}
	/// <summary>
	/// Call this only after `EmitBodies` has written all the IL for the type.
	/// </summary>
	public Type GetBuiltType() {
		return emittedType.CreateType();
	}
	#endregion
	#region Member Definition
	/// <summary>
	/// `CodeConstructor` derives from `CodeMemberMethod`, so it has to be tested before the method
	/// branch; otherwise constructors would be emitted as ordinary methods.
	/// </summary>
	internal void DefineMembers() {
		for ( int i=0;i<typeDefinition.Members.Count;i++ ) {
			if ( typeDefinition.Members[i] is CodeMemberField ) {
				fieldBuilders.Add(DefineField((CodeMemberField)(typeDefinition.Members[i])));
			} else if ( typeDefinition.Members[i] is CodeMemberProperty ) {
				properties.Add(new PropertyEmitter(this,((CodeMemberProperty)(typeDefinition.Members[i]))));
			} else if ( typeDefinition.Members[i] is CodeConstructor ) {
				constructors.Add(new MethodEmitter(this,((CodeConstructor)(typeDefinition.Members[i]))));
			} else if ( typeDefinition.Members[i] is CodeMemberMethod ) {
				MethodEmitter2 m=new MethodEmitter2(this,((CodeMemberMethod)(typeDefinition.Members[i])));
				if ( typeDefinition.Members[i] is DomMethodBuilder ) {
					// A failed `SetUserEntryPoint` on a runtime without support is ignored, and
					// the method is still recorded as `Main`.
					if ( ((DomMethodBuilder)(typeDefinition.Members[i])).IsEntryPointMethod ) {
						try {
							module.SetUserEntryPoint(m.Method);
						} catch ( NotImplementedException ) {
							// Mono records no user entry point for the debugger.
						}
						entryPoint=m.Method;
					}
				}
				methods.Add(m);
			}
		}
		// A type with an entry point gets a public static field named "Global" whose type is the
		// type itself.
		if ( entryPoint!=null ) {
			globalField=emittedType.DefineField("Global",Type,FieldAttributes.Public | FieldAttributes.Static);
			fieldBuilders.Add(globalField);
		}
		// Non-interface types always end up with a parameterless constructor, either a declared
		// one or one generated here, and it becomes the type's default constructor.
		if ( emittedType.IsInterface==false ) {
			// Generate a constructor
			constructorBuilder=EnsureConstructor();
			emittedType.SetDefaultConstructor(constructorBuilder);
		}
	}
	/// <summary>
	/// Only base types that resolve to interfaces are attached; any class listed among the base
	/// types is skipped, so the base stays `object`.
	/// </summary>
	internal void AddInterfaces() {
		for ( int i=0;i<typeDefinition.BaseTypes.Count;i++ ) {
			CodeTypeReference reference=typeDefinition.BaseTypes[i];
			Type baseClass=resolver.ResolveType(reference);
			if ( baseClass.IsInterface ) {
				emittedType.GetBuilder().AddInterfaceImplementation(baseClass);
			}
		}
	}

	#endregion
	#region Body Emission
	/// <summary>
	/// The default constructor's scope is opened here and closed at the end, after every property,
	/// method and constructor body has been emitted. Interfaces return before the scope is closed,
	/// because none was opened for them.
	/// </summary>
	internal void EmitBodies() {
		if ( !typeDefinition.IsInterface ) {			
			il=constructorBuilder.GetILGenerator();
			il.BeginScope();

			expressionEmitter=new ILEmitter(il,resolver,localManager,documentWriter,new LocalDeclarer(DeclareLocal),new LabelFactory(DefineLabel));				
		}
		for ( int i=0;i<properties.Count;i++ ) {
			properties[i].Finish();
		}
		for ( int i=0;i<methods.Count;i++ ) {
			methods[i].EmitBody();
		}
		for ( int i=0;i<constructors.Count;i++ ) {
			constructors[i].EmitBody();
		}
		if ( this.Type.IsInterface ) {
			return ;
		}
		if ( typeDefinition is IHasRange && documentWriter!=null ) {
			SourceRange thisrange=((IHasRange)(typeDefinition)).Range;
			il.MarkSequencePoint(documentWriter,thisrange.StartLine+1,thisrange.StartColumn+1,thisrange.EndLine+1,thisrange.EndColumn+1);
		}
		il.EndScope();
	}
	#endregion
	#region Default Constructor
	/// <summary>
	/// Returns the first constructor that takes no parameters. If there is none, an empty
	/// declaration is added to `constructors`, so `EmitBodies` also emits its body.
	/// </summary>
	internal ConstructorBuilder EnsureConstructor() {
		int i;
		MethodEmitter constructor;
		for ( i=0;i<constructors.Count;i++ ) {
			constructor=constructors[i];
			if ( constructor.ParameterTypes.Length==0 ) {
				return constructor.Builder;
			}
		}
		CodeConstructor declaration=new CodeConstructor();
		MethodEmitter emitter=new MethodEmitter(this,declaration);
		constructors.Add(emitter);
		return emitter.Builder;
	}
	#endregion
	#region Methods
	/// <summary>
	/// Matches on the property name among `DomPropertyBuilder` members only, and gives null when
	/// none matches; the getter it returns can itself be null.
	/// </summary>
	internal CodeMemberMethod GetMethodForProperty(PropertyBuilder pb) {
		for ( int i=0;i<typeDefinition.Members.Count;i++ ) {
			CodeTypeMember member=typeDefinition.Members[i];
			if ( member is DomPropertyBuilder &&  member.Name==pb.Name ) {
				return ((DomPropertyBuilder)(member)).GetMethod;
			}
		}
		return null;
	}
	internal CodeMemberMethod FindSetter(PropertyBuilder pb) {
		for ( int i=0;i<typeDefinition.Members.Count;i++ ) {
			CodeTypeMember member=typeDefinition.Members[i];
			if ( member is DomPropertyBuilder && member.Name==pb.Name ) {
				return ((DomPropertyBuilder)(member)).SetMethod;
			}
		}
		return null;
	}
	internal ConstructorBuilder DefineConstructor(CodeConstructor member, Type[] paramTypes) {

		// Generate a constructor
		return emittedType.DefineConstructor(paramTypes);
	}
	internal MethodBuilder DefineMethod(CodeMemberMethod member) {
		// Family combined with FamANDAssem sets the same bits as `MethodAttributes.Public`, and
		// `VtableLayoutMask` equals `NewSlot`.
		MethodAttributes att=MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.HideBySig;

		if ( this.typeDefinition.IsInterface ) {
			att=MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Virtual |
				MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask | MethodAttributes.Abstract;
		} else {
			// A method is virtual when it lists implementation types, unless it is a
			// `DomMethodBuilder`, whose own `IsVirtual` flag decides instead.
			bool isVirtual=member.ImplementationTypes.Count > 0;
			if ( member is DomMethodBuilder ) {
				isVirtual=((DomMethodBuilder)(member)).IsVirtual;
			}
			if ( isVirtual ) {
				att|=MethodAttributes.Virtual | MethodAttributes.VtableLayoutMask;
			}

			// Operators replace all earlier flags and become public static special-name methods,
			// never virtual.
			if ( member is DomOperatorBuilder ) {
				att=MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Static | MethodAttributes.HideBySig
					| MethodAttributes.SpecialName;
			}
		}

		if ( (att & MethodAttributes.Virtual )==MethodAttributes.Virtual ) {
			// Virtual accessors named `get_` or `set_` are also marked as special names.
			if ( member.Name.StartsWith("get_") || member.Name.StartsWith("set_") ) {
				att|=MethodAttributes.HideBySig | MethodAttributes.SpecialName;
			}
		}


		return emittedType.DefineMethod(member.Name,att);
	}
	/// <summary>
	/// An empty type list returns the default constructor. Otherwise the first constructor whose
	/// parameter types match exactly, position by position, is returned, and an exception is thrown
	/// when none matches.
	/// </summary>
	internal ConstructorInfo FindConstructor(Type[] types) {

		if ( types.Length==0 ) {
			// Default Constructor
			return emittedType.DefaultConstructor;
		}
		for ( int i=0;i<constructors.Count;i++ ) {
			MethodEmitter constructor = constructors[i];
			if ( constructor.ParameterTypes.Length==types.Length ) {
				bool foundmatch=true;
				for ( int j=0;j<types.Length;j++ ) {
					if ( !types[j].Equals(constructor.ParameterTypes[j]) ) {
						foundmatch=false;
						break;
					}
				}
				if ( foundmatch ) {
					return constructor.Builder;
				}
			}
		}
		throw new Exception(StringResources.GetString("Compiler","ConstructorNotFound","Constructor not found",new object[0]));

	}
	#endregion
	#region Locals
	/// <summary>
	/// Declares a new local...remember to return Stloc
	/// </summary>
	/// <param name="localType"></param>
	/// <returns></returns>
	internal LocalBuilder DeclareLocal(Type localType) {
		// The local is declared in the generator currently held in `il`.
		return ILEmitter.NameTemporary(il.DeclareLocal(localType));
	}
	internal Label DefineLabel() {
		return il.DefineLabel();
	}
	#endregion
	#region Properties
	internal PropertyBuilder DefineProperty(CodeMemberProperty member) {
		return emittedType.DefineProperty(member.Name, resolver.ResolveType(member.Type), PropertyAttributes.None);
	}
	#endregion
	#region Fields

	/// <summary>
	/// The declaration is also kept in `fieldDefinitions` for later initializer emission; every
	/// field is defined as a public instance field.
	/// </summary>
	internal FieldBuilder DefineField(CodeMemberField member) {
		fieldDefinitions.Add(member);
		return emittedType.DefineField(member.Name, resolver.ResolveType(member.Type), FieldAttributes.Public);
	}
	internal FieldBuilder FindField(string name) {
		for ( int i=0;i<fieldBuilders.Count;i++ ) {
			if ( fieldBuilders[i].Name==name ) {
				return fieldBuilders[i];
			}
		}
		// An unknown field name raises `IndexOutOfRangeException` rather than returning null.
		throw new IndexOutOfRangeException();
	}
	/// <summary>
	/// Writes into the default constructor's IL: it loads `this`, emits the initializer expression,
	/// then stores the result into the field. A sequence point is marked only when the field has a
	/// non-empty range.
	/// </summary>
	internal void EmitFieldInitializer(CodeMemberField field) {
		if ( field is IHasRange ) {
			SourceRange fRange=((IHasRange)(field)).Range;
			if ( !fRange.IsEmpty ) {
				il.MarkSequencePoint(documentWriter,fRange.StartLine+1,fRange.StartColumn+1,fRange.EndLine+1,fRange.EndColumn+1);
			}
		}
		FieldBuilder fb=FindField(field.Name);
		il.Emit(OpCodes.Ldarg_0);
		expressionEmitter.EmitExpression(field.InitExpression);
		il.Emit(OpCodes.Stfld,fb);
	}
	public override string ToString() {
		return Type.FullName;
	}
	#endregion

	#region IComparable<TypeEmitter> Members

	/// <summary>
	/// Interfaces sort before non-interfaces. Every other pair, including any pair where either
	/// type is null, compares equal, so this order decides nothing else.
	/// </summary>
	public int CompareTo(TypeEmitter other) {
		// Same type builder
		if ( this==other ) {
			return 0;
		}
		// Look for uninitialized type...not good
		if ( this.Type==null || other.Type==null ) {
			return 0;// this is an error...should never happen
		}
		// Make sure interfaces come first
		if ( this.Type.IsInterface && !other.Type.IsInterface ) {
			return -1;
		}
		if ( !this.Type.IsInterface && other.Type.IsInterface ) {
			return 1;
		}
		return 0;
	}
	#endregion
}
