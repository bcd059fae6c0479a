using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics.SymbolStore;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;

using KPL.Compiler.CodeDom;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;
using KPL.Extensibility;
using KPL.Extensibility.Libraries;

namespace KPL.Compiler
{
	/// <summary>
	/// What a compile gives: the errors and warnings, the program's structure, and, when it
	/// succeeded, the executable and the files that must lie beside it.
	/// </summary>
	public class CompileResults
	{
		internal List<CompileError> errors = new List<CompileError>();
		internal List<CompileError> warnings = new List<CompileError>();
		internal CodeCompileUnit compileUnit;
		internal string primaryExecutable = "";
		internal List<string> supportFiles = new List<string>();

		public List<CompileError> Errors
		{
			get { return errors; }
		}

		public List<CompileError> Warnings
		{
			get { return warnings; }
		}

		public CodeCompileUnit CompileUnit
		{
			get { return compileUnit; }
		}

		/// <summary>
		/// The full path of the executable, or "" when the program has errors.
		/// </summary>
		public string PrimaryExecutable
		{
			get { return primaryExecutable; }
		}

		/// <summary>
		/// The full paths of the libraries copied beside the executable.
		/// </summary>
		public List<string> SupportFiles
		{
			get { return supportFiles; }
		}

		public bool Success
		{
			get { return errors.Count == 0; }
		}
	}

	/// <summary>
	/// Compiles the text of a KPL source file: parse, build and check the model (DomCompiler), and
	/// emit the executable with the TypeEmitters. The extension libraries must have been discovered
	/// (LibraryManager.DiscoverExtensions) before.
	/// </summary>
	public class KPLCompiler
	{
		internal const int MaxErrors = 25;
		internal static GrammarDefinition grammar;

		internal static GrammarDefinition Grammar
		{
			get
			{
				lock (typeof(KPLCompiler))
				{
					if (grammar == null)
					{
						using (Stream table = typeof(KPLCompiler).Assembly.GetManifestResourceStream("KPL.cgt"))
						{
							grammar = new GrammarDefinition(table);
						}
					}
					return grammar;
				}
			}
		}

		/// <summary>
		/// Parses the text and builds its model; with StructureOnly, the types and the signatures of
		/// their members only.
		/// </summary>
		public CompileResults Parse(string FileName, string Text, bool StructureOnly)
		{
			DomCompiler dom;
			return Parse(FileName, Text, StructureOnly, out dom);
		}

		internal CompileResults Parse(string FileName, string Text, bool StructureOnly, out DomCompiler dom)
		{
			CompileResults results = new CompileResults();
			dom = null;

			ParseResults parsed = Grammar.CreateParser().Parse(FileName, Text, MaxErrors, new RuleKey[0],
				new SymbolKey[] { SymbolKey.NewLine, SymbolKey.NewLines }, new SymbolKey[0]);
			for (int i = 0; i < parsed.Errors.Count; i++)
			{
				SyntaxError error = parsed.Errors[i];
				results.errors.Add(new CompileError(error.Range, "SyntaxError", error.Message));
			}
			if (!parsed.IsSuccessful || parsed.RootNode == null)
			{
				if (results.errors.Count == 0)
					results.errors.Add(new CompileError(SourceRange.Empty, "SyntaxError", StringResources.GetString("Compiler", "ParseFailed", "The program could not be parsed", new object[0])));
				return results;
			}

			dom = new DomCompiler();
			try
			{
				dom.BuildDom(parsed.RootNode, StructureOnly);
				results.compileUnit = dom.CompileUnit;
				parsed.CompiledProgram = results.compileUnit;
			}
			catch (Exception ex)
			{
				Utilities.LogException(ex);
				results.errors.Add(new CompileError(SourceRange.Empty, "InternalError", ex.Message));
			}
			results.errors.AddRange(dom.Errors);
			results.warnings.AddRange(dom.Warnings);
			return results;
		}

		/// <summary>
		/// Compiles the text into the executable ExecutablePath and copies the libraries it uses
		/// beside it. With errors, no executable is written and PrimaryExecutable is "".
		/// </summary>
		public CompileResults Compile(string FileName, string Text, string ExecutablePath)
		{
			DomCompiler dom;
			CompileResults results = Parse(FileName, Text, false, out dom);
			if (results.errors.Count > 0)
				return results;

			string executable = Path.GetFullPath(ExecutablePath);
			try
			{
				List<Assembly> libraries = Emit(FileName, dom, executable);
				results.supportFiles = CopySupportFiles(libraries, Path.GetDirectoryName(executable));
				results.primaryExecutable = executable;
			}
			catch (Exception ex)
			{
				Utilities.LogException(ex);
				results.errors.Add(new CompileError(SourceRange.Empty, "InternalError", ex.Message));
			}
			return results;
		}

		/// <summary>
		/// Emits and saves the executable; returns the library assemblies it uses.
		/// </summary>
		internal List<Assembly> Emit(string FileName, DomCompiler dom, string executable)
		{
			string fileName = Path.GetFileName(executable);
			AssemblyName name = new AssemblyName(Path.GetFileNameWithoutExtension(fileName));
			AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, Path.GetDirectoryName(executable));
			ModuleBuilder module = assembly.DefineDynamicModule(name.Name, fileName, true);
			// Null where the runtime writes no debug symbols.
			ISymbolDocumentWriter document = module.DefineDocument(FileName, Guid.Empty, Guid.Empty, SymDocumentType.Text);

			TypeRegistry registry = new TypeRegistry();
			List<TypeEmitter> types = new List<TypeEmitter>();
			foreach (CodeTypeDeclaration type in dom.Namespace.Types)
			{
				TypeEmitter emitter = new TypeEmitter(module, registry, type);
				emitter.SetDocumentWriter(document);
				types.Add(emitter);
			}
			// Interfaces first, as the classes that implement them need them created.
			types.Sort();

			for (int i = 0; i < types.Count; i++)
				types[i].AddInterfaces();
			for (int i = 0; i < types.Count; i++)
				types[i].DefineMembers();
			for (int i = 0; i < types.Count; i++)
				types[i].EmitBodies();

			List<ExtensionType> used = registry.ReferencedLibraryTypes;
			MethodBuilder main = null;
			for (int i = 0; i < types.Count; i++)
			{
				if (types[i].Main != null)
				{
					main = EmitEntryPoint(types[i]);
					EmitCleanup(types[i], used);
				}
			}

			for (int i = 0; i < types.Count; i++)
				types[i].GetBuiltType();

			assembly.SetEntryPoint(main, PEFileKinds.WindowApplication);
			assembly.Save(fileName);

			List<Assembly> libraries = new List<Assembly>();
			libraries.Add(typeof(RuntimeLibrary.ProgramWindow).Assembly);
			for (int i = 0; i < used.Count; i++)
			{
				if (!libraries.Contains(used[i].DeclaringAssembly))
					libraries.Add(used[i].DeclaringAssembly);
			}
			return libraries;
		}

		/// <summary>
		/// The static Main of the executable: it makes the program object (kept in Global), calls
		/// its start method Run, and keeps the program's window until the user closes it.
		/// </summary>
		internal MethodBuilder EmitEntryPoint(TypeEmitter program)
		{
			MethodBuilder main = program.TypeBuilder.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig, typeof(void), Type.EmptyTypes);
			main.SetCustomAttribute(new CustomAttributeBuilder(typeof(STAThreadAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
			ILGenerator il = main.GetILGenerator();
			il.Emit(OpCodes.Newobj, program.ConstructorBuilder);
			il.Emit(OpCodes.Stsfld, program.GlobalField);
			il.Emit(OpCodes.Ldsfld, program.GlobalField);
			il.EmitCall(OpCodes.Callvirt, program.Main, null);
			il.EmitCall(OpCodes.Call, typeof(RuntimeLibrary.ProgramWindow).GetMethod("WaitForExit"), null);
			il.Emit(OpCodes.Ret);
			return main;
		}

		/// <summary>
		/// The static [Cleanup] OnProgramEnd that the program window calls on exit: it calls the
		/// cleanup method of every library the program uses.
		/// </summary>
		internal void EmitCleanup(TypeEmitter program, List<ExtensionType> used)
		{
			MethodBuilder cleanup = program.TypeBuilder.DefineMethod("OnProgramEnd", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig, typeof(void), Type.EmptyTypes);
			cleanup.SetCustomAttribute(new CustomAttributeBuilder(typeof(CleanupAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
			ILGenerator il = cleanup.GetILGenerator();
			for (int i = 0; i < used.Count; i++)
			{
				if (used[i].CleanupMethod != null)
					il.EmitCall(OpCodes.Call, used[i].CleanupMethod, null);
			}
			il.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// Copies the libraries, and the assemblies they reference from their own folder (such as
		/// KPL.Extensibility.dll), into the executable's folder; returns the copies' paths.
		/// </summary>
		internal List<string> CopySupportFiles(List<Assembly> libraries, string folder)
		{
			List<string> sources = new List<string>();
			for (int i = 0; i < libraries.Count; i++)
				sources.Add(libraries[i].Location);
			for (int i = 0; i < sources.Count; i++)
			{
				foreach (AssemblyName reference in Assembly.LoadFrom(sources[i]).GetReferencedAssemblies())
				{
					string path = Path.Combine(Path.GetDirectoryName(sources[i]), reference.Name + ".dll");
					if (File.Exists(path) && !sources.Contains(path))
						sources.Add(path);
				}
			}

			List<string> copies = new List<string>();
			for (int i = 0; i < sources.Count; i++)
			{
				string copy = Path.Combine(folder, Path.GetFileName(sources[i]));
				if (string.Compare(Path.GetFullPath(sources[i]), Path.GetFullPath(copy), true) != 0)
					File.Copy(sources[i], copy, true);
				copies.Add(copy);
			}
			return copies;
		}
	}
}
