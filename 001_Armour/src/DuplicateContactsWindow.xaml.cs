/*
 * Dialog that records, in Selection, which of three duplicate-contact import preferences matches
 * the checked option, then closes with DialogResult true.
 */
using System.Windows;
using Armour.Core;

namespace Armour
{
    public partial class DuplicateContactsWindow : Window
    {
        /// <summary>
        /// Stays UpdateMissingFields if the window closes without Continue, or if Continue is
        /// clicked while no option is checked.
        /// </summary>
        public ContactsImportPreference Selection { get; private set; } = ContactsImportPreference.UpdateMissingFields;

        public DuplicateContactsWindow()
        {
            InitializeComponent();
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            if (checkUpdate.IsChecked == true)
            {
                Selection = ContactsImportPreference.UpdateMissingFields;
            }
            else if (checkSkip.IsChecked == true)
            {
                Selection = ContactsImportPreference.SkipDuplicate;
            }
            else if (checkReplace.IsChecked == true)
            {
                Selection = ContactsImportPreference.ReplaceDuplicate;
            }

            DialogResult = true;
            Close();
        }
    }
}
