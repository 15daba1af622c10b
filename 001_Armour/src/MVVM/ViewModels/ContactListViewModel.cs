/*
 * Builds the list of contact view models from the contacts service, and also from the directory
 * service while search text is present. Every rebuild goes through FilterContacts, which runs from
 * the constructor, on each SearchText assignment and on the contact added, changed and deleted
 * messages. Each rebuild replaces FilteredContacts with a new collection sorted ascending by
 * display name. The reverse-sort command only broadcasts SortOrderChangedMessage, and this
 * instance reverses its current list when that message arrives. Messenger registrations are weak,
 * so they do not keep the instance alive.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Armour.CliServices;
using Armour.Data;
using Armour.Factories;
using Armour.Interfaces;
using Armour.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace Armour.MVVM.ViewModels
{
    public class ContactListViewModel : ObservableObject
    {
        private IViewModelFactory viewModelFactory;
        private IContactsService contactsService;
        private IGddService gddService;

        private IBssService bssService;

        /// <summary>
        /// Dependencies are stored before the messenger registrations and the first FilterContacts
        /// call, because filtering uses the contacts service and the factory.
        /// </summary>
        public ContactListViewModel(IViewModelFactory viewModelFactory, IContactsService contactsService, IBssService bssService,
            IGddService gddService)
        {
            this.viewModelFactory = viewModelFactory;
            this.contactsService = contactsService;
            this.gddService = gddService;
            this.bssService = bssService;
            FilteredContacts = new ObservableCollection<ContactViewModel>();
            ReverseSortOrderCommand = new RelayCommand(ReverseSortOrder);
            SearchDisplayToggleCommand = new RelayCommand(SearchDisplayToggle);
            // The search panel starts hidden; its setter is private, so only the toggle command
            // changes it.
            SearchDisplayVisibility = false;

            WeakReferenceMessenger.Default.Register<ContactChangedMessage>(this, OnContactChangedMessageReceived);
            WeakReferenceMessenger.Default.Register<SortOrderChangedMessage>(this, OnSortOrderChangedMessageReceived);
            WeakReferenceMessenger.Default.Register<ContactAddedMessage>(this, OnContactAddedMessageReceived);
            WeakReferenceMessenger.Default.Register<ContactDeletedMessage>(this, OnContactDeletedMessageReceived);

            FilterContacts();
        }

        private void OnContactDeletedMessageReceived(object recipient, ContactDeletedMessage message)
        {
            FilterContacts();
        }

        private void OnContactAddedMessageReceived(object recipient, ContactAddedMessage message)
        {
            FilterContacts();
        }

        private void OnSortOrderChangedMessageReceived(object recipient, SortOrderChangedMessage message)
        {
            // Reverses the current order instead of sorting again. A new collection is assigned so
            // that bindings see the change through the FilteredContacts notification. Any later
            // rebuild returns the list to ascending display-name order.
            IEnumerable<ContactViewModel> reversed = FilteredContacts.Reverse();
            FilteredContacts = new ObservableCollection<ContactViewModel>(reversed);
        }

        private void OnContactChangedMessageReceived(object recipient, ContactChangedMessage message)
        {
            FilterContacts();
        }

        #region -  Public CallBack Properties -

        private string searchText;
        public string SearchText
        {
            get => searchText;
            set
            {
                // FilterContacts sits outside SetProperty's change check, so every assignment
                // reruns it, even one with the same text.
                SetProperty(ref searchText, value);
                FilterContacts();
            }
        }

        private bool searchDisplayVisibility;
        public bool SearchDisplayVisibility
        {
            get => searchDisplayVisibility;
            private set => SetProperty(ref searchDisplayVisibility, value);
        }

        private string localResultText;
        public string LocalResultText
        {
            get => localResultText;
            private set => SetProperty(ref localResultText, value);
        }

        private string gddResultText;
        public string GddResultText
        {
            get => gddResultText;
            private set => SetProperty(ref gddResultText, value);
        }

        #endregion

        #region -  Public Properties -

        private ContactViewModel selectedContact;
        public ContactViewModel SelectedContact
        {
            get => selectedContact;
            set
            {
                // A change of selection is ignored while the currently selected contact is in edit
                // mode, so the contact being edited stays selected.
                var canSelect = true;
                if ((selectedContact != null) && selectedContact.IsEditing)
                {
                    canSelect = false;
                }

                if (canSelect)
                {
                    SetProperty(ref selectedContact, value);
                }
            }
        }

        /// <summary>
        /// Directory search counts as available only when the BSS service reports a version above
        /// 1.
        /// </summary>
        public bool IsGddAvailable => bssService.BssVersion > 1;

        private ObservableCollection<ContactViewModel> filteredContacts;
        public ObservableCollection<ContactViewModel> FilteredContacts
        {
            get => filteredContacts;
            set
            {
                SetProperty(ref filteredContacts, value);
            }
        }

        public ICommand NewContactCommand => ArmourCommands.NewContact;

        public ICommand SearchDisplayToggleCommand { get; }

        private void SearchDisplayToggle()
        {
            SearchDisplayVisibility = !SearchDisplayVisibility;
            // Toggling either way clears the search, which rebuilds the full list through the
            // SearchText setter, and then blanks both result counts.
            SearchText = string.Empty;
            LocalResultText = string.Empty;
            GddResultText = string.Empty;
        }

        public ICommand ReverseSortOrderCommand { get; }

        #endregion

        #region - Private Methods -

        /// <summary>
        /// Reorders nothing itself; the message it sends is handled by this instance's reverse
        /// handler and by any other registered receiver.
        /// </summary>
        private void ReverseSortOrder()
        {
            var sortOrderChangedMessage = new SortOrderChangedMessage();
            WeakReferenceMessenger.Default.Send(sortOrderChangedMessage);
        }

        private void FilterContacts()
        {
            // The result texts are cleared first so that they stay empty when there is no search.
            LocalResultText = string.Empty;
            GddResultText = string.Empty;

            var filteredContacts = new List<ContactViewModel>();
            if (string.IsNullOrWhiteSpace(searchText))
            {
                // With blank search text, every contact from the service is wrapped with an empty
                // search result.
                var contacts = contactsService.GetContacts();
                foreach (var contact in contacts)
                {
                    filteredContacts.Add(viewModelFactory.CreateContactViewModel(contact, ""));
                }
            }
            else
            {
                // Local lookup is called with -1 and 0, and directory lookup with 100 and 0.
                var localResult = contactsService.Lookup(searchText, -1, 0);
                // A count of 1 gives "Found 1 saved contact", while 0 or 3 take the plural "s".
                var suffix = localResult.ResultCount == 1 ? string.Empty : "s";
                LocalResultText = $"Found {localResult.ResultCount} saved contact{suffix}";
                var gddResult = gddService.Lookup(searchText, 100, 0);
                suffix = gddResult.ResultCount == 1 ? string.Empty : "s";
                GddResultText = $"Found {gddResult.ResultCount} directory contact{suffix}";

                if (localResult?.Contacts != null)
                {
                    foreach (var contact in localResult.Contacts)
                    {
                        filteredContacts.Add(viewModelFactory.CreateContactViewModel(contactsService.ConvertContact(contact.Contact), FormatSearchResult(contact)));
                    }
                }

                if (gddResult?.Contacts != null)
                {
                    foreach (var contact in gddResult.Contacts)
                    {
                        var gddContact = contactsService.ConvertContact(contact.Contact);
                        // Origin is set after conversion so that the detail view model's
                        // IsGddContact reports these as directory contacts.
                        gddContact.Origin = ContactOrigin.Gdd;
                        filteredContacts.Add(viewModelFactory.CreateContactViewModel(gddContact, FormatSearchResult(contact)));
                    }
                }
            }

            // Local and directory hits are merged into one list ordered by display name, so the
            // two sources interleave rather than group. OrderBy is stable, so equal names keep
            // local entries ahead of directory entries.
            FilteredContacts = new ObservableCollection<ContactViewModel>(
                filteredContacts.OrderBy(cvm => cvm.ContactDetails.DisplayName));
            Meta.Lookup.UpdateAll();
        }

        /// <summary>
        /// A single matched field gives "label: value": key "user_id" with value "123" gives
        /// "number: 123". Several fields list only their labels, as in "matches: community,
        /// organisation". A null or empty field list gives an empty string.
        /// </summary>
        private string FormatSearchResult(LookupContact lookupContact)
        {
            var result = string.Empty;
            if (lookupContact.MatchingFields?.Count == 1)
            {
                result = $"{TranslateMatchKey(lookupContact.MatchingFields[0].Key)}: {lookupContact.MatchingFields[0].Value}";
            }

            if (lookupContact.MatchingFields?.Count > 1)
            {
                result = $"matches: " + string.Join(", ",
                             lookupContact.MatchingFields.Select(kvp => TranslateMatchKey(kvp.Key)));
            }

            return result;
        }

        /// <summary>
        /// Maps lookup field keys to display labels; unknown keys are returned unchanged.
        /// </summary>
        private string TranslateMatchKey(string key)
        {
            switch (key)
            {
                case "community_id":
                    return "community";
                case "user_id":
                    return "number";
                case "org":
                    return "organisation";
                default:
                    return key;
            }
        }


        #endregion
    }
}
