/*
 * Lists whitelisted contacts in a multi-select list and returns the picked ones as Contact
 * objects. A host sets IsSelfContained, calls one of the Load overloads to fill Contacts (which
 * the list shows through DataContext), then reads GetSelection. Each selection change raises
 * notifications for the two computed selection properties, so bindings to HasSelection and
 * SelectedItemsCount stay current.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Armour.Core;

namespace Armour
{
    public partial class ContactPicker : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compares a nullable count, so it is false while contactList is not yet created;
        /// SelectedItemsCount falls back to 0 in the same case.
        /// </summary>
        public bool HasSelection => contactList?.SelectedItems.Count > 0;

        public int SelectedItemsCount => contactList?.SelectedItems.Count ?? 0;

        public ObservableCollection<ContactPreview> Contacts { get; set; } = new ObservableCollection<ContactPreview>();

        /// <summary>
        /// Read as each preview is built, so it must be set before Load; true turns off the global
        /// display-name lookup.
        /// </summary>
        public bool IsSelfContained { get; set; }

        public ContactPicker()
        {
            InitializeComponent();

            DataContext = this;
        }

        public List<Contact> GetSelection()
        {
            List<Contact> result = new List<Contact>();

            foreach (object item in contactList.SelectedItems)
            {
                if (item is ContactPreview preview)
                {
                    result.Add(preview.Contact);
                }
            }

            return result;
        }

        /// <summary>
        /// Appends to Contacts without clearing it. A contact is skipped when it is not
        /// whitelisted, when it is self and excludeSelf is set, or when it is a gateway and
        /// excludeGateways is set. With the defaults, self stays in and gateways drop out.
        /// </summary>
        public void Load(bool excludeSelf = false, bool excludeGateways = true)
        {
            foreach (Contact contact in Meta.Core.Contacts.GetContacts())
            {
                if (!CoreHelper.IsWhitelisted(contact))
                {
                    continue;
                }

                if (excludeSelf && contact.IsSelf())
                {
                    continue;
                }

                if (excludeGateways && contact.Purpose == ContactPurpose.Gateway)
                {
                    continue;
                }

                Contacts.Add(new ContactPreview(contact, !IsSelfContained));
            }
        }

        /// <summary>
        /// Adds the given contacts as they are, with none of the filters of the other overload.
        /// </summary>
        public void Load(List<Contact> contacts)
        {
            foreach (Contact contact in contacts)
            {
                Contacts.Add(new ContactPreview(contact, !IsSelfContained));
            }
        }

        public void SelectAll()
        {
            contactList.SelectAll();
        }

        /// <summary>
        /// Both properties are computed from the list and have no setters, so this handler is what
        /// tells bindings they changed.
        /// </summary>
        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasSelection)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedItemsCount)));
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            contactList.SelectAll();
        }

        private void ClearSelection_Click(object sender, RoutedEventArgs e)
        {
            contactList.SelectedItems.Clear();
        }

        public class ContactPreview
        {
            public Contact Contact { get; private set; }

            public string FirstLine { get; private set; }

            public string SecondLine { get; private set; }

            public bool IsChecked { get; set; }

            /// <summary>
            /// Chooses the text from three sources in falling preference: a name from the global
            /// lookup, then the contact's own DisplayName, then the raw URI over the community. For
            /// example, with no resolved name and a blank DisplayName, URI u1 in community c1 shows
            /// u1 above c1.
            /// </summary>
            public ContactPreview(Contact source, bool useGlobalLookup)
            {
                Contact = source;

                if (useGlobalLookup)
                {
                    if (Meta.Lookup.TryResolve(source.User.URI, source.User.Community, out string displayName))
                    {
                        FirstLine = displayName;
                        SecondLine = $"{source.User.URI} @ {source.User.Community}";

                        return;
                    }
                }

                if (!string.IsNullOrWhiteSpace(Contact.DisplayName))
                {
                    FirstLine = Contact.DisplayName;
                    SecondLine = $"{source.User.URI} @ {source.User.Community}";

                    return;
                }

                FirstLine = source.User.URI;
                SecondLine = source.User.Community;
            }
        }
    }
}
