/*
 * Defines one control-to-target mapping, kept in view state as two string IDs, and a typed list of
 * such mappings built on CollectionBase. EventTarget reads this list to find which button Enter
 * should click in each control.
 */
namespace Elrora.Web.UI.WebControls
{
	using System.Web.UI;
	using System.ComponentModel;

	[ToolboxItem(false)]
	public class EventTargetEntry : Control
	{
		public EventTargetEntry()
		{
               
		}

        [NotifyParentProperty(true)]
		[TypeConverter(typeof(DataHandlerTypeConverter))]
		[Description("The control to set the event target on.")]
        public string Control
		{
			// Holds the ID of the input control, not a Control reference. It is null until set.
			get { return ViewState["Control"] as string; }
			set { ViewState["Control"] = value; }
		}

        [NotifyParentProperty(true)]
		[Description("The target button to receive the submit event.")]
		[TypeConverter(typeof(EventHandlerTypeConverter))]
        public string Target
		{
			// Holds the ID of the button to click, resolved later by EventTarget.
			get { return ViewState["Target"] as string; }
			set { ViewState["Target"] = value; }
		}
	}

	public class EventTargetEntryCollection : System.Collections.CollectionBase
	{
        public EventTargetEntry this[int index]
        {
            get 
            {
                return this.List[index] as EventTargetEntry;
            }
            // When the slot at that index holds null, the value is appended to the end rather than
            // put at that index.
            set
            {
                if (this.List[index] == null)
                {
                    this.Add(value);
                }
                else
                {
                    this.List[index] = value;
                }
            }
        }

		/// <summary>
		/// A linear scan with ordinal string equality, returning the first match or -1. A null
		/// argument matches an entry whose Control is null.
		/// </summary>
		public int IndexOf(string control)
		{
			for (int i = 0 ; i < this.Count ; i++)
			{
				if (this[i].Control == control)
					return i;
			}

			return -1;
		}

		public void Add(EventTargetEntry entry)
		{
			this.List.Add(entry);
		}

		/// <summary>
		/// A shortcut that builds an entry outside any designer and appends it without checking for
		/// an existing entry.
		/// </summary>
		public void Add(string control, string target)
		{
			EventTargetEntry entry = new EventTargetEntry();

			entry.Control	= control;
			entry.Target	= target;

			this.Add( entry );
		}
	}
}
