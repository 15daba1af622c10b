/*
 * Tests the client's contacts service in two ways. One is a contact's round trip through add,
 * search, update and delete, kept in step with Meta.Lookup's name cache. The other is how
 * ResolveContactType picks System, Gateway or AAC from a community's type and role, given directly
 * or read from a communities.txt file in the client's Core folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Armour.CliServices;
using Armour.Data;
using Xunit;

namespace Armour.Tests
{
    public class ContactsTests
    {
        private const string Number = "447700900123";

        [Fact]
        public void ContactIsAddedFoundUpdatedAndDeleted()
        {
            Client.Start();
            // Client.Start sets no presence manager, so this test creates one before using the
            // contacts service.
            Meta.Presence = new PresenceManager();
            var service = new CliContactsService();

            service.Add(new Contact(0)
            {
                Name = "Ada",
                Surname = "Lovelace",
                User = new User(Number, Client.Community),
                Organisation = new List<string> { "Analytical Engines" },
                DefaultMessageBurnMode = MessageBurnMode.BurnAfterReading,
                DefaultMessageBurnTime = 3600,
                State = ContactState.KeySynchronised,
            });

            var stored = service.GetContact(Number, Client.Community);
            Assert.Equal("Ada", stored.Name);
            Assert.Equal("Analytical Engines", stored.Organisation.Single());
            Assert.Equal(MessageBurnMode.BurnAfterReading, stored.DefaultMessageBurnMode);
            // The literal is unsigned to match DefaultMessageBurnTime, so Assert.Equal compares
            // values of the same type.
            Assert.Equal(3600UL, stored.DefaultMessageBurnTime);
            Assert.Equal(ContactState.KeySynchronised, stored.State);
            Assert.Single(service.GetContacts());
            // The surname is found from a lower-case query, so matching ignores case; a name that
            // was never stored gives no results.
            Assert.Equal(1, service.Lookup("lovelace", -1, 0).ResultCount);
            Assert.Equal(0, service.Lookup("babbage", -1, 0).ResultCount);

            stored.Name = "Augusta";
            Assert.True(service.Update(stored));
            Assert.Equal("Augusta", service.GetContact(stored.Id).Name);
            // Meta.Lookup keeps its own copy of the names, so UpdateAll is called after the update
            // before TryResolve can return the new name.
            Meta.Lookup.UpdateAll();
            Assert.True(Meta.Lookup.TryResolve(Number, Client.Community, out string name));
            Assert.Contains("Augusta", name);

            Assert.True(service.Delete(stored));
            Assert.Null(service.GetContact(stored.Id));
            Assert.Empty(service.GetContacts());
            // After Delete the number no longer resolves, without another UpdateAll in between.
            Assert.False(Meta.Lookup.TryResolve(Number, Client.Community, out _));
        }

        [Fact]
        public void ContactTypeFollowsTheCommunity()
        {
            var service = new CliContactsService();
            // Builds a contact with the given user part and resolves its type for a community of
            // the given type and role.
            ContactType Resolve(string uri, CommunityDetails.CommunityType type, CommunityDetails.CommunityRole role)
            {
                var contact = new Contact(0) { User = new User(uri, Client.Community) };
                service.ResolveContactType(ref contact, new CommunityDetails { Type = type, Role = role });
                return contact.Type;
            }

            // A System community gives System for Admin and AAC for User. In an Internet community
            // "1" alone or "1+" followed by a number gives Gateway, but "12" does not. A Standard
            // community gives AAC even for "1" with Admin.
            Assert.Equal(ContactType.System, Resolve(Number, CommunityDetails.CommunityType.System, CommunityDetails.CommunityRole.Admin));
            Assert.Equal(ContactType.AAC, Resolve(Number, CommunityDetails.CommunityType.System, CommunityDetails.CommunityRole.User));
            Assert.Equal(ContactType.Gateway, Resolve("1", CommunityDetails.CommunityType.Internet, CommunityDetails.CommunityRole.User));
            Assert.Equal(ContactType.Gateway, Resolve("1+447700900123", CommunityDetails.CommunityType.Internet, CommunityDetails.CommunityRole.User));
            Assert.Equal(ContactType.AAC, Resolve("12", CommunityDetails.CommunityType.Internet, CommunityDetails.CommunityRole.User));
            Assert.Equal(ContactType.AAC, Resolve("1", CommunityDetails.CommunityType.Standard, CommunityDetails.CommunityRole.Admin));
        }

        [Fact]
        public void ContactTypeFollowsTheCommunitiesFile()
        {
            Client.Start();
            // Each line gives a community name, its type and its role; here gateway.test is
            // declared an Internet community with the User role.
            File.WriteAllText(Path.Combine(Client.Folder, "communities.txt"), "gateway.test Internet User\n");
            var service = new CliContactsService();
            ContactType Resolve(string community)
            {
                // As EditContactViewModel.SaveContact does
                var contact = new Contact(0) { User = new User("1", community) };
                // Community details come from CliKmsService, which the expected results show picks
                // up the file written above.
                service.ResolveContactType(ref contact, new CliKmsService().GetCommunityDetails(contact.User.Community));
                return contact.Type;
            }

            Assert.Equal(ContactType.Gateway, Resolve("gateway.test"));
            // A community not listed in the file resolves to AAC for the same user part "1".
            Assert.Equal(ContactType.AAC, Resolve(Client.Community));
        }
    }
}
