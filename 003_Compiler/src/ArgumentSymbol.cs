/*
 * Emits IL that loads, stores and takes the address of a method argument. The slot index and type
 * come from the LocalSlot base. When the type is by-ref, the argument holds a pointer, so stores
 * go through indirect opcodes picked by the element type.
 */
using System;
using System.Reflection.Emit;
using KPL.Core.Libraries;
using KPL.Extensibility.Libraries;

class ArgumentSymbol : LocalSlot
{
    public ArgumentSymbol(string Name, int Index) : base(Name, Index)
    {

    }

  public override void EmitLoadAddress(System.Reflection.Emit.ILGenerator il)
    {
        // A by-ref parameter already holds the address, which is passed on as it is.
        if (slotType != null && slotType.IsByRef == true)
            EmitLoad(il);
        else
            il.Emit(System.Reflection.Emit.OpCodes.Ldarga, (short)slotIndex);

    }

  /// <summary>
  /// Indexes 1 to 3 use the one-byte short opcodes, and any other index uses the general Ldarg with
  /// a 16-bit operand.
  /// </summary>
  public override void EmitLoad(System.Reflection.Emit.ILGenerator il)
  {
      if (Index == 0)
          il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
      else if (slotIndex == 1)
          il.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
      else if (slotIndex == 2)
          il.Emit(System.Reflection.Emit.OpCodes.Ldarg_2);
      else if (slotIndex == 3)
          il.Emit(System.Reflection.Emit.OpCodes.Ldarg_3);
      else
          il.Emit(System.Reflection.Emit.OpCodes.Ldarg, (short)slotIndex);
  }

  public override void EmitStore(System.Reflection.Emit.ILGenerator il)
  {
      // For a by-ref parameter the address must already be on the stack beneath the value, because
      // Stind pops the value and then the address.
      if (slotType != null && slotType.IsByRef == true)
          EmitStoreIndirect(il);
      else
          il.Emit(System.Reflection.Emit.OpCodes.Starg, (short)slotIndex);
  }
  /// <summary>
  /// Replaces the address on the stack by the value stored there.
  /// </summary>
  internal void EmitLoadIndirect(ILGenerator il)
    {
      // slotType is not null-checked here, so it must be set. Only the exact by-ref int, bool and
      // double types get a typed opcode, and every other type uses Ldind_Ref.
      if (slotType.Equals(typeof(int).MakeByRefType()))
          il.Emit(OpCodes.Ldind_I4);
      else if (slotType.Equals(typeof(bool).MakeByRefType()))
          il.Emit(OpCodes.Ldind_U1);
      else if (slotType.Equals(typeof(double).MakeByRefType()))
          il.Emit(OpCodes.Ldind_R8);
      else
          il.Emit(OpCodes.Ldind_Ref);
    }
  /// <summary>
  /// A bool is written as a single byte with Stind_I1, matching the one-byte read done by Ldind_U1.
  /// </summary>
  internal void EmitStoreIndirect(ILGenerator il)
    {
      if (slotType.Equals(typeof(int).MakeByRefType()))
          il.Emit(OpCodes.Stind_I4);
      else if (slotType.Equals(typeof(bool).MakeByRefType()))
          il.Emit(OpCodes.Stind_I1);
      else if (slotType.Equals(typeof(double).MakeByRefType()))
          il.Emit(OpCodes.Stind_R8);
      else
          il.Emit(OpCodes.Stind_Ref);
    }
}
