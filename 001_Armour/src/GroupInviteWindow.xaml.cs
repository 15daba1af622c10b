using System.Windows;
using Armour.Core;

namespace Armour
{
    /// <summary>
    /// Asks whether to accept a pending group invitation. ShowDialog returns true once Accept or
    /// Decline is chosen and Selection tells which; "Decide later" and Escape return false.
    /// </summary>
    public partial class GroupInviteWindow : Window
    {
        public enum Result
        {
            Accept,
            Decline
        }

        public Result Selection { get; private set; }

        public GroupInviteWindow(string number, string community, string subject)
        {
            InitializeComponent();

            var group = "\"" + (string.IsNullOrEmpty(subject) ? "Untitled" : subject) + "\"";

            // A room with no known owner gives no inviter to name.
            if (string.IsNullOrEmpty(number))
            {
                invitationText.Text = "You have an invitation to join group " + group;
            }
            else
            {
                invitationText.Text = Meta.Lookup.Resolve(new UserData(number, community)) + " has invited you to join group " + group;
            }
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            Selection = Result.Accept;
            DialogResult = true;
        }

        private void Decline_Click(object sender, RoutedEventArgs e)
        {
            Selection = Result.Decline;
            DialogResult = true;
        }
    }
}
