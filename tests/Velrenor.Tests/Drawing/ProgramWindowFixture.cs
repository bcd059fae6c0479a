using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Velrenor.Tests.Drawing
{
	/// <summary>
	/// The program window and every library call that touches it run on one UI thread, as in a
	/// compiled program. Each call waits a bounded time; at the end the window is hidden (closing
	/// it would end the process, as the runtime does on close).
	/// </summary>
	public sealed class ProgramWindowFixture : IDisposable
	{
		static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
		static Thread UiThread;
		public static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "velrenor-drawing-" + Guid.NewGuid().ToString("N"))).FullName;

		public static void Run(Action action, int timeoutSeconds = 60)
		{
			lock (Work)
			{
				if (UiThread == null)
				{
					UiThread = new Thread(() => { foreach (Action a in Work.GetConsumingEnumerable()) a(); });
					UiThread.IsBackground = true;
					UiThread.SetApartmentState(ApartmentState.STA);
					UiThread.Start();
					Work.Add(() =>
					{
						RuntimeLibrary.ProgramWindow.EnsureInstance();
						KPL.Core.Libraries.MediaHelper.WorkingFolder = Folder;
					});
				}
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Work.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
				if (!done.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
					throw new TimeoutException("The UI thread did not finish in time");
			}
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>A small PNG written for a test, in the working folder.</summary>
		public static string WriteImage(string name, int width, int height, Color left, Color right)
		{
			string path = Path.Combine(Folder, name);
			using (var bitmap = new Bitmap(width, height))
			{
				using (var g = Graphics.FromImage(bitmap))
				{
					g.Clear(left);
					using (var brush = new SolidBrush(right))
						g.FillRectangle(brush, width / 2, 0, width - width / 2, height);
				}
				bitmap.Save(path);
			}
			return path;
		}

		public void Dispose()
		{
			if (UiThread == null)
				return;
			Run(() =>
			{
				var window = RuntimeLibrary.ProgramWindow.ActiveWindow;
				if (window != null)
					window.Hide();
				Application.DoEvents();
			}, 20);
			try { Directory.Delete(Folder, true); } catch (IOException) { }
		}
	}

	[CollectionDefinition("ProgramWindow")]
	public class ProgramWindowCollection : ICollectionFixture<ProgramWindowFixture>
	{
	}
}
