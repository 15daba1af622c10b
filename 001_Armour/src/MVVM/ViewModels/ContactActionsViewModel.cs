/*
 * Exposes actions on one contact as bindable commands: opening a chat, starting an audio or video
 * call, and saving the contact through the contacts service. The constructor stores the three
 * services and then wraps each action in a RelayCommand. Each action reads the current Contact's
 * user URI and community and forwards them to the chat or call service. CanEdit and CanSave are
 * read from the contact's origin. Saving broadcasts a ContactAddedMessage on the default
 * weak-reference messenger.
 */
using Armour.Data;
using Armour.Interfaces;
using Armour.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows.Input;

namespace Armour.MVVM.ViewModels
{
	public class ContactActionsViewModel : ObservableObject
	{
        #region Fields
        private readonly IChatService chatService;
        private readonly ICallService callService;
        private readonly IContactsService contactsService;
        private Contact contact;
        #endregion


        #region Properties
        public Contact Contact
        {
            get
            {
                return contact;
            }
            set
            {
                SetProperty(ref contact, value);
            }
        }

        public bool CanEdit
        {
            get
            {
                // Read from Contact on every access, so Contact must be set before a view binds to
                // this property, or a null contact throws here.
                return Contact.Origin == ContactOrigin.Local;
            }
        }

        public bool CanSave
        {
            get
            {
                // Only contacts of Gdd origin are savable, which is what SaveContact does. A
                // contact is never both editable and savable, and another origin makes both false.
                return Contact.Origin == ContactOrigin.Gdd;
            }
        }


        /// <summary>
        /// A command to edit the current contact.
        /// </summary>
        public ICommand EditContactCommand { get; set; }
        
        void SaveContact()
        {
            contactsService.Add(contact);
            // The message goes out only after Add returns, so if Add throws, no listener is
            // notified.
            ContactAddedMessage message = new ContactAddedMessage();
            WeakReferenceMessenger.Default.Send(message);
        }

        /// <summary>
        /// A command to save the current contact.
        /// </summary>
        public ICommand SaveContactCommand { get; set; }
        #endregion


        #region Public Methods
        /// <summary>
        /// A command to start a chat.
        /// </summary>
        public ICommand MessageContactCommand { get; }

        void MessageContact()
        {
            chatService.OpenChat(Contact.User.Uri, Contact.User.Community);
        }

        /// <summary>
        /// A command to start an outgoing call.
        /// </summary>
        public ICommand CallContactCommand { get; }

        void CallContact()
        {
            // The last argument chooses video: false gives an audio call, while VideoCallContact
            // passes true.
            callService.Call(Contact.User.Uri, Contact.User.Community, false);
        }

        /// <summary>
        /// A command to start an outgoing video call.
        /// </summary>
        public ICommand VideoCallContactCommand { get; }

        void VideoCallContact()
        {
            callService.Call(Contact.User.Uri, Contact.User.Community, true);
        }
        #endregion


        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public ContactActionsViewModel(ICallService callService, IChatService chatService, IContactsService contactService, Contact contact)
        {
            this.callService = callService;
            this.chatService = chatService;
            this.contactsService = contactService;
            Contact = contact;

            // No CanExecute is given, so every command stays enabled, and each reads Contact when
            // run, not when built.
            MessageContactCommand = new RelayCommand(MessageContact);
            CallContactCommand = new RelayCommand(CallContact);
            VideoCallContactCommand = new RelayCommand(VideoCallContact);
            SaveContactCommand = new RelayCommand(SaveContact);
        }
		#endregion
	}
}
