/*
 * Builds one method of a type being compiled, turning its parse subtree into a CodeDOM method with
 * a name, access attributes, a return type, parameters and statements. The constructor derives the
 * name and attributes from the node, then ResolveReturnType sets the return type and resolves the
 * parameters. BuildBody reads that return type, converts the statements and runs the checks.
 * Parameters and locals go into a DomLocals instance that is also handed to the BuildContext
 * creating the statements, so name lookups in the body share that scope stack. Problems found in
 * the source are added to the parent type's error and warning lists.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom
{
    [Serializable()]
    public class DomMethodBuilder : CodeMemberMethod, IReferenceTarget, ITypedObject, IHasExtendedRange, IHasRange, IExposesDefiningType
    {
        private CompileErrorList Errors;
        private CompileErrorList Warnings;
        private bool IsEntryPoint;
        private BuildContext context;
        private ParseNode Node;
        private DomTypeResolver Resolver;
        private DomLocals Locals;
        private DomTypeBuilder Parent;
        private bool isAbstract;
        private bool isOperator;
        private bool isPropertyMethod;

        /// <summary>
        /// Always throws, because a builder needs its parent type and its parse node.
        /// </summary>
        public DomMethodBuilder()
        {
            throw new NotSupportedException();
        }

        internal DomMethodBuilder(DomTypeBuilder parent, ParseNode node)
        {
            Parent = parent;
            Locals = new DomLocals();
            Node = node;
            Resolver = parent.TypeResolver;
            IsEntryPoint = false;
            Errors = parent.GetCompileErrors();
            this.Warnings = parent.WarningList;

            // The context points back at this method, its type and its scope, so statements built
            // through it resolve names against Locals.
            context = new BuildContext(parent);
            context.Parent = this.Locals;
            context.Method = this;
            context.Type = parent;
            this.Attributes = MemberAttributes.Public;

            // Stays empty except for property accessors, which get "get_" or "set_".
            string prefix = "";

            if (node != null)
            {
                ParseNode identifierNode = null;

                // The Start method is always the entry point. Without a method or function header
                // its name is read by position: when the second child is the word "method" the
                // identifier is the third child, otherwise it is the second.
                if (node.Key == SymbolKey.StartMethod)
                {
                    ParseNode funcStart = node.SelectFirst(SymbolKey.MethodStart, SymbolKey.FunctionStart);
                    if (funcStart == null)
                    {
                        if (Utilities.CompareCaseInsensitive(node.Nodes[1].Text, "method") == 0)
                            identifierNode = node.Nodes[2];
                        else
                            identifierNode = node.Nodes[1];
                    }
                    else
                        identifierNode = funcStart.SelectFirst(SymbolKey.Identifier);

                    IsEntryPoint = true;
                }
                else if (node.Key == SymbolKey.PropertyGetMethod)
                {
                    // Accessors take the name of the property declaration two levels up, so the
                    // getter of a property Size becomes get_Size.
                    identifierNode = node.Parent.Parent.Nodes[0].SelectFirst(SymbolKey.Identifier);
                    prefix = "get_";
                    this.isPropertyMethod = true;
                }
                else if (node.Key == SymbolKey.PropertySetMethod)
                {
                    identifierNode = node.Parent.Parent.Nodes[0].SelectFirst(SymbolKey.Identifier);
                    prefix = "set_";
                    this.isPropertyMethod = true;
                }
                else
                {
                    // A regular method named main, in any letter case, also becomes the entry
                    // point.
                    ParseNode funcStart = node.SelectFirst(SymbolKey.MethodStart, SymbolKey.FunctionStart);
                    identifierNode = funcStart.SelectFirst(SymbolKey.Identifier);
                    if (String.Compare(identifierNode.Text, "main", true) == 0)
                        IsEntryPoint = true;

                    // every method except the Start method may be preceded by an access modifier
                    ParseNode accessMod = node.SelectFirst(SymbolKey.AccessModifier);
                    if (accessMod != null)
                    {
                        // Private in an interface is reported and leaves the attributes at Public.
                        // Elsewhere a private method is also marked Final, so it cannot be
                        // overridden.
                        if (String.Compare(accessMod.Text, "public", true) == 0)
                            this.Attributes = MemberAttributes.Public;
                        else if (String.Compare(accessMod.Text, "private", true) == 0)
                        {
                            if (parent.IsInterface)
                                this.Errors.Add(accessMod, "InterfacePrivateAccess", StringResources.GetString("Compiler", "InterfacePrivateAccess", "The 'Private' keyword cannot be used in an Interface", new object[0]));
                            else
                            this.Attributes = MemberAttributes.Private | MemberAttributes.Final;
                        }
                    }
                    else
                        this.Attributes = MemberAttributes.Public;
                }

                // An entry point is always emitted as Run whatever its source name, and the
                // reserved-word check below runs on the emitted name.
                if(!IsEntryPoint)
                    this.Name = prefix + identifierNode.Terminal.Text;
                else
                    this.Name = "Run";
                if (GrammarDefinition.IsReservedWord(Name))
                    Errors.Add(identifierNode, "ReservedWord", StringResources.GetString("Compiler", "ReservedWord", String.Format("'{0}' is a reserved keyword", Name), new object[0]));
            }

            // Interface members are marked abstract, which also makes IsVirtual true.
            if (parent.IsInterface)
                this.isAbstract = true;
        }

        public bool IsFunction
        {
            // Operators always count as functions. Any other method counts as one only when its
            // return type is set and is not void.
            get { return isOperator || (ReturnType != null && !ReturnType.Equals(DomTypeResolver.voidType)); }
        }

        public bool IsOperator
        {
            get { return isOperator; }
        }

        public bool IsEntryPointMethod
        {
            get { return IsEntryPoint; }
        }

        public bool IsVirtual
        {
            get
            {
                // True for abstract methods and for methods with implementation types. A
                // parameterless ToString returning string also counts, and reading the property
                // rewrites its name to the exact casing ToString.
                if (isAbstract || ImplementationTypes.Count > 0)
                    return true;
                if (String.Compare("ToString", Name, true) == 0 && Parameters.Count == 0 &&
                    DomTypeResolver.IsSameType(ReturnType, DomTypeResolver.stringType))
                {
                    Name = "ToString";
                    return true;
                }
                return false;
            }
            // Setting true marks the method abstract. Setting false clears only that flag, so the
            // other cases above still apply.
            set { isAbstract = value; }
        }

        internal DomTypeBuilder Type
        {
            get { return Parent; }
        }

        internal DomLocals Scope
        {
            get { return Locals; }
        }

        internal DomTypeResolver TypeResolver
        {
            get { return Resolver; }
        }

        internal CompileErrorList GetErrors()
        {
            return Errors;
        }

        internal CompileErrorList GetWarnings()
        {
            return Warnings;
        }

        internal bool GetSettled()
        {
            return settled;
        }

        internal void SetSettled(bool value)
        {
            settled = value;
        }

        internal ParseNode ParseTree
        {
            get { return Node; }
        }

        /// <summary>
        /// Without a return type declaration the method is void. Parameters are resolved here too,
        /// so this one call prepares the signature before BuildBody. With no parse node nothing is
        /// resolved.
        /// </summary>
        internal void ResolveReturnType()
        {
            if (Node == null)
                return;

            ParseNode node = Node.SelectFirst(SymbolKey.ParamOrReturnTypeDeclaration);

            if (node == null)
                ReturnType = DomTypeResolver.voidType;
            else
                ReturnType = DomTypeReference.FromParseNode(context, node);

            ResolveParameters();
        }

        internal void ResolveParameters()
        {
            // Parameters sit either directly under the list node or one level down inside
            // ParameterItems groups; deeper levels are not searched.
            ParseNode parameters = Node.SelectFirst(SymbolKey.Parameters);
            if (parameters == null)
                return;
            for (int i = 0; i < parameters.Nodes.Count; i++)
            {
                ParseNode node = parameters.Nodes[i];
                if (node.Key == SymbolKey.Parameter)
                    AddParameter(node);
                else if (node.Key == SymbolKey.ParameterItems)
                {
                    for (int j = 0; j < node.Nodes.Count; j++)
                    {
                        if (node.Nodes[j].Key == SymbolKey.Parameter)
                            AddParameter(node.Nodes[j]);
                    }
                }
            }
        }

        /// <summary>
        /// A name that is already declared or is reserved is reported as a duplicate and the
        /// parameter is dropped. A name the context reports as in scope is dropped with no error. A
        /// ByRef parameter on a property accessor is reported but still added.
        /// </summary>
        internal void AddParameter(ParseNode parameter)
        {
            ParseNode nameNode = parameter.SelectFirst(SymbolKey.Identifier);
            string name = nameNode.Terminal.Text;

            if (this.Locals.IsNameInUse(name))
            {
                Errors.Add(nameNode, "DuplicateParameterDeclaration", 
                    StringResources.GetString("Compiler", "DuplicateParameterDeclaration", "A parameter with this name has already been defined", new object[0]));
                return;
            }

            if (context.IsInScope(name))
                return;

            DomParameterBuilder param = new DomParameterBuilder(this, parameter);

            if (param.IsByReference && isPropertyMethod)
                Errors.Add(parameter, "InvalidByRefInProperty", StringResources.GetString("Compiler", "InvalidByRefInProperty", "Property methods cannot have ByRef parameters", new object[0]));

            // The parameter is added to the scope, for lookups and unused checks, and to the
            // CodeDOM parameter list that gets emitted.
            this.Locals.AddParameter(param);
            this.Parameters.Add(param);
        }

        /// <summary>
        /// For a function Area in type Shape this gives "Function Shape.Area()" followed by " As "
        /// and the return type's text. Parameters are never listed.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder output = new System.Text.StringBuilder();
            if (IsFunction)
                output.Append("Function ");
            else
                output.Append("Method ");

            output.Append(Parent.Name + "." + Name + "()");

            if (IsFunction)
                output.Append(" As " + ReturnType.ToString());

            return output.ToString();
        }

        internal void BuildBody()
        {
            if (Node == null)
                return;

            // The entry point must be void and take no parameters. This check reads the return
            // type, so ResolveReturnType has to run first.
            if (this.IsEntryPoint)
            {
                if(!ExpressionType.IsVoid || Parameters.Count != 0)
                    Errors.Add(Node, "InvalidEntryPoint", StringResources.GetString("Compiler", "InvalidEntryPoint", "The start method cannot have parameters or return a value", new object[0]));
            }

            // Parameter expressions are created before any statement, so statements can refer to
            // them.
            for (int i = 0; i < Parameters.Count; i++)
            {
                ((DomParameterBuilder)Parameters[i]).CreateExpression(this.context);
            }

            ParseNode block = Node.SelectFirst(SymbolKey.Statements);
            // An interface member with any statement gets one error, at its first statement, and
            // none of its statements are built.
            if (Parent.IsInterface && block.Nodes.Count > 0)
                Errors.Add(block.Nodes[0], "InterfaceMemberCannotContainCode", StringResources.GetString("Compiler", "InterfaceMemberCannotContainCode", "An Interface cannot contain executable code", new object[0]));
            else
            {
                for (int i = 0; i < block.Nodes.Count; i++)
                {
                    CodeStatement statement = context.CreateStatement(block.Nodes[i]);
                    if (statement != null)
                        Statements.Add(statement);
                }
            }

            // Return paths are checked only after all statements exist, since the check scans the
            // finished list.
            if (this.IsFunction && !Parent.IsInterface)
                CheckFunctionReturns();

            if (!Parent.IsInterface)
            {
                List<DomParameterBuilder> p = Locals.GetUnusedParameters();
                for (int i = 0; i < p.Count; i++)
                {
                    DomParameterBuilder param = p[i];
                    // A warning is skipped where an error already overlaps the declaration, so one
                    // problem is not reported twice.
                    if (!Errors.IntersectsAnyError(param.Range))
                        this.Warnings.Add(param.Node, "UnusedParameter", StringResources.GetString("Compiler", "UnusedParameter", "Parameter {0} is never used", new object[] { param.Name }));
                }

                List<DomVariableDeclaration> locals = Locals.GetUnusedVariables();
                for (int i = 0; i < locals.Count; i++)
                {
                    DomVariableDeclaration local = locals[i];
                    if (!Errors.IntersectsAnyError(local.Range))
                        this.Warnings.Add(local.Node, "UnusedLocal", StringResources.GetString("Compiler", "UnusedLocal", "Local variable {0} is never used", new object[] { local.Name }));
                }

                // Appends a line marker built from the method's last child node.
                Statements.Add(new DomDebugLineInfo(Node.Nodes[Node.Nodes.Count - 1]));
            }
        }

        /// <summary>
        /// Scans only the top-level statements. A condition statement sets the flag from whether
        /// all its branches return a value, and a return statement sets it when it carries a value.
        /// Each such statement overwrites the flag, so the last one in the list decides. Loops and
        /// try blocks only record that branching occurred.
        /// </summary>
        internal void CheckFunctionReturns()
        {
            bool hasReturn = false;
            bool hasCondition = false;
            for (int i = 0; i < Statements.Count; i++)
            {
                CodeStatement st = Statements[i];
                if (st is DomConditionStatement)
                {
                    hasCondition = true;
                    DomConditionStatement st2 = (DomConditionStatement)st;
                    hasReturn = st2.AllPathsReturnValue;
                }
                else if (st is CodeIterationStatement)
                    hasCondition = true;
                else if (st is CodeTryCatchFinallyStatement)
                    hasCondition = true;
                else if (st is CodeMethodReturnStatement)
                {
                    hasReturn = ((CodeMethodReturnStatement)st).Expression != null;
                }
            }

            // With any condition, loop or try present the error says not all paths return a value;
            // otherwise it says no value is returned.
            if (!hasReturn)
            {
                if (hasCondition)
                    Errors.Add(Node, "PathWithoutReturnValue", StringResources.GetString("Compiler", "PathWithoutReturnValue", "All paths of Function {0}() do not return a value", new object[] { Name }));
                else
                    Errors.Add(Node, "NoValueReturned", StringResources.GetString("Compiler", "NoValueReturned", "Function {0}() does not return a value", new object[] { Name }));
            }
        }

        /// <summary>
        /// Builds a return of the return type's initializer, with its range set to the method's
        /// last child node.
        /// </summary>
        internal DomReturnStatement CreateReturnStatement()
        {
            DomReturnStatement rst = new DomReturnStatement(ExpressionType.CreateInitializer(context), ExpressionType);
            ((ISettableRange)rst).SetRange(Node.Nodes[Node.Nodes.Count - 1]);
            return rst;
        }

        public DomTypeReference ExpressionType
        {
            get { return (DomTypeReference)ReturnType; }
        }

        /// <summary>
        /// Empty when there is no parse node.
        /// </summary>
        public SourceRange Range
        {
            get
            {
                if (Node == null)
                    return SourceRange.Empty;
                return Node.Range;
            }
        }

        public SourceRange ExtendedRange
        {
            get
            {
                if (Node == null)
                    return SourceRange.Empty;
                return Node.ExtendedRange;
            }
        }

        /// <summary>
        /// Gives the parent type's reference, not the type builder itself.
        /// </summary>
        public DomTypeReference DefiningType
        {
            get { return Parent.Reference; }
        }

        bool settled;
    }
}
