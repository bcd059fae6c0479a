/*
 * Base class for a wizard page: it holds the page's title, subtitle, the keys of the next and
 * previous steps, a finish flag and a Group that collects this step's work for the wizard's shared
 * data. Setting the title, subtitle or a navigation key raises a matching change event. The wizard
 * drives the step through OnShowStep, which registers the step's group in the shared wizard data
 * under the step's key, OnCommitStep, which empties the group's stages before handlers refill
 * them, and OnResetStep.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Elrora.Windows.Forms.Wizard
{
	/// <summary>
	/// A single step in a wizard.
	/// </summary>
	public class WizardStep : UserControl
	{
		/// <summary>
		/// Marker key used as the default PreviousStep value.
		/// </summary>
		public const string AutoStep = "AUTO";

		private Wizard _wizard = null;
		private string _nextStep = null;
		private string _previousStep = WizardStep.AutoStep;
		private bool _isFinish = false;
		private string _title = null;
		private string _subTitle = null;
		private Group _group = null;

		public WizardStep()
		{
			InitializeComponent();
			// The group is named after the step; the Title setter passes later titles on to it.
			_group = new Group(Title);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_group != null)
					_group.Dispose();

				_group = null;
			}
			
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.Name = "WizardStep";
			this.Size = new System.Drawing.Size(546, 352);
		}

		[Category("Wizard")]
		[Description("The title of the current step.")]
		public string Title
		{
			get { return _title; }
			// Keeps the group's name in step with the title before raising TitleChanged.
			set { _title = value; if (_group != null) _group.Name = value; OnTitleChanged(EventArgs.Empty); }
		}

		[Category("Wizard")]
		[Description("The sub title of the current step.")]
		public string SubTitle
		{
			get { return _subTitle; }
			set { _subTitle = value; OnSubTitleChanged(EventArgs.Empty); }
		}

		[Browsable(false)]
		public Wizard Wizard
		{
			get { return _wizard; }
			set
			{
				string key = null;

				if (value == null)
					throw new ArgumentNullException("Wizard");

				// A step already in another wizard's Steps keeps its key when moved: it is removed
				// from the old wizard and added to the new one under the same key. A step that was
				// not registered is not added to the new wizard.
				if (_wizard != null && _wizard.Steps.Contains(this))
				{
					key = _wizard.Steps.KeyOf(this);
					_wizard.Steps.Remove(this);
				}

				_wizard = value;

				if (key != null)
					_wizard.Steps.Add(key, this);
			}
		}

		[Category("Wizard")]
		[Description("The key for the target of the next step.")]
		public string NextStep
		{
			get { return _nextStep; }
			set
			{
				_nextStep = value;
				OnNextStepChanged(new StepEventArgs(this));
			}
		}

		[Category("Wizard")]
		[Description("The key for the target of the previous step. If set to the special value 'AUTO' the Wizard will automatically assign a value to this property.")]
		public string PreviousStep
		{
			get { return _previousStep; }
			set
			{
				_previousStep = value;
				OnPreviousStepChanged(new StepEventArgs(this));
			}
		}

		[Category("Wizard")]
		[Description("IUndicates if this step is a \"Finish\" step. Proceeding from this step will close the wizard.")]
		public bool IsFinish
		{
			// At design time only the explicit flag counts; at run time a step whose NextStep is
			// null or empty is also treated as a finish step.
			get { return ((DesignMode) ? _isFinish : _isFinish || NextStep == null || NextStep == ""); }
			set { _isFinish = value; }
		}

		public Group Group
		{
			get { return _group; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public WizardData WizardData
		{
			get { return Wizard.WizardData; }
		}

		[Category("Wizard")]
		[Description("Fired when the target for the next step is changed.")]
		public event EventHandler NextStepChanged;

		protected virtual void OnNextStepChanged(EventArgs e)
		{
			if (NextStepChanged != null)
				NextStepChanged(this, e);
		}

		[Category("Wizard")]
		[Description("Fired when the target for the previous step is changed.")]
		public event EventHandler PreviousStepChanged;

		protected virtual void OnPreviousStepChanged(EventArgs e)
		{
			if (PreviousStepChanged != null)
				PreviousStepChanged(this, e);
		}

		[Category("Wizard")]
		[Description("Fired when the step is shown in the wizard.")]
		public event EventHandler ShowStep;

		protected internal virtual void OnShowStep(EventArgs e)
		{
			Wizard.WizardStyle = WizardStyle.Standard;

			// The Contains check keeps the group from being added twice when the step is shown
			// again; the group is keyed by the step's key in Wizard.Steps, so the step must
			// already be in that collection.
			if (!Wizard.WizardData.Groups.Contains(Group))
				Wizard.WizardData.Groups.Add(Wizard.Steps.KeyOf(this), Group);

			if (ShowStep != null)
				ShowStep(this, e);
		}

		[Category("Wizard")]
		[Description("Fired when the step should reset it's data and state.")]
		public event EventHandler ResetStep;

		protected internal virtual void OnResetStep(EventArgs e)
		{
			if (ResetStep != null)
				ResetStep(this, e);
		}

		[Category("Wizard")]
		[Description("Fired when the step is shown in the wizard.")]
		public event CancelEventHandler CommitStep;

		protected internal virtual void OnCommitStep(CancelEventArgs e)
		{
			// Stages are cleared before CommitStep fires, so handlers rebuild the step's stages on
			// every commit rather than adding to earlier ones.
			Group.Stages.Clear();

			if (CommitStep != null)
				CommitStep(this, e);
		}

		[Category("Wizard")]
		[Description("Fired when the title changes.")]
		public event EventHandler TitleChanged;

		protected virtual void OnTitleChanged(EventArgs e)
		{
			if (TitleChanged != null)
				TitleChanged(this, e);
		}

		[Category("Wizard")]
		[Description("Fired when the sub title changes.")]
		public event EventHandler SubTitleChanged;

		protected virtual void OnSubTitleChanged(EventArgs e)
		{
			if (SubTitleChanged != null)
				SubTitleChanged(this, e);
		}
	}
}
