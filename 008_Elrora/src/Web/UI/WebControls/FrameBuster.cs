/*
 * While Bust is true, registers a script block in PreRender. If the page is loaded inside a frame,
 * the script moves the top window to the page itself. The fixed script key means the block is
 * emitted once per page, however many instances there are.
 */
namespace Elrora.Web.UI.WebControls
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Web.UI;
    using Elrora.Web.UI.Design.WebControls;

    [DefaultProperty("Text")]
	[ToolboxBitmap(typeof(DesignCommentDesigner), "FrameBuster.bmp")]
    [Designer(typeof(NonRenderingDesigner))]
    public class FrameBuster : Control
	{
		public FrameBuster()
		{
            // Set here so the getter, which unboxes the view-state entry directly, always finds a
            // value.
            Bust = true;
        }

        [Category("Behavior")]
        [Description("Indicates if the page should be busted.")]
        [DefaultValue(true)]
        public bool Bust
        {
            get
            {
                return (bool)ViewState["Bust"];
            }
            set
            {
                ViewState["Bust"] = value;
            }
        }

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

            // The script goes out on every request, postbacks included, since a postback may
            // arrive inside a frame.
            if (this.Bust)
            {
                this.Page.RegisterClientScriptBlock("FrameBuster", "<script language=\"JavaScript\">if( window.top != self ){  window.top.location.replace( self.location ); }</script>");
            }
		}
	}
}
