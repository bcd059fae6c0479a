/*
 * Edits a dotted address as four three-character text boxes and keeps each part as a normalized
 * integer string. The parts are saved in view state as a Pair with the base state. On postback
 * they are read from four form fields named by the UniqueID and the suffixes 2, 3 and 4.
 * AddressChanged is raised when the joined address differs from before. A client script moves
 * focus between the boxes as the user types.
 */
namespace Elrora.Web.UI.WebControls
{
	using System;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.ComponentModel.Design;
    using Elrora.Web.UI.Design.WebControls;


	[ToolboxBitmap(typeof(NonRenderingDesigner), "IPAddress.bmp")]
	[DefaultProperty("Address")]
	[ValidationProperty("Address")]
	public class IPAddress : WebControl, IPostBackDataHandler
	{
		public IPAddress() {}


		[Category("Action")]
		[Description("Fired after the value of the address changes")]
		public event EventHandler AddressChanged;

		protected virtual void OnAddressChanged( EventArgs e )
		{
			if( AddressChanged != null )
				AddressChanged( this, e );
		}



		string _part1	= null;
		string _part2	= null;
		string _part3	= null;
		string _part4	= null;

		protected override object SaveViewState()
		{
			// First holds the base state, and Second holds the four parts in order, any of which
			// may be null.
			return new Pair( base.SaveViewState(), new string[] { _part1, _part2, _part3, _part4 } );
		}

		protected override void LoadViewState(object savedState)
		{
			// State that isn't a Pair is passed to the base unchanged.
			Pair pair = savedState as Pair;
			if( pair == null )
			{
				base.LoadViewState( savedState );
				return;
			}
			base.LoadViewState( pair.First );
			string[] parts = pair.Second as string[];
			// Parts are restored only from an array of exactly four. Otherwise they keep their
			// current values.
			if( parts != null && parts.Length == 4 )
			{
				_part1 = parts[0];
				_part2 = parts[1];
				_part3 = parts[2];
				_part4 = parts[3];
			}
		}

		[Description("The IP address")]
		[DefaultValue("")]
		public string Address
		{
			get
			{
				System.Text.StringBuilder address = new System.Text.StringBuilder( 16 );

				if( Part1 != null && Part1 != string.Empty )
					address.Append( Part1 );
				if( Part2 != null && Part2 != string.Empty )
					address.AppendFormat( ".{0}", Part2 );
				if( Part3 != null && Part3 != string.Empty )
					address.AppendFormat( ".{0}", Part3 );
				if( Part4 != null && Part4 != string.Empty )
					address.AppendFormat( ".{0}", Part4 );

				return address.ToString();
			}
			set
			{
				// All four parts are cleared first, so a part that doesn't parse stays null.
				// Pieces after the fourth are ignored. For example, "192.168.01.x" gives "192",
				// "168", "1" and null.
				string[] parts = value.Split( new char[] { '.' } );

				_part1 = _part2 = _part3 = _part4 = null;

				if( parts.Length > 0 )
					Part1 = parts[0];
				if( parts.Length > 1 )
					Part2 = parts[1];
				if( parts.Length > 2 )
					Part3 = parts[2];
				if( parts.Length > 3 )
					Part4 = parts[3];
			}
		}

		protected string Part1
		{
			get { return _part1; }
			set
			{
				try
				{
					// Normalizes through Convert.ToInt32, so "007" becomes "7" and a null string
					// becomes "0". There is no range check, so "999" is kept. Text that fails to
					// parse leaves the previous value in place.
					_part1 = Convert.ToInt32(value).ToString();
				}
				catch{}
			}
		}

		protected string Part2
		{
			get { return _part2; }
			set
			{
				try
				{
					_part2 = Convert.ToInt32(value).ToString();
				}
				catch{}
			}
		}

		protected string Part3
		{
			get { return _part3; }
			set
			{
				try
				{
					_part3 = Convert.ToInt32(value).ToString();
				}
				catch{}
			}
		}

		protected string Part4
		{
			get { return _part4; }
			set
			{
				try
				{
					_part4 = Convert.ToInt32(value).ToString();
				}
				catch{}
			}
		}



        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection values)
        {
			// The address is captured before reading post data. Returning true makes the page call
			// RaisePostDataChangedEvent.
			string address = Address;

			Part1 = values[postDataKey];
			Part2 = values[postDataKey + "2"];
			Part3 = values[postDataKey + "3"];
			Part4 = values[postDataKey + "4"];

			return address != Address;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
			OnAddressChanged( EventArgs.Empty );
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			// On key-up, the script ignores Tab. Typing '.' cuts the box at the dot and jumps to
			// the next box. A third character jumps forward, and an emptied box jumps back to the
			// previous one.
			this.Page.RegisterClientScriptBlock( "Elrora.Web.UI.WebControls.IPAddress", @"
<script language=""JavaScript"">
function xheoweb_ipAddress( evt, control, next, prev )
{
	if( ( evt.which && evt.which == 9 ) || evt.keyCode == 9 )
		return;

	if( control.value.indexOf( '.' ) > -1 )
	{
		control.value = control.value.substring( 0, control.value.indexOf( '.' ) );
		if( control.value.length > 0 && next != null )
			next.focus();
	}
	else
	{
		if( control.value.length == 3 && next != null )
			next.focus();
		else if( control.value.length == 0 && prev != null )
			prev.focus();
	}
} 
</script>" );

			// The field names differ from a single UniqueID key, so the control registers here to
			// have LoadPostData called on each postback.
			this.Page.RegisterRequiresPostBack(this);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// The id and name are removed from Attributes so each box can get its own id and name
			// below without duplicates.
			this.Attributes.Remove("id");
			this.Attributes.Remove("name");

			// The writer clears pending attributes after each begin tag, so the control's
			// attributes are added again for every box.
			this.Attributes.AddAttributes( writer );
			writer.AddAttribute("id", this.ClientID);
			writer.AddAttribute("name", this.UniqueID);
			writer.AddAttribute("maxlength", "3");
			writer.AddAttribute("size", "1");
			writer.AddAttribute("value", _part1 );
			writer.AddAttribute("onFocus", "select()" );
			// Each box passes itself, the next box and the previous box to the script. The first
			// box has no previous one and the last has no next one.
			writer.AddAttribute("onKeyUp", string.Format( "xheoweb_ipAddress( event, {0}, {0}2, null );", this.ClientID ) );
			writer.AddStyleAttribute( "width", "30px" );
			writer.RenderBeginTag("input");
			writer.RenderEndTag();
			writer.Write(".");

			this.Attributes.AddAttributes( writer );
			writer.AddAttribute("id", this.ClientID + "2");
			writer.AddAttribute("name", this.UniqueID + "2");
			writer.AddAttribute("maxlength", "3");
			writer.AddAttribute("size", "1");
			writer.AddAttribute("value", _part2 );
			writer.AddAttribute("onFocus", "select()" );
			writer.AddAttribute("onKeyUp", string.Format( "xheoweb_ipAddress( event, {0}2, {0}3, {0} );", this.ClientID ) );
			writer.AddStyleAttribute( "width", "30px" );
			writer.RenderBeginTag("input");
			writer.RenderEndTag();
			writer.Write(".");

			this.Attributes.AddAttributes( writer );
			writer.AddAttribute("id", this.ClientID + "3");
			writer.AddAttribute("name", this.UniqueID + "3");
			writer.AddAttribute("maxlength", "3");
			writer.AddAttribute("size", "1");
			writer.AddAttribute("value", _part3 );
			writer.AddAttribute("onFocus", "select()" );
			writer.AddAttribute("onKeyUp", string.Format( "xheoweb_ipAddress( event, {0}3, {0}4, {0}2 );", this.ClientID ) );
			writer.AddStyleAttribute( "width", "30px" );
			writer.RenderBeginTag("input");
			writer.RenderEndTag();
			writer.Write(".");

			this.Attributes.AddAttributes( writer );
			writer.AddAttribute("id", this.ClientID + "4");
			writer.AddAttribute("name", this.UniqueID + "4");
			writer.AddAttribute("maxlength", "3");
			writer.AddAttribute("size", "1");
			writer.AddAttribute("value", _part4 );
			writer.AddAttribute("onFocus", "select()" );
			writer.AddAttribute("onKeyUp", string.Format( "xheoweb_ipAddress( event, {0}4, null, {0}3 );", this.ClientID ) );
			writer.AddStyleAttribute( "width", "30px" );
			writer.RenderBeginTag("input");
			writer.RenderEndTag();
		}
	}
}
