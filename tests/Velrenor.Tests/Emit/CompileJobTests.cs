/*
 * Compiles KPL test programs into executables in a temporary folder and checks them in three ways:
 * by starting the file under mono, by loading the assembly into this process and calling its Run
 * method, and by reading the errors when compilation fails. Compile feeds RunProgram, and the
 * tests then read public fields such as Log and Grid off the instance it returns. The window test
 * runs its program inside ProgramWindowFixture, so the program's drawing and console input go
 * through the shared program window.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using KPL.Compiler;
using KPL.Compiler.CodeDom;
using KPL.Core.Libraries.Graphics_Shell;
using KPL.Extensibility.Libraries;
using RuntimeLibrary;
using Velrenor.Tests.Drawing;
using Xunit;

namespace Velrenor.Tests.Emit
{
	/// <summary>
	/// KPL programs compiled into executables (test data in Emit/Programs), run in this process
	/// through their start method Run, or under mono.
	/// </summary>
	[Collection("ProgramWindow")]
	public class CompileJobTests
	{
		/// <summary>
		/// A fresh folder named with a new Guid for each test run, so executables and copied
		/// libraries from earlier runs never mix with these.
		/// </summary>
		static readonly string Output = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "velrenor-emit-" + Guid.NewGuid().ToString("N"))).FullName;

		/// <summary>
		/// With text null the source is read from Emit/Programs beside the test assembly; the
		/// executable is written to Output under the same name with .exe.
		/// </summary>
		static CompileResults Compile(string name, string text = null)
		{
			// Discovery runs only when no extensions are loaded yet, and then with false, so a
			// list already filled by another test is kept.
			if (LibraryManager.Extensions.Count == 0)
				LibraryManager.DiscoverExtensions(false);
			string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Emit", "Programs", name + ".kpl");
			return new KPLCompiler().Compile(name + ".kpl", text ?? File.ReadAllText(source), Path.Combine(Output, name + ".exe"));
		}

		/// <summary>
		/// Loads the executable's assembly, takes its first type as the program, creates it and
		/// calls Run with no arguments; the instance is returned so that its fields can be read.
		/// </summary>
		static object RunProgram(CompileResults results)
		{
			// Failing here reports the compile errors instead of a missing or stale executable.
			Assert.Empty(results.Errors);
			Type program = Assembly.LoadFrom(results.PrimaryExecutable).GetTypes()[0];
			object instance = Activator.CreateInstance(program);
			program.GetMethod("Run").Invoke(instance, null);
			return instance;
		}

		[Fact]
		public void ProgramCompilesIntoAnExecutableThatRuns()
		{
			CompileResults results = Compile("Everything");
			Assert.Empty(results.Errors);
			// The compiler lists the libraries the program needs as support files in the output
			// folder.
			foreach (string library in new[] { "KPL.Core.Libraries.dll", "KPL.Extensibility.dll" })
				Assert.Contains(Path.Combine(Output, library), results.SupportFiles);

			// The executable starts, runs Run and ends, with no window to wait for.
			using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + results.PrimaryExecutable + "\"") { UseShellExecute = false, WorkingDirectory = Output }))
			{
				// Sixty seconds; a program that opened a window and waited would fail here instead
				// of hanging the test.
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(0, process.ExitCode);
			}

			object program = RunProgram(results);
			Assert.Equal("for 20;while 5;loop 2;two;case23;grid 34;vals 79;byref 3 twice 42 t353;ctor 1;area 16;op 8;point 3;"
				+ "str ABC len 5 neg -2 mod 2;cos 1;logic;esc a\tb \\x41 A;", program.GetType().GetField("Log").GetValue(program));
			// The window's Exit button finds the library cleanup by this method and attribute.
			Assert.True(program.GetType().GetMethod("OnProgramEnd").IsDefined(typeof(KPL.Extensibility.CleanupAttribute), false));
			// KPL arrays are indexed from 1, so the lower bound is 1, and the cell at (3, 4) holds
			// 34.
			Array grid = (Array)program.GetType().GetField("Grid").GetValue(program);
			Assert.Equal(1, grid.GetLowerBound(0));
			Assert.Equal(34, grid.GetValue(3, 4));
		}

		[Fact]
		public void ProgramDrawsReadsAndWritesInItsWindow()
		{
			CompileResults results = Compile("Window");
			ProgramWindowFixture.Run(() =>
			{
				ConsoleControl view = ProgramWindow.Instance.Console;
				// The keys are queued before Run, so the program's read finds "Ann" and the
				// carriage return already waiting.
				foreach (char c in "Ann\r") view.TypeKey(c);
				RunProgram(results);
				// Pixel colours are compared as indexes into Constants.Colors.
				Assert.Equal(Constants.Colors.IndexOf(Color.Red), DrawingLibrary.Drawing.GetPixelColor(50, 20));
				// Circle is Drawing's global method, not the library type of that name.
				Assert.Equal(Constants.Colors.IndexOf(Color.Red), DrawingLibrary.Drawing.GetPixelColor(200, 200));
				Assert.Contains("Hello Ann", view.TextView.Text);
			});
		}

		[Fact]
		public void LibraryConstantsAndArraysOfAnyElementTypeReachTheLibraries()
		{
			// Math.Degrees, Math.EulerNumber and Fonts.Arial are constants; ArrayLength takes an array aliased Any.
			object program = RunProgram(Compile("LibraryValues"));
			Assert.Equal("-1 2.71828182845905 Arial 32", program.GetType().GetField("Log").GetValue(program));
		}

		[Theory]
		[InlineData("Program P\n    Method Main()\n        Define n As Integer =\n    End Method\nEnd Program\n", 2, 29, "SyntaxError")]
		[InlineData("Program P\n    Method Main()\n        Define n As Integer\n        n = Missing + 1\n    End Method\nEnd Program\n", 3, 12, "UndefinedName")]
		public void CompileErrorComesBackWithItsRangeInsteadOfAnExecutable(string text, int line, int column, string key)
		{
			// The expected line is part of the name, Broken2 and Broken3, so each case writes its
			// own file. Lines and columns are 0-based: in the second case "Missing" starts 12
			// characters into the fourth line.
			CompileResults results = Compile("Broken" + line, text);
			CompileError error = Assert.Single(results.Errors);
			Assert.Equal(key, error.ErrorID);
			Assert.Equal(line, error.Range.StartLine);
			Assert.Equal(column, error.Range.StartColumn);
			// A failed compile gives an empty path and writes no executable.
			Assert.Equal("", results.PrimaryExecutable);
			Assert.False(File.Exists(Path.Combine(Output, "Broken" + line + ".exe")));
		}
	}
}
