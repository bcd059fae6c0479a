using System;
using System.Reflection;
using System.Reflection.Emit;

/// <summary>
/// Loads and stores a field or a property of a type, once the object (or nothing, for a static
/// member) is on the stack.
/// </summary>
internal class FieldAccessor
{
	internal FieldInfo field;
	internal MethodInfo getter;
	internal MethodInfo setter;

	internal FieldAccessor(FieldInfo Field, MethodInfo Getter, MethodInfo Setter)
	{
		field = Field;
		getter = Getter;
		setter = Setter;
	}

	/// <summary>
	/// Finds the field or property named Name (ignoring case) on a type of the program being
	/// emitted or on a library type.
	/// </summary>
	internal static FieldAccessor Create(Type type, string Name)
	{
		if (type is EmittedType)
		{
			TypeEmitter emitter = ((EmittedType)type).GetEmitter();
			for (int i = 0; i < emitter.Fields.Count; i++)
			{
				if (string.Compare(emitter.Fields[i].Name, Name, true) == 0)
					return new FieldAccessor(emitter.Fields[i], null, null);
			}
			for (int i = 0; i < emitter.properties.Count; i++)
			{
				PropertyEmitter property = emitter.properties[i];
				if (string.Compare(property.propertyBuilder.Name, Name, true) == 0)
				{
					return new FieldAccessor(null,
						property.getEmitter == null ? null : property.getEmitter.Method,
						property.setEmitter == null ? null : property.setEmitter.Method);
				}
			}
		}
		else
		{
			BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.IgnoreCase;
			FieldInfo fieldInfo = type.GetField(Name, flags);
			if (fieldInfo != null)
				return new FieldAccessor(fieldInfo, null, null);
			PropertyInfo propertyInfo = type.GetProperty(Name, flags);
			if (propertyInfo != null)
				return new FieldAccessor(null, propertyInfo.GetGetMethod(), propertyInfo.GetSetMethod());
		}
		throw new Exception(StringResources.GetString("Compiler", "FieldNotFound", "Could not find the field {0}", new object[] { Name }));
	}

	internal void EmitLoad(ILGenerator il)
	{
		// A constant (a library's Math.Degrees) has no storage to load from: its value is pushed.
		object value = field != null && field.IsLiteral ? field.GetRawConstantValue() : null;
		if (value is string)
			il.Emit(OpCodes.Ldstr, (string)value);
		else if (value is double)
			il.Emit(OpCodes.Ldc_R8, (double)value);
		else if (value != null)
			il.Emit(OpCodes.Ldc_I4, Convert.ToInt32(value));
		else if (field != null)
			il.Emit(field.IsStatic ? OpCodes.Ldsfld : OpCodes.Ldfld, field);
		else
			il.EmitCall(getter.IsStatic ? OpCodes.Call : OpCodes.Callvirt, getter, null);
	}

	/// <summary>
	/// Expects the object (for an instance member) and then the value on the stack.
	/// </summary>
	internal void EmitStore(ILGenerator il)
	{
		if (field != null)
			il.Emit(field.IsStatic ? OpCodes.Stsfld : OpCodes.Stfld, field);
		else
			il.EmitCall(setter.IsStatic ? OpCodes.Call : OpCodes.Callvirt, setter, null);
	}
}
