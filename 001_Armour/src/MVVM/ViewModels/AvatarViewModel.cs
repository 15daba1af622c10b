using Armour.Data;
using Armour.Interfaces;
using Armour.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Text;
using System.Windows.Media.Imaging;
 
namespace Armour.MVVM.ViewModels
{
	/// <summary>
	/// An avatar image with presence state that follows presence messages.
	/// </summary>
	public class AvatarViewModel : ObservableObject
	{
        #region Fields
        private readonly IImageService imageService;
        private Contact contact;
        private BitmapSource image;
        private bool isOnline;
        private bool showPresence;
        private bool isWhitelisted;
        #endregion


        #region Properties
        /// <summary>
        /// A size limit in pixels exposed for callers; nothing in this class uses it.
        /// </summary>
        public static int MaximumAvatarSize
        {
            get
            {
                return 512;
            }
        }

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


        /// <summary>
        /// The avatar image itself.
        /// </summary>
        public BitmapSource Image
        {
            get
            {
                return image;
            }
            set
            {
                SetProperty(ref image, value);
            }
        }


        /// <summary>
        /// Indicates whether the presence indicator on the avatar should be green, the contact is available.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                return isOnline;
            }
            set
            {
                SetProperty(ref isOnline, value);
            }
        }


        /// <summary>
        /// Indicates that presence should be shown. This will show a presence icon if the presence is offline, or nothing if it's online. If this property if false, another icon will be shown instead depending on the contact's origin.
        /// </summary>
        public bool ShowPresence
        {
            get
            {
                return showPresence;
            }
            set
            {
                SetProperty(ref showPresence, value);
            }
        }


        /// <summary>
        /// Indicates that the contact was auto-registered from the GDD.
        /// </summary>
        public bool ShowGddIcon
        {
            get
            {
                // The origin icon replaces the presence indicator, so it shows only when presence
                // is hidden.
                return Contact.Origin == ContactOrigin.Gdd && !showPresence;
            }
        }


        /// <summary>
        /// Indicates that the contact was locally added by the user.
        /// </summary>
        public bool ShowLocalIcon
        {
            get
            {
                return Contact.Origin == ContactOrigin.Local && !showPresence;
            }
        }

        public bool IsWhitelisted
        {
            get { return isWhitelisted; }
            set { SetProperty(ref isWhitelisted, value); }
        }

        public string Monogram
        {
            get
            {
                if (Contact != null)
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrWhiteSpace(Contact.Name))
                    {
                        // Takes the first characters of the name and surname. For example, "Ann"
                        // and "Lee" give "AL".
                        sb.Append(Contact.Name[0]);
                    }
                    if (!string.IsNullOrWhiteSpace(Contact.Surname))
                    {
                        sb.Append(Contact.Surname[0]);
                    }

                    var result = sb.ToString();
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        return result;
                    }

                    // Fallback on alternative names
                    if (!string.IsNullOrWhiteSpace(Contact.AlternativeName))
                    {
                        // Only one character is used from the alternative name.
                        return Contact.AlternativeName[0].ToString();
                    }
                }

                // Fallback on a single #
                return @"#";
            }
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Parameterless constructor.
        /// </summary>
        public AvatarViewModel()
        {
            // Leaves the image service unset and Contact null, so the Contact-based properties
            // other than Monogram would throw.
            Contact = null;
        }


        /// <summary>
        /// The default constructor.
        /// </summary>
        public AvatarViewModel(IPresenceService presenceService, IImageService imageService, Contact contact, bool showPresence = true)
        {
            this.imageService = imageService;
            Contact = contact;
            // The contact must be non-null; the image, presence and registration below all read
            // it.
            Image = imageService.GetAvatarImage(Contact.PhotoID);
            IsOnline = presenceService.IsOnline(Contact.User.Uri, Contact.User.Community);
            ShowPresence = showPresence;
            // The messenger holds the registration weakly, so it does not keep this view model
            // alive by itself.
            WeakReferenceMessenger.Default.Register<PresenceChangedMessage>(this, OnPresenceChanged);
        }
        #endregion

        private void OnPresenceChanged(object recipient, PresenceChangedMessage message)
        {
            if (message == null)
            {
                return;
            }

            // A presence update applies only when both the URI and community match this contact.
            if (Contact.User.Uri == message.UId && Contact.User.Community == message.Community)
            {
                IsOnline = message.IsOnline;
            }
        }

        internal void OnViewLoaded()
        {
            // Evaluated on view load rather than in the constructor, so the whitelist state is
            // current when the view appears.
            IsWhitelisted = CoreHelper.IsWhitelisted(contact.User.Community);
        }
    }
}
