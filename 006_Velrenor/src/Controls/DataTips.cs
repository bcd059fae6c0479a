using System;
using System.Collections.Generic;

namespace Velrenor.Controls
{
    /// <summary>
    /// A class used for determing how forms relate to one another in terms of
    /// parents and children so we know what should be closed when something gets the
    /// focus. Currently used for the debugger data tips.
    /// </summary>
    class DataTips
    {
        /// <summary>
        /// Every managed data tip form lives in this one shared list, so each access to it is taken
        /// under a lock on the list itself.
        /// </summary>
        private static List<DataTipForm> forms = new List<DataTipForm>();

        //yeah we could create a new list and remove items from it that don't need to
        //be closed, single pass vs multi-pass, but this shouldn't happen too often
        //anyway :)

        /// <summary>
        /// Add a form to be managed. Its child forms are closed when it is activated or closing.
        /// </summary>
        /// <param name="form">The data tip form to close stuff.</param>
        internal static void Add(DataTipForm form)
        {
            lock (forms)
            {
                forms.Add(form);
                // Closing and Activated are what drive child shutdown; a form added twice would be
                // listed twice and get each handler twice.
                form.Closing += form_Closing;
                form.Activated += form_Activated;
            }
        }

        /// <summary>
        /// Close all forms that are the child of the specified form.
        /// </summary>
        /// <param name="form">The form whose children need to be closed.</param>
        internal static void CloseChildForms(DataTipForm form)
        {
            if (form == null)
                return;

            // Children are gathered under the lock and closed only after it is released, because
            // closing a child raises its own Closing event, which locks the list again and removes
            // from it.
            List<DataTipForm> formsToClose = new List<DataTipForm>();

            lock (forms)
            {
                for (int i = 0; i < forms.Count; i++)
                {
                    // Only direct children match here; grandchildren are reached because each
                    // closing child runs this same method for its own children.
                    if (forms[i].ParentDataTipForm == form)
                        formsToClose.Add(forms[i]);
                }
            }

            for (int i = 0; i < formsToClose.Count; i++)
            {
                // A child already closing is skipped, so a close that is still running is not
                // re-entered.
                if (!formsToClose[i].IsClosing)
                    try
                    {
                        // A form whose window was never created is hidden instead of closed, and
                        // any exception from either call is swallowed so the remaining children
                        // still get handled.
                        if (formsToClose[i].Created)
                            formsToClose[i].Close();
                        else
                            formsToClose[i].Visible = false;
                    }
                    catch { }
            }
        }


        /// <summary>
        /// Close all child data tip forms when we activated.
        /// </summary>
        /// <param name="sender">The sending data tip form.</param>
        /// <param name="e">The event's parameters.</param>
        static void form_Activated(object sender, EventArgs e)
        {
            DataTipForm form = (DataTipForm)sender;
            CloseChildForms(form);
        }

        /// <summary>
        /// Clean up after the form when it closes. Also shut down all child forms.
        /// </summary>
        /// <param name="sender">The sending form.</param>
        /// <param name="e">The event's parameters.</param>
        static void form_Closing(object sender, EventArgs e)
        {
            DataTipForm form = (DataTipForm)sender;

            // The form leaves the list before its children are closed, so it is never found as a
            // child while its own children are being walked.
            lock (forms)
                forms.Remove(form);

            CloseChildForms(form);
        }
    }
}
