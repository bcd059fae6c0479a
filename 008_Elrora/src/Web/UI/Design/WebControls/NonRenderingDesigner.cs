/*
 * Design-time view for controls with no visible output: an empty standard placeholder box.
 */
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.Design;

namespace Elrora.Web.UI.Design.WebControls
{
	public class NonRenderingDesigner : ControlDesigner
	{
		public NonRenderingDesigner()
		{
		}

		public override string GetDesignTimeHtml()
		{
			return base.CreatePlaceHolderDesignTimeHtml("");
		}
	}
}
