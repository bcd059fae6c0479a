using System.Collections;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using Behaviors = System.Windows.Forms.Design.Behavior;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// Designer for <see cref="AdvancedListView"/> control.
	/// </summary>
	public class AdvancedListViewDesigner : ControlDesigner
	{
		/// <summary>
		/// Gets a collection of components associated with the component managed by the designer.
		/// </summary>
		/// <returns>A collection of components that are related to the component managed by the designer, or null if there are no associated components.</returns>
		public override ICollection AssociatedComponents
		{
			get
			{
				// Returns null when the designed control is not an AdvancedListView, meaning no
				// associated components.
				AdvancedListView c = Control as AdvancedListView;
				if (c == null) return null;
				// Columns are reported as associated components so the designer copies or deletes
				// them along with the control.
				return c.Columns;
			}
		}
	}
}
