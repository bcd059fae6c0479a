/*
 * Tests the parser built from a compiled grammar table by parsing source text and checking both
 * the parse tree's shape and the syntax errors it reports. A static constructor loads the grammar
 * once, and every test shares it. Parse creates a fresh parser from that grammar for each call.
 * Keys flattens a node's direct children into a space-separated string of symbol keys, so a whole
 * level of the tree can be compared in one assertion.
 */
using System.IO;
using System.Linq;

using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;
using Xunit;

namespace Velrenor.Tests.Parser
{
	public class ParserTests
	{
		/// <summary>
		/// Shared by every test; each Parse call creates its own parser from it rather than reusing
		/// one.
		/// </summary>
		static readonly GrammarDefinition Grammar;

		static ParserTests()
		{
			// The table is read from the assembly that defines GrammarDefinition, and the stream
			// is disposed right after the constructor returns.
			using (Stream table = typeof(GrammarDefinition).Assembly.GetManifestResourceStream("KPL.cgt"))
			{
				Grammar = new GrammarDefinition(table);
			}
		}

		/// <summary>
		/// The text is always parsed under the name "test.kpl"; maxErrors defaults to 10, and the
		/// error-limit test lowers it to 2.
		/// </summary>
		static ParseResults Parse(string text, int maxErrors = 10)
		{
			return Grammar.CreateParser().Parse("test.kpl", text, maxErrors,
				new RuleKey[] { RuleKey.NewLines_NewLine },
				new SymbolKey[] { SymbolKey.NewLine, SymbolKey.NewLines },
				new SymbolKey[0]);
		}

		/// <summary>
		/// Covers direct children only, not descendants; a Parameters node holding one Parameter
		/// and a ParameterItems node gives "Parameter ParameterItems".
		/// </summary>
		static string Keys(ParseNode node)
		{
			return string.Join(" ", node.Nodes.Select(n => n.Key.ToString()));
		}

		const string Program = @"// every construct of the grammar
Program Shapes
	Constant Limit As Integer = 10
	Define total As Decimal = 1.5
	Define grid As Integer[3, 4]
	Define primes As Integer[] = {2, 3, 5}

	Structure Point
		X As Integer
		Y As Integer
	End Structure

	Interface IShape
		Function Area() As Decimal
		End Function
	End Interface

	Class Square Implements IShape, IOther
		Private Define side As Decimal
		Public Property Side As Decimal
			Get
				Return side
			End Get
			Set(value As Decimal)
				side = value
			End Set
		End Property
		Constructor(s As Decimal)
			Me.side = s
		End Constructor
		Function Area() As Decimal
			Return side * side
		End Function
		Operator +(a As Square, b As Square) As Square
			Return a
		End Operator
	End Class

	Method Fill(ByRef values As Integer[], count As Integer)
		For i = 1 To count Step 2 /* odd ones */
			values[i] = -i Mod 3
		Next
	End Method

	Start Method Main()
		Var n As Integer = 0
		While n < Limit And Not (n = 5) Or False
			If n >= 3 Then
				Break
			Else If n <> 2 Then
				Continue
			Else
				n = n + 1
			End If
		End While
		Loop
			DebugBreak
			Break
		End Loop
		Select n
			Case 1, 2
				Console.WriteLine(""one \""or\"" two"")
			End Case
			Case Else
				Fill(primes, 3)
			End Case
		End Select
		Return
	End Method
End Program
";

		[Fact]
		public void ParsesEveryConstructIntoTheTreeTheModelReads()
		{
			ParseResults results = Parse(Program);

			Assert.Empty(results.Errors);
			Assert.True(results.IsSuccessful);
			ParseNode root = results.RootNode;
			Assert.Equal(SymbolKey.Program2, root.Key);
			ParseNode module = root.SelectFirst(SymbolKey.Module);
			Assert.Equal("Shapes", module.SelectFirst(SymbolKey.ProgramStart).SelectFirst(SymbolKey.Identifier).Text);

			ParseNode members = module.SelectFirst(SymbolKey.Members);
			// Nine members in declaration order, so index 3 is primes, 4 is Point, 6 is Square, 7
			// is Fill and 8 is Main.
			Assert.Equal("ConstantDeclaration VariableDeclaration VariableDeclaration VariableDeclaration Structure2 Interface2 UserClass Method2 StartMethod",
				Keys(members));

			// fields: the name under the first child, the initializer right after "="
			ParseNode primes = members.Nodes[3];
			Assert.Equal("primes", primes.Nodes[0].SelectFirst(SymbolKey.Identifier).Text);
			// The initializer is found by position, as the child right after the Eq token.
			Assert.Equal(SymbolKey.ArrayInitExpression, primes.Nodes[primes.IndexOf(SymbolKey.Eq) + 1].Key);
			Assert.NotNull(primes.SelectFirst(SymbolKey.ParamOrReturnTypeDeclaration));
			// Point declares X and Y, so its FieldList holds two Field nodes.
			Assert.Equal(2, members.Nodes[4].SelectFirst(SymbolKey.FieldList).Nodes.Count(n => n.Key == SymbolKey.Field));

			// a class: implements list, access modifiers as siblings before their members
			ParseNode square = members.Nodes[6];
			ParseNode implements = square.SelectFirst(SymbolKey.ClassStart).SelectFirst(SymbolKey.Implements2);
			// The list node's children include the comma token, which is why the joined text is
			// "IShape , IOther".
			Assert.Equal("IShape , IOther", string.Join(" ", implements.Nodes[1].Nodes.Select(n => n.Text)));
			Assert.Equal("AccessModifier VariableDeclaration AccessModifier ClassProperty ClassConstructor Method2 OverloadedOperator",
				Keys(square.SelectFirst(SymbolKey.ClassMembers)));

			// property accessors find the property's name two levels up
			ParseNode get = square.Select(SymbolKey.PropertyGetMethod, true)[0];
			Assert.Equal("Side", get.Parent.Parent.Nodes[0].SelectFirst(SymbolKey.Identifier).Text);
			Assert.Equal("Parameter ParameterItems", Keys(square.Select(SymbolKey.PropertySetMethod, true)[0].SelectFirst(SymbolKey.Parameters)));

			// a method: name, parameters (the second under ParameterItems), ByRef, statements
			ParseNode fill = members.Nodes[7];
			Assert.Equal("Fill", fill.SelectFirst(SymbolKey.MethodStart).SelectFirst(SymbolKey.Identifier).Text);
			ParseNode parameters = fill.SelectFirst(SymbolKey.Parameters);
			Assert.NotNull(parameters.Nodes[0].SelectFirst(SymbolKey.ByRef));
			// The first parameter, values, sits directly under Parameters, and later ones are
			// nested in ParameterItems, so the first Parameter found there is count.
			Assert.Equal("count", parameters.SelectFirst(SymbolKey.ParameterItems).SelectFirst(SymbolKey.Parameter).SelectFirst(SymbolKey.Identifier).Text);
			Assert.Equal(SymbolKey.ForStatement, fill.SelectFirst(SymbolKey.Statements).Nodes.Single().Key);
			// The method node's last child is the "Method" token of "End Method".
			Assert.Equal("Method", fill.Nodes[fill.Nodes.Count - 1].Text);

			ParseNode main = members.Nodes[8];
			Assert.Equal("VariableDeclaration WhileStatement LoopStatement SelectStatement ReturnStatement",
				Keys(main.SelectFirst(SymbolKey.Statements)));
			// Line numbers are zero-based: "Start Method Main" is the 45th line of the text (index
			// 44), and its "End Method" is index 68.
			Assert.Equal(44, main.Range.StartLine);
			Assert.Equal(68, main.ExtendedRange.EndLine);
		}

		[Fact]
		public void KeywordsMatchInAnyCase()
		{
			ParseResults results = Parse("PROGRAM p\n  start METHOD main()\n    define X as integer\n  END method\nend Program");

			Assert.True(results.IsSuccessful);
			// IsReservedWord is static and also ignores case, as "eNd" shows.
			Assert.True(GrammarDefinition.IsReservedWord("eNd"));
			Assert.Equal("X", results.RootNode.Select(SymbolKey.VariableDeclaration, true)[0].Nodes[0].SelectFirst(SymbolKey.Identifier).Text);
		}

		[Fact]
		public void MissingEndOfBlockIsReportedWhereTheBlockEnds()
		{
			ParseResults results = Parse("Program p\n  Method m()\n    x = 1\nEnd Program\n");

			Assert.False(results.IsSuccessful);
			SyntaxError error = Assert.Single(results.Errors);
			Assert.Equal(3, error.Location.Line);
			Assert.Equal(4, error.Location.Column);
			Assert.Equal("Program", error.Token.Text);
			Assert.Contains(error.ExpectedTokens, s => s.Key == SymbolKey.Method);
		}

		[Fact]
		public void UnexpectedTokensAreReportedAtTheirPlaceUpToMaxErrors()
		{
			string text = "Program p\n  Method m()\n    x = = 1\n    y = 2\n    z = )\n    w = 1 + ]\n  End Method\nEnd Program\n";

			ParseResults results = Parse(text);
			Assert.Equal("2 4 5", string.Join(" ", results.Errors.Select(e => e.Location.Line)));
			// In "    x = = 1", the second "=" sits at zero-based column 8.
			Assert.Equal(8, results.Errors[0].Location.Column);
			Assert.Contains("expected", results.Errors[0].Message);

			ParseResults limited = Parse(text, 2);
			// With maxErrors set to 2, only two errors are kept, and the parse stops unaccepted,
			// leaving incomplete nodes.
			Assert.Equal(2, limited.Errors.Count);
			Assert.False(limited.IsAccepted);
			Assert.NotEmpty(limited.IncompleteNodes);
		}
	}
}
