using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Collections.Generic;

using CommunityToolkit.Mvvm.Messaging;
using Armour.Messaging;
using Armour.Core;

namespace Armour
{
    /// <summary>
    /// Manages XMPP presences updates and last seen timestamps.
    /// </summary>
    public class PresenceManager
    {
        /// <summary>
        /// Raised when the connectivity status of a specific contact changes.
        /// </summary>
        public event Action Updated;

        /// <summary>
        /// Keyed by "user_community", for example "123_abc"; the same key shape is used in every
        /// lookup here. Core events change it on their own thread while the UI reads it, so it is
        /// used under its own lock.
        /// </summary>
        private readonly Dictionary<string, ContactStateData> contacts;

        public PresenceManager()
        {
            // Core event handlers are bound for the object's lifetime and never unbound.
            this.contacts = new Dictionary<string, ContactStateData>();

            // Bind events.
            Meta.Core.Handler.OnContactRequest += CoreHandler_OnContactRequest;
            Meta.Core.Handler.OnContactAdded += CoreHandler_OnContactAdded;
            Meta.Core.Handler.OnContactSubscribed += CoreHandler_OnContactSubscribed;
            Meta.Core.Handler.OnContactRemoved += CoreHandler_OnContactRemoved;
            Meta.Core.Handler.OnContactPresence += CoreHandler_OnContactPresence;

            Meta.Core.Handler.OnContactList += CoreHandler_OnContactList;
            Meta.Core.Handler.OnContactLastSeen += CoreHandler_OnContactLastSeen;

            // Reset contacts list on disconnect.
            Meta.Connect.XMPPConnectionStateChanged += Connect_XMPPConnectionStateChanged;
        }

        /// <summary>
        /// Indicates whether a particular contact is currently online or not.
        /// </summary>
        public bool IsOnline(string user, string community)
        {
            // Untracked contacts report offline.
            lock (contacts)
            {
                if (contacts.TryGetValue($"{user}_{community}", out ContactStateData state))
                {
                    return state.IsOnline;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the locally approximated last seen time for a contact.
        /// </summary>
        public DateTime? GetLastSeen(string user, string community)
        {
            lock (contacts)
            {
                if (contacts.TryGetValue($"{user}_{community}", out ContactStateData state))
                {
                    return state.LastSeen;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the last seen text for a contact.
        /// </summary>
        public string GetStatusText(string user, string community)
        {
            // Returns Available or Offline, based on current contact availability knowledge.
            string statusText = null;
            // An untracked contact gives an empty string, not "Offline".
            if (IsTracked(user, community))
            {
                if (IsOnline(user, community))
                {
                    statusText = "Online";
                }
                else
                {
                    var lastSeen = GetLastSeen(user, community);
                    if (lastSeen.HasValue)
                    {
                        string timestamp;
                        // Today shows only the short time, as in "14:05"; older dates add the
                        // short date.
                        if (lastSeen.Value.Date == DateTime.Today)
                        {
                            timestamp = lastSeen.Value.ToString("t"); // Time
                        }
                        else
                        {
                            timestamp = lastSeen.Value.ToString("g"); // Date and Time
                        }
                        statusText = "Last seen on " + timestamp;
                    }
                    else
                    {
                        // With no last-seen time known, a request is sent and the text stays empty
                        // until the reply arrives through OnContactLastSeen.
                        this.UpdateLastSeen(new UserData(user, community));
                    }
                }
            }
            return statusText ?? string.Empty;
        }

        /// <summary>
        /// Registers to subscribe to a particular contact's availability notifications.
        /// </summary>
        public void Add(UserData user)
        {
            // Invalid users are skipped silently.
            if (user.IsValid())
            {
                Meta.Core.XMPP.AddContact(user);
            }
        }

        /// <summary>
        /// Unregisters to subscribe from contacts availability notifications.
        /// </summary>
        public void Remove(UserData user)
        {
            Meta.Core.XMPP.RemoveContact(user);
        }

        /// <summary>
        /// Updates the last seen timestamp of a contact.
        /// </summary>
        public void UpdateLastSeen(UserData user)
        {
            Meta.Core.XMPP.RequestLastSeen(user);
        }

        // Event Handlers

        private void CoreHandler_OnContactRequest(UserData user)
        {
            // A contact request includes acceptance requests.
            // TIP: XMPP automatically accepts contact request from a contact we have added.
            var contact = Meta.Core.Contacts.GetContact(user);
            // Accepted only if the requester is already a local contact; all other requests are
            // refused.
            Meta.Core.XMPP.HandleContactRequest(user, contact is not null);
            if (contact is not null)
            {
                // Our own subscription back to the contact runs off the handler thread.
                Task.Run(() =>
                {
                    Add(user);
                });
            }
        }

        private void CoreHandler_OnContactAdded(UserData user)
        {
            // Another user has just added myself as their contact.
            var contact = Meta.Core.Contacts.GetContact(user);
            if (contact is not null)
            {
                contact.State = ContactState.Added;
                // propagate false keeps state-only changes from triggering a fresh presence
                // subscription.
                Meta.Contacts.Update(contact, false);
            }
        }

        private void CoreHandler_OnContactSubscribed(UserData user)
        {
            var contact = Meta.Core.Contacts.GetContact(user);
            if (contact is not null)
            {
                contact.State = ContactState.Subscribed;
                Meta.Contacts.Update(contact, false);
            }
        }

        private void CoreHandler_OnContactRemoved(UserData user)
        {
            var contact = Meta.Core.Contacts.GetContact(user);
            if (contact is not null)
            {
                contact.State = ContactState.None;
                Meta.Contacts.Update(contact, false);
            }
        }

        private void CoreHandler_OnContactPresence(UserData user, bool online)
        {
            var key = $"{user.URI}_{user.Community}";

            lock (contacts)
            {
                if (contacts.TryGetValue(key, out ContactStateData state))
                {
                    // Last seen is stamped only on an online-to-offline transition.
                    if (state.IsOnline && !online)
                    {
                        // Note the user has recently gone offline
                        state.LastSeen = DateTime.Now;
                    }

                    // Record present state
                    state.IsOnline = online;
                }
                else
                {
                    // New contact to track
                    var newState = new ContactStateData
                    {
                        IsOnline = online
                    };
                    // A contact first seen as offline gets the current time as an approximate last
                    // seen.
                    if (!online)
                    {
                        // Note the user was online
                        newState.LastSeen = DateTime.Now;
                    }
                    contacts[key] = newState;
                }
            }

            // Notify App And External (Local) UI Consumers
            App.Self.Dispatcher.InvokeAsync(() => { this.Updated?.Invoke(); });

            var message = new PresenceChangedMessage(user.URI, user.Community, online);
            WeakReferenceMessenger.Default.Send(message);

            // Per-contact subscribers get their callbacks after the general Updated event and the
            // messenger broadcast.
            NotifyPresenceSubscribers(key, online);
        }

        private void CoreHandler_OnContactList(List<XmppContact> list)
        {
            // Reset the list on XMPP connection. List is always the full list of available contacts.
            lock (contacts)
            {
                contacts.Clear();
                foreach (var item in list)
                {
                    var localContact = Meta.Contacts.HasContact(item.User.URI, item.User.Community);
                    if (localContact)
                    {
                        contacts[item.User.URI + "_" + item.User.Community] = new ContactStateData();
                    }
                    else
                    {
                        // Server-side contacts with no local match are unsubscribed to trim the server
                        // list.
                        this.Remove(item.User);
                    }
                }
            }
        }

        private void CoreHandler_OnContactLastSeen(UserData user, int seconds)
        {
            lock (contacts)
            {
                if (contacts.TryGetValue(user.URI + "_" + user.Community, out ContactStateData state))
                {
                    // seconds is an offset back from now; 90 seconds gives a time one and a half
                    // minutes ago.
                    state.LastSeen = DateTime.Now - TimeSpan.FromSeconds(seconds);
                    // Notify App And External (Local) UI Consumers
                    App.Self.Dispatcher.InvokeAsync(() => { this.Updated?.Invoke(); });
                }
            }
        }

        private void Connect_XMPPConnectionStateChanged(bool connected)
        {
            if (!connected)
            {
                // Refresh all subscriber notifications
                // NOTE: Subscribers should wait for XMPP to resume and connectivity to be confirmed before recovering actual status again
                lock (contacts)
                {
                    foreach (var item in contacts)
                    {
                        // Only contacts that were online are marked offline and notified, so
                        // already-offline times are kept.
                        if (item.Value.IsOnline)
                        {
                            item.Value.IsOnline = false;
                            item.Value.LastSeen = DateTime.Now;
                            NotifyPresenceSubscribers(item.Key, false);
                        }
                    }
                }

                // Notify App And External (Local) UI Consumers
                App.Self.Dispatcher.InvokeAsync(() => { Updated?.Invoke(); });
            }
        }

        private void NotifyPresenceSubscribers(string subscriberID, bool isOnline)
        {
            // Callbacks run on the UI thread; keys with no subscribers are ignored.
            lock (presenceHandlers)
            {
                if (presenceHandlers.TryGetValue(subscriberID, out var subscribers))
                {
                    App.Self.Dispatcher.InvokeAsync(() => { subscribers?.Invoke(isOnline); });
                }
            }
        }

        /// <summary>
        /// Whether or not a contact is currently being tracked for availability notifications.
        /// </summary>
        private bool IsTracked(string user, string community)
        {
            lock (contacts)
            {
                return contacts.ContainsKey($"{user}_{community}");
            }
        }

        // DEPRECATED
        // NOTE: ViewModels should subscribe to Events instead. This code block exists for backwards
        // compatibility whilst the program is updated to use the new system.
        public delegate void PresenceChangedDelegate(string user, string community, bool online); // Deprecated
        public delegate void PresenceDelegate(bool isOnline);
        public delegate void LastSeenUpdatedDelegate(string user, string community, int seconds); // Deprecated

        /// <summary>
        /// Subscribes for notifications about a contacts online presence.
        /// </summary>
        public void SubscribeToPresenceNotifications(string number, string community, PresenceDelegate callback)
        {
            var key = $"{number}_{community}";

            lock (presenceHandlers)
            {
                presenceHandlers.TryGetValue(key, out var subscribers);
                // Delegate += on null yields just the callback, so the first subscriber needs no
                // special case.
                subscribers += callback;
                presenceHandlers[key] = subscribers;
            }
        }

        /// <summary>
        /// Unsubscribes from notifications about a contacts online presence.
        /// </summary>
        public void UnsubscribeFromPresenceNotifications(string number, string community, PresenceDelegate callback)
        {
            var key = $"{number}_{community}";

            lock (presenceHandlers)
            {
                if (presenceHandlers.TryGetValue(key, out var subscribers))
                {
                    subscribers -= callback;
                    // The emptied key stays in the dictionary with a null value;
                    // NotifyPresenceSubscribers tolerates null.
                    presenceHandlers[key] = subscribers;
                }
            }
        }

        // Register of presence handlers for consumers
        private readonly Dictionary<string, PresenceDelegate> presenceHandlers = new();

        private class ContactStateData
        {
            public bool IsOnline { get; set; }

            public DateTime? LastSeen { get; set; }
        }
    }
}
