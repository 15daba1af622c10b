using System;
using System.Windows;

namespace Armour
{
    /// <summary>
    /// Asks for a new password twice. OK is enabled only when the password has at least
    /// Meta.MinimumPasswordLength characters and the confirmation matches it.
    /// </summary>
    public partial class NewPasswordWindow : Window
    {
        public string Prompt
        {
            get { return promptText.Text; }
            set { promptText.Text = value; }
        }

        public string Password { get; private set; }

        public NewPasswordWindow()
        {
            InitializeComponent();

            Validate();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            passwordBox.Focus();
        }

        private void Validate()
        {
            if (passwordBox.Password.Length < Meta.MinimumPasswordLength)
            {
                hintText.Text = $"The password must be at least {Meta.MinimumPasswordLength} characters long.";
                okButton.IsEnabled = false;
            }
            else if (passwordBox.Password != confirmBox.Password)
            {
                hintText.Text = "The passwords do not match.";
                okButton.IsEnabled = false;
            }
            else
            {
                hintText.Text = string.Empty;
                okButton.IsEnabled = true;
            }
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            Validate();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Password = passwordBox.Password;

            // Setting DialogResult closes the modal dialog; Cancel and Escape leave it false.
            DialogResult = true;
        }
    }
}
