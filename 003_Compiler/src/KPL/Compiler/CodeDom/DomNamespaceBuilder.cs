using System;
using System.CodeDom;
using System.Collections.Generic;

using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// The namespace of one program: its program module, classes, structures and interfaces.
	/// </summary>
	[Serializable]
	public class DomNamespaceBuilder : CodeNamespace
	{
		DomTypeResolver resolver;
		ParseNode root;
		CompileErrorList errors;
		CompileErrorList warnings;
		List<DomTypeBuilder> types;

		public DomNamespaceBuilder(DomTypeResolver Resolver, ParseNode Root, CompileErrorList Errors, CompileErrorList Warnings)
		{
			resolver = Resolver;
			root = Root;
			errors = Errors;
			warnings = Warnings;
			types = new List<DomTypeBuilder>();
			// The resolver now answers for the types of this program only.
			resolver.Types = types;
			Name = "KPLProgram";
		}

		public DomTypeResolver TypeResolver
		{
			get { return resolver; }
		}

		internal CompileErrorList ErrorList
		{
			get { return errors; }
		}

		internal CompileErrorList WarningList
		{
			get { return warnings; }
		}

		/// <summary>
		/// The types built, in source order (the program module first).
		/// </summary>
		public new List<DomTypeBuilder> Types
		{
			get { return types; }
		}

		/// <summary>
		/// Makes a type for each program module, class, structure and interface, then their
		/// members, once every type is known by name.
		/// </summary>
		internal void BuildTypes()
		{
			if(root == null)
				return;
			ParseNodeList typeNodes = new ParseNodeList();
			CollectTypeNodes(root, typeNodes);

			for(int i = 0; i < typeNodes.Count; i++)
			{
				DomTypeBuilder type = new DomTypeBuilder(this, typeNodes[i]);
				types.Add(type);
				base.Types.Add(type);
			}

			for(int i = 0; i < types.Count; i++)
			{
				types[i].BuildMembers();
			}
		}

		static void CollectTypeNodes(ParseNode node, ParseNodeList results)
		{
			if(node.Key == SymbolKey.Module || node.Key == SymbolKey.UserClass ||
				node.Key == SymbolKey.Structure2 || node.Key == SymbolKey.Interface2)
			{
				results.Add(node);
			}
			for(int i = 0; i < node.Nodes.Count; i++)
			{
				CollectTypeNodes(node.Nodes[i], results);
			}
		}

		/// <summary>
		/// Resolves the signatures of every member: field, property, method and operator types.
		/// </summary>
		internal void ResolveTypeMembers()
		{
			for(int i = 0; i < types.Count; i++)
			{
				types[i].ResolveMembers();
			}
		}

		/// <summary>
		/// Builds the bodies of every member and checks the interfaces are implemented.
		/// </summary>
		internal void FinalizeTypeMembers()
		{
			for(int i = 0; i < types.Count; i++)
			{
				types[i].CheckInterfaceImplementations();
			}
			for(int i = 0; i < types.Count; i++)
			{
				types[i].FinalizeMembers();
			}
		}
	}
}
