/*
 * Parses KPL source with the grammar table embedded in the parser assembly, then builds the
 * checked model with DomCompiler. The tests assert on the model's types, methods, statements,
 * errors and warnings. The static constructor loads the grammar once, and it discovers library
 * extensions only when none are loaded, because the model binds calls such as PrintLine and
 * TextOutputFile to library types. Build fails the test on any parse error, so the errors checked
 * later come from BuildDom and not from the parser. The Shapes program feeds the model tests, and
 * a template with one hole feeds the error cases.
 */
using System.CodeDom;
using System.IO;
using System.Linq;

using KPL.Compiler.CodeDom;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;
using KPL.Extensibility.Libraries;
using Xunit;

namespace Velrenor.Tests.Model
{
	/// <summary>
	/// Classes in the ProgramWindow collection do not run in parallel with one another.
	/// </summary>
	[Collection("ProgramWindow")]
	public class ModelTests
	{
		static readonly GrammarDefinition Grammar;

		static ModelTests()
		{
			// The grammar table is read from the KPL.cgt resource, and the stream is disposed once
			// the definition has been built.
			using (Stream table = typeof(GrammarDefinition).Assembly.GetManifestResourceStream("KPL.cgt"))
			{
				Grammar = new GrammarDefinition(table);
			}
			// Another class in the same test process may already have loaded the extensions, so
			// discovery runs only when the list is empty.
			if (LibraryManager.Extensions.Count == 0)
				LibraryManager.DiscoverExtensions(true);
		}

		static DomCompiler Build(string text, bool structureOnly = false)
		{
			ParseResults parsed = Grammar.CreateParser().Parse("test.kpl", text, 10, new RuleKey[0],
				new SymbolKey[] { SymbolKey.NewLine, SymbolKey.NewLines }, new SymbolKey[0]);
			// A parse error fails the test at once, so the model is only ever built from a clean
			// parse tree.
			Assert.Empty(parsed.Errors);
			DomCompiler dom = new DomCompiler();
			// When structureOnly is true, BuildDom leaves method bodies and field initialisers
			// empty, as StructureOnlyLeavesTheBodiesOut checks.
			dom.BuildDom(parsed.RootNode, structureOnly);
			return dom;
		}

		/// <summary>
		/// The program declares a constant, an array field, an interface, a structure, and a class
		/// with a field, constructor, property, function and operator. It also has a program-level
		/// function and a start method that uses For, If, While, Loop, Select, indexing, the
		/// operator and library calls.
		/// </summary>
		const string Shapes = @"Program Shapes
	Constant Limit As Integer = 10
	Define primes As Integer[] = {2, 3, 5}

	Interface IShape
		Function Area() As Decimal
		End Function
	End Interface

	Structure Point
		X As Integer
		Y As Integer
	End Structure

	Class Square Implements IShape
		Private Define size As Decimal = 2
		Constructor()
			size = 3
		End Constructor
		Property Side As Decimal
			Get
				Return size
			End Get
			Set(Value As Decimal)
				size = Value
			End Set
		End Property
		Function Area() As Decimal
			Return size * size
		End Function
		Operator +(A As Square, B As Square) As Square
			Define s As Square
			s.Side = A.Side + B.Side
			Return s
		End Operator
	End Class

	Function Twice(n As Integer) As Integer
		Return n * 2
	End Function

	Start Method Main()
		Define i As Integer
		Define sum As Decimal = 0
		Define sq As Square
		Define p As Point
		For i = 1 To Limit Step 2
			sum = sum + Twice(i)
			If i > 5 And Not (i = 7) Then
				Break
			Else If i = 3 Then
				Continue
			Else
				sum = sum - 1
			End If
		Next
		While sum > 100
			sum = sum / 2
		End While
		Loop
			Break
		End Loop
		Select i
			Case 1, 2
				p.X = -i
			End Case
			Case Else
				p.Y = i Mod 2
			End Case
		End Select
		primes[1] = Twice(primes[2])
		sq = sq + sq
		PrintLine(""Sum: "" + sum + Math.Pi)
		Define f As FileIO.TextOutputFile = TextOutputFile(""model.txt"")
		f.Close()
		DebugBreak
	End Method
End Program
";

		static DomMethodBuilder Method(DomTypeBuilder type, string name)
		{
			// Single fails when the type has no method of that name or has more than one, so
			// overloads cannot be picked this way.
			return type.Methods.Single(m => m.Name == name);
		}

		[Fact]
		public void BuildsTheCheckedModelOfAProgram()
		{
			DomCompiler dom = Build(Shapes);
			// On failure, the message lists each error with its range.
			Assert.True(dom.Errors.Count == 0, string.Join("\n", dom.Errors.Select(e => e.Range + " " + e)));
			Assert.Empty(dom.Warnings);

			DomTypeBuilder program = dom.MainClass;
			Assert.Equal("Shapes", program.Name);
			// The program class comes first, followed by the other types in source order, so index
			// 3 below is Square.
			Assert.Equal(new[] { "Shapes", "IShape", "Point", "Square" }, dom.Namespace.Types.Select(t => t.Name));
			DomTypeBuilder square = dom.Namespace.Types[3];
			Assert.Equal("IShape", ((DomTypeReference)square.BaseTypes[0]).ToString());
			// Area implements the interface's member and is built as virtual; the + operator is
			// named op_Addition.
			Assert.True(Method(square, "Area").IsVirtual);
			Assert.Equal("op_Addition", square.Operators[0].Name);
			Assert.True(square.Properties[0].HasGet && square.Properties[0].HasSet);
			Assert.True(Method(program, "Twice").IsFunction);

			// The start method Main is built under the name Run and is flagged as the entry point.
			DomMethodBuilder main = Method(program, "Run");
			Assert.True(main.IsEntryPointMethod);

			// For i = 1 To Limit Step 2: i <= Limit, then sum = sum + Twice(i) in Decimal
			DomIterationStatement loop = main.Statements.OfType<DomIterationStatement>().First();
			// With the positive step 2, the loop's test is i <= Limit.
			Assert.Equal(CodeBinaryOperatorType.LessThanOrEqual, ((DomCompareExpression)loop.TestExpression).Operator);
			DomAssignStatement add = (DomAssignStatement)loop.Statements[0];
			// Although sum + Twice(i) is an addition, it is a DomMultExpression, typed Decimal
			// because sum is Decimal.
			DomMultExpression sum = (DomMultExpression)add.Right;
			Assert.True(sum.ExpressionType.IsDecimal);
			// Twice returns Integer, so its call sits inside a cast on the right of the addition
			// and binds to the program's own Twice builder.
			DomMethodInvoke twice = (DomMethodInvoke)((DomCastExpression)sum.Right).Expression;
			Assert.Same(Method(program, "Twice"), twice.Signature);
			// This follows the If to its Else If branch, whose true branch must hold one Continue.
			Assert.Single(loop.Statements.OfType<DomConditionStatement>().Single().FalseStatements.OfType<DomConditionStatement>().Single().TrueStatements.OfType<DomContinueStatement>());

			// sq = sq + sq calls the class's operator; PrintLine is a global member of the Drawing library
			DomAssignStatement operatorCall = main.Statements.OfType<DomAssignStatement>().Last();
			Assert.IsType<DomOperatorBuilder>(((DomMethodInvoke)operatorCall.Right).Signature);
			// The first top-level expression statement is the PrintLine call; statements nested in
			// the loops and in Select are not part of this list.
			DomMethodInvoke print = (DomMethodInvoke)main.Statements.OfType<CodeExpressionStatement>().First().Expression;
			Assert.Equal("PrintLine", print.Method.MethodName);
			Assert.True(print.DefiningType.IsLibrary);
			// "Sum: " + sum + Math.Pi is a DomMultExpression as well, typed String.
			Assert.True(((DomMultExpression)print.Parameters[0]).ExpressionType.IsString);

			// A call of a type's name makes an object with the constructor that takes the arguments
			DomObjectCreateExpression create = (DomObjectCreateExpression)main.Statements.OfType<DomVariableDeclaration>().Last().InitExpression;
			Assert.Single(((CodeConstructor)create.ReferenceTarget).Parameters);
			Assert.True(create.ExpressionType.IsLibraryType);
		}

		[Fact]
		public void StructureOnlyLeavesTheBodiesOut()
		{
			DomCompiler dom = Build(Shapes, true);
			DomTypeBuilder program = dom.MainClass;
			// With the structure only, Run has no statements, but Twice's return type is still
			// resolved and primes keeps its array type without an initialiser.
			Assert.Empty(Method(program, "Run").Statements);
			Assert.True(((DomTypeReference)Method(program, "Twice").ReturnType).IsInteger);
			DomFieldBuilder primes = program.Fields.Single(f => f.Name == "primes");
			Assert.True(primes.ExpressionType.IsArray);
			Assert.Null(primes.InitExpression);
		}

		const string Template = "Program P\n\tFunction Twice(n As Integer) As Integer\n\t\tReturn n\n\tEnd Function\n\tStart Method Main()\n{0}\n\tEnd Method\nEnd Program\n";

		[Theory]
		[InlineData("\t\tx = 1", "UndefinedName", 6, 2)]
		[InlineData("\t\tDefine b As Boolean = 1", "AssignTypeMismatch", 6, 24)]
		[InlineData("\t\tDefine b As Boolean\n\t\tb = \"yes\"", "AssignTypeMismatch", 7, 6)]
		[InlineData("\t\tDefine n As Integer = Twice(\"a\")", "ArgumentTypeMismatch", 6, 30)]
		[InlineData("\t\tTwice(1, 2)", "WrongArgumentCount", 6, 2)]
		[InlineData("\t\tIf 1 Then\n\t\tEnd If", "BooleanExpected", 6, 5)]
		[InlineData("\t\tBreak", "JumpOutsideLoop", 6, 2)]
		[InlineData("\t\tDefine n As Integer = 1.5 + Nothing()", "MethodNotFound", 6, 30)]
		public void ReportsSemanticErrorsAtTheirRange(string body, string key, int line, int column)
		{
			DomCompiler dom = Build(string.Format(Template, body));
			// Assert.Single also fails when the body produces a second error.
			CompileError error = Assert.Single(dom.Errors);
			Assert.Equal(key, error.ErrorID);
			// StartLine is zero-based, hence the + 1.
			Assert.Equal(line, error.Range.StartLine + 1);
			Assert.Equal(column, error.Range.StartColumn);
		}

		[Theory]
		[InlineData("Program P\n\tStart Method A()\n\tEnd Method\n\tStart Method B()\n\tEnd Method\nEnd Program\n", "DuplicateEntryPoint", 4)]
		[InlineData("Program P\n\tStart Method A(x As Integer)\n\tEnd Method\nEnd Program\n", "InvalidParamInMethodMain", 2)]
		public void ReportsInvalidStartMethods(string text, string key, int line)
		{
			DomCompiler dom = Build(text);
			CompileError error = dom.Errors.First(e => e.ErrorID == key);
			Assert.Equal(line, error.Range.StartLine + 1);
		}

		[Fact]
		public void WarnsOfAnUnusedParameter()
		{
			DomCompiler dom = Build("Program P\n\tMethod M(unused As Integer)\n\tEnd Method\nEnd Program\n");
			Assert.Empty(dom.Errors);
			CompileError warning = Assert.Single(dom.Warnings);
			Assert.Equal("UnusedParameter", warning.ErrorID);
			Assert.True(warning.IsWarning);
			// StartLine 1 is the Method M line, the second line in zero-based counting.
			Assert.Equal(1, warning.Range.StartLine);
		}
	}
}
