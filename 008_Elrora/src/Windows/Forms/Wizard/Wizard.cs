/*
 * A Windows Forms dialog that holds a dictionary of step controls and shows one at a time in a
 * content panel, under a header with title text, above Help, Back, Next and Cancel buttons. Every
 * move, whether by MoveNext, MoveBack, MoveFirst or MoveIncomplete, resolves a step key through
 * MoveTo and then SetActiveStep. SetActiveStep swaps the control, copies the step's titles,
 * rewires the step's next and previous change events and refreshes the buttons through
 * UpdateUIForStep. OnLoad resets every step and then shows FirstStep, so FirstStep must name a
 * step in Steps before the form loads. OnClosing applies CloseAction: it may veto the close, ask
 * the user, raise the cancel events or move to IncompleteStep instead of closing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Elrora.Windows.Forms.Wizard
{
	/// <summary>
	/// Base form for a step by step wizard.
	/// </summary>
	public class Wizard : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button _help;
		private System.Windows.Forms.Button _next;
		private System.Windows.Forms.Button _back;
		private System.Windows.Forms.Button _cancel;
		private System.Windows.Forms.Panel _navPanel;
		private System.Windows.Forms.Panel _stepPanel;
		private Elrora.Windows.Forms.Wizard.Line _bottomBevel;
		private System.Windows.Forms.Label _shadowText;
		protected System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.PictureBox _splash;
		private System.Windows.Forms.PictureBox _logo;
		private System.Windows.Forms.Label _title;
		private System.Windows.Forms.Label _subTitle;
		private System.Windows.Forms.Panel _titleSpacer;
		private System.Windows.Forms.Panel _headerPanel;
		private Elrora.Windows.Forms.Wizard.Line _topBevel;
		private System.Windows.Forms.Panel _titlePanel;
		private System.Windows.Forms.Panel _stepContent;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Fired before the active step is changed.
		/// </summary>
		[Category("Wizard"), Description("Fired before the active step is changed.")]
		public event CancelStepEventHandler StepChanging;
		/// <summary>
		/// Called by SetActiveStep before anything is swapped; the arguments carry the step being
		/// left, and setting Cancel keeps that step showing.
		/// </summary>
		protected virtual void OnStepChanging(CancelStepEventArgs e)
		{
			if (StepChanging != null)
				StepChanging(this, e);
		}

		/// <summary>
		/// Fired after the active step has changed.
		/// </summary>
		[Category("Wizard"), Description("Fired after the active step has changed.")]
		public event StepEventHandler StepChanged;
		protected virtual void OnStepChanged(StepEventArgs e)
		{
			if (StepChanged != null)
				StepChanged(this, e);
		}

		/// <summary>
		/// Fired when the wizard is attempting to cancel,
		/// but before it is canceled.
		/// </summary>
		[Category("Wizard"), Description("Fired when the wizard is attempting to cancel, but before it is canceled.")]
		public event System.ComponentModel.CancelEventHandler Canceling;
		protected virtual void OnCanceling(System.ComponentModel.CancelEventArgs e)
		{
			if (Canceling != null)
				Canceling(this, e);
		}

		/// <summary>
		/// Fired when the wizard is canceled.
		/// </summary>
		[Category("Wizard"), Description("Fired when the wizard is canceled.")]
		public event System.EventHandler Canceled;
		protected virtual void OnCanceled(System.EventArgs e)
		{
			if (Canceled != null)
				Canceled(this, e);
		}

		/// <summary>
		/// Fired after the wizard has moved to the next step.
		/// </summary>
		[Category("Wizard"), Description("Fired after the wizard has moved to the next step.")]
		public event System.EventHandler Next;
		protected virtual void OnNext(System.EventArgs e)
		{
			if (Next != null)
				Next(this, e);
		}

		/// <summary>
		/// Fired after the wizard has moved to the previous step.
		/// </summary>
		[Category("Wizard"), Description("Fired after the wizard has moved to the previous step.")]
		public event System.EventHandler Previous;
		protected virtual void OnPrevious(System.EventArgs e)
		{
			if (Previous != null)
				Previous(this, e);
		}

		/// <summary>
		/// Fired after the wizard has finished regardless if successful or not.
		/// </summary>
		[Category("Wizard"), Description("Fired after the wizard has finished regardless if successful or not.")]
		public event System.EventHandler Finish;
		/// <summary>
		/// Reached from MoveNext on a final step and from MoveTo with an empty key. Handlers run
		/// before the form is hidden, and with AutoKill any exception from Application.Exit is
		/// swallowed.
		/// </summary>
		protected virtual void OnFinish(System.EventArgs e)
		{
			if (Finish != null)
				Finish(this, e);

			this.Hide();

			// makes sure the application closes
			// as such it may not be optimal for
			// all circumstances
			if (AutoKill)
			{
				try
				{
					Application.Exit();
				}
				catch{}
			}
		}

		/// <summary>
		/// Fired after the wizard has been canceled.
		/// Does not necessarily mean that the wizard has been aborted
		/// as in the user closed the form using Alt+F4.
		/// </summary>
		[Category("Wizard"), Description("Fired after the wizard has been canceled.")]
		public event System.EventHandler Incomplete;
		protected virtual void OnIncomplete(System.EventArgs e)
		{
			if (Incomplete != null)
				Incomplete(this, e);
		}

		/// <summary>
		/// Fired after the wizard has completed successfully.
		/// </summary>
		[Category("Wizard"), Description("Fired after the wizard has completed successfully.")]
		public event System.EventHandler Complete;
		protected virtual void OnComplete(System.EventArgs e)
		{
			if (Complete != null)
				Complete(this, e);
		}

		/// <summary>
		/// Fired when the Help button is clicked.
		/// </summary>
		[Category("Wizard"), Description("Fired when the Help button is clicked.")]
		public event StepEventHandler Help;
		protected virtual void OnHelp(StepEventArgs e)
		{
			if (Help != null)
				Help(this, e);
		}

		/// <summary>
		/// Every step the wizard can show; built in the constructor with this form passed in, and
		/// disposed in OnClosing once a close goes through.
		/// </summary>
		private Elrora.Windows.Forms.Wizard.StepDictionary _steps = null;
		/// <summary>
		/// The step control now placed in _stepContent. It is null until the first SetActiveStep,
		/// and while it is null IsOnFinishStep reports true.
		/// </summary>
		private Elrora.Windows.Forms.Wizard.WizardStep _activeStep = null;
		private Elrora.Windows.Forms.Wizard.CloseAction _closeAction = Elrora.Windows.Forms.Wizard.CloseAction.WarnIfNotFinished;
		private bool _isFinished = false;
		private string _firstStep = null;
		private string _incompleteStep = null;
		private Elrora.Windows.Forms.Wizard.WizardStyle _wizardStyle = Elrora.Windows.Forms.Wizard.WizardStyle.Standard;
		private WizardData _wizardData = new WizardData();
		/// <summary>
		/// Set by MoveIncomplete. A later finish through MoveNext then reports DialogResult.Cancel,
		/// and SetActiveStep skips the Complete event.
		/// </summary>
		private bool _canceled = false;
		private System.Windows.Forms.Label _bugLabel;
		private bool _autoKill = false;

		public Wizard()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Created after InitializeComponent, with this form passed to the dictionary.
			_steps = new Elrora.Windows.Forms.Wizard.StepDictionary(this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Wizard));
			this._navPanel = new System.Windows.Forms.Panel();
			this._bottomBevel = new Line();
			this._cancel = new System.Windows.Forms.Button();
			this._back = new System.Windows.Forms.Button();
			this._next = new System.Windows.Forms.Button();
			this._help = new System.Windows.Forms.Button();
			this._stepPanel = new System.Windows.Forms.Panel();
			this._stepContent = new System.Windows.Forms.Panel();
			this._bugLabel = new System.Windows.Forms.Label();
			this._headerPanel = new System.Windows.Forms.Panel();
			this._titlePanel = new System.Windows.Forms.Panel();
			this._subTitle = new System.Windows.Forms.Label();
			this._titleSpacer = new System.Windows.Forms.Panel();
			this._title = new System.Windows.Forms.Label();
			this._logo = new System.Windows.Forms.PictureBox();
			this._topBevel = new Line();
			this._splash = new System.Windows.Forms.PictureBox();
			this._shadowText = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this._navPanel.SuspendLayout();
			this._stepPanel.SuspendLayout();
			this._stepContent.SuspendLayout();
			this._headerPanel.SuspendLayout();
			this._titlePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _navPanel
			// 
			this._navPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this._bottomBevel,
																					this._cancel,
																					this._back,
																					this._next,
																					this._help});
			this._navPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._navPanel.Location = new System.Drawing.Point(0, 352);
			this._navPanel.Name = "_navPanel";
			this._navPanel.Size = new System.Drawing.Size(546, 56);
			this._navPanel.TabIndex = 1;
			// 
			// _bottomBevel
			// 
			this._bottomBevel.Beveled = true;
			this._bottomBevel.Dock = System.Windows.Forms.DockStyle.Top;
			this._bottomBevel.Highlight = System.Drawing.SystemColors.ControlLight;
			this._bottomBevel.Name = "_bottomBevel";
			this._bottomBevel.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this._bottomBevel.Shadow = System.Drawing.SystemColors.ControlDark;
			this._bottomBevel.Size = new System.Drawing.Size(546, 2);
			this._bottomBevel.TabIndex = 0;
			// 
			// _cancel
			// 
			this._cancel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._cancel.Location = new System.Drawing.Point(224, 16);
			this._cancel.Name = "_cancel";
			this._cancel.Size = new System.Drawing.Size(96, 24);
			this._cancel.TabIndex = 0;
			this._cancel.Text = "&Cancel";
			this.toolTip.SetToolTip(this._cancel, "Cancels/Closes the wizard.");
			this._cancel.Click += new System.EventHandler(this._cancel_Click);
			// 
			// _back
			// 
			this._back.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._back.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._back.Location = new System.Drawing.Point(336, 16);
			this._back.Name = "_back";
			this._back.Size = new System.Drawing.Size(96, 24);
			this._back.TabIndex = 1;
			this._back.Text = "<< &Back";
			this.toolTip.SetToolTip(this._back, "Moves back one step in the wizard.");
			this._back.Click += new System.EventHandler(this._back_Click);
			// 
			// _next
			// 
			this._next.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._next.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._next.Location = new System.Drawing.Point(440, 16);
			this._next.Name = "_next";
			this._next.Size = new System.Drawing.Size(89, 24);
			this._next.TabIndex = 2;
			this._next.Text = "&Next >>";
			this.toolTip.SetToolTip(this._next, "Moves forward one step in the wizard.");
			this._next.Click += new System.EventHandler(this._next_Click);
			// 
			// _help
			// 
			this._help.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._help.Location = new System.Drawing.Point(16, 16);
			this._help.Name = "_help";
			this._help.Size = new System.Drawing.Size(92, 24);
			this._help.TabIndex = 3;
			this._help.Text = "&Help";
			this.toolTip.SetToolTip(this._help, "Displays help for the current step.");
			this._help.Click += new System.EventHandler(this._help_Click);
			// 
			// _stepPanel
			// 
			this._stepPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this._stepContent,
																					 this._headerPanel,
																					 this._splash});
			this._stepPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._stepPanel.Name = "_stepPanel";
			this._stepPanel.Size = new System.Drawing.Size(546, 352);
			this._stepPanel.TabIndex = 0;
			// 
			// _stepContent
			// 
			this._stepContent.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this._bugLabel});
			this._stepContent.Dock = System.Windows.Forms.DockStyle.Fill;
			this._stepContent.DockPadding.All = 19;
			this._stepContent.Location = new System.Drawing.Point(232, 71);
			this._stepContent.Name = "_stepContent";
			this._stepContent.Size = new System.Drawing.Size(314, 281);
			this._stepContent.TabIndex = 0;
			// 
			// _bugLabel
			// 
			this._bugLabel.Location = new System.Drawing.Point(16, 224);
			this._bugLabel.Name = "_bugLabel";
			this._bugLabel.Size = new System.Drawing.Size(288, 40);
			this._bugLabel.TabIndex = 1;
			this._bugLabel.Text = "*Included to work around a bug in Forms library that prevents form from being clo" +
				"sed.*";
			this._bugLabel.Visible = false;
			// 
			// _headerPanel
			// 
			this._headerPanel.BackColor = System.Drawing.Color.White;
			this._headerPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this._titlePanel,
																					   this._logo,
																					   this._topBevel});
			this._headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this._headerPanel.Location = new System.Drawing.Point(232, 0);
			this._headerPanel.Name = "_headerPanel";
			this._headerPanel.Size = new System.Drawing.Size(314, 71);
			this._headerPanel.TabIndex = 2;
			// 
			// _titlePanel
			// 
			this._titlePanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this._subTitle,
																					  this._titleSpacer,
																					  this._title});
			this._titlePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._titlePanel.DockPadding.All = 9;
			this._titlePanel.Name = "_titlePanel";
			this._titlePanel.Size = new System.Drawing.Size(245, 69);
			this._titlePanel.TabIndex = 6;
			// 
			// _subTitle
			// 
			this._subTitle.AutoSize = true;
			this._subTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			this._subTitle.Location = new System.Drawing.Point(19, 28);
			this._subTitle.Name = "bTitle";
			this._subTitle.Size = new System.Drawing.Size(49, 13);
			this._subTitle.TabIndex = 1;
			this._subTitle.Text = "Sub Title";
			// 
			// _titleSpacer
			// 
			this._titleSpacer.Dock = System.Windows.Forms.DockStyle.Left;
			this._titleSpacer.Location = new System.Drawing.Point(9, 28);
			this._titleSpacer.Name = "_titleSpacer";
			this._titleSpacer.Size = new System.Drawing.Size(10, 32);
			this._titleSpacer.TabIndex = 2;
			// 
			// _title
			// 
			this._title.AutoSize = true;
			this._title.Dock = System.Windows.Forms.DockStyle.Top;
			this._title.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._title.Location = new System.Drawing.Point(9, 9);
			this._title.Name = "_title";
			this._title.Size = new System.Drawing.Size(39, 19);
			this._title.TabIndex = 0;
			this._title.Text = "Title";
			// 
			// _logo
			// 
			this._logo.Dock = System.Windows.Forms.DockStyle.Right;
			this._logo.Image = ((System.Drawing.Bitmap)(resources.GetObject("_logo.Image")));
			this._logo.Location = new System.Drawing.Point(245, 0);
			this._logo.Name = "_logo";
			this._logo.Size = new System.Drawing.Size(69, 69);
			this._logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this._logo.TabIndex = 0;
			this._logo.TabStop = false;
			// 
			// _topBevel
			// 
			this._topBevel.Beveled = true;
			this._topBevel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._topBevel.Highlight = System.Drawing.SystemColors.ControlLight;
			this._topBevel.Location = new System.Drawing.Point(0, 69);
			this._topBevel.Name = "_topBevel";
			this._topBevel.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this._topBevel.Shadow = System.Drawing.SystemColors.ControlDark;
			this._topBevel.Size = new System.Drawing.Size(314, 2);
			this._topBevel.TabIndex = 5;
			// 
			// _splash
			// 
			this._splash.Dock = System.Windows.Forms.DockStyle.Left;
			this._splash.Image = ((System.Drawing.Bitmap)(resources.GetObject("_splash.Image")));
			this._splash.Name = "_splash";
			this._splash.Size = new System.Drawing.Size(232, 352);
			this._splash.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this._splash.TabIndex = 1;
			this._splash.TabStop = false;
			// 
			// _shadowText
			// 
			this._shadowText.AutoSize = true;
			this._shadowText.Enabled = false;
			this._shadowText.Location = new System.Drawing.Point(20, 428);
			this._shadowText.Name = "_shadowText";
			this._shadowText.Size = new System.Drawing.Size(0, 13);
			this._shadowText.TabIndex = 2;
			// 
			// Wizard
			// 
			this.AcceptButton = this._next;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._cancel;
			this.ClientSize = new System.Drawing.Size(546, 408);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this._shadowText,
																		  this._stepPanel,
																		  this._navPanel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Wizard";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Wizard";
			this._navPanel.ResumeLayout(false);
			this._stepPanel.ResumeLayout(false);
			this._stepContent.ResumeLayout(false);
			this._headerPanel.ResumeLayout(false);
			this._titlePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The title of the current step.
		/// Usually set automatically by the wizard.
		/// </summary>
		[Category("Wizard"), Description("The title of the current step. Usually set automatically by the wizard.")]
		public string Title
		{
			get
			{
				return _title.Text;
			}
			set
			{
				_title.Text = value;
			}
		}

		/// <summary>
		/// The sub title of the current step.
		/// Usually set automatically by the wizard.
		/// </summary>
		[Category("Wizard"), Description("The sub title of the current step. Usually set automatically by the wizard.")]
		public string SubTitle
		{
			get
			{
				return _subTitle.Text;
			}
			set
			{
				_subTitle.Text = value;
			}
		}

		/// <summary>
		/// The text to display shadowed on the edge of the button panel.
		/// </summary>
		[Category("Wizard"), Description("The text to display shadowed on the edge of the button panel.")]
		public string ShadowText
		{
			get
			{
				return _shadowText.Text;
			}
			set
			{
				_shadowText.Text = value;
			}
		}

        /// <summary>
        /// The display style of the wizard.
        /// </summary>
        [Category("Wizard"), Description("The display style of the wizard.")]
        public Elrora.Windows.Forms.Wizard.WizardStyle WizardStyle
        {
            get
            {
                return _wizardStyle;
            }
            set
            {
                _wizardStyle = value;

                // suspend core layout
                SuspendLayout();

                // Splash shows the left image and the title panel but hides the logo, spacer,
                // bevel and shadow text. Empty also hides the title panel and greys the content
                // area. Standard shows everything except the splash image.
                _splash.Visible = value == Elrora.Windows.Forms.Wizard.WizardStyle.Splash;
                _titlePanel.Visible = value != Elrora.Windows.Forms.Wizard.WizardStyle.Empty;
                _titleSpacer.Visible = value == Elrora.Windows.Forms.Wizard.WizardStyle.Standard;
                _topBevel.Visible = value == Elrora.Windows.Forms.Wizard.WizardStyle.Standard;
                _shadowText.Visible = value == Elrora.Windows.Forms.Wizard.WizardStyle.Standard;
                _logo.Visible = value == Elrora.Windows.Forms.Wizard.WizardStyle.Standard;

                if (value == Elrora.Windows.Forms.Wizard.WizardStyle.Empty)
                    _stepContent.BackColor = SystemColors.Control;
                else
                    _stepContent.BackColor = Color.White;


                // resume core layout
                ResumeLayout();
            }
        }

		[Browsable(false)]
		public bool HelpVisible
		{
			get
			{
				return _help.Visible;
			}
			set
			{
				_help.Visible = value;
			}
		}
		
		[Browsable(false)]
		public bool BackEnabled
		{
			get
			{
				return _back.Enabled;
			}
			set
			{
				_back.Enabled = value;
			}
		}
		
		[Browsable(false)]
		public bool NextEnabled
		{
			get
			{
				return _next.Enabled;
			}
			set
			{
				_next.Enabled = value;
			}
		}
		
		[Browsable(false)]
		public bool CancelEnabled
		{
			get
			{
				return _cancel.Enabled;
			}
			set
			{
				// While CloseAction is Prevent, this setter can only disable Cancel and never
				// re-enables it; under any other action the value is applied as given.
				if (CloseAction != Elrora.Windows.Forms.Wizard.CloseAction.Prevent || value == false)
					_cancel.Enabled = value;
			}
		}

		[Browsable(false)]
		public Elrora.Windows.Forms.Wizard.StepDictionary Steps
		{
			get
			{
				return _steps;
			}
		}

		[Browsable(false)]
		public Elrora.Windows.Forms.Wizard.WizardStep ActiveStep
		{
			get
			{
				return _activeStep;
			}
		}

		/// <summary>
		/// The action to take when the form is closing.
		/// </summary>
		[Category("Wizard"), Description("The action to take when the form is closing.")]
		public Elrora.Windows.Forms.Wizard.CloseAction CloseAction
		{
			get
			{
				return _closeAction;
			}
			set
			{
				_closeAction = value;
				// Prevent disables Cancel. Any other action re-enables it, even if CancelEnabled
				// turned it off earlier.
				_cancel.Enabled = (value != Elrora.Windows.Forms.Wizard.CloseAction.Prevent);
			}
		}

		[Browsable(false)]
		public bool IsFinished
		{
			get
			{
				return _isFinished;
			}
			set
            {
                _isFinished = value;
			}
		}

		[Browsable(false)]
		public bool IsOnFinishStep
		{
			get
			{
				// With no active step the wizard counts as being on its finish step, so OnClosing
				// does not treat such a close as a cancel.
				if (ActiveStep == null)
					return true;

				// A step is final when it has no next key or marks itself IsFinish. For example, a
				// step whose NextStep is null ends the wizard even without IsFinish.
				return ActiveStep.NextStep == null || ActiveStep.IsFinish;
			}
		}


		/// <summary>
		/// The key for the first step.
		/// </summary>
		[Category("Wizard"), Description("The key for the first step.")]
		public string FirstStep
		{
			get
			{
				return _firstStep;
			}
			set
			{
				_firstStep = value;
			}
		}

		/// <summary>
		/// The key of the step to display when incomplete.
		/// </summary>
		[Category("Wizard"), Description("The key of the step to display when incomplete.")]
		public string IncompleteStep
		{
			get
			{
				return _incompleteStep;
			}
			set
			{
				_incompleteStep = value;
			}
		}

		/// <summary>
		/// The image to display when WizardStyle is set to Splash.
		/// </summary>
		[Category("Wizard"), Description("The image to display when WizardStyle is set to Splash.")]
		public Image SplashImage
		{
			get
			{
				return _splash.Image;
			}
			set
			{
				_splash.Image = value;
			}
		}

		/// <summary>
		/// The image to display in the logo area when WizardStyle is set to Standard.
		/// </summary>
		[Category("Wizard"), Description("The image to display in the logo area when WizardStyle is set to Standard.")]
		public Image Logo
		{
			get
			{
				return _logo.Image;
			}
			set
			{
				_logo.Image = value;
			}
		}

		public WizardData WizardData
		{
			get
			{
				return _wizardData;
			}
		}

		/// <summary>
		/// Indicates if the application should be terminated when the wizard closes.
		/// </summary>
		[Category("Behavior"), Description("Indicates if the application should be terminated when the wizard closes.")]
		public bool AutoKill
		{
			get
			{
				return _autoKill;
			}
			set
			{
				_autoKill = value;
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			bool isCancel = true;
			// The close is vetoed outright under Prevent, or when Cancel is disabled before the
			// last step. UpdateUIForStep disables Cancel on a finish step, so the IsOnFinishStep
			// test lets a close go ahead there.
			if (CloseAction == Elrora.Windows.Forms.Wizard.CloseAction.Prevent || (CancelEnabled == false && IsOnFinishStep == false))
			{
				e.Cancel = true;
				return;
			}

			// Closing on the final step, or after IsFinished, counts as completion, so Canceling
			// and Canceled are not raised.
			if (IsOnFinishStep || IsFinished)
				isCancel = false;

			if (isCancel)
			{
				// Handlers can veto the cancel before the user is asked anything.
				OnCanceling(e);
				if (e.Cancel)
					return;
			}

			// Warn always asks, even at the finish. WarnIfNotFinished asks only while the wizard
			// is neither finished nor on its last step, and Nothing never asks.
			if (CloseAction == Elrora.Windows.Forms.Wizard.CloseAction.Warn || (IsFinished == false && IsOnFinishStep == false && CloseAction == Elrora.Windows.Forms.Wizard.CloseAction.WarnIfNotFinished))
				e.Cancel = !ConfirmClose();

			if (isCancel && !e.Cancel)
			{
				OnCanceled(new EventArgs());

				// With IncompleteStep set, a confirmed cancel keeps the form open on that step.
				// For example, under WarnIfNotFinished the user clicks Cancel mid-wizard and
				// answers Yes: Canceled fires, MoveIncomplete shows the step and the close is
				// vetoed.
				if (IncompleteStep != null && IncompleteStep != "")
				{
					MoveIncomplete();
					e.Cancel = true;
				}
			}

			// Only a close that survives every check disposes the wizard data and the steps and
			// hides the form.
			if (!e.Cancel)
			{
				WizardData.Dispose();
				Steps.Dispose();
                Hide();
			}
		}

		/// <summary>
		/// Asks the user to confirm that the wizard should be closed.
		/// </summary>
		/// <returns></returns>
		protected bool ConfirmClose()
		{
			// pause any running work while the user is asked
			if (ActiveStep is WorkStep)
			{
				(ActiveStep as WorkStep).Pause();
			}

			bool confirmed = MessageBox.Show
				(
					this,
					"The wizard has not yet finished. Closing the wizard now will cancel any pending tasks.\n" +
					"\n" +
					"Are you sure you want to close?",
					"Confirm Cancel",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning
				) == DialogResult.Yes;

			// The work step is resumed whichever button the user chose; the method returns true
			// only for Yes.
			if (ActiveStep is WorkStep)
			{
				(ActiveStep as WorkStep).Resume();
			}

			return confirmed;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Skipped in the designer, where FirstStep is often unset and MoveFirst would throw.
			if (DesignMode == false)
			{
				// ensure steps are reset before moving to the first step
				ResetSteps();

				MoveFirst();
			}
		}

		// these are events that the step passes on to this wizard
		// it is a means of having no direct link between the step
		// and the wizard. This only applies to the MoveNext/PreviousStep events
		private void Wizard_NextStepChanged(object sender, EventArgs e)
		{
			// Only the active step is subscribed, and UpdateUIForStep also ignores any other
			// sender.
			UpdateUIForStep(sender as WizardStep);
		}
		
		private void Wizard_PreviousStepChanged(object sender, EventArgs e)
		{
			UpdateUIForStep(sender as WizardStep);
		}

		// these are the form events
		private void _cancel_Click(object sender, EventArgs e)
		{
            // On a modal form, setting DialogResult ends the dialog through OnClosing; a modeless
            // form needs an explicit Close.
            DialogResult = DialogResult.Cancel;
            if (Modal == false)
                Close();
		}

		private void _next_Click(object sender, EventArgs e)
		{
			MoveNext();
		}

		private void _back_Click(object sender, EventArgs e)
		{
			MoveBack();
		}

		private void _help_Click(object sender, EventArgs e)
		{
			// UpdateUIForStep enables the Help button only when Help has subscribers.
			OnHelp(new StepEventArgs(ActiveStep));
		}

		#region Public Methods

		/// <summary>
		/// Moves the wizard to the next step in the wizard.
		/// </summary>
		public void MoveNext()
		{
			// Programmatic calls obey the Next button's enabled state as well.
			if (NextEnabled == false)
				return;

			// validate the step
			if (IsOnFinishStep)
			{
				// IsFinished is set first, so the close that follows is treated as a finish.
				// DialogResult is assigned only if a Finish handler left it as None: OK, or Cancel
				// after MoveIncomplete.
				IsFinished = true;
				OnFinish(new EventArgs());

                if (DialogResult == DialogResult.None)
                    DialogResult = _canceled ? DialogResult.Cancel : DialogResult.OK;

                if (Modal == false)
                    Close();
			}
			else
			{
				if (ActiveStep != null)
				{
					CancelEventArgs ce = new CancelEventArgs();
					// The step can refuse to be left by setting Cancel in OnCommitStep; nothing
					// moves in that case.
					ActiveStep.OnCommitStep(ce);

					if (ce.Cancel == true)
						return;
				}

				// The key of the step being left. A target whose PreviousStep is AutoStep takes
				// it, so going from A to C makes Back on C return to A.
				string lastKey = ActiveStep != null ? Steps.KeyOf(ActiveStep) : "";
				MoveTo(ActiveStep.NextStep);
				if (ActiveStep.PreviousStep == WizardStep.AutoStep)
					ActiveStep.PreviousStep = lastKey;
				OnNext(new EventArgs());
			}
		}

		/// <summary>
		/// Moves the wizard to the previous step in the wizard.
		/// </summary>
		public void MoveBack()
		{
			if (BackEnabled == false)
				return;

			// Back follows the active step's PreviousStep key. UpdateUIForStep keeps Back disabled
			// when that key is null, empty or AutoStep.
			MoveTo(ActiveStep.PreviousStep);

			OnPrevious(new EventArgs());
		}

		/// <summary>
		/// Same as MoveBack.
		/// </summary>
		public void MovePrevious()
		{
			MoveBack();
		}

		/// <summary>
		/// Move to the first step in the wizard.
		/// </summary>
		public void MoveFirst()
		{
			// Throws unless FirstStep names an existing key. Because OnLoad calls this, an unset
			// FirstStep fails when the form loads.
			if (FirstStep == null || FirstStep == "" || Steps.Contains(FirstStep) == false)
				throw new InvalidOperationException("FirstStep has not yet been set.");

			MoveTo(FirstStep);
		}

		/// <summary>
		/// Move the wizard to the incomplete step as defined in IncompleteStep.
		/// Also sets _canceled = true.
		/// 
		/// You should not normally call this method.
		/// </summary>
		public void MoveIncomplete()
		{
			// The flag is set first, so steps shown afterwards raise no Complete and a later
			// MoveNext finish reports Cancel.
			_canceled = true;
			OnIncomplete(new EventArgs());
			// Nothing lets the next close skip every prompt, and through the setter it also
			// re-enables Cancel.
			this.CloseAction = Elrora.Windows.Forms.Wizard.CloseAction.Nothing;
			if (IncompleteStep != null && IncompleteStep != "")
			{
				MoveTo(IncompleteStep);
			}
			else
			{
				// With no incomplete step to show, the wizard ends as canceled.
				DialogResult = DialogResult.Cancel;
				if (Modal == false)
					Close();
			}
		}

		/// <summary>
		/// Move the wizard to the step referenced by stepKey.
		/// </summary>
		/// <param name="stepKey"></param>
		public void MoveTo(string stepKey)
		{
			// A null or empty key means finish. DialogResult becomes OK unless a Finish handler
			// already set one.
			if (stepKey == "" || stepKey == null)
			{
				IsFinished = true;
				OnFinish(new EventArgs());
                if (DialogResult == DialogResult.None)
                    DialogResult = DialogResult.OK;

                if (Modal == false)
                    Close();

				return;
			}

			// A null lookup result is turned into an ArgumentException naming the key.
			WizardStep step = Steps[stepKey];

			if (step == null)
				throw new ArgumentException(String.Format("The wizard does not currently have a step with the key '{0}'.", stepKey), "stepKey");

			SetActiveStep(step);
		}

		/// <summary>
		/// Set the ActiveStep.
		/// </summary>
		/// <remarks>
		/// Generally you don't want to use this, use MoveNext, or MoveBack instead. 
		/// </remarks>
		/// <param name="step"></param>
		protected void SetActiveStep(WizardStep step)
		{
			if (step == null)
				throw new ArgumentNullException("step", "Can not set the ActiveStep to null");

			// Only steps held in this wizard's Steps can become active.
			if (Steps.Contains(step) == false)
				throw new ArgumentException("The wizard does not currently own the step.", "step");

			// in case we get called twice
			if (ActiveStep == step)
				return;

			// The arguments carry the outgoing step, which is null on the first show.
			CancelStepEventArgs e = new CancelStepEventArgs(ActiveStep);
			OnStepChanging(e);
			if (e.Cancel)
				return;

			SuspendLayout();

			// switch steps
			if (_activeStep != null)
			{
				// Focus moves to Next before the outgoing control is removed, so it does not stay
				// on a control that is leaving the form.
				_next.Focus();
				// Unsubscribing means the detached step can no longer change the button state.
				_activeStep.NextStepChanged -= new EventHandler(Wizard_NextStepChanged);
				_activeStep.PreviousStepChanged -= new EventHandler(Wizard_PreviousStepChanged);

				_stepContent.Controls.Remove(ActiveStep);
			}

			_activeStep = step;

			_stepContent.Controls.Add(ActiveStep);
			_activeStep.Dock = System.Windows.Forms.DockStyle.Fill;
			
			_activeStep.NextStepChanged += new EventHandler(this.Wizard_NextStepChanged);
			_activeStep.PreviousStepChanged += new EventHandler(Wizard_PreviousStepChanged);

			// fix titles to match step
			Title = _activeStep.Title;
			SubTitle = _activeStep.SubTitle;

			UpdateUIForStep(_activeStep);

			_next.Focus();

			// The step's show hook runs after it is docked and titled and the buttons are set.
			_activeStep.OnShowStep(new EventArgs());

			// Complete fires when a final step is reached by normal navigation, but not once
			// MoveIncomplete has run.
			if (IsOnFinishStep && !_canceled)
				OnComplete(new EventArgs());

			ResumeLayout();

			// StepChanged is raised only after layout has resumed and the new step is in place.
			OnStepChanged(new StepEventArgs(ActiveStep));
		}

		#endregion

		public void UpdateUIForStep(WizardStep step)
		{
			// Change events from a step that is no longer active leave the buttons alone.
			if (step != ActiveStep)
				return;

			bool isIncomplete = Steps.KeyOf(step) == IncompleteStep;

			// Next is re-enabled on every refresh, which undoes any earlier NextEnabled = false.
			NextEnabled = true;

			// On a finish step Next reads Finish and Cancel and Back are disabled. OnClosing still
			// allows closing there because the wizard is on its finish step.
			if (step.IsFinish)
			{
				_cancel.Enabled = false;
				_next.Text = "&Finish";
				BackEnabled = false;
			}
			else
			{
				_cancel.Enabled = (CloseAction != Elrora.Windows.Forms.Wizard.CloseAction.Prevent);
				_next.Text = "&Next >>";
				// Back is enabled only for a real key; AutoStep means MoveNext has not filled the
				// key in yet.
				BackEnabled = step.PreviousStep != null && step.PreviousStep != "" && step.PreviousStep != WizardStep.AutoStep;
			}

			_help.Enabled = Help != null;
		}

		public void ResetSteps()
		{
			// Calls every step's reset hook; OnLoad runs this before the first step is shown.
			foreach (WizardStep step in Steps.Values)
				step.OnResetStep(new EventArgs());
		}
	}
}
