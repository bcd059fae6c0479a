namespace Elrora.Windows.Forms {
	using System;
	using System.ComponentModel.Design;
	using System.Resources;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography;
	using System.Web;
	using System.Web.UI;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using mshtml;

	using SHDocVw;

	using IDataObject = System.Windows.Forms.IDataObject;

	#region DWebBrowserEvents2

	/// <summary>
	/// Managed delegates matching the SHDocVw browser event signatures, so the hosted browser's
	/// events can be re-raised with sender and event data.
	/// </summary>
	public delegate void DWebBrowserEvents2_CommandStateChangeEventHandler(
		object sender, DWebBrowserEvents2_CommandStateChangeEvent e);

	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(
		object sender, DWebBrowserEvents2_DocumentCompleteEvent e);

	public delegate void DWebBrowserEvents2_FileDownloadEventHandler(
		object sender, DWebBrowserEvents2_FileDownloadEvent e);

	public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(
		object sender, DWebBrowserEvents2_NavigateComplete2Event e);

	public delegate void DWebBrowserEvents2_NavigateErrorEventHandler(
		object sender, DWebBrowserEvents2_NavigateErrorEvent e);

	public delegate void DWebBrowserEvents2_NewWindow2EventHandler(
		object sender, DWebBrowserEvents2_NewWindow2Event e);

	public delegate void DWebBrowserEvents2_OnFullScreenEventHandler(
		object sender, DWebBrowserEvents2_OnFullScreenEvent e);

	public delegate void DWebBrowserEvents2_OnMenuBarEventHandler(
		object sender, DWebBrowserEvents2_OnMenuBarEvent e);

	public delegate void DWebBrowserEvents2_OnStatusBarEventHandler(
		object sender, DWebBrowserEvents2_OnStatusBarEvent e);

	public delegate void DWebBrowserEvents2_OnTheaterModeEventHandler(
		object sender, DWebBrowserEvents2_OnTheaterModeEvent e);

	public delegate void DWebBrowserEvents2_OnToolBarEventHandler(
		object sender, DWebBrowserEvents2_OnToolBarEvent e);

	public delegate void DWebBrowserEvents2_OnVisibleEventHandler(
		object sender, DWebBrowserEvents2_OnVisibleEvent e);

	public delegate void DWebBrowserEvents2_PrintTemplateInstantiationEventHandler(
		object sender, DWebBrowserEvents2_PrintTemplateInstantiationEvent e);

	public delegate void DWebBrowserEvents2_PrintTemplateTeardownEventHandler(
		object sender, DWebBrowserEvents2_PrintTemplateTeardownEvent e);

	public delegate void DWebBrowserEvents2_PrivacyImpactedStateChangeEventHandler(
		object sender, DWebBrowserEvents2_PrivacyImpactedStateChangeEvent e);

	public delegate void DWebBrowserEvents2_ProgressChangeEventHandler(
		object sender, DWebBrowserEvents2_ProgressChangeEvent e);

	public delegate void DWebBrowserEvents2_PropertyChangeEventHandler(
		object sender, DWebBrowserEvents2_PropertyChangeEvent e);

	public delegate void DWebBrowserEvents2_SetSecureLockIconEventHandler(
		object sender, DWebBrowserEvents2_SetSecureLockIconEvent e);

	public delegate void DWebBrowserEvents2_StatusTextChangeEventHandler(
		object sender, DWebBrowserEvents2_StatusTextChangeEvent e);

	public delegate void DWebBrowserEvents2_TitleChangeEventHandler(
		object sender, DWebBrowserEvents2_TitleChangeEvent e);

	public delegate void DWebBrowserEvents2_UpdatePageStatusEventHandler(
		object sender, DWebBrowserEvents2_UpdatePageStatusEvent e);

	public delegate void DWebBrowserEvents2_WindowClosingEventHandler(
		object sender, DWebBrowserEvents2_WindowClosingEvent e);

	public delegate void DWebBrowserEvents2_WindowSetHeightEventHandler(
		object sender, DWebBrowserEvents2_WindowSetHeightEvent e);

	public delegate void DWebBrowserEvents2_WindowSetLeftEventHandler(
		object sender, DWebBrowserEvents2_WindowSetLeftEvent e);

	public delegate void DWebBrowserEvents2_WindowSetResizableEventHandler(
		object sender, DWebBrowserEvents2_WindowSetResizableEvent e);

	public delegate void DWebBrowserEvents2_WindowSetTopEventHandler(
		object sender, DWebBrowserEvents2_WindowSetTopEvent e);

	public delegate void DWebBrowserEvents2_WindowSetWidthEventHandler(
		object sender, DWebBrowserEvents2_WindowSetWidthEvent e);

	#endregion

	#region BreadCrumbBar

	/// <summary>
	/// Progress makes a breadcrumb item draw as a progress-style item instead of a plain one.
	/// </summary>
	public enum ItemDisplayStyle { Default, Progress };

	#endregion

	#region ThemeFinder

	public interface IThemedControl {
		/// <summary>
		/// A generation number compared against the current theme to tell whether the control still
		/// has to re-apply theming.
		/// </summary>
		int ThemeGeneration { get; set; }
	}

	#endregion

	#region Host32

	// These event types belong to the AdvancedListView family, which is not built (the control
	// itself is missing).
#if ADVANCED_LIST_VIEW
	public delegate void EditEventHandler(object sender, EditEventArgs e);

	public delegate void SelectionChangingEventHandler(
		object sender, SelectionChangingEventArgs e);

	public delegate void SelectionChangedEventHandler(
		object sender, SelectionChangedEventArgs e);
#endif

	#endregion

	#region GridLines

	public enum GridLines { None, Both, Horizontal, Vertical };

	#endregion

	#region ExplorerTreeView

	/// <summary>
	/// COM interface implemented by the HTML editor; the GUID and method order must match the
	/// native vtable, so members must not be reordered, added or removed.
	/// </summary>
	[ComImport, ComVisible(true), Guid("3050f663-98b5-11cf-bb82-00aa00bdce0b"), 
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IHTMLEditServices {
		/// <summary>
		/// PreserveSig keeps the raw HRESULT as the return value instead of turning a failure into
		/// an exception; callers must check it themselves.
		/// </summary>
		[PreserveSig()]
		[return:MarshalAs(UnmanagedType.I4)]
		int AddDesigner(
			[In, MarshalAs(UnmanagedType.Interface)] IHTMLEditDesigner pIDesigner);


		[PreserveSig()]
		[return:MarshalAs(UnmanagedType.I4)]
		int RemoveDesigner(
			[In, MarshalAs(UnmanagedType.Interface)] IHTMLEditDesigner pIDesigner);


		/// <summary>
		/// The selection services come back as a raw pointer rather than a typed interface, so the
		/// caller must wrap it and release the reference it receives.
		/// </summary>
		[PreserveSig()]
		[return:MarshalAs(UnmanagedType.I4)]
		int GetSelectionServices(
			[In, MarshalAs(UnmanagedType.Interface)] IMarkupContainer pIContainer, 
			out IntPtr ppSelSvc);


		[PreserveSig()]
		[return:MarshalAs(UnmanagedType.I4)]
		int MoveToSelectionAnchor(
			[In, MarshalAs(UnmanagedType.Interface)] IMarkupPointer pIStartAnchor);


		[PreserveSig()]
		[return:MarshalAs(UnmanagedType.I4)]
		int MoveToSelectionEnd(
			[In, MarshalAs(UnmanagedType.Interface)] IMarkupPointer pIEndAnchor);


		/// <summary>
		/// eType is marshaled as a 4-byte unsigned value to match the native enum width.
		/// </summary>
		[PreserveSig()]
		[return:MarshalAs(UnmanagedType.I4)]
		int SelectRange(
			[In, MarshalAs(UnmanagedType.Interface)] IMarkupPointer pStart, 
			[In, MarshalAs(UnmanagedType.Interface)] IMarkupPointer pEnd, 
			[In, MarshalAs(UnmanagedType.U4)] 
			SELECTION_TYPE eType);
	} // End of IHTMLEditServices

	public enum SELECTION_TYPE {
	// Null selection
		SELECTION_TYPE_None = 0,

	// Simple caret in markup
		SELECTION_TYPE_Caret = 1,

	// Text range
		SELECTION_TYPE_Text = 2,

	// Control object selection
		SELECTION_TYPE_Control = 3,

		/// <summary>
		/// Forces the enum's storage to the full 32-bit range so its size matches the native
		/// definition; it is not a real selection kind.
		/// </summary>
		SELECTION_TYPE_Max = int.MaxValue
	} // End of SELECTION_TYPE

	#endregion

	#region FileDialog

	/// <summary>
	/// Answers to a per-file prompt; the ToAll values let one answer cover the remaining files, and
	/// Nothing means no prompt was shown.
	/// </summary>
	public enum FilePromptResult { Yes, YesToAll, No, NoToAll, Cancel, Nothing }

	#endregion

	#region OleDialog

	/// <summary>
	/// Values are shell special-folder identifiers passed to the native folder browser, not
	/// sequential indexes; changing a number changes which folder opens.
	/// </summary>
	public enum FolderBrowserFolder {
		Desktop = 0,
		Favorites = 6,
		MyComputer = 17,
		MyDocuments = 5,
		MyPictures = 39,
		NetAndDialupConnections = 49,
		/// <summary>
		/// The member name is public API, so renaming it breaks existing callers.
		/// </summary>
		NetoworkNeighborhood = 18,
		Printers = 4,
		Recent = 8,
		SendTo = 9,
		StartMenu = 11,
		Templates = 21
	} // End of FolderBrowserFolder

	#endregion

	#region ExplorerTreeView

	/// <summary>
	/// Where a tree node is placed: by the normal sort order, or pinned above or below the sorted
	/// nodes.
	/// </summary>
	public enum SortPosition { SortOrder, Top, Bottom }

	#endregion

} // End of Elrora.Windows.Forms
