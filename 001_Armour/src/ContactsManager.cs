using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

using Armour.Core;

namespace Armour
{
    /// <summary>
    /// Keeps local contact storage, presence subscriptions and the UI lookup in step, and raises
    /// ContactsChanged after each change.
    /// </summary>
    public class ContactsManager
    {
        public event Action ContactsChanged;

        public ContactsManager()
        {
        }

        public void Add(ref Contact contact)
        {
            // Stores the contact first so it has its stored form before presence and lookup use
            // it.
            Meta.Core.Contacts.Add(ref contact);

            // NOTE: This has no effect until the next login.
            // This is because the Presence Service will refuse to save new
            // contacts until the next login. Although normally rare, this may
            // occur if the user closes the app before it has logged in.
            Meta.Presence.Add(contact.User);

            // Update lookup to add new contact to UI system
            Meta.Lookup.UpdateSingle(contact);

            // Raised even when the presence subscription does not take effect yet.
            RaiseContactChanged();
        }

        public bool Remove(Contact contact)
        {
            // NOTE the call to remove also removes from presence.
            var success = RemoveContact(contact);
            // Raised whether or not removal succeeded.
            RaiseContactChanged();
            return success;
        }

        public void Remove(List<Contact> contacts)
        {
            // Null or empty input raises no change event.
            if (contacts == null || contacts.Count < 1)
            {
                return;
            }

            foreach (var contact in contacts)
            {
                RemoveContact(contact);
            }
            // One change event for the whole batch rather than one per contact.
            RaiseContactChanged();
        }

        /// <summary>
        /// Removes contacts and rollsback groups.
        /// </summary>
        public void RemoveAll()
        {
            // First unsubscribe from presence
            var contacts = Meta.Core.Contacts.GetContacts();
            // Contacts are read before removal so their users can still be unsubscribed
            // afterwards.
            Meta.Core.Contacts.RemoveAllLocalContacts();
            foreach (var contact in contacts)
            {
                // Contacts with state None never had a subscription, so no unsubscribe is sent.
                if (contact.State != ContactState.None)
                    Meta.Presence.Remove(contact.User);
            }

            // Update the lookup
            Meta.Lookup.Clear();

            RaiseContactChanged();
        }

        public string FindAvatar(string number, string community)
        {
            var contact = Meta.Core.Contacts.GetContact(new UserData(number, community));
            // The avatar path is built from PhotoID; whether the file exists is not checked.
            if (contact != null && !string.IsNullOrEmpty(contact.PhotoID))
            {
                return System.IO.Path.Combine(Meta.AppFolderAvatars, $"{contact.PhotoID}.dat");
            }
            return null;
        }

        /// <summary>
        /// Discovers and returns the burn defaults for the contact.
        /// </summary>
        /// <remarks>
        /// If a contact is not found, or there are no associated defaults, values returned are 2 and 0.
        /// This will hint to the caller to use their own settings.
        /// </remarks>
        public (MessageBurnMode mode, ulong seconds) FindBurnDefaults(string number, string community)
        {
            var contact = Meta.Core.Contacts.GetContact(new UserData(number, community));
            if (contact == null)
            {
                // An unknown contact returns Default and 0 seconds, telling the caller to use its
                // own settings.
                return (MessageBurnMode.Default, 0);
            }
            return (contact.DefaultMessageBurnMode, contact.DefaultMessageBurnTime);
        }

        /// <summary>
        /// Checks for a contact with the supplied number/community.
        /// </summary>
        public bool Exists(string number, string community)
        {
            return Meta.Core.Contacts.Exists(new UserData(number, community));
        }

        /// <summary>
        /// Checks whether a Contact object with the supplied number/community can be found.
        /// </summary>
        public bool HasContact(string number, string community)
        {
            var contact = Meta.Core.Contacts.GetContact(new UserData(number, community));
            return contact != null;
        }

        public bool Update(Contact contact, bool propagate = true)
        {
            if (contact != null)
            {
                // NOTE: Contact failure will not update associated state bits. Acceptable design choice for caution.
                var success = Meta.Core.Contacts.Update(contact);
                // With propagate false, as the presence handlers call it, only storage is updated;
                // no re-subscribe, lookup refresh or change event follows.
                if (success && propagate)
                {
                    // Refresh XMPP
                    if (contact.Purpose != ContactPurpose.Sticky)
                    {
                        // Sticky contacts are never subscribed to presence.
                        Meta.Presence.Add(contact.User);
                    }

                    // Update Lookup to propagate update through UI
                    Meta.Lookup.UpdateSingle(contact);

                    RaiseContactChanged();
                }
                return success;
            }
            return false;
        }

        /// <summary>
        /// Opens the editing window for the given Contact.
        /// </summary>
        public bool Edit(Contact contact, Window parentWindow = null)
        {
            bool success = false;
            if (contact != null)
            {
                var dlg = new ContactEditorWindow(contact)
                {
                    Owner = parentWindow ?? App.Self.MainWindow
                };
                if (dlg.ShowDialog() == true)
                {
                    success = true;
                    dlg.Apply(contact);
                    // Update is called after Apply so the edited values are stored and propagated.
                    this.Update(contact);
                }
            }
            return success;
        }

        /// <summary>
        /// Update presence subscriptions for all contacts without a presence state.
        /// </summary>
        public void UpdateRegistrations()
        {
            var contacts = Meta.Core.Contacts.GetContacts();
            foreach (var contact in contacts)
            {
                // Only contacts with no presence state are subscribed; those already Added or
                // Subscribed are left unchanged.
                if (contact.State == ContactState.None)
                {
                    Meta.Presence.Add(contact.User);
                }
            }
        }

        internal void RaiseContactChanged()
        {
            // ContactsChanged always runs on the UI thread, and synchronously; if there is no App
            // instance, no event is raised.
            App.Self?.Dispatcher.Invoke(() =>
            {
                this.ContactsChanged?.Invoke();
            });
        }

        private bool RemoveContact(Contact contact)
        {
            bool success = false;

            if (contact != null)
            {
                // Remove contact.
                success = Meta.Core.Contacts.Remove(contact.ID);

                // NOTE: This has no effect until the next login.
                // This is because the Presence Service will refuse to delete contacts until the next login.
                // Although normally rare, this may occur if the user closes the app before it has logged in.
                // Fortunately, the contact list is updated regularly during Presence polling operations, so the
                // excess contacts will be cleaned up from the list with the next login.
                if (contact.State != ContactState.None)
                    Meta.Presence.Remove(contact.User);

                // Remove from UI lookup
                Meta.Lookup.RemoveSingle(contact.User.URI, contact.User.Community);
            }

            return success;
        }
    }
}
