/*
 * Runs the main form's startup and shutdown. The first activation posts SetupEnvironment. It loads
 * extensions and checks for updates on a background thread, wires docking, the window list and the
 * file explorer, and registers the .kpl association. After a one-shot 250 ms timer it restores
 * saved files on the UI thread. New files, the Open dialog, explorer requests and error-panel
 * clicks all lead to OpenFile or NewFile. Breakpoint edits reach the debugger through the
 * debuggerInterrupts queue. Closing asks documents to save, then writes open files, layout, notes
 * and settings to Globals.Settings, where the restore methods read them next time. ShowMessage
 * accepts status text from any thread.
 */
using KPL.Extensibility;
using KPL.Extensibility.Libraries;
using System.Text.RegularExpressions;
using System.Threading;
using Velrenor.VelrenorUpdateService;
using System.Xml;
using Velrenor.HelperClasses;
using Velrenor.Controls;
using Microsoft.Win32;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Media;
using System.Windows.Forms;
using TD.SandBar;
using TD.SandDock;
using System.Diagnostics;



namespace Velrenor
{

    internal partial class IDE : Form
    {
        #region File menu
        #region Find
        /// <summary>
        /// With no active document the request is silently dropped; otherwise the search is handed
        /// to the active document's DoFind.
        /// </summary>
        private void FindInActiveDocument()
        {
            if (ActiveDocument == null)
            {
                return;
            }

            ActiveDocument.DoFind();
        }
        /// <summary>
        /// Same guard as the find path: nothing happens when no document is active.
        /// </summary>
        private void ReplaceInActiveDocument()
        {
            if (ActiveDocument == null)
            {
                return;
            }

            ActiveDocument.DoReplace();
        }
        #endregion
        #region Open / New
        /// <summary>
        /// Edit menu Find handler; it shares the null-document guard of FindInActiveDocument.
        /// </summary>
        private void EditMenu_Find_Activate(object sender, EventArgs e)
        {
            FindInActiveDocument();
        }
        // Creates a new program with a starter program template.
        private void NewFile()
        {
            // IDE_Closing sets windowClosing before querying documents. While it is set, no new
            // document is created, so the empty-workspace logic cannot reopen one during shutdown.
            if (windowClosing)
            {
                return;
            }

            SourceDocument newDocument = new SourceDocument();
            AttachDocumentEvents(newDocument);

            // The tab text comes from ResolveRelativePath, which is the file explorer's display
            // path for the new document's filename.
            TabbedDocument document = new TabbedDocument(dockingManager, newDocument, ResolveRelativePath(newDocument.Filename));
            document.Padding = new Padding(3);
            document.Open(WindowOpenMethod.OnScreenActivate);
            // The template is written only after the tab is open. DoEvents then lets pending
            // layout and painting run before focus goes to the editor.
            newDocument.CreateProgramTemplate();
            Application.DoEvents();
            newDocument.Focus();
        }

        private void Toolbar_NewProgram_Activate(object sender, EventArgs e)
        {
            NewFile();
        }
        #endregion

        #region Sync
        /// <summary>
        /// Only the active document drives the Program Explorer selection, so outline events from
        /// background tabs never move it. The lock is on the form itself, the same object
        /// ShowMessage locks.
        /// </summary>
        private void document_SynchronizeOutline(object sender, EventArgs e)
        {
            lock (this)
            {
                SourceDocument doc = (SourceDocument)sender;
                if (doc == ActiveDocument)
                {
                    View_ProgramExplorer.Select(doc.CurrentClass, doc.CurrentMethod);
                }
            }
        }
        void document_BreakpointChanged(object sender, bool IsBreakpointSet, int LineNumber)
        {
            SourceDocument doc = (SourceDocument)sender;
            if (debugThread != null && string.Compare(doc.Filename, debugProgram, true) == 0)
            {
                if (IsBreakpointSet)
                {
                    lock (debuggerInterrupts)
                        debuggerInterrupts.Enqueue(delegate()
                        {
                            // When the debugger returns null for the new breakpoint, the marker is
                            // removed from the active document so the editor doesn't show a
                            // breakpoint the debugger lacks.
                            if (debugger.CreateBreakpoint(LineNumber + 1) == null)
                            {
                                ActiveDocument.ClearBreakpoint(LineNumber);
                            }
                        });
                }
                else
                {
                    lock (debuggerInterrupts)
                        debuggerInterrupts.Enqueue(delegate()
                        {
                            debugger.ClearBreakpoint(LineNumber + 1);
                        });
                }
            }
        }
        #endregion

        /// <summary>
        /// File menu Open handler; it goes through the dialog overload of OpenFile.
        /// </summary>
        private void FileMenu_Open_Activate(object sender, EventArgs e)
        {
            OpenFile();
        }
        /// <summary>
        /// Shows an Open dialog for .kpl files that must exist, starting in the My Programs folder.
        /// Cancelling returns without opening anything; OK passes the chosen path to the
        /// OpenFile(string) overload.
        /// </summary>
        private void OpenFile()
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Title = "Open Velrenor File";
            dialog.DefaultExt = "kpl";
            dialog.Filter = "Velrenor Files|*.kpl";
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.DereferenceLinks = true;
            dialog.InitialDirectory = Globals.MyProgramsFolder;

            // The dialog is shown through CommonDialogHelper with this form as owner, and only a
            // DialogResult.OK result continues.
            CommonDialogHelper helper = new CommonDialogHelper();
            if (helper.ShowDialog(dialog, this) != DialogResult.OK)
            {
                return;
            }

            OpenFile(dialog.FileName);
        }
        #endregion
        private void mnuTop_ButtonClick(object sender, ToolBarItemEventArgs e)
        {

        }
        #region File associations
        /// <summary>
        /// Writes per-user file association keys under HKCU\Software\Classes. The extension key
        /// stores a Version value equal to the product version. If it already matches, nothing is
        /// touched, so the keys are rewritten at most once per product version. Otherwise the
        /// extension and group keys are deleted and recreated. The group key gets a description,
        /// DefaultIcon and a shell open command. Any failure, such as a missing Classes key, is
        /// logged and swallowed.
        /// </summary>
        private void CheckForFileExtensionAssociation(
            // The extension to check (".kpl")
            string extension,
            // The action group (e.g. "Velrenor" - will be mapped to HKCU\Software\Classes\Velrenor)
            string groupKey,
            // The description of the file type
            string fileDescription,
            // The location of the .ico file.  If null, we will extract it from the exe
            string iconFile)
        {
            // Let's look at the key.  If it doesn't match, we need to update the HKCU user info
            try
            {
                RegistryKey classesKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true);

                // Opened read-only because it is only used to read the Version value before the
                // whole tree is replaced.
                RegistryKey extensionKey = classesKey.OpenSubKey(@extension);
                if (extensionKey != null)
                {
                    string version = extensionKey.GetValue("Version", "").ToString();
                    if (version == Application.ProductVersion)
                    {
                        // no need
                        return;
                    }

                    // DeleteSubKeyTree removes the stale extension key with all its values and
                    // subkeys, so nothing from an earlier version survives the rewrite.
                    extensionKey = null;
                    classesKey.DeleteSubKeyTree(@extension);
                }

                extensionKey = classesKey.CreateSubKey(@extension);
                extensionKey.SetValue("", groupKey);
                extensionKey.SetValue("Version", Application.ProductVersion);

                // An existing group key is deleted entirely, so verbs or icons left under it from
                // before are not carried over.
                RegistryKey groupKeySubKey = classesKey.OpenSubKey(groupKey);
                if (groupKeySubKey != null)
                {
                    classesKey.DeleteSubKeyTree(groupKey);
                }

                // create it again
                groupKeySubKey = classesKey.CreateSubKey(groupKey);
                groupKeySubKey.SetValue("", fileDescription); // readable description
                
                // A null iconFile points DefaultIcon at the executable's first icon resource
                // (",0"). SetupEnvironment passes the executable path plus ",0" explicitly, which
                // gives the same value through the else branch.
                if (iconFile == null)
                {
                    RegistryKey icon = groupKeySubKey.CreateSubKey("DefaultIcon");
                    icon.SetValue("", Application.ExecutablePath + ",0");
                }
                else
                {
                    RegistryKey customicon = groupKeySubKey.CreateSubKey("DefaultIcon");
                    customicon.SetValue("", iconFile);
                }

                // Shell and open are reused if present, but since the group key was just recreated
                // they are normally created here.
                RegistryKey shell = groupKeySubKey.OpenSubKey("Shell");
                if (shell == null)
                {
                    shell = groupKeySubKey.CreateSubKey("Shell");
                }
                RegistryKey shellopen = shell.OpenSubKey("open");
                if (shellopen == null)
                {
                    shellopen = shell.CreateSubKey("open");
                }
                shellopen.SetValue("", "&Open in Velrenor");
                // The command subkey is deleted (no error if it is absent) and recreated, so the
                // command value is always freshly written. The executable path and %1 are each
                // quoted, so paths with spaces reach the program as single arguments.
                shellopen.DeleteSubKey("command", false);
                RegistryKey command = shellopen.OpenSubKey("command");
                if (command == null)
                {
                    command = shellopen.CreateSubKey("command");
                }
                command.SetValue("", "\"" + Application.ExecutablePath + "\" \"%1\"");
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
        }
        #endregion
        #region Extensibility / licensing
        /// <summary>
        /// Runs on the thread started by SetupEnvironment. Full and Academic licenses pass true to
        /// DiscoverExtensions; every other license type passes false. Load and failure handlers are
        /// subscribed before discovery so failures during it are reported. The update check follows
        /// discovery because its request lists the loaded extension libraries.
        /// </summary>
        private void LoadExtensionLibraries()
        {
            bool full = Licensing.LicenseType == VelrenorLicenseType.Full ||
                        Licensing.LicenseType == VelrenorLicenseType.Academic;

            // ShowMessage is called here from the background thread; it re-posts itself to the UI
            // thread.
            ShowMessage(Localization.Localize("IDE", "CheckingForExtensions", "Looking for extension libraries"));

            LibraryManager.OnLibraryLoad += new LibraryManager.LibraryLoadNotification(LibraryManager_OnLibraryLoad);
            LibraryManager.OnLibraryLoadFailed += new LibraryManager.LibraryLoadFailureNotification(LibraryManager_OnLibraryLoadFailed);
            //
            // Load the extension libraries
            LibraryManager.DiscoverExtensions(full);
            CheckForUpdates();
        }
        #endregion

        /// <summary>
        /// Posted once from IDE_Activated. Extension loading runs on its own thread while the UI
        /// wiring continues here. File restoring is deferred by a 250 ms timer whose Elapsed fires
        /// on a thread-pool thread, which is why its handler uses BeginInvoke. Menus, the editor
        /// toolbar and isSetupComplete are enabled or set only after everything else is wired.
        /// </summary>
        private void SetupEnvironment()
        {
            // Let's load the extensions.  This is slow, so let's do it in a background thread
            new Thread(LoadExtensionLibraries).Start();
            // Set us up the dockables
            DocumentManager.Manager = dockingManager;
            dockingManager.ShowControlContextMenu += new ShowControlContextMenuEventHandler(DocumentManager_ShowControlContextMenu);
            //
            // Set up the window list
            windowList = new WindowList(dockingManager, WindowMenu);
            windowList.ResolveRelativePath = new WindowList.RelativePathResolver(ResolveRelativePath);
            //
            // Setup the file explorer tree
            SetupFileExplorer();

            // Wait for a bit to restore the files - it has to wait for extensions to load.
            System.Timers.Timer restoreFiles = new System.Timers.Timer(250);
            // AutoReset false makes the timer fire exactly once.
            restoreFiles.AutoReset = false;
            restoreFiles.Elapsed += new System.Timers.ElapsedEventHandler(restoreFilesTimer_Elapsed);
            restoreFiles.Start();

            // User notes are loaded later from the UI message queue rather than inline during
            // setup.
            BeginInvoke((MethodInvoker)LoadUserNotes);
            //
            // Register the .kpl file association
            CheckForFileExtensionAssociation(
                ".kpl",
                "Velrenor",
                "Velrenor source code",
                Application.ExecutablePath + ",0");

            // Activating an error entry opens its file and selects the error's range (see
            // pnlErrors_ItemActivated).
            pnlErrors.ItemActivated += new ErrorPanel.ItemActivateEventHandler(pnlErrors_ItemActivated);
            ShowMessage("<b>" + Application.ProductName + " Version " + Application.ProductVersion + "</b>");
            ShowMessage("Ready");
            mnuTop.Enabled = true;
            tbEditor.Enabled = true;
            isSetupComplete = true;
            DisplayLicenseType();
            // The license check is posted, so it runs after setup returns and queued messages
            // ahead of it have been handled.
            BeginInvoke((MethodInvoker)NagUser);
        }
        /// <summary>
        /// Throttled license prompt. nagBusy blocks re-entry while a message box or dialog is up; a
        /// re-entrant call only refreshes lastNag. Calls within 30000 ms of lastNag return at once.
        /// An expired trial disables the main menus and editor toolbar, shows a message and opens
        /// the registration page. Otherwise users flagged by NagTrialUser get the registration
        /// dialog. Errors are logged, and finally always clears nagBusy, including on the early
        /// returns.
        /// </summary>
        private void NagUser()
        {
            if (nagBusy)
            {
                lastNag = Environment.TickCount;
                return;
            }
            try
            {
                nagBusy = true;
                if (Environment.TickCount - lastNag < 30000) return;
                lastNag = Environment.TickCount;
                if (Licensing.IsTrialExpired)
                {
                    FileMenu.Enabled = false;
                    EditMenu.Enabled = false;
                    CodeMenu.Enabled = false;
                    ViewMenu.Enabled = false;
                    WindowMenu.Enabled = false;
                    tbEditor.Enabled = false;
                    // With the 30000 ms check above, setting lastNag to now + 60000 means the next
                    // prompt can come no sooner than 90 seconds from now.
                    lastNag += 60000; // Don't show the window again for a minute

                    string msg = Localization.Localize("IDE", "TrialVersionExpiredMessage",
                    @"Please register your copy of Velrenor on the Velrenor community site. " +
                    "When you click OK, we will launch you to the registration page.  You may register Velrenor " +
                    "either by purchasing an Express, Academic or Standard license key.  We hope " +
                    "you will choose to purchase a key - doing so gives you a more powerful product, and " +
                    "also helps to support Velrenor and its community.");
                    string title = Localization.Localize("IDE", "TrialVersionExpiredTitle",
                        "Your trial period for Velrenor has expired");
                    MessageBox.Show(msg, title);

                    NativeMethods.ShellOpen(@"http://www.vendor.example/content/featurecomparison.aspx");
                    return;
                }
                if (Licensing.NagTrialUser)
                {
                    Licensing.ShowRegistration(this);

                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
            finally
            {
                nagBusy = false;
            }
        }
        #region Registration / licensing
        /// <summary>
        /// Sets the help-menu texts, refreshes the license and builds the caption. The caption is
        /// the localized form title, then " - " and the first branding product name if any, then "
        /// - " and an edition label. Unregistered and RegisteredFreeware show "Unlicensed",
        /// Academic "Academic", Express "Limited Edition" and Full nothing. Trial, or any type not
        /// listed, keeps "Unregistered Trial Version".
        /// </summary>
        private void DisplayLicenseType()
        {
            // Show appropriate menu item text
            mnuHelpRemoveRegistration.Text = Localization.GetLocalizedProperty("IDE", "HelpMenuRegisterUpgrade", "Text", "Upgrade");
            mnuHelpRegisterNow.Text = Localization.GetLocalizedProperty("IDE", "HelpMenuRegisterNow", "Text", "Get License Code");
            mnuHelpRegister.Text = Localization.GetLocalizedProperty("IDE", "HelpMenuRegister", "Text", "Enter License Code");
            RefreshLicense();


            this.Text = Localization.GetLocalizedProperty("IDE", "Form", "Text");
            //
            // Modify the caption according to the branding with a whitelabel
            if (LibraryManager.BrandingInformation.Count > 0)
            {
                this.Text += " - " + LibraryManager.BrandingInformation[0].ProductName;
            }

            string product = "Unregistered Trial Version";
            // Get the license type and make a more user-friendly text for it
            switch (Licensing.LicenseType)
            {
                case VelrenorLicenseType.Unregistered:
                case VelrenorLicenseType.RegisteredFreeware:
                    product = "Unlicensed";
                    break;
                case VelrenorLicenseType.Academic:
                    product = "Academic";
                    break;
                case VelrenorLicenseType.Full:
                    product = "";
                    break;
                case VelrenorLicenseType.Express:
                    product = "Limited Edition";
                    break;
                case VelrenorLicenseType.Trial:
                    break;
            }

            if (product != "")
            {
                this.Text += string.Format(" - {0}", product);
            }
            // The upgrade entry is hidden for Trial, Full and Academic and shown for every other
            // license type.
            mnuHelpRemoveRegistration.Visible = (Licensing.LicenseType != VelrenorLicenseType.Trial &&
                                                    Licensing.LicenseType != VelrenorLicenseType.Full &&
                                                    Licensing.LicenseType != VelrenorLicenseType.Academic);
            mnuHelpRegisterNow.Visible = true;
            mnuHelpRegister.Visible = true;
            mnuHelpRegister.Enabled = true;
            // When Globals.NoLicenseUpdate is set, entering a code is disabled once the stored key
            // is longer than 25 characters. A 29-character key disables it; a 20-character or
            // empty key leaves it enabled.
            if (Globals.NoLicenseUpdate)
            {
                if (Licensing.LicenseKey.Length > 25)
                {
                    mnuHelpRegister.Enabled = false;
                }
                else
                {
                    mnuHelpRegister.Enabled = true;
                }
            }
        }
        #endregion
        #region Env. variables

        /// <summary>
        /// Timer callback on a thread-pool thread; it marshals RestoreOpenFiles onto the UI thread.
        /// </summary>
        void restoreFilesTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            BeginInvoke((MethodInvoker)RestoreOpenFiles);
        }
        /// <summary>
        /// Reads UserNotes.rtf from the data folder, the same file IDE_Closing saves. A missing
        /// file leaves the box unchanged and any load error is ignored.
        /// </summary>
        private void LoadUserNotes()
        {
            try
            {
                string notesFile = System.IO.Path.Combine(Globals.DataFolder, "UserNotes.rtf");
                if (System.IO.File.Exists(notesFile))
                {
                    txtUserNotes.LoadFile(notesFile);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// OpenFile returns null when the file can't be opened, and then no selection is attempted.
        /// </summary>
        void pnlErrors_ItemActivated(object sender, ItemActivateEventArgs e)
        {
            SourceDocument document = OpenFile(e.Filename);
            if (document != null)
            {
                document.SelectRange(e.Range);
            }
        }
        /// <summary>
        /// Restore the open Velrenor source files when this form is loaded
        /// </summary>
        private void RestoreOpenFiles()
        {
            // Reads the MRU list and the OpenFiles entry written by SaveOpenFileInfo. That entry
            // holds a Count plus File0 to File(Count-1), each with Filename, Selected and the
            // document's own settings. Each existing file is opened in its own posted delegate.
            // Missing files are skipped, but a selected one is still remembered in activeFile.
            try
            {
                ignoreOpenFileNag = true;
    
                ShowMessage("Opening most recently used files...");
                mru = new MostRecentlyUsed();
                mru.ReadFromSettings(Globals.Settings);
    
                Globals.Settings.GetProperty("CurrentDocument", "");
                string activeFile = "";
                PropertyStorage OpenFiles = (PropertyStorage)Globals.Settings.GetProperty("OpenFiles", new PropertyStorage());
                // Count defaults to 0, so with no saved OpenFiles the loop is skipped and only the
                // final delegate runs. Without command-line files that final delegate ends in
                // NewFile.
                int Count = OpenFiles.GetProperty("Count", 0);
                for (int i = 0; i < Count; i++)
                {
                    PropertyStorage fileInfo = (PropertyStorage)OpenFiles.GetProperty("File" + i, new PropertyStorage());
                    string filename = fileInfo.GetProperty("Filename", "");
                    bool selected = fileInfo.GetProperty("Selected", false);
                    if (selected)
                    {
                        activeFile = filename;
                    }
                    if (System.IO.File.Exists(filename))
                    {
                        // BeginInvoke here so that it doesn't get queued by the system while
                        // we are setting the sub-properties for the above OpenFile().  
                        // I had problems with the editing cursor and scroll position before
                        // I put this in.
                        this.BeginInvoke((MethodInvoker)delegate()
                        {
                            // filename and fileInfo are declared inside the loop body, so each
                            // posted delegate captures its own file's values rather than the last
                            // iteration's.
                            SourceDocument doc = OpenFile(filename);
                            if (doc == null)
                            {
                                return;
                            }
                            doc.RestoreSettings(fileInfo);
                            // Refresh to make it obvious that we opened it - especially helpful
                            // when the scroll position is set after we set it visible.
                            doc.Refresh();
                        });
                        // DoEvents and a 1 ms sleep give the message loop a chance to process the
                        // posted open before the next file is queued.
                        Application.DoEvents();
                        Thread.Sleep(1);
                    }
                }
                // Queued after every per-file delegate, so it runs once those have been processed.
                // The selected file is opened again, then command-line files, and a new program is
                // created only if no document ended up open.
                this.BeginInvoke((MethodInvoker)delegate()
                {
                    if (activeFile != "")
                    {
                        OpenFile(activeFile);
                    }
    
                    // kpl files specified on the command line
                    OpenCommandLineFiles();
    
                    if (dockingManager.Documents.Length == 0)
                    {
                        // Nothing open, let's make a new one.
                        NewFile();
                    }
                });
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
            finally
            {
                ignoreOpenFileNag = false;
            }
        }

        /// <summary>
        /// Opens every command-line argument whose extension is .kpl in any case and which names an
        /// existing file. The first argument, the executable path, fails the extension test.
        /// </summary>
        private void OpenCommandLineFiles()
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                if (Path.GetExtension(args[i]).ToLower() == ".kpl" && File.Exists(args[i]))
                {
                    OpenFile(args[i]);
                }
            }
        }
        /// <summary>
        /// Used for tab titles and, through the delegate set in SetupEnvironment, by the window
        /// list.
        /// </summary>
        private string ResolveRelativePath(string FilePath)
        {
            return tvwFiles.GetFileDisplayPath(FilePath);
        }
        #endregion
        #region My computer / file explorer
        /// <summary>
        /// My Programs is added to the explorer tree and expanded, then the tree's open requests
        /// are routed to tvwFiles_FileOpenRequest.
        /// </summary>
        private void SetupFileExplorer()
        {
            ShowMessage("Refreshing file explorer");
            // Ensure that the My Programs folder gets added
            tvwFiles.AddFolder("My Programs", Globals.MyProgramsFolder).Expand();
            // Register for file open requests from the tree
            tvwFiles.FileOpenRequest += new FileExplorerTree.FileOpenRequestHandler(tvwFiles_FileOpenRequest);
        }
        /// <summary>
        /// Dispatches on the extension, lowercased and with dots trimmed. "Game.KPL" becomes "kpl"
        /// and opens in the editor, and "boom.wav" is played. Anything else, including a file with
        /// no extension, goes to the image browser.
        /// </summary>
        void tvwFiles_FileOpenRequest(object sender, string FileName)
        {
            string extension = Path.GetExtension(FileName).ToLower().Trim(new char[] {'.'});
            switch (extension)
            {
                case "kpl":
                    OpenFile(FileName);
                    break;
                case "wav":
                    PlaySound(FileName);
                    break;
                default:
                    ImageBrowser b = OpenImageBrowser();
                    b.Synchronize(FileName);
                    break;
            }
        }

        /// <summary>
        /// Load reads the file synchronously and throws if it is missing or not a valid wave file;
        /// Play then plays it without blocking the UI.
        /// </summary>
        private void PlaySound(string FileName)
        {
            SoundPlayer player = new SoundPlayer();
            player.SoundLocation = FileName;
            player.Load();
            player.Play();
        }
        #endregion
        /// <summary>
        /// Design mode stops here. Setup is posted only while isFormActive is false, and the first
        /// activation sets it, so later activations return early unless the flag is cleared. The
        /// form is repainted and messages pumped before SetupEnvironment is posted, so the window
        /// is drawn before the slow setup begins.
        /// </summary>
        private void IDE_Activated(object sender, EventArgs e)
        {
            activateApplicationTimeout = -1; // Cancel any outstanding deactivations
            if (DesignMode || Globals.InDesignMode())
            {
                return;
            }

            if (isFormActive)
            {
                return;
            }
            isFormActive = true;
            Refresh();
            Application.DoEvents();
            BeginInvoke((MethodInvoker)SetupEnvironment);
        }

        #region Update service
        /// <summary>
        /// Called on the extension-loading thread after discovery. It honours AutoUpdateCheck,
        /// which defaults to true. LastUpdateCheck is stamped with today's date before sending, so
        /// it is set even if the call fails. The request from BuildAutoUpdateFormValues is sent
        /// asynchronously with a 30000 ms timeout, and errors starting the call are logged.
        /// </summary>
        private void CheckForUpdates()
        {
            try
            {
                bool checkForUpdates = Globals.Settings.GetProperty("AutoUpdateCheck", true);
                if (!checkForUpdates)
                {
                    return;
                }
                // ..and we need to update the last check date
                Globals.Settings.SetProperty("LastUpdateCheck", System.DateTime.Today);
                string request = BuildAutoUpdateFormValues();

                UpdateCheckService updateService = new UpdateCheckService();
                updateService.Timeout = 30000;

                updateService.CheckForUpdatesCompleted += new CheckForUpdatesCompletedEventHandler(svc_CheckForUpdatesCompleted);
                updateService.CheckForUpdatesAsync(request);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
        }
        /// <summary>
        /// Handles the reply; cancelled or failed calls are ignored. XmlResolver is null, so
        /// loading fetches no external resources. The first motd element goes to the output, and
        /// any revoked element marks the license revoked. An error element is logged and ends
        /// processing, but only after motd and revoked have been handled. Otherwise each update's
        /// message is sent.
        /// </summary>
        void svc_CheckForUpdatesCompleted(object sender, CheckForUpdatesCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    return;
                }
                if (e.Error != null)
                {
                    // we don't really care
                    return;
                }
                XmlDocument updateDoc = new XmlDocument();
                updateDoc.XmlResolver = null;
                updateDoc.LoadXml(e.Result);
                // OK, we got a response.  Let's see if there's a MOTD
                XmlNode motdNode = updateDoc.SelectSingleNode("//motd");
                if (motdNode != null)
                {
                    string motd = motdNode.InnerXml;
                    if (!string.IsNullOrEmpty(motd))
                    {
                        OutputMessageService.Instance.Send(motd);
                    }
                }
                // 
                // see if our license key is no longer valid
                XmlNode licenseRevokedNode = updateDoc.SelectSingleNode("//revoked");
                if (licenseRevokedNode != null)
                {
                    Globals.IsolatedSettings.SetProperty("LicenseRevoked", true);
                }
                //
                // See if there was an error
                XmlNode error = updateDoc.SelectSingleNode("//error");
                if (error != null)
                {
                    Logging.LogErrorMessage("Error checking for updates: " + error.InnerXml);
                    return;
                }
                //
                // OK, now see if there's any update for us
                XmlNodeList updates = updateDoc.SelectNodes("//update");
                if (updates == null || updates.Count == 0)
                {
                    return;
                }

                foreach (XmlNode node in updates)
                {
                    XmlNode msg = node.SelectSingleNode("message");
                    // Emptiness is tested on InnerText while InnerXml is sent, so markup inside a
                    // message reaches the output intact.
                    if (msg != null && !string.IsNullOrEmpty(msg.InnerText))
                    {
                        OutputMessageService.Instance.Send(msg.InnerXml);
                    }
                }

            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
        }
        /// <summary>
        /// Creates the element in the parent's own document and appends it, returning it so callers
        /// can set InnerText in one expression.
        /// </summary>
        private XmlNode AddChildNode(XmlNode parent, string name)
        {
            XmlNode child = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(child);
            return child;
        }
        /// <summary>
        /// Builds the request: a request root with product (name, version, user, license), an
        /// optional branding element from the first branding entry, and a libraries list. Libraries
        /// are deduplicated by file name without extension. Three extension types from one DLL give
        /// a single library entry, versioned from that file's version info. The serialized OuterXml
        /// is returned.
        /// </summary>
        private string BuildAutoUpdateFormValues()
        {
            XmlDocument requestDoc = new XmlDocument();
            XmlNode request = requestDoc.CreateElement("request");
            requestDoc.AppendChild(request);

            {
                XmlNode product = AddChildNode(request, "product");
                AddChildNode(product, "name").InnerText = Application.ProductName;
                AddChildNode(product, "version").InnerText = Application.ProductVersion;
                AddChildNode(product, "user").InnerText = Licensing.LicensedUser;
                AddChildNode(product, "license").InnerText = Licensing.LicenseKey;

                if (LibraryManager.BrandingInformation.Count > 0)
                {
                    BrandingInformation brand = LibraryManager.BrandingInformation[0];
                    XmlNode brandNode = AddChildNode(request, "branding");
                    AddChildNode(brandNode, "product").InnerText = brand.ProductName; // which product?
                    AddChildNode(brandNode, "extra").InnerText = brand.ExtraData;
                    // We can't see the stuff inside the brand.Data object since it's a different assembly.
                }
            }

            // Add the extensions we find with the menus
            {
                XmlNode extensions = AddChildNode(request, "libraries");

                List<string> libraryNames = new List<string>();
                for (int i = 0; i < LibraryManager.Extensions.Count; i++)
                {
                    ExtensionType extension = LibraryManager.Extensions[i];
                    string libraryName = Path.GetFileNameWithoutExtension(extension.DeclaringAssembly.Location);
                    if (!libraryNames.Contains(libraryName))
                    {
                        libraryNames.Add(libraryName);

                        string version = NativeMethods.GetFileVersionInfo(extension.DeclaringAssembly.Location);
                        XmlNode library = AddChildNode(extensions, "library");
                        AddChildNode(library, "name").InnerText = libraryName;
                        AddChildNode(library, "version").InnerText = version;
                    }
                }
            }
            return requestDoc.OuterXml;
        }
        #endregion
        #region Closing the app

        /// <summary>
        /// The trial nag runs first, then design mode stops here. A running debug thread is stopped
        /// and given 1000 ms before being aborted. If any document refuses to close, e.Cancel is
        /// set, windowClosing reset and the method returns, so nothing is saved. An exception in
        /// the first block is logged and saving still proceeds. Notes and settings are saved in
        /// finally, even if the file and layout saves throw.
        /// </summary>
        private void IDE_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                 if (Licensing.NagTrialUser)
                {
                    Licensing.ShowRegistration(this);
                }
                if (DesignMode || Globals.InDesignMode())
                {
                    return;
                }

                // Save our stuff
                if (debugThread != null)
                {
                    StopRunningProgram();
                    if (!debugThread.Join(1000))
                    {
                        debugThread.Abort();
                    }
                }
                windowClosing = true;

                // Documents can prevent the app from closing if they have unsaved changes
                foreach (DockControl doc in dockingManager.Documents)
                {
                    // Only docked controls whose first child is a SourceDocument are queried;
                    // other kinds of documents never block closing.
                    if (doc.Controls[0] is SourceDocument)
                    {
                        // An exception from a single document's prompt is logged, and the user
                        // chooses whether closing moves on to the next document.
                        try
                        {
                            SourceDocument sourceDocument = (SourceDocument)doc.Controls[0];
                            // A false result cancels the whole application close, not just this
                            // document, and re-enables NewFile by clearing windowClosing.
                            if (!sourceDocument.QuerySaveOnClose(true))
                            {
                                e.Cancel = true;
                                windowClosing = false;
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.LogError(ex);
                            if (MessageBox.Show(this, "A document could not be saved. Close anyway and lose its changes?",
                                Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                            {
                                e.Cancel = true;
                                windowClosing = false;
                                return;
                            }
                        }
                    }
                }
                Globals.CleanTempFiles();
                View_ProgramExplorer.Shutdown();
                tvwFiles.Shutdown();
                if (windowList != null)
                {
                    windowList.Shutdown();
                }
                if (mru != null)
                {
                    mru.WriteToSettings(Globals.Settings);
                    mru.Shutdown();
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
            try
            {
                SaveOpenFileInfo();
                SaveCurrentLayout();
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
            finally
            {
                // Saved to the same UserNotes.rtf path that LoadUserNotes reads at startup.
                string notesFile = System.IO.Path.Combine(Globals.DataFolder, "UserNotes.rtf");
                try
                {
                    txtUserNotes.SaveFile(notesFile);
                }
                catch (Exception ex)
                {
                    Logging.LogError(ex);
                }
                try
                {
                    // Settings are written last, after SaveOpenFileInfo, SaveCurrentLayout and the
                    // MRU have updated them; an error here is ignored.
                    Globals.SaveSettings();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Writes the structure RestoreOpenFiles reads. count advances only for SourceDocuments, so
        /// an editor, another kind of document and a second editor give File0, File1 and Count 2.
        /// Each entry is the document's SaveSettings plus Selected, true only for the active
        /// document. Count is written after the loop. Any error is swallowed.
        /// </summary>
        private void SaveOpenFileInfo()
        {
            try
            {
                PropertyStorage data = new PropertyStorage();
                Globals.Settings.SetProperty("OpenFiles", data);
                int count = 0;
                foreach (DockControl doc in dockingManager.Documents)
                {
                    if (doc.Controls[0] is SourceDocument)
                    {
                        SourceDocument source = (SourceDocument)doc.Controls[0];
                        string filename = source.Filename;
                        PropertyStorage fileInfo = source.SaveSettings();
                        fileInfo.SetProperty("Selected", (source == ActiveDocument));
                        data.SetProperty("File" + count, fileInfo);
                        count++;
                    }
                }
                data.SetProperty("Count", count);
                Globals.Settings.SetProperty("OpenFiles", data);
            }
            catch
            {
            }
        }
        #endregion
        #region Layout

        /// <summary>
        /// Restores window placement, advanced view and dock layout from settings. The menu check
        /// follows ShowAdvancedOptions, while areAdvancedOptionsShown is set to its opposite before
        /// ToggleAdvancedView(showAdvanced) runs. Errors in that part are logged and first-run
        /// sizing still runs. On first run, the output window becomes 250 px tall and Files 250 px
        /// wide. Files is shown again once loading finishes, and FirstRun is cleared.
        /// </summary>
        private void RestorePreviousLayout()
        {
            try
            {
                try
                {
                    bool showAdvanced = Globals.Settings.GetProperty("ShowAdvancedOptions", false);
                    mnuViewAdvanced.Checked = showAdvanced;

                    areAdvancedOptionsShown = !showAdvanced;

                    int screenWidth = Screen.PrimaryScreen.WorkingArea.Width;
                    int screenHeight = Screen.PrimaryScreen.WorkingArea.Height;
                    PropertyStorage lastWindowSettings = (PropertyStorage)Globals.Settings.GetProperty("LastWindowSettings", new PropertyStorage());
                    // Missing values default to 90% of the primary working area, centred. On a
                    // 1920×1040 area that gives 1728×936 at left 96 and top 52. Left and Top are
                    // centred using the Width and Height just set.
                    Width = lastWindowSettings.GetProperty("Width", (int)(screenWidth * .9));
                    Height = lastWindowSettings.GetProperty("Height", (int)(screenHeight * .9));
                    Left = lastWindowSettings.GetProperty("Left", (screenWidth - Width) / 2);
                    Top = lastWindowSettings.GetProperty("Top", (screenHeight - Height) / 2);
                    FormWindowState state = (FormWindowState)lastWindowSettings.GetProperty("WindowState", (int)FormWindowState.Normal);
                    if (state != WindowState)
                    {
                        WindowState = state;
                    }
                    // Don't restore the layout on first run (we need to add another dock document first...)
                    if (Globals.Settings.GetProperty("ApplicationVersion", "unknown") != "unknown")
                    {
                        string layout = Globals.Settings.GetProperty("DockLayout", "");
                        if (layout != "")
                        {
                            dockingManager.SetLayout(layout);
                            Application.DoEvents();
                        }
                    }
                    ToggleAdvancedView(showAdvanced);

                    Refresh();
                    Application.DoEvents();

                }
                catch (Exception ex)
                {
                    Logging.LogError(ex);
                }
                bool firstRun = Globals.Settings.GetProperty("FirstRun", true);
                if (firstRun)
                {

                    // Assume that it's the first run - so we make the output window and the Files window bigger...
                    // The only way to ensure that it's visible is to ViewToolwindow it again - and only after the
                    // app is fully loaded.
                    BeginInvoke((MethodInvoker)delegate()
                    {
                        ViewToolwindow(Toolwindow_Files);
                    });
                    // Make the output window taller and the Files window wider
                    Control c = dctOutput.Parent;
                    c.Size = new Size(c.Size.Width, 250);
                    c = Toolwindow_Files.Parent;
                    c.Size = new Size(250, c.Size.Height);
                    Application.DoEvents();

                    Globals.Settings.SetProperty("FirstRun", false);
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
        }
        /// <summary>
        /// Minimized windows store no placement, leaving the previous LastWindowSettings in place.
        /// When maximized, the new entry holds only WindowState, so RestorePreviousLayout falls
        /// back to its 90% centred defaults. The dock layout and ApplicationVersion are always
        /// written. Any error is swallowed.
        /// </summary>
        private void SaveCurrentLayout()
        {
            try
            {
                Globals.Settings.SetProperty("ShowAdvancedOptions", areAdvancedOptionsShown);
                Globals.Settings.SetProperty("ApplicationVersion", Application.ProductVersion);
                
                if (this.WindowState != FormWindowState.Minimized)
                {
                    PropertyStorage lastWindowSettings = new PropertyStorage();
                    lastWindowSettings.SetProperty("WindowState", (int)this.WindowState);
                    if (this.WindowState != FormWindowState.Maximized)
                    {
                        // If we are maximized, leave our bounds alone and
                        // restore the next time to our last normal position and size
                        lastWindowSettings.SetProperty("Left", this.Left);
                        lastWindowSettings.SetProperty("Top", this.Top);
                        lastWindowSettings.SetProperty("Width", this.Width);
                        lastWindowSettings.SetProperty("Height", this.Height);
                    }
                    Globals.Settings.SetProperty("LastWindowSettings", lastWindowSettings);
                }

                Globals.Settings.SetProperty("DockLayout", dockingManager.GetLayout());
                Globals.Settings.SetProperty("ApplicationVersion", Application.ProductVersion);
            }
            catch
            {
            }
        }
        #endregion
        #region Library loading notifications
        /// <summary>
        /// Subscribed in LoadExtensionLibraries; a successful load needs no action here.
        /// </summary>
        void LibraryManager_OnLibraryLoad(string Filename, ExtensionType Library)
        {
            
        }
        /// <summary>
        /// Failures may be reported on the extension-loading thread. There the handler re-posts
        /// itself to the UI thread with the same arguments and returns. On the UI thread it writes
        /// the file name and the exception message to the output. With a debugger attached it
        /// writes the full exception text instead.
        /// </summary>
        void LibraryManager_OnLibraryLoadFailed(string Filename, Exception Error)
        {
            if (this.InvokeRequired)
            {
                MethodInvoker m = null;
                m = new MethodInvoker(delegate()
                {
                    LibraryManager_OnLibraryLoadFailed(Filename, Error);
                });
                BeginInvoke(m);
                return;
            }
            try
            {
                string error = Error.Message;
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    error = Error.ToString(); // full stack trace
                }
                ShowMessage(Localization.Localize("IDE", "AssemblyLoadFailure",
                    "Failed to load assembly {0}:{1}", Path.GetFileName(Filename), error));
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
           
        }
        #endregion
        /// <summary>
        /// Empties the messages box and repaints it immediately instead of waiting for the next
        /// paint.
        /// </summary>
        public void ClearMessages()
        {
            txtMessages.Text = "";
            txtMessages.Refresh();
        }
        // Locking because this method can be called from multiple threads
        // and we need to keep it together when we do the ditz with the focused text box.
        public void ShowMessage(string Message)
        {
            // Calls from other threads post the same call to the UI thread and return without
            // waiting. The message appears later, in posting order. The UI-thread path pumps
            // messages at the end, outside the lock.
            MethodInvoker m = null;
            lock (this)
            {
                if (InvokeRequired)
                {
                    if (m == null)
                    {
                        m = new MethodInvoker(delegate()
                        {
                            ShowMessage(Message);
                        });
                    }
                    BeginInvoke(m);
                    return;
                }
                // Messages arriving before the form is created and visible are dropped, not
                // queued.
                if (!Created) return;
                if (!Visible) return;
                try
                {
                    // Stop redrawing the text box while we modify it.
                    txtMessages.SuspendLayout();
                    OutputWrite(Message + "\r\n");
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (txtMessages.Created)
                    {
                        txtMessages.ResumeLayout();
                        txtMessages.Invalidate();
                    }
                }
                // The caret stands after the new text, so scrolling to it shows the newest line,
                // whether or not the box has the focus (user32's WM_VSCROLL, which scrolled an
                // unfocused box, is absent under Mono).
                txtMessages.ScrollToCaret();

                    // A closed output window gets a single trailing * on its tab, and the EndsWith
                    // check prevents stacking. While it is open, any * at either end of the tab
                    // text is trimmed away.
                    if (!dctOutput.IsOpen)
                    {
                        if (!dctOutput.TabText.EndsWith("*"))
                        {
                            dctOutput.TabText += "*";
                        }
                    }
                    else
                    {
                        dctOutput.TabText = dctOutput.TabText.Trim(new char[] { '*' });
                    }
                }
        
            // DoEvents runs outside the lock so the new text is painted even while the UI thread
            // is busy with long work such as setup.
            Application.DoEvents();
        }

        /// <summary>
        /// Splits the message around each regex match, dropping the matched text; unlike
        /// Regex.Split, captured groups are never included. Matches are walked from last to first,
        /// pushing each trailing piece, then the leading piece, so popping restores order. "a,b,,c"
        /// with pattern "," gives "a", "b", "", "c". With no matches the whole message is the only
        /// element.
        /// </summary>
        private string[] RegexSplit(string message, Regex pattern)
        {
            MatchCollection matches = pattern.Matches(message);
            Stack<string> parts = new Stack<string>();
            int messageLimit = message.Length;
            for (int i = matches.Count - 1; i >= 0; i--)
            {
                Match match = matches[i];
                int remainingStart = match.Index + match.Length;
                parts.Push(message.Substring(remainingStart, messageLimit - remainingStart));
                messageLimit = match.Index;
            }
            parts.Push(message.Substring(0, messageLimit));
            string[] result = new string[parts.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = parts.Pop();
            }
            return result;
        }

    }
}
