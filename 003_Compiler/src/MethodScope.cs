using System;
using System.Collections.Generic;
using System.Reflection.Emit;

/// <summary>
/// Declares a local of the given type in the method being emitted.
/// </summary>
internal delegate LocalBuilder LocalDeclarer(Type localType);

/// <summary>
/// Defines a label in the method being emitted.
/// </summary>
internal delegate Label LabelFactory();

/// <summary>
/// The named arguments and locals of one method body, and a pool of unnamed temporary locals
/// that expressions borrow and give back.
/// </summary>
internal class MethodScope
{
	internal LocalDeclarer declareLocal;
	internal LabelFactory defineLabel;
	internal bool isStatic;
	internal Dictionary<string, LocalSlot> variables;
	internal List<LocalBuilder> freeLocals;

	public MethodScope(LocalDeclarer DeclareLocal, LabelFactory DefineLabel, bool IsStatic)
	{
		declareLocal = DeclareLocal;
		defineLabel = DefineLabel;
		isStatic = IsStatic;
		// Names of the language are matched without regard to case.
		variables = new Dictionary<string, LocalSlot>(StringComparer.OrdinalIgnoreCase);
		freeLocals = new List<LocalBuilder>();
	}

	/// <summary>
	/// Finds an argument or local by name; an unknown name throws.
	/// </summary>
	public LocalSlot FindVariable(string Name)
	{
		LocalSlot slot;
		if (!variables.TryGetValue(Name, out slot))
			throw new Exception(StringResources.GetString("Compiler", "VariableNotFound", "Variable {0} is not defined", new object[] { Name }));
		return slot;
	}

	/// <summary>
	/// Declares an argument; Index is the argument's position on the IL argument list.
	/// </summary>
	public ArgumentSymbol DeclareArgument(string Name, int Index, Type ArgumentType)
	{
		ArgumentSymbol argument = new ArgumentSymbol(Name, Index);
		argument.Type = ArgumentType;
		variables[Name] = argument;
		return argument;
	}

	/// <summary>
	/// Declares a named local over a LocalBuilder; a later declaration of the same name hides the
	/// earlier one.
	/// </summary>
	public InitializedLocalSlot DeclareLocal(string Name, LocalBuilder Local)
	{
		InitializedLocalSlot local = new InitializedLocalSlot(Name, Local.LocalIndex);
		local.Type = Local.LocalType;
		variables[Name] = local;
		return local;
	}

	/// <summary>
	/// Borrows a temporary local of the given type, reusing a released one when there is one.
	/// </summary>
	public LocalBuilder AcquireLocal(Type LocalType)
	{
		for (int i = 0; i < freeLocals.Count; i++)
		{
			if (freeLocals[i].LocalType == LocalType)
			{
				LocalBuilder local = freeLocals[i];
				freeLocals.RemoveAt(i);
				return local;
			}
		}
		return declareLocal(LocalType);
	}

	/// <summary>
	/// Gives a temporary local back to the pool.
	/// </summary>
	public void ReleaseLocal(LocalBuilder Local)
	{
		if (!freeLocals.Contains(Local))
			freeLocals.Add(Local);
	}
}
