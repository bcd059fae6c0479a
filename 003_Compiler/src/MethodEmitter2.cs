/*
 * Builds one method's IL from its code dom description. The constructor resolves the parameter and
 * return types through the type registry, lets the TypeEmitter define the builder, and registers
 * each parameter in a MethodScope. EmitBody later writes the statements through an ILEmitter. Both
 * the scope and the ILEmitter declare locals and labels through this class's DeclareLocal and
 * DefineLabel, which use the ILGenerator that EmitBody creates. So those callbacks must not run
 * before EmitBody has started.
 */
using System;
using System.CodeDom;
using System.Diagnostics.SymbolStore;
using System.Reflection;
using System.Reflection.Emit;

using KPL.Compiler.CodeDom;

/// <summary>
/// Emits the IL of a method (or a property accessor or an operator) from its code dom
/// description
/// </summary>
internal class MethodEmitter2
{
    internal MethodBuilder builder;
    internal TypeEmitter owner;
    internal CodeMemberMethod codeMethod;
    internal TypeRegistry typeResolver;
    internal ILGenerator il;
    internal Label endLabel;
    internal MethodScope scope;
    internal ISymbolDocumentWriter document;
    internal ILEmitter emitter;
    internal Type[] parameterTypes;
    internal Type returnType;

    public MethodEmitter2(TypeEmitter DefiningType, CodeMemberMethod Method)
    {
        owner = DefiningType;
        codeMethod = Method;
        typeResolver = DefiningType.Resolver;
        document = DefiningType.SymbolDocument;

        // resolve the parameter types
        parameterTypes = new Type[codeMethod.Parameters.Count];
        for (int index = 0; index < codeMethod.Parameters.Count; index++)
        {
            Type parameterType = typeResolver.ResolveType(codeMethod.Parameters[index].Type);
            if (codeMethod.Parameters[index].Direction == FieldDirection.Ref)
            {
                // A ref parameter of type T is declared as the by-ref type T&, so the IL passes an
                // address rather than a value.
                parameterType = parameterType.MakeByRefType();
            }
            parameterTypes[index] = parameterType;
        }
        returnType = typeResolver.ResolveType(codeMethod.ReturnType);

        // TypeEmitter.DefineMethod gives the name and attributes only
        builder = DefiningType.DefineMethod(Method);
        // The signature is set here, after DefineMethod; the parameter names and the IL generator
        // below depend on it being complete.
        builder.SetParameters(parameterTypes);
        builder.SetReturnType(returnType);
        // The delegates read il, which stays null until EmitBody runs, so this scope can only hand
        // out locals once the body is being emitted.
        scope = new MethodScope(new LocalDeclarer(this.DeclareLocal), new LabelFactory(DefineLabel), builder.IsStatic);

        // instance methods have 'this' as argument 0
        int offset = builder.IsStatic ? 0 : 1;
        for (int i = 0; i < codeMethod.Parameters.Count; i++)
        {
            // DefineParameter counts from 1, because position 0 is the return value. The IL index
            // is shifted only for instance methods. For example, the second parameter (i = 1) is
            // IL argument 2 in an instance method and IL argument 1 in a static one.
            builder.DefineParameter(i + 1, ParameterAttributes.None, codeMethod.Parameters[i].Name);
            scope.DeclareArgument(codeMethod.Parameters[i].Name, i + offset, parameterTypes[i]);
        }
    }

    public MethodInfo Method
    {
        get
        {
            return builder;
        }
    }

    internal MethodBuilder GetBuilder()
    {
        return builder;
    }

    internal MethodInfo GetMethodInfo()
    {
        return builder;
    }

    internal CodeMemberMethod GetMemberMethod()
    {
        return codeMethod;
    }

    internal Type[] GetParameterTypes()
    {
        return parameterTypes;
    }

    /// <summary>
    /// Emits the statements; every return branches to one ret at the end, which loads the result
    /// of a function.
    /// </summary>
    internal void EmitBody()
    {
        // interface members have no body
        if (builder.IsAbstract)
        {
            return;
        }

        il = builder.GetILGenerator();
        il.BeginScope();
        endLabel = il.DefineLabel();
        emitter = new ILEmitter(il, typeResolver, scope, document, new LocalDeclarer(this.DeclareLocal), new LabelFactory(DefineLabel));
        emitter.ReturnLabel = endLabel;
        if (returnType != typeof(void))
        {
            // Only functions get this local. Each return stores into it and jumps to endLabel, and
            // a void method's end holds just ret.
            emitter.ReturnValueLocal = DeclareLocal(returnType);
        }

        emitter.MarkSourceRange(codeMethod);
        for (int i = 0; i < codeMethod.Statements.Count; i++)
        {
            emitter.EmitStatement(codeMethod.Statements[i]);
        }

        // The label is marked after the last statement, so falling off the end and every early
        // return reach the same ret.
        il.MarkLabel(endLabel);
        if (emitter.ReturnValueLocal != null)
        {
            il.Emit(OpCodes.Ldloc, emitter.ReturnValueLocal);
        }
        il.Emit(OpCodes.Ret);
        il.EndScope();
    }

    internal LocalBuilder DeclareLocal(Type type)
    {
        return ILEmitter.NameTemporary(il.DeclareLocal(type));
    }

    internal Label DefineLabel()
    {
        return il.DefineLabel();
    }
}
