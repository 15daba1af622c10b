/*
 * Declares the contact operations callers use, all in terms of Data.Contact; CliContactsService
 * implements it over the core store. Lookup pages by maxResultCount and offset.
 */
using Armour.Data;
using System.Collections.Generic;

namespace Armour.Interfaces
{
    public interface IContactsService
    {
        Contact GetContact(string uri, string community);

        Contact GetContact(long id);

        IEnumerable<Contact> GetContacts();

        Contact ConvertContact(Core.Contact contact);

        void ResolveContactType(ref Contact contact, CommunityDetails community);

        LookupContactResult Lookup(string searchText, int maxResultCount, int offset);

        bool Update(Contact contact);

        void Add(Contact contact);

        bool Delete(Contact platformContact);

        void Import();

        void UpdateContactsType();
    }
}
