/*
 * Wraps one contact for the list and composes detail, action, edit, avatar and pill view models,
 * all built by the factory from the same Contact. It tracks edit mode: the edit command loads the
 * contact into the editor and sets IsEditing. Editing ends on the editor's cancel event, on a
 * ContactChangedMessage carrying this contact's id, or after a confirmed delete. Deleting asks for
 * confirmation, removes the contact through the contacts service and broadcasts
 * ContactDeletedMessage, which makes the contact list rebuild.
 */
using Armour.Data;
using Armour.Factories;
using Armour.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Windows;
using System.Windows.Input;
using Armour.Interfaces;
using Armour.Properties;

namespace Armour.MVVM.ViewModels
{
    public class ContactViewModel : ObservableObject, IDisposable
    {
        #region -  Private members -

        private readonly IContactsService contactService;

        private AvatarViewModel avatar;
        private ContactDetailViewModel details;
        private ContactActionsViewModel actions;
        private EditContactViewModel editDetails;
        private PillViewModel pill;
        private bool isEditing;

        #endregion

        #region -  Public CallBack Properties -
        public AvatarViewModel Avatar
        {
            get => avatar;
            set => SetProperty(ref avatar, value); 
        }

        public ContactDetailViewModel ContactDetails
        {
            get => details;
            set => SetProperty(ref details, value);
        }

        public ContactActionsViewModel ContactActions
        {
            get => actions;
            set
            {
                SetProperty(ref actions, value);
                // Every replacement of the actions view model receives this instance's edit
                // command, so invoking edit there starts editing this contact. The setter expects
                // a non-null value.
                actions.EditContactCommand = EditContactCommand;
            }
        }

        public EditContactViewModel EditContactDetails
        {
            get => editDetails;
            set => SetProperty(ref editDetails, value);
        }

        public PillViewModel Pill
        {
            get => pill;
            set => SetProperty(ref pill, value);
        }

        public bool IsEditing
        {
            get => isEditing;
            set => SetProperty(ref isEditing, value);
        }

        public ICommand EditContactCommand { get; }
        private void EditContact()
        {
            // The editor is loaded before IsEditing is raised, so the edit view already holds this
            // contact when it appears.
            EditContactDetails.Edit(ContactDetails.Contact);
            IsEditing = true;
        }

        public ICommand DeleteContactCommand { get; }
        private void DeleteContact()
        {
            var confirmationResult = MessageBox.Show(
                Resources.ConfirmContactDeleteMessage,
                Resources.ConfirmContactDeleteCaption,
                MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation);
                
            // Only a Yes answer deletes; No leaves the contact and the edit state untouched.
            if (confirmationResult == MessageBoxResult.Yes)
            {
                contactService.Delete(ContactDetails.Contact);
                IsEditing = false;
                // The message carries no id, and the contact list rebuilds completely on any
                // deletion.
                var contactDeletedMessage = new ContactDeletedMessage();
                WeakReferenceMessenger.Default.Send(contactDeletedMessage);
            }
        }

        #endregion

        #region -  Ctors -

        public ContactViewModel(IViewModelFactory viewModelFactory,
                                IContactsService contactService,
                                Contact contact,
                                string searchResult = ""
                                )
        {
            // This must be created before ContactActions is assigned, because that setter copies
            // the command into the actions view model; created later, it would pass null.
            EditContactCommand = new RelayCommand(EditContact);

            ContactDetails = viewModelFactory.CreateContactDetailViewModel(contact, searchResult);
            ContactActions = viewModelFactory.CreateContactActionsViewModel(contact);
            EditContactDetails = viewModelFactory.CreateEditContactViewModel();
            Avatar = viewModelFactory.CreateAvatarViewModel(contact, true);
            Pill = viewModelFactory.CreatePillViewModel(contact);

            WeakReferenceMessenger.Default.Register<ContactChangedMessage>(this, OnContactChangedMessageReceived);

            // Removing the handler first means it is never attached twice to the same editor;
            // Dispose removes it again.
            EditContactDetails.EditCancelled -= EditContactDetails_EditCancelled;
            EditContactDetails.EditCancelled += EditContactDetails_EditCancelled;

            DeleteContactCommand = new RelayCommand(DeleteContact);

            // The service is only read when the delete command runs, which is after construction.
            this.contactService = contactService;
        }

        public void Dispose()
        {
            // Detaches only the editor's cancel handler.
            EditContactDetails.EditCancelled -= EditContactDetails_EditCancelled;
        }

        #endregion

        #region -  Event Handlers -

        private void EditContactDetails_EditCancelled(object sender, EventArgs e)
        {
            IsEditing = false;
        }

        private void OnContactChangedMessageReceived(object recipient, ContactChangedMessage message)
        {
            // Matching is by contact id, so changes to other contacts leave this edit mode alone.
            if (ContactDetails.Contact.Id == message.ContactId)
            {
                IsEditing = false;
            }
        }

        #endregion
    }
}
