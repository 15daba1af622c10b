#region Using Directives

using System;
using System.Runtime.InteropServices;
using System.Windows;
using Armour.Core;
using Armour.CliServices;
using Armour.Factories;
using Armour.Interfaces;
using Armour.Services;
using Microsoft.Extensions.DependencyInjection;
using Armour.MVVM.ViewModels;

#endregion Using Directives

namespace Armour
{
	public partial class App : Application
	{
		// ========================================================================
		// CONSTRUCTORS

		public App()
		{
			// Configure services.
			Services = ConfigureServices();
			// Services is assigned first, so Self.Services already holds the built provider when
			// Meta receives it.
			Meta.InjectServices(Self.Services);
		}

		// ========================================================================
		// PROPERTIES

		public static App Self => Current as App;

		public IServiceProvider Services { get; }

		// ========================================================================
		// PRIVATE METHODS

		private static IServiceProvider ConfigureServices()
		{
			var services = new ServiceCollection();

			services.AddSingleton<IViewModelFactory, ViewModelFactory>();
			services.AddSingleton<IChatService, CliChatService>();
			services.AddSingleton<ICallService, CliCallService>();
			services.AddSingleton<IContactsService, CliContactsService>();
			services.AddSingleton<IBssService, CliBssService>();
			services.AddSingleton<IGddService, CliGddService>();
			services.AddSingleton<IKmsService, CliKmsService>();
			services.AddSingleton<ISettingsService, CliSettingsService>();
			services.AddSingleton<IPresenceService, CliPresenceService>();
			services.AddSingleton<IImageService, ImageService>();
			services.AddSingleton<IAppInfoService, AppInfoService>();
			services.AddSingleton<IWindowService, WindowService>();
			services.AddSingleton<ISoundService, SoundService>();
			services.AddTransient<ContactDetailViewModel>();
			services.AddTransient<AvatarViewModel>();
			services.AddTransient<ContactViewModel>();
			services.AddTransient<ContactDetailViewModel>();
			services.AddTransient<ContactActionsViewModel>();
			services.AddTransient<EditContactViewModel>();
			services.AddTransient<ContactListViewModel>();
			services.AddTransient<AboutViewModel>();
			services.AddTransient<PillViewModel>();

			return services.BuildServiceProvider();
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// isStorageInitialised and isBootstrapCompleted stay false when their stage fails. If
			// either is false, startup ends in Shutdown instead of the main window.
			var isStorageInitialised = false;
			var isBootstrapCompleted = false;
			var activationWasUsed = false;

			// Setup branding.
			BrandingHelper.Setup();

			// Show splash window immediately, if not in autostart mode.
			// Try to initialise the storage.
			// Try to retrieve and validate BSS object.

			SplashWindow splashWindow = null;

			// In autostart mode no splash is shown and splashWindow stays null, hence the
			// null-conditional Close below.
			if (!Meta.IsAutostarted)
			{
				splashWindow = new SplashWindow();
				splashWindow.Show();
			}

			var isfirstRun = false;
			if (Meta.Core.Mediator.IsStorageInitialised())
			{
				string password = null;
				var crowbar = false;

				// If we have a password stored in the settings, try to perform the crowbar trick.
				if (!string.IsNullOrEmpty(Meta.Settings.Crowbar))
				{
					// The Crowbar value is unprotected with InstallationID as the second argument.
					// A non-blank result is tried without prompting.
					password = DataProtectionHelper.UnprotectBASE64String(
						Meta.Settings.Crowbar, Meta.Settings.InstallationID);
					crowbar = !string.IsNullOrWhiteSpace(password);
				}

				// The only exits are a successful open and a dismissed or empty prompt. The latter
				// leaves storage uninitialised.
				while (true)
				{
					// Request password from the user.
					if (password == null)
					{
						var passwordQueryWindow = new PasswordQueryWindow
						{
							Title = Meta.AppName,
							Prompt = "Please enter your security password:",
							ValidationEnabled = true,
							ShowInTaskbar = true
						};
						if (passwordQueryWindow.ShowDialog() == true && !string.IsNullOrEmpty(passwordQueryWindow.Password))
						{
							password = passwordQueryWindow.Password;
						}
						else
						{
							break;
						}
					}

					if (Meta.Settings.PreviousVersion != null)
					{
						// If we are upgrading from a version of the application prior to 4.0.0, the derived key needs
						// updating. To do that, the salt value and the derived key in the database need to be updated with
						// the stored legacy salt.

						const int VERSION_PATCH = 4;
						// The migration runs at most once, because success fills DatabaseSalt and
						// empties DatabaseSaltLegacy, so the condition is false afterwards. For
						// example, PreviousVersion 3 with a blank DatabaseSalt and a legacy salt
						// set migrates, but PreviousVersion 4 does not.
						if (Meta.Settings.PreviousVersion.Value < VERSION_PATCH
							&& !string.IsNullOrEmpty(password)
							&& string.IsNullOrWhiteSpace(Meta.Settings.DatabaseSalt)
							&& !string.IsNullOrWhiteSpace(Meta.Settings.DatabaseSaltLegacy))
						{
							var result = Meta.Core.Mediator.UpdateToNewDerivedKeys(password, Meta.Settings.DatabaseSaltLegacy);
							switch (result)
							{
								case StorageInitialisationResult.Success:
									// Success. Use legacy salt from now on.
									Meta.Settings.DatabaseSalt = Meta.Settings.DatabaseSaltLegacy;
									Meta.Settings.DatabaseSaltLegacy = string.Empty;
									Meta.Settings.Save();
									break;

								case StorageInitialisationResult.DatabaseUpdateSaltAlreadyPresent:
									// Upgrade may have been applied previously. Use legacy salt from now on.
									Meta.Settings.DatabaseSalt = Meta.Settings.DatabaseSaltLegacy;
									Meta.Settings.DatabaseSaltLegacy = string.Empty;
									break;

								default:
									// In case of errors, force password prompt next time.
									password = null;
									if (crowbar)
									{
										crowbar = false;
										Meta.Settings.Crowbar = string.Empty;
									}
									break;
							}
						}
					}

					// The upgrade above must run first, because the key is derived from
					// DatabaseSalt, which a successful upgrade replaces.
					if (!string.IsNullOrEmpty(password))
					{
						// Attempt to initialise the storage
						var masterKey = Meta.Core.Mediator.GenerateMasterKey(password, Meta.Settings.DatabaseSalt);
						// InitialiseStorage is only called once TestStorageSecurity accepts the
						// key.
						if (Meta.Core.Mediator.TestStorageSecurity(masterKey)
							&& Meta.Core.Mediator.InitialiseStorage(masterKey) == StorageInitialisationResult.Success)
						{
							// Success! We can carry on with our normal life.
							isStorageInitialised = true;
							break;
						}
						else if (crowbar)
						{
							// If we got here with the crowbar trick, it means the stored password doesn't work any
							// longer. Disable the crowbar and try again.
							crowbar = false;
							// The password is kept, so the next pass retries it as a typed
							// password. A second failure shows "Incorrect password!" and then
							// prompts.
							Meta.Settings.Crowbar = string.Empty;
						}
						else
						{
							// Invalid password. Start over.
							password = null;
							MessageBox.Show("Incorrect password!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
						}
					}
				}
			}
			else
			{
				// First time use.
				isfirstRun = true;
				var newPasswordWindow = new NewPasswordWindow
				{
					Prompt = $"Please create a password for {Meta.AppName}.\nIf you forget your password, you will need to reinstall the app.",
					ShowInTaskbar = true
				};
				// Cancelling here leaves storage uninitialised, which ends in Shutdown.
				if (newPasswordWindow.ShowDialog() == true)
				{
					// Attempt to create the storage.
					var salt = Meta.Core.Mediator.CreateSalt();
					var masterKey = Meta.Core.Mediator.GenerateMasterKey(newPasswordWindow.Password, salt);
					if (Meta.Core.Mediator.InitialiseStorage(masterKey) == StorageInitialisationResult.Success)
					{
						// Success! Save the salt for later.
						Meta.Settings.DatabaseSalt = salt;
						// The salt is saved only after the store is created. Later starts
						// regenerate the key from this same DatabaseSalt.
						Meta.Settings.Save();

						isStorageInitialised = true;
					}
					else
					{
						MessageBox.Show($"Failed to initialise the storage.", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
					}
				}
			}

			// If we have an initialised storage, try to obtain the BSS.
			if (isStorageInitialised)
			{
				Meta.Load();
				if (Meta.Core.BSS != null)
				{
					if (!Meta.Core.BSS.IsBootstrapCompleted())
					{
						// Create an Installation ID if we don't have one yet.
						if (string.IsNullOrWhiteSpace(Meta.Settings.InstallationID))
						{
							// Besides activation, this ID is the second argument used to unprotect
							// the Crowbar value at the next start.
							Meta.Settings.InstallationID = StringHelper.GenerateUUID();
							Meta.Settings.Save();
						}

						// The bootstrap isn't completed yet. Launch the activation window.
						var activationWindow = new ActivationWindow();
						if (activationWindow.ShowDialog() == true)
						{
							// Activation suceeded, so save the Installation ID setting.
							activationWasUsed = true;
							Meta.Settings.Save();

							// Check if we have enough BSS data to start CMD in client mode.
							Meta.Connect.CheckCMDState(isfirstRun);
						}
						else
						{
							MessageBox.Show($"Activation cancelled.\n{Meta.AppName} will now exit.", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
						}
					}

					// This is checked again rather than as an else, since a successful activation
					// above may have completed the bootstrap.
					if (Meta.Core.BSS.IsBootstrapCompleted())
					{
						// We can now save the installation ID.
						isBootstrapCompleted = true;
						Meta.Core.Mediator.InstallationID = Meta.Settings.InstallationID;
						Meta.Core.KMS.ToString();
					}
				}

				// This runs whenever storage opened, even if the bootstrap is still incomplete and
				// the app is about to shut down.
				var contactsService = Self.Services.GetService<IContactsService>();
				if (contactsService != null)
				{
                    contactsService.UpdateContactsType();
                }
			}

			// Close splash window.
			splashWindow?.Close();

			// Validation passed?
			if (isBootstrapCompleted && Meta.Core.Validate())
			{
				// Yes, so we may start C&C.
				if (activationWasUsed)
				{
					// Initialise commodines with server info.
					Meta.Init();
				}
				else
				{
					// Activate existing commodines.
					Meta.Activate();
				}

				// Log this session start.
				Meta.Log($"Application starting: {DateTimeOffset.Now}");

				// Register the application for restart.
				WinAPI.Kernel.RegisterApplicationRestart(null, 0);

				// Start the main window.
				var mainWindow = new MainWindow();
				// Assigned before Show so that the ShutdownMode set below applies to this window.
				MainWindow = mainWindow;
				mainWindow.Init();
				mainWindow.Show();

				if (Meta.IsAutostarted)
				{
					// Hide main window, if in autostart mode.
					mainWindow.Hide();
				}

				// Shut down when the main window closes.
				ShutdownMode = ShutdownMode.OnMainWindowClose;
			}
			else
			{
				// No, validation failed.
				Shutdown();
			}
        }

		private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
		{
			Meta.Shutdown();
		}

		private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			// 0x800401D0 CLIPBRD_E_CANT_OPEN
			// The clipboard may be locked by another process; this must not bring the application down.
			if (e.Exception is COMException ce && ce.ErrorCode == unchecked((int)0x800401D0))
			{
				// Only this error is marked handled. Every other exception is logged below and
				// left unhandled, so the default dispatcher crash still follows.
				e.Handled = true;
			}

			// Log unhandled exceptions.
			Meta.Log($">> {DateTimeOffset.Now} >>\n{e.Exception.ToString()}\n<< END");
		}
	}
}
