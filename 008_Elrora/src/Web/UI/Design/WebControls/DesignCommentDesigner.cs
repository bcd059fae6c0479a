/*
 * Shows a DesignComment at design time as a full-width purple banner with its render text in
 * italics; the trailing non-breaking space keeps the banner visible when that text is empty.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.Design;
using Elrora.Web.UI.WebControls;

namespace Elrora.Web.UI.Design.WebControls
{
	public class DesignCommentDesigner : ControlDesigner
	{
		public DesignCommentDesigner()
		{
		}

		public override string GetDesignTimeHtml()
		{
			const string s =@"<div style=""width: 100%; color: white; background-color: purple; font: messagebox; padding: 3px;""><i>{0}</i>&nbsp;</div>";
			return string.Format(s, ((DesignComment) base.Component).GetRenderText() );
		}
	}
}
