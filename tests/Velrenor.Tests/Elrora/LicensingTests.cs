/*
 * Checks the extended Elrora licence provider through LicenseManager, and checks the registration
 * form. LicensedThing exists only to carry the LicenseProvider attribute. Without a valid key the
 * provider returns a trial licence, and the form rejects every key tried.
 */
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Elrora.Licensing;
using Xunit;

namespace Velrenor.Tests.Elrora
{
	[LicenseProvider(typeof(ExtendedElroraLicenseProvider))]
	public class LicensedThing
	{
	}

	/// <summary>
	/// Joins ElroraForms because it shows a form.
	/// </summary>
	[Collection("ElroraForms")]
	public class LicensingTests
	{
		[Fact]
		public void WithoutAValidKeyTheProviderGivesTheTrialLicence()
		{
			License license = LicenseManager.Validate(typeof(LicensedThing), new LicensedThing());
			ExtendedElroraLicense trial = Assert.IsType<ExtendedElroraLicense>(license);
			Assert.True(trial.IsTrial);
			Assert.Equal("TRIAL", trial.SerialNumber);
			Assert.Equal("TRIAL", trial.LicenseKey);
			Assert.Equal("", trial.AbsoluteUser);
			// The licence pack is looked for in the application's startup folder, in a .lic file
			// named after the test assembly.
			Assert.Equal(Path.Combine(Application.StartupPath, "Velrenor.Tests.lic"), trial.LicensePack.Location);
			Assert.True(LicenseManager.IsValid(typeof(LicensedThing)));
		}

		[Fact]
		public void RegistrationRefusesEveryKey()
		{
			using (RegistrationForm form = new RegistrationForm())
			{
				form.Show();
				Control key = form.Controls.Find("_key", true)[0];
				// A made-up key, the word TRIAL and empty text each get the same message, and the
				// form stays open.
				foreach (string attempt in new string[] { "ABCD-1234-EFGH-5678", "TRIAL", "" })
				{
					key.Text = attempt;
					((IButtonControl)form.AcceptButton).PerformClick();
					Application.DoEvents();
					Assert.True(form.Visible);
					Assert.NotEqual(DialogResult.OK, form.DialogResult);
					Assert.Equal("This registration key is not valid.", form.Controls.Find("_message", true)[0].Text);
				}
				((IButtonControl)form.CancelButton).PerformClick();
				Assert.Equal(DialogResult.Cancel, form.DialogResult);
			}
		}
	}
}
