/*
 * Adapts the contact store reached through Meta.Core.Contacts to IContactsService by translating
 * between the core Contact model and the Data.Contact model that callers use. Reads convert core
 * records outward through the public ConvertContact. Writes convert a Data.Contact back through
 * the private overload, which starts from the stored core record so that fields it does not map
 * are kept. Add and Delete also update presence tracking in Meta.Presence and the lookup cache in
 * Meta.Lookup. Import refreshes those before notifying listeners through the messenger.
 */
using Armour.Core;
using Armour.Data;
using Armour.Interfaces;
using Armour.Messaging;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using Contact = Armour.Data.Contact;

namespace Armour.CliServices
{
    public class CliContactsService : IContactsService
    {
        /// <summary>
        /// Returns null when the store has no record for this uri and community pair, because
        /// ConvertContact passes a null record through as null.
        /// </summary>
        public Armour.Data.Contact GetContact(string uri, string community)
        {
            var data = Meta.Core.Contacts.GetContact(new Armour.Core.UserData(uri, community));
            return ConvertContact(data);
        }

        public Armour.Data.Contact GetContact(long id)
        {
            var data = Meta.Core.Contacts.GetContact(id);
            return ConvertContact(data);
        }

        /// <summary>
        /// Never returns null: a null result from the store gives an empty list, and otherwise each
        /// core record is converted in the order the store enumerates them.
        /// </summary>
        public IEnumerable<Data.Contact> GetContacts()
        {
            var contacts = new List<Data.Contact>();

            var data = Meta.Core.Contacts.GetContacts();
            if (data != null)
            {
                foreach (var c in data)
                {
                    contacts.Add(ConvertContact(c));
                }
            }
            return contacts;
        }

        /// <summary>
        /// Maps a core record to a Data.Contact field by field. Any enum value without its own case
        /// falls back to a default (burn mode None, state NotArmour, type Normal, purpose
        /// NotColleague), so an unmatched core value is mapped rather than rejected.
        /// </summary>
        public Armour.Data.Contact ConvertContact(Armour.Core.Contact contact)
        {
            if (contact == null) return null;

            // The single core organization name is wrapped in a one-element list. A null name
            // still gives a list holding one null entry, which the reverse conversion reads back
            // with FirstOrDefault.
            var org = new List<string> { contact.OrganizationName };

            Data.MessageBurnMode loadedBurnMode;
            switch (contact.DefaultMessageBurnMode)
            {
                case Core.MessageBurnMode.BurnBeforeLeaving:
                    loadedBurnMode = Data.MessageBurnMode.BurnBeforeLeaving;
                    break;
                case Core.MessageBurnMode.BurnAfterReading:
                    loadedBurnMode = Data.MessageBurnMode.BurnAfterReading;
                    break;
                default:
                    loadedBurnMode = Data.MessageBurnMode.None;
                    break;
            }

            Data.ContactState loadedState;
            switch (contact.State)
            {

                case Core.ContactState.NotArmour:
                    loadedState = Data.ContactState.NotArmour;
                    break;
                case Core.ContactState.KeyTransferPending:
                    loadedState = Data.ContactState.KeyTransferPending;
                    break;
                case Core.ContactState.ExchangeKey:
                    loadedState = Data.ContactState.ExchangeKey;
                    break;
                case Core.ContactState.KeyFingerprintSend:
                    loadedState = Data.ContactState.KeyFingerprintSend;
                    break;
                case Core.ContactState.KeySynchronised:
                    loadedState = Data.ContactState.KeySynchronised;
                    break;
                case Core.ContactState.KeyUpdateNeeded:
                    loadedState = Data.ContactState.KeyUpdateNeeded;
                    break;
                case Core.ContactState.KeyRevoked:
                    loadedState = Data.ContactState.KeyRevoked;
                    break;
                case Core.ContactState.SelfIdentity:
                    loadedState = Data.ContactState.SelfIdentity;
                    break;
                default:
                    loadedState = Data.ContactState.NotArmour;
                    break;
            }

            Data.ContactType contactType;
            switch (contact.Type)
            {
                case Core.ContactType.System:
                    contactType = Data.ContactType.System;
                    break;
                case Core.ContactType.AAC:
                    contactType = Data.ContactType.AAC;
                    break;
                case Core.ContactType.Gateway:
                    contactType = Data.ContactType.Gateway;
                    break;
                default:
                    contactType = Data.ContactType.Normal;
                    break;
            }

            // The core ID goes into the constructor, and the reverse conversion later uses that Id
            // to find the stored record again.
            return new Data.Contact(contact.ID)
            {
                Name = contact.Name,
                Surname = contact.Surname,
                AlternativeName = contact.PreferredName,
                User = new Data.User(contact.User.URI, contact.User.Community),
                PhotoID = contact.PhotoID,
                Organisation = org,
                Role = contact.RoleName,
                HonorificPrefix = contact.HonorificPrefix,
                HonorificSuffix = contact.HonorificSuffix,
                DefaultMessageBurnTime = contact.DefaultMessageBurnTime,
                DefaultMessageBurnMode = loadedBurnMode,
                IsFavourite = contact.IsFavourite,
                Purpose = (contact.Purpose == Core.ContactPurpose.Colleague ? Data.ContactPurpose.Colleague : Data.ContactPurpose.NotColleague),
                State = loadedState,
                Type = contactType
            };
        }

        /// <summary>
        /// Converts a Data.Contact back into a core record; Contact is aliased to
        /// Armour.Data.Contact above. The overloads differ only by parameter type, and this one
        /// throws on null where the other returns null.
        /// </summary>
        private Armour.Core.Contact ConvertContact(Contact contact)
        {
            if (contact == null)
            {
                throw new ArgumentNullException(nameof(contact));
            }

            Core.MessageBurnMode loadedBurnMode;
            switch (contact.DefaultMessageBurnMode)
            {
                case Data.MessageBurnMode.BurnBeforeLeaving:
                    loadedBurnMode = Core.MessageBurnMode.BurnBeforeLeaving;
                    break;
                case Data.MessageBurnMode.BurnAfterReading:
                    loadedBurnMode = Core.MessageBurnMode.BurnAfterReading;
                    break;
                default: // means Data.MessageBurnMode.None:
                    loadedBurnMode = Core.MessageBurnMode.None;
                    break;
            }

            // Starting from the stored record, looked up by Id, keeps any core fields this method
            // does not assign. When no record exists, a fresh core Contact is filled instead, and
            // its ID is not set here.
            Core.Contact data = Meta.Core.Contacts.GetContact(contact.Id);
            if (data == null)
            {
                data = new Core.Contact();
            }

            data.Name = contact.Name;
            data.Surname = contact.Surname;
            data.PreferredName = contact.AlternativeName;
            data.User = new Core.UserData(contact.User.Uri, contact.User.Community);
            data.PhotoID = contact.PhotoID;
            // Only the first organisation is kept and an empty list stores null; for example, a
            // list of two names keeps the first and drops the second.
            data.OrganizationName = contact.Organisation.FirstOrDefault();
            data.RoleName = contact.Role;
            data.HonorificPrefix = contact.HonorificPrefix;
            data.HonorificSuffix = contact.HonorificSuffix;
            data.DefaultMessageBurnTime = contact.DefaultMessageBurnTime;
            data.DefaultMessageBurnMode = loadedBurnMode;
            data.IsFavourite = contact.IsFavourite;
            // Any purpose other than Colleague collapses to NotColleague.
            data.Purpose = (contact.Purpose == Data.ContactPurpose.Colleague ? Core.ContactPurpose.Colleague : Core.ContactPurpose.NotColleague);
            switch (contact.State)
            {
                case Data.ContactState.NotArmour:
                    data.State = Core.ContactState.NotArmour;
                    break;
                case Data.ContactState.KeyTransferPending:
                    data.State = Core.ContactState.KeyTransferPending;
                    break;
                case Data.ContactState.ExchangeKey:
                    data.State = Core.ContactState.ExchangeKey;
                    break;
                case Data.ContactState.KeyFingerprintSend:
                    data.State = Core.ContactState.KeyFingerprintSend;
                    break;
                case Data.ContactState.KeySynchronised:
                    data.State = Core.ContactState.KeySynchronised;
                    break;
                case Data.ContactState.KeyUpdateNeeded:
                    data.State = Core.ContactState.KeyUpdateNeeded;
                    break;
                case Data.ContactState.KeyRevoked:
                    data.State = Core.ContactState.KeyRevoked;
                    break;
                case Data.ContactState.SelfIdentity:
                    data.State = Core.ContactState.SelfIdentity;
                    break;
                default:
                    data.State = Core.ContactState.NotArmour;
                    break;
            }

            switch (contact.Type)
            {
                case Data.ContactType.System:
                    data.Type = Core.ContactType.System;
                    break;
                case Data.ContactType.AAC:
                    data.Type = Core.ContactType.AAC;
                    break;
                case Data.ContactType.Gateway:
                    data.Type = Core.ContactType.Gateway;
                    break;
                default:
                    data.Type = Core.ContactType.Normal;
                    break;
            }

            return data;
        }

        /// <summary>
        /// Passes the search straight to the core store; paging by maxResultCount and offset is not
        /// checked here.
        /// </summary>
        public LookupContactResult Lookup(string searchText, int maxResultCount, int offset)
        {
            return Meta.Core.Contacts.Lookup(searchText, maxResultCount, offset);
        }

        public bool Update(Data.Contact contact)
        {
            // Goes through the private overload, so a null contact throws ArgumentNullException
            // before the store is touched.
            var cr = ConvertContact(contact);

            return Meta.Core.Contacts.Update(cr);
        }

        /// <summary>
        /// The store may change cr through the ref parameter, but that reaches only the local core
        /// object, not the caller's Data.Contact. Presence for the contact's user is added after
        /// the store call for every contact added.
        /// </summary>
        public void Add(Armour.Data.Contact contact)
        {
            var cr = ConvertContact(contact);

            Meta.Core.Contacts.Add(ref cr);
            Meta.Presence.Add(new Core.UserData(contact.User.Uri, contact.User.Community));
        }

        /// <summary>
        /// A null contact returns false without touching any store.
        /// </summary>
        public bool Delete(Data.Contact contact)
        {
            if (contact == null) { return false; }

            var result = Meta.Core.Contacts.Remove(contact.Id);

            // Presence is removed only when the passed-in contact's state is not NotArmour; the
            // state of the stored record is not checked. The lookup entry is removed in every
            // case, and the returned value reflects only the store removal.
            if (contact.State != Data.ContactState.NotArmour)
            {
                var userData = new Core.UserData(contact.User.Uri, contact.User.Community);
                Meta.Presence.Remove(userData);
            }

            Meta.Lookup.RemoveSingle(contact.User.Uri, contact.User.Community);
            return result;
        }

        public void Import()
        {
            // Runs the three refresh steps in this order and then sends one ContactAddedMessage on
            // WeakReferenceMessenger.Default, which only recipients registered for that message
            // type receive.
            Meta.Lookup.UpdateAll();
            Meta.Contacts.RaiseContactChanged();
            Meta.Contacts.UpdateRegistrations();

            var message = new ContactAddedMessage();
            WeakReferenceMessenger.Default.Send(message);
        }

        /// <summary>
        /// Sets contact.Type from the community and the contact's uri. An admin role in a System
        /// community always gives System. Otherwise an Internet community gives Gateway for the uri
        /// "1" or any uri starting "1+", such as "1+23". Everything else, including a System
        /// community with a non-admin role, gives AAC.
        /// </summary>
        public void ResolveContactType(ref Armour.Data.Contact contact, Data.CommunityDetails community)
        {
            var uri = contact.User.Uri;

            //If system community and admin, always a system contact
            if (community.Type == Data.CommunityDetails.CommunityType.System && community.Role == Data.CommunityDetails.CommunityRole.Admin)
            {
                contact.Type = Data.ContactType.System;
            }
            else
            {
                if (community.Type == Data.CommunityDetails.CommunityType.Internet)
                {
                    if (uri == "1" || uri.StartsWith("1+"))
                    {
                        contact.Type = Data.ContactType.Gateway;
                        // The early return keeps the AAC assignment below from overwriting
                        // Gateway.
                        return;
                    }
                }
                contact.Type = Data.ContactType.AAC;
            }
        }

        /// <summary>
        /// Delegates entirely to the core store; nothing is converted or returned.
        /// </summary>
        public void UpdateContactsType()
        {
            Meta.Core.Contacts.UpdateContactsType();
        }
    }
}
