using System.Windows;

namespace Armour
{
    /// <summary>
    /// Edits the settings a user chooses. OK stores and saves them and applies them to the running
    /// application; Cancel and Escape change nothing.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();

            previewsCheck.IsChecked = Meta.Settings.ShowNotificationPreviews;
            shortcutWarningCheck.IsChecked = !Meta.Settings.DoNotShowShortcutWarning;
            spellCheck.IsChecked = Meta.Settings.UseSpellCheck;
            clipboardCheck.IsChecked = Meta.Settings.HasClipboardAccess;
            updatesCheck.IsChecked = !Meta.Settings.DisableUpdates;
            loggingCheck.IsChecked = Meta.Settings.IsLoggingEnabled;
        }

        private void SendLogs_Click(object sender, RoutedEventArgs e)
        {
            FeedbackHelper.Send(this);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Meta.Settings.ShowNotificationPreviews = previewsCheck.IsChecked == true;
            // Notifications read this setting only when they start, so it is passed on here.
            Meta.Notifications.ShowPreviews = Meta.Settings.ShowNotificationPreviews;

            Meta.Settings.DoNotShowShortcutWarning = shortcutWarningCheck.IsChecked != true;
            Meta.Settings.UseSpellCheck = spellCheck.IsChecked == true;
            Meta.Settings.HasClipboardAccess = clipboardCheck.IsChecked == true;

            var isLoggingEnabled = loggingCheck.IsChecked == true;
            if (isLoggingEnabled != Meta.Settings.IsLoggingEnabled)
            {
                // Starts or stops the core log the way Meta.Load and Meta.Stop do.
                Meta.Settings.IsLoggingEnabled = isLoggingEnabled;
                if (isLoggingEnabled)
                {
                    if (Meta.Core.Logging != null)
                    {
                        Meta.Core.Logging.Start();
                        Meta.SetupLogger();
                    }
                }
                else
                {
                    Meta.SetupLogger(false);
                    Meta.Core.Logging?.Stop();
                }
            }

            Meta.Settings.DisableUpdates = updatesCheck.IsChecked != true;

            Meta.Settings.Save();

            // Starts or stops the update timer for the new DisableUpdates value.
            (App.Self.MainWindow as MainWindow)?.SetupUpdater();

            DialogResult = true;
        }
    }
}
