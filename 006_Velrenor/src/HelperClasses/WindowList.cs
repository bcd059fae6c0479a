using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TD.SandBar;
using TD.SandDock;

using Velrenor.Messages;

namespace Velrenor.HelperClasses
{
    /// <summary>
    /// Keeps open document tabs in most-recently-used order, index 0 being the most recent. Source
    /// documents are keyed by filename and other documents by tab text. The list fills the Window
    /// menu and picks which tab to activate after one closes.
    /// </summary>
    class WindowList
    {
        #region Member Variables
        /// <summary>
        /// Entries are filenames or tab texts. List.Remove is case-sensitive and drops only the
        /// first match.
        /// </summary>
        List<string> list;
    
        MenuBarItem windowMenu;
        SandDockManager manager;
        RelativePathResolver resolveRelativePath;
        /// <summary>
        /// Written in DockControlClosing and read in DockControlRemoved, so the successor is chosen
        /// before the closing tab leaves the manager.
        /// </summary>
        string nextWindow;
        bool shutdown;
        bool paused;

        #endregion
    
        public WindowList(SandDockManager manager, MenuBarItem WindowMenu)
        {
            MessageService.Instance.MessageSent += new MessageService.MessageEventHandler(MessageService_MessageSent);

            list = new List<string>();
    
            this.manager = manager;
    
            windowMenu = WindowMenu;
            windowMenu.BeforePopup += new MenuItemBase.BeforePopupEventHandler(windowMenu_BeforePopup);
    
            this.manager.ActiveTabbedDocumentChanged += new EventHandler(Manager_ActiveTabbedDocumentChanged);

            this.manager.DockControlAdded += new DockControlEventHandler(manager_DockControlAdded);
            this.manager.DockControlClosing += new DockControlClosingEventHandler(manager_DockControlClosing);
            this.manager.DockControlRemoved += new DockControlEventHandler(manager_DockControlRemoved);
        }
        /// <summary>
        /// Only FilenameChangedMessage is acted on; every other message is ignored.
        /// </summary>
        void MessageService_MessageSent(MessageEventArgs e)
        {
            // are we changing the filename of a document, or opening one
            if (e is Messages.FilenameChangedMessage)
            {
                DocumentFilenameChanged((FilenameChangedMessage)e);
            }
        }
        void manager_DockControlRemoved(object sender, DockControlEventArgs e)
        {
            // While shut down or paused, the list is left untouched and no other tab is activated.
            if (shutdown || paused)
                return;

            // Non-source documents are tracked by tab text, so they are removed by it and no
            // successor is activated for them.
            if (!(e.DockControl.Controls[0] is SourceDocument))
            {
                list.Remove(e.DockControl.TabText); // using tab text for non-source code documents
                return;
            }

            string filename = ((SourceDocument)(e.DockControl.Controls[0])).Filename;
            // Go through the list, remove the filename
            list.Remove(filename);

            // now go through the collection of dock controls
            // make the view for the filename in nextWindow visible/active
            for (int i = 0; i < manager.Documents.Length; i++)
            {
                DockControl dc = manager.Documents[i];
                if (dc.Controls[0] is SourceDocument)
                {
                    // get the filename
                    string file = ((SourceDocument)(dc.Controls[0])).Filename;
                    // is it equal to the next window to activate
                    if (file == nextWindow)
                    {
                        dc.Activate();
                        return;
                    }
                }
            }
        }
        void manager_DockControlClosing(object sender, DockControlClosingEventArgs e)
        {
            if (shutdown || paused)
                return;

            // Cleared on every close so a choice from an earlier close is not reused.
            nextWindow = "";

            if (manager.ActiveTabbedDocument != null &&
                manager.ActiveTabbedDocument.Controls[0] is SourceDocument)
            {
                // With one entry or none, the closing document is the only one listed, so there is
                // no successor.
                if (list.Count <= 1)
                    return;

                string filename = ((SourceDocument)(manager.ActiveTabbedDocument.Controls[0])).Filename;
                // Case-insensitive. If the active file is not at the front, the front entry is
                // next; otherwise the second is. Example: list [b, a, c] with b closing gives a.
                if (String.Compare(filename, list[0], true) != 0)
                {
                    nextWindow = list[0]; // this is the MRU
                    return;
                }
                else
                {
                    nextWindow = list[1]; // so the second item must be the next most recently used
                    return;
                }
            }
            else
            {
                // With no active source document, the front entry becomes the successor.
                if (list.Count > 0)
                {
                    nextWindow = list[0];
                    return;
                }
            }
        }
        void manager_DockControlAdded(object sender, DockControlEventArgs e)
        {
            if (shutdown || paused)
                return;

            e.DockControl.Load += new EventHandler(DockControl_Load);
        }
        void DockControl_Load(object sender, EventArgs e)
        {
        }
        void Manager_ActiveTabbedDocumentChanged(object sender, EventArgs e)
        {
            if (shutdown || paused)
                return;

            DockControl dc = manager.ActiveTabbedDocument;
            if (dc == null)
                return;

            // get the filename
            string filename;
            if (dc.Controls[0] is SourceDocument)
            {
                filename = ((SourceDocument)(dc.Controls[0])).Filename;
                list.Remove(filename);
                // Remove then Insert moves an existing entry to the front or adds a new one,
                // keeping one entry per name.
                list.Insert(0, filename);
            }
            else
            {
                string tabText = dc.TabText;
                list.Remove(tabText);
                list.Insert(0, tabText);
            }
        }

        public RelativePathResolver ResolveRelativePath
        {
            get { return resolveRelativePath; }
            set { resolveRelativePath = value; }
        }
        public delegate string RelativePathResolver(string FilePath);

        /// <summary>
        /// Returns the live list, not a copy, so callers' edits change the menu and the MRU order.
        /// </summary>
        public List<string> Windows
        {
            get { return list; }
        }
        /// <summary>
        /// While paused, events are ignored and the list can drift from the open tabs; Synchronize
        /// reconciles it.
        /// </summary>
        public bool Paused
        {
            get { return paused; }
            set { paused = value; }
        }
        /// <summary>
        /// make sure the list is up-to-date - possible sync issues as more and more 
        /// functions are added/moved around
        /// </summary>
        internal void Synchronize()
        {
            // get all managed dock windows
            List<string> openFiles = new List<string>();

            // Only source filenames are collected, so tab-text entries are dropped below.
            // Surviving entries keep their MRU order, and open files not yet listed are appended
            // in document order. Example: list [c, x, a] with open [a, b, c] gives [c, a, b].
            for (int i = 0; i < manager.Documents.Length; i++)
            {
                DockControl dc = manager.Documents[i];
                if (dc.Controls[0] is SourceDocument)
                {
                    openFiles.Add(((SourceDocument)(dc.Controls[0])).Filename);
                }
            }

            // Go through listing removing what isn't on the old list
            for (int i = list.Count - 1; i >= 0; i--)
            {
                // if it's not found, remove from list
                if (!openFiles.Contains(list[i]))
                    list.RemoveAt(i);
                else
                    // else remove it from old list - so at the end, 
                    // whats left in old list
                    // will need to be added to the end of the list
                    openFiles.Remove(list[i]);
            }

            // now the items in old list are those that need to be added
            if (openFiles.Count > 0)
                list.AddRange(openFiles);
        }
        /// <summary>
        /// Never cleared, so every handler stays a no-op for the rest of this object's life.
        /// </summary>
        internal void Shutdown()
        {
            shutdown = true;
        }
        private void windowMenu_BeforePopup(object sender, MenuPopupEventArgs e)
        {
            if (shutdown || paused)
                return;

            // clear the existing menu options, easier to re-create every time
            windowMenu.Items.Clear();

            // At most ten entries are shown; older ones are not reachable from the menu.
            int bound = Math.Min(10, list.Count);

            // resolveRelativePath is called without a null check, so it must be assigned before
            // the menu first opens.
            for (int i = 0; i < bound; i++)
            {
                // the display number
                int number = i + 1;
                // the file
                string file = list[i];
                // the display version of the file
                string displayPath = resolveRelativePath(file);

                // Create a button
                MenuButtonItem item = new MenuButtonItem("&" + number + " " + displayPath);
                // Tag keeps the full key that windowItem_Activate matches on; the caption shows
                // the resolved form.
                item.Tag = file;
                item.ToolTipText = file;

                item.Activate += new EventHandler(windowItem_Activate);

                // add our menu option to the collection
                windowMenu.Items.Add(item);
            }
        }

        private void windowItem_Activate(object sender, EventArgs e)
        {
            if (shutdown || paused)
                return;

            MenuButtonItem item = (MenuButtonItem)sender;
            string filename = (string)(item.Tag);

            // go through the open files, activate the one selected from the menu
            for (int i = 0; i < manager.Documents.Length; i++)
            {
                DockControl dc = manager.Documents[i];
                if (dc.Controls[0] is SourceDocument)
                {
                    SourceDocument sd = (SourceDocument)(dc.Controls[0]);

                    // Source documents are matched by a case-sensitive filename compare, others by
                    // tab text. The first match wins.
                    if (String.Compare(sd.Filename, filename) == 0)
                    {
                        dc.Activate();
                        break;
                    }
                }
                else if (dc.TabText==filename)
                {
                    dc.Activate();
                    break;
                }
            }
        }
        private void DocumentFilenameChanged(FilenameChangedMessage e)
        {
            if (shutdown || paused)
                return;

            // make sure it's removed from wherever it is
            list.Remove(e.OldFilename);
            // now add it at the top of the list
            list.Insert(0, e.NewFilename);
        }
    }
}
