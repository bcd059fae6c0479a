/*
 * Makes the Enter key in an input control click a chosen button, by adding onkeypress script to
 * that control before it renders. Targets maps control IDs to button IDs, and any control without
 * an entry uses DefaultTarget. In OnInit, a non-empty DefaultTarget hooks PreRender on every
 * post-back data HTML or Web control in the page tree. Otherwise, only the controls named in
 * Targets are hooked. The two StringConverter subclasses give designers drop-down lists of
 * suitable control IDs.
 */
namespace Elrora.Web.UI.WebControls
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Web.UI;
	using System.Web.UI.WebControls;
    using Elrora.Web.UI.Design.WebControls;

    [PersistChildren(false), ParseChildren(true, "Targets") ]
    [ProvideProperty("EventTarget", typeof(Control))]
    [ToolboxBitmap(typeof(NonRenderingDesigner), "EventTarget.bmp")]
    [Designer(typeof(NonRenderingDesigner))]
    [DefaultProperty("Targets")]
    public class EventTarget : Control, IExtenderProvider
    {
        public EventTarget()
        {
        }

        /// <summary>
        /// Filled from the inner markup, because ParseChildren(true, "Targets") maps child elements
        /// to this property.
        /// </summary>
        EventTargetEntryCollection _targets = new EventTargetEntryCollection();

        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public EventTargetEntryCollection Targets
        {
            get
            {
                return this._targets;
            }
        }

        [ Category("Behavior") ]
        [ Description( "The default target for controls that do not have an explicit target set.") ]
        [TypeConverter(typeof(EventHandlerTypeConverter))]
        public string DefaultTarget
        {
            get
            {
                return ViewState["DefaultTarget"] as string;
            }
            set
            {
                ViewState["DefaultTarget"] = value;
            }
        }

        public bool CanExtend(object control)
        {
            // A control qualifies only if it accepts post data and is also an HTML or Web control,
            // the same test AttachToControls uses.
            if (control is IPostBackDataHandler)
            {
                if (control is System.Web.UI.HtmlControls.HtmlControl ||
                    control is System.Web.UI.WebControls.WebControl)
                {
                    return true;
                }
            }

            return false;
            
        }

        [Description("The control that should be the EventTarget when the enter key is used on the control."),
            DefaultValue((string)null)]
        public Control GetEventTarget(Control control)
        {
            // Entries are matched by the control's ID. With duplicates, the first entry wins.
            int index = this.Targets.IndexOf(control.ID);
            if (index == -1)
            {
                // No entry for this control, so the default target ID is resolved starting from
                // the control itself.
                return WebUtility.FindControlRecursiveInverse(control, this.DefaultTarget);
            }
            else
            {
                return WebUtility.FindControlRecursiveInverse(control, this.Targets[index].Target);
            }
        }

        public void SetEventTarget(Control control, IPostBackEventHandler target)
        {
            EventTargetEntry newTarget = null;
            System.ComponentModel.Design.IDesignerHost designerHost = null;

            // At design time the entry is created through the designer host, so it becomes a sited
            // component that gets its designer's defaults. Outside a designer it is a plain
            // instance.
            if (Site != null)
            {
                designerHost = Site.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as System.ComponentModel.Design.IDesignerHost;
            }

            if (designerHost != null)
            {
                newTarget = designerHost.CreateComponent(typeof(EventTargetEntry)) as EventTargetEntry;

                System.ComponentModel.Design.IDesigner designer = designerHost.GetDesigner(newTarget);
                ((System.ComponentModel.Design.ComponentDesigner)designer).OnSetComponentDefaults();
            }

            if (newTarget == null)
            {
                newTarget = new EventTargetEntry();
            }


            newTarget.Control = control.ID;
            // The target must be a Control so its ID can be read.
            newTarget.Target = ((Control)target).ID;

            // The entry is appended even if this control already has one, and lookups use the
            // earlier entry.
            this.Targets.Add(newTarget);
        }

        private void Control_PreRender(object sender, EventArgs e)
        {
            System.Web.UI.AttributeCollection attrs = null;

            Control control = sender as Control;
            Control button = GetEventTarget(control);

            if (control is System.Web.UI.HtmlControls.HtmlControl)
            {
                attrs = ((System.Web.UI.HtmlControls.HtmlControl)control).Attributes;
            }
            else if (control is System.Web.UI.WebControls.WebControl)
            {
                attrs = ((System.Web.UI.WebControls.WebControl)control).Attributes;
            }
            else
            {
                return;
            }

            // This is skipped when the existing handler already tests for key 13, so a PreRender
            // that runs again doesn't append the script twice. Any existing handler runs first,
            // because its text is kept as the prefix.
            if (attrs["onkeypress"] == null || attrs["onkeypress"].IndexOf("== 13") == -1)
            {
                // Netscape reports the key in event.which, and other browsers use event.keyCode
                // and cancel through event.returnValue. The doubled braces come out as literal
                // braces in the script.
                if (this.Page.Request.Browser.Browser == "Netscape")
                {
                    attrs["onkeypress"] = string.Format("{0};if( event.which == 13 ){{ {1}.click();return false; }}", attrs["onkeypress"], button.ClientID);
                }
                else
                {
                    attrs["onkeypress"] = string.Format("{0};if( event.keyCode == 13 ){{ {1}.click();event.returnValue = false; }}", attrs["onkeypress"], button.ClientID);
                }
            }
        }


        protected override void OnInit(EventArgs e)
        {
            base.OnInit (e);

            // A non-empty default target means every qualifying control needs the handler, not
            // just those in Targets.
            if (DefaultTarget != null && DefaultTarget.Length > 0)
            {
                AttachToControls(this.Page.Controls);
            }
            else
            {
                Control ctrl;

                foreach (EventTargetEntry entry in this.Targets)
                {
                    // Entries whose control ID isn't found are skipped quietly.
                    ctrl = WebUtility.FindControlRecursive(this.Page, entry.Control);
                    if (ctrl != null)
                    {
                        ctrl.PreRender += new EventHandler(this.Control_PreRender);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the control tree depth first and hooks each qualifying control at every level.
        /// </summary>
        private void AttachToControls(ControlCollection controls)
        {
            foreach (Control ctrl in controls)
            {
                if (ctrl is IPostBackDataHandler)
                {
                    if (ctrl is System.Web.UI.HtmlControls.HtmlControl ||
                        ctrl is System.Web.UI.WebControls.WebControl)
                    {
                        ctrl.PreRender += new EventHandler(this.Control_PreRender);
                    }
                }

                if (ctrl.HasControls())
                {
                    AttachToControls(ctrl.Controls);
                }
            }
        }

        /// <summary>
        /// Renders nothing, so the control only has an effect through the handlers it attaches.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
        }
    }

    /// <summary>
    /// Lists the IDs of post-back data HTML and Web controls in the design container, for picking
    /// the control an entry applies to. Because the list isn't exclusive, other text may still be
    /// typed.
    /// </summary>
    public class DataHandlerTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context == null)
            {
                return null;
            }

            System.Collections.ArrayList list = new System.Collections.ArrayList();

            // The empty string lets the designer clear the value. Sorting puts it first.
            list.Add("");

            foreach (object currComp in context.Container.Components)
            {
                if (currComp is IPostBackDataHandler)
                {
                    if (currComp is System.Web.UI.HtmlControls.HtmlControl ||
                        currComp is System.Web.UI.WebControls.WebControl)
                    {
                        list.Add(((Control)currComp).ID);
                    }
                }
            }

            list.Sort();
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(list);

        }
    }

    /// <summary>
    /// Same as DataHandlerTypeConverter, but lists controls that handle post-back events, such as
    /// buttons, for picking a target.
    /// </summary>
    public class EventHandlerTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context == null)
            {
                return null;
            }

            System.Collections.ArrayList list = new System.Collections.ArrayList();

            list.Add("");

            foreach (object currComp in context.Container.Components)
            {
                if (currComp is IPostBackEventHandler)
                {
                    if (currComp is System.Web.UI.HtmlControls.HtmlControl ||
                        currComp is System.Web.UI.WebControls.WebControl)
                    {
                        list.Add(((Control)currComp).ID);
                    }
                }
            }

            list.Sort();
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(list);

        }
    }
}
