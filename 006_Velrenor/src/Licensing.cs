using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ComponentModel;
using Elrora.Licensing;
using Velrenor.HelperClasses;

namespace Velrenor
{
	/// <summary>
	/// Handles product licensing.
	/// </summary>
	internal class Licensing
	{
		private static ExtendedElroraLicense license = null;
		private static DateTime installDate;
		private static int userSessions = 0;
		private static bool validationPerformed = false;
		private static VelrenorLicenseType licenseType = VelrenorLicenseType.unknown;
               /// <summary>
               /// Gets the license key being used.
               /// </summary>
               public static string LicenseKey
               {
                       get
                       {
                               try
                               {
                                       if (license == null)
                                       {
                                               return "";
                                       }

                                       return license.SerialNumber;
                               }
                               catch (Exception ex)
                               {
                                       Logging.LogError(ex);
                               }
                               return "";
                       }
               }

               /// <summary>
               /// Gets the user that the license is registered to.
               /// </summary>
               public static string LicensedUser
               {
                       get
                       {
                               try
                               {
                                       if (license == null)
                                       {
                                               return "";
                                       }

                                       string user = license.AbsoluteUser;
                                       if (string.IsNullOrEmpty(user))
                                       {
                                               // When the license carries no user, the current
                                               // Windows account name is shown instead.
                                               user = WindowsIdentity.GetCurrent().Name.ToString();
                                       }

                                       return user;
                               }
                               catch (Exception ex)
                               {
                                       Logging.LogError(ex);
                               }
                               return "";
                       }
               }

		/// <summary>
		/// Gets whether or not the user is registered.
		/// </summary>
		public static bool IsRegistered
		{
			get
			{
				// Only Unregistered and Trial count as unregistered. Express, Academic, Full and
				// RegisteredFreeware all return true.
				if(LicenseType == VelrenorLicenseType.Unregistered)
				{
					return false;
				}
				else if(LicenseType == VelrenorLicenseType.Trial)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
		/// <summary>
		/// Gets whether or not the trial is expired.
		/// </summary>
		public static bool IsTrialExpired
		{
			get
			{
				if((LicenseType == VelrenorLicenseType.Trial) || (LicenseType == VelrenorLicenseType.Unregistered))
				{
					// A trial of one calendar month ends the day after the same date next month.
					// For example, installed on 10 March, it is expired from 11 April.
					DateTime trialEnd = installDate.AddMonths(1);		//if we change trial to non-monthly, this will break someone's expired date...
					if (trialEnd < DateTime.Today)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Gets whether or not the user should be nagged about the license.
		/// </summary>
		public static bool NagTrialUser
		{
			get
			{
				return (LicenseType == VelrenorLicenseType.Unregistered);
			}
		}

		/// <summary>
		/// Gets whether or not the user's executables should be deleted on exit.
		/// </summary>
		public static bool MustDeleteExecutables
		{
			get
			{
				// Freeware, Unregistered and Express users all have their executables deleted on
				// exit.
				if((LicenseType == VelrenorLicenseType.RegisteredFreeware) || (LicenseType == VelrenorLicenseType.Unregistered) || (LicenseType == VelrenorLicenseType.Express))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Gets or sets the license for this product.
		/// </summary>
		public static ExtendedElroraLicense License
		{
			get
			{
				return license;
			}
			set
			{
				license = value;
			}
		}

		/// <summary>
		/// Gets the registration type that this instance is using.
		/// </summary>
		public static VelrenorLicenseType LicenseType
		{
			get
			{
				/* if we already know the licensetype, don't do the work to figure it out again */
				if (licenseType != VelrenorLicenseType.unknown)
				{
					return licenseType;
				}

				/* if we still dont know it, istantiate a license and validate it */
				if (license == null)
				{
					CheckForValidLicense();
				}

				// A missing license and a trial license both use the install-date window. More
				// than 30 days after install gives Unregistered, otherwise Trial.
				if((license == null) || (license.IsTrial))
				{
					/* still no validatable license found, so check trial status vs. install time */
					if (installDate.AddDays(30) < DateTime.Today)
					{
						licenseType = VelrenorLicenseType.Unregistered;
					}
					else
					{
						licenseType = VelrenorLicenseType.Trial;
					}
					return licenseType;
				}
				else
				{
					/* we found a validated license! */
					/* make sure we map it to the proper kind of license */

					/* if commercial, we're done! */
					if (String.Compare(license.Type, "Commercial", true) == 0)
					{
						licenseType = VelrenorLicenseType.Full;
						return licenseType;
					}

					/* if standard, we're done! */
					if (String.Compare(license.Type, "Standard", true) == 0)
					{
						licenseType = VelrenorLicenseType.Full;
						return licenseType;
					}

					/* if an academic license, we're done! */
					if (String.Compare(license.Type, "Academic", true) == 0)
					{
						licenseType = VelrenorLicenseType.Academic;
						return licenseType;
					}

					/* if not any of the above, is it a shareware or freeware license? */
					if (String.Compare(license.Type, "Express", true) == 0)
					{
						licenseType = VelrenorLicenseType.Express;
						return LicenseType;
					}

					/* after mapping licens type, if we're still not done, must be a freeware or shareware key */
					if (String.Compare(license.Type, "Freeware", true) == 0)
					{
						licenseType = VelrenorLicenseType.Unregistered;
						return licenseType;
					}

					/* otherwise check trial status vs. install time */
					if (installDate.AddDays(15) > DateTime.Today)
					{
						licenseType = VelrenorLicenseType.Trial;
						return licenseType;
					}
					else
					{
						licenseType = VelrenorLicenseType.Unregistered;
						return licenseType;
					}
				}
			}
		}

		/// <summary>
		/// Gets whether or not this is the "full" version, as in every feature was included.
		/// </summary>
		public static bool IsFullVersion
		{
			get
			{
				VelrenorLicenseType licenseType = LicenseType;
				if((licenseType == VelrenorLicenseType.RegisteredFreeware) || (LicenseType == VelrenorLicenseType.Express))
				{
					return false;
				}
				else if(licenseType == VelrenorLicenseType.Unregistered)
				{
					// Unregistered users keep full features for 15 days from install, with the
					// 15th day itself included.
					if(installDate.AddDays(15) >= DateTime.Today)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Shows the registration dialog.
		/// </summary>
		internal static void ShowRegistration(IDE form)
		{
			ShowRegistration(form, false);
		}
		
		/// <summary>
		/// Shows the registration dialog.
		/// </summary>
		internal static void ShowRegistration(IDE form, bool force)
		{
			bool registered = false;
			string filename = Path.Combine(Application.StartupPath, "Velrenor.lic");
			string backupfilename = Path.ChangeExtension(filename, ".licx");
			ExtendedElroraLicense originalLicense = license;
			VelrenorLicenseType originaltype = license != null ? LicenseType : VelrenorLicenseType.unknown;
			// Counts as previously registered when the cached type is Full or Academic, or when
			// the current serial contains a hyphen. Only then will the finally block put the
			// backed-up key file back.
			bool wasRegistered = originaltype == VelrenorLicenseType.Full || originaltype == VelrenorLicenseType.Academic || (license != null && license.SerialNumber.Contains("-"));
			bool forceLicenseUpgrade = false;
			try
			{
				// Without force, this only makes sure validation has run once and never shows the
				// form. When the type is already cached it returns immediately.
				if(!force)
				{
					if (licenseType != VelrenorLicenseType.unknown)
					{
						return;
					}

					CheckForValidLicense();
					return;
				}
				// The lock on the type object is shared with CheckForValidLicense, so a forced
				// registration cannot overlap the first validation.
				lock(typeof(Licensing))
				{
					try
					{
						if(force)
						{
							if((File.Exists(filename)) && (license != null))
							{
								// A key with serial "TRIAL" can be replaced without confirmation.
								// Any other key needs the user to confirm and leads to shutdown.
								if((license != null) && (license.SerialNumber != "TRIAL"))
								{
									forceLicenseUpgrade = true;	//can "update" from a trial license, but no other key type
									string Message = Localization.Localize("IDE", "RegistrationUpdate1",
										"Velrenor is already registered as: ");
									string Message2 = Localization.Localize("IDE", "RegistrationUpdate2",
										", Are you shure you want to apply a new Registration Key?, If YES Velrenor will shut down to delete the current Registration Key, make sure you have a valid Registration Key before you continue!");
									if(DialogResult.No == MessageBox.Show(Message + originalLicense.Tag + Message2, Application.ProductName, MessageBoxButtons.YesNo))
									{
										return;
									}
								}
								// The current key file is copied to the .licx backup before it is
								// deleted. The restore steps below depend on this copy.
								File.Copy(filename, backupfilename, true);
								File.Delete(license.LicensePack.Location);
								if(forceLicenseUpgrade)
								{
									string Message = Localization.Localize("IDE", "RegistrationReset",
										"Product Registration Key was cleared.  Velrenor will now shut down to delete the current Registration Key.");
									MessageBox.Show(Message, Application.ProductName);
									form.BeginInvoke(new MethodInvoker(form.Close));
								}
							}
							else
							{
								// With no key file or no license loaded there is nothing to back
								// up, so the code falls through to the plain registration form.
								force = false;
							}
						}
						registered = license.ShowRegistrationForm();
						// The license is validated again right after the form closes, so the
						// static field reflects whatever key file is now on disk.
						license = LicenseManager.Validate(typeof(IDE), form) as ExtendedElroraLicense;
						if(registered)
						{
							string Message = Localization.Localize("IDE", "RegistrationSuccess",
								"Product registration was successful.  Velrenor will now shut down to apply the Registration Key Update.");
							MessageBox.Show(Message, Application.ProductName);
							// BeginInvoke queues the close on the UI thread, so the message box
							// returns before the form shuts down.
							form.BeginInvoke(new MethodInvoker(form.Close));
						}
						else if(!forceLicenseUpgrade)
						{
							/* 
	                        * if we're validating a license other than during initial startup and the user entered an invalid license,
	                        * the license can become invalid, so reload the previous license if user decides not to enter a new one
	                        */
							File.Copy(backupfilename, filename, true);
						}
					}
					catch(Exception ex)
					{
						Logging.LogError(ex);
						license = null;
					}
				}
			}
			catch(Exception ex)
			{
				Logging.LogError(ex);
			}
			finally
			{
				/* 
                 * clean up to restore original license in case of license check failure,
                 * otherwise, the backupfile will not get deleted if the update is successful.
                 */
				if((license == null) || (license.SerialNumber == "TRIAL"))
				{
					if(wasRegistered && File.Exists(backupfilename))
					{
						File.Copy(backupfilename, filename, true);
						license = originalLicense;
					}
				}
			}
		}

               /// <summary>
               /// Removes the current registration and restores the default license.
               /// </summary>
               internal static void RemoveRegistration()
               {
                       try
                       {
                               if (license != null)
                               {
                                       // The key file is kept as a .licx backup next to the
                                       // original before it is deleted. The embedded default key
                                       // is then written in its place.
                                       string licenseFileName = Path.ChangeExtension(license.LicensePack.Location, ".licx");
                                       File.Copy(license.LicensePack.Location, licenseFileName, true);
                                       File.Delete(license.LicensePack.Location);
                                       CreateDefaultLicense();
                               }
                       }
                       catch (Exception ex)
                       {
                               Logging.LogError(ex);
                       }
               }

               internal static void CreateDefaultLicense()
               {
                       try
                       {
                               string licenseFileName = Path.Combine(Application.StartupPath, "Velrenor.lic");
                               // The default key ships as an embedded resource. If the stream is
                               // missing, no file is written and no error is logged.
                               Stream stream = typeof(Licensing).Assembly.GetManifestResourceStream("Velrenor.Velrenor.lic");
                               if (stream != null)
                               {
                                       StreamReader reader = new StreamReader(stream);
                                       using (StreamWriter writer = File.CreateText(licenseFileName))
                                       {
                                               writer.Write(reader.ReadToEnd());
                                       }
                               }
                       }
                       catch (Exception ex)
                       {
                               Logging.LogError(ex);
                       }
               }
		/// <summary>
		/// Checks for a valid license.
		/// </summary>
		private static void CheckForValidLicense()
		{
			lock(typeof(Licensing))
			{
				// Validation runs at most once per process, even if it failed. A later call does
				// not retry after the file on disk changes.
				if(validationPerformed == true)
				{
					return;
				}
				validationPerformed = true;
				try
				{
					License lic = null;
					if(LicenseManager.IsValid(typeof(IDE), IDE.Instance, out lic))
					{
						license = (ExtendedElroraLicense)lic;
					}
					else
					{
						// If no valid license is found, the default key file is written to disk,
						// but the static license field stays null.
						CreateDefaultLicense();
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Checks the install date and sets it if it hasn't been set.
		/// </summary>
		private static void CheckInstallDate()
		{
			try
			{
				// The first run stores today as the install date. Every class initialisation also
				// counts one session and records the last-used time.
				installDate = Globals.IsolatedSettings.GetProperty("InstallDate", DateTime.Today);
				userSessions = Globals.IsolatedSettings.GetProperty("SessionCount", 0);
				Globals.IsolatedSettings.SetProperty("SessionCount", userSessions + 1);
				Globals.IsolatedSettings.SetProperty("LastUsed", DateTime.Now);
			}
			catch(Exception ex)
			{
				Logging.LogError(ex);
			}
		}

		/// <summary>
		/// The static constructor runs before any member is used, so installDate is set before any
		/// trial calculation. If reading the settings fails, it stays DateTime.MinValue.
		/// </summary>
		static Licensing()
		{
			CheckInstallDate();
		}
	}

}
