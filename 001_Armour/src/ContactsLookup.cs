using System;
using System.Collections.Generic;

using Armour.Core;

namespace Armour
{
    /// <summary>
    /// Maps a number and community to the display name of the saved contact, so views need not
    /// query the contact store for every row. Raises Updated after each change.
    /// </summary>
    public class ContactsLookup
    {
        public event Action Updated;

        /// <summary>
        /// Keyed by "user_community", as in PresenceManager.
        /// </summary>
        private readonly Dictionary<string, string> names = new Dictionary<string, string>();
        private readonly object sync = new object();

        /// <summary>
        /// The manager is created before the core starts, so the cache is filled on first use.
        /// </summary>
        private bool isLoaded = false;

        public ContactsLookup()
        {
        }

        /// <summary>
        /// Returns the contact's display name, or the bare number when the user is not a saved
        /// contact.
        /// </summary>
        public string Resolve(UserData user)
        {
            if (user == null)
            {
                return string.Empty;
            }
            return TryResolve(user.URI, user.Community, out string name) ? name : user.URI;
        }

        public bool TryResolve(string number, string community, out string name)
        {
            lock (sync)
            {
                EnsureLoaded();
                return names.TryGetValue($"{number}_{community}", out name);
            }
        }

        /// <summary>
        /// Rebuilds the whole cache from the contact store.
        /// </summary>
        public void UpdateAll()
        {
            lock (sync)
            {
                Load();
            }
            Updated?.Invoke();
        }

        public void UpdateSingle(Contact contact)
        {
            if (contact?.User == null)
            {
                return;
            }

            lock (sync)
            {
                EnsureLoaded();
                SetName(contact);
            }
            Updated?.Invoke();
        }

        public void RemoveSingle(string number, string community)
        {
            lock (sync)
            {
                EnsureLoaded();
                names.Remove($"{number}_{community}");
            }
            Updated?.Invoke();
        }

        /// <summary>
        /// Empties the cache, as when every contact was removed.
        /// </summary>
        public void Clear()
        {
            lock (sync)
            {
                names.Clear();
                isLoaded = true;
            }
            Updated?.Invoke();
        }

        private void EnsureLoaded()
        {
            if (!isLoaded)
            {
                Load();
            }
        }

        private void Load()
        {
            names.Clear();
            var contacts = Meta.Core.Contacts?.GetContacts();
            if (contacts != null)
            {
                foreach (var contact in contacts)
                {
                    SetName(contact);
                }
                isLoaded = true;
            }
        }

        // A contact without a display name is left out, so it resolves to its number
        private void SetName(Contact contact)
        {
            var key = $"{contact.User.URI}_{contact.User.Community}";
            if (string.IsNullOrWhiteSpace(contact.DisplayName))
            {
                names.Remove(key);
            }
            else
            {
                names[key] = contact.DisplayName;
            }
        }
    }
}
