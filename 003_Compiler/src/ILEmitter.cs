using System;
using System.Collections.Generic;
using System.Text;
using System.CodeDom;
using System.Reflection;
using System.Reflection.Emit;
using System.Diagnostics.SymbolStore;
using KPL.Compiler.CodeDom;
using KPL.Compiler.Parsing;

/// <summary>
/// Turns the code model of one method body into IL through a single ILGenerator, keeping a stack of
/// loop labels for break and continue.
/// </summary>
class ILEmitter
{
    internal TypeRegistry Resolver;
    internal ILGenerator Generator;
    internal Label ReturnTarget;
    internal MethodScope Locals;
    /// <summary>
    /// One entry per loop being emitted; the innermost loop is on top and is the target of break
    /// and continue.
    /// </summary>
    internal Stack<ForLoopLabels> Loops;
    /// <summary>
    /// Holds the method's result; a return with a value stores into it before jumping to
    /// ReturnTarget.
    /// </summary>
    internal LocalBuilder ReturnLocal;
    internal ISymbolDocumentWriter SymbolWriter;
    internal LabelFactory LabelFactory;
    internal LocalDeclarer LocalFactory;

    public ILEmitter(ILGenerator generator, TypeRegistry resolver, MethodScope locals, ISymbolDocumentWriter symbolWriter, LocalDeclarer defineLocal, LabelFactory defineLabel)
    {
        this.Generator = generator;
        this.Resolver = resolver;
        this.SymbolWriter = symbolWriter;
        this.LabelFactory = defineLabel;
        this.LocalFactory = defineLocal;
        this.Locals = locals;
        this.Loops = new Stack<ForLoopLabels>();
    }
    public LocalBuilder ReturnValueLocal
    {
        get
        {
            return this.ReturnLocal;
        }
        set
        {
            this.ReturnLocal = value;
        }
    }
    public Label ReturnLabel
    {
        get
        {
            return this.ReturnTarget;
        }
        set
        {
            this.ReturnTarget = value;
        }
    }
    public void EmitExpression(CodeExpression k)
    {
        this.EmitExpressionAccess(k, false);
    }
    /// <summary>
    /// Marks a sequence point for objects that carry a non-empty source range. A null object, one
    /// without a range, or an empty range returns without emitting anything.
    /// </summary>
    public void MarkSourceRange(CodeObject codeObject)
    {
        if (codeObject == null || !(codeObject is IHasRange))
        {
            return;
        }
        try
        {
            // Positions are converted from zero-based to one-based for MarkSequencePoint; a range
            // starting at line 0, column 4 is marked as line 1, column 5.
            SourceRange ef = ((IHasRange)(codeObject)).Range;
            if (ef.IsEmpty)
            {
                return;
            }
            // mark the location in the symbol sequence
            this.Generator.MarkSequencePoint(this.SymbolWriter, ef.StartLine + 1, ef.StartColumn + 1, ef.EndLine + 1, ef.EndColumn + 1);
        }
        catch (Exception ex)
        {
            // A failure to record debug information is logged and does not stop compilation; the
            // Nop below is still emitted.
            Utilities.LogException(ex);
        }
        // IL optimizer may remove sequence points if there's no other instruction following it
        // Buf for us the instruction doesn't matter, only the sequence point
        this.Generator.Emit(OpCodes.Nop);
    }
    /// <summary>
    /// Marks the statement's source position first so the debugger stops on it, then dispatches on
    /// the statement kind. Kinds not listed emit nothing beyond the sequence point.
    /// </summary>
    public void EmitStatement(CodeStatement codeStatement)
    {      
        // A call used as a statement has its range on the call.
        this.MarkSourceRange(codeStatement is CodeExpressionStatement ? ((CodeExpressionStatement)codeStatement).Expression : codeStatement);
        

        if (codeStatement is CodeVariableDeclarationStatement)
        {
            this.EmitVariableDeclaration((CodeVariableDeclarationStatement)codeStatement);
            return;
        }

        if (codeStatement is CodeExpressionStatement)
        {
            CodeExpression em = ((CodeExpressionStatement)(codeStatement)).Expression;
            this.EmitExpression(em);
            // A call used as a statement leaves its result on the stack. A non-void result is
            // popped below to keep the evaluation stack balanced; other expression statements
            // return as they are.
            if (!(em is DomMethodInvoke))
            {
                return;
            }
            if (((DomMethodInvoke)(em)).ExpressionType.IsVoid)
            {
                return;
            }
            this.Generator.Emit(OpCodes.Pop);
            return;
        }

        if (codeStatement is CodeAssignStatement)
        {
            this.EmitAssign((CodeAssignStatement)(codeStatement));
            return;
        }

        if (codeStatement is CodeMethodReturnStatement)
        {         
            this.EmitReturn((CodeMethodReturnStatement)(codeStatement));
            return;
        }

        if (codeStatement is CodeConditionStatement)
        {
            this.EmitCondition((CodeConditionStatement)(codeStatement));
            return;
        }

        if (codeStatement is CodeIterationStatement)
        {
            this.EmitIteration((CodeIterationStatement)(codeStatement));
            return;
        }
     
        if (codeStatement is CodeCommentStatement)
        {
            this.EmitCommentStatement((CodeCommentStatement)(codeStatement));
        }
    }

    /// <summary>
    /// Break, continue and DebugBreak arrive as comment statements. Other comments emit nothing.
    /// </summary>
    internal void EmitCommentStatement(CodeCommentStatement codeComment)
    {

        // jump to branch target
        if (codeComment is DomBreakStatement)
        {
            // Break jumps to the end label of the innermost loop. It must occur inside a loop,
            // because Peek on an empty stack throws InvalidOperationException.
            this.Generator.Emit(OpCodes.Br, this.Loops.Peek().EndLabel);
            return;
        }

        // jump to continue target
        if (codeComment is DomContinueStatement)
        {
            // Continue jumps to the innermost loop's 'next' label, which sits before the
            // increment, so the increment still runs.
            this.Generator.Emit(OpCodes.Br, this.Loops.Peek().IncrementLabel);
            return;
        }

        // this is a special hack for the 'DebugBreak' statement which is
        // span over a special code dom statement (CodeCommentStatement)
        if (codeComment.Comment != null && String.Compare(codeComment.Comment.Text, "DebugBreak", true) == 0)
        {
            this.EmitDebugBreak(codeComment);            
            return;
        }
    }

    /// <summary>
    /// Emits a runtime check of Debugger.IsAttached. The IsAttached result is compared with 1, and
    /// when that comparison is false the call to Debugger.Break is skipped.
    /// </summary>
    internal void EmitDebugBreak(CodeCommentStatement codeComment)
    {
        Label allow = this.Generator.DefineLabel();

        this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.DebuggerIsAttachedGetter, null);
        this.Generator.Emit(OpCodes.Ldc_I4, 1);
        this.Generator.Emit(OpCodes.Ceq);
        this.Generator.Emit(OpCodes.Brfalse, allow);

        this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.DebuggerBreak, null);        

        this.Generator.MarkLabel(allow);
    }

    /// <summary>
    /// Emits a loop as init, test at 'enter', body, 'next' plus increment, and a jump back to
    /// 'enter'. The 'exit' label follows the back jump. Push and Pop bracket the body so nested
    /// break and continue resolve to this loop.
    /// </summary>
    internal void EmitIteration(CodeIterationStatement codeIteration)
    {
        Label enter = this.Generator.DefineLabel();
        Label exit = this.Generator.DefineLabel();
        Label next = this.Generator.DefineLabel();

        // push the iterator label onto the stacK
        this.Loops.Push(new ForLoopLabels(enter, exit, next));
      
        // init the loop
        if (!(codeIteration.InitStatement is DomNullStatement))
        {
            // A DomNullStatement marks an absent init part, and then no init code is emitted.
            this.EmitStatement(codeIteration.InitStatement);
        }
        
        // mark the next iterator
        this.Generator.MarkLabel(enter);

        // emit the test statement        
        this.EmitExpression(codeIteration.TestExpression);
        // The test result is compared with 1, so only the value 1 counts as true; 0 or any other
        // value leaves the loop.
        this.Generator.Emit(OpCodes.Ldc_I4, 1);
        this.Generator.Emit(OpCodes.Ceq);
        this.Generator.Emit(OpCodes.Brfalse, exit);

        // emit loop body
        this.Generator.BeginScope();
        // The body gets its own debug scope so locals declared inside it are scoped to the loop in
        // the symbols.
        foreach (CodeStatement statement in codeIteration.Statements)
        {
            this.EmitStatement(statement);
        }

        // Emit the 'next' label for continue statement, then the increment; an absent one (a
        // DomNullStatement) gives only the sequence point of the loop's last line.
        this.Generator.MarkLabel(next);
        this.EmitStatement(codeIteration.IncrementStatement);

        // Jump to the statement for next iteration
        this.Generator.Emit(OpCodes.Br, enter);

        // The exit label is marked after the back jump so that a false test and break both land
        // past the loop.
        this.Generator.MarkLabel(exit);

        // pop the iterator labels
        this.Loops.Pop();
        this.Generator.EndScope();
    }

    /// <summary>
    /// Emits an if/else as a test that jumps to either branch. The true branch ends with a jump
    /// over the false branch. An empty FalseStatements collection yields an empty else part.
    /// </summary>
    internal void EmitCondition(CodeConditionStatement codeCondition)
    {
        // Emit the condition to determine whether it should go to the true or false statement
        LocalBuilder condition = this.Locals.AcquireLocal(typeof(bool));
        Label done = this.Generator.DefineLabel();
        Label trueStatement = this.Generator.DefineLabel();
        Label falseStatement = this.Generator.DefineLabel();

        // emit the conditional logic
        this.EmitExpression(codeCondition.Condition);
        // As with loops, the condition counts as true only when it equals 1.
        this.Generator.Emit(OpCodes.Ldc_I4, 1);
        this.Generator.Emit(OpCodes.Ceq);
        this.Generator.Emit(OpCodes.Brtrue, trueStatement);
        this.Generator.Emit(OpCodes.Br, falseStatement);

        // emit the true statements
        this.Generator.BeginScope();
        this.Generator.MarkLabel(trueStatement);
        foreach (CodeStatement trueClause in codeCondition.TrueStatements)
        {
            this.EmitStatement(trueClause);
        }
        this.Generator.EndScope();
        // This jump over the else part is needed, or the true branch would fall through into the
        // false statements.
        this.Generator.Emit(OpCodes.Br, done);

        // emit the false statments
        this.Generator.BeginScope();
        this.Generator.MarkLabel(falseStatement);
        foreach (CodeStatement falseClause in codeCondition.FalseStatements)
        {
            this.EmitStatement(falseClause);
        }
        this.Generator.EndScope();

        // done with both true or false statements
        this.Generator.MarkLabel(done);
        this.Locals.ReleaseLocal(condition);
    }

    /// <summary>
    /// Every return branches to one shared return point at the end of the method rather than
    /// emitting ret. ReturnLocal must be set before any return with a value is emitted.
    /// </summary>
    internal void EmitReturn(CodeMethodReturnStatement codeReturn)
    {
        // emit the return expression and put it onto the stack
        // if there is one
        if (codeReturn.Expression != null)
        {
            this.EmitExpression(codeReturn.Expression);

            // store the value of the return statement in a local
            this.Generator.Emit(OpCodes.Stloc, this.ReturnLocal);
        }

        // return and breaks only generate one return statement at the end
        this.Generator.Emit(OpCodes.Br, this.ReturnTarget);
    }

    /// <summary>
    /// Dispatches on the kind of assignment target. A target of any other kind emits nothing.
    /// </summary>
    internal void EmitAssign(CodeAssignStatement codeAssign)
    {
        if (codeAssign.Left is CodeVariableReferenceExpression)
        {
            this.EmitVariableAssign(codeAssign);
            return;
        }

        // emit an array assign
        if (codeAssign.Left is CodeArrayIndexerExpression)
        {
            // An indexed target is cast to DomAssignStatement, so array assignments must be built
            // as that type.
            this.EmitIndexedAssign((DomAssignStatement)codeAssign);
            return;
        }
		
        if (codeAssign.Left is CodeFieldReferenceExpression)
        {
            this.EmitFieldAssign(codeAssign);
        }
    }

    /// <summary>
    /// The IL order is: the target object, or a placeholder for static access, then the value, then
    /// the field store.
    /// </summary>
    internal void EmitFieldAssign(CodeAssignStatement codeAssign)
    {
        // it's one of the following:
        // <instance var|arg|type name>.dot.<field name> = <expression>
        // fieldname = <expression>
        CodeFieldReferenceExpression codeField = (CodeFieldReferenceExpression)codeAssign.Left;

        // build the field object
        FieldAccessor field = this.EmitFieldAccess(codeField);

        // emit the value to assign
        this.EmitExpressionAccess(codeAssign.Right, false);
        field.EmitStore(this.Generator);
    }

    /// <summary>
    /// For a by-ref argument the address is pushed first, the value next, and the store last. This
    /// order is needed for the indirect store to write through to the caller's variable.
    /// </summary>
    internal void EmitVariableAssign(CodeAssignStatement codeAssign)
    {
        // it's a variable assign:
        // <name> = <expression>
        CodeVariableReferenceExpression codeVar = (CodeVariableReferenceExpression)codeAssign.Left;

        // find the IL variable
        LocalSlot localBase = this.Locals.FindVariable(codeVar.VariableName);
        if (localBase is ArgumentSymbol)
        {
            ArgumentSymbol localArg = (ArgumentSymbol)localBase;
            if (localArg.Type.IsByRef)
            {
                localArg.EmitLoad(this.Generator);
            }
        }

        // emit the value
        this.EmitExpressionAccess(codeAssign.Right, false);
        // The left side is emitted with isDest true, which turns the variable reference into a
        // store of the value just pushed.
        this.EmitExpressionAccess(codeAssign.Left, true);
    }

    /// <summary>
    /// Pushes the value of an expression, or stores into it when isDest is true. Only variable
    /// references support a store here. Fields and array elements as destinations throw
    /// NotSupportedException, and a null expression emits nothing.
    /// </summary>
    internal void EmitExpressionAccess(CodeExpression codeExpression, bool isDest)
    {
        if (codeExpression == null)
        {
            return;
        }
		
        if (codeExpression is CodeThisReferenceExpression)
        {
            // Ldarg_0 is the instance reference in an instance method.
            this.Generator.Emit(OpCodes.Ldarg_0);
            return;   
        }

        if (codeExpression is CodeFieldReferenceExpression)
        {
            if (!isDest)
            {
                this.EmitFieldLoad((CodeFieldReferenceExpression)codeExpression);
                return;
            }
            else
            {
                // Field stores go through EmitFieldAssign, which needs the value pushed between
                // the target and the store.
                throw new NotSupportedException();
            }
        }

        if (codeExpression is CodeMethodInvokeExpression)
        {
            this.EmitMethodInvoke((CodeMethodInvokeExpression)codeExpression);
            return;
        }

        if (codeExpression is CodeVariableReferenceExpression)
        {
            this.EmitVariableAccess((CodeVariableReferenceExpression)codeExpression, isDest);
            return;
        }
       
        if (codeExpression is CodePrimitiveExpression)
        {
            this.EmitPrimitive((CodePrimitiveExpression)codeExpression);
            return;
        }

        if (codeExpression is CodeBinaryOperatorExpression)
        {
            this.EmitBinaryOperator((CodeBinaryOperatorExpression)codeExpression);
            return;
        }

        if (codeExpression is CodeArrayIndexerExpression)
        {
            if (!isDest)
            {
                this.EmitArrayIndex((DomArrayIndex)codeExpression);
                return;
            }
            else
            {
                // Array element stores go through EmitIndexedAssign, which calls Array.SetValue.
                throw new NotSupportedException();
            }
        }

        if (codeExpression is DomCastExpression)
        {
            this.EmitCast((DomCastExpression)codeExpression);
            return;
        }

        if (codeExpression is CodeArrayCreateExpression)
        {
            this.EmitArrayCreate((DomArrayCreateExpression)codeExpression);
            return;
        }

        if (codeExpression is CodeObjectCreateExpression)
        {
            this.EmitObjectCreate((CodeObjectCreateExpression)codeExpression);
            return;
        }

        if (codeExpression is DomNegateExpression)
        {
            this.EmitNegate((DomNegateExpression)codeExpression);
            return;
        }
    }

    internal void EmitNegate(DomNegateExpression codeNegate)
    {
        this.EmitExpression(codeNegate.Expression);
        this.Generator.Emit(OpCodes.Neg);
    }

    // assign statement for variable arrays of types string[] or int[]
    internal void EmitIndexedAssign(DomAssignStatement codeAssign)
    {
        // emit the stmt:        
        // array['index']
        DomArrayIndex arrayIndex = (DomArrayIndex)codeAssign.Left;

        // emit an individual assign if the array is only dimensioned one
        if (arrayIndex.Indices.Count == 1)
        {
            // A single index uses the simpler SetValue overload and avoids building an index
            // array.
            this.EmitSingleIndexAssign(codeAssign);
            return;
        }

        // load the array onto the stack
        this.EmitExpression(arrayIndex.TargetObject);

        // emit the value we're setting the array to
        this.EmitExpression(codeAssign.Right);
        // box it if it's primitive
        String typeName = arrayIndex.ExpressionType.BaseType;
        Type type = this.Resolver.ResolveType(typeName);
        // SetValue takes the value as object, so primitive values must be boxed first.
        if (type.IsPrimitive)
        {
            this.Generator.Emit(OpCodes.Box, type);
        }

        // get a local array of integer indices
        LocalBuilder localVar = this.Locals.AcquireLocal(typeof(int[]));

        // create an array with the indices
        this.Generator.Emit(OpCodes.Ldc_I4, arrayIndex.Indices.Count);
        // Every index expression is stored with Stelem_I4, so each must produce an int. For a[10,
        // 5] the array holds {10, 5}.
        this.Generator.Emit(OpCodes.Newarr, typeof(int));
        this.Generator.Emit(OpCodes.Stloc, localVar);

        // build the array onto the stack
        for (int i = 0; i < arrayIndex.Indices.Count; i++)
        {
            // Ex> "int[] indices0 = new int[2];" -> "indices0[0] = 10 ;" -> "indices0[1] = 5 ;"
            this.Generator.Emit(OpCodes.Ldloc, localVar);
            this.Generator.Emit(OpCodes.Ldc_I4, i);
            this.EmitExpression(arrayIndex.Indices[i]);
            this.Generator.Emit(OpCodes.Stelem_I4);
        }

        // emit runtime call to set the array value
        this.Generator.Emit(OpCodes.Ldloc, localVar);
        this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.ArraySetValueMulti, null);
        // The index-array local goes back to the pool only after the call has consumed it.
        this.Locals.ReleaseLocal(localVar);
    }

    /// <summary>
    /// Single-index store. The stack must be array, boxed value, index, in that order, for the
    /// SetValue(object, int) call.
    /// </summary>
    internal void EmitSingleIndexAssign(DomAssignStatement codeAssign)
    {
        // emit the stmt:        
        // array['index']
        DomArrayIndex arrayIndex = (DomArrayIndex)codeAssign.Left;

        // load the array onto the stack
        this.EmitExpression(arrayIndex.TargetObject);

        // emit the value we're setting the array to
        this.EmitExpression(codeAssign.Right);
        // box it if it's primitive
        String typeName = arrayIndex.ExpressionType.BaseType;

        Type type = this.Resolver.ResolveType(typeName);
        if (type.IsPrimitive)
        {
            // Primitive values are boxed because the helper receives them as object.
            this.Generator.Emit(OpCodes.Box, this.Resolver.ResolveType(typeName)); 
        }

        // emit the array index (note!  it may be a expression)
        this.EmitExpression(arrayIndex.Indices[0]);

        // emit the runtime method call to set the array value
        this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.ArraySetValueSingle, null);	
    }

    /// <summary>
    /// Reads an element of a multi-dimensional array through the GetValue helper and an int[] of
    /// indices. The object result is then converted to the element type.
    /// </summary>
    internal void EmitArrayIndex(DomArrayIndex codeArray)
    {
        if (codeArray.Indices.Count == 1)
        {
            this.EmitSingleArrayIndex(codeArray);
            return;
        }

		// ExpressionType here is the element type, which is the target of the unbox or cast after
		// GetValue.
		Type elementType = this.Resolver.ResolveType(codeArray.ExpressionType);
		this.EmitExpression(codeArray.TargetObject);

		// get a local array of integer indices
        LocalBuilder localVar = this.Locals.AcquireLocal(typeof(int[]));

		// create an array with the indices
        this.Generator.Emit(OpCodes.Ldc_I4, codeArray.Indices.Count);
        this.Generator.Emit(OpCodes.Newarr, typeof(int));
        this.Generator.Emit(OpCodes.Stloc, localVar);

		// build the array onto the stack

        for (int i = 0; i < codeArray.Indices.Count; i++)
        {
            this.Generator.Emit(OpCodes.Ldloc, localVar);
            this.Generator.Emit(OpCodes.Ldc_I4, i);
            this.EmitExpression(codeArray.Indices[i]);
            this.Generator.Emit(OpCodes.Stelem_I4);
        }

		// call Array.Get(indices[])
        this.Generator.Emit(OpCodes.Ldloc, localVar);
        // GetValue returns object, so the result must be unboxed or cast before typed code uses
        // it.
        this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.ArrayGetValueMulti, null);

        // cast the result to the correct type
        this.EmitUnbox(elementType);

		// free local
        this.Locals.ReleaseLocal(localVar);
    }

    /// <summary>
    /// Single-index read. The stack is array then index for GetValue(int), followed by conversion
    /// of the object result.
    /// </summary>
    internal void EmitSingleArrayIndex(DomArrayIndex codeArray)
    {
        Type elementType = this.Resolver.ResolveType(codeArray.ExpressionType);
        this.EmitExpression(codeArray.TargetObject);

        this.EmitExpression(codeArray.Indices[0]);

        // call 'Array.GetValue(int)'
        this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.ArrayGetValueSingle, null);

        // cast the result to the correct type
        this.EmitUnbox(elementType);

    }

    /// <summary>
    /// Creates an array through the CreateArray helper, passing the element type and an int[] built
    /// here. Without an explicit initializer, each initializer expression is one dimension length:
    /// new int[3, 4] gives {3, 4}. With one, the int[] holds only the element count and the
    /// elements are written afterwards.
    /// </summary>
    internal void EmitArrayCreate(DomArrayCreateExpression codeArray)
    {
        // The new array is kept in a local so initializers can be written into it before it is
        // pushed as the result.
        LocalBuilder localVar = this.LocalFactory.Invoke(typeof(System.Array));
		Type elementType = this.Resolver.ResolveType(codeArray.CreateType);

        // emit the initializer elements
        bool explicitInit = codeArray.IsExplicitInitializer;
        LocalBuilder arrayIndices = this.Locals.AcquireLocal(typeof(int[]));
        if (!explicitInit)
        {
            this.Generator.Emit(OpCodes.Ldc_I4, codeArray.Initializers.Count);
        }
        else
        {
            this.Generator.Emit(OpCodes.Ldc_I4, 1);
        }
        this.Generator.Emit(OpCodes.Newarr, typeof(int));
        this.Generator.Emit(OpCodes.Stloc, arrayIndices);
        if (explicitInit)
        {
            // With an explicit initializer CreateType is the array type, so the element type comes
            // from its element type. For {7, 8, 9} the single length stored is 3.
            elementType = this.Resolver.ResolveType(codeArray.CreateType.ArrayElementType);

            // array index 0
            this.Generator.Emit(OpCodes.Ldloc, arrayIndices);
            this.Generator.Emit(OpCodes.Ldc_I4, 0);
            this.Generator.Emit(OpCodes.Ldc_I4, codeArray.Initializers.Count);
            this.Generator.Emit(OpCodes.Stelem_I4);
        }
        else
        {
            for (int i = 0; i < codeArray.Initializers.Count; i++)
            {
                this.Generator.Emit(OpCodes.Ldloc, arrayIndices);
                this.Generator.Emit(OpCodes.Ldc_I4, i);
                this.EmitExpression(codeArray.Initializers[i]);
                this.Generator.Emit(OpCodes.Stelem_I4);
            }
        }
        // The element type is passed as a System.Type through Ldtoken and GetTypeFromHandle.
        this.EmitTypeToken(elementType);
        this.Generator.Emit(OpCodes.Ldloc, arrayIndices);
        this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.CreateArray, null);
        this.Generator.Emit(OpCodes.Stloc, localVar);
        if (explicitInit)
        {
            this.EmitArrayInitializers(localVar, elementType, codeArray);
        }
        // push it on the stack
        this.Generator.Emit(OpCodes.Ldloc, localVar);
        // Both temporaries are released only after the array is pushed, because the final load
        // still reads localVar.
        this.Locals.ReleaseLocal(localVar);
        this.Locals.ReleaseLocal(arrayIndices);
    }

    /// <summary>
    /// Writes each initializer into the new array by calling SetValue. Every value is boxed with
    /// the element type, and the index passed is i + 1.
    /// </summary>
    internal void EmitArrayInitializers(LocalBuilder arrayVar, Type elementType, CodeArrayCreateExpression codeArray)
    {
        for (int i = 0; i < codeArray.Initializers.Count; i++)
        {
            this.Generator.Emit(OpCodes.Ldloc, arrayVar);
            if (codeArray.Initializers[i] is CodePrimitiveExpression)
            {
                this.EmitPrimitive((CodePrimitiveExpression)codeArray.Initializers[i]);
            }
            else if (codeArray.Initializers[i] is CodeCastExpression)
            {
                CodeCastExpression cast = (CodeCastExpression)codeArray.Initializers[i];
                this.EmitCastExpression(cast);
            }
            else if (codeArray.Initializers[i] is CodeFieldReferenceExpression)
            {
                // A field initializer is loaded through its accessor after the target or static
                // placeholder is pushed.
                this.EmitFieldAccess((CodeFieldReferenceExpression)codeArray.Initializers[i]).EmitLoad(this.Generator);
            }
            else
            {
                this.EmitExpression(codeArray.Initializers[i]);
            }
            this.Generator.Emit(OpCodes.Box, elementType);
            this.Generator.Emit(OpCodes.Ldc_I4, i + 1);
            this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.ArraySetValueSingle, null);
        }
    }

    internal void EmitTypeToken(Type elementType)
    {
        this.Generator.Emit(OpCodes.Ldtoken, elementType);
        this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.GetTypeFromHandle, null);
    }

    /// <summary>
    /// The IL order is: the target object for instance members outside a code library, then the
    /// arguments, then the call. Code-library methods and static methods push no target.
    /// </summary>
    internal void EmitMethodInvoke(CodeMethodInvokeExpression codeInvoke)
    {
        // emit the method args onto the evaluation stack (prepared to make a method call)
        // if the method call is not a static call (to a code library), then we've got
        // to push the method object onto the stack first

        DomMethodInvoke codeMethodInvokeExpression = (DomMethodInvoke)codeInvoke;

        // compiler DOM information
        DomTypeReference codeReferenceType = codeMethodInvokeExpression.DefiningType;
        System.CodeDom.CodeMemberMethod codeMemberMethod = codeMethodInvokeExpression.Signature;

        // determine whether the method we're invoking is in a code library
        bool isInCodeLibrary = codeReferenceType.IsLibrary;

        // if it's not a static call then emit the method object onto the stack
        // for use later in the evaluation...
        if (!isInCodeLibrary && !codeMethodInvokeExpression.IsStatic)
        {
            CodeExpression displayObject = codeInvoke.Method.TargetObject;
            this.EmitExpression(displayObject);
        }

        int nArg = 0;
        foreach (CodeExpression parameterExpression in codeInvoke.Parameters)
        {
            // if the parameter is an 'out' or 'ref' parameter,
            // then only emit the load/ldarga opcode instead of
            // both the load/stloc
            bool IsRefParameter = (codeMemberMethod.Parameters[nArg].Direction == FieldDirection.Ref);
            if (IsRefParameter)
            {
                // it's not null so figure out the assign variable
                CodeVariableReferenceExpression refVariable = (CodeVariableReferenceExpression)parameterExpression;
                LocalSlot codeLocalVariable = this.Locals.FindVariable(refVariable.VariableName);
                codeLocalVariable.EmitLoadAddress(this.Generator);
            }
            else
            {
                this.EmitExpression(parameterExpression);
            }

            nArg++;
        }

        // resolve the types we need from the code dom model
        Type reflectedType = this.Resolver.ResolveType(codeReferenceType, false);
        this.Resolver.ResolveType(codeMethodInvokeExpression.ReturnType, false);

        MethodInfo methodInfo = this.ResolveMethod(reflectedType, codeMethodInvokeExpression);

        // emit the call...depending on the calling convention we use
        // a different opcode to trigger it.
        if (codeMethodInvokeExpression.IsVirtual)
        {
            this.Generator.EmitCall(OpCodes.Callvirt, methodInfo, null);
        }
        else
        {
            this.Generator.EmitCall(OpCodes.Call, methodInfo, null);
        }
    }

    /// <summary>
    /// Returns the name of a variable or argument reference. Any other expression throws.
    /// </summary>
    internal string GetLocalName(CodeExpression codeExpression)
    {
        // simple name => builder => identify method name and variable name
        if (codeExpression is CodeVariableReferenceExpression)
        {
            CodeVariableReferenceExpression codeRef = (CodeVariableReferenceExpression)codeExpression;
            return codeRef.VariableName;
        }

        if (codeExpression is CodeArgumentReferenceExpression)
        {
            CodeArgumentReferenceExpression codeArg = (CodeArgumentReferenceExpression)codeExpression;
            return codeArg.ParameterName;
        }

        throw new Exception(StringResources.GetString("Compiler", "CannotFindLocalName", "Cannot determine the name of the local variable", new object[0]));
    }

    /// <summary>
    /// Exact lookup by name and parameter types; a missing method throws instead of returning null.
    /// </summary>
    internal MethodInfo FindMethod(Type type, String name, Type[] args)
    {
        // dynamic lookup the method given the name and argument list
        MethodInfo methodInfo = type.GetMethod(name, args);
        if (methodInfo == null)
        {
            throw new Exception(StringResources.GetString("Compiler", "MethodNotFound", "Could not find a match for method {0}", new object[] { name }));
        }
        return methodInfo;
    }

    /// <summary>
    /// Finds the method for a type being emitted, in three passes. The first searches the type's
    /// interfaces. The second looks for the method whose code model is the reference target. The
    /// last matches name, return type and parameter types, accepting either T or T&amp; for each
    /// parameter. If nothing matches, an event-log entry is written and an exception is thrown.
    /// </summary>
    internal MethodInfo ResolveEmittedTypeMethod(EmittedType emittedType, DomMethodInvoke codeInvoke)
    {
        // find the interfaces for the object
        Type[] typeInterfaces = emittedType.GetInterfaces();
        for (int i = 0; i < typeInterfaces.Length; i++)
        {
            // Interface lookups pass false so a miss moves on to the next interface instead of
            // throwing.
            MethodInfo methodInfo = this.ResolveMethodOrNull(typeInterfaces[i], codeInvoke, false);
            if (methodInfo != null)
            {
                return methodInfo;
            }
        }
        // now it's possible that the method is defined in the code library so search
        // the code library type concrete instance for the concrete method (the one we wants).
        TypeEmitter typeEmitter = emittedType.GetEmitter();
        int methodIndex;
        for (methodIndex = 0; methodIndex < typeEmitter.Methods.Count; methodIndex++)
        {
            MethodEmitter2 methodEmitter = typeEmitter.Methods[methodIndex];
            // try to match to real MemberReference
            if ((object)methodEmitter.GetMemberMethod() == (object)codeInvoke.ReferenceTarget)
            {
                return methodEmitter.GetMethodInfo();
            }
        }
        // try again by using CodeMethodInvokeExpression
        // try to find by matching the signature
        CodeMemberMethod codeMethodMember = codeInvoke.Signature;
        String codeMethodName = codeMethodMember.Name;
        Type[] codeParameterTypes = new Type[codeInvoke.Parameters.Count];
        for (int i = 0; i < codeParameterTypes.Length; i++)
        {
            codeParameterTypes[i] = this.Resolver.ResolveType(codeMethodMember.Parameters[i].Type);
        }
        Type codeReturnType = this.Resolver.ResolveType(codeInvoke.ReturnType);

        for (methodIndex = 0; methodIndex < typeEmitter.Methods.Count; methodIndex++)
        {
            MethodEmitter2 methodEmitter = typeEmitter.Methods[methodIndex];
            MethodInfo currentMethodInfo = methodEmitter.GetMethodInfo();
            if ((object)methodEmitter.GetMemberMethod() == (object)codeInvoke.ReferenceTarget)
            {
                return currentMethodInfo;
            }
            // match based on return type
            if (currentMethodInfo.ReturnType.Equals(codeReturnType))
            {
                // compare the argument types to be sure!
                Type[] currentMethodParameterTypes = methodEmitter.GetParameterTypes();
                // compare the arg types
                if (currentMethodParameterTypes.Length == codeParameterTypes.Length)
                {
                    if (currentMethodInfo.Name == codeMethodName)
                    {
                        bool isParameterMatch = true;
                        for (int j = 0; j < currentMethodParameterTypes.Length; j++)
                        {
                            // A by-ref parameter declared as T& matches an argument of type T, so
                            // ref parameters are found by their plain type.
                            if (!currentMethodParameterTypes[j].Equals(codeParameterTypes[j]) && !currentMethodParameterTypes[j].Equals(codeParameterTypes[j].MakeByRefType()))
                            {
                                isParameterMatch = false;
                                break;
                            }
                        }
                        if (isParameterMatch)
                        {
                            return currentMethodInfo;
                        }
                    }
                }
            }
        }
        string s = string.Format("COMPILER ERROR: Could not find {0} in type {1}.", this.GetSignatureText(codeInvoke), emittedType.FullName);
        Utilities.WriteEventLog(s);
        throw new Exception(StringResources.GetString("Compiler", "MethodNotFound", "Could not find a match for method {0}", new object[] { codeMethodName }));
    }

    /// <summary>
    /// Builds text such as "int Add(int, int)" for the error log, using the resolved types of the
    /// argument expressions.
    /// </summary>
    internal String GetSignatureText(DomMethodInvoke codeInvoke)
    {
        DomTypeResolver resolver = new DomTypeResolver();

        string s = codeInvoke.ReturnType.ToString() + " ";
        s += codeInvoke.Method.MethodName + "(";
        for (int i = 0; i < codeInvoke.Parameters.Count; i++)
        {
            if (i > 0)
            {
                s += ", ";
            }

            CodeExpression ce = codeInvoke.Parameters[i];
            s += resolver.ResolveExpressionType(ce).ToString();
        }
        s += ")";
        return s;
    }

    internal MethodInfo ResolveMethod(Type type, DomMethodInvoke codeInvoke)
    {
        return this.ResolveMethodOrNull(type, codeInvoke, true);
    }
	
    /// <summary>
    /// Types being emitted are resolved against their own method list. For other types, the first
    /// public method with the same name and return type whose parameter types equal the argument
    /// types exactly is returned; no conversions are tried. On a miss it returns null when
    /// throwException is false and throws otherwise.
    /// </summary>
    internal MethodInfo ResolveMethodOrNull(Type type, DomMethodInvoke codeInvoke, bool throwException)
    {
        if (type is EmittedType)
        {
            return this.ResolveEmittedTypeMethod((EmittedType)(type), codeInvoke);
        }
        
        // figure out the parameter types and return type
        Type[] codeParameterTypes = new Type[codeInvoke.Parameters.Count];
        for (int i = 0; i < codeInvoke.Parameters.Count; i++)
        {
            // Parameter types come from the argument expressions' own types, so an int argument
            // does not match a double parameter here.
            codeParameterTypes[i] = this.Resolver.ResolveType(this.GetExpressionType(codeInvoke.Parameters[i]));
        }
        Type codeReturnType = this.Resolver.ResolveType(codeInvoke.ReturnType);

        string methodName = codeInvoke.Method.MethodName;

        MethodInfo[] methods = type.GetMethods();
        for (int i = 0; i < methods.Length; i++)
        {
            if (methods[i].IsPublic)
            {
                if (methods[i].Name == methodName)
                {
                    if (methods[i].ReturnType == codeReturnType)
                    {
                        // check the arguments
                        ParameterInfo[] mainParameters = methods[i].GetParameters();
                        if (mainParameters.Length == codeParameterTypes.Length)
                        {
                            // assume match, change otherwise
                            bool matchingParameters = true;
                            for (int j = 0; j < mainParameters.Length; j++)
                            {
                                if (mainParameters[j].ParameterType != codeParameterTypes[j])
                                {
                                    matchingParameters = false;
                                    break;
                                }
                            }
                            if (matchingParameters)
                            {
                                // good this is the best match so far
                                return methods[i];
                            }
                        }
                    }
                }
            }
        }
        if (throwException)
        {
            throw new Exception(StringResources.GetString("Compiler", "MethodNotFound", "Could not find a match for method {0}", new object[] { methodName }));
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Emits newobj for a reference type after pushing the constructor arguments. Parameter types
    /// come from the declared constructor when it is known, and otherwise from the argument
    /// expressions' types.
    /// </summary>
    internal void EmitObjectCreate(CodeObjectCreateExpression codeConstructor)
    {
        // emit the new opcode
        DomObjectCreateExpression domObject = (DomObjectCreateExpression)codeConstructor;
        Type reflectedType = this.Resolver.ResolveType(codeConstructor.CreateType, false);

        // if it's a value type push a default-initialized value and return
        if (reflectedType.IsValueType)
        {
            LocalBuilder valueLocal = this.Locals.AcquireLocal(reflectedType);
            this.Generator.Emit(OpCodes.Ldloca, valueLocal);
            this.Generator.Emit(OpCodes.Initobj, reflectedType);
            this.Generator.Emit(OpCodes.Ldloc, valueLocal);
            this.Locals.ReleaseLocal(valueLocal);
            return;
        }

        Type[] codeParameterTypes = new Type[codeConstructor.Parameters.Count];
        CodeConstructor codeHostConstructor = domObject.GetConstructor();
        if (codeHostConstructor != null)
        {
            for (int i = 0; i < codeConstructor.Parameters.Count; i++)
            {
                codeParameterTypes[i] = this.Resolver.ResolveType(codeHostConstructor.Parameters[i].Type);
            }
        }
        else
        {
            for (int i = 0; i < codeConstructor.Parameters.Count; i++)
            {
                codeParameterTypes[i] = this.Resolver.ResolveType(((ITypedObject)codeConstructor.Parameters[i]).ExpressionType);
            }
        }

        // resolve the constructor type
        ConstructorInfo constructorInfo = reflectedType.GetConstructor(codeParameterTypes);

        int nArg = 0;
        foreach (CodeExpression parameterExpression in codeConstructor.Parameters)
        {
            // if the parameter is an 'out' or 'ref' parameter,
            // then only emit the load/ldarga opcode instead of
            // both the load/stloc
            bool IsRefParameter = (codeHostConstructor == null ? false : (codeHostConstructor.Parameters[nArg].Direction == FieldDirection.Ref));
            if (IsRefParameter)
            {
                // it's not null so figure out the assign variable
                CodeVariableReferenceExpression refVariable = (CodeVariableReferenceExpression)parameterExpression;
                LocalSlot codeLocalVariable = this.Locals.FindVariable(refVariable.VariableName);
                codeLocalVariable.EmitLoadAddress(this.Generator);
            }
            else
            {
                this.EmitExpression(parameterExpression);
            }
            nArg++;
        }

        this.Generator.Emit(OpCodes.Newobj, constructorInfo);
    }

    /// <summary>
    /// Every expression passed here must implement ITypedObject, or the cast throws.
    /// </summary>
    internal DomTypeReference GetExpressionType(CodeExpression codeExpression)
    {
        return  ((ITypedObject)codeExpression).ExpressionType;
    }

    /// <summary>
    /// BooleanAnd and BooleanOr are short-circuited separately. All other operators evaluate both
    /// operands left then right before the operator. String handling is chosen by the left
    /// operand's type only.
    /// </summary>
    internal void EmitBinaryOperator(CodeBinaryOperatorExpression binaryOp)
    {
        // some operators are done evalulate lazily so we have to check those
        // out here
        if (binaryOp.Operator == CodeBinaryOperatorType.BooleanAnd || binaryOp.Operator == CodeBinaryOperatorType.BooleanOr)
        {
            this.EmitLogicalOperator(binaryOp);
            return;
        }

        // binary operators have two forms...
        // 1) using (Left, Right) arguments and Operator type
        // 2) using individual Left, Right types and one of the concrete CodeDom types.

        DomTypeReference codeLeftExpressionType = this.GetExpressionType(binaryOp.Left);
        this.GetExpressionType(binaryOp.Right);

        this.EmitExpression(binaryOp.Left);
        this.EmitExpression(binaryOp.Right);

        switch (binaryOp.Operator)
        {
            case CodeBinaryOperatorType.Add:
                // String + string calls Concat instead of the numeric Add.
                if (codeLeftExpressionType.IsString)
                {
                    this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.StringConcat, null);
                    return;
                }
                this.Generator.Emit(OpCodes.Add);
                return;

            case CodeBinaryOperatorType.Subtract:
                this.Generator.Emit(OpCodes.Sub);
                return;

            case CodeBinaryOperatorType.Multiply:
                this.Generator.Emit(OpCodes.Mul);
                return;

            case CodeBinaryOperatorType.Divide:
                this.Generator.Emit(OpCodes.Div);
                return;

            case CodeBinaryOperatorType.Modulus:
                this.Generator.Emit(OpCodes.Rem);
                return;

            case CodeBinaryOperatorType.BitwiseAnd:
                this.Generator.Emit(OpCodes.And);
                return;

            case CodeBinaryOperatorType.BitwiseOr:
                this.Generator.Emit(OpCodes.Or);
                return;

            case CodeBinaryOperatorType.GreaterThan:
                // String comparisons call Compare(a, b, true), which ignores case, and compare the
                // result with 0. For "b" > "A" the result is positive, so Cgt yields 1.
                if (codeLeftExpressionType.IsString)
                {
                    this.Generator.Emit(OpCodes.Ldc_I4, 1);
                    this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.StringCompareIgnoreCase, null);
                    this.Generator.Emit(OpCodes.Ldc_I4, 0);
                }
                this.Generator.Emit(OpCodes.Cgt);
                return;

            case CodeBinaryOperatorType.GreaterThanOrEqual:
                if (codeLeftExpressionType.IsString)
                {
                    this.Generator.Emit(OpCodes.Ldc_I4, 1);
                    this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.StringCompareIgnoreCase, null);
                    this.Generator.Emit(OpCodes.Ldc_I4, 0);
                }
                // a >= b is computed as (a < b) == 0; with strings the same pattern applies to the
                // comparison result and 0.
                this.Generator.Emit(OpCodes.Clt);
                this.Generator.Emit(OpCodes.Ldc_I4, 0);
                this.Generator.Emit(OpCodes.Ceq);
                return;

            case CodeBinaryOperatorType.LessThan:
                if (codeLeftExpressionType.IsString)
                {
                    this.Generator.Emit(OpCodes.Ldc_I4, 1);
                    this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.StringCompareIgnoreCase, null);
                    this.Generator.Emit(OpCodes.Ldc_I4, 0);
                }
                this.Generator.Emit(OpCodes.Clt);
                return;

            case CodeBinaryOperatorType.LessThanOrEqual:
                if (codeLeftExpressionType.IsString)
                {
                    this.Generator.Emit(OpCodes.Ldc_I4, 1);
                    this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.StringCompareIgnoreCase, null);
                    this.Generator.Emit(OpCodes.Ldc_I4, 0);
                }
                // a <= b is computed as (a > b) == 0.
                this.Generator.Emit(OpCodes.Cgt);
                this.Generator.Emit(OpCodes.Ldc_I4, 0);
                this.Generator.Emit(OpCodes.Ceq);
                return;

            case CodeBinaryOperatorType.IdentityEquality:
            case CodeBinaryOperatorType.ValueEquality:
                this.EmitEquality(binaryOp);
                return;

            case CodeBinaryOperatorType.IdentityInequality:
                this.EmitInequality(binaryOp);
                return;
        }
    }

    /// <summary>
    /// Identity and value equality both go through here, so reference types are compared by the
    /// same rule as value types. Strings go through the string equality helper with a comparison
    /// argument of 1. The result is stored in a local and reloaded onto the stack.
    /// </summary>
    internal void EmitEquality(CodeBinaryOperatorExpression binaryOp)
    {
        // identity and value equality are the same
        // with both value and reference types unlike
        // in C#, which specifies object.ReferenceEquals()
        // to compare reference types.
        // this is a 'store' operation and the final result
        // is always left on the top of the stack
        LocalBuilder result = this.Locals.AcquireLocal(typeof(bool));

        DomTypeReference codeLeftExpressionType = this.GetExpressionType(binaryOp.Left);
        this.GetExpressionType(binaryOp.Right);

        if (!codeLeftExpressionType.IsString)
        {
            this.Generator.Emit(OpCodes.Ceq);
        }
        else
        {
            // strings must be compared using the string.Compare(...) method
            this.Generator.Emit(OpCodes.Ldc_I4, 1);
            this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.StringEqualsWithComparison, null);
        }

        // always store the result in a local
        this.Generator.Emit(OpCodes.Stloc, result);

        // emit the result and leave it on the stack
        this.Generator.Emit(OpCodes.Ldloc, result);
        this.Locals.ReleaseLocal(result);
    }

    /// <summary>
    /// Inequality is equality negated by comparing the 0/1 result with 0: equal gives 1, then 1 ==
    /// 0 gives 0.
    /// </summary>
    internal void EmitInequality(CodeBinaryOperatorExpression binaryOp)
    {
        // this is a 'store' operation and the final result
        // is always left on the top of the stack
        DomTypeReference codeLeftExpressionType = this.GetExpressionType(binaryOp.Left);
        this.GetExpressionType(binaryOp.Right);

        // 0 => not equal
        // 1 => equal

        LocalBuilder result = this.Locals.AcquireLocal(typeof(bool));

        if (!codeLeftExpressionType.IsString)
        {
            this.Generator.Emit(OpCodes.Ceq);
            this.Generator.Emit(OpCodes.Stloc, result);
            this.Generator.Emit(OpCodes.Ldloc, result);

            // negate the result
            this.Generator.Emit(OpCodes.Ldc_I4, 0);
            this.Generator.Emit(OpCodes.Ceq);
        }
        else
        {
            // strings must be compared using the string.Compare(...) method
            this.Generator.Emit(OpCodes.Ldc_I4, 1);
            this.Generator.EmitCall(OpCodes.Call, ReflectionHelpers.StringEqualsWithComparison, null);
            this.Generator.Emit(OpCodes.Stloc, result);
            this.Generator.Emit(OpCodes.Ldloc, result);
            // negate the result
            this.Generator.Emit(OpCodes.Ldc_I4, 0);
            this.Generator.Emit(OpCodes.Ceq);
        }

        // always store the result in a local
        this.Generator.Emit(OpCodes.Stloc, result);

        // emit the result and leave it on the stack
        this.Generator.Emit(OpCodes.Ldloc, result);
        this.Locals.ReleaseLocal(result);
    }

    /// <summary>
    /// Chooses the short-circuit form. BitwiseAnd and BitwiseOr are also accepted here, but
    /// EmitBinaryOperator routes only the Boolean operators to this method.
    /// </summary>
    internal void EmitLogicalOperator(CodeBinaryOperatorExpression binaryOp)
    {
        // Evaluate conditionals lazily, terminating the evaluation as
        // early as possible.
        if (binaryOp.Operator == CodeBinaryOperatorType.BitwiseAnd
           || binaryOp.Operator == CodeBinaryOperatorType.BooleanAnd)
        {
            this.EmitLogicalAnd(binaryOp);
            return;
        }

        if (binaryOp.Operator == CodeBinaryOperatorType.BitwiseOr
           || binaryOp.Operator == CodeBinaryOperatorType.BooleanOr)
        {
            this.EmitLogicalOr(binaryOp);
            return;
        }
        throw new NotSupportedException();
    }

    /// <summary>
    /// Short-circuit OR: when the left side equals 1 the right side is never evaluated and the
    /// result is 1. Otherwise the result is (right == 1). Either way the stack ends with a 0/1
    /// value.
    /// </summary>
    internal void EmitLogicalOr(CodeBinaryOperatorExpression binaryOp)
    {
        // pushes the result onto the stack
        LocalBuilder result = this.Locals.AcquireLocal(typeof(bool));
        Label leftIsTrueLabel = this.Generator.DefineLabel();
        Label done = this.Generator.DefineLabel();

        // emit the true/false values
        this.EmitExpression(binaryOp.Left);
        this.Generator.Emit(OpCodes.Ldc_I4, 1);
        this.Generator.Emit(OpCodes.Ceq);
        this.Generator.Emit(OpCodes.Brtrue, leftIsTrueLabel);

        // default is false
        this.EmitExpression(binaryOp.Right);
        this.Generator.Emit(OpCodes.Ldc_I4, 1);
        this.Generator.Emit(OpCodes.Ceq);
        this.Generator.Emit(OpCodes.Br, done);
        // Both paths reach 'done' with one int on the stack, so the stack depth matches at the
        // join.
        this.Generator.MarkLabel(leftIsTrueLabel);
        this.Generator.Emit(OpCodes.Ldc_I4, 1);
        this.Generator.MarkLabel(done);

        // store the result and emit it
        this.Generator.Emit(OpCodes.Stloc, result);

        // push the conditinal onto the stack for it's use
        this.Generator.Emit(OpCodes.Ldloc, result);

        // release the conditional
        this.Locals.ReleaseLocal(result);
    }

    /// <summary>
    /// Short-circuit AND: when the left side is not 1 the right side is skipped and the result is
    /// 0. Otherwise the result is (right == 1).
    /// </summary>
    internal void EmitLogicalAnd(CodeBinaryOperatorExpression binaryOp)
    {
        // pushes the result onto the stack
        LocalBuilder result = this.Locals.AcquireLocal(typeof(bool));
        Label areBothTrueLabel = this.Generator.DefineLabel();
        Label done = this.Generator.DefineLabel();

        // emit the true/false values
        this.EmitExpression(binaryOp.Left);
        this.Generator.Emit(OpCodes.Ldc_I4, 1);
        this.Generator.Emit(OpCodes.Ceq);
        this.Generator.Emit(OpCodes.Brfalse, areBothTrueLabel);

        // default is false
        this.EmitExpression(binaryOp.Right);
        this.Generator.Emit(OpCodes.Ldc_I4, 1);
        this.Generator.Emit(OpCodes.Ceq);
        this.Generator.Emit(OpCodes.Br, done);

        this.Generator.MarkLabel(areBothTrueLabel);
        this.Generator.Emit(OpCodes.Ldc_I4, 0);
        this.Generator.MarkLabel(done);

        // store the result and emit it
        this.Generator.Emit(OpCodes.Stloc, result);

        // push the conditinal onto the stack for it's use
        this.Generator.Emit(OpCodes.Ldloc, result);

        // release the conditional
        this.Locals.ReleaseLocal(result);
    }

    // the DOM cast falls into these categories:
    //
    // 1. box|unbox - said value type  (primitive) casts (int/boolean/double/strings/etc)
    // 2. typecheck - interfaces or concrete type casts
    internal void EmitCast(DomCastExpression ce)
    {
        // Pushes the operand, then converts it. A string target calls ToString. Otherwise an Unbox
        // flag unboxes or casts, a Box flag boxes the original value type, and anything else falls
        // to the numeric or reference conversion.
        this.EmitExpression(ce.Expression);

        // emit the conversion operator
        Type codeTargetType = this.Resolver.ResolveType(ce.TargetType);
        Type codeOriginalType = this.Resolver.ResolveType(ce.OriginalType);

        if (ce.ExpressionType.IsString)
        {
            // call the 'to string' method on each object
            System.Reflection.MethodInfo stringMI = null;
            if (codeOriginalType is System.Reflection.Emit.TypeBuilder)
            {
                // GetMethod is not supported on a TypeBuilder that has not been created, so
                // Object.ToString is used and the virtual call reaches any override.
                stringMI = typeof(System.Object).GetMethod("ToString", System.Type.EmptyTypes);
            }
            else
            {
                stringMI = codeOriginalType.GetMethod("ToString", System.Type.EmptyTypes);
            }
            if (codeOriginalType.IsValueType)
            {
                // Calling a method on a value type needs its address, so the value is copied to a
                // temporary and Ldloca is used.
                LocalBuilder tempObject = this.Locals.AcquireLocal(codeOriginalType);
                this.Generator.Emit(OpCodes.Stloc, tempObject);
                this.Generator.Emit(OpCodes.Ldloca, tempObject);
                this.Generator.EmitCall(OpCodes.Call, stringMI, null);
                this.Locals.ReleaseLocal(tempObject);
            }
            else
            {
                this.Generator.EmitCall(OpCodes.Callvirt, stringMI, null);
            }
        }
        else
        {
            if (ce.Unbox)
            {
                this.EmitUnbox(codeTargetType);
            }
            else
            {
                if (ce.Box)
                {
                    this.Generator.Emit(OpCodes.Box, codeOriginalType);
                }
                else
                {
                    this.EmitConversion(codeTargetType, codeOriginalType);
                }
            }
        }
    }

    /// <summary>
    /// Converts an object on the stack to codeTargetType: Unbox_Any for value types and for string,
    /// Castclass for other reference types. A mismatched runtime type throws InvalidCastException
    /// when the program runs.
    /// </summary>
    internal void EmitUnbox(Type codeTargetType)
    {
        // let C# sort out what's unboxable and what's not...
        // since we're reimplementing we don't have to make these decisions

        // store the input object into a local variable
        // and load the cast on to the stack at the end
        LocalBuilder result = this.Locals.AcquireLocal(codeTargetType);

        if (codeTargetType == typeof(int))
        {
            this.Generator.Emit(OpCodes.Unbox_Any, typeof(int));
        }
        else
        {
            if (codeTargetType == typeof(bool))
            {
                this.Generator.Emit(OpCodes.Unbox_Any, typeof(bool));
            }
            else
            {
                if (codeTargetType == typeof(double))
                {
                    this.Generator.Emit(OpCodes.Unbox_Any, typeof(double));
                }
                else
                {
                    if (codeTargetType == typeof(string))
                    {
                        // Unbox_Any on a reference type acts like Castclass.
                        this.Generator.Emit(OpCodes.Unbox_Any, typeof(string));
                    }
                    else
                    {
                        if (codeTargetType.IsValueType)
                        {
                            this.Generator.Emit(OpCodes.Unbox_Any, codeTargetType);
                        }
                        else
                        {
                            this.Generator.Emit(OpCodes.Castclass, codeTargetType);
                        }
                    }
                }
            }
        }

        // emit the cast and store in a local
        this.Generator.Emit(OpCodes.Stloc, result);

        // pop the cast onto the stack for it's use
        this.Generator.Emit(OpCodes.Ldloc, result);

        // release the reference
        this.Locals.ReleaseLocal(result);
    }

    // the DOM cast falls into two categories for CodeDom integration:
    //
    // 1. primitive - primitive cast
    // 2. typecheck - if interface or concrete type, cast to it
    internal void EmitCastExpression(CodeCastExpression ce)
    {
        this.EmitDomCast((DomCastExpression)ce);
    }

    /// <summary>
    /// Cast used for array initializers. int and bool use Conv_I4 and double uses Conv_R8, and
    /// these checks come before the value-type unbox so those primitives are converted rather than
    /// unboxed.
    /// </summary>
    internal void EmitDomCast(DomCastExpression ce)
    {
        this.EmitExpression(ce.Expression);

        // emit the conversion operator
        Type codeTargetType = this.Resolver.ResolveType(ce.TargetType);

        Type codeOriginalType = this.Resolver.ResolveType(ce.OriginalType);

        if (codeTargetType == typeof(int) || codeTargetType == typeof(bool))
        {
            this.Generator.Emit(OpCodes.Conv_I4);
            return;
        }

        if (codeTargetType == typeof(double))
        {
            this.Generator.Emit(OpCodes.Conv_R8);
            return;
        }

        // unbox - it's a value type
        if (codeTargetType.IsValueType)
        {
            this.Generator.Emit(OpCodes.Unbox_Any, codeTargetType);
            return;
        }

        // if it's a string, call the concrete object type 'ToString()'
        if (codeTargetType == typeof(string))
        {
            // ToString is looked up on the original type; on a value type it is called through the
            // address of a temporary copy.
            System.Reflection.MethodInfo stringMI = codeOriginalType.GetMethod("ToString", System.Type.EmptyTypes);

            if (codeOriginalType.IsValueType)
            {
                LocalBuilder tempObject = this.Locals.AcquireLocal(codeOriginalType);
                // call the 'to string' method on each object
                this.Generator.Emit(OpCodes.Stloc, tempObject);
                this.Generator.Emit(OpCodes.Ldloca, tempObject);
                this.Generator.EmitCall(OpCodes.Call, stringMI, null);
                this.Locals.ReleaseLocal(tempObject);
            }
            else
            {
                this.Generator.EmitCall(OpCodes.Callvirt, stringMI, null);
            }

            return;
        }

        // it's just a normal type
        this.Generator.Emit(OpCodes.Castclass, codeTargetType);
    }

    /// <summary>
    /// Same conversion order as EmitDomCast except that a string target is handled before the
    /// value-type unbox. A reference type other than string ends in Castclass.
    /// </summary>
    internal void EmitConversion(Type codeTargetType, Type codeOriginalType)
    {
        // determine the type of the input object
        if (codeTargetType == typeof(int) || codeTargetType == typeof(bool))
        {
            this.Generator.Emit(OpCodes.Conv_I4);
            return;
        }

        if (codeTargetType == typeof(double))
        {
            this.Generator.Emit(OpCodes.Conv_R8);
            return;
        }

        // if it's a string, call the concrete object type 'ToString()'
        if (codeTargetType == typeof(string))
        {
            System.Reflection.MethodInfo stringMI = codeOriginalType.GetMethod("ToString", System.Type.EmptyTypes);

            if (codeOriginalType.IsValueType)
            {
                LocalBuilder tempObject = this.Locals.AcquireLocal(codeOriginalType);
                // call the 'to string' method on each object
                this.Generator.Emit(OpCodes.Stloc, tempObject);
                this.Generator.Emit(OpCodes.Ldloca, tempObject);
                this.Generator.EmitCall(OpCodes.Call, stringMI, null);
                this.Locals.ReleaseLocal(tempObject);
            }
            else
            {
                this.Generator.EmitCall(OpCodes.Callvirt, stringMI, null);
            }

            return;
        }

        // unbox - it's a value type
        if (codeTargetType.IsValueType)
        {
            this.Generator.Emit(OpCodes.Unbox_Any, codeTargetType);
            return;
        }

        // it's just a normal type
        this.Generator.Emit(OpCodes.Castclass, codeTargetType);
    }

    /// <summary>
    /// Pushes a literal. Floating and decimal values are all widened to double, so 1.5m is pushed
    /// as 1.5 with Ldc_R8. Booleans become 0 or 1, and strings are pushed as they stand (DomPrimitive
    /// has unescaped them). Any other literal type throws NotSupportedException.
    /// </summary>
    internal void EmitPrimitive(CodePrimitiveExpression codePrimitive)
    {
        if (codePrimitive.Value is int)
        {
            this.Generator.Emit(OpCodes.Ldc_I4, (int)codePrimitive.Value);
            return;
        }

        // if its any other kind of numeric type , it's a double
        if (codePrimitive.Value is double || codePrimitive.Value is float || codePrimitive.Value is Single || codePrimitive.Value is decimal)
        {
            this.Generator.Emit(OpCodes.Ldc_R8, Convert.ToDouble(codePrimitive.Value));
            return;
        }

        if (codePrimitive.Value is string)
        {
            this.Generator.Emit(OpCodes.Ldstr, (string)codePrimitive.Value);
            return;
        }

        if (codePrimitive.Value is bool)
        {
            this.Generator.Emit(OpCodes.Ldc_I4, Convert.ToInt32(codePrimitive.Value));
            return;
        }

        throw new NotSupportedException();
    }

    /// <summary>
    /// Loads the variable or argument, or stores into it when isDest is true. It uses whatever slot
    /// FindVariable returns for the name.
    /// </summary>
    internal void EmitVariableAccess(CodeVariableReferenceExpression codeVariableReference, bool isDest)
    {
        // load the variable from the IL library
        LocalSlot localVariable = this.Locals.FindVariable(codeVariableReference.VariableName);
        if (isDest)
        {
            localVariable.EmitStore(this.Generator);
        }
        else
        {
            localVariable.EmitLoad(this.Generator);
            // A by-ref argument holds an address, so its value is read through it.
            if (localVariable is ArgumentSymbol && localVariable.Type.IsByRef)
            {
                ((ArgumentSymbol)localVariable).EmitLoadIndirect(this.Generator);
            }
        }
    }

    // emit IL for field reference expression

    internal void EmitFieldLoad(CodeFieldReferenceExpression codeFieldRef)
    {
        FieldAccessor field = this.EmitFieldAccess(codeFieldRef);
        field.EmitLoad(this.Generator);
    }

    // locates a field and creates an emitter for it

    internal FieldAccessor EmitFieldAccess(CodeFieldReferenceExpression codeFieldRef)
    {
        // it's one of the following:
        // <instance var|arg|type name>.dot.<field name> = <expression>
        // fieldname = <expression>
        DomFieldReference domField = (DomFieldReference)codeFieldRef;

        // lookup the concrete type that defines the field
        Type definingType = this.Resolver.ResolveType(domField.DefiningType, false);

        // build the field object
        FieldAccessor field = FieldAccessor.Create(definingType, domField.FieldName);

        if (domField.DefiningType.IsLibrary || domField.TargetObject is CodeTypeReferenceExpression)
        {
            ReflectionHelpers.EmitNoOp(this.Generator, definingType);
        }
        else
        {
            // load the field onto the stack
            this.EmitExpression(domField.TargetObject);
        }

        return field;
    }

    // emit IL for variable declaration statement

    internal void EmitVariableDeclaration(CodeVariableDeclarationStatement codeVarDecl)
    {
        Type codeVarType = this.Resolver.ResolveType(codeVarDecl.Type);

        LocalBuilder var = Generator.DeclareLocal(codeVarType);
        SetLocalSymbolInfo(codeVarDecl, var);

        // map the variable into the variable lookup table
        InitializedLocalSlot localVariable = Locals.DeclareLocal(codeVarDecl.Name, var);

        // load the init expression
        if (codeVarDecl.InitExpression != null)
        {
            EmitExpression(codeVarDecl.InitExpression);

            // store it in the local
            localVariable.EmitStore(Generator);
        }
    }

    /// <summary>
    /// Names a compiler temporary ("$" and its slot), which a debugger does not show. Every local
    /// gets a name, since Mono's symbol writer numbers the named locals in the order they are
    /// named: an unnamed temporary would shift the program's own variables onto the wrong slots.
    /// </summary>
    internal static LocalBuilder NameTemporary(LocalBuilder local)
    {
        local.SetLocalSymInfo("$" + local.LocalIndex);
        return local;
    }

    // give the source code some semantics for debugging

    internal void SetLocalSymbolInfo(CodeVariableDeclarationStatement stmt, LocalBuilder var)
    {
        if(! (stmt is IHasRange) || ((IHasRange)stmt).Range.IsEmpty)
        {
            var.SetLocalSymInfo(stmt.Name);
            return;
        }
        
        SourceRange range = ((IHasRange)stmt).Range;

        // SetLocalSymInfo() is overloaded
        // by default it calculates local slot and cross-checks symbol template
        // so, we should be more precise here
        int start = range.StartLocation.Offset;
        int end = start + stmt.Name.Length;

        var.SetLocalSymInfo(stmt.Name, start, end);
    }

}
