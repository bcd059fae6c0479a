using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

[assembly: AssemblyTitle("Velrenor")]
[assembly: AssemblyProduct("Velrenor")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Velrenor.Tests")]

namespace Velrenor
{
    /// <summary>
    /// The IDE's start: settings first, since Licensing's static constructor and SourceDocument's
    /// field initialisers read them, then the main window, and the settings saved at the end.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            Application.Run(Start());
            Globals.SaveSettings();
        }

        /// <summary>
        /// Reads the settings and creates the main window, which Main then runs.
        /// </summary>
        internal static IDE Start()
        {
            Globals.Initialize();
            IDE ide = new IDE();
            // The IDE sets itself up when its window is first activated. On a bare X server
            // (Xvfb, with no window manager) Mono activates no window, so the window is activated
            // here once it shows; a second activation by a window manager changes nothing.
            ide.Shown += delegate
            {
                if (Form.ActiveForm == null)
                {
                    typeof(Form).GetMethod("OnActivated", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ide, new object[] { EventArgs.Empty });
                }
            };
            return ide;
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Logging.LogError(e.Exception);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Logging.LogError(ex);
            }
        }
    }
}
