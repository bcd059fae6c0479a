/*
 * Checks the library calls that compiled programs make: shape geometry, strings, maths, vectors,
 * collections and text files. Tests that create shapes or files go through
 * ProgramWindowFixture.Run, so they execute on the fixture's single UI thread with its temporary
 * working folder. A failed assertion is rethrown on the test thread. The pure string, maths and
 * collection tests call the libraries directly. Many assertions pin down counting from 1: string
 * positions, list items and the lower bounds of returned arrays.
 */
using System;
using System.IO;
using System.Linq;
using Collections;
using KPL.Core.Libraries;
using Xunit;
using D = DrawingLibrary;
using Strings = StringLibrary.Strings;

namespace Velrenor.Tests.Drawing
{
	/// <summary>
	/// Geometry, text, maths, collections, files and the runtime helpers that compiled programs
	/// call; the shapes run on the UI thread because they register with the program window.
	/// </summary>
	[Collection("ProgramWindow")]
	public class LibraryJobTests
	{
		[Fact]
		public void ShapeGeometry()
		{
			ProgramWindowFixture.Run(() =>
			{
				// The two diagonals of a 10 by 10 square cross at (5,5); the next pair, horizontal
				// at y=0 and y=5, never meet.
				Assert.True(new D.Line(0, 0, 10, 10).IntersectsLine(new D.Line(0, 10, 10, 0)));
				Assert.False(new D.Line(0, 0, 10, 0).IntersectsLine(new D.Line(0, 5, 10, 5)));

				var points = new D.PointList();
				points.AddNew(0, 0); points.AddNew(10, 0); points.AddNew(10, 10); points.AddNew(0, 10); points.AddNew(5, 5);
				// The corners fix the circle: its centre is (5,5) and its radius is half the
				// diagonal, sqrt(200)/2 = sqrt(50) ≈ 7.071. The inner point (5,5) changes nothing.
				D.Circle circle = points.GetBoundingCircle();
				Assert.Equal(5, circle.Center.X, 3);
				Assert.Equal(5, circle.Center.Y, 3);
				Assert.Equal(Math.Sqrt(50), circle.Radius, 3);
				// A triangle whose smallest circle is set by all three corners.
				var triangle = new D.PointList();
				triangle.AddNew(0, 0); triangle.AddNew(6, 0); triangle.AddNew(3, 4);
				// The centre is (3,y) with 9+y² = (4-y)², so y = 0.875 and the radius is
				// sqrt(9+0.765625) = 3.125.
				Assert.Equal(3.125, triangle.GetBoundingCircle().Radius, 3);

				D.Polygon square = points.CreatePolygon();
				Assert.True(square.ContainsPoint(new D.Point(3, 3)));
				Assert.False(square.ContainsPoint(new D.Point(30, 3)));
				// The line y=5 from x=-5 to 5 crosses the square's left edge at x=0.
				Assert.True(square.IntersectsLine(new D.Line(-5, 5, 5, 5)));

				// Two bars crossed like a plus sign, with no corner of either inside the other.
				var across = new D.PointList();
				across.AddNew(0, 0); across.AddNew(100, 0); across.AddNew(100, 20); across.AddNew(0, 20);
				var down = new D.PointList();
				down.AddNew(0, 0); down.AddNew(20, 0); down.AddNew(20, 100); down.AddNew(0, 100);
				D.Polygon bar = across.CreatePolygon();
				D.Polygon upright = down.CreatePolygon();
				// After the offsets the bar spans x 0–100, y 40–60 and the upright x 40–60, y
				// 0–100, so they overlap only in the middle 20 by 20 square.
				bar.Y = 40;
				upright.X = 40;
				Assert.True(bar.IntersectsPolygon(upright));
				// A disposed child no longer follows its parent.
				D.Polygon child = down.CreatePolygon();
				child.SetParent(bar);
				((IDisposable)child).Dispose();
				// Nothing is asserted here; the test passes as long as scaling the parent after
				// the child's Dispose does not throw.
				bar.Scale(150);

				// The list holds five points counted from 1, so 6 is past the end; item 2 is
				// (10,0).
				Assert.Throws<Exception>(() => points.Item(6));
				Assert.Equal(10, points.Item(2).X);
			});
		}

		[Fact]
		public void StringsMathAndVectorsCountFromOne()
		{
			// The search starts at position 4 of "abcabc", finding the second "c" at 6; a start
			// past the end gives -1 instead of throwing.
			Assert.Equal(6, Strings.IndexOf("abcabc", "c", 4));
			Assert.Equal(-1, Strings.IndexOf("abc", "c", 9));
			// From position 4 of "hello" only "lo" remains, so the length of 10 is cut short; a
			// start of 0 gives "".
			Assert.Equal("lo", Strings.SubString("hello", 4, 10));
			Assert.Equal("", Strings.SubString("hello", 0, 2));
			Array parts = Strings.Split("a,b", ",");
			Assert.Equal(1, parts.GetLowerBound(0));
			Assert.Equal("b", parts.GetValue(2));

			Assert.Equal(5, MathLibrary.Math.CreateVector(3, 4).Length, 6);
			Assert.Equal(90, MathLibrary.Math.RadiansToDegrees(Math.PI / 2), 6);
			var vectors = new MathLibrary.VectorList();
			vectors.Add(MathLibrary.Math.CreateVector(1, 2));
			Assert.Equal(2, vectors.Item(1).Y);
			Assert.ThrowsAny<Exception>(() => vectors.Item(0));

			// Both dimensions start at 1, and string elements begin as "" rather than null.
			Array grid = RuntimeHelper.CreateArray(typeof(string), new[] { 2, 3 });
			Assert.Equal(1, grid.GetLowerBound(1));
			Assert.Equal("", grid.GetValue(2, 3));
		}

		[Fact]
		public void CollectionsCountFromOne()
		{
			var ints = new IntegerList();
			// The list is 5,7,5. Removing item 1 returns 5 and leaves 7,5, so item 3 no longer
			// exists.
			ints.Add(5); ints.Add(7); ints.Add(5);
			Assert.Equal(7, ints.Item(2));
			Assert.Equal(3, ints.LastIndexOf(5));
			Assert.Equal(5, ints.RemoveAt(1));
			Assert.Throws<Exception>(() => ints.RemoveAt(3));

			var words = new StringList();
			words.Add("a"); words.Add("b");
			Assert.Equal("a-b", words.Join("-"));
			var gaps = new StringList();
			gaps.Add(""); gaps.Add(""); gaps.Add("c");
			// Empty items still get their separators: "" - "" - "c".
			Assert.Equal("--c", gaps.Join("-"));
			// Compiled programs make their arrays here; a dimension may be empty.
			Assert.Equal(0, RuntimeHelper.CreateArray(typeof(string), new[] { 0 }).Length);

			var stack = new GenericStack();
			stack.Push(1); stack.Push("two");
			Assert.Equal("two", stack.Pop());
			var queue = new GenericQueue();
			queue.Add(1); queue.Add(2);
			Assert.Equal(1, queue.Pop());
			// After the first Pop only 2 is left, so the second Pop inside the lambda succeeds and
			// the third throws.
			Assert.Throws<Exception>(() => { queue.Pop(); queue.Pop(); });
		}

		[Fact]
		public void TextFilesAreWrittenAndReadBack()
		{
			ProgramWindowFixture.Run(() =>
			{
				// A relative name resolves in the working folder that the fixture sets. FindFile
				// returns that full path, or "" when the file is absent.
				using (var output = new FileIO.TextOutputFile("notes.txt"))
				{
					output.WriteLine("first");
					output.Write("second");
					output.Close();
				}
				Assert.Equal(Path.Combine(ProgramWindowFixture.Folder, "notes.txt"), MediaHelper.FindFile("notes.txt"));
				using (var input = new FileIO.TextInputFile("notes.txt"))
				{
					Assert.Equal("first", input.ReadLine());
					Assert.Equal("second", input.ReadToEnd());
					Assert.True(input.EndOfFile);
				}
				Assert.Equal("", MediaHelper.FindFile("absent.txt"));
				Assert.Throws<Exception>(() => new FileIO.TextInputFile("absent.txt"));

				// A save that fails is reported, not lost.
				var full = new FileIO.TextOutputFile("full.txt", new StreamWriter("/dev/full"), false);
				full.Write("text");
				// Writes to /dev/full fail when flushed, so the error surfaces at Close, and the
				// file counts as closed afterwards.
				Assert.ThrowsAny<IOException>(() => full.Close());
				Assert.False(full.IsOpen);
			});
		}

		[Fact]
		public void ShapesAndListsCompareByGeometry()
		{
			ProgramWindowFixture.Run(() =>
			{
				var lines = new D.LineList();
				lines.AddNew(new D.Point(0, 0), new D.Point(10, 10));
				// The shorter line from (0,0) to (5,5) is not the same geometry as the stored one.
				Assert.False(lines.Contains(new D.Line(0, 0, 5, 5)));
				var red = new D.Line(0, 0, 10, 10);
				red.Color = 3;
				lines.Add(red);
				Assert.True(lines.Contains(red));

				var boxes = new D.RectangleList();
				var box = new D.Rectangle(1, 2, 3, 4);
				box.Filled = true;
				boxes.Add(box);
				Assert.True(boxes.Contains(box));
				var circles = new D.CircleList();
				var ring = new D.Circle(new D.Point(5, 5), 2);
				ring.Filled = true;
				circles.Add(ring);
				Assert.True(circles.Contains(ring));

				D.Point none = null;
				// Comparing with a null Point gives false for == and true for != without throwing.
				Assert.False(new D.Point(1, 2) == none);
				Assert.True(new D.Point(1, 2) != none);
			});
		}

		[Fact]
		public void VectorAnglesAreBetweenTheVectors()
		{
			MathLibrary.Vector x = MathLibrary.Math.CreateVector(3, 0), y = MathLibrary.Math.CreateVector(0, 4);
			// (3,0) and (0,4) are perpendicular; (2,3) and (-4,-6) point in opposite directions.
			Assert.Equal(90, x.GetAngleTo(y), 6);
			Assert.Equal(180, MathLibrary.Math.CreateVector(2, 3).GetAngleTo(MathLibrary.Math.CreateVector(-4, -6)), 6);
			// Swapping the two vectors flips the sign of the signed angle.
			Assert.True(x.GetSignedAngle(x, y) > 0);
			Assert.True(x.GetSignedAngle(y, x) < 0);
		}

		[Fact]
		public void CatalogueSeesOnlyNamedNamespaces()
		{
			// 004 skips types outside one-segment namespaces and stops at a public global type.
			var exported = typeof(RuntimeLibrary.ProgramWindow).Assembly.GetExportedTypes();
			Assert.DoesNotContain(exported, t => t.Namespace == null);
			Assert.Contains(exported, t => t.FullName == "Velrenor.OutputMessageService");
		}
	}
}
