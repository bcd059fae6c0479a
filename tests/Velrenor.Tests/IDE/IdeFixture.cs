using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Velrenor.Tests.IDE.IdeLastOrderer", "Velrenor.Tests")]

namespace Velrenor.Tests.IDE
{
	/// <summary>
	/// The IDE's collection runs last: under Mono its update check (a web-service client) starts
	/// System.Web's configuration, after which AppSettings no longer reads the tests' App.config
	/// (WeatherBug's feed).
	/// </summary>
	public class IdeLastOrderer : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
		{
			return testCollections.OrderBy(c => c.DisplayName == "IDE" ? 1 : 0);
		}
	}

	[CollectionDefinition("IDE")]
	public class IdeCollection : ICollectionFixture<IdeFixture>
	{
	}

	/// <summary>
	/// The IDE started as Program.Main starts it (Globals, then the window run by Application.Run
	/// on its own UI thread), in a fresh home folder, as on a fresh install. Tests drive it on its
	/// UI thread: menu and toolbar items are clicked through the stand-in's own ToolStrip items.
	/// </summary>
	public sealed class IdeFixture : IDisposable
	{
		public static readonly string Home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "velrenor-ide-" + Guid.NewGuid().ToString("N"))).FullName;
		internal Velrenor.IDE Ide;
		Thread uiThread;

		public IdeFixture()
		{
			// Settings, isolated storage, My Programs and the registry all live under HOME here.
			Environment.SetEnvironmentVariable("HOME", Home);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
			UpdateServer = new VelrenorUpdateServer.UpdateCheckServer(48232, "999.0", "Welcome to <b>Velrenor</b>");
			Start();
		}

		/// <summary>The update service that the IDE asks at its start (App.config points it here).</summary>
		internal readonly VelrenorUpdateServer.UpdateCheckServer UpdateServer;

		/// <summary>Starts the IDE and waits until its setup has run and a document is open.</summary>
		internal void Start()
		{
			Exception error = null;
			using (var created = new ManualResetEventSlim())
			{
				uiThread = new Thread(() =>
				{
					try
					{
						Ide = Program.Start();
					}
					catch (Exception e)
					{
						error = e;
					}
					created.Set();
					if (error == null)
					{
						Application.Run(Ide);
						Globals.SaveSettings();
					}
				});
				uiThread.SetApartmentState(ApartmentState.STA);
				uiThread.IsBackground = true;
				uiThread.Start();
				created.Wait();
			}
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
			for (DateTime end = DateTime.Now.AddSeconds(60); !Ide.IsHandleCreated && DateTime.Now < end; )
				Thread.Sleep(50);
			WaitFor(() => (bool)Field("isSetupComplete") && Document != null);
		}

		/// <summary>
		/// Closes the IDE as its window's close (and File > Exit) does, and waits for Main's end. The closed window's
		/// subscriptions to the message services, and its finished library discovery, go with it,
		/// as with the end of its process.
		/// </summary>
		internal void Stop()
		{
			Ui(() => Ide.Close());
			Assert.True(uiThread.Join(TimeSpan.FromSeconds(30)), "the IDE did not close");
			typeof(KPL.Extensibility.Libraries.LibraryManager).GetField("LoadingComplete", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			foreach (object service in new object[] { Velrenor.Messages.MessageService.Instance, OutputMessageService.Instance })
			{
				foreach (FieldInfo field in service.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
				{
					Delegate handlers = field.GetValue(service) as Delegate;
					if (handlers == null)
						continue;
					foreach (Delegate handler in handlers.GetInvocationList())
						if (handler.Target == Ide)
							handlers = Delegate.Remove(handlers, handler);
					field.SetValue(service, handlers);
				}
			}
		}

		internal void Ui(Action action)
		{
			Ide.Invoke(action);
		}

		internal T Ui<T>(Func<T> function)
		{
			return (T)Ide.Invoke(function);
		}

		/// <summary>Waits, letting the UI thread work, until the condition holds there.</summary>
		internal void WaitFor(Func<bool> condition, int seconds = 60, [System.Runtime.CompilerServices.CallerFilePath] string file = "", [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!Ui(condition))
			{
				if (DateTime.Now > end)
					throw new TimeoutException("The IDE did not get there in time (" + Path.GetFileName(file) + ":" + line + ")");
				Thread.Sleep(50);
			}
		}

		/// <summary>A private field of the IDE, such as a menu item or a tool window.</summary>
		internal object Field(string name)
		{
			return typeof(Velrenor.IDE).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Ide);
		}

		/// <summary>Calls one of the IDE's own methods (a handler, or OpenFile as File > Recent does).</summary>
		internal object Call(string name, params object[] args)
		{
			Type[] types = Array.ConvertAll(args, a => a.GetType());
			MethodInfo method = typeof(Velrenor.IDE).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, types, null);
			return Ui(() => method.Invoke(Ide, args));
		}

		/// <summary>Writes a program into the test's home folder.</summary>
		internal static string WriteProgram(string name, string text)
		{
			string path = Path.Combine(Home, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>The IDE's active document.</summary>
		internal SourceDocument Document
		{
			get { return Ui(() => (SourceDocument)typeof(Velrenor.IDE).GetProperty("ActiveDocument", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Ide, null)); }
		}

		/// <summary>The framework's item that shows a SandBar item.</summary>
		internal static ToolStripItem Strip(TD.SandBar.ToolbarItemBase item)
		{
			return (ToolStripItem)typeof(TD.SandBar.ToolbarItemBase).GetField("Item", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(item);
		}

		/// <summary>
		/// Clicks a menu or toolbar item as the mouse does: the menus it is on open first (their
		/// BeforePopup runs), then the item is clicked and the menus close.
		/// </summary>
		internal void Click(string itemName)
		{
			Ui(() =>
			{
				ToolStripItem strip = Strip((TD.SandBar.ToolbarItemBase)Field(itemName));
				var menus = new System.Collections.Generic.List<ToolStripDropDownItem>();
				for (ToolStripItem owner = strip.OwnerItem; owner is ToolStripDropDownItem; owner = owner.OwnerItem)
					menus.Insert(0, (ToolStripDropDownItem)owner);
				foreach (ToolStripDropDownItem menu in menus)
					menu.ShowDropDown();
				if (strip is ToolStripSplitButton)
					((ToolStripSplitButton)strip).PerformButtonClick();
				else
					strip.PerformClick();
				menus.Reverse();
				foreach (ToolStripDropDownItem menu in menus)
					menu.HideDropDown();
				Application.DoEvents();
			});
		}

		public void Dispose()
		{
			if (uiThread.IsAlive)
				Stop();
			UpdateServer.Stop();
			try { Directory.Delete(Home, true); } catch (IOException) { }
		}
	}
}
