using System.Collections.Generic;

namespace Armour.Data
{
    /// <summary>
    /// The app-side contact record the view models show and edit. CliContactsService maps it to
    /// and from the core's <see cref="Armour.Core.Contact" />.
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// The core store's id of the contact.
        /// </summary>
        public long Id { get; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public string AlternativeName { get; set; }

        public User User { get; set; }

        public string PhotoID { get; set; }

        public List<string> Organisation { get; set; } = new List<string>();

        public string Role { get; set; }

        public string HonorificPrefix { get; set; }

        public string HonorificSuffix { get; set; }

        /// <summary>
        /// The default burn time in seconds.
        /// </summary>
        public ulong DefaultMessageBurnTime { get; set; }

        public MessageBurnMode DefaultMessageBurnMode { get; set; }

        public bool IsFavourite { get; set; }

        public ContactPurpose Purpose { get; set; }

        public ContactState State { get; set; }

        public ContactType Type { get; set; }

        /// <summary>
        /// Where the contact comes from; contacts read from the local store are Local.
        /// </summary>
        public ContactOrigin Origin { get; set; }

        public Contact(long id)
        {
            Id = id;
        }

        /// <summary>
        /// Copies every field, including the user and the organisation list, so editing the copy
        /// leaves the source untouched.
        /// </summary>
        public Contact(Contact contact) : this(contact.Id)
        {
            Name = contact.Name;
            Surname = contact.Surname;
            AlternativeName = contact.AlternativeName;
            User = contact.User != null ? new User(contact.User.Uri, contact.User.Community) : null;
            PhotoID = contact.PhotoID;
            Organisation = new List<string>(contact.Organisation);
            Role = contact.Role;
            HonorificPrefix = contact.HonorificPrefix;
            HonorificSuffix = contact.HonorificSuffix;
            DefaultMessageBurnTime = contact.DefaultMessageBurnTime;
            DefaultMessageBurnMode = contact.DefaultMessageBurnMode;
            IsFavourite = contact.IsFavourite;
            Purpose = contact.Purpose;
            State = contact.State;
            Type = contact.Type;
            Origin = contact.Origin;
        }
    }
}
