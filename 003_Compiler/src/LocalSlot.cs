/*
 * Describes a local variable slot by name, index and type, and emits the IL to load it, load its
 * address or store to it. InitializedLocalSlot adds a flag that becomes true once a store has been
 * emitted, which GetInitialized reports.
 */
using System;
using System.Reflection.Emit;

/// <summary>
/// A named local variable slot.
/// </summary>
internal abstract class LocalSlot
{
	protected string slotName;
	protected int slotIndex;
	/// <summary>
	/// Neither constructor sets this; it is assigned through the Type property.
	/// </summary>
	protected Type slotType;

	protected LocalSlot()
	{
	}

	public LocalSlot(string Name, int Index)
	{
		slotName = Name;
		slotIndex = Index;
	}

	public virtual string Name
	{
		get
		{
			return slotName;
		}
	}

	public virtual int Index
	{
		get
		{
			return slotIndex;
		}
	}

	public virtual Type Type
	{
		get
		{
			return slotType;
		}
		set
		{
			slotType = value;
		}
	}

	public abstract void EmitLoadAddress(ILGenerator il);

	public abstract void EmitLoad(ILGenerator il);

	public abstract void EmitStore(ILGenerator il);
}

/// <summary>
/// A local variable slot that tracks whether it has been stored to.
/// </summary>
internal class InitializedLocalSlot : LocalSlot
{
	protected bool isInitialized;

	protected InitializedLocalSlot()
	{
		isInitialized = false;
	}

	public InitializedLocalSlot(string Name, int Index) : base(Name, Index)
	{
		isInitialized = false;
	}

	public bool GetInitialized()
	{
		return isInitialized;
	}

	public void SetInitialized(bool value)
	{
		isInitialized = value;
	}

	public override void EmitLoadAddress(ILGenerator il)
	{
		// Always the long form, with the index as a 16-bit operand.
		il.Emit(OpCodes.Ldloca, (short)slotIndex);
	}

	public override void EmitLoad(ILGenerator il)
	{
		// Indices 0 to 3 use the short opcodes with no operand; for example index 2 emits Ldloc_2,
		// while index 7 emits Ldloc with 7 as operand.
		if (slotIndex == 0)
		{
			il.Emit(OpCodes.Ldloc_0);
			return;
		}
		if (slotIndex == 1)
		{
			il.Emit(OpCodes.Ldloc_1);
			return;
		}
		if (slotIndex == 2)
		{
			il.Emit(OpCodes.Ldloc_2);
			return;
		}
		if (slotIndex == 3)
		{
			il.Emit(OpCodes.Ldloc_3);
			return;
		}
		il.Emit(OpCodes.Ldloc, (short)slotIndex);
	}

	public override void EmitStore(ILGenerator il)
	{
		if (slotIndex == 0)
		{
			il.Emit(OpCodes.Stloc_0);
		}
		else if (slotIndex == 1)
		{
			il.Emit(OpCodes.Stloc_1);
		}
		else if (slotIndex == 2)
		{
			il.Emit(OpCodes.Stloc_2);
		}
		else if (slotIndex == 3)
		{
			il.Emit(OpCodes.Stloc_3);
		}
		else
		{
			il.Emit(OpCodes.Stloc, (short)slotIndex);
		}
		// Set after emitting any store form, so the flag reflects emitted stores, not runtime
		// execution.
		isInitialized = true;
	}
}
