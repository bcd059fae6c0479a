/*
 * Holds text taken from the markup body, and writes it to the page only as an HTML comment when
 * Output is true. The text is treated as a format string, where {0} is the parent control and {1}
 * is the parent's ID.
 */
namespace Elrora.Web.UI.WebControls
{
	using System;
	using System.Web.UI;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Drawing.Design;
	using Elrora.Web.UI.Design.WebControls;
	
	[ ToolboxBitmap( typeof(DesignCommentDesigner), "DesignComment.bmp" ) ]
	[ Designer( typeof(DesignCommentDesigner) ) ]	
	[ DefaultProperty("Text") ]
	[ System.Web.UI.ToolboxData("<{0}:DesignComment ID='DesignComment1' runat='server'></{0}:DesignComment>") ]

	public class DesignComment : Control
	{
		string _text	= "";
		bool _output	= false;

		[ Bindable(false) ]
		[ PersistenceMode(PersistenceMode.InnerDefaultProperty) ]
		[ Category("Appearance") ]
		[ DefaultValue("")]
		[ Description("The text to display in the comment") ]
		public string Text
		{
			get { return _text; }
			// Stored trimmed. A null value throws here because Trim is called on it.
			set { _text = value.Trim(); }
		}

		[ Bindable(false) ]
		[ Category("Behavior") ]
		[ DefaultValue(false)]
		[ Description("True if the control should render HTML comments into the output stream.") ]
		public bool Output
		{
			get { return _output; }
			set { _output = value; }
		}



		/// <summary>
		/// Only literal children are kept, and each one overwrites the text from the one before.
		/// Any other parsed child is dropped and never added to Controls.
		/// </summary>
		protected override void AddParsedSubObject(object obj)
		{
			if( obj is System.Web.UI.LiteralControl )
			{
				Text = ((System.Web.UI.LiteralControl)obj).Text;
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
			if( Output )
				output.WriteLine( string.Format( "<!-- {0} -->", GetRenderText() ) );
		}

		public virtual string GetRenderText()
		{
			// Any brace in Text is read as a format placeholder. Parent must be set, or reading
			// Parent.ID throws.
			return string.Format( Text, Parent, Parent.ID );
		}

	}
}
