/*
 * Wraps one reflected type that carries ExtensionAttribute, decides which of its constructors,
 * fields, properties, methods and operators can be exposed, and can describe them as a CodeDom
 * type declaration. The constructor reads the attributes and fills each member list once, sorted
 * by its comparer; the IsStaticClass flag drives that filtering, because fields, methods and
 * property accessors are kept only when their static-ness matches it. After loading,
 * RemoveUnsupportedMembers can prune members whose types are neither basic nor accepted by
 * LibraryManager, and BuildTypeDeclaration turns the current lists into a CodeTypeDeclaration,
 * which the CodeDom lookups and IsMemberGlobal then scan. Name lookups compare case-insensitively
 * and return the first match in sorted order, while overload lookups match parameter types by full
 * name or by Type equality.
 */
namespace KPL.Extensibility.Libraries {
    public class ExtensionType : System.IComparable<ExtensionType> {
        internal System.Reflection.Assembly sourceAssembly;
        internal System.Type targetType;
        internal ExtensionAttribute extensionAttribute;
        /// <summary>
        /// User-defined operator methods declared on the wrapped type itself; read only by the
        /// GetOperator and GetExplicitOperator lookups and never pruned or emitted into the CodeDom
        /// declaration.
        /// </summary>
        internal System.Collections.Generic.List<System.Reflection.MethodInfo> operatorMethods;
        internal System.Collections.Generic.List<System.Reflection.MethodInfo> publicMethods;
        internal System.Collections.Generic.List<System.Reflection.FieldInfo> publicFields;
        internal System.Collections.Generic.List<System.Reflection.PropertyInfo> publicProperties;
        internal System.Collections.Generic.List<System.Reflection.ConstructorInfo> constructors;
        /// <summary>
        /// Null until BuildTypeDeclaration runs, so the CodeDom lookups that go through
        /// TypeDeclaration throw before then.
        /// </summary>
        internal System.CodeDom.CodeTypeDeclaration codeDeclaration;
        /// <summary>
        /// Set only by RegisterCleanupMethod when a CleanupAttribute method is public, static and
        /// returns void; if several qualify, the last one enumerated wins.
        /// </summary>
        internal System.Reflection.MethodInfo cleanupTarget;
        /// <summary>
        /// Copied from ExtensionAttribute.IsStaticClass; it decides both which members pass the
        /// load filters and what scope GetMemberScope reports.
        /// </summary>
        internal bool staticMembers;
        /// <summary>
        /// The declared namespace unless NamespaceAliasAttribute overrides it; Namespace, FullName
        /// and CompareTo use this value, while ToString uses the real namespace.
        /// </summary>
        internal string aliasNamespace;
        public ExtensionType(System.Type type) {
            targetType = type;
            sourceAssembly = type.Assembly;
            aliasNamespace = type.Namespace;
            if (type.IsDefined(typeof(NamespaceAliasAttribute), false)) {
                NamespaceAliasAttribute alias = (NamespaceAliasAttribute)type.GetCustomAttributes(typeof(NamespaceAliasAttribute), false)[0];
                aliasNamespace = alias.Alias;
            }
            // The type must carry ExtensionAttribute: indexing [0] on an empty attribute array
            // throws here.
            extensionAttribute = (ExtensionAttribute)type.GetCustomAttributes(typeof(ExtensionAttribute), false)[0];
            // Must be set before the loaders run, because LoadFields, LoadMethods and
            // LoadProperties compare member static-ness against it.
            staticMembers = extensionAttribute.IsStaticClass;
            // Each loader except LoadFields catches and logs its own exceptions, which can leave
            // that list empty, partly filled or unsorted, while a failure in LoadFields propagates
            // out of the constructor.
            LoadConstructors(targetType);
            LoadFields(targetType);
            LoadMethods(targetType);
            LoadProperties(targetType);
            LoadOperators(targetType);
        }
        public System.Reflection.MethodInfo CleanupMethod {
            get {
                return cleanupTarget;
            }
        }
        public bool IsStaticClass {
            get {
                return staticMembers;
            }
        }
        public string Name {
            get {
                return targetType.Name;
            }
        }
        public string FullName {
            get {
                return Namespace + "." + Name;
            }
        }
        public System.Type ReflectedType {
            get {
                return targetType;
            }
        }
        public System.CodeDom.CodeTypeDeclaration TypeDeclaration {
            get {
                return codeDeclaration;
            }
        }
        public string Namespace {
            get {
                return aliasNamespace;
            }
        }
        public System.Collections.Generic.List<System.Reflection.PropertyInfo> Properties {
            get {
                return publicProperties;
            }
        }
        public System.Collections.Generic.List<System.Reflection.MethodInfo> Methods {
            get {
                return publicMethods;
            }
        }
        public System.Collections.Generic.List<System.Reflection.FieldInfo> Fields {
            get {
                return publicFields;
            }
        }
        public System.Reflection.Assembly DeclaringAssembly {
            get {
                return sourceAssembly;
            }
        }
        /// <summary>
        /// Collects fields, methods and properties whose scope equals the argument, then re-sorts
        /// the combined list with MemberInfoComparer. For a non-static extension every member
        /// reports Instance, so asking for Global yields an empty list.
        /// </summary>
        public System.Collections.Generic.List<System.Reflection.MemberInfo> GetMembers(MemberScope visibility) {
            System.Collections.Generic.List<System.Reflection.MemberInfo> members = new System.Collections.Generic.List<System.Reflection.MemberInfo>();
            members.AddRange(GetFieldMembers(visibility));
            members.AddRange(GetMethodMembers(visibility));
            members.AddRange(GetPropertyMembers(visibility));
            members.Sort(new global::MemberInfoComparer());
            return members;
        }
        /// <summary>
        /// Searches methods, then properties, then fields, returning the first case-insensitive
        /// name match, so a method hides a property or field of the same name and an overloaded
        /// name yields the first overload in sorted order.
        /// </summary>
        public System.Reflection.MemberInfo GetMember(string memberName) {
            for (int methodIndex = 0; methodIndex < publicMethods.Count; methodIndex++) {
                if (string.Compare(publicMethods[methodIndex].Name, memberName, true) == 0) {
                    return publicMethods[methodIndex];
                }
            }
            for (int propertyIndex = 0; propertyIndex < publicProperties.Count; propertyIndex++) {
                if (string.Compare(publicProperties[propertyIndex].Name, memberName, true) == 0) {
                    return publicProperties[propertyIndex];
                }
            }
            for (int fieldIndex = 0; fieldIndex < publicFields.Count; fieldIndex++) {
                if (string.Compare(publicFields[fieldIndex].Name, memberName, true) == 0) {
                    return publicFields[fieldIndex];
                }
            }
            return null;
        }
        /// <summary>
        /// The operator name is compared case-sensitively, while return and parameter types are
        /// compared by full name ignoring case; for example ("op_Explicit", "System.Double",
        /// "System.Int32") finds a one-parameter conversion from double to int.
        /// </summary>
        public System.Reflection.MethodInfo GetExplicitOperator(string operatorMethodName, string fromType, string returnType) {
            for (int index = 0; index < operatorMethods.Count; index++) {
                System.Reflection.MethodInfo method = operatorMethods[index];
                if (method.Name == operatorMethodName && string.Compare(method.ReturnType.FullName, returnType, true) == 0) {
                    System.Reflection.ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 1 && string.Compare(parameters[0].ParameterType.FullName, fromType, true) == 0) {
                        return method;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Ignores the source type and returns the first operator with this name and return type,
        /// so when several conversions share a target the sorted order decides.
        /// </summary>
        public System.Reflection.MethodInfo GetExplicitOperator(string operatorMethodName, string returnType) {
            for (int index = 0; index < operatorMethods.Count; index++) {
                System.Reflection.MethodInfo method = operatorMethods[index];
                if (method.Name == operatorMethodName && string.Compare(method.ReturnType.FullName, returnType, true) == 0) {
                    return method;
                }
            }
            return null;
        }
        /// <summary>
        /// Matches by exact operator name and by parameter count, then compares each parameter's
        /// full type name ignoring case; ("op_Addition", "Ns.Vec", "Ns.Vec") needs exactly two
        /// parameters of that type.
        /// </summary>
        public System.Reflection.MethodInfo GetOperator(string operatorMethodName, params string[] parameterTypes) {
            for (int index = 0; index < operatorMethods.Count; index++) {
                System.Reflection.MethodInfo method = operatorMethods[index];
                if (method.Name == operatorMethodName) {
                    System.Reflection.ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == parameterTypes.Length) {
                        bool matches = true;
                        for (int parameterIndex = 0; parameterIndex < parameters.Length; parameterIndex++) {
                            if (string.Compare(parameters[parameterIndex].ParameterType.FullName, parameterTypes[parameterIndex], true) != 0) {
                                matches = false;
                                break;
                            }
                        }
                        if (matches) {
                            return method;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The name match ignores case, but each parameter type must be the very same Type object
        /// position by position, so no widening or base-type match is attempted.
        /// </summary>
        public System.Reflection.MemberInfo GetMethod(string name, System.Type[] parameterTypes) {
            for (int index = 0; index < Methods.Count; index++) {
                System.Reflection.MethodInfo method = Methods[index];
                if (string.Compare(method.Name, name, true) == 0) {
                    System.Reflection.ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == parameterTypes.Length) {
                        bool matches = true;
                        for (int parameterIndex = 0; parameterIndex < parameterTypes.Length; parameterIndex++) {
                            if (!parameters[parameterIndex].ParameterType.Equals(parameterTypes[parameterIndex])) {
                                matches = false;
                                break;
                            }
                        }
                        if (matches) {
                            return method;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Matches the CodeDom method by exact-case name and parameter count only, so two overloads
        /// with equal arity resolve to whichever was added first.
        /// </summary>
        public System.CodeDom.CodeMemberMethod GetMethod(System.Reflection.MethodInfo Method) {
            for (int index = 0; index < TypeDeclaration.Members.Count; index++) {
                System.CodeDom.CodeTypeMember member = TypeDeclaration.Members[index];
                if (member is System.CodeDom.CodeMemberMethod) {
                    System.CodeDom.CodeMemberMethod codeMethod = (System.CodeDom.CodeMemberMethod)member;
                    if (codeMethod.Name == Method.Name) {
                        System.Reflection.ParameterInfo[] parameters = Method.GetParameters();
                        if (parameters.Length == codeMethod.Parameters.Count) {
                            return codeMethod;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// CodeConstructor derives from CodeMemberMethod and constructors are named after the type,
        /// so asking for the type's name also returns the constructors, after any method of that
        /// name.
        /// </summary>
        public System.Collections.Generic.List<System.CodeDom.CodeMemberMethod> GetMethods(string MethodName) {
            System.Collections.Generic.List<System.CodeDom.CodeMemberMethod> methods = new System.Collections.Generic.List<System.CodeDom.CodeMemberMethod>();
            for (int index = 0; index < TypeDeclaration.Members.Count; index++) {
                if (string.Compare(TypeDeclaration.Members[index].Name, MethodName, true) == 0 && TypeDeclaration.Members[index] is System.CodeDom.CodeMemberMethod) {
                    methods.Add((System.CodeDom.CodeMemberMethod)TypeDeclaration.Members[index]);
                }
            }
            return methods;
        }
        /// <summary>
        /// Returns the first member whose name matches ignoring case; fields and properties are
        /// skipped by the type test even when they come earlier in Members.
        /// </summary>
        public System.CodeDom.CodeMemberMethod GetMethod(string MethodName) {
            for (int index = 0; index < TypeDeclaration.Members.Count; index++) {
                if (string.Compare(TypeDeclaration.Members[index].Name, MethodName, true) == 0 && TypeDeclaration.Members[index] is System.CodeDom.CodeMemberMethod) {
                    return (System.CodeDom.CodeMemberMethod)TypeDeclaration.Members[index];
                }
            }
            return null;
        }
        /// <summary>
        /// Dispatches on the CodeDom member kind; a constructor counts as a method and, having no
        /// matching reflected method, yields false, as do member kinds not handled here.
        /// </summary>
        public bool IsMemberGlobal(System.CodeDom.CodeTypeMember member) {
            if (member is System.CodeDom.CodeMemberMethod) {
                return IsMemberGlobal((System.CodeDom.CodeMemberMethod)member);
            }
            if (member is System.CodeDom.CodeMemberField) {
                return IsMemberGlobal((System.CodeDom.CodeMemberField)member);
            }
            return member is System.CodeDom.CodeMemberProperty && IsMemberGlobal((System.CodeDom.CodeMemberProperty)member);
        }
        /// <summary>
        /// Uses the first reflected method with the same exact-case name, so all overloads share
        /// that method's scope; a non-static extension always answers false.
        /// </summary>
        public bool IsMemberGlobal(System.CodeDom.CodeMemberMethod member) {
            for (int index = 0; index < publicMethods.Count; index++) {
                if (publicMethods[index].Name == member.Name) {
                    return GetMemberScope(publicMethods[index]) == MemberScope.Global;
                }
            }
            return false;
        }
        public bool IsMemberGlobal(System.CodeDom.CodeMemberField member) {
            for (int index = 0; index < publicFields.Count; index++) {
                if (publicFields[index].Name == member.Name) {
                    return GetMemberScope(publicFields[index]) == MemberScope.Global;
                }
            }
            return false;
        }
        public bool IsMemberGlobal(System.CodeDom.CodeMemberProperty member) {
            for (int index = 0; index < publicProperties.Count; index++) {
                if (publicProperties[index].Name == member.Name) {
                    return GetMemberScope(publicProperties[index]) == MemberScope.Global;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds fields, properties, methods and constructors in that order, which is the order the
        /// name lookups scan. It reflects the lists as they stand at call time and replaces any
        /// earlier declaration, so pruning done later does not reach it.
        /// </summary>
        internal void BuildTypeDeclaration() {
            codeDeclaration = new System.CodeDom.CodeTypeDeclaration(Name);
            codeDeclaration.CustomAttributes.Add(CreateExtensionAttribute());
            for (int fieldIndex = 0; fieldIndex < publicFields.Count; fieldIndex++) {
                AddField(codeDeclaration, publicFields[fieldIndex]);
            }
            for (int propertyIndex = 0; propertyIndex < publicProperties.Count; propertyIndex++) {
                AddProperty(codeDeclaration, publicProperties[propertyIndex]);
            }
            for (int methodIndex = 0; methodIndex < publicMethods.Count; methodIndex++) {
                AddMethod(codeDeclaration, publicMethods[methodIndex]);
            }
            for (int constructorIndex = 0; constructorIndex < constructors.Count; constructorIndex++) {
                AddConstructor(codeDeclaration, constructors[constructorIndex]);
            }
        }
        /// <summary>
        /// Constructors are always emitted as public; a parameter marked with
        /// ArrayTypeAliasAttribute becomes a one-dimensional array of the alias's element type
        /// instead of its reflected type.
        /// </summary>
        internal void AddConstructor(System.CodeDom.CodeTypeDeclaration declaration, System.Reflection.ConstructorInfo constructor) {
            System.CodeDom.CodeConstructor codeConstructor = new System.CodeDom.CodeConstructor();
            codeConstructor.Name = Name;
            codeConstructor.CustomAttributes.Add(CreateVisibilityAttribute(constructor));
            codeConstructor.Attributes = System.CodeDom.MemberAttributes.Public;
            foreach (System.Reflection.ParameterInfo parameter in constructor.GetParameters()) {
                object[] aliases = parameter.GetCustomAttributes(typeof(ArrayTypeAliasAttribute), false);
                System.CodeDom.CodeParameterDeclarationExpression codeParameter = new System.CodeDom.CodeParameterDeclarationExpression();
                codeParameter.Name = parameter.Name;
                if (aliases.Length > 0) {
                    ArrayTypeAliasAttribute alias = (ArrayTypeAliasAttribute)aliases[0];
                    codeParameter.Type = new System.CodeDom.CodeTypeReference(alias.ElementType, 1);
                } else {
                    codeParameter.Type = CreateTypeReference(parameter.ParameterType);
                }
                codeConstructor.Parameters.Add(codeParameter);
            }
            declaration.Members.Add(codeConstructor);
        }
        internal void AddMethod(System.CodeDom.CodeTypeDeclaration declaration, System.Reflection.MethodInfo method) {
            System.CodeDom.CodeMemberMethod codeMethod = new System.CodeDom.CodeMemberMethod();
            codeMethod.Name = method.Name;
            codeMethod.CustomAttributes.Add(CreateVisibilityAttribute(method));
            codeMethod.Attributes = System.CodeDom.MemberAttributes.Public;
            // Records the wrapped type's short name on the CodeDom method under the key
            // "DefiningType".
            codeMethod.UserData["DefiningType"] = Name;
            // A method-level ArrayTypeAliasAttribute replaces the return type with a
            // one-dimensional array of the alias's element type, in the same way parameters are
            // handled below.
            if (method.IsDefined(typeof(ArrayTypeAliasAttribute), false)) {
                ArrayTypeAliasAttribute returnAlias = (ArrayTypeAliasAttribute)method.GetCustomAttributes(typeof(ArrayTypeAliasAttribute), false)[0];
                codeMethod.ReturnType = new System.CodeDom.CodeTypeReference(returnAlias.ElementType, 1);
            } else {
                codeMethod.ReturnType = CreateTypeReference(method.ReturnType);
            }
            foreach (System.Reflection.ParameterInfo parameter in method.GetParameters()) {
                object[] aliases = parameter.GetCustomAttributes(typeof(ArrayTypeAliasAttribute), false);
                System.CodeDom.CodeParameterDeclarationExpression codeParameter = new System.CodeDom.CodeParameterDeclarationExpression();
                codeParameter.Name = parameter.Name;
                if (aliases.Length > 0) {
                    ArrayTypeAliasAttribute alias = (ArrayTypeAliasAttribute)aliases[0];
                    codeParameter.Type = new System.CodeDom.CodeTypeReference(alias.ElementType, 1);
                } else {
                    codeParameter.Type = CreateTypeReference(parameter.ParameterType);
                }
                codeMethod.Parameters.Add(codeParameter);
            }
            declaration.Members.Add(codeMethod);
        }
        /// <summary>
        /// Maps the reflected full name to a simpler name: System.Int32 becomes Integer,
        /// System.Double becomes Decimal, Boolean and String keep their short names, and any other
        /// type keeps its full name. For int[] the full name is System.Int32[], which matches none
        /// of the checks, so that text stays as the base type and ArrayRank is set to 1.
        /// </summary>
        internal System.CodeDom.CodeTypeReference CreateTypeReference(System.Type type) {
            System.CodeDom.CodeTypeReference reference = new System.CodeDom.CodeTypeReference();
            string typeName = type.FullName;
            if (IsIntegerType(typeName)) {
                typeName = "Integer";
            } else if (IsDoubleType(typeName)) {
                typeName = "Decimal";
            } else if (IsBooleanType(typeName)) {
                typeName = "Boolean";
            } else if (IsStringType(typeName)) {
                typeName = "String";
            }
            reference.BaseType = typeName;
            if (type.IsArray) {
                reference.ArrayRank = type.GetArrayRank();
            }
            return reference;
        }
        /// <summary>
        /// Each of these checks accepts the framework full name or the C# keyword, ignoring case;
        /// only the integer check also accepts the short name Int32.
        /// </summary>
        internal bool IsBooleanType(string typeName) {
            return string.Compare(typeName, "System.Boolean", true) == 0 || string.Compare(typeName, "bool", true) == 0;
        }
        internal bool IsStringType(string typeName) {
            return string.Compare(typeName, "System.String", true) == 0 || string.Compare(typeName, "string", true) == 0;
        }
        internal bool IsDoubleType(string typeName) {
            return string.Compare(typeName, "System.Double", true) == 0 || string.Compare(typeName, "double", true) == 0;
        }
        internal bool IsIntegerType(string typeName) {
            return string.Compare(typeName, "System.Int32", true) == 0 || string.Compare(typeName, "Int32", true) == 0 || string.Compare(typeName, "int", true) == 0;
        }
        /// <summary>
        /// Builds the MemberVisibility attribute whose Visibility argument is the member's
        /// MemberScope value as computed by GetMemberScope, so every member of a non-static
        /// extension is tagged Instance.
        /// </summary>
        internal System.CodeDom.CodeAttributeDeclaration CreateVisibilityAttribute(System.Reflection.MemberInfo member) {
            System.CodeDom.CodeTypeReference attributeType = CreateTypeReference(typeof(MemberVisibilityAttribute));
            System.CodeDom.CodeAttributeDeclaration attribute = new System.CodeDom.CodeAttributeDeclaration(attributeType);
            attribute.Name = "MemberVisibility";
            attribute.Arguments.Add(new System.CodeDom.CodeAttributeArgument("Visibility", new System.CodeDom.CodePrimitiveExpression(GetMemberScope(member))));
            return attribute;
        }
        /// <summary>
        /// Get and set presence copy CanRead and CanWrite; unlike methods and constructors,
        /// properties are not checked for ArrayTypeAliasAttribute.
        /// </summary>
        internal void AddProperty(System.CodeDom.CodeTypeDeclaration declaration, System.Reflection.PropertyInfo property) {
            System.CodeDom.CodeMemberProperty codeProperty = new System.CodeDom.CodeMemberProperty();
            codeProperty.Name = property.Name;
            codeProperty.HasGet = property.CanRead;
            codeProperty.HasSet = property.CanWrite;
            codeProperty.Type = CreateTypeReference(property.PropertyType);
            codeProperty.CustomAttributes.Add(CreateVisibilityAttribute(property));
            codeProperty.Attributes = System.CodeDom.MemberAttributes.Public;
            declaration.Members.Add(codeProperty);
        }
        internal void AddField(System.CodeDom.CodeTypeDeclaration declaration, System.Reflection.FieldInfo field) {
            System.CodeDom.CodeMemberField codeField = new System.CodeDom.CodeMemberField();
            codeField.Name = field.Name;
            codeField.Type = CreateTypeReference(field.FieldType);
            codeField.CustomAttributes.Add(CreateVisibilityAttribute(field));
            codeField.Attributes = System.CodeDom.MemberAttributes.Public;
            // Constant fields get an "IsLiteral" entry set to true in UserData; other fields carry
            // no such key.
            if (field.IsLiteral) {
                codeField.UserData.Add("IsLiteral", true);
            }
            declaration.Members.Add(codeField);
        }
        internal System.CodeDom.CodeAttributeDeclaration CreateExtensionAttribute() {
            System.CodeDom.CodeTypeReference attributeType = CreateTypeReference(typeof(ExtensionAttribute));
            System.CodeDom.CodeAttributeDeclaration attribute = new System.CodeDom.CodeAttributeDeclaration(attributeType);
            attribute.Name = "Extension";
            attribute.Arguments.Add(new System.CodeDom.CodeAttributeArgument("IsStaticClass", new System.CodeDom.CodePrimitiveExpression(staticMembers)));
            return attribute;
        }
        /// <summary>
        /// A non-static extension reports Instance for every member and ignores the attribute. For
        /// a static extension the member's MemberVisibilityAttribute value wins, and members
        /// without it count as Global.
        /// </summary>
        internal MemberScope GetMemberScope(System.Reflection.MemberInfo member) {
            if (!staticMembers) {
                return MemberScope.Instance;
            }
            if (member.IsDefined(typeof(MemberVisibilityAttribute), false)) {
                MemberVisibilityAttribute visibility = (MemberVisibilityAttribute)member.GetCustomAttributes(typeof(MemberVisibilityAttribute), false)[0];
                return visibility.Visibility;
            }
            return MemberScope.Global;
        }
        /// <summary>
        /// This and the next two filters keep the sorted order of their list and keep only members
        /// whose computed scope equals the requested one.
        /// </summary>
        internal System.Collections.Generic.List<System.Reflection.MemberInfo> GetFieldMembers(MemberScope scope) {
            System.Collections.Generic.List<System.Reflection.MemberInfo> members = new System.Collections.Generic.List<System.Reflection.MemberInfo>();
            for (int index = 0; index < publicFields.Count; index++) {
                if (GetMemberScope(publicFields[index]) == scope) {
                    members.Add(publicFields[index]);
                }
            }
            return members;
        }
        internal System.Collections.Generic.List<System.Reflection.MemberInfo> GetPropertyMembers(MemberScope scope) {
            System.Collections.Generic.List<System.Reflection.MemberInfo> members = new System.Collections.Generic.List<System.Reflection.MemberInfo>();
            for (int index = 0; index < publicProperties.Count; index++) {
                if (GetMemberScope(publicProperties[index]) == scope) {
                    members.Add(publicProperties[index]);
                }
            }
            return members;
        }
        internal System.Collections.Generic.List<System.Reflection.MemberInfo> GetMethodMembers(MemberScope scope) {
            System.Collections.Generic.List<System.Reflection.MemberInfo> members = new System.Collections.Generic.List<System.Reflection.MemberInfo>();
            for (int index = 0; index < publicMethods.Count; index++) {
                if (GetMemberScope(publicMethods[index]) == scope) {
                    members.Add(publicMethods[index]);
                }
            }
            return members;
        }
        /// <summary>
        /// Appends fields, properties and methods to the caller's list without clearing or sorting
        /// it, so calling it twice on one list adds every member twice.
        /// </summary>
        internal void CollectMembers(System.Collections.Generic.List<System.Reflection.MemberInfo> members) {
            for (int fieldIndex = 0; fieldIndex < publicFields.Count; fieldIndex++) {
                members.Add(publicFields[fieldIndex]);
            }
            for (int propertyIndex = 0; propertyIndex < publicProperties.Count; propertyIndex++) {
                members.Add(publicProperties[propertyIndex]);
            }
            for (int methodIndex = 0; methodIndex < publicMethods.Count; methodIndex++) {
                members.Add(publicMethods[methodIndex]);
            }
        }
        /// <summary>
        /// A property is kept when its type is exposable, it is not hidden, and every accessor it
        /// has passes IsExposableMethod. A non-public accessor is returned as null and rejected,
        /// and a static property on a non-static extension fails the static-ness check.
        /// </summary>
        internal void LoadProperties(System.Type type) {
            try {
                publicProperties = new System.Collections.Generic.List<System.Reflection.PropertyInfo>();
                foreach (System.Reflection.PropertyInfo property in type.GetProperties()) {
                    if (IsExposableType(property.PropertyType) && !property.IsDefined(typeof(HiddenMemberAttribute), true)) {
                        if (!property.CanRead || IsExposableMethod(property.GetGetMethod())) {
                            if (!property.CanWrite || IsExposableMethod(property.GetSetMethod())) {
                                publicProperties.Add(property);
                            }
                        }
                    }
                }
                publicProperties.Sort(new global::PropertyInfoComparer());
            } catch (System.Exception exception) {
                global::HostUtilities.LogException(exception);
            }
        }
        /// <summary>
        /// Takes only public, static, non-virtual special-name methods whose names start with "op_"
        /// and that the wrapped type declares itself, so inherited operators are excluded; their
        /// parameter types are not checked.
        /// </summary>
        internal void LoadOperators(System.Type type) {
            try {
                operatorMethods = new System.Collections.Generic.List<System.Reflection.MethodInfo>();
                foreach (System.Reflection.MethodInfo method in type.GetMethods()) {
                    if (method.IsSpecialName && method.IsPublic && method.IsHideBySig && method.IsStatic && !method.IsVirtual && method.Name.StartsWith("op_") && method.DeclaringType.Equals(targetType)) {
                        operatorMethods.Add(method);
                    }
                }
                operatorMethods.Sort(new global::MethodInfoComparer());
            } catch (System.Exception exception) {
                global::HostUtilities.LogException(exception);
            }
        }
        /// <summary>
        /// Keeps public instance constructors that are not hidden, not declared by object and whose
        /// parameters are all exposable; the static-class flag plays no part here.
        /// </summary>
        internal void LoadConstructors(System.Type type) {
            try {
                constructors = new System.Collections.Generic.List<System.Reflection.ConstructorInfo>();
                foreach (System.Reflection.ConstructorInfo constructor in type.GetConstructors()) {
                    if (!constructor.IsDefined(typeof(HiddenMemberAttribute), true) && !constructor.DeclaringType.Equals(typeof(object)) && constructor.IsPublic && !constructor.IsStatic && !constructor.IsGenericMethod && !constructor.IsGenericMethodDefinition && !constructor.IsAbstract && HasExposableParameters(constructor)) {
                        constructors.Add(constructor);
                    }
                }
                constructors.Sort(new global::ConstructorInfoComparer());
            } catch (System.Exception exception) {
                global::HostUtilities.LogException(exception);
            }
        }
        /// <summary>
        /// Methods marked with CleanupAttribute go to RegisterCleanupMethod and are never exposed,
        /// even when rejected there. Accessors and operators are dropped as special names, and
        /// methods whose declaring type is object are dropped, so an override of ToString declared
        /// on the wrapped type still passes while an inherited Equals does not.
        /// </summary>
        internal void LoadMethods(System.Type type) {
            try {
                publicMethods = new System.Collections.Generic.List<System.Reflection.MethodInfo>();
                foreach (System.Reflection.MethodInfo method in type.GetMethods()) {
                    if (method.IsDefined(typeof(CleanupAttribute), false)) {
                        RegisterCleanupMethod(method);
                    } else if (!method.IsSpecialName && !method.IsDefined(typeof(HiddenMemberAttribute), true) && !method.DeclaringType.Equals(typeof(object)) && IsExposableMethod(method)) {
                        publicMethods.Add(method);
                    }
                }
                publicMethods.Sort(new global::MethodInfoComparer());
            } catch (System.Exception exception) {
                global::HostUtilities.LogException(exception);
            }
        }
        /// <summary>
        /// Each failed requirement logs an informational entry and returns, leaving any earlier
        /// cleanup method in place; the parameter list is not checked.
        /// </summary>
        internal void RegisterCleanupMethod(System.Reflection.MethodInfo method) {
            if (!method.IsStatic) {
                global::HostUtilities.LogInformation("A method attributed with CleanupAttribute must be static");
                return;
            }
            if (!method.IsPublic) {
                global::HostUtilities.LogInformation("A method attributed with CleanupAttribute must be public");
                return;
            }
            if (!method.ReturnType.Equals(typeof(void))) {
                global::HostUtilities.LogInformation("A method attributed with CleanupAttribute must not return a value");
                return;
            }
            cleanupTarget = method;
        }
        internal bool HasMethodNamed(string methodName) {
            for (int index = 0; index < publicMethods.Count; index++) {
                if (string.Compare(methodName, publicMethods[index].Name, true) == 0) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Null arrives for a missing or non-public property accessor and is rejected. The method's
        /// static-ness must equal the extension's, it must not be generic, abstract or a
        /// constructor, every parameter must pass, and the return type must be void or exposable.
        /// </summary>
        internal bool IsExposableMethod(System.Reflection.MethodInfo method) {
            if (method == null) {
                return false;
            }
            if (!method.IsPublic || method.IsStatic != staticMembers) {
                return false;
            }
            if (method.IsGenericMethod || method.IsGenericMethodDefinition) {
                return false;
            }
            if (method.IsAbstract || method.IsConstructor) {
                return false;
            }
            if (!HasExposableParameters(method)) {
                return false;
            }
            if (method.ReturnType != null && !method.ReturnType.Equals(typeof(void)) && !IsExposableType(method.ReturnType)) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Optional and out parameters reject the whole method; ref parameters have by-reference
        /// types, which IsExposableType rejects.
        /// </summary>
        internal bool HasExposableParameters(System.Reflection.MethodBase method) {
            foreach (System.Reflection.ParameterInfo parameter in method.GetParameters()) {
                if (parameter.IsOptional || parameter.IsOut) {
                    return false;
                }
                if (!IsExposableType(parameter.ParameterType)) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// object is accepted before any other check. Enums, interfaces, generic, COM,
        /// by-reference, pointer, non-public and MarshalByRef types are rejected, and value types
        /// are limited to int, bool and double: long or a custom struct return false, while string
        /// and ordinary public classes and arrays that pass the earlier checks return true.
        /// </summary>
        internal bool IsExposableType(System.Type type) {
            if (type.Equals(typeof(object))) {
                return true;
            }
            if (type.IsCOMObject || type.IsByRef || type.IsEnum) {
                return false;
            }
            if (type.IsGenericParameter || type.IsGenericType || type.IsGenericTypeDefinition) {
                return false;
            }
            if (type.IsImport || type.IsInterface || type.IsMarshalByRef) {
                return false;
            }
            if (type.IsNotPublic || type.IsPointer || type.IsSpecialName) {
                return false;
            }
            if (!type.IsVisible) {
                return false;
            }
            if (type.IsValueType || type.IsPrimitive) {
                if (!type.Equals(typeof(int)) && !type.Equals(typeof(bool)) && !type.Equals(typeof(double)) && !type.Equals(typeof(string))) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// A field is kept when it is public, its static-ness matches the extension's, it is not
        /// special-named or hidden, and its type is exposable; constants are static, so they appear
        /// only for static extensions.
        /// </summary>
        internal void LoadFields(System.Type type) {
            publicFields = new System.Collections.Generic.List<System.Reflection.FieldInfo>();
            foreach (System.Reflection.FieldInfo field in type.GetFields()) {
                if (field.IsPublic && field.IsStatic == staticMembers && !field.IsSpecialName && !field.IsDefined(typeof(HiddenMemberAttribute), true) && IsExposableType(field.FieldType)) {
                    publicFields.Add(field);
                }
            }
            publicFields.Sort(new global::FieldInfoComparer());
        }
        /// <summary>
        /// Each list is pruned independently, so the call order does not matter; operators are not
        /// pruned.
        /// </summary>
        internal void RemoveUnsupportedMembers() {
            RemoveUnsupportedConstructors(constructors);
            RemoveUnsupportedFields(publicFields);
            RemoveUnsupportedProperties(publicProperties);
            RemoveUnsupportedMethods(publicMethods);
        }
        internal void RemoveUnsupportedFields(System.Collections.Generic.List<System.Reflection.FieldInfo> fields) {
            // Iterates over a copy so removing from publicFields does not shift the indices being
            // walked; removals always target the field list, not the argument.
            fields = new System.Collections.Generic.List<System.Reflection.FieldInfo>(fields);
            for (int index = 0; index < fields.Count; index++) {
                System.Reflection.FieldInfo field = fields[index];
                if (!IsSupportedType(field.FieldType) && !LibraryManager.ContainsExtensionType(field.FieldType)) {
                    publicFields.Remove(field);
                }
            }
        }
        internal void RemoveUnsupportedProperties(System.Collections.Generic.List<System.Reflection.PropertyInfo> properties) {
            properties = new System.Collections.Generic.List<System.Reflection.PropertyInfo>(properties);
            for (int index = 0; index < properties.Count; index++) {
                System.Reflection.PropertyInfo property = properties[index];
                if (!IsSupportedType(property.PropertyType) && !LibraryManager.ContainsExtensionType(property.PropertyType)) {
                    publicProperties.Remove(property);
                }
            }
        }
        /// <summary>
        /// A constructor with several unsupported parameters is removed on the first and the later
        /// Remove calls find nothing.
        /// </summary>
        internal void RemoveUnsupportedConstructors(System.Collections.Generic.List<System.Reflection.ConstructorInfo> constructorList) {
            constructorList = new System.Collections.Generic.List<System.Reflection.ConstructorInfo>(constructorList);
            for (int index = 0; index < constructorList.Count; index++) {
                System.Reflection.ConstructorInfo constructor = constructorList[index];
                foreach (System.Reflection.ParameterInfo parameter in constructor.GetParameters()) {
                    if (!IsSupportedType(parameter.ParameterType) && !LibraryManager.ContainsExtensionType(parameter.ParameterType)) {
                        constructors.Remove(constructor);
                    }
                }
            }
        }
        /// <summary>
        /// The return type is checked first; parameters are inspected only when the return type is
        /// void or supported.
        /// </summary>
        internal void RemoveUnsupportedMethods(System.Collections.Generic.List<System.Reflection.MethodInfo> methods) {
            methods = new System.Collections.Generic.List<System.Reflection.MethodInfo>(methods);
            for (int index = 0; index < methods.Count; index++) {
                System.Reflection.MethodInfo method = methods[index];
                if (method.ReturnType != null && !method.ReturnType.Equals(typeof(void)) && !IsSupportedType(method.ReturnType) && !LibraryManager.ContainsExtensionType(method.ReturnType)) {
                    publicMethods.Remove(method);
                } else {
                    foreach (System.Reflection.ParameterInfo parameter in method.GetParameters()) {
                        if (!IsSupportedType(parameter.ParameterType) && !LibraryManager.ContainsExtensionType(parameter.ParameterType)) {
                            publicMethods.Remove(method);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Accepts every primitive (long and char included), string, object and System.Array
        /// itself. An array type such as int[] is not equal to System.Array, so arrays and class
        /// types survive pruning only when LibraryManager.ContainsExtensionType accepts them.
        /// </summary>
        internal bool IsSupportedType(System.Type type) {
            if (type.IsPrimitive || type.Equals(typeof(string))) {
                return true;
            }
            if (type.Equals(typeof(object)) || type.Equals(typeof(System.Array))) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Uses the real namespace rather than the alias, so the text can differ from FullName.
        /// </summary>
        public override string ToString() {
            return string.Format("{0}.{1}", targetType.Namespace, targetType.Name);
        }
        /// <summary>
        /// Orders by the possibly aliased namespace alone, so two types in the same namespace
        /// compare as equal.
        /// </summary>
        public int CompareTo(ExtensionType other) {
            return Namespace.CompareTo(other.Namespace);
        }
    }
}
