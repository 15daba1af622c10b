/*
 * Backs the contact editor. Edit loads a contact, its first organisation and an avatar, and
 * refreshes the community list; Edit must run before the OK, burn or avatar commands, since they
 * read Contact and Avatar. Saving resolves the contact type from the community details and
 * validates the number and name. It then stores or removes the avatar image file as needed, writes
 * back a one-item organisation list and, when the contacts service reports success, broadcasts
 * ContactChangedMessage with the contact id. Cancel only raises EditCancelled, so leaving edit
 * mode is up to the owner.
 */
using Armour.Data;
using Armour.Factories;
using Armour.Interfaces;
using Armour.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Armour.MVVM.ViewModels
{
    public class EditContactViewModel : ObservableObject
    {
        private const ulong SecondsInDay = 86400;
        private const ulong SecondsInHour = 3600;
        private const ulong SecondsInMinute = 60;

        private readonly IViewModelFactory viewModelFactory;
        private IContactsService contactService;
        private IKmsService kmsService;
        private readonly IImageService imageService;
        private readonly ISettingsService settingsService;

        /// <summary>
        /// Set by ChangeAvatar and reset by Edit; SaveContact touches the stored image only while
        /// this is set.
        /// </summary>
        private bool avatarIsDirty = false;
        private AvatarViewModel avatar;
        private BurnOptionsViewModel burnOptions;
        private Contact contact;
        private string organisation;
        private ObservableCollection<string> availableCommunities;
        private bool isNumberValid;
        private bool isNameValid;
        private bool messageBurnPopupOpen;

        public AvatarViewModel Avatar
        {
            get => avatar;
            set => SetProperty(ref avatar, value);
        }

        public BurnOptionsViewModel BurnOptions
        {
            get => burnOptions;
            set => SetProperty(ref burnOptions, value);
        }

        public Contact Contact
        {
            get => contact;
            set => SetProperty(ref contact, value);
        }

        public string Organisation
        {
            get => organisation;
            set => SetProperty(ref organisation, value);
        }

        public ObservableCollection<string> AvailableCommunities
        {
            get => availableCommunities;
            set => SetProperty(ref availableCommunities, value);
        }

        public bool IsNumberValid
        {
            get => isNumberValid;
            set => SetProperty(ref isNumberValid, value);
        }

        public bool IsNameValid
        {
            get => isNameValid;
            set => SetProperty(ref isNameValid, value);
        }

        public bool MessageBurnPopupOpen
        {
            get => messageBurnPopupOpen;
            set => SetProperty(ref messageBurnPopupOpen, value);
        }
                
        public ICommand CancelCommand { get; set; }
        public ICommand OKCommand { get; set; }
        public ICommand OpenMessageBurnPopupCommand { get; set; }
        public ICommand CloseMessageBurnPopupCommand { get; set; }
        public ICommand UpdateMessageBurnCommand { get; set; }
        public ICommand ChangeAvatarCommand { get; set; }
        public ICommand RefreshCommunitiesCommand { get; set; }

        public event EventHandler EditCancelled;

        public EditContactViewModel(IViewModelFactory viewModelFactory,
                                    IContactsService contactService,
                                    IKmsService kmsService,
                                    IImageService imageService,
                                    ISettingsService settingsService)
        {
            this.viewModelFactory = viewModelFactory;
            this.contactService = contactService;
            this.kmsService = kmsService;
            this.imageService = imageService;
            this.settingsService = settingsService;

            CancelCommand = new RelayCommand(Cancel);
            OKCommand = new RelayCommand(SaveContact);
            OpenMessageBurnPopupCommand = new RelayCommand(OpenMessageBurnPopup);
            CloseMessageBurnPopupCommand = new RelayCommand(() => MessageBurnPopupOpen = false);
            UpdateMessageBurnCommand = new RelayCommand(UpdateMessageBurn);
            ChangeAvatarCommand = new RelayCommand<string>(ChangeAvatar);
            RefreshCommunitiesCommand = new RelayCommand(RefreshCommunities);

            // Both flags start true, so they read as valid until the first save runs validation.
            IsNumberValid = true;
            IsNameValid = true;
        }

        public void Edit(Contact contact)
        {
            Contact = new Contact(contact);
            // Only the first organisation is edited, and SaveContact writes it back as a
            // single-item list that drops any others. An empty list gives null here.
            Organisation = Contact.Organisation.FirstOrDefault();
            Avatar = viewModelFactory.CreateAvatarViewModel(Contact, true);
            // Each edit starts with a clean flag, so an avatar change from an earlier cancelled
            // edit is not saved.
            avatarIsDirty = false;
            RefreshCommunities();
        }

        private void SaveContact()
        {
            // The contact field is passed by ref, so ResolveContactType may replace the instance
            // behind Contact without a change notification.
            var communityDetails = kmsService.GetCommunityDetails(contact.User.Community);
            contactService.ResolveContactType(ref contact, communityDetails);
            // Validation runs after type resolution, and a failure returns before any image file
            // or contact is written.
            if (!ValidateContact())
            {
                return;
            }

            if (avatarIsDirty)
            {
                // If the avatar has been changed:
                if (Avatar.Image == null)
                {
                    // Image has been deleted
                    if (!string.IsNullOrWhiteSpace(Contact.PhotoID))
                    {
                        // The old file is removed only if a photo id was recorded; PhotoID is
                        // cleared in either case.
                        imageService.RemoveAvatarImage(Contact.PhotoID);
                    }
                    Contact.PhotoID = string.Empty;
                }
                else
                {
                    // Image has been changed or added
                    if (string.IsNullOrWhiteSpace(Contact.PhotoID))
                    {
                        // A new GUID is created only when no photo id exists, so replacing an
                        // image overwrites the same file name.
                        Contact.PhotoID = Guid.NewGuid().ToString();
                    }
                    // A PhotoID of "abc" saves to abc.dat in the avatar folder, with 90 passed as
                    // the third argument.
                    string path = Path.Combine(settingsService.AvatarFolderPath, Contact.PhotoID + ".dat");
                    imageService.SaveImage(Avatar.Image, path, 90); 
                }
            }
            Contact.Organisation = new List<string>() { Organisation };
            // The change message is sent only when Update reports success. Its id lets
            // ContactViewModel leave edit mode for just this contact, while the contact list
            // rebuilds.
            if (contactService.Update(Contact))
            {
                var contactChangedMessage = new ContactChangedMessage(contact.Id);
                WeakReferenceMessenger.Default.Send(contactChangedMessage);
            }
        }

        /// <summary>
        /// Both flags are updated on every call. The number is valid when the user URI is not
        /// blank. The name is invalid only when honorifics are set with no first name, surname or
        /// alternative name, so prefix "Dr" alone fails. All name fields blank passes, and
        /// DisplayName then shows the URI.
        /// </summary>
        private bool ValidateContact()
        {
            IsNumberValid = !string.IsNullOrWhiteSpace(Contact.User.Uri);
            if (string.IsNullOrWhiteSpace(Contact.Name) &&
                string.IsNullOrWhiteSpace(Contact.Surname) &&
                string.IsNullOrWhiteSpace(Contact.AlternativeName) &&
                (!string.IsNullOrWhiteSpace(Contact.HonorificPrefix) || !string.IsNullOrWhiteSpace(Contact.HonorificSuffix)))
            {
                IsNameValid = false;
            }
            else
            {
                IsNameValid = true;
            }

            return IsNameValid && IsNumberValid;
        }

        private void ChangeAvatar(string parameter)
        {
            avatarIsDirty = true;
            // Any call marks the avatar dirty. "Clear" removes the image; any other parameter
            // opens the picker. A cancelled pick returns null and keeps the current image, which
            // the next save then writes again.
            if (parameter == "Clear")
            {
                Avatar.Image = null;
                return;
            }
        
            Avatar.Image = imageService.SelectAvatarImage(AvatarViewModel.MaximumAvatarSize) ?? Avatar.Image;
        }       

        private void OpenMessageBurnPopup()
        {
            // A new burn options view model is built from the contact each time the popup opens,
            // so changes left in a closed popup are discarded.
            BurnOptions = viewModelFactory.CreateBurnOptionsViewModel(Contact);
            MessageBurnPopupOpen = true;
        }

        private void RefreshCommunities()
        {
            AvailableCommunities = new ObservableCollection<string>(kmsService.GetAvailableCommunities());
        }

        private void Cancel()
        {
            EditCancelled?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateMessageBurn()
        {
            // An invalid burn time leaves the popup open and the contact unchanged.
            if (BurnOptions.IsBurnTimeValid)
            {
                MessageBurnPopupOpen = false;
                // Each part is widened to ulong before multiplying; 1 day, 2 hours and 30 minutes
                // give 86400 + 7200 + 1800 = 95400 seconds.
                ulong totalBurnSeconds =
                    (ulong) BurnOptions.Days * SecondsInDay +
                    (ulong) BurnOptions.Hours * SecondsInHour +
                    (ulong) BurnOptions.Minutes * SecondsInMinute;

                Contact.DefaultMessageBurnMode = BurnOptions.MessageBurnMode;

                if (Contact.DefaultMessageBurnMode == MessageBurnMode.Spoof)
                {
                    // No need for a burn time if bluffing.
                    Contact.DefaultMessageBurnTime = 0;
                }
                else
                {
                    Contact.DefaultMessageBurnTime = totalBurnSeconds;
                }
            }
        }
    }

}
