/*
 * Holds one contact for display, together with the search-match text and an avatar built by the
 * view-model factory at construction. The origin flags, ShowPreferredName and DisplayName are
 * computed from the contact on each read. They raise no change notifications of their own, so
 * bindings see new values only when Contact itself is replaced. The origin flags read Contact
 * without a null check, so they expect a contact to be set.
 */
using Armour.Data;
using Armour.Factories;
using Armour.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using System.Windows;

namespace Armour.MVVM.ViewModels
{
    public class ContactDetailViewModel : ObservableObject
    {
        #region -  Private members -

        private Contact contact;
        private AvatarViewModel avatarViewModel;

        private string searchResult;

        #endregion

        #region -  Public CallBack Properties -

        public Contact Contact
        {
            get => contact;
            set => SetProperty(ref contact, value);
        }

        public bool IsGddContact => Contact.Origin == ContactOrigin.Gdd;
        public bool IsLocalContact => Contact.Origin == ContactOrigin.Local;

        public AvatarViewModel Avatar
        {
            get => avatarViewModel;
            set => SetProperty(ref avatarViewModel, value);
        }

        public string SearchResult
        {
            get => searchResult;
            set => SetProperty(ref searchResult, value);
        }

        #endregion

        #region -  Public Properties -

        /// <summary>
        /// True only when an alternative name exists and at least one of first name or surname is
        /// present. For example, alternative "Bob" with name "Robert" gives true, while alternative
        /// "Bob" alone gives false, because DisplayName then already shows the alternative name.
        /// </summary>
        public bool ShowPreferredName
        {
            get
            {
                if (!string.IsNullOrEmpty(contact?.AlternativeName))
                {
                    if (string.IsNullOrEmpty(contact?.Name))
                    {
                        return !string.IsNullOrEmpty(contact?.Surname);
                    }

                    return true;
                }

                return false;
            }
        }
 
        public string DisplayName
        {
            get
            {
                if (contact == null)
                {
                    return string.Empty;
                }
                // Joining with a space and then trimming drops the separator when a part is
                // missing: name "Ann" with no surname gives "Ann", and both missing gives an empty
                // string.
                var actualNameParts = (contact.Name + " " + contact.Surname).Trim();

                var name = string.IsNullOrEmpty(actualNameParts) 
                    ? contact.AlternativeName?.Trim() 
                    : actualNameParts;

                if (!string.IsNullOrEmpty(name))
                {
                    // Honorifics wrap the chosen name, so prefix "Dr", name "Ann Lee" and an empty
                    // suffix give "Dr Ann Lee" after trimming.
                    return (contact.HonorificPrefix + " " + name + " " + contact.HonorificSuffix).Trim();
                }
                // With no name parts at all, the user URI is shown, even when honorifics are set.
                return contact.User.Uri;
            }
        }

        #endregion

        #region -  Ctors -
        public ContactDetailViewModel()
        {
        }

        public ContactDetailViewModel(IViewModelFactory viewModelFactory, Contact contact, string searchResult = "")
        {
            Contact = contact;
            SearchResult = searchResult;
            // A blank or whitespace search result is passed to the avatar factory as true, and any
            // other text as false.
            Avatar = viewModelFactory.CreateAvatarViewModel(Contact, string.IsNullOrWhiteSpace(searchResult));
        }

        #endregion
    }
}
