/*
 * Builds the About dialog in code: a large product-name label, a details label filled by
 * ProductDetails, a three-column list of library rows from Libraries, and an OK button. The two
 * static helpers are internal, so other code can call them without creating the form. Libraries
 * walks LibraryManager.Extensions and groups the extensions by their declaring assembly, so an
 * assembly that supplies several extensions gives a single row. Each row holds the assembly name,
 * the product names of its BrandingInformation attributes joined by commas, and the file version
 * read from the assembly's file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using KPL.Extensibility;
using KPL.Extensibility.Libraries;
using Velrenor.HelperClasses;

namespace Velrenor.Forms
{
	/// <summary>
	/// Help > About: the product, its version, the licence and its user, and the libraries the IDE
	/// loaded with their branding and versions.
	/// </summary>
	internal class About : Form
	{
		public About()
		{
			Text = Localization.Localize("About", "Title", "About {0}", Application.ProductName);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			// The controls below sit at fixed pixel positions inside this 440 x 320 client area:
			// the list covers 110 to 270 and the button starts at 283.
			ClientSize = new Size(440, 320);

			Label lblProduct = new Label();
			lblProduct.AutoSize = true;
			lblProduct.Font = new Font(Font.FontFamily, 14, FontStyle.Bold);
			lblProduct.Location = new Point(12, 12);
			lblProduct.Text = Application.ProductName;

			Label lblDetails = new Label();
			lblDetails.AutoSize = true;
			lblDetails.Location = new Point(12, 48);
			lblDetails.Text = ProductDetails();

			ListView lvwLibraries = new ListView();
			lvwLibraries.Bounds = new Rectangle(12, 110, 416, 160);
			lvwLibraries.FullRowSelect = true;
			lvwLibraries.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			lvwLibraries.View = View.Details;
			lvwLibraries.Columns.Add(Localization.Localize("About", "LibraryColumn", "Library"), 160);
			lvwLibraries.Columns.Add(Localization.Localize("About", "BrandingColumn", "Branding"), 150);
			lvwLibraries.Columns.Add(Localization.Localize("About", "VersionColumn", "Version"), 90);
			// Each string array becomes one row: its first entry is the item text and the rest are
			// sub-items, in the order of the Library, Branding and Version columns.
			foreach (string[] library in Libraries())
			{
				lvwLibraries.Items.Add(new ListViewItem(library));
			}

			Button btnOK = new Button();
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(353, 283);
			btnOK.Text = Localization.Localize("About", "OK", "OK");
			// OK is both the accept and the cancel button, so Enter and Escape both close the
			// dialog with DialogResult.OK.
			AcceptButton = btnOK;
			CancelButton = btnOK;

			Controls.AddRange(new Control[] { lblProduct, lblDetails, lvwLibraries, btnOK });
		}

		/// <summary>
		/// The version, the licence type and the licensed user, one a line.
		/// </summary>
		internal static string ProductDetails()
		{
			// The three parts are joined by "\r\n", so the auto-sized label shows them on three
			// lines.
			return Localization.Localize("About", "Version", "Version {0}", Application.ProductVersion) + "\r\n" +
				Localization.Localize("About", "License", "License: {0}", Licensing.LicenseType) + "\r\n" +
				Localization.Localize("About", "LicensedTo", "Licensed to: {0}", Licensing.LicensedUser);
		}

		/// <summary>
		/// Name, branding and file version of each library assembly that LibraryManager loaded,
		/// once per assembly.
		/// </summary>
		internal static List<string[]> Libraries()
		{
			List<string[]> libraries = new List<string[]>();
			List<Assembly> assemblies = new List<Assembly>();
			foreach (ExtensionType extension in LibraryManager.Extensions)
			{
				Assembly assembly = extension.DeclaringAssembly;
				if (assemblies.Contains(assembly))
				{
					continue;
				}
				assemblies.Add(assembly);

				List<string> brands = new List<string>();
				// Only attributes on the assembly itself are read; with none, the Branding cell is
				// an empty string.
				foreach (BrandingInformation brand in assembly.GetCustomAttributes(typeof(BrandingInformation), false))
				{
					brands.Add(brand.ProductName);
				}
				libraries.Add(new string[] { assembly.GetName().Name, string.Join(", ", brands.ToArray()),
					NativeMethods.GetFileVersionInfo(assembly.Location) });
			}
			return libraries;
		}
	}
}
