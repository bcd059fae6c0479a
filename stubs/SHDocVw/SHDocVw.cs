// Stand-in for the Windows-only COM interop assembly SHDocVw: empty event-argument classes that
// Elrora's unused DWebBrowserEvents2 delegates name as parameter types. Nothing creates them.
namespace SHDocVw
{
	/// <summary>
	/// These classes are empty here, while the interop assembly's event classes carry the event's
	/// arguments as public fields, such as pDisp and URL for a finished document.
	/// </summary>
	public class DWebBrowserEvents2_CommandStateChangeEvent { }
	public class DWebBrowserEvents2_DocumentCompleteEvent { }
	public class DWebBrowserEvents2_FileDownloadEvent { }
	public class DWebBrowserEvents2_NavigateComplete2Event { }
	public class DWebBrowserEvents2_NavigateErrorEvent { }
	public class DWebBrowserEvents2_NewWindow2Event { }
	public class DWebBrowserEvents2_OnFullScreenEvent { }
	public class DWebBrowserEvents2_OnMenuBarEvent { }
	public class DWebBrowserEvents2_OnStatusBarEvent { }
	public class DWebBrowserEvents2_OnTheaterModeEvent { }
	public class DWebBrowserEvents2_OnToolBarEvent { }
	public class DWebBrowserEvents2_OnVisibleEvent { }
	public class DWebBrowserEvents2_PrintTemplateInstantiationEvent { }
	public class DWebBrowserEvents2_PrintTemplateTeardownEvent { }
	public class DWebBrowserEvents2_PrivacyImpactedStateChangeEvent { }
	public class DWebBrowserEvents2_ProgressChangeEvent { }
	public class DWebBrowserEvents2_PropertyChangeEvent { }
	public class DWebBrowserEvents2_SetSecureLockIconEvent { }
	public class DWebBrowserEvents2_StatusTextChangeEvent { }
	public class DWebBrowserEvents2_TitleChangeEvent { }
	public class DWebBrowserEvents2_UpdatePageStatusEvent { }
	public class DWebBrowserEvents2_WindowClosingEvent { }
	public class DWebBrowserEvents2_WindowSetHeightEvent { }
	public class DWebBrowserEvents2_WindowSetLeftEvent { }
	public class DWebBrowserEvents2_WindowSetResizableEvent { }
	public class DWebBrowserEvents2_WindowSetTopEvent { }
	public class DWebBrowserEvents2_WindowSetWidthEvent { }
}
