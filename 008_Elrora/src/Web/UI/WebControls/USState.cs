/*
 * A drop-down list that fills itself with the US states, the District of Columbia, US territories
 * and three Armed Forces codes. Each entry shows its name and carries its two-letter code as the
 * value. State reads and writes the selection by code, upper-casing what it is given before the
 * lookup. OnInit builds the items early enough that view state carries them across postbacks. The
 * State setter can only find a code once those items exist, so it must run after initialization.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using Elrora.Web.UI.Design.WebControls;


namespace Elrora.Web.UI.WebControls
{
	/// <summary>
	/// Adds only the fixed item list and the State accessor to the standard DropDownList behavior.
	/// </summary>
	[ToolboxBitmap(typeof(DesignCommentDesigner), "USState.bmp")]
	public class USState : DropDownList
	{
		public USState()
		{
		}


		[Description("The selected state as a 2 character code.")]
		public string State
		{
			get 
			{
				// Returns the code of the selected item. DropDownList treats the first item as
				// selected when none is marked, so a list with no choice returns the blank item's
				// empty value.
				return this.SelectedItem.Value; 
			}
			set
			{
				// Clearing the selection first means a null or unknown code leaves nothing marked,
				// and State then reads back as the blank item. Example: "tx" is upper-cased to
				// "TX" and selects Texas; "XX" matches nothing and leaves the list blank.
				this.SelectedIndex = -1;
				if ( value == null) return;
				// FindByValue compares values exactly, so the codes added in OnInit must stay
				// upper case for this lookup to find them.
				ListItem item = this.Items.FindByValue( value.ToUpper());
				this.SelectedIndex = -1;
				if ( item != null) item.Selected = true;
			}
		}


		protected override void OnInit( EventArgs e)
		{
			base.OnInit(e);

			// The list is rebuilt only when view state will not restore it: on the first request,
			// or on every request when view state is off. View state is tracked from here on, as
			// OnInit runs before tracking starts, so the items added are saved for the postback.
			// Clearing first keeps the items from being duplicated.
			if ( !this.Page.IsPostBack || !this.EnableViewState)
			{
				this.TrackViewState();
				this.Items.Clear();
				// This blank first item, with an empty value, is what the list shows and what
				// State returns when no state has been chosen. The 62 named entries that follow
				// are ordered by display name, not by code.
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "", ""));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Alabama", "AL"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Alaska", "AK"));
				// Territories are placed by name among the states, so the codes do not run in
				// alphabetical order; American Samoa's AS falls between AK and AZ.
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "American Samoa", "AS"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Arizona", "AZ"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Arkansas", "AR"));
				// These three entries are Armed Forces address codes rather than places: AA for
				// the Americas, AE for Europe and AP for the Pacific.
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Armed Forces - Americas", "AA"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Armed Forces - Europe", "AE"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Armed Forces - Pacific", "AP"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "California", "CA"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Colorado", "CO"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Connecticut", "CT"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Delaware", "DE"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "District of Columbia", "DC"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Fed. Sts of Micronesia", "FM"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Florida", "FL"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Georgia", "GA"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Guam", "GU"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Hawaii", "HI"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Idaho", "ID"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Illinois", "IL"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Indiana", "IN"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Iowa", "IA"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Kansas", "KS"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Kentucky", "KY"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Louisiana", "LA"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Maine", "ME"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Marshall Islands", "MH"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Maryland", "MD"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Massachusetts", "MA"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Michigan", "MI"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Minnesota", "MN"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Mississippi", "MS"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Missouri", "MO"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Montana", "MT"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Nebraska", "NE"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Nevada", "NV"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "New Hampshire", "NH"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "New Jersey", "NJ"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "New Mexico", "NM"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "New York", "NY"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "North Carolina", "NC"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "North Dakota", "ND"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Northern Mariana Islands", "MP"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Ohio", "OH"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Oklahoma", "OK"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Oregon", "OR"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Palau ", "PW"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Pennsylvania", "PA"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Puerto Rico", "PR"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Rhode Island", "RI"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "South Carolina", "SC"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "South Dakota", "SD"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Tennessee", "TN"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Texas", "TX"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Utah", "UT"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Vermont", "VT"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Virgin Islands", "VI"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Virginia", "VA"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Washington", "WA"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "West Virginia", "WV"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Wisconsin", "WI"));
				this.Items.Add( new System.Web.UI.WebControls.ListItem( "Wyoming", "WY"));
			}
		}
	}
}
