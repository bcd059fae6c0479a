/*
 * Fills in the user-visible strings of the IDE form from a localization lookup: the window
 * caption, the toolbar, the main menus, the context-menu entries and the docked tool windows. A
 * single method does the work. Each statement calls Localization.GetLocalizedProperty with the
 * form key "IDE", a control key and a property name, and assigns the result straight to that
 * control's Text, ToolTipText, TabText or PathSeparator. The method returns without touching
 * anything while the form is being designed. No state is kept between calls, so running it again
 * reads every string again and overwrites what is shown.
 */
using System.Windows.Forms;
using Velrenor.HelperClasses;

namespace Velrenor
{
    internal partial class IDE : Form
    {
        #region Localization
        /// <summary>
        /// Runs every lookup in one fixed sequence, with no branching after the design-time guard.
        /// Each assignment replaces whatever the designer or an earlier call left in that property.
        /// Every control field used here must already be non-null when this runs. A null field
        /// throws a NullReferenceException, and every control after it keeps its previous text,
        /// because nothing here catches the exception.
        /// </summary>
        void LocalizeForm()
        {
            // DesignMode is the standard Component property. It is true only once the form is
            // sited in a designer, and it is still false while the form's constructor runs. The
            // second check is a separate test joined with OR, so if either reports design mode,
            // every lookup is skipped and the designer's own strings stay as they are.
            if (this.DesignMode || Velrenor.Globals.InDesignMode())
                return;

            // Every call passes three strings. The first is the form key, which is "IDE" in every
            // call in this method. The second is the control key, and the third is the name of the
            // property being set. The caption uses the control key "Form" rather than a field
            // name, because the value goes to the form's own Text. For example, ("IDE", "Form",
            // "Text") supplies the title bar string.
            this.Text = Localization.GetLocalizedProperty("IDE", "Form", "Text");

            //Toolbar
            Toolbar_NewProgram.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_NewProgram", "Text");
            // Each toolbar button reads two independent entries, "Text" and "ToolTipText", under
            // the same control key. The pairs are written in varying order, Text first here and
            // tooltip first on the lines below. The order has no effect, since no assignment reads
            // another control's value.
            Toolbar_NewProgram.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_NewProgram", "ToolTipText");
            // The toolbar keys are string literals that spell the field names exactly. Renaming a
            // button field therefore leaves its lookup key unchanged, and the two no longer match
            // by name.
            Toolbar_OpenExisting.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_OpenExisting", "ToolTipText");
            Toolbar_OpenExisting.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_OpenExisting", "Text");
            Toolbar_Save.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_Save", "ToolTipText");
            Toolbar_Save.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_Save", "Text");
            Toolbar_SaveAll.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_SaveAll", "ToolTipText");
            Toolbar_SaveAll.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_SaveAll", "Text");
            Toolbar_Print.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_Print", "ToolTipText");
            Toolbar_Print.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_Print", "Text");
            Toolbar_Cut.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_Cut", "ToolTipText");
            Toolbar_Cut.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_Cut", "Text");
            Toolbar_Copy.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_Copy", "ToolTipText");
            Toolbar_Copy.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_Copy", "Text");
            Toolbar_Paste.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_Paste", "ToolTipText");
            Toolbar_Paste.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_Paste", "Text");
            Toolbar_Find.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_Find", "ToolTipText");
            Toolbar_Find.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_Find", "Text");
            Toolbar_Replace.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_Replace", "ToolTipText");
            Toolbar_Replace.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_Replace", "Text");
            Toolbar_Undo.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_Undo", "ToolTipText");
            Toolbar_Undo.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_Undo", "Text");
            Toolbar_Redo.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_Redo", "ToolTipText");
            Toolbar_Redo.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_Redo", "Text");
            // The run, pause and stop buttons use their own "Toolbar_" keys. The matching menu
            // commands further down are looked up under separate "CodeMenu_" or "FileMenu_" keys,
            // so the toolbar and menu strings for the same command come from different entries.
            Toolbar_RunProgram.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_RunProgram", "ToolTipText");
            Toolbar_RunProgram.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_RunProgram", "Text");
            Toolbar_PauseProgram.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_PauseProgram", "ToolTipText");
            Toolbar_PauseProgram.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_PauseProgram", "Text");
            Toolbar_StopProgram.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_StopProgram", "ToolTipText");
            Toolbar_StopProgram.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_StopProgram", "Text");
            // These toolbar keys say "StepInto", "StepOver" and "StepOut", while the Code menu
            // uses "CodeMenu_StepIn" for its first step item. A translation table needs both
            // spellings as separate entries.
            Toolbar_StepInto.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_StepInto", "ToolTipText");
            Toolbar_StepInto.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_StepInto", "Text");
            Toolbar_StepOver.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_StepOver", "ToolTipText");
            Toolbar_StepOver.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_StepOver", "Text");
            Toolbar_StepOut.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_StepOut", "ToolTipText");
            Toolbar_StepOut.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_StepOut", "Text");
            Toolbar_Comment.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_Comment", "ToolTipText");
            Toolbar_Comment.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_Comment", "Text");
            Toolbar_Uncomment.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_Uncomment", "ToolTipText");
            Toolbar_Uncomment.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_Uncomment", "Text");
            // The toolbar indent keys are "DecreaseIndent" and "IncreaseIndent", but the Code menu
            // uses "Unindent" and "Indent" for its items. Each spelling is looked up on its own.
            Toolbar_DecreaseIndent.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_DecreaseIndent", "ToolTipText");
            Toolbar_DecreaseIndent.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_DecreaseIndent", "Text");
            Toolbar_IncreaseIndent.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_IncreaseIndent", "ToolTipText");
            Toolbar_IncreaseIndent.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_IncreaseIndent", "Text");
            // The four bookmark buttons follow the same two-property pattern. The last one is
            // keyed "ClearAllBookmarks", whereas the menu item further down is keyed
            // "CodeMenu_ClearBookmarks".
            Toolbar_ToggleBookmark.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_ToggleBookmark", "ToolTipText");
            Toolbar_ToggleBookmark.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_ToggleBookmark", "Text");
            Toolbar_NextBookmark.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_NextBookmark", "ToolTipText");
            Toolbar_NextBookmark.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_NextBookmark", "Text");
            Toolbar_PreviousBookmark.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_PreviousBookmark", "ToolTipText");
            Toolbar_PreviousBookmark.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_PreviousBookmark", "Text");
            Toolbar_ClearAllBookmarks.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolbar_ClearAllBookmarks", "ToolTipText");
            Toolbar_ClearAllBookmarks.Text = Localization.GetLocalizedProperty("IDE", "Toolbar_ClearAllBookmarks", "Text");

            //Menu
            FileMenu.Text = Localization.GetLocalizedProperty("IDE", "FileMenu", "Text");
            // Top-level menus get a ToolTipText as well as a Text, just like their items. For most
            // menu items the key is the menu's key, an underscore and the item name, for example
            // "FileMenu_Save" for the Save item under "FileMenu".
            FileMenu.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileMenu", "ToolTipText");
            FileMenu_New.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileMenu_New", "ToolTipText");
            FileMenu_New.Text = Localization.GetLocalizedProperty("IDE", "FileMenu_New", "Text");
            FileMenu_Open.Text = Localization.GetLocalizedProperty("IDE", "FileMenu_Open", "Text");
            FileMenu_Open.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileMenu_Open", "ToolTipText");
            // The File menu has its own run entry keyed "FileMenu_RunProgram", separate from
            // "Toolbar_RunProgram" and "CodeMenu_Run". All three are looked up independently.
            FileMenu_RunProgram.Text = Localization.GetLocalizedProperty("IDE", "FileMenu_RunProgram", "Text");
            FileMenu_RunProgram.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileMenu_RunProgram", "ToolTipText");
            FileMenu_CreatePackage.Text = Localization.GetLocalizedProperty("IDE", "FileMenu_CreatePackage", "Text");
            FileMenu_CreatePackage.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileMenu_CreatePackage", "ToolTipText");
            FileMenu_Save.Text = Localization.GetLocalizedProperty("IDE", "FileMenu_Save", "Text");
            FileMenu_Save.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileMenu_Save", "ToolTipText");
            FileMenu_SaveAs.Text = Localization.GetLocalizedProperty("IDE", "FileMenu_SaveAs", "Text");
            FileMenu_SaveAs.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileMenu_SaveAs", "ToolTipText");
            FileMenu_SaveAll.Text = Localization.GetLocalizedProperty("IDE", "FileMenu_SaveAll", "Text");
            FileMenu_SaveAll.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileMenu_SaveAll", "ToolTipText");
            FileMenu_Recent.Text = Localization.GetLocalizedProperty("IDE", "FileMenu_Recent", "Text");
            FileMenu_Recent.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileMenu_Recent", "ToolTipText");
            FileMenu_Close.Text = Localization.GetLocalizedProperty("IDE", "FileMenu_Close", "Text");
            FileMenu_Close.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileMenu_Close", "ToolTipText");
            FileMenu_Print.Text = Localization.GetLocalizedProperty("IDE", "FileMenu_Print", "Text");
            FileMenu_Print.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileMenu_Print", "ToolTipText");
            FileMenu_Exit.Text = Localization.GetLocalizedProperty("IDE", "FileMenu_Exit", "Text");
            FileMenu_Exit.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileMenu_Exit", "ToolTipText");
            // The Edit menu block repeats the File menu pattern: the top-level menu first, then
            // each item with Text and ToolTipText under its own "EditMenu_" key.
            EditMenu.Text = Localization.GetLocalizedProperty("IDE", "EditMenu", "Text");
            EditMenu.ToolTipText = Localization.GetLocalizedProperty("IDE", "EditMenu", "ToolTipText");
            EditMenu_Cut.Text = Localization.GetLocalizedProperty("IDE", "EditMenu_Cut", "Text");
            EditMenu_Cut.ToolTipText = Localization.GetLocalizedProperty("IDE", "EditMenu_Cut", "ToolTipText");
            EditMenu_Copy.Text = Localization.GetLocalizedProperty("IDE", "EditMenu_Copy", "Text");
            EditMenu_Copy.ToolTipText = Localization.GetLocalizedProperty("IDE", "EditMenu_Copy", "ToolTipText");
            EditMenu_Paste.Text = Localization.GetLocalizedProperty("IDE", "EditMenu_Paste", "Text");
            EditMenu_Paste.ToolTipText = Localization.GetLocalizedProperty("IDE", "EditMenu_Paste", "ToolTipText");
            EditMenu_Undo.Text = Localization.GetLocalizedProperty("IDE", "EditMenu_Undo", "Text");
            EditMenu_Undo.ToolTipText = Localization.GetLocalizedProperty("IDE", "EditMenu_Undo", "ToolTipText");
            EditMenu_Redo.Text = Localization.GetLocalizedProperty("IDE", "EditMenu_Redo", "Text");
            EditMenu_Redo.ToolTipText = Localization.GetLocalizedProperty("IDE", "EditMenu_Redo", "ToolTipText");
            EditMenu_SelectAll.Text = Localization.GetLocalizedProperty("IDE", "EditMenu_SelectAll", "Text");
            EditMenu_SelectAll.ToolTipText = Localization.GetLocalizedProperty("IDE", "EditMenu_SelectAll", "ToolTipText");
            // Find and Replace in the Edit menu read "EditMenu_Find" and "EditMenu_Replace". The
            // toolbar buttons with the same meaning read "Toolbar_Find" and "Toolbar_Replace", so
            // the two surfaces can be worded differently.
            EditMenu_Find.Text = Localization.GetLocalizedProperty("IDE", "EditMenu_Find", "Text");
            EditMenu_Find.ToolTipText = Localization.GetLocalizedProperty("IDE", "EditMenu_Find", "ToolTipText");
            EditMenu_Replace.Text = Localization.GetLocalizedProperty("IDE", "EditMenu_Replace", "Text");
            EditMenu_Replace.ToolTipText = Localization.GetLocalizedProperty("IDE", "EditMenu_Replace", "ToolTipText");
            CodeMenu.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu", "Text");
            CodeMenu.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu", "ToolTipText");
            // The Code menu lists both "CodeMenu_Run" and "CodeMenu_RunWithoutDebugger", followed
            // by "CodeMenu_Compile". Each reads its own pair of entries.
            CodeMenu_Run.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_Run", "Text");
            CodeMenu_Run.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_Run", "ToolTipText");
            CodeMenu_Compile.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_Compile", "Text");
            CodeMenu_Compile.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_Compile", "ToolTipText");
            CodeMenu_RunWithoutDebugger.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_RunWithoutDebugger", "Text");
            CodeMenu_RunWithoutDebugger.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_RunWithoutDebugger", "ToolTipText");
            CodeMenu_Stop.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_Stop", "Text");
            CodeMenu_Stop.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_Stop", "ToolTipText");
            CodeMenu_StepIn.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_StepIn", "Text");
            CodeMenu_StepIn.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_StepIn", "ToolTipText");
            CodeMenu_StepOver.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_StepOver", "Text");
            CodeMenu_StepOver.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_StepOver", "ToolTipText");
            CodeMenu_StepOut.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_StepOut", "Text");
            CodeMenu_StepOut.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_StepOut", "ToolTipText");
            CodeMenu_Comment.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_Comment", "Text");
            CodeMenu_Comment.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_Comment", "ToolTipText");
            CodeMenu_Uncomment.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_Uncomment", "Text");
            CodeMenu_Uncomment.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_Uncomment", "ToolTipText");
            CodeMenu_Unindent.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_Unindent", "Text");
            CodeMenu_Unindent.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_Unindent", "ToolTipText");
            CodeMenu_Indent.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_Indent", "Text");
            CodeMenu_Indent.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_Indent", "ToolTipText");
            CodeMenu_ToggleBookmark.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_ToggleBookmark", "Text");
            CodeMenu_ToggleBookmark.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_ToggleBookmark", "ToolTipText");
            CodeMenu_NextBookmark.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_NextBookmark", "Text");
            CodeMenu_NextBookmark.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_NextBookmark", "ToolTipText");
            CodeMenu_PreviousBookmark.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_PreviousBookmark", "Text");
            CodeMenu_PreviousBookmark.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_PreviousBookmark", "ToolTipText");
            CodeMenu_ClearBookmarks.Text = Localization.GetLocalizedProperty("IDE", "CodeMenu_ClearBookmarks", "Text");
            CodeMenu_ClearBookmarks.ToolTipText = Localization.GetLocalizedProperty("IDE", "CodeMenu_ClearBookmarks", "ToolTipText");
            // The View menu items each take two lookups under a "ViewMenu_" key that repeats the
            // field name.
            ViewMenu.Text = Localization.GetLocalizedProperty("IDE", "ViewMenu", "Text");
            ViewMenu.ToolTipText = Localization.GetLocalizedProperty("IDE", "ViewMenu", "ToolTipText");
            ViewMenu_Messages.Text = Localization.GetLocalizedProperty("IDE", "ViewMenu_Messages", "Text");
            ViewMenu_Messages.ToolTipText = Localization.GetLocalizedProperty("IDE", "ViewMenu_Messages", "ToolTipText");
            ViewMenu_Files.Text = Localization.GetLocalizedProperty("IDE", "ViewMenu_Files", "Text");
            ViewMenu_Files.ToolTipText = Localization.GetLocalizedProperty("IDE", "ViewMenu_Files", "ToolTipText");
            ViewMenu_Images.Text = Localization.GetLocalizedProperty("IDE", "ViewMenu_Images", "Text");
            ViewMenu_Images.ToolTipText = Localization.GetLocalizedProperty("IDE", "ViewMenu_Images", "ToolTipText");
            ViewMenu_Debug.Text = Localization.GetLocalizedProperty("IDE", "ViewMenu_Debug", "Text");
            ViewMenu_Debug.ToolTipText = Localization.GetLocalizedProperty("IDE", "ViewMenu_Debug", "ToolTipText");
            ViewMenu_ProgramExplorer.Text = Localization.GetLocalizedProperty("IDE", "ViewMenu_ProgramExplorer", "Text");
            ViewMenu_ProgramExplorer.ToolTipText = Localization.GetLocalizedProperty("IDE", "ViewMenu_ProgramExplorer", "ToolTipText");
            ViewMenu_ObjectBrowser.Text = Localization.GetLocalizedProperty("IDE", "ViewMenu_ObjectBrowser", "Text");
            ViewMenu_ObjectBrowser.ToolTipText = Localization.GetLocalizedProperty("IDE", "ViewMenu_ObjectBrowser", "ToolTipText");
            ViewMenu_Notes.Text = Localization.GetLocalizedProperty("IDE", "ViewMenu_Notes", "Text");
            ViewMenu_Notes.ToolTipText = Localization.GetLocalizedProperty("IDE", "ViewMenu_Notes", "ToolTipText");
            // Here the field name and the key differ. The field is mnuViewAdvanced, but the lookup
            // key is "ViewMenu_Advanced", so the translation table must use the key string, not
            // the field name.
            mnuViewAdvanced.Text = Localization.GetLocalizedProperty("IDE", "ViewMenu_Advanced", "Text");
            mnuViewAdvanced.ToolTipText = Localization.GetLocalizedProperty("IDE", "ViewMenu_Advanced", "ToolTipText");
            // The Window menu has a single item, "WindowMenu_CloseAll", set after the menu itself.
            WindowMenu.Text = Localization.GetLocalizedProperty("IDE", "WindowMenu", "Text");
            WindowMenu.ToolTipText = Localization.GetLocalizedProperty("IDE", "WindowMenu", "ToolTipText");
            WindowMenu_CloseAll.Text = Localization.GetLocalizedProperty("IDE", "WindowMenu_CloseAll", "Text");
            WindowMenu_CloseAll.ToolTipText = Localization.GetLocalizedProperty("IDE", "WindowMenu_CloseAll", "ToolTipText");
            HelpMenu.Text = Localization.GetLocalizedProperty("IDE", "HelpMenu", "Text");
            HelpMenu.ToolTipText = Localization.GetLocalizedProperty("IDE", "HelpMenu", "ToolTipText");
            // The first three Help items follow the "HelpMenu_" plus item pattern.
            HelpMenu_Tutorial.Text = Localization.GetLocalizedProperty("IDE", "HelpMenu_Tutorial", "Text");
            HelpMenu_Tutorial.ToolTipText = Localization.GetLocalizedProperty("IDE", "HelpMenu_Tutorial", "ToolTipText");
            HelpMenu_UserGuide.Text = Localization.GetLocalizedProperty("IDE", "HelpMenu_UserGuide", "Text");
            HelpMenu_UserGuide.ToolTipText = Localization.GetLocalizedProperty("IDE", "HelpMenu_UserGuide", "ToolTipText");
            HelpMenu_CHMHelp.Text = Localization.GetLocalizedProperty("IDE", "HelpMenu_CHMHelp", "Text");
            HelpMenu_CHMHelp.ToolTipText = Localization.GetLocalizedProperty("IDE", "HelpMenu_CHMHelp", "ToolTipText");
            // These three Help keys have no underscore after "HelpMenu". The key passed must match
            // the table entry character for character, so "HelpMenu_Website" would be a different
            // key.
            HelpMenuWebsite.Text = Localization.GetLocalizedProperty("IDE", "HelpMenuWebsite", "Text");
            HelpMenuWebsite.ToolTipText = Localization.GetLocalizedProperty("IDE", "HelpMenuWebsite", "ToolTipText");
            HelpMenuSupport.Text = Localization.GetLocalizedProperty("IDE", "HelpMenuSupport", "Text");
            HelpMenuSupport.ToolTipText = Localization.GetLocalizedProperty("IDE", "HelpMenuSupport", "ToolTipText");
            HelpMenuAbout.Text = Localization.GetLocalizedProperty("IDE", "HelpMenuAbout", "Text");
            HelpMenuAbout.ToolTipText = Localization.GetLocalizedProperty("IDE", "HelpMenuAbout", "ToolTipText");

            // These context-menu items get only Text. Their ToolTipText is not assigned here and
            // keeps whatever value it already had.
            ContextMenu_PlaySound.Text = Localization.GetLocalizedProperty("IDE", "ContextMenu_PlaySound", "Text");
            ContextMenu_CopySoundName.Text = Localization.GetLocalizedProperty("IDE", "ContextMenu_CopySoundName", "Text");

            // Same as above: only the caption is localized for these two context-menu entries.
            ContextMenu_OpenSource.Text = Localization.GetLocalizedProperty("IDE", "ContextMenu_OpenSource", "Text");
            ContextMenu_OpenImage.Text = Localization.GetLocalizedProperty("IDE", "ContextMenu_OpenImage", "Text");

            // The key is the field name "buttonItem3" as it stands. Both of its properties are
            // looked up under that name.
            buttonItem3.Text = Localization.GetLocalizedProperty("IDE", "buttonItem3", "Text");
            buttonItem3.ToolTipText = Localization.GetLocalizedProperty("IDE", "buttonItem3", "ToolTipText");

            // These four menu items are keyed by their full field names and receive Text only.
            saveToolStripMenuItem.Text = Localization.GetLocalizedProperty("IDE", "saveToolStripMenuItem", "Text");
            closeToolStripMenuItem.Text = Localization.GetLocalizedProperty("IDE", "closeToolStripMenuItem", "Text");
            closeAllOtherDocumentsToolStripMenuItem.Text = Localization.GetLocalizedProperty("IDE", "closeAllOtherDocumentsToolStripMenuItem", "Text");
            openContainingFolderToolStripMenuItem.Text = Localization.GetLocalizedProperty("IDE", "openContainingFolderToolStripMenuItem", "Text");

            //ToolWindows
            tbMessages.Text = Localization.GetLocalizedProperty("IDE", "tbMessages", "Text");
            // tbClearMessages gets its tooltip before its text. As above, the order does not
            // matter.
            tbClearMessages.ToolTipText = Localization.GetLocalizedProperty("IDE", "tbClearMessages", "ToolTipText");
            tbClearMessages.Text = Localization.GetLocalizedProperty("IDE", "tbClearMessages", "Text");
            // buttonItem1 is keyed by its field name and gets both ToolTipText and Text.
            buttonItem1.ToolTipText = Localization.GetLocalizedProperty("IDE", "buttonItem1", "ToolTipText");
            buttonItem1.Text = Localization.GetLocalizedProperty("IDE", "buttonItem1", "Text");

            // Tool windows take a third property, TabText, separate from Text. The caption on the
            // window and the label on its tab therefore come from different entries and can
            // differ.
            dctErrors.Text = Localization.GetLocalizedProperty("IDE", "dctErrors", "Text");
            dctErrors.ToolTipText = Localization.GetLocalizedProperty("IDE", "dctErrors", "ToolTipText");
            dctErrors.TabText = Localization.GetLocalizedProperty("IDE", "dctErrors", "TabText");
            // pnlErrors gets only Text, under its own key. It does not share dctErrors' entries.
            pnlErrors.Text = Localization.GetLocalizedProperty("IDE", "pnlErrors", "Text");

            // Toolwindow_Debug receives these same three lookups again further down in this
            // method, with identical arguments. Whichever assignment runs last sets the value that
            // stays on screen.
            Toolwindow_Debug.Text = Localization.GetLocalizedProperty("IDE", "Toolwindow_Debug", "Text");
            Toolwindow_Debug.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolwindow_Debug", "ToolTipText");
            Toolwindow_Debug.TabText = Localization.GetLocalizedProperty("IDE", "Toolwindow_Debug", "TabText");
            // PathSeparator is read from the localization table rather than fixed in code, so the
            // string used as the separator can vary with the language in use.
            View_Locals.PathSeparator = Localization.GetLocalizedProperty("IDE", "View_Locals", "PathSeparator");

            Toolwindow_Notes.Text = Localization.GetLocalizedProperty("IDE", "Toolwindow_Notes", "Text");
            Toolwindow_Notes.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolwindow_Notes", "ToolTipText");
            Toolwindow_Notes.TabText = Localization.GetLocalizedProperty("IDE", "Toolwindow_Notes", "TabText");

            // The References tool window gets its three window strings, and then the strings of
            // the view inside it.
            Toolwindow_References.Text = Localization.GetLocalizedProperty("IDE", "Toolwindow_References", "Text");
            Toolwindow_References.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolwindow_References", "ToolTipText");
            Toolwindow_References.TabText = Localization.GetLocalizedProperty("IDE", "Toolwindow_References", "TabText");
            // View_References gets its Text under its own key, apart from the window's entries.
            View_References.Text = Localization.GetLocalizedProperty("IDE", "View_References", "Text");
            // The three column headers are keyed "References_FileColumn", "References_LineColumn"
            // and "References_TextColumn" and are assigned Text only.
            References_FileColumn.Text = Localization.GetLocalizedProperty("IDE", "References_FileColumn", "Text");
            References_LineColumn.Text = Localization.GetLocalizedProperty("IDE", "References_LineColumn", "Text");
            References_TextColumn.Text = Localization.GetLocalizedProperty("IDE", "References_TextColumn", "Text");

            // Find in Files follows the same window-then-columns pattern as References.
            Toolwindow_FindInFiles.Text = Localization.GetLocalizedProperty("IDE", "Toolwindow_FindInFiles", "Text");
            Toolwindow_FindInFiles.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolwindow_FindInFiles", "ToolTipText");
            Toolwindow_FindInFiles.TabText = Localization.GetLocalizedProperty("IDE", "Toolwindow_FindInFiles", "TabText");
            // These column keys are separate from the References column keys. Identical headers in
            // both windows still need two entries each: "References_FileColumn" and
            // "FindInFiles_FileColumn" are looked up independently.
            FindInFiles_FileColumn.Text = Localization.GetLocalizedProperty("IDE", "FindInFiles_FileColumn", "Text");
            FindInFiles_LineColumn.Text = Localization.GetLocalizedProperty("IDE", "FindInFiles_LineColumn", "Text");
            FindInFiles_TextColumn.Text = Localization.GetLocalizedProperty("IDE", "FindInFiles_TextColumn", "Text");

            // The Files tool window gets Text, ToolTipText and TabText. Its refresh button follows
            // immediately after.
            Toolwindow_Files.Text = Localization.GetLocalizedProperty("IDE", "Toolwindow_Files", "Text");
            Toolwindow_Files.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolwindow_Files", "ToolTipText");
            Toolwindow_Files.TabText = Localization.GetLocalizedProperty("IDE", "Toolwindow_Files", "TabText");

            // The refresh button has its own key, distinct from "ProgramExplorer_RefreshButton"
            // further down.
            FileExplorer_RefreshButton.Text = Localization.GetLocalizedProperty("IDE", "FileExplorer_RefreshButton", "Text");
            FileExplorer_RefreshButton.ToolTipText = Localization.GetLocalizedProperty("IDE", "FileExplorer_RefreshButton", "ToolTipText");

            // Program Explorer gets the window's three strings. The explorer view's Text and the
            // refresh button each use their own key.
            Toolwindow_ProgramExplorer.Text = Localization.GetLocalizedProperty("IDE", "Toolwindow_ProgramExplorer", "Text");
            Toolwindow_ProgramExplorer.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolwindow_ProgramExplorer", "ToolTipText");
            Toolwindow_ProgramExplorer.TabText = Localization.GetLocalizedProperty("IDE", "Toolwindow_ProgramExplorer", "TabText");
            View_ProgramExplorer.Text = Localization.GetLocalizedProperty("IDE", "View_ProgramExplorer", "Text");

            // Tooltip before text again. The two properties read separate entries under
            // "ProgramExplorer_RefreshButton".
            ProgramExplorer_RefreshButton.ToolTipText = Localization.GetLocalizedProperty("IDE", "ProgramExplorer_RefreshButton", "ToolTipText");
            ProgramExplorer_RefreshButton.Text = Localization.GetLocalizedProperty("IDE", "ProgramExplorer_RefreshButton", "Text");

            // The key is the field name "dockableWindow1" as it stands, used for all three window
            // properties.
            dockableWindow1.Text = Localization.GetLocalizedProperty("IDE", "dockableWindow1", "Text");
            dockableWindow1.ToolTipText = Localization.GetLocalizedProperty("IDE", "dockableWindow1", "ToolTipText");
            dockableWindow1.TabText = Localization.GetLocalizedProperty("IDE", "dockableWindow1", "TabText");
            // The Messages_ buttons each get Text and ToolTipText. They are keyed apart from
            // tbClearMessages and buttonItem1 above.
            Messages_ClearButton.Text = Localization.GetLocalizedProperty("IDE", "Messages_ClearButton", "Text");
            Messages_ClearButton.ToolTipText = Localization.GetLocalizedProperty("IDE", "Messages_ClearButton", "ToolTipText");
            Messages_CopyButton.ToolTipText = Localization.GetLocalizedProperty("IDE", "Messages_CopyButton", "ToolTipText");
            Messages_CopyButton.Text = Localization.GetLocalizedProperty("IDE", "Messages_CopyButton", "Text");

            // The Errors tool window uses "Toolwindow_Errors", which is separate from the
            // "dctErrors" and "pnlErrors" keys used earlier.
            Toolwindow_Errors.Text = Localization.GetLocalizedProperty("IDE", "Toolwindow_Errors", "Text");
            Toolwindow_Errors.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolwindow_Errors", "ToolTipText");
            Toolwindow_Errors.TabText = Localization.GetLocalizedProperty("IDE", "Toolwindow_Errors", "TabText");

            // These three lookups are the same ones made for Toolwindow_Debug earlier, with the
            // same keys. This later assignment leaves the final values.
            Toolwindow_Debug.Text = Localization.GetLocalizedProperty("IDE", "Toolwindow_Debug", "Text");
            Toolwindow_Debug.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolwindow_Debug", "ToolTipText");
            Toolwindow_Debug.TabText = Localization.GetLocalizedProperty("IDE", "Toolwindow_Debug", "TabText");
            // treeListView1 reads its PathSeparator under its own key, separate from
            // "View_Locals". The two controls can therefore be given different separators by the
            // table.
            treeListView1.PathSeparator = Localization.GetLocalizedProperty("IDE", "treeListView1", "PathSeparator");

            // The two convert tool windows each take the standard three properties, under the keys
            // "Toolwindow_ConvertCSharp" and "Toolwindow_ConvertVB".
            Toolwindow_ConvertCSharp.Text = Localization.GetLocalizedProperty("IDE", "Toolwindow_ConvertCSharp", "Text");
            Toolwindow_ConvertCSharp.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolwindow_ConvertCSharp", "ToolTipText");
            Toolwindow_ConvertCSharp.TabText = Localization.GetLocalizedProperty("IDE", "Toolwindow_ConvertCSharp", "TabText");

            // Same pattern as the window above, with the VB key.
            Toolwindow_ConvertVB.Text = Localization.GetLocalizedProperty("IDE", "Toolwindow_ConvertVB", "Text");
            Toolwindow_ConvertVB.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolwindow_ConvertVB", "ToolTipText");
            Toolwindow_ConvertVB.TabText = Localization.GetLocalizedProperty("IDE", "Toolwindow_ConvertVB", "TabText");

            // The same three Notes lookups were already made earlier in this method with identical
            // arguments. These later assignments are the ones that remain.
            Toolwindow_Notes.Text = Localization.GetLocalizedProperty("IDE", "Toolwindow_Notes", "Text");
            Toolwindow_Notes.ToolTipText = Localization.GetLocalizedProperty("IDE", "Toolwindow_Notes", "ToolTipText");
            Toolwindow_Notes.TabText = Localization.GetLocalizedProperty("IDE", "Toolwindow_Notes", "TabText");

            // This is the last assignment in the method, and it sets Text only. An exception
            // thrown by any earlier statement would leave this caption unassigned.
            TabAlternate_Close.Text = Localization.GetLocalizedProperty("IDE", "TabAlternate_Close", "Text");
        }
        #endregion
    }
}
