/*
 * Shows the About dialog with the app name, display version and the current update channel, and
 * offers a link that opens the licences window. Channel text is filled in once the window source
 * is ready and again whenever the channel changes. Under Armour branding, a hidden Left Ctrl +
 * Right Shift + digit shortcut sets or clears a saved update-feed override.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Armour
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Fills the labels once the window source exists, after InitializeComponent has
            // created the named elements.
            versionText.Text = $"{Shared.Data.AppName} {Shared.Data.VersionForDisplay}";
            UpdateChannelText();
        }

        private void UpdateChannelText()
        {
            // Angle brackets mark an active override. Square brackets mark a non-production
            // channel chosen without an override. Production with no override shows nothing.
            if (Meta.Settings.UpdateFeedOverride != null)
            {
                // Show that there's an override in place
                channelText.Text = $"<{Meta.Settings.UpdateFeed.ToString().ToLowerInvariant()}>";
            }
            else
            {
                // Just show the current channel, but hide the 'production' channel
                if (Meta.Settings.UpdateFeed == SettingsManager.UpdateChannel.Production)
                {
                    channelText.Text = string.Empty;
                }
                else
                {
                    channelText.Text = $"[{Meta.Settings.UpdateFeed.ToString().ToLowerInvariant()}]";
                }
            }
        }

        private void Licences_Click(object sender, RoutedEventArgs e)
        {
            Meta.Windows.LaunchLicences();
        }

        private void AboutWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Marks the key as handled so Escape goes no further before the window closes.
                e.Handled = true;
                Close();
            }
            else if (Meta.Branding == AppBranding.Armour &&
                     Keyboard.IsKeyDown(Key.RightShift) &&
                     Keyboard.IsKeyDown(Key.LeftCtrl) &&
                     (e.Key >= Key.D1 && e.Key <= Key.D9))
            {
                // Stays null for D7–D9, so those keys clear the override rather than pick a
                // channel.
                SettingsManager.UpdateChannel? newChannel = null;

                switch (e.Key)
                {
                    case Key.D1:
                        newChannel = SettingsManager.UpdateChannel.Production;
                        break;
                    case Key.D2:
                        newChannel = SettingsManager.UpdateChannel.Test;
                        break;
                    case Key.D3:
                        newChannel = SettingsManager.UpdateChannel.Partners;
                        break;
                    case Key.D4:
                        newChannel = SettingsManager.UpdateChannel.Sales;
                        break;
                    case Key.D5:
                        newChannel = SettingsManager.UpdateChannel.Demo;
                        break;
                    case Key.D6:
                        newChannel = SettingsManager.UpdateChannel.QA;
                        break;
                }

                // Only a real change saves settings and shows a message, so pressing the same
                // digit twice does nothing the second time. For example, with a Test override,
                // pressing 8 sets null, saves, and reports a reset to UpdateFeed.
                if (Meta.Settings.UpdateFeedOverride != newChannel)
                {
                    // D1 stores Production as an explicit override, which is not the same as
                    // clearing it.
                    Meta.Settings.UpdateFeedOverride = newChannel;
                    Meta.Settings.Save();

                    // Refreshes the label right away so the dialog reflects the saved value before
                    // the message box blocks.
                    UpdateChannelText();

                    if (Meta.Settings.UpdateFeedOverride != null)
                    {
                        MessageBox.Show(
                            string.Format("Update channel was changed to {0}",
                                Meta.Settings.UpdateFeedOverride.Value), Meta.AppName,
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(
                            string.Format("Update channel was reset to {0}",
                                Meta.Settings.UpdateFeed), Meta.AppName,
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
        }
    }
}
