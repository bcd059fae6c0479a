using System;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using KPL.Core.Libraries;

/// <summary>
/// The runtime methods that emitted code calls.
/// </summary>
internal class ReflectionHelpers
{
	internal static readonly MethodInfo DebuggerIsAttachedGetter = typeof(Debugger).GetProperty("IsAttached").GetGetMethod();
	internal static readonly MethodInfo DebuggerBreak = typeof(Debugger).GetMethod("Break", Type.EmptyTypes);

	internal static readonly MethodInfo ArraySetValueMulti = typeof(Array).GetMethod("SetValue", new Type[] { typeof(object), typeof(int[]) });
	internal static readonly MethodInfo ArraySetValueSingle = typeof(Array).GetMethod("SetValue", new Type[] { typeof(object), typeof(int) });
	internal static readonly MethodInfo ArrayGetValueMulti = typeof(Array).GetMethod("GetValue", new Type[] { typeof(int[]) });
	internal static readonly MethodInfo ArrayGetValueSingle = typeof(Array).GetMethod("GetValue", new Type[] { typeof(int) });
	// Arrays of the language start at index 1.
	internal static readonly MethodInfo CreateArray = typeof(RuntimeHelper).GetMethod("CreateArray", new Type[] { typeof(Type), typeof(int[]) });
	internal static readonly MethodInfo GetTypeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle", new Type[] { typeof(RuntimeTypeHandle) });

	internal static readonly MethodInfo StringConcat = typeof(string).GetMethod("Concat", new Type[] { typeof(string), typeof(string) });
	internal static readonly MethodInfo StringCompareIgnoreCase = typeof(string).GetMethod("Compare", new Type[] { typeof(string), typeof(string), typeof(bool) });
	// The third argument is a StringComparison; emitted code passes 1 (CurrentCultureIgnoreCase).
	internal static readonly MethodInfo StringEqualsWithComparison = typeof(string).GetMethod("Equals", new Type[] { typeof(string), typeof(string), typeof(StringComparison) });

	/// <summary>
	/// Stands where the target object of an instance member would be loaded, for members reached
	/// through a library or a type name, which need no object.
	/// </summary>
	internal static void EmitNoOp(ILGenerator il, Type type)
	{
		il.Emit(OpCodes.Nop);
	}
}
