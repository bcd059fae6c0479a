/*
 * Exercises the Elrora WinForms controls and the step-based Wizard by showing real forms and
 * calling Application.DoEvents, so that layout and painting happen before the asserts read
 * positions or pixels. The ElroraForms collection keeps these tests, and any other class that
 * joins it, from running alongside one another. Paint renders a control offscreen, so pixel checks
 * need no visible screen. TestWizard wires three named steps together and records the order in
 * which its Complete and Finish events fire.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elrora.Windows.Forms;
using Elrora.Windows.Forms.Wizard;
using Xunit;

namespace Velrenor.Tests.Elrora
{
	// WinForms under Mono keeps one message loop: the tests that show forms run one at a time.
	[CollectionDefinition("ElroraForms", DisableParallelization = true)]
	public class ElroraFormsCollection { }

	[Collection("ElroraForms")]
	public class FormsTests
	{
		/// <summary>
		/// Draws the control at its current size into a new bitmap. Every caller disposes the
		/// returned bitmap.
		/// </summary>
		static Bitmap Paint(Control control)
		{
			Bitmap bitmap = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
			return bitmap;
		}

		[Fact]
		public void ControlsLayOutAndPaint()
		{
			using (Form form = new Form())
			{
				form.ClientSize = new Size(400, 300);
				FlowPanel flow = new FlowPanel();
				// The 150-pixel width forces wrapping: two 60-wide buttons fit in one row, and the
				// third goes to the next row.
				flow.SetBounds(0, 0, 150, 200);
				for (int i = 0; i < 3; i++)
				{
					Button button = new Button();
					button.Size = new Size(60, 30);
					flow.Controls.Add(button);
				}
				Header header = new Header();
				// A height of 2 gives the header exactly two pixel rows, which are the shadow row
				// and the highlight row checked below.
				header.SetBounds(160, 0, 200, 2);
				ScrollingLabel label = new ScrollingLabel();
				label.SetBounds(160, 10, 200, 40);
				label.Text = "A line of text";
				TransparentSplitter splitter = new TransparentSplitter();
				// Set before the form is shown, so that the last assert can check the transparent
				// back colour is still in place afterwards.
				splitter.BackColor = Color.Transparent;
				XPCheckBox check = new XPCheckBox();
				check.SetBounds(160, 60, 120, 20);
				check.Text = "Check";
				XPGroupBox group = new XPGroupBox();
				group.SetBounds(160, 90, 200, 80);
				group.Text = "Group";
				TabControl tabs = new TabControl();
				tabs.SetBounds(160, 180, 200, 100);
				XPTabPage page = new XPTabPage();
				page.Text = "Page";
				tabs.TabPages.Add(page);
				form.Controls.AddRange(new Control[] { splitter, flow, header, label, check, group, tabs });
				form.Show();
				Application.DoEvents();

				// The last control added takes the first place; rows wrap at the panel's width.
				Assert.Equal(new Point(10, 10), flow.Controls[2].Location);
				// The asserted positions imply a 10-pixel margin and gap. The second slot is at 10
				// + 60 + 10 = 80. The next row is at y = 10 + 30 + 10 = 50.
				Assert.Equal(new Point(80, 10), flow.Controls[1].Location);
				Assert.Equal(new Point(10, 50), flow.Controls[0].Location);

				// The header's bevel: the shadow row above the highlight row.
				using (Bitmap bevel = Paint(header))
				{
					// x = 100 is the middle of the 200-wide header, clear of any end effects.
					Assert.Equal(header.Shadow.ToArgb(), bevel.GetPixel(100, 0).ToArgb());
					Assert.Equal(header.Highlight.ToArgb(), bevel.GetPixel(100, 1).ToArgb());
				}
				// The themed controls fall back to plain painting where there are no themes.
				foreach (Control control in new Control[] { label, check, group, page })
					Paint(control).Dispose();
				// The controls are repainted after a state change, so the checked box and the
				// label with empty text are drawn too. These steps pass as long as painting does
				// not throw.
				check.Checked = true;
				Paint(check).Dispose();
				label.Text = "";
				Paint(label).Dispose();
				Assert.Equal(Color.Transparent, splitter.BackColor);
			}
		}

		/// <summary>
		/// Steps are looked up by their lowercase keys in Steps. NextStep and FirstStep name those
		/// keys, while Title is only the text shown.
		/// </summary>
		class TestWizard : Wizard
		{
			public StandardStep Start = new StandardStep();
			public ConfirmStep Confirm = new ConfirmStep();
			public StandardStep Done = new StandardStep();
			public string Events = "";

			public TestWizard()
			{
				Start.Title = "Start";
				Start.NextStep = "confirm";
				Confirm.NextStep = "done";
				Done.Title = "Done";
				Steps.Add("start", Start);
				Steps.Add("confirm", Confirm);
				Steps.Add("done", Done);
				FirstStep = "start";
				CloseAction = CloseAction.Nothing;
				// The handler adds a new stage each time Start commits. The confirm step's summary
				// is built from these stages and their task descriptions.
				Start.CommitStep += delegate(object s, CancelEventArgs e)
				{
					Stage stage = new Stage("Copy files");
					stage.Tasks.Add(new CopyTask());
					Start.Group.Stages.Add(stage);
				};
				// Appending to one string lets the test check that Complete fires before Finish.
				Complete += delegate { Events += "complete "; };
				Finish += delegate { Events += "finish "; };
			}
		}

		/// <summary>
		/// Its description is the line the confirm summary lists under the stage. Run does nothing,
		/// so committing has no other effect.
		/// </summary>
		class CopyTask : Task
		{
			public override string GetTaskDescription(bool running) { return "copy a.txt"; }
			public override void Run() { }
		}

		[Fact]
		public void WizardStepsForwardAndBackToFinish()
		{
			using (TestWizard wizard = new TestWizard())
			{
				wizard.Show();
				Application.DoEvents();
				Assert.Same(wizard.Start, wizard.ActiveStep);
				Assert.Equal("Start", wizard.Title);
				Assert.False(wizard.BackEnabled);

				// Moving on from Start commits that step, which runs the handler above. This also
				// records "start" as the confirm step's PreviousStep.
				wizard.MoveNext();
				Assert.Same(wizard.Confirm, wizard.ActiveStep);
				Assert.Equal("start", wizard.Confirm.PreviousStep);
				Assert.Contains("Start", wizard.Confirm.Summary);
				Assert.Contains("Copy files", wizard.Confirm.Summary);
				Assert.Contains("    - copy a.txt", wizard.Confirm.Summary);

				wizard.MoveBack();
				Assert.Same(wizard.Start, wizard.ActiveStep);
				wizard.MoveNext();
				// The first call goes from Start to Confirm, and the second from Confirm to Done.
				// Done has no NextStep set, so it is the finish step.
				wizard.MoveNext();
				Assert.Same(wizard.Done, wizard.ActiveStep);
				Assert.True(wizard.IsOnFinishStep);
				Assert.False(wizard.IsFinished);

				// MoveNext on the finish step completes the wizard. It sets DialogResult to OK,
				// raises Complete then Finish, and leaves the form hidden.
				wizard.MoveNext();
				Assert.True(wizard.IsFinished);
				Assert.Equal(DialogResult.OK, wizard.DialogResult);
				Assert.Equal("complete finish ", wizard.Events);
				Assert.False(wizard.Visible);
				// IsFinished can also be set back to false by code.
				wizard.IsFinished = false;
				Assert.False(wizard.IsFinished);
			}
		}

		[Fact]
		public void WizardRefusesUnknownSteps()
		{
			using (TestWizard wizard = new TestWizard())
			{
				// Only the quoted step name is checked in the message, not its full wording.
				ArgumentException e = Assert.Throws<ArgumentException>(() => wizard.MoveTo("missing"));
				Assert.Contains("'missing'", e.Message);
				// With no first step, MoveFirst throws InvalidOperationException and no step
				// becomes active.
				wizard.FirstStep = null;
				Assert.Throws<InvalidOperationException>(() => wizard.MoveFirst());
				Assert.Null(wizard.ActiveStep);
			}
		}
	}
}
