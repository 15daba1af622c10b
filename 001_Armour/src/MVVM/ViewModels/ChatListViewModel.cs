using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Armour.Core;
using System;
 
namespace Armour.MVVM.ViewModels
{
	/// <summary>
	/// Holds the merged, newest-first list of direct and group chats and keeps per-chat update
	/// subscriptions in step with what the list shows.
	/// </summary>
	public class ChatListViewModel : ObservableObject
	{
        #region Properties
        /// <summary>
        /// A list of chats to display.
        /// </summary>
        public ObservableCollection<ChatViewModel> Chats { get; set; } = new ObservableCollection<ChatViewModel>();
        #endregion


        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public ChatListViewModel()
        {
            // These subscriptions are never removed here, so the static publishers keep this
            // instance alive and every change triggers a full refresh.
            Meta.Contacts.ContactsChanged += new Action(ContactsChanged);
            Meta.Messages.MessageModified += Messages_Modified;
            Meta.Messages.RoomModified += Messages_RoomModified;
            Meta.Messages.RoomModifiedByUser += Messages_RoomModifiedByUser;
            Meta.Messages.UnreadMessagesChanged += Messages_UnreadMessagesChanged;
            // The first Refresh builds the list from an empty one, so it subscribes to the
            // single-message updates of every chat listed.
            Refresh();
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Fetches the list of chats.
        /// </summary>
        private void Fetch()
        {
            var chats = new List<ChatViewModel>();
            // One entry per user, holding that user's most recent direct message.
            var messages = Meta.Core.Messages.FindMostRecentMessagesByUsers();

            foreach (var message in messages)
            {
                chats.Add(new ChatViewModel(message));
            }

            // Rooms are only listed when group chat is enabled in settings.
            if (Meta.Settings.HasGroupChat)
            {
                var rooms = Meta.Core.Rooms.GetRooms();
                var recentRoomMessages = Meta.Core.Rooms.GetMostRecentMessagesByRooms();

                foreach (var room in rooms)
                {
                    // Matches by room name, so the first message whose room name equals this
                    // room's name is used.
                    var recentRoomMessage = recentRoomMessages.FirstOrDefault(m => m.RoomName == room.Name);

                    if (recentRoomMessage != null)
                    {
                        // The recent entry is looked up again by ID to get the full room message
                        // for the preview.
                        chats.Add(new ChatViewModel(Meta.Core.Rooms.FindRoomMessage(recentRoomMessage.ID), room));
                    }
                    else
                    {
                        // A room with no messages still appears, using the empty-room constructor
                        // that sorts it last.
                        chats.Add(new ChatViewModel(room));
                    }
                }
            }

            // Sorts newest first; room entries without messages have a zero timestamp and end up
            // at the bottom.
            chats.Sort((ChatViewModel a, ChatViewModel b) => b.SortingTimestamp.CompareTo(a.SortingTimestamp));
            // The collection is cleared and refilled rather than replaced, so bindings to Chats
            // stay attached.
            Chats.Clear();

            foreach (var chat in chats)
            {
                Chats.Add(chat);
            }


        }

        /// <summary>
        /// Refreshes the chat list while maintaining the current list of subscriptions.
        /// </summary>
        public void Refresh()
        {
            // Grab the list of chats for both types prior to the refresh
            var oldSubscriptionsPlain = Chats
                .Where(c => !c.IsRoom && c.Message != null)
                .Select(c => (c.Message.User.URI, c.Message.User.Community))
                .ToList();

            // Snapshots are taken before Fetch replaces the list so the old and new sets can be
            // compared afterwards.
            var oldSubscriptionsRooms = Chats
                .Where(c => c.IsRoom && c.Room != null)
                .Select(c => c.Room.Name)
                .ToList();

            // Refresh is reached from every change event and from single-message updates, so each
            // update rebuilds the whole list.
            Fetch();

            // Grab the list of chats for both types after the refresh
            var newSubscriptionsPlain = Chats
                .Where(c => !c.IsRoom && c.Message != null)
                .Select(c => (c.Message.User.URI, c.Message.User.Community))
                .ToList();

            var newSubscriptionsRooms = Chats
                .Where(c => c.IsRoom && c.Room != null)
                .Select(c => c.Room.Name)
                .ToList();

            // Sort through plain chats
            ReconcilePlainSubscriptions(oldSubscriptionsPlain, newSubscriptionsPlain);
            
            // Sort through room chats
            ReconcileRoomSubscriptions(oldSubscriptionsRooms, newSubscriptionsRooms);
        }
        #endregion



        #region Private Methods
        /// <summary>
        /// Both lists are compared by value, so a tuple matches only when URI and community are
        /// both equal.
        /// </summary>
        private void ReconcilePlainSubscriptions(List<(string, string)> oldSubscriptions, List<(string, string)> newSubscriptions)
        {
            if(oldSubscriptions == null || newSubscriptions == null)
            {
                // Something is wrong
                return;
            }

            // Same count and every new item present counts as unchanged; with duplicate entries
            // this can treat different lists as equal.
            if(oldSubscriptions.Count == newSubscriptions.Count && newSubscriptions.All(oldSubscriptions.Contains))
            {
                // Collections are equal
                return;
            }
            else
            {
                // Collections are different, reconcile them
                var subscribe = new List<(string, string)>();
                // Only the difference is acted on, so handlers already registered are not
                // registered a second time.
                var unsubscribe = new List<(string, string)>();

                // An empty old list means nothing was subscribed yet, so every new entry is
                // subscribed.
                if(oldSubscriptions.Count > 0)
                {
                    // This is a refreshed collection, reconcile individually
                    foreach (var subscription in newSubscriptions)
                    {
                        // Each match removes one old entry, so whatever is left afterwards are
                        // chats that dropped out of the list.
                        if (oldSubscriptions.Contains(subscription))
                        {
                            // In both old and new subscription, remove from from old
                            oldSubscriptions.Remove(subscription);
                        }
                        else
                        {
                            // Not present in old subscriptions, must be signed up
                            subscribe.Add(subscription);
                        }
                    }

                    // We now have to unsubscribe from any remaining in the old list because they aren't in the new one
                    unsubscribe.AddRange(oldSubscriptions);
                }
                else
                {
                    // This is the first collection, all messages need to be signed up for
                    subscribe.AddRange(newSubscriptions);
                }

                // Unsubscribing runs before subscribing, so an entry is never on both lists at
                // once here.
                if (unsubscribe.Count > 0)
                {
                    foreach (var message in unsubscribe)
                    {
                        Meta.Messages.UnsubscribeFromSingleMessageUpdateNotifications(message.Item1, message.Item2, Messages_SingleMessageUpdated);
                    }
                }

                if (subscribe.Count > 0)
                {
                    foreach (var message in subscribe)
                    {
                        Meta.Messages.SubscribeToSingleMessageUpdateNotifications(message.Item1, message.Item2, Messages_SingleMessageUpdated);
                    }
                }

                // Clear the temporary data
                subscribe.Clear();
                unsubscribe.Clear();
            }
        }

        /// <summary>
        /// Any non-null update rebuilds the list and reconciles subscriptions again.
        /// </summary>
        private void Messages_SingleMessageUpdated(Core.Message message)
        {
            // The contents of the message is not relevant, as we will simply refresh the chat list and perform the subscription reconciliation from scratch
            if (message != null)
            {
                Refresh();
            }
        }

        private void Messages_SingleRoomMessageUpdated(Core.RoomMessage message)
        {
            // The contents of the message is not relevant, as we will simply refresh the chat list and perform the subscription reconciliation from scratch
            if (message != null)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Works like ReconcilePlainSubscriptions, but keyed by room name.
        /// </summary>
        private void ReconcileRoomSubscriptions(List<string> oldSubscriptions, List<string> newSubscriptions)
        {
            if (oldSubscriptions == null || newSubscriptions == null)
            {
                // Something is wrong
                return;
            }

            // Same count and every new name present counts as unchanged; duplicate room names can
            // defeat this check.
            if (oldSubscriptions.Count == newSubscriptions.Count && newSubscriptions.All(oldSubscriptions.Contains))
            {
                // Collections are equal
                return;
            }
            else
            {
                // Collections are different, reconcile them
                var subscribe = new List<string>();
                var unsubscribe = new List<string>();

                // An empty old list means nothing was subscribed yet, so every new room is
                // subscribed.
                if (oldSubscriptions.Count > 0)
                {
                    // This is a refreshed collection, reconcile individually
                    foreach (var subscription in newSubscriptions)
                    {
                        // Each match removes one old name, so the names left afterwards are rooms
                        // that dropped out of the list.
                        if (oldSubscriptions.Contains(subscription))
                        {
                            // In both old and new subscription, remove from from old
                            oldSubscriptions.Remove(subscription);
                        }
                        else
                        {
                            // Not present in old subscriptions, must be signed up
                            subscribe.Add(subscription);
                        }
                    }

                    // We now have to unsubscribe from any remaining in the old list because they aren't in the new one
                    unsubscribe.AddRange(oldSubscriptions);
                }
                else
                {
                    // This is the first collection, all messages need to be signed up for
                    subscribe.AddRange(newSubscriptions);
                }

                // Unsubscribing runs before subscribing, so a room name is never on both lists at
                // once here.
                if (unsubscribe.Count > 0)
                {
                    foreach (var message in unsubscribe)
                    {
                        Meta.Messages.UnsubscribeFromSingleRoomMessageUpdateNotifications(message, Messages_SingleRoomMessageUpdated);
                    }
                }

                if (subscribe.Count > 0)
                {
                    foreach (var message in subscribe)
                    {
                        Meta.Messages.SubscribeToSingleRoomMessageUpdateNotifications(message, Messages_SingleRoomMessageUpdated);
                    }
                }

                // Clear the temporary data
                subscribe.Clear();
                unsubscribe.Clear();
            }
        }

        
        /// <summary>
        /// Event handler, fires when new contacts are available.
        /// </summary>
        private void ContactsChanged()
        {
            Refresh();
        }


        /// <summary>
        /// Event handler, fires when messages are modified.
        /// </summary>
        private void Messages_Modified()
        {
            Refresh();
        }


        /// <summary>
        /// Event handler, fires when a room is modified.
        /// </summary>
        private void Messages_RoomModified(string roomName)
        {
            Refresh();
        }


        /// <summary>
        /// Event handler, fires when a room is modified by the user in the UI.
        /// </summary>
        private void Messages_RoomModifiedByUser(string roomName)
        {
            Refresh();
        }


        /// <summary>
        /// Event handler, fires when the number of unread messages changes.
        /// </summary>
        private void Messages_UnreadMessagesChanged(int obj)
        {
            // The new count is not used; any change rebuilds the list.
            Refresh();
        }
        #endregion
    }
}
