/*
 * Turns one parsed module, structure, class or interface into a CodeDOM type declaration and
 * builds its fields, methods, properties, constructors and operators. The constructor reads the
 * kind and name from the parse node. BuildMembers then creates member builders from the parse tree
 * and sorts them into per-kind lists. ResolveMembers resolves member signatures, adds a Clone
 * method to structures and validates operators, and it reads those lists, so it must run after
 * BuildMembers. CheckInterfaceImplementations matches members against the declared interfaces, and
 * FinalizeMembers builds bodies and reports duplicates. Every error and warning goes into lists
 * shared with the owning namespace builder.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.CodeDom;
using System.Reflection;

using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

#endregion

namespace KPL.Compiler.CodeDom
{
	//
	// DomTypeBuilder
	//

	[Serializable]
	public class DomTypeBuilder :
		CodeTypeDeclaration,
		IReferenceTarget,
		ITypedObject,
		IHasExtendedRange,
		IHasRange
	{
		#region Attributes

		/// <summary>
		/// Owning namespace builder; the constructor takes the error list, warning list and type
		/// resolver from it, so diagnostics from every type land in one place.
		/// </summary>
		DomNamespaceBuilder _Namespace;
		/// <summary>
		/// Created on first use by the Reference property and then reused, so Reference and
		/// ExpressionType hand out the same instance.
		/// </summary>
		DomTypeReference _Reference;

		DomTypeResolver _TypeResolver;

		/// <summary>
		/// Namespace name, a dot and the type name, fixed at the end of the constructor; later
		/// changes to Name are not reflected here.
		/// </summary>
		string _FullName;

		/// <summary>
		/// Parse node for the whole declaration; names, ranges, interface lists and structure
		/// fields are all read from it.
		/// </summary>
		ParseNode _TypeNode;
		/// <summary>
		/// First child under one of the member-list symbols, or null when the declaration has none;
		/// the class-member Add methods return early on null.
		/// </summary>
		ParseNode _TypeMemberList;

		CompileErrorList _Errors;
		CompileErrorList _Warnings;

		/// <summary>
		/// Set only for Module declarations; AddMethods accepts a start method only when this is
		/// true.
		/// </summary>
		bool _IsEntryClass;

		/// <summary>
		/// Per-kind views of Members, filled by BuildMembers and by AddCloneMethod; Members itself
		/// stays the CodeDOM output collection.
		/// </summary>
		List<DomFieldBuilder> _Fields;
		List<DomMethodBuilder> _Methods;
		List<DomPropertyBuilder> _Properties;
		List<DomOperatorBuilder> _Operators;
		List<DomConstructorBuilder> _Constructors;

		#endregion Attributes
        
		#region Construction

		/// <summary>
		/// A type builder needs a namespace and a parse node, so parameterless construction is
		/// refused.
		/// </summary>
		public DomTypeBuilder()
		{
			throw new NotSupportedException();
		}

		internal DomTypeBuilder(
			DomNamespaceBuilder Namespace,
			ParseNode TypeNode)
			: base()
		{
			_Namespace = Namespace;

			_Errors = Namespace.ErrorList;
			_Warnings = Namespace.WarningList;

			_TypeNode = TypeNode;

			_TypeResolver = Namespace.TypeResolver;

			_Fields = new List<DomFieldBuilder>();
			_Methods = new List<DomMethodBuilder>();
			_Properties = new List<DomPropertyBuilder>();
			_Operators = new List<DomOperatorBuilder>();
			_Constructors = new List<DomConstructorBuilder>();

			// A null result is allowed here; each Add method that reads the member list checks for
			// null before selecting from it.
			_TypeMemberList = _TypeNode.SelectFirst(
				SymbolKey.Members, 
				SymbolKey.ClassMembers,
				SymbolKey.InterfaceMembers);

			// The node key picks both the kind of type and where its name is read from; only the
			// Module branch marks the type as the entry class.
			if(TypeNode.Key == SymbolKey.Module)
			{
				Name = GetProgramName();
				_IsEntryClass = true;
			}
			else if(TypeNode.Key == SymbolKey.Structure2)
			{
				this.IsStruct = true;
				this.Name = GetStructureName();
			}
			else if(TypeNode.Key == SymbolKey.UserClass)
			{
				Name = GetTypeName();
				// Only user classes reattach access-modifier nodes to the member that follows
				// them, before any member builder reads that member.
				MoveAccessModifiers(_TypeMemberList);
			}
			else if(TypeNode.Key == SymbolKey.Interface2)
			{
				Name = GetTypeName();
				this.IsInterface = true;
			}

			// A reserved name is reported, but construction continues so the remaining members can
			// still be checked.
			if(GrammarDefinition.IsReservedWord(Name))
			{
				_Errors.Add(
					TypeNode,
					"ReservedWord",
					StringResources.GetString(
					    "Compiler", 
					    "ReservedWord", 
					    "'{0}' is a reserved keyword", 
					    new object[] { Name }));
			}

			// For example, namespace "Game" and type "Ball" give the full name "Game.Ball".
			_FullName = Namespace.Name + "." + Name;
		}
		#endregion Construction

		#region Properties

		public string FullName
		{
			get
			{
				return _FullName;
			}
		}

		public DomTypeReference Reference
		{
			get
			{
				// Lazy creation means the reference wraps this builder only once, however many
				// callers ask for it.
				if(_Reference == null)
				{
					_Reference = new DomTypeReference(this);
				}
				return _Reference;
			}
		}

		
		public bool IsEntryClass
		{
			get
			{
				return _IsEntryClass;
			}
		}

		/// <summary>
		/// Returns the list shared with the namespace, not a copy, so adding to it affects the
		/// namespace's errors.
		/// </summary>
		internal CompileErrorList GetCompileErrors()
		{
			return _Errors;
		}

		internal CompileErrorList WarningList
		{
			get
			{
				return _Warnings;
			}
		}

		internal DomTypeResolver TypeResolver
		{
			get
			{
				return _TypeResolver;
			}
		}

		public List<DomOperatorBuilder> Operators
		{
			get
			{
				return _Operators;
			}
		}

		public List<DomFieldBuilder> Fields
		{
			get
			{
				return _Fields;
			}
		}

		public List<DomMethodBuilder> Methods
		{
			get
			{
				return _Methods;
			}
		}

		public List<DomPropertyBuilder> Properties
		{
			get
			{
				return _Properties;
			}
		}

		/// <summary>
		/// True only for a method named exactly "ToString" (case-sensitive) that is virtual; a
		/// non-virtual ToString does not count.
		/// </summary>
		internal bool HasToStringMethod
		{
			get
			{
				for(int i = 0; i < _Methods.Count; i++)
				{
					if(_Methods[i].Name == "ToString" && _Methods[i].IsVirtual)
					{
						return true;
					}
				}
				return false;
			}
		}

		public DomNamespaceBuilder Namespace
		{
			get
			{
				return _Namespace;
			}
		}

		#endregion Properties

		#region Methods

		#region General Methods

		/// <summary>
		/// Compares case-insensitively against both the short and the full name; for type Ball in
		/// namespace Game, "BALL" and "game.ball" both match.
		/// </summary>
		public bool IsTypeOf(string TypeName)
		{
			if(string.Compare(TypeName, Name, true) == 0)
			{
				return true;
			}
			if(string.Compare(TypeName, FullName, true) == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds a new reference from the short name alone on each call, unlike Reference, which
		/// returns the cached instance bound to this builder.
		/// </summary>
		public DomTypeReference CloneReference()
		{
			return new DomTypeReference(Name);
		}

		#endregion General Methods

		#region Declaration Methods

		/// <summary>
		/// Dispatches on the runtime type of each member, so only the first matching branch runs
		/// for a member. Members that are not one of the five builder kinds are skipped.
		/// </summary>
		internal void ResolveMembers()
		{
			for(int i = 0; i < Members.Count; i++)
			{
				CodeTypeMember Member = Members[i];

				if(Member is DomFieldBuilder)
				{
					((DomFieldBuilder)Member).ResolveFieldType();
				}
				else if(Member is DomConstructorBuilder)
				{
					((DomConstructorBuilder)Member).BuildSignature();
				}
				else if(Member is DomMethodBuilder)
				{
					((DomMethodBuilder)Member).ResolveReturnType();
				}
				else if(Member is DomPropertyBuilder)
				{
					((DomPropertyBuilder)Member).ResolveSignature();
				}
				else if(Member is DomOperatorBuilder)
				{
					((DomOperatorBuilder)Member).Declare();
				}
			}
			
			// Clone is added after the loop, so field types are already resolved when it copies
			// each field's type; the method also reads _Fields, which BuildMembers fills.
			if( IsStruct)
			{
				AddCloneMethod();
			}

			// Runs after every operator's Declare call in the loop above, and reads _Operators,
			// which BuildMembers must already have filled.
			ValidateOperators();
		}

		/// <summary>
		/// Each call appends to Members and to the per-kind lists, so calling it twice would
		/// duplicate every member.
		/// </summary>
		internal void BuildMembers()
		{
			AddInterfaceBaseTypes();
			AddFieldMembers();

			// Structures get only fields from the source. Their one method, Clone, is added later
			// in ResolveMembers.
			if(!IsStruct)
			{
				AddConstructors();
				AddMethods();
				AddProperties();
				AddOverloadedOperators();
			}

			for(int i = 0; i < Members.Count; i++)
			{
				// Members named "Constructor" in any casing are exempt from the reserved-word
				// check; every other member name is checked.
				if(String.Compare(Members[i].Name, "Constructor", true) != 0 && GrammarDefinition.IsReservedWord(Members[i].Name))
				{
					_Errors.Add(
						((IHasRange)Members[i]).Range,
						"ReservedWord",
						StringResources.GetString(
						    "Compiler", 
						    "ReservedWord", 
						    "'{0}' is a reserved keyword", 
						    new object[] { Members[i].Name }));
				}

				CodeTypeMember Member = Members[i];

				// Members are sorted in this order, and a member goes into the first list whose
				// test it passes: fields, constructors, properties, methods, then operators.
				if(Member is CodeMemberField)
				{
					this._Fields.Add((DomFieldBuilder)Member);
				}
				else if(Member is DomConstructorBuilder)
				{
					this._Constructors.Add((DomConstructorBuilder)Member);
				}
				else if(Member is CodeMemberProperty)
				{
					this._Properties.Add((DomPropertyBuilder)Member);
				}
				else if(Member is DomMethodBuilder)
				{
					this._Methods.Add((DomMethodBuilder)Member);
				}
				else if(Member is DomOperatorBuilder)
				{
					this._Operators.Add((DomOperatorBuilder)Member);
				}
			}
		}

		#endregion Declaration Methods

		#region Resolution Methods

		/// <summary>
		/// Each operator declaration in the member list becomes one DomOperatorBuilder appended to
		/// Members; signatures are validated later in ValidateOperators.
		/// </summary>
		internal void AddOverloadedOperators()
		{
			// A missing or empty member list means there is nothing to add.
			if(_TypeMemberList == null || 
				_TypeMemberList.Nodes.Count == 0)
			{
				return;
			}
			ParseNodeList OperatorDeclarations = _TypeMemberList.Select(
				SymbolKey.OverloadedOperator);

			for(int i = 0; i < OperatorDeclarations.Count; i++)
			{
				AddOperatorMember(OperatorDeclarations[i]);
			}
		}

		internal void AddProperties()
		{
			if(_TypeMemberList == null || 
				_TypeMemberList.Nodes.Count == 0)
			{
				return;
			}
			ParseNodeList PropertyDeclarations = _TypeMemberList.Select(
				SymbolKey.ClassProperty);

			for(int i = 0; i < PropertyDeclarations.Count; i++)
			{
				AddPropertyMember(PropertyDeclarations[i]);
			}
		}

		/// <summary>
		/// Constructors are only collected here; their signatures are built in ResolveMembers and
		/// their bodies in FinalizeMembers.
		/// </summary>
		internal void AddConstructors()
		{
			if(_TypeMemberList == null || 
				_TypeMemberList.Nodes.Count == 0)
			{
				return;
			}
			ParseNodeList ConstructorDeclarations = _TypeMemberList.Select(
				SymbolKey.ClassConstructor);

			for(int i = 0; i < ConstructorDeclarations.Count; i++)
			{
				AddConstructorMember(ConstructorDeclarations[i]);
			}
		}

		internal void AddMethods()
		{
			if(_TypeMemberList == null || 
				_TypeMemberList.Nodes.Count == 0)
			{
				return;
			}
			
			// Ordinary methods and start methods are selected separately so that only an entry
			// class can get a start method.
			ParseNodeList MethodDeclarations = _TypeMemberList.Select(
				SymbolKey.Method2);			

			ParseNodeList StartMethodDeclarations = _TypeMemberList.Select(
				SymbolKey.StartMethod);

			// With two or more start methods, each one after the first is reported. None of them,
			// not even the first, is appended to the method list.
			if(StartMethodDeclarations.Count > 1)
			{
				// anywhere you see "for(int i = 1;", it means that only the
				// first item can be handled one way while all other items
				// share a type of handling
				for(int i = 1; i < StartMethodDeclarations.Count; i++)
				{
					_Errors.Add(
						StartMethodDeclarations[i],
						"DuplicateEntryPoint",
						StringResources.GetString(
						    "Compiler", 
						    "DuplicateEntryPoint", 
						    "Class '{0}' already has an entry point defined",
						    new object[] { Name }));
				}
			}
			else if(StartMethodDeclarations.Count == 1 &&
				StartMethodDeclarations[0] != null)
			{
				// A single start method is declared only in the entry class, after all ordinary
				// methods.
				if(_IsEntryClass)
				{
					MethodDeclarations.Add(StartMethodDeclarations[0]);
				}
				else
				{
					_Errors.Add(
						StartMethodDeclarations[0],
						"InvalidEntryPoint",
						StringResources.GetString(
							"Compiler",
							"InvalidEntryPoint",
							"Class '{0}' cannot have an entry point method",
							new object[] { Name }));
				}
			}

			// declare the methods
			for(int i = 0; i < MethodDeclarations.Count; i++)
			{
				this.AddMethodMember(MethodDeclarations[i]);
			}
		}

		/// <summary>
		/// Builders get this type and the parse node; they go only into Members here, and
		/// BuildMembers later sorts them into the typed lists.
		/// </summary>
		internal void AddOperatorMember(ParseNode OperatorNode)
		{
			DomOperatorBuilder Operator = new DomOperatorBuilder(this, OperatorNode);

			Members.Add(Operator);
		}

		internal void AddPropertyMember(ParseNode ClassProperty)
		{
			DomPropertyBuilder Property = new DomPropertyBuilder(this, ClassProperty);
			Members.Add(Property);
		}

		internal void AddConstructorMember(ParseNode ConstructorDeclaration)
		{
			DomConstructorBuilder Constructor = new DomConstructorBuilder(this, ConstructorDeclaration);
			Members.Add(Constructor);
		}

		internal void AddMethodMember(ParseNode MethodNode)
		{
			DomMethodBuilder Method = new DomMethodBuilder(this, MethodNode);

			Members.Add(Method);
		}

		/// <summary>
		/// Structures take fields from their own field list, while classes take them from variable
		/// and constant declarations in the member list.
		/// </summary>
		internal void AddFieldMembers()
		{
			if(IsStruct) { AddStructFields(); }
			else { AddClassFields(); }
		}

		/// <summary>
		/// Variables come first and constants after them, so the order in Members is every variable
		/// followed by every constant.
		/// </summary>
		internal void AddClassFields()
		{
			if(_TypeMemberList == null)
			{
				return;
			}
			ParseNodeList Variables = _TypeMemberList.Select(
				SymbolKey.VariableDeclaration);
			ParseNodeList Constants = _TypeMemberList.Select(
				SymbolKey.ConstantDeclaration);

			Variables.AddRange(Constants);

			for(int i = 0; i < Variables.Count; i++)
			{
				DomFieldBuilder Field = new DomFieldBuilder(this, Variables[i]);
				Members.Add(Field);
			}
		}

		/// <summary>
		/// Each direct child of the first FieldList node becomes a field, whatever its key.
		/// </summary>
		internal void AddStructFields()
		{
			ParseNode TypeNode = _TypeNode;

			ParseNode FieldList = TypeNode.SelectFirst(
				SymbolKey.FieldList);

			for(int i = 0; i < FieldList.Nodes.Count; i++)
			{
				DomFieldBuilder Field = new DomFieldBuilder(this, FieldList.Nodes[i]);
				Members.Add(Field);
			}
		}

		/// <summary>
		/// Resolves each interface named after the implements clause and appends it to BaseTypes,
		/// which CheckInterfaceImplementations later walks.
		/// </summary>
		internal void AddInterfaceBaseTypes()
		{
			ParseNode TypeNode = _TypeNode;

			ParseNode ClassStart = TypeNode.SelectFirst(
				SymbolKey.ClassStart);
			if(ClassStart == null)
			{
				return;
			}

			ParseNode InterfaceList = ClassStart.SelectFirst(
				SymbolKey.Implements2);
			// A clause with fewer than two child nodes is treated as having no interface list.
			if(InterfaceList == null || InterfaceList.Nodes.Count < 2)
			{
				return;
			}

			ParseNode Identifiers = InterfaceList.SelectFirst(
				SymbolKey.IdentifierList);
			if(Identifiers == null)
			{
				_Errors.Add(
					InterfaceList,
					"InterfaceIdentifierExpected",
					StringResources.GetString(
					    "Compiler",
					    "InterfaceIdentifierExpected",
						"Expected on or more Interface identifiers",
						new object[0]));
					
				return;
			}

			for(int i = 0; i < Identifiers.Nodes.Count; i++)
			{
				ParseNode Interface = Identifiers.Nodes[i];

				// Commas in the identifier list are separators and are skipped.
				if(Interface.Key != SymbolKey.Comma)
				{
					// get the interface declaration
					string Name = Interface.Text;

					CodeTypeDeclaration InterfaceDeclaration = 
						_TypeResolver.GetTypeDeclaration(Name);

					if(InterfaceDeclaration == null)
					{
						_Errors.Add(
							Interface,
							"InterfaceNotFound",
							StringResources.GetString(
							    "Compiler", 
							    "InterfaceNotFound", 
							    "Interface '{0}' is not defined", 
							    new object[] { Name }));

						// Returning stops at the first undefined name, so any interfaces listed
						// after it are not added to BaseTypes.
						return;
					}

					// make sure it is an interface
					if(!InterfaceDeclaration.IsInterface)
					{
						_Errors.Add(
							Interface,
							"NotAnInterface",
							StringResources.GetString(
							    "Compiler", 
							    "NotAnInterface", 
							    "Type '{0}' is not an interface", 
							    new object[] { Name }));

						// As with an undefined name, a non-interface type ends processing, and
						// later names in the list are not added.
						return;
					}
					
					// get an interface reference
					DomTypeReference InterfaceReference = 
						_TypeResolver.Resolve(Name);

					BaseTypes.Add(InterfaceReference);
				}
			}
		}

		/// <summary>
		/// Walks each interface in BaseTypes and checks that every method and property it declares
		/// has a matching member here, so it needs the Methods and Properties lists that
		/// BuildMembers fills.
		/// </summary>
		internal void CheckInterfaceImplementations()
		{
			ParseNode TypeNode = _TypeNode;

			ParseNode ClassStart = TypeNode.SelectFirst(
				SymbolKey.ClassStart);
			if(ClassStart == null)
			{
				return;
			}

			ParseNode InterfaceList = ClassStart.SelectFirst(
				SymbolKey.Implements2);
			if(InterfaceList == null || InterfaceList.Nodes.Count < 2)
			{
				return;
			}

			// This node is only used as the location for missing-method errors.
			ParseNode Identifiers = InterfaceList.Nodes[1];

			for(int i = 0; i < BaseTypes.Count; i++)
			{
				// The cast assumes BaseTypes holds only DomTypeReference entries, as
				// AddInterfaceBaseTypes adds them.
				DomTypeReference InterfaceReference = (DomTypeReference)BaseTypes[i];

				CodeTypeDeclaration InterfaceDeclaration = 
					_TypeResolver.GetTypeDeclaration(InterfaceReference);

				// verify all methods
				for(int j = 0; j < InterfaceDeclaration.Members.Count;j++)
				{
					CodeTypeMember MemberInfo = InterfaceDeclaration.Members[j];

					if(MemberInfo is CodeMemberMethod)
					{
						// verify the method

						CodeMemberMethod Method = (CodeMemberMethod)MemberInfo;

						if(!ImplementsInterfaceMethod(InterfaceReference, Method))
						{
							this._Errors.Add(
								Identifiers,
								"InterfaceMethodNotImplemented",
								StringResources.GetString(
								    "Compiler",
								    "InterfaceMethodNotImplemented",
								    "Class '{0}' does not implement '{1}.{2}()'",
								    new object[] { Name, InterfaceDeclaration.Name, Method.Name }));
						}
					}
					else if(MemberInfo is CodeMemberProperty)
					{
						// verify the property

						CodeMemberProperty Property = (CodeMemberProperty)MemberInfo;
						// The result is not used here because the property check reports its own
						// errors.
						ImplementsInterfaceProperty(Identifiers, InterfaceReference, Property);
					}
				}
			}
		}

		/// <summary>
		/// Looks for the first non-private property with the same name (case-insensitive) and an
		/// equal type. It then requires a getter and a setter wherever the interface property has
		/// them.
		/// </summary>
		internal bool ImplementsInterfaceProperty(
			ParseNode Identifier,
			CodeTypeReference InterfaceReference,
			CodeMemberProperty Property)
		{
            for(int i = 0; i < this.Properties.Count; i++)
			{
				DomPropertyBuilder ThisProperty = this.Properties[i];
				if(	(ThisProperty.Attributes & MemberAttributes.Private) != MemberAttributes.Private &&
					String.Compare(ThisProperty.Name, Property.Name, true) == 0 &&
					 DomTypeResolver.AreEqual(ThisProperty.Type, Property.Type))
				{
					// verify the get
					if(Property.HasGet)
					{
						if(!ThisProperty.HasGet)
						{
							_Errors.Add(
								ThisProperty.Range,
								"InterfacePropertyGetNotImplemented",
								StringResources.GetString(
								    "Compiler", 
								    "InterfacePropertyGetNotImplemented", 
								    "Class '{0}' does not implement Property Get '{1}.{2}'",
								    new object[] {
								    Name,
								    GetShortTypeName(InterfaceReference.BaseType),
								    Property.Name }));

							// On this path the accessor check stops before the property itself is
							// tagged with the interface.
							return false;	
						}
						else
						{
							// Records the interface on the getter; if the setter check then fails,
							// the getter keeps this entry while the property does not get one.
							ThisProperty.GetMethod.ImplementationTypes.Add(InterfaceReference);
						}
					}
					// verify the set
					if(Property.HasSet)
					{
						if(!ThisProperty.HasSet)
						{
							_Errors.Add(
								ThisProperty.Range,
								"InterfacePropertySetNotImplemented",
								StringResources.GetString(
								    "Compiler", 
								    "InterfacePropertySetNotImplemented", 
								    "Class '{0}' does not implement Property Set '{1}.{2}'",
								    new object[] {
								    Name,
								    GetShortTypeName(InterfaceReference.BaseType),
								    Property.Name }));

							return false;
						}
						else
						{
							ThisProperty.SetMethod.ImplementationTypes.Add(InterfaceReference);
						}
					}
                    
					// On a full match the property is tagged with the interface, made virtual and
					// renamed to the interface's casing; for example "count" becomes "Count".
					ThisProperty.ImplementationTypes.Add(InterfaceReference);

					ThisProperty.IsVirtual = true;
					ThisProperty.Name = Property.Name;					
					return true;
				}
			}

			// No candidate property was found, so the error points at the interface identifier
			// list rather than at a property.
			this._Errors.Add(
				Identifier,
				"InterfacePropertyNotImplemented",
				StringResources.GetString(
				    "Compiler", 
				    "InterfacePropertyNotImplemented", 
				    "Class '{0}' does not implement Property '{1}.{2}'",
				    new object[] {
				    Name,
					GetShortTypeName(InterfaceReference.BaseType),
				    Property.Name }));
			return false;
		}

		/// <summary>
		/// A method matches when it is non-private, has the same name ignoring case, an equal
		/// return type, the same parameter count and, pair by pair, equal parameter types.
		/// Parameter names are not compared.
		/// </summary>
		internal bool ImplementsInterfaceMethod(
			CodeTypeReference InterfaceReference,
			CodeMemberMethod Method)
		{
			for(int i = 0; i < this.Methods.Count; i++)
			{
				DomMethodBuilder ThisMethod = this.Methods[i];
				if(	(ThisMethod.Attributes & MemberAttributes.Private) != MemberAttributes.Private &&
					String.Compare(ThisMethod.Name, Method.Name, true) == 0 &&
					DomTypeResolver.AreEqual(ThisMethod.ReturnType, Method.ReturnType) &&
					ThisMethod.Parameters.Count == Method.Parameters.Count)
				{
					bool Ok = true;
					for(int j = 0; j < ThisMethod.Parameters.Count; j++)
					{
						CodeParameterDeclarationExpression Param = 
							ThisMethod.Parameters[j];

						if(!DomTypeResolver.AreEqual(
							Param.Type, 
							Method.Parameters[j].Type))
						{
							Ok = false;
							break;
						}
					}
					if(Ok)
					{
						// The first full match wins. It becomes virtual, records the interface and
						// takes the interface's name casing.
						ThisMethod.IsVirtual = true;
						ThisMethod.ImplementationTypes.Add(InterfaceReference);
						ThisMethod.Name = Method.Name;
						return true;
					}
				}
			}
			return false;
		}

		#endregion Resolution Methods

		#region Verification Methods

		/// <summary>
		/// Finishes constructors, field initializers, property accessors, method bodies and
		/// operators in that order, working from the typed lists.
		/// </summary>
		internal void FinalizeMembers()
		{
			for(int i = 0; i < this._Constructors.Count; i++)
			{
				_Constructors[i].FinishBody();
			}

			for(int i = 0; i < this._Fields.Count; i++)
			{
				this._Fields[i].ResolveInitializer();
			}
			for(int i = 0; i < this._Properties.Count; i++)
			{
				this._Properties[i].ApplyAccessors();
			}
			for(int i = 0; i < this._Methods.Count; i++)
			{
				this._Methods[i].BuildBody();
			}
			for(int i = 0; i < this._Operators.Count; i++)
			{
				this._Operators[i].Resolve();
			}

			// do this after everything is resolved so
			// the definitions of the fields methods and properties will be
			// complete
			CheckDuplicateMembers();
		}

		internal void ValidateName(string BasePath)
		{
		}

		/// <summary>
		/// Operators are skipped because ValidateOperators already reports duplicate operators.
		/// </summary>
		internal void CheckDuplicateMembers()
		{
			for(int i = 0; i < Members.Count; i++)
			{
				// the method will verify duplicates for overloads
				if(Members[i] is DomOperatorBuilder)
				{
					continue;
				}
				// HasDuplicateMember reports method and constructor overload clashes itself and
				// returns false for them; only other same-name clashes return true and reach
				// ReportDuplicateMember as well.
				if(HasDuplicateMember(Members[i]))
				{
					ReportDuplicateMember(Members[i]);
				}
			}
		}

		/// <summary>
		/// Members without a source range cannot be located and are not reported.
		/// </summary>
		internal void ReportDuplicateMember(CodeTypeMember Member)
		{
			if(!(Member is IHasRange))
			{
				return;
			}

			SourceRange Range = ((IHasRange)Member).Range;
			_Errors.Add(
				Range,
				"DuplicateMember",
				StringResources.GetString(
				    "Compiler", 
				    "DuplicateMember", 
				    "Class '{0}' already has a definition for '{1}'",
				    new object[] { Name, Member.Name }));
		}

		/// <summary>
		/// Only the first other member with the same name (case-insensitive) decides the outcome.
		/// For example, Foo(Integer) next to Foo(String) passes, while a field "speed" next to a
		/// method "Speed" is a plain duplicate.
		/// </summary>
		internal bool HasDuplicateMember(CodeTypeMember Member)
		{
			// for each member
			for(int i = 0; i < Members.Count; i++)
			{
				CodeTypeMember Other = Members[i];
				if(	Other != Member &&
					String.Compare(Other.Name, Member.Name, true) == 0)
				{
					if(Other is CodeMemberMethod && Member is CodeMemberMethod)
					{
						if(HasSameParameterTypes(
							(CodeMemberMethod)Other,
							(CodeMemberMethod)Member))
						{
							SourceRange Range = 
								((IHasRange)Member).Range;

							_Errors.Add(
								Range,
								"DuplicateMethod",
								StringResources.GetString(
								    "Compiler", 
								    "DuplicateMethod", 
								    "Class '{0}' already has a method called '{1}' with the same parameter types",
								    new object[] { Name, Member.Name }));

							return false;
						}
					}
					else if(Other is CodeConstructor && Member is CodeConstructor)
					{
						if(HasSameParameterTypes(
							(CodeMemberMethod)Other, (CodeMemberMethod)Member))
						{
							// error
							SourceRange Range = 
								((IHasRange)Member).Range;

							_Errors.Add(
								Range,
								"DuplicateConstructor",
								StringResources.GetString(
								    "Compiler", 
								    "DuplicateConstructor", 
								    "Class '{0}' already defines a constructor with the same parameter types",
								    new object[] { Name }));

							return false;
						}
					}
					else
					{
						// error
						SourceRange Range = 
							((IHasRange)Member).Range;

						_Errors.Add(
							Range,
							"DuplicateMember",
							StringResources.GetString(
							    "Compiler", 
							    "DuplicateMember", 
							    "Class '{0}' already has a definition for '{1}'",
							    new object[] { Name, Other.Name }));

						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Equal only when the counts match and each parameter type at the same position is equal;
		/// two parameterless methods count as the same.
		/// </summary>
		internal bool HasSameParameterTypes(
			CodeMemberMethod FirstMethod,
			CodeMemberMethod SecondMethod)
		{
			if(FirstMethod.Parameters.Count !=
				SecondMethod.Parameters.Count)
			{
				return false;
			}
			for(int i = 0; i < FirstMethod.Parameters.Count; i++)
			{
				CodeParameterDeclarationExpression param1 = 
					FirstMethod.Parameters[i];

				if(!DomTypeResolver.AreEqual(
					param1.Type, 
					SecondMethod.Parameters[i].Type))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Appends each access-modifier node as a child of the node after it, and then skips that
		/// node so it is not examined as a modifier. A modifier in the last position has no
		/// follower and is left alone. The list must not be null.
		/// </summary>
		internal void MoveAccessModifiers(ParseNode ClassMembers)
		{
            for(int i = 0; i < ClassMembers.Nodes.Count; i++)
			{
				ParseNode Node = ClassMembers.Nodes[i];

				if(Node.Key == SymbolKey.AccessModifier &&
					i < ClassMembers.Nodes.Count-1)
				{
					ClassMembers.Nodes[i+1].Nodes.Add(Node);
					i++;
				}
			}
		}

		/// <summary>
		/// Every operator is expected to end up in one of the two lists. Anything the three passes
		/// do not recognise is reported as invalid, for example a three-parameter operator or a
		/// binary operator with an unknown symbol.
		/// </summary>
		internal void ValidateOperators()
		{
			if(_Operators.Count == 0)
			{
				return;
			}

			List<DomOperatorBuilder> CorrectOperators = 
				new List<DomOperatorBuilder>();

			List<DomOperatorBuilder> IncorrectOperators = 
				new List<DomOperatorBuilder>();

			// Accepted operators are renamed to their method names, which later passes compare
			// against source symbols, so an operator accepted in one pass does not match in
			// another.
			ProcessBinaryOperators(CorrectOperators, IncorrectOperators);
			ProcessUnaryOperators(CorrectOperators, IncorrectOperators);
			ValidateConversionOperators(CorrectOperators, IncorrectOperators);

			for(int i = 0; i < this._Operators.Count; i++)
			{
				DomOperatorBuilder op = _Operators[i];
				if(!CorrectOperators.Contains(op) && 
					!IncorrectOperators.Contains(op))
				{
					this._Errors.Add(
						op.OperatorToken,
						"InvalidOperator",
						StringResources.GetString(
						    "Compiler", 
						    "InvalidOperator", 
						    "Operator '{0}' is invalid", 
						    new object[] { op.Name }));
				}
			}
		}

		/// <summary>
		/// A one-parameter operator named "Convert" (case-insensitive) must convert either to or
		/// from this type, not both and not neither. For type Ball, Convert(Ball) As Integer
		/// passes, while Convert(Ball) As Ball and Convert(Integer) As String are rejected.
		/// </summary>
		internal void ValidateConversionOperators(
			List<DomOperatorBuilder> CorrectOperators,
			List<DomOperatorBuilder> IncorrectOperators)
		{
			for(int i = 0; i < _Operators.Count; i++)
			{
				DomOperatorBuilder op = _Operators[i];

				if(op.Parameters.Count == 1 &&
					String.Compare(op.Name, "Convert", true) == 0)
				{
					bool Parameter = 
						DomTypeResolver.AreEqual(
							this.Reference,
							op.Parameters[0].Type);

					bool Return =
						DomTypeResolver.AreEqual(
							this.Reference,
							op.ReturnType);

					if((!Parameter && !Return) || (Parameter && Return))
					{
						IncorrectOperators.Add(op);
						this._Errors.Add(
							op.OperatorToken,
							"ExplicitOperatorInvalidSignature",
							StringResources.GetString(
							    "Compiler", 
							    "ExplicitOperatorInvalidSignature", 
							    "Operator '{0}' must either return a value of type {1} or accept "
							    + "a parameter of type {1}",
							    new object[] { op.Name, this.Name }));

						continue;
					}

					// A match on OperatorKey among already-accepted operators marks this one as
					// incorrect, but the steps below still rename it and add it to the correct
					// list.
					for(int j = 0; j < CorrectOperators.Count; j++)
					{
						if(CorrectOperators[j].OperatorKey == op.OperatorKey)
						{
							IncorrectOperators.Add(op);

							_Errors.Add(
								op.OperatorToken,
								"DuplicateOperator",
								StringResources.GetString(
								    "Compiler", 
								    "DuplicateOperator", 
								    "Duplicate '{0}' operator", 
								    new object[] { op.Name }));
						}
					}
					
					// Accepted conversions get the method name op_Explicit.
					op.Name = "op_Explicit";
					CorrectOperators.Add(op);
				}
			}
		}

		internal void ProcessUnaryOperators(
			List<DomOperatorBuilder> CorrectOperators,
			List<DomOperatorBuilder> IncorrectOperators)
		{
			// Each entry is "source symbol,method name"; the only unary operator is negation.
			string[] Operators = new string[]
			{
				"-,op_UnaryNegation"
			};

			for(int i = 0; i < this._Operators.Count; i++)
			{
				DomOperatorBuilder op = _Operators[i];

				if(op.Parameters.Count == 1)
				{
					for(int j = 0; j < Operators.Length; j++)
					{
						string[] Components = 
							Operators[j].Split(',');
						
						if(Components[0] != op.Name)
						{
							continue;
						}
						
						// Negation must take and return this type; for type Ball, -(Ball) As Ball
						// passes, while -(Integer) As Ball fails the parameter check.
						if(!DomTypeResolver.AreEqual(
							Reference, 
							op.Parameters[0].Type))
						{
							IncorrectOperators.Add(op);

							_Errors.Add(
								op.OperatorToken,
								"OperatorMustHaveParameterOfDefiningType",
								StringResources.GetString(
								    "Compiler", 
								    "OperatorMustHaveParameterOfDefiningType", 
								    "Operator '{0}' must have at least one parameter of type {1}",
								    new object[] { op.Name, this.Name }));
						}
						else if(!DomTypeResolver.AreEqual(
							Reference,
							op.ReturnType))
						{
							IncorrectOperators.Add(op);

							_Errors.Add(
								op.OperatorToken,
								"UnaryOperatorInvalidReturnType",
								StringResources.GetString(
								    "Compiler", 
								    "UnaryOperatorInvalidReturnType", 
								    "Operator '{0}' must return a value of type '{1}'",
								    new object[] { op.Name, this.Name }));
						}
						else
						{
							for(int k = 0; k < CorrectOperators.Count; k++)
							{
								if(CorrectOperators[k].OperatorKey == 
									op.OperatorKey)
								{
									IncorrectOperators.Add(op);

									_Errors.Add(
										op.OperatorToken,
										"DuplicateOperator",
										StringResources.GetString(
										    "Compiler", 
										    "DuplicateOperator", 
										    "Duplicate '{0}' operator", 
										    new object[] { op.Name }));
								}
							}
						
							// After the duplicate check the operator gets its method name, so "-"
							// becomes op_UnaryNegation.
							op.Name = Components[1];
							CorrectOperators.Add(op);
						}
					}
				}
			}
		}

		internal void ProcessBinaryOperators(
			List<DomOperatorBuilder> CorrectOperators,
			List<DomOperatorBuilder> IncorrectOperators)
		{
			// Maps each binary source symbol to its operator method name, split on the comma; for
			// example "<>" maps to op_Inequality.
			string[] Operators = new string[]
			{
				"*,op_Multiply",
				"/,op_Division",
				"+,op_Addition",
				"-,op_Subtraction",
				"=,op_Equality",
				"<>,op_Inequality",
				">,op_GreaterThan",
				">=,op_GreaterThanOrEqual",
				"<,op_LessThan",
				"<=,op_LessThanOrEqual"
			};

			// These comparison operators must return a boolean value.
			string[] ReturnValueChecks = new string[]
			{
				"op_Equality",
				"op_Inequality",
				"op_GreaterThan",
				"op_GreaterThanOrEqual",
				"op_LessThan",
				"op_LessThanOrEqual"    
			};
			
			List<string> ReturnValueCheckingOperators = 
				new List<string>(ReturnValueChecks);

			for(int i = 0; i < this._Operators.Count; i++)
			{
				DomOperatorBuilder op = this._Operators[i];
				if(op.Parameters.Count == 2)
				{					
					for(int j = 0; j < Operators.Length; j++)
					{
						string[] Components = Operators[j].Split(',');
						
                        if(Components[0] != op.Name)
						{
							continue;
						}

						bool Ok = false;
						// At least one of the two parameters must be this type; for type Ball,
						// +(Integer, Ball) qualifies.
						for(int k = 0; k < 2; k++)
						{
							if(DomTypeResolver.AreEqual(
								Reference, 
								op.Parameters[k].Type))
							{
								Ok = true;
                                break;
							}
						}
						if(!Ok)
						{
							// not correct
							IncorrectOperators.Add(op);

							_Errors.Add(
								op.OperatorToken,
								"OperatorMustHaveParameterOfDefiningType",
								StringResources.GetString(
								    "Compiler", 
								    "OperatorMustHaveParameterOfDefiningType", 
								    "Operator '{0}' must have at least one parameter of type '{1}'",
								    new object[] { op.Name, this.Name }));
						}
						else
						{
							for(int k = 0; k < CorrectOperators.Count; k++)
							{
								if(CorrectOperators[k].OperatorKey == op.OperatorKey)
								{
									IncorrectOperators.Add(op);

									_Errors.Add(
										op.OperatorToken,
										"DuplicateOperator",
										StringResources.GetString(
										    "Compiler", 
										    "DuplicateOperator", 
										    "Duplicate '{0}' operator", 
										    new object[] { op.Name }));
								}
							}

							// verify return-'true' operators return a boolean
							// type
							if(ReturnValueCheckingOperators.Contains(
								DomTypeReference.GetOperatorMethodNameFromText(op.Name)) &&
								!op.ExpressionType.IsBoolean)
							{
								IncorrectOperators.Add(op);

								_Errors.Add(
									op.OperatorToken,
									"OperatorInvalidReturn",
									StringResources.GetString(
									    "Compiler", 
									    "OperatorInvalidReturn", 
									    "Operator '{0}' must return a value of type '{1}'",
									    new object[] { op.Name, DomTypeResolver.boolType.BaseType }));
							}
							else
							{
								op.Name = Components[1];
								CorrectOperators.Add(op);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// The module name is the first identifier under the program-start node.
		/// </summary>
		internal string GetProgramName()
		{ 
			ParseNode TypeNode = _TypeNode;

			ParseNode ModuleStart = TypeNode.SelectFirst(SymbolKey.ProgramStart);
			ParseNode Identifier = ModuleStart.SelectFirst(SymbolKey.Identifier);

			return Identifier.Terminal.Text;
		}

		/// <summary>
		/// Classes and interfaces both take their name from the first identifier under the start
		/// node.
		/// </summary>
		internal string GetTypeName()
		{ 
			ParseNode TypeNode = _TypeNode;

			ParseNode ClassStart = TypeNode.SelectFirst(
				SymbolKey.ClassStart,
				SymbolKey.InterfaceStart);

			ParseNode Identifier = ClassStart.SelectFirst(SymbolKey.Identifier);

			return Identifier.Terminal.Text;
		}

		internal string GetStructureName()
		{ 
			ParseNode TypeNode = FindStructureStart(_TypeNode);

			// structure name
			ParseNode Identifier = TypeNode.SelectFirst(SymbolKey.Identifier);

			return Identifier.Terminal.Text;
		}

		/// <summary>
		/// Accepts either the start node itself or a node that contains one.
		/// </summary>
		internal ParseNode FindStructureStart(ParseNode TypeNode)
		{
			// structure start
			if(TypeNode.Key == SymbolKey.StructureStart)
			{
				return TypeNode;
			}
			return TypeNode.SelectFirst(SymbolKey.StructureStart);
		}

		/// <summary>
		/// Returns the text after the last dot; "Game.Shapes.IShape" gives "IShape", and a name
		/// with no dot is returned unchanged.
		/// </summary>
		internal string GetShortTypeName(string TypeRef)
		{
			int i = TypeRef.LastIndexOf('.');

			if(i == -1)
			{
				return TypeRef;
			}
			return TypeRef.Substring(i+1);
		}

		#endregion Verification Methods

		#region Declaration Methods

		/// <summary>
		/// Builds Clone as: declare result as a new instance of this type, assign each field of
		/// result from the same field of this, then return result. It has no parse node because it
		/// has no source text.
		/// </summary>
		internal void AddCloneMethod()
		{
			DomMethodBuilder CloneMethod = 
				new DomMethodBuilder(this, null);

			CloneMethod.Name = "Clone";
			// The return type is set here directly because the signature-resolving loop in
			// ResolveMembers has already run.
			CloneMethod.ReturnType = this.ExpressionType;

			DomVariableDeclaration cloned = 
				new DomVariableDeclaration(null, Reference, "result");
			CloneMethod.Statements.Add(cloned);

			DomObjectCreateExpression create=
				new DomObjectCreateExpression(Reference, new CodeExpression[0]);

			cloned.InitExpression = create;

			DomVariableReference clonedref = 
				new DomVariableReference(cloned);

			DomThisReference thisref =
				new DomThisReference(this);


			// One assignment per field in _Fields, which holds only what BuildMembers has
			// collected so far.
			for(int i = 0; i < this._Fields.Count; i++)
			{
				DomFieldReference Field1 = new DomFieldReference(
					clonedref, _Fields[i].Name, this._Fields[i].ExpressionType);

				Field1.SetDefiningType(this.Reference);

				DomFieldReference Field2 = new DomFieldReference(
					thisref, _Fields[i].Name, _Fields[i].ExpressionType);

				Field2.SetDefiningType(Reference);

				DomAssignStatement f = new DomAssignStatement(
					Field1, 
					Field2);

				CloneMethod.Statements.Add(f);
			}

			CodeMethodReturnStatement Return = 
				new CodeMethodReturnStatement();

			Return.Expression = clonedref;

			CloneMethod.Statements.Add(Return);

			// Added to both Members and _Methods because BuildMembers has already sorted Members
			// into the typed lists.
			this.Members.Add(CloneMethod);
			this._Methods.Add(CloneMethod);
		}
		#endregion Declaration Methods

		#endregion Methods

		#region Overrides

		public override string ToString()
		{
			return _FullName;
		}

		/// <summary>
		/// Returns the same cached reference as the Reference property.
		/// </summary>
		public DomTypeReference ExpressionType
		{
			get
			{
				return Reference;
			}
		}

		/// <summary>
		/// Returns the range in the source of this DOM object 
		/// without any delimiters
		/// </summary>
		public SourceRange Range
		{
			get
			{
				// Both ranges come from the declaration's parse node.
				return _TypeNode.Range;
			}
		}

		/// <summary>
		/// Returns the range in the source of this DOM object including
		/// any outer (enclosing) delimiters. For instance,
		/// a variable that is declared as:
		/// <code>
		/// Dim i = 3
		/// </code>
		/// will have a 'Normal' range of 'i' (position 4) and an 'Extended' range
		/// of 'Dim i = 3' (position 1)
		/// </summary>
		public SourceRange ExtendedRange
		{
			get
			{
				return _TypeNode.ExtendedRange;
			}
		}

		#endregion Overrides
	}
}
