using System;
using System.Windows;
using System.Windows.Input;
using Armour.Core;

namespace Armour
{
    /// <summary>
    /// The new-chat launcher: opens a chat with a typed number and community, or with each
    /// contact picked from the list. WindowManager keeps a single instance.
    /// </summary>
    public partial class ChatterBoxWindow : Window
    {
        public ChatterBoxWindow()
        {
            InitializeComponent();

            // The communities this device may reach are offered; another can still be typed.
            communityBox.ItemsSource = Meta.Core.AvailableCommunities;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // True leaves the user's own contact out of the list.
            contacts.Load(true);
        }

        private void Chat_Click(object sender, RoutedEventArgs e)
        {
            var number = numberBox.Text.Trim();
            var community = communityBox.Text.Trim();

            // A typed target comes first; without one the picked contacts are opened. Nothing
            // happens when neither is given.
            if (!string.IsNullOrEmpty(number) && !string.IsNullOrEmpty(community))
            {
                Close();
                Meta.Windows.OpenChat(number, community);
            }
            else if (contacts.HasSelection)
            {
                var selection = contacts.GetSelection();

                Close();
                foreach (Contact contact in selection)
                {
                    Meta.Windows.OpenChat(contact.User.URI, contact.User.Community);
                }
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }
    }
}
