/*
 * Turns one CodeDom constructor into IL on a ConstructorBuilder of the owning TypeEmitter. The
 * constructor resolves the parameter types, defines the constructor and its parameters, registers
 * them in a MethodScope and prepares an ILEmitter that shares the same IL generator; EmitBody is
 * then called to write the body. Locals and labels that the scope and the emitter request come
 * back through DeclareLocal and DefineLabel, so they all belong to this one generator. Return
 * statements branch to endLabel, where the single ret is emitted.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics.SymbolStore;
using System.Reflection;
using System.Reflection.Emit;

using KPL.Compiler.CodeDom;
using KPL.Compiler.Parsing;

/// <summary>
/// Emits the IL of a constructor from its code dom description
/// </summary>
internal class MethodEmitter
{
    internal ConstructorBuilder builder;
    internal TypeEmitter owner;
    internal CodeMemberMethod codeMethod;
    internal TypeRegistry typeResolver;
    internal ILGenerator il;
    internal Label endLabel;
    internal MethodScope scope;
    internal Stack<ForLoopLabels> stateStack;
    internal ISymbolDocumentWriter document;
    internal ILEmitter emitter;
    internal Type[] parameterTypes;

    /// <summary>
    /// Everything the body needs is set up here, so EmitBody can run right after construction; the
    /// IL scope opened here is closed at the end of EmitBody.
    /// </summary>
    public MethodEmitter(TypeEmitter DefiningType, CodeConstructor Constructor)
    {
        owner = DefiningType;
        codeMethod = Constructor;
        typeResolver = DefiningType.Resolver;
        stateStack = new Stack<ForLoopLabels>();
        document = DefiningType.SymbolDocument;

        // resolve the parameter types
        parameterTypes = new Type[codeMethod.Parameters.Count];
        int index;
        Type parameterType;
        for (index = 0; index < codeMethod.Parameters.Count; index++)
        {
            parameterType = typeResolver.ResolveType(codeMethod.Parameters[index].Type);
            // A ref parameter becomes the by-ref form of its resolved type, for example int
            // becomes int&, and that form is used both in the constructor signature and in the
            // scope's argument entry.
            if (codeMethod.Parameters[index].Direction == FieldDirection.Ref)
            {
                parameterType = parameterType.MakeByRefType();
            }
            parameterTypes[index] = parameterType;
        }

        builder = DefiningType.DefineConstructor(Constructor, parameterTypes);
        scope = new MethodScope(new LocalDeclarer(this.DeclareLocal), new LabelFactory(DefineLabel), builder.IsStatic);

        // instance constructors have 'this' as the first argument
        int offset = builder.IsStatic ? 0 : 1;
        for (int i = 0; i < codeMethod.Parameters.Count; i++)
        {
            // For an instance constructor with parameters (a, b), a gets position 1 and b position
            // 2, leaving position 0 for the object itself; the scope stores these same positions
            // for argument loads.
            ParameterBuilder parameter = builder.DefineParameter(i + offset, ParameterAttributes.None, codeMethod.Parameters[i].Name);
            scope.DeclareArgument(parameter.Name, parameter.Position, parameterTypes[i]);
        }

        il = builder.GetILGenerator();
        il.BeginScope();
        endLabel = il.DefineLabel();
        emitter = new ILEmitter(il, typeResolver, scope, document, new LocalDeclarer(this.DeclareLocal), new LabelFactory(DefineLabel));
        // Return statements in the body are emitted as jumps to this label instead of their own
        // ret; EmitBody marks it just before the method's only ret.
        emitter.ReturnLabel = endLabel;
    }

    /// <summary>
    /// Gets the constructor builder
    /// </summary>
    public ConstructorBuilder Builder
    {
        get
        {
            return builder;
        }
    }

    /// <summary>
    /// Gets the name of the constructor
    /// </summary>
    public string Name
    {
        get
        {
            return builder.Name;
        }
    }

    internal Type[] ParameterTypes
    {
        get
        {
            return parameterTypes;
        }
    }

    internal Type ReturnType
    {
        get
        {
            return builder.ReturnType;
        }
    }

    internal CodeMemberMethod CodeMethod
    {
        get
        {
            return codeMethod;
        }
    }

    /// <summary>
    /// Emits the base call, the field initializers and the statements
    /// </summary>
    internal void EmitBody()
    {
        emitter.MarkSourceRange(codeMethod);
        // Reference-type instance constructors first load the new object and call the
        // parameterless object constructor; value types and static constructors skip this.
        if (!owner.TypeBuilder.IsValueType && !builder.IsStatic)
        {
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(object).GetConstructor(Type.EmptyTypes));
        }

        // Field initializers run before the constructor's own statements, in the order the owner
        // lists its field definitions; fields without an initializer are left untouched.
        for (int i = 0; i < owner.FieldDefinitions.Count; i++)
        {
            CodeMemberField field = owner.FieldDefinitions[i];
            if (field.InitExpression != null)
            {
                this.EmitFieldInitializer(field);
            }
        }

        for (int i = 0; i < codeMethod.Statements.Count; i++)
        {
            emitter.EmitStatement(codeMethod.Statements[i]);
        }

        // The end label is marked after all statements so that early returns land on the ret
        // below.
        il.MarkLabel(endLabel);
        il.Emit(OpCodes.Ret);
        il.EndScope();
    }

    internal void EmitFieldInitializer(CodeMemberField field)
    {
        SourceRange range;
        if (field is IHasRange)
        {
            range = ((IHasRange)field).Range;
            // Adds one to each line and column because sequence points count from one; nothing is
            // marked when the range is empty or there is no symbol document.
            if (!range.IsEmpty && document != null)
            {
                il.MarkSequencePoint(document, range.StartLine + 1, range.StartColumn + 1, range.EndLine + 1, range.EndColumn + 1);
            }
        }

        FieldBuilder fieldBuilder = this.FindField(field.Name);
        // For an instance field the object reference goes on the stack before the value, the order
        // stfld expects; a static field needs only the value for stsfld.
        if (!fieldBuilder.IsStatic)
        {
            il.Emit(OpCodes.Ldarg_0);
        }
        emitter.EmitExpression(field.InitExpression);
        il.Emit(fieldBuilder.IsStatic ? OpCodes.Stsfld : OpCodes.Stfld, fieldBuilder);
    }

    internal FieldBuilder FindField(string name)
    {
        // Returns the first builder whose name matches exactly; a name with no builder throws
        // IndexOutOfRangeException.
        for (int i = 0; i < owner.Fields.Count; i++)
        {
            if (owner.Fields[i].Name == name)
            {
                return owner.Fields[i];
            }
        }
        throw new IndexOutOfRangeException();
    }

    public override string ToString()
    {
        return codeMethod.ToString();
    }

    /// <summary>
    /// Handed to the scope and the emitter as a delegate, so every local they declare comes from
    /// this generator and passes through ILEmitter.NameTemporary.
    /// </summary>
    internal LocalBuilder DeclareLocal(Type type)
    {
        return ILEmitter.NameTemporary(il.DeclareLocal(type));
    }

    internal Label DefineLabel()
    {
        return il.DefineLabel();
    }
}
