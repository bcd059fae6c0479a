using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Elrora.Licensing
{
	/// <summary>
	/// Where a product's licence file is kept: "&lt;assembly name&gt;.lic" beside the executable.
	/// </summary>
	public class LicensePack
	{
		private string _location;

		public LicensePack(string location)
		{
			_location = location;
		}

		/// <summary>
		/// The full path of the licence file.
		/// </summary>
		public string Location
		{
			get { return _location; }
		}
	}

	/// <summary>
	/// The licence of a product. No registration key is accepted in this build, so every licence
	/// is the trial licence: IsTrial, serial "TRIAL", and the product applies its own trial period.
	/// </summary>
	public class ExtendedElroraLicense : License
	{
		public const string TrialSerialNumber = "TRIAL";

		private LicensePack _licensePack;

		internal ExtendedElroraLicense(LicensePack licensePack)
		{
			_licensePack = licensePack;
		}

		public override string LicenseKey
		{
			get { return SerialNumber; }
		}

		public string SerialNumber
		{
			get { return TrialSerialNumber; }
		}

		/// <summary>
		/// The user the licence is registered to; a trial has none.
		/// </summary>
		public string AbsoluteUser
		{
			get { return ""; }
		}

		public bool IsTrial
		{
			get { return true; }
		}

		/// <summary>
		/// The licence type (Commercial, Standard, Academic, Express, Freeware for registered
		/// keys); "Trial" here.
		/// </summary>
		public string Type
		{
			get { return "Trial"; }
		}

		/// <summary>
		/// Whom the licence is registered as; a trial has no one.
		/// </summary>
		public string Tag
		{
			get { return ""; }
		}

		public LicensePack LicensePack
		{
			get { return _licensePack; }
		}

		/// <summary>
		/// Asks for a registration key. Returns true when a key was registered, which never
		/// happens: every key is refused.
		/// </summary>
		public bool ShowRegistrationForm()
		{
			using (RegistrationForm form = new RegistrationForm())
			{
				return form.ShowDialog() == DialogResult.OK;
			}
		}

		public override void Dispose()
		{
		}
	}

	/// <summary>
	/// Gives the licence of a class that names this provider in its [LicenseProvider] attribute.
	/// With no valid key (always, as no key is accepted) that is the trial licence.
	/// </summary>
	public class ExtendedElroraLicenseProvider : LicenseProvider
	{
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			string location = Path.Combine(Application.StartupPath, type.Assembly.GetName().Name + ".lic");
			return new ExtendedElroraLicense(new LicensePack(location));
		}
	}

	/// <summary>
	/// The dialog that asks for a registration key. It refuses every key: the dialog stays open
	/// and says so, and only Cancel closes it.
	/// </summary>
	public class RegistrationForm : Form
	{
		private Label _prompt;
		private TextBox _key;
		private Label _message;
		private Button _ok;
		private Button _cancel;

		public RegistrationForm()
		{
			_prompt = new Label();
			_prompt.Text = "Enter your registration key:";
			_prompt.SetBounds(12, 12, 360, 20);
			_key = new TextBox();
			_key.Name = "_key";
			_key.SetBounds(12, 36, 360, 20);
			_message = new Label();
			_message.Name = "_message";
			_message.ForeColor = Color.Red;
			_message.SetBounds(12, 62, 360, 20);
			_ok = new Button();
			_ok.Text = "OK";
			_ok.SetBounds(216, 90, 75, 23);
			_ok.Click += new EventHandler(_ok_Click);
			_cancel = new Button();
			_cancel.Text = "Cancel";
			_cancel.DialogResult = DialogResult.Cancel;
			_cancel.SetBounds(297, 90, 75, 23);

			Text = "Registration";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(384, 125);
			Controls.AddRange(new Control[] { _prompt, _key, _message, _ok, _cancel });
			AcceptButton = _ok;
			CancelButton = _cancel;
		}

		private void _ok_Click(object sender, EventArgs e)
		{
			// No key is valid: the key is refused and the dialog stays open.
			_message.Text = "This registration key is not valid.";
			_key.SelectAll();
			_key.Focus();
		}
	}
}
