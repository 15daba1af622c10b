using System;
using System.Windows;

namespace Armour
{
    /// <summary>
    /// Asks for a password: the storage password at start-up and the password of an encrypted
    /// link. ShowDialog returns true only through OK; Password then holds what was typed.
    /// </summary>
    public partial class PasswordQueryWindow : Window
    {
        private bool validationEnabled;

        public string Prompt
        {
            get { return promptText.Text; }
            set { promptText.Text = value; }
        }

        /// <summary>
        /// When set, OK stays disabled while the password is empty.
        /// </summary>
        public bool ValidationEnabled
        {
            get { return validationEnabled; }
            set
            {
                validationEnabled = value;
                Validate();
            }
        }

        public string Password { get; private set; }

        public PasswordQueryWindow()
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
            okButton.IsEnabled = !validationEnabled || passwordBox.Password.Length > 0;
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
