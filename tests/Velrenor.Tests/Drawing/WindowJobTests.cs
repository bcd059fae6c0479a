using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using KPL.Core.Libraries.Graphics_Shell;
using RuntimeLibrary;
using Xunit;
using D = DrawingLibrary;
using Sprites = SpriteLibrary.Sprites;

namespace Velrenor.Tests.Drawing
{
	/// <summary>
	/// The library jobs that draw, write to the console, move sprites and play sounds, through the
	/// real program window on the UI thread.
	/// </summary>
	[Collection("ProgramWindow")]
	public class WindowJobTests
	{
		static int Argb(Color c) { return Constants.Colors.IndexOf(c); }

		// A pixel of the picture as shown, sprites included.
		static int Shown(int x, int y) { return ProgramWindow.Instance.GetDisplay().SecondaryBuffer.GetPixel(x, y).ToArgb(); }

		[Fact]
		public void DrawingReachesTheBufferAndTheScreen()
		{
			ProgramWindowFixture.Run(() =>
			{
				D.Drawing.ClearBackground(Argb(Color.White));
				var line = new D.Line(10, 10, 100, 10) { Color = Argb(Color.Red) };
				line.Draw();
				var box = new D.Rectangle(20, 40, 30, 20) { Color = Argb(Color.Blue), Filled = true };
				box.Draw();
				Shell.RefreshScreen();

				Assert.Equal(Argb(Color.Red), D.Drawing.GetPixelColor(50, 10));
				Assert.Equal(Argb(Color.Blue), D.Drawing.GetPixelColor(35, 50));
				Assert.Equal(Argb(Color.White), D.Drawing.GetPixelColor(35, 80));
				// A hidden polygon, and one with no points yet, draw nothing.
				var points = new D.PointList();
				points.AddNew(0, 0); points.AddNew(20, 0); points.AddNew(20, 20); points.AddNew(0, 20);
				D.Polygon hidden = points.CreatePolygon();
				hidden.Filled = true;
				hidden.Color = Argb(Color.Red);
				hidden.X = 200;
				hidden.Y = 200;
				hidden.Visible = false;
				hidden.Draw();
				new D.Polygon().Draw();
				Assert.Equal(Argb(Color.White), D.Drawing.GetPixelColor(210, 210));
				// Every dirty area was copied to the window.
				Assert.Equal(0, ProgramWindow.Instance.GetDisplay().DirtyRegions.Count);

				// Algebra coordinates put the origin at the middle with Y upwards; both flips at once are refused.
				Shell.SetAlgebraCoordinates();
				D.Drawing.DrawPoint(0, 10, Argb(Color.Lime));
				var panel = ProgramWindow.Instance.GetDisplay();
				Assert.Equal(Color.Lime.ToArgb(), panel.BackBufferImage.GetPixel(panel.OriginX, panel.OriginY - 10).ToArgb());
				Assert.Throws<Exception>(() => Shell.SetOrigin(5, 5, true, true));
				Shell.SetDeviceCoordinates();
			});
		}

		[Fact]
		public void ConsoleWritesAndReadsTypedKeys()
		{
			ProgramWindowFixture.Run(() =>
			{
				ConsoleLibrary.Console.Clear();
				// A first line long enough to wrap, written on in a second part.
				ConsoleLibrary.Console.Write(string.Concat(Enumerable.Repeat("wrapping ", 40)));
				ConsoleLibrary.Console.WriteLine("Hello");
				ConsoleControl view = ProgramWindow.Instance.Console;
				Assert.True(view.Visible);

				// Real key events: xdotool sends them through the X server, as a keyboard does.
				view.TextView.Focus();
				using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", "windowfocus --sync " + ProgramWindow.Instance.Handle
					+ " key --delay 10 B o p BackSpace b Return A n n space L e e Return 4 1 Return 1 period 7 5 Return h i d d e n Return")
					{ UseShellExecute = false }))
					Assert.True(xdotool.WaitForExit(20000));
				for (int i = 0; i < 50; i++) { Application.DoEvents(); Thread.Sleep(10); }
				// Checked first, so that a lost Enter fails here instead of waiting for ever.
				Assert.Equal("Bop\bb\rAnn Lee\r41\r1.75\rhidden\r", new string(view.TypedKeys.ToArray()));
				Assert.Equal("Bob", ConsoleLibrary.Console.ConsoleReadLine("Name? ", true));
				Assert.Contains("Hello\nName? Bob\n", view.TextView.Text.Replace("\r", ""));

				// A program's reads: one echoed, three not, whose prompts stay on one line; a long line wraps behind them.
				Assert.Equal("Ann Lee", ConsoleLibrary.Console.ConsoleReadLine("Name? ", true));
				Assert.Equal(41, ConsoleLibrary.Console.ReadInt("Age? "));
				Assert.Equal(1.75, ConsoleLibrary.Console.ReadDecimal("Height in m? "), 6);
				Assert.Equal("hidden", ConsoleLibrary.Console.ReadString("Word (ReadString)? "));
				ConsoleLibrary.Console.WriteLine("Hello Ann Lee, next year you are 42, twice your height is 3.5, word=hidden");
				ConsoleLibrary.Console.WriteLine("done");
				Assert.EndsWith("Name? Ann Lee\nAge? Height in m? Word (ReadString)? Hello Ann Lee, next year you are 42, twice your height is 3.5, word=hidden\ndone\n",
					view.TextView.Text.Replace("\r", ""));

				// Text that is no number is refused and asked for again.
				foreach (char c in "x1\r-42\r") view.TypeKey(c);
				Assert.Equal(-42, ConsoleLibrary.Console.ReadInt("n? "));
				foreach (char c in "2.5\r") view.TypeKey(c);
				Assert.Equal(2.5, ConsoleLibrary.Console.ReadDecimal("d? "), 6);
				view.TypeKey('k');
				Assert.Equal("k", ConsoleLibrary.Console.ReadKey());

				ConsoleLibrary.Console.FontColor = Argb(Color.Red);
				ConsoleLibrary.Console.Bold = true;
				Assert.Equal(Argb(Color.Red), ConsoleLibrary.Console.FontColor);
				Assert.True(ConsoleLibrary.Console.Bold);
				Assert.Throws<Exception>(() => ConsoleLibrary.Console.FontSize = 100);
				Assert.Throws<Exception>(() => ConsoleLibrary.Console.TextAlignment = "Up");
				view.Reset();
				ConsoleLibrary.Console.Hide();
			});
		}

		[Fact]
		public void SpritesScaleAndRotateFromTheirFrameAndKeepTheFrameChosen()
		{
			ProgramWindowFixture.WriteImage("red.png", 40, 40, Color.Red, Color.Red);
			ProgramWindowFixture.WriteImage("blue.png", 40, 40, Color.Blue, Color.Blue);
			ProgramWindowFixture.Run(() =>
			{
				D.Drawing.ClearBackground(Argb(Color.White));
				var s = Sprites.LoadSprite("s", "red.png");
				s.Show();
				s.MoveTo(100, 100);
				s.Scale(200, 200);
				Assert.Equal(80, s.Width);
				s.MoveByAmount(-1, 0);
				Assert.Equal(80, s.Width);
				Shell.RefreshScreen();
				Assert.Equal(Color.Red.ToArgb(), Shown(175, 175));
				Assert.NotEqual(Color.Red.ToArgb(), Shown(185, 110));
				s.Scale(100, 100);
				s.Rotation = 45;
				Assert.InRange(s.Width, 55, 58);
				s.Rotation = 0;

				// Three frames and no animation: frame 2 stays once chosen.
				s.AddFrame("blue.png");
				s.AddFrame("red.png");
				s.ActiveFrame = 2;
				ProgramWindow.Instance.Delay(500);
				Assert.Equal(2, s.ActiveFrame);
				Assert.Equal(Color.Blue.ToArgb(), Shown(120, 120));
				Sprites.UnloadSprite("s");
			});
		}

		[Fact]
		public void SpritesMoveAnimateAndCollide()
		{
			string path = ProgramWindowFixture.WriteImage("sprite.png", 40, 20, Color.Blue, Color.Green);
			string second = ProgramWindowFixture.WriteImage("frame2.png", 40, 20, Color.Yellow, Color.Yellow);
			ProgramWindowFixture.Run(() =>
			{
				var a = Sprites.LoadSprite("a", "sprite.png");
				var b = Sprites.LoadSprite("b", path);
				a.Show(); b.Show();
				a.MoveTo(10, 10);
				b.MoveTo(30, 15);
				Shell.RefreshScreen();
				Assert.Equal(10, Sprites.GetSpriteLeft("a"));
				Assert.True(Sprites.SpritesIntersect("a", "b"));
				Array hits = Sprites.GetSpritesThatIntersectWith("a");
				Assert.Equal(1, hits.Length);
				Assert.Equal("b", hits.GetValue(1));
				b.MoveTo(300, 300);
				Assert.False(a.Intersects(b));
				Assert.True(Sprites.SpriteContainsPoint("a", 15, 15));

				// Animated through its timeline: frame 2 comes up as the screen refreshes.
				a.AddFrame("frame2.png");
				Sprites.SetSpriteAnimationTimeline("a", true, new[] { 30, 30 });
				bool changed = false;
				for (int i = 0; i < 100 && !changed; i++)
				{
					ProgramWindow.Instance.Delay(20);
					changed = a.ActiveFrame == 2;
				}
				Assert.True(changed);
				// While the program is busy elsewhere, the panel's render thread moves a timeline on.
				b.AddFrame("frame2.png");
				Sprites.SetSpriteAnimationTimeline("b", false, new[] { 30, 30 });
				Thread.Sleep(500);
				Assert.Equal(2, b.ActiveFrame);

				// A copy keeps its frames when the original is unloaded.
				var copy = b.Clone();
				Sprites.UnloadSprite("a");
				Sprites.UnloadSprite("b");
				copy.MoveTo(100, 100);
				Assert.Equal(40, copy.Width);
				copy.Unload();
				Assert.Throws<Exception>(() => Sprites.ShowSprite("a"));
				Assert.Throws<Exception>(() => Sprites.LoadSprite("c", "missing.png"));
			});
		}

		static string WriteWav(string name, int bytes)
		{
			string path = Path.Combine(ProgramWindowFixture.Folder, name);
			using (var w = new BinaryWriter(File.Create(path)))
			{
				w.Write("RIFF".ToCharArray()); w.Write(36 + bytes); w.Write("WAVE".ToCharArray());
				w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
				w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
				w.Write("data".ToCharArray()); w.Write(bytes); w.Write(new byte[bytes]);
			}
			return path;
		}

		[Fact]
		public void SoundKnowsItsLengthAndLoops()
		{
			WriteWav("tone.wav", 4000);
			ProgramWindowFixture.Run(() =>
			{
				var sound = SoundLibrary.Sounds.LoadSound("tone");
				Assert.Equal(0.5, sound.GetTimeRemaining(), 3);
				Assert.False(sound.IsPlaying);
				sound.PlayLoop();
				Assert.True(sound.IsPlaying);
				sound.Stop();
				Assert.False(sound.IsPlaying);
				// PlayLoop after Stop loads the file again.
				sound.PlayLoop();
				Assert.True(sound.IsPlaying);
				sound.Stop();

				Assert.Throws<Exception>(() => SoundLibrary.Sounds.LoadSound("tone.mp3"));
				Assert.Throws<Exception>(() => SoundLibrary.Sounds.LoadSound("nothing.wav"));
			});
		}
	}
}
