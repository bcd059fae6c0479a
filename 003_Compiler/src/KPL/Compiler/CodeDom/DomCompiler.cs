using System;
using System.CodeDom;

using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// Used for compiling the parsed KPL parse tree.
	/// This should be used as a direct pipe through the KPLCompiler class 
	/// because it does not do any error handling on its own.
	/// </summary>
	[Serializable]
	public class DomCompiler
	{
		private DomNamespaceBuilder nspace;
		private DomTypeResolver resolver;
		private CompileErrorList errors;
		private CompileErrorList warnings;
		
		public DomCompiler()
		{
			// The errors and warnings lists are made once and shared with every namespace built
			// here.
			resolver = new DomTypeResolver();
			errors = new CompileErrorList();
			warnings = new CompileErrorList();
			warnings.IsWarningList = true;
		}
		
		public CompileErrorList Errors
		{
			get
			{
				return errors;
			}
		}

		public CompileErrorList Warnings
		{
			get
			{
				return warnings;
			}
		}

		public CodeCompileUnit CompileUnit
		{
			get
			{
				CodeCompileUnit compileUnit = new CodeCompileUnit();
				// A new compile unit is made on every read, and it needs BuildDom to have run
				// first so that nspace is set.
				compileUnit.Namespaces.Add(nspace);
				return compileUnit;
			}
		}

		public DomNamespaceBuilder Namespace
		{
			get
			{
				return nspace;
			}
		}

		public DomTypeBuilder MainClass
		{
			get
			{
				// Returns the first entry class, or null when there is none.
				foreach(DomTypeBuilder type in nspace.Types)
				{
					if(type.IsEntryClass)
					{
						return type;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Builds the DomNamespaceBuilder.
		/// After the Dom is built, you can use the 
		/// Namespace property to view the root Dom.
		/// </summary>
		/// <param name="rootNode">A ParseNode that contains the source.</param>
		/// <param name="structureOnly">This will tell the compiler to only set up the 
		/// class structures, without actually compiling the methods.</param>
		public void BuildDom(ParseNode rootNode, bool structureOnly)
		{
			// Every call replaces the namespace. The errors and warnings lists are not cleared, so
			// messages from earlier calls remain.
			nspace = new DomNamespaceBuilder(resolver, rootNode, errors, warnings);

			// These steps MUST be in this order.

			// Step 1: Set up the class structures.
			nspace.BuildTypes();
			
			// Step 2: Resolve the members of the class structures.
			nspace.ResolveTypeMembers();
			
			// Step 3: Check to see if we should go any further
			if(structureOnly)
			{
				// With structureOnly set, member bodies are never finalized.
				return;
			}
			
			// Step 4: Finish the members.
			nspace.FinalizeTypeMembers();
		}
	}
}
