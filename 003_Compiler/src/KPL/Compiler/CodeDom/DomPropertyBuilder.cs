/*
 * Builds a property of a compiled type from its parse node in stages: the constructor sets name,
 * access and virtual flag, ResolveSignature then resolves the property type and creates the Get
 * and Set method builders, and ApplyAccessors builds their bodies and copies the statements into
 * the property. ApplyAccessors only acts on accessors that ResolveSignature created, so the
 * signature must be resolved first. Rule violations are added as compile errors rather than
 * thrown, and building goes on after most of them.
 */
using System;
using System.Reflection.Emit;
using System.CodeDom;

using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// This is part of the Dom, used by the compiler to build code.
	/// </summary>
	[Serializable]
	public class DomPropertyBuilder : CodeMemberProperty, IReferenceTarget, ITypedObject, IHasExtendedRange, IHasRange, IExposesDefiningType
	{
		private DomTypeBuilder parent;
		private DomTypeReference propertyType;
		private ParseNode node;
		/// <summary>
		/// Context for resolving the property type, with the enclosing type as SelfType.
		/// </summary>
		private BuildContext context;
		
		/// <summary>
		/// Accessor builders; they stay null until ResolveSignature finds the matching accessor
		/// node.
		/// </summary>
		private DomMethodBuilder get;
		private DomMethodBuilder set;
		private bool isVirtual;

		public DomPropertyBuilder()
		{
			throw new System.NotSupportedException();
		}

		public DomPropertyBuilder(DomTypeBuilder Parent, ParseNode Node)
		{
			parent = Parent;
			this.node = Node;
			this.context = new BuildContext(parent);
			this.context.SelfType = parent;

			// The first child is the declaration that holds both the identifier and the type.
			ParseNode decl = this.node.Nodes[0];
			
			ParseNode identifier = decl.SelectFirst(SymbolKey.Identifier);
			ParseNode accessNode = this.node.SelectFirst(SymbolKey.AccessModifier);
			
			// Public or a missing modifier gives Public, and Private gives Private and Final; the
			// text is matched without regard to case. Any other modifier text leaves Attributes
			// unchanged.
			if(accessNode != null)
			{
				if(0 == string.Compare(accessNode.Text, "public", true))
				{
					this.Attributes = MemberAttributes.Public;
				}
				else if(0 == string.Compare(accessNode.Text, "private", true))
				{
					// An interface rejects Private with an error and keeps the default attributes.
					if (parent.IsInterface)
					{
						parent.GetCompileErrors().Add(accessNode
										, "InterfacePrivateAccess"
										, StringResources.GetString("Compiler"
											, "InterfacePrivateAccess"
											, "The 'Private' keyword cannot be used in an Interface"
											, new object[0]));
					}
					else
					{
						this.Attributes = MemberAttributes.Private | MemberAttributes.Final;
					}
				}
			} 
			else
			{
				this.Attributes = MemberAttributes.Public;
			}
			
			this.Name = identifier.Terminal.Text;
			// Interface properties start virtual; other properties start non-virtual.
			IsVirtual = parent.IsInterface;
		}

		public DomMethodBuilder GetMethod
		{
			get
			{
				return get;
			}
		}

		public DomMethodBuilder SetMethod
		{
			get
			{
				return set;
			}
		}

		public bool IsVirtual
		{
			get
			{
				return isVirtual;
			}
			set
			{
				isVirtual = value;
			}
		}

		/// <summary>
		/// Builds each accessor's body. For an interface the accessor is forced virtual and must be
		/// empty; otherwise it follows IsVirtual, must contain statements, and those statements are
		/// appended to GetStatements or SetStatements.
		/// </summary>
		internal void ApplyAccessors()
		{
			if(get != null)
			{
				get.BuildBody();
				
				if(parent.IsInterface)
				{
					get.IsVirtual = true;
					if(get.Statements.Count > 0)
					{
						parent.GetCompileErrors().Add(get.ParseTree
										, "InterfaceMemberCannotContainCode"
										, StringResources.GetString("Compiler"
											, "InterfaceMemberCannotContainCode"
											, "An Interface cannot contain executable code"
											, new object[0]));
					}
				}
				else
				{
					get.IsVirtual = IsVirtual;
					if(get.Statements.Count == 0)
					{
						parent.GetCompileErrors().Add(get.ParseTree
							, "PropertyAccessorIsEmpty"
							, StringResources.GetString("Compiler"
								, "PropertyAccessorIsEmpty"
								, "This Property method does not contain any code"
								, new object[0]));
						
					}
					else
					{
						GetStatements.AddRange(get.Statements);
					}
				}
			}
			
			if(set != null)
			{
				set.BuildBody();
				
				if(parent.IsInterface)
				{
					set.IsVirtual = true;
					if(set.Statements.Count > 0)
					{
						parent.GetCompileErrors().Add(set.ParseTree
										, "InterfaceMemberCannotContainCode"
										, StringResources.GetString("Compiler"
											, "InterfaceMemberCannotContainCode"
											, "An Interface cannot contain executable code"
											, new object[0]));
						
					}
				}
				else
				{
					set.IsVirtual = IsVirtual;
					if(set.Statements.Count == 0)
					{
						parent.GetCompileErrors().Add(set.ParseTree
							, "PropertyAccessorIsEmpty"
							, StringResources.GetString("Compiler"
								, "PropertyAccessorIsEmpty"
								, "This Property method does not contain any code"
								, new object[0]));
						
					}
					else
					{
						SetStatements.AddRange(set.Statements);
					}
				}
			}
		}

		/// <summary>
		/// Call before ApplyAccessors. An invalid property type is reported but still assigned to
		/// Type, so the accessors are built with it.
		/// </summary>
		internal void ResolveSignature()
		{
			propertyType = DomTypeReference.FromParseNode(context, node.Nodes[0]);
			
			if(!context.IsValidVariableType(propertyType))
			{
				context.Errors.Add(
					node
					, "InvalidVariableType"
					, StringResources.GetString("Compiler"
						, "InvalidVariableType"
						, "{0} is not a valid variable type"
						, new object[] { propertyType.ToString() }));
			}
			
			Type = propertyType;
			
			//
			// Check for a Get or Set Method.
			//
			ParseNodeList GetMethodNode = node
				.Select(SymbolKey.PropertyGetMethod, true);
			ParseNodeList SetMethodNode = node
				.Select(SymbolKey.PropertySetMethod, true);

			// A null or empty selection counts as no accessor.
			HasGet = (GetMethodNode != null && GetMethodNode.Count > 0);
			HasSet = (SetMethodNode != null && SetMethodNode.Count > 0);
			
			if(!HasGet && !HasSet)
			{
				parent.GetCompileErrors().Add(this.node
					, "PropertyWithNoAccessors"
					, StringResources.GetString("Compiler"
						, "PropertyWithNoAccessors"
						, "A Property must define a Get or Set method, or both"
						, new object[0]));
				// With neither accessor, both builders stay null and ApplyAccessors does nothing.
				return;
			}
			
			if(HasGet)
			{
				if(GetMethodNode.Count != 1)
				{
					parent.GetCompileErrors().Add(
						this.node
						, "SinglePropertyGet"
						, StringResources.GetString("Compiler"
							, "SinglePropertyGet"
							, "Only one Property Get method is allowed"
							, new object[0]));	
				}
							
				// Even when more than one Get node is found, only the first is built.
				DomMethodBuilder g = new DomMethodBuilder(
					parent 
					, GetMethodNode[0]);
				g.ResolveReturnType();
				
				// The return type resolved from the method node is overwritten with the property
				// type.
				g.ReturnType = propertyType;
				this.get = g;
			}

			if(HasSet)
			{
				if(SetMethodNode.Count != 1)
				{
					parent.GetCompileErrors().Add(
						this.node
						, "SinglePropertySet"
						, StringResources.GetString("Compiler"
							, "SinglePropertySet"
							, "Only one Property Set method is allowed"
							, new object[0]));	
				}
				
				DomMethodBuilder s = new DomMethodBuilder(
					parent 
					, SetMethodNode[0]);
				s.ResolveReturnType();
				
				// The setter must take exactly one parameter of the property type; for a property
				// of type T, a setter with two parameters, or with one parameter of another type,
				// is reported, but the builder is still kept.
				if(s.Parameters.Count != 1 || 
					!DomTypeResolver.AreSameType(propertyType, s.Parameters[0].Type) )
				{
					parent.GetCompileErrors().Add(
						SetMethodNode[0]
						, "PropertySetMustDefineSingleParameter"
						, StringResources.GetString("Compiler"
							, "PropertySetMustDefineSingleParameter"
							, "Method {0} must define a single parameter of type {1}"
							, new object[] { s.Name, this.ExpressionType.ToString() }));
				}
				this.set = s;	
			}
		}
		
		public override string ToString()
		{
			return string.Format("Property {0} As {1}", 
				Name, Type != null ? Type.ToString() : "Unknown");
		}

		public DomTypeReference DefiningType
		{
			get
			{
				return parent.Reference;
			}
		}

		public SourceRange ExtendedRange
		{
			get
			{
				return node.ExtendedRange;
			}
		}

		public SourceRange Range
		{
			get
			{
				return node.Range;
			}
		}

		public DomTypeReference ExpressionType
		{
			get
			{
				// Casts Type, which ResolveSignature sets to the resolved property type.
				return (DomTypeReference)Type;
			}
		}
	}
}
