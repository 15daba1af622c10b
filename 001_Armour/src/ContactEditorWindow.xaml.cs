using System.Windows;
using System.Windows.Controls;
using Armour.Core;

namespace Armour
{
    /// <summary>
    /// Edits a contact's names, number, community, organisation and role. The caller copies the
    /// values into a contact with Apply after ShowDialog returns true; OK needs a number and a
    /// community.
    /// </summary>
    public partial class ContactEditorWindow : Window
    {
        public string Number
        {
            get { return numberBox.Text.Trim(); }
            set { numberBox.Text = value; }
        }

        public string Community
        {
            get { return communityBox.Text.Trim(); }
            set { communityBox.Text = value; }
        }

        public ContactEditorWindow()
        {
            InitializeComponent();

            // The communities this device may reach are offered; another can still be typed.
            communityBox.ItemsSource = Meta.Core.AvailableCommunities;

            Validate();
        }

        public ContactEditorWindow(Contact contact)
            : this()
        {
            nameBox.Text = contact.Name;
            surnameBox.Text = contact.Surname;
            preferredNameBox.Text = contact.PreferredName;
            Number = contact.User.URI;
            Community = contact.User.Community;
            organisationBox.Text = contact.OrganizationName;
            roleBox.Text = contact.RoleName;
        }

        /// <summary>
        /// Copies the edited values into the given contact; its other fields are left as they are.
        /// </summary>
        public void Apply(Contact contact)
        {
            contact.Name = nameBox.Text.Trim();
            contact.Surname = surnameBox.Text.Trim();
            contact.PreferredName = preferredNameBox.Text.Trim();
            contact.User = new UserData(Number, Community);
            contact.OrganizationName = organisationBox.Text.Trim();
            contact.RoleName = roleBox.Text.Trim();
        }

        private void Validate()
        {
            okButton.IsEnabled = !string.IsNullOrEmpty(Number) && !string.IsNullOrEmpty(Community);
        }

        private void Identity_TextChanged(object sender, TextChangedEventArgs e)
        {
            Validate();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
