/*
 * Shows a date as three drop-down lists for month, day and year, and keeps each part as an integer
 * in view state, where 0 means unset. Date builds a DateTime from the three parts or splits one
 * into them. The lists are built in CreateChildControls, which OnInit forces early, and items are
 * added only on the first request. Setters write to view state every time, but move a list's
 * selection only once the children exist. A month change rebuilds the day list through UpdateDays
 * so it fits that month's length.
 */
namespace Elrora.Web.UI.WebControls
{
	using System;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.ComponentModel;
	
	public class DateDdl : Control
	{
		DropDownList _month = null;
		DropDownList _day = null;
		DropDownList _year = null;

		public DateDdl() {}

		[Bindable(true)]
		public DateTime Date
		{
			get
			{
				// An unset month or day makes the whole date unset. An unset year falls back to
				// the current year.
				if( Month == 0 || Day == 0 )
					return DateTime.MinValue;

			    return new DateTime( Year <= 0 ? DateTime.Now.Year : Year, Month, Day );
			}

			set
			{
				// DateTime.MinValue is the "no date" value, so it clears all three parts and not
				// just sets them to the 1st of year 1.
				if( value == DateTime.MinValue )
				{
					Month	= 0;
					Year	= 0;
					Day		= 0;
					return;
				}

				Month	= value.Month;
				Year	= value.Year;
				Day		= value.Day;
			}
		}


		
		[DefaultValue(0)]
		[Bindable(true)]
		public int Month
		{
			get
			{
				if( ViewState["Month"] == null )
					return 0;

				return (int)ViewState["Month"];
			}
			set
			{
				ViewState["Month"] = value;

				if( this.ChildControlsCreated )
				{
					// The month number doubles as the list index because item 0 is the "---"
					// placeholder. The day list is rebuilt for the new month.
					_month.SelectedIndex = value;
					UpdateDays();
				}
			}
		}
		
		[DefaultValue(0)]
		[Bindable(true)]
		public int Year
		{
			get
			{
				if( ViewState["Year"] == null )
					return 0;

				return (int)ViewState["Year"];
			}
			set
			{
				ViewState["Year"] = value;

				if( this.ChildControlsCreated )
				{
					// Item 0 is "---" and item 1 is 1900, so the index is year - 1899. For
					// example, 1975 gives index 76.
					if( value == 0 )
						_year.SelectedIndex = 0;
					else
						_year.SelectedIndex = value + 1 - 1900;
				}
			}
		}
		
		[DefaultValue(0)]
		[Bindable(true)]
		public int Day
		{
			get
			{
				if( ViewState["Day"] == null )
					return 0;

				return (int)ViewState["Day"];
			}
			set
			{
				ViewState["Day"] = value;

				// The day number equals the list index because item 0 is the "---" placeholder.
				if( this.ChildControlsCreated )
					_day.SelectedIndex = value;
			}
		}



		protected override void CreateChildControls()
		{
			if( this.ChildControlsCreated )
				return;

			_month					= new DropDownList();
			_month.SelectedIndexChanged += new System.EventHandler(this._month_SelectedIndexChanged);
			this.Controls.Add(_month);

			_day					= new DropDownList();
			_day.SelectedIndexChanged += new System.EventHandler(this._day_SelectedIndexChanged);
			this.Controls.Add(_day);

			_year					= new DropDownList();
			_year.SelectedIndexChanged += new System.EventHandler(this._year_SelectedIndexChanged);
			this.Controls.Add(_year);

			// On postback the lists restore their items from their own view state, so items are
			// only added here on the first request.
			if( !Page.IsPostBack )
			{
				_month.Items.Add("---");
				_month.Items.Add("Jan");
				_month.Items.Add("Feb");
				_month.Items.Add("Mar");
				_month.Items.Add("Apr");
				_month.Items.Add("May");
				_month.Items.Add("Jun");
				_month.Items.Add("Jul");
				_month.Items.Add("Aug");
				_month.Items.Add("Sep");
				_month.Items.Add("Oct");
				_month.Items.Add("Nov");
				_month.Items.Add("Dec");
				// Only the month list posts back on change. That postback lets the server rebuild
				// the day list for the new month.
				_month.AutoPostBack = true;

				UpdateDays();

				_year.Items.Add("---");
				for( int year = 1900 ; year < 2050 ; year++ )
				{
					ListItem li = new ListItem( year.ToString() );
					_year.Items.Add( li );

					if( Year == year )
						li.Selected = true;
				}
			}

			this.ChildControlsCreated = true;
		}

		protected override void OnInit(EventArgs e)
		{
			EnsureChildControls();
			base.OnInit (e);
		}

		protected override void RenderChildren(HtmlTextWriter writer)
		{
			EnsureChildControls();
			base.RenderChildren (writer);
		}

		private void _month_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Month = _month.SelectedIndex;
			UpdateDays();
		}

		private void UpdateDays()
		{
			_day.Items.Clear();
			_day.Items.Add( "---" );

			// With no month selected, the day list keeps only "---" and is disabled.
			if( Month == 0 )
			{
				_month.Items[0].Selected = true;
				this._day.Enabled = false;
				return;
			}
			else
				_month.Items[Month].Selected = true;

			this._day.Enabled = true;


			// The +1 makes the loop bound exclusive. When Day is 0, Date is MinValue, so year 1 is
			// used. For example, February then gives 28 days and items 1 to 28.
			int days = DateTime.DaysInMonth( Date.Year, Month ) + 1;
			ListItem li;
			for( int i = 1 ; i < days ; ++i )
			{
				li = new ListItem( i.ToString() );
				_day.Items.Add( li );

				if( Day == i )
					li.Selected = true;
			}
		}
	
		private void _day_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Day = _day.SelectedIndex;
		}
	
		private void _year_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// This reverses the mapping in the Year setter: index 76 gives 76 + 1899 = 1975.
			Year = _year.SelectedIndex + 1900 - 1;
		}
	}
}
