/*
 * Declares the wizard's step event delegates and the enums that choose a wizard's layout style and
 * how it responds to closing.
 */
namespace Elrora.Windows.Forms.Wizard {
	using System.Windows.Forms;
	using System.Windows.Forms.Design;


	public delegate void CancelStepEventHandler(
		object sender, CancelStepEventArgs e);

	public delegate void StepEventHandler(
		object sender, StepEventArgs e);

	public enum WizardStyle { Standard, Splash, Empty }

	public enum CloseAction { Nothing, Prevent, Warn, WarnIfNotFinished }
} // End of Elrora.Windows.Forms.Wizard
