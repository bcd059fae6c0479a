using System;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;

/// <summary>
/// A type of the program being emitted, as the TypeRegistry holds it: it stands for its
/// TypeBuilder and leads back to the TypeEmitter that builds it, so members can be found before
/// the type is created.
/// </summary>
internal class EmittedType : TypeDelegator
{
	internal TypeEmitter emitter;
	internal TypeBuilder builder;
	internal ConstructorBuilder defaultConstructor;

	public EmittedType(TypeEmitter Emitter, TypeBuilder Builder) : base(Builder)
	{
		emitter = Emitter;
		builder = Builder;
	}

	public TypeBuilder GetBuilder()
	{
		return builder;
	}

	public TypeEmitter GetEmitter()
	{
		return emitter;
	}

	public ConstructorInfo DefaultConstructor
	{
		get
		{
			return defaultConstructor;
		}
	}

	public void SetDefaultConstructor(ConstructorBuilder Constructor)
	{
		defaultConstructor = Constructor;
	}

	public FieldBuilder DefineField(string Name, Type FieldType, FieldAttributes Attributes)
	{
		return builder.DefineField(Name, FieldType, Attributes);
	}

	public ConstructorBuilder DefineConstructor(Type[] ParameterTypes)
	{
		return builder.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig, CallingConventions.Standard, ParameterTypes);
	}

	/// <summary>
	/// The signature is given afterwards (MethodEmitter2 sets the parameters and return type).
	/// </summary>
	public MethodBuilder DefineMethod(string Name, MethodAttributes Attributes)
	{
		return builder.DefineMethod(Name, Attributes);
	}

	public PropertyBuilder DefineProperty(string Name, Type PropertyType, PropertyAttributes Attributes)
	{
		return builder.DefineProperty(Name, Attributes, PropertyType, null);
	}

	public Type CreateType()
	{
		return builder.CreateType();
	}

	/// <summary>
	/// A type that is still being built has no reflected constructors; the emitter's own are
	/// searched instead.
	/// </summary>
	protected override ConstructorInfo GetConstructorImpl(BindingFlags bindingAttr, Binder binder, CallingConventions callConvention, Type[] types, ParameterModifier[] modifiers)
	{
		return emitter.FindConstructor(types);
	}
}
