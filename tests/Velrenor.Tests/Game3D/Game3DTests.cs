/*
 * Drives the 3D game library and checks rendering and culling, bounding spheres, movement,
 * collision push-back, gravity, file loading, shutdown, labels, GUI focus, aspect ratio and a few
 * value types. The tests that need the program window run on its UI thread through
 * ProgramWindowFixture.Run. Start switches to 3D and activates a camera at z -10. Frames renders
 * frames spaced 20 ms apart so that velocity and gravity have time to act. Entity finds a model's
 * collision entity by reflection on the manager's private list. Because the scene is shared, each
 * collision test places its models at its own X and uses its own category name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Game3D.Collision;
using GameInput;
using GameLibrary3D;
using Microsoft.DirectX;
using Xunit;
using Velrenor.Tests.Drawing;
using G3D = GameLibrary3D.Game3D;

namespace Velrenor.Tests.Game3D
{
	/// <summary>
	/// Game3D lives in the program window, so these tests run on its UI thread; they share one
	/// scene and keep their models apart (each in its own place, with its own collision categories).
	/// </summary>
	[Collection("ProgramWindow")]
	public class Game3DTests
	{
		private static GameLibrary3D.Camera Start()
		{
			G3D.SwitchTo3D();
			GameLibrary3D.Camera camera = G3D.CreateCamera(0, 0, -10);
			camera.Activate();
			return camera;
		}

		/// <summary>
		/// The collision entity that Model3D registered for the model.
		/// </summary>
		private static CollisionEntity Entity(Model3D Model)
		{
			FieldInfo entities = typeof(CollisionManager).GetField("entities", BindingFlags.NonPublic | BindingFlags.Instance);
			// Single throws if the model has no registered entity or more than one.
			return ((List<CollisionEntity>)entities.GetValue(G3D.CollisionManager)).Single(e => e.Owner == Model);
		}

		private static void Frames(int Count)
		{
			for (int i = 0; i < Count; i++)
			{
				System.Threading.Thread.Sleep(20);
				G3D.RenderFrame();
			}
		}

		[Fact]
		public void RenderFrameQueuesWhatTheCameraSeesWithLights()
		{
			ProgramWindowFixture.Run(() =>
			{
				GameLibrary3D.Camera camera = Start();
				Assert.IsType<RuntimeLibrary.ProgramWindow>(G3D.RenderWindow.Parent);
				Model3D front = G3D.CreateSphere(1);
				Model3D behind = G3D.CreateBox(1, 1, 1);
				// At z -30 the box lies behind the camera at z -10, so it is expected to be culled
				// while the sphere at the origin is drawn.
				behind.Model.Move(0, 0, -30);
				DirectionalLight light = G3D.CreateDirectionalLight(255, 0, 0);
				G3D.SetAmbientLight(10, 20, 30);

				G3D.RenderFrame();
				var queue = G3D.Renderer.Queue;
				Assert.Contains(front.Model, queue);
				Assert.DoesNotContain(behind.Model, queue);
				// The polygon count for the frame is the sum of the faces of the queued models.
				Assert.Equal((uint)queue.Sum(m => m.Mesh.NumberFaces), G3D.Renderer.PolygonsDrawnThisFrame);
				int slot = G3D.Renderer.Lights.IndexOf(light);
				// The light's index in the renderer's list is the device light slot it was written
				// to.
				Assert.Equal(Color.FromArgb(255, 0, 0), G3D.ActiveDevice.Lights[slot].Diffuse);
				Assert.Equal(Color.FromArgb(10, 20, 30), G3D.ActiveDevice.RenderState.Ambient);

				// Moved back past the box, the camera sees it too.
				camera.MoveTo(0, 0, -50);
				G3D.RenderFrame();
				Assert.Contains(behind.Model, G3D.Renderer.Queue);

				// Colour parts range from 0 to 255, so 256 throws.
				Assert.Throws<Exception>(() => G3D.SetAmbientLight(256, 0, 0));
			});
		}

		[Fact]
		public void PrimitivesGetTheirBoundingSpheresAndMove()
		{
			ProgramWindowFixture.Run(() =>
			{
				Start();
				Model3D sphere = G3D.CreateSphere(2);
				Model3D box = G3D.CreateBox(2, 4, 4);
				Model3D cylinder = G3D.CreateCylinder(3, 1, 2);
				Assert.Equal(2, sphere.Model.BoundingSphere.Radius, 3);
				// The box's half-extents 1, 2 and 2 give a half-diagonal of sqrt(1+4+4) = 3.
				Assert.Equal(3, box.Model.BoundingSphere.Radius, 3);
				Assert.Equal(2.5, cylinder.Model.BoundingSphere.Radius, 3);
				Assert.True(sphere.Visible);
				Assert.Contains(sphere.Model, G3D.GameObjects);
				Assert.Equal(2, Entity(sphere).Radius, 3);

				// Scaling sets the size from the model's own radius; it does not compound.
				sphere.Model.Scale(2f);
				sphere.Model.Scale(2f);
				// Two scalings by 2 give radius 4 (2 × 2), not 8.
				Assert.Equal(4, sphere.Model.BoundingSphere.Radius, 3);

				box.Model.Move(50, 0, 0);
				Assert.Equal(50, box.Model.BoundingSphere.CenterPoint.X);
				box.Model.Velocity = new Vector3(0, 10, 0);
				// A velocity of 10 upward over three spaced frames lifts the box above y 0.
				Frames(3);
				Assert.True(box.Model.Position.Y > 0);
			});
		}

		[Fact]
		public void ModelsMovedIntoEachOtherArePushedApart()
		{
			ProgramWindowFixture.Run(() =>
			{
				Start();
				Model3D wall = G3D.CreateBox(4, 4, 4);
				wall.Model.Move(200, 0, 0);
				Entity(wall).AddCategory("wall200");
				Entity(wall).IsStatic = true;
				Model3D ball = G3D.CreateSphere(1);
				CollisionEntity entity = Entity(ball);
				entity.EnableCollisions("wall200");
				ball.Model.Move(200, 0, -2.5f);

				Frames(2);
				// The wall spans z -2 to 2. The unit ball at -2.5 overlaps it and is pushed out to
				// -3, where its surface meets the face at -2.
				Assert.Equal(-3, ball.Model.Position.Z, 3);
				// The wall is static, so only the ball moves and the wall keeps x 200.
				Assert.Same(wall, entity.Collisions[0].Owner);
				Assert.Equal(200, wall.Model.Position.X);
				// The wall's extents hold the wall alone, not the origin it was moved from.
				Assert.Equal(Math.Sqrt(48) / 2, Entity(wall).Mesh.BoundingRadius, 3);
			});
		}

		[Fact]
		public void MeshWithMoreThan32767VerticesIsRead()
		{
			// With 200 slices and 200 stacks the sphere has more vertices than 32767, the largest
			// signed 16-bit value.
			TriMesh mesh = new TriMesh(Microsoft.DirectX.Direct3D.Mesh.Sphere(null, 1, 200, 200), false);
			// sqrt(3) is the half-diagonal of the box from -1 to 1 on each axis, which the unit
			// sphere fills.
			Assert.Equal(Math.Sqrt(3), mesh.BoundingRadius, 2);
		}

		[Fact]
		public void GravityPullsAModelDownOntoAFloor()
		{
			ProgramWindowFixture.Run(() =>
			{
				Start();
				// The floor is 2 high, so its top is at y 1 and the unit ball comes to rest with
				// its centre at y 2.
				Model3D floor = G3D.CreateBox(4, 2, 4);
				floor.Model.Move(100, 0, 0);
				Entity(floor).AddCategory("floor100");
				Entity(floor).IsStatic = true;
				Model3D ball = G3D.CreateSphere(1);
				CollisionEntity entity = Entity(ball);
				entity.EnableCollisions("floor100");
				entity.IsAffectedByGravity = true;
				ball.Model.Move(100, 3, 0);
				G3D.SetGravity(0, -10, 0);
				try
				{
					Frames(2);
					Assert.True(ball.Model.Position.Y < 3);
					// About a second of further frames lets the ball fall the rest of the way and
					// settle.
					DateTime end = DateTime.Now.AddSeconds(1.1);
					while (DateTime.Now < end)
						Frames(1);
				}
				finally
				{
					// Gravity is reset even when an assertion fails, because the scene is shared
					// with the other tests.
					G3D.SetGravity(0, 0, 0);
				}
				Assert.Equal(2, ball.Model.Position.Y, 2);
				Assert.Same(floor, entity.Collisions[0].Owner);
				Assert.True(G3D.FramesPerSecond > 0);
			});
		}

		[Fact]
		public void LoadsModelAndSkyboxFilesAndReportsMissingOnes()
		{
			ProgramWindowFixture.Run(() =>
			{
				Start();
				string folder = Path.Combine(Path.GetTempPath(), "Game3DTests");
				Directory.CreateDirectory(folder);
				string modelFile = Path.Combine(folder, "pyramid.x");
				// A text mesh file with four corners (0,0,0), (2,0,0), (0,2,0), (0,0,2) and four
				// triangles.
				File.WriteAllText(modelFile, "xof 0303txt 0032\ntemplate Mesh { <3D82AB44-62DA-11cf-AB39-0020AF71E433> }\n"
					+ "Mesh Pyramid {\n 4;\n 0;0;0;, 2;0;0;, 0;2;0;, 0;0;2;;\n 4;\n 3;0,2,1;, 3;0,1,3;, 3;0,3,2;, 3;1,2,3;;\n}\n");
				Model3D pyramid = G3D.LoadModel(modelFile);
				Assert.True(pyramid.Visible);
				Assert.Equal(4, pyramid.Model.Mesh.NumberFaces);
				// The corners average to (0.5,0.5,0.5); the farthest corner, (2,0,0), lies
				// sqrt(2.25+0.25+0.25) = sqrt(2.75) from that point.
				Assert.Equal(Math.Sqrt(2.75), pyramid.Model.BoundingSphere.Radius, 3);

				string imageFile = Path.Combine(folder, "sky.png");
				using (Bitmap image = new Bitmap(2, 2))
					image.Save(imageFile);
				Skybox3D sky = G3D.LoadSkybox(imageFile);
				Assert.Same(sky, G3D.Renderer.Skybox);
				G3D.RenderFrame();

				Exception missing = Assert.Throws<Exception>(() => G3D.LoadModel(Path.Combine(folder, "none.x")));
				Assert.Contains("none.x", missing.Message);
				Assert.Throws<Exception>(() => G3D.LoadSkybox(Path.Combine(folder, "none.png")));
			});
		}

		[Fact]
		public void CallsBeforeSwitchTo3DThrow()
		{
			ProgramWindowFixture.Run(() =>
			{
				Start();
				// Clearing the private window and the active device puts the library in its state
				// before SwitchTo3D. The finally restores both so later tests keep working.
				FieldInfo window = typeof(G3D).GetField("window", BindingFlags.NonPublic | BindingFlags.Static);
				object savedWindow = window.GetValue(null);
				var savedDevice = G3D.activeDevice;
				window.SetValue(null, null);
				G3D.activeDevice = null;
				try
				{
					Exception e = Assert.Throws<Exception>(() => G3D.RenderFrame());
					Assert.Contains("SwitchTo3D", e.Message);
					// With no device, creating a sphere fails with ArgumentNullException instead
					// of the SwitchTo3D message.
					Assert.Throws<ArgumentNullException>(() => G3D.CreateSphere(1));
				}
				finally
				{
					window.SetValue(null, savedWindow);
					G3D.activeDevice = savedDevice;
				}
			});
		}

		[Fact]
		public void ShutdownReleasesTheSceneAndSwitchTo3DStartsAgain()
		{
			ProgramWindowFixture.Run(() =>
			{
				Start();
				Model3D sphere = G3D.CreateSphere(1);
				G3D.Shutdown();
				Assert.Null(G3D.activeDevice);
				Assert.Null(G3D.ActiveCamera);
				Assert.Null(sphere.Model.Mesh);
				Assert.Empty(G3D.GameObjects);

				// A second Start after Shutdown must bring up a new device that can render.
				Start();
				G3D.RenderFrame();
				Assert.NotNull(G3D.activeDevice);
			});
		}

		[Fact]
		public void TextLabelTakesTextEscapesAndHover()
		{
			ProgramWindowFixture.Run(() =>
			{
				Start();
				TextLabel label = new TextLabel();
				// The backslash sequences are typed as two characters each and are expected to
				// become tab, newline and carriage return.
				label.Text = "Score:\\t10\\nLives:\\r3";
				Assert.Equal("Score:\t10\nLives:\r3", label.Text);
				label.MoveTo(300, 200);
				label.Opacity = 150;
				// An opacity of 150 is held at 100.
				Assert.Equal(100, label.Opacity);
				label.DrawShadow = true;
				G3D.RenderFrame();

				MethodInfo onMouseMove = typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance);
				// The point (310,205) lies 10 and 5 pixels inside the label placed at (300,200);
				// the point (5,5) is outside it.
				onMouseMove.Invoke(G3D.RenderWindow, new object[] { new MouseEventArgs(MouseButtons.None, 0, 310, 205, 0) });
				Assert.True(label.Hover);
				onMouseMove.Invoke(G3D.RenderWindow, new object[] { new MouseEventArgs(MouseButtons.None, 0, 5, 5, 0) });
				Assert.False(label.Hover);
			});
		}

		[Fact]
		public void ControlThatLosesFocusOrIsRemovedGetsNoKeyPresses()
		{
			ProgramWindowFixture.Run(() =>
			{
				Start();
				Ixvozo.GUI.StaticText text = new Ixvozo.GUI.StaticText(G3D.ActiveDevice);
				int keys = 0;
				text.KeyPressed += (s, e) => keys++;
				MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
				GameUI3D.ActiveGUI.Add(text);
				text.HasFocus = true;
				text.HasFocus = false;
				Assert.False(text.HasFocus);
				// The key arrives after focus was taken away, and the second key arrives after the
				// control was removed. Neither may reach the handler, so the count stays 0.
				onKeyPress.Invoke(G3D.RenderWindow, new object[] { new KeyPressEventArgs('a') });
				text.HasFocus = true;
				GameUI3D.ActiveGUI.Remove(text);
				onKeyPress.Invoke(G3D.RenderWindow, new object[] { new KeyPressEventArgs('b') });
				Assert.Equal(0, keys);
				Assert.False(text.HasFocus);
			});
		}

		[Fact]
		public void ModelCentredOnAWallFaceStaysFinite()
		{
			ProgramWindowFixture.Run(() =>
			{
				Start();
				Model3D wall = G3D.CreateBox(4, 4, 4);
				wall.Model.Move(300, 0, 0);
				Entity(wall).AddCategory("wall300");
				Entity(wall).IsStatic = true;
				Model3D ball = G3D.CreateSphere(1);
				Entity(ball).EnableCollisions("wall300");
				// At z -2 the ball's centre lies exactly on the wall's face, where the push-out
				// direction is degenerate.
				ball.Model.Move(300, 0, -2);

				Frames(2);
				Assert.False(float.IsNaN(ball.Model.Position.Z));
				Assert.Same(wall, Entity(ball).Collisions[0].Owner);
			});
		}

		[Fact]
		public void WindowSizeSetsTheCameraAspectRatio()
		{
			ProgramWindowFixture.Run(() =>
			{
				Start();
				G3D.SetWindowSize(800, 300);
				Control window = G3D.RenderWindow;
				Assert.Equal((float)window.ClientSize.Width / window.ClientSize.Height, G3D.ActiveCamera.AspectRatio, 3);
				// Restores the usual size for the tests that follow.
				G3D.SetWindowSize(640, 480);
			});
		}

		[Fact]
		public void Point3DArithmetic()
		{
			Point3D a = G3D.CreatePoint3D(1, 2, 3);
			Point3D b = new Point3D();
			b.X = 4;
			b.Y = 6;
			b.Z = 3;
			// (1,2,3) to (4,6,3) differ by 3, 4 and 0, so the distance is sqrt(9+16) = 5.
			Assert.Equal(5, a.GetDistance(b), 4);
			Assert.Equal("[5.0000,8.0000,6.0000]", a.Add(b).ToString());
			Assert.Equal("[3.0000,4.0000,0.0000]", b.Subtract(a).ToString());
			Assert.Equal("[2.0000,4.0000,6.0000]", a.Multiply(2).ToString());
			Assert.Equal("[0.5000,1.0000,1.5000]", a.Scale(0.5).ToString());
			// b becomes (0,0,4), whose length is 4.
			b.Offset(-4, -6, 1);
			Assert.Equal(4, b.Length(), 4);
		}

		[Fact]
		public void JoystickReadsAsNotConnected()
		{
			// A joystick that is not connected is expected to report zeros, an empty name and a
			// point-of-view of -1.
			Joystick stick = new Joystick();
			Assert.False(stick.IsConnected);
			Assert.Equal(0, stick.NumberOfButtons);
			Assert.Equal("", stick.MakeAndModel);
			Assert.False(stick.IsButtonPressed(1));
			Assert.Equal(0, stick.Stick1.X);
			Assert.Equal(-1, stick.PointOfView);
		}
	}
}
