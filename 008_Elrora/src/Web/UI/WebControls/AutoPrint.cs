/*
 * A server control that renders no markup itself but, during pre-render, registers a client script
 * that prints the page as soon as the browser runs it. Whether the script is emitted is held in
 * view state, so the choice survives postbacks. At design time it shows only as a placeholder.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;
using Elrora.Web.UI.Design.WebControls;

namespace Elrora.Web.UI.WebControls
{
	/// <summary>
	/// Prints a page automatically.
	/// </summary>
	[
		ToolboxBitmap( typeof( DesignCommentDesigner ), "AutoPrint.bmp" ),
		DesignerAttribute( typeof( NonRenderingDesigner ) ),
		DesignerCategory("Component")
	]
	public class AutoPrint : Control
	{
		public AutoPrint()
		{
			// The getter unboxes the view state entry directly, so setting it here keeps the
			// getter from reading a missing entry.
			this.Print = true;
		}

		[
			Category("Behavior"),
			Description("Indicates if the page should be Printed."),
			DefaultValue(true)
		]
		public bool Print
		{
			get
			{
				return (bool)ViewState["Print"];
			}
			set
			{
				ViewState["Print"] = value;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			if (this.Print)
			{
				// The fixed key "AutoPrint" makes several instances on one page emit the script
				// once. When BrowserIs.IE4Up is true it prints through a hidden, afterwards
				// removed, WebBrowser object without a prompt, otherwise it calls self.print().
				// Script errors are silenced by swapping window.onerror for the duration.
				Page.RegisterClientScriptBlock("AutoPrint", 
					@"<script language=""JavaScript"">
function _autoPrint_Print()
{
    function stopError() {
		event.returnValue = true;
        return true;
    };
    var oldOnError = window.onerror;
    window.onerror = stopError;
    if( BrowserIs.IE4Up ) {
        var OLECMDID_PRINT = 6;
        var OLECMDEXECOPT_DONTPROMPTUSER = 2;
        var OLECMDEXECOPT_PROMPTUSER = 1;
        var WebBrowser = ""<OBJECT ID=WebBrowser1 WIDTH=0 HEIGHT=0 CLASSID='CLSID:8856F961-340A-11D0-A96B-00C04FD705A2'></OBJECT>"";
			document.body.insertAdjacentHTML( ""beforeEnd"", WebBrowser );
			WebBrowser1.onerror = stopError;
			WebBrowser1.ExecWB( OLECMDID_PRINT, OLECMDEXECOPT_DONTPROMPTUSER );
			WebBrowser1.outerHTML = """";
		} 
		else 
	{
		self.print();
	}
	window.onerror = oldOnError;
}
_autoPrint_Print();
</script>");
			}
		}
	}
}
