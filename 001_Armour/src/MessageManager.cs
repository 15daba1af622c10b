using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Armour.Core;

namespace Armour
{
    /// <summary>
    /// Composes, stores and sends 1:1 and room messages, handles the messages the core receives,
    /// read and received notifications, room invitations and message burning. Changes are
    /// reported through the events and the per-conversation subscriptions, on the UI thread once
    /// Start has run there.
    /// </summary>
    public class MessageManager
    {
        /// <summary>
        /// Raised after 1:1 messages were added, updated, burned or removed.
        /// </summary>
        public event Action MessageModified;

        /// <summary>
        /// Raised with the room name when the core changed a room or its messages.
        /// </summary>
        public event Action<string> RoomModified;

        /// <summary>
        /// Raised with the room name when the user changed a room or its messages.
        /// </summary>
        public event Action<string> RoomModifiedByUser;

        /// <summary>
        /// Raised with the number of unread messages of all chats.
        /// </summary>
        public event Action<int> UnreadMessagesChanged;

        private const string TextMimeType = "text/plain";

        // The longest single wait of a burn timer; a later burn waits again
        private static readonly TimeSpan MaximumBurnWait = TimeSpan.FromDays(7);

        /// <summary>
        /// Keyed by "user_community", as in PresenceManager.
        /// </summary>
        private readonly Dictionary<string, Action<Message>> messageHandlers = new Dictionary<string, Action<Message>>();

        /// <summary>
        /// Keyed by room name.
        /// </summary>
        private readonly Dictionary<string, Action<RoomMessage>> roomMessageHandlers = new Dictionary<string, Action<RoomMessage>>();

        /// <summary>
        /// Burn timers keyed by message UID.
        /// </summary>
        private readonly Dictionary<string, Timer> burnTimers = new Dictionary<string, Timer>();

        /// <summary>
        /// UIDs of messages composed while messaging was offline, sent once it connects.
        /// </summary>
        private readonly List<string> pendingUIDs = new List<string>();

        private readonly object sync = new object();
        private readonly UIThreadContext ui = new UIThreadContext();

        public MessageManager()
        {
            Meta.Core.Handler.OnIncomingMessage += CoreHandler_OnIncomingMessage;
            Meta.Core.Handler.OnRoomMessage += CoreHandler_OnRoomMessage;
            Meta.Core.Handler.OnRoomInvitation += CoreHandler_OnRoomInvitation;
            Meta.Core.Handler.OnMessageError += CoreHandler_OnMessageError;
            Meta.Core.Handler.OnRoomCreated += CoreHandler_OnRoomCreated;

            Meta.Connect.XMPPConnectionStateChanged += Connect_XMPPConnectionStateChanged;
        }

        /// <summary>
        /// Counts the unread messages and schedules the burns of the stored messages that are due
        /// to burn (timers do not outlive the app).
        /// </summary>
        public void Start()
        {
            ui.Capture();

            RefreshUnreadCount();
        }

        public void Stop()
        {
            lock (sync)
            {
                foreach (var timer in burnTimers.Values)
                {
                    timer.Dispose();
                }
                burnTimers.Clear();
            }
        }

        #region Compose and send

        /// <summary>
        /// Stores a 1:1 text message and sends it; while messaging is offline it waits, in state
        /// Sending, until it connects.
        /// </summary>
        public void Compose(string user, string community, string text, MessageBurnMode burnMode, uint burnTime)
        {
            burnMode = ResolveBurnMode(burnMode);
            Message message = new Message
            {
                UID = StringHelper.GenerateUUID(),
                User = new UserData(user, community),
                IsRead = true,
                MimeType = TextMimeType,
                Timestamp = DateTimeHelper.Now(),
                State = MessageState.Sending,
                MediaState = MediaState.None,
                BodyBASE64 = StringHelper.EncodeBase64(text),
                MessageType = (burnMode == MessageBurnMode.None) ? MessageType.Unset : MessageType.Ephemeral,
                BurnMode = burnMode,
                BurnTime = burnTime
            };
            Add(ref message);
            if (message != null)
            {
                Send(message);
            }
        }

        /// <summary>
        /// Stores a room text message and sends it, as Compose does.
        /// </summary>
        public void ComposeRoom(string roomName, string text, MessageBurnMode burnMode, uint burnTime)
        {
            burnMode = ResolveBurnMode(burnMode);
            RoomMessage message = new RoomMessage
            {
                UID = StringHelper.GenerateUUID(),
                RoomName = roomName,
                User = Meta.Core.User,
                IsRead = true,
                MimeType = TextMimeType,
                Timestamp = DateTimeHelper.Now(),
                State = MessageState.Sending,
                MediaState = MediaState.None,
                Body = text,
                MessageType = (burnMode == MessageBurnMode.None) ? MessageType.Unset : MessageType.Ephemeral,
                BurnMode = burnMode,
                BurnTime = burnTime
            };
            Add(ref message);
            if (message != null)
            {
                Send(message);
            }
        }

        /// <summary>
        /// Sends a failed text message again, keeping its burn mode and time.
        /// </summary>
        public void Resend(MessageBase message)
        {
            if (message == null || message.State != MessageState.Failed)
            {
                return;
            }

            message.State = MessageState.Sending;
            UpdateEx(message);
            Send(message);
        }

        /// <summary>
        /// The burn settings remembered for a room. For an unknown room Default and 0 are returned,
        /// telling the caller to use its own settings.
        /// </summary>
        public (MessageBurnMode mode, ulong seconds) FindBurnDefaults(string roomName)
        {
            var room = Meta.Core.Rooms.GetRoom(roomName);
            if (room == null)
            {
                return (MessageBurnMode.Default, 0);
            }
            return (room.DefaultMessageBurnMode, room.DefaultMessageBurnTime);
        }

        #endregion

        #region Store

        /// <summary>
        /// Stores a message. When the store refuses it (for example a UID already stored) the
        /// message is set to null.
        /// </summary>
        public void Add(ref Message message)
        {
            Meta.Core.Messages.Add(ref message);
            if (message.ID == -1)
            {
                message = null;
                return;
            }

            NotifyMessageSubscribers(message);
            Raise(() => MessageModified?.Invoke());
        }

        /// <summary>
        /// Stores a room message this user sends and sets up its recipient states.
        /// </summary>
        public void Add(ref RoomMessage message)
        {
            Meta.Core.Rooms.AddRoomMessage(ref message);
            if (message.ID == -1)
            {
                message = null;
                return;
            }

            Meta.Core.Rooms.InitRoomMessageStates(message.RoomName, message.User, message.UID);

            var roomName = message.RoomName;
            NotifyRoomMessageSubscribers(message);
            Raise(() => RoomModifiedByUser?.Invoke(roomName));
        }

        /// <summary>
        /// Stores the changes of a message. A message set to Deleted loses its text and attachment
        /// and no longer counts as unread.
        /// </summary>
        public void Update(Message message)
        {
            if (message.State == MessageState.Deleted)
            {
                Erase(message);
            }
            Meta.Core.Messages.Update(message);
            // A message sent at last (an upload, say) starts its burn
            if (IsBurnDue(message))
            {
                ScheduleMessageBurn(message);
            }

            NotifyMessageSubscribers(message);
            Raise(() => MessageModified?.Invoke());
        }

        public void Update(RoomMessage message)
        {
            if (message.State == MessageState.Deleted)
            {
                Erase(message);
            }
            Meta.Core.Rooms.UpdateRoomMessage(message);
            if (IsBurnDue(message))
            {
                ScheduleMessageBurn(message);
            }

            var roomName = message.RoomName;
            NotifyRoomMessageSubscribers(message);
            Raise(() => RoomModified?.Invoke(roomName));
        }

        public void UpdateEx(MessageBase message)
        {
            if (message is Message plainMessage)
            {
                Update(plainMessage);
            }
            else if (message is RoomMessage roomMessage)
            {
                Update(roomMessage);
            }
        }

        /// <summary>
        /// Finds a 1:1 or room message by UID.
        /// </summary>
        public MessageBase FindMessageEx(string uid)
        {
            return (MessageBase)Meta.Core.Messages.FindMessage(uid) ?? Meta.Core.Rooms.FindRoomMessage(uid);
        }

        /// <summary>
        /// The room's subject, or null when the room is unknown or has none.
        /// </summary>
        public string FindGroupDescription(string roomName)
        {
            var subject = Meta.Core.Rooms.GetRoom(roomName)?.Subject;
            return string.IsNullOrWhiteSpace(subject) ? null : subject;
        }

        /// <summary>
        /// Tells the listeners of a room about a room message the core stored.
        /// </summary>
        public void NotifyAboutCoreOriginatedMessage(string roomName, RoomMessage message)
        {
            NotifyRoomMessageSubscribers(message);
            Raise(() => RoomModified?.Invoke(roomName));
        }

        #endregion

        #region Remove

        /// <summary>
        /// Removes a 1:1 chat with its attachments.
        /// </summary>
        public void RemoveChat(string user, string community)
        {
            var userData = new UserData(user, community);
            foreach (var message in Meta.Core.Messages.FindMessages(userData))
            {
                Discard(message);
            }
            Meta.Core.Messages.RemoveMessages(userData);

            Raise(() => MessageModified?.Invoke());
        }

        /// <summary>
        /// Removes the messages of a room with their attachments; the room itself stays.
        /// </summary>
        public void RemoveGroupChat(string roomName)
        {
            foreach (var message in Meta.Core.Rooms.FindRoomMessages(roomName))
            {
                Discard(message);
            }
            Meta.Core.Rooms.RemoveRoomMessages(roomName);

            Raise(() => RoomModifiedByUser?.Invoke(roomName));
        }

        /// <summary>
        /// Removes the room record itself.
        /// </summary>
        public void RemoveGroup(string roomName)
        {
            Meta.Core.Rooms.RemoveRoom(roomName);

            Raise(() => RoomModifiedByUser?.Invoke(roomName));
        }

        /// <summary>
        /// Removes every 1:1 and room message with their attachments; rooms stay.
        /// </summary>
        public void RemoveAll()
        {
            foreach (var message in FindAllMessages())
            {
                Discard(message);
            }
            Meta.Core.Messages.RemoveAllMessages();
            Meta.Core.Rooms.RemoveAllRoomMessages();

            Raise(() => MessageModified?.Invoke());
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Counts the unread messages of every chat and raises UnreadMessagesChanged. The stored
        /// messages that are due to burn, such as those marked read in the inbox, start their burn.
        /// </summary>
        public void RefreshUnreadCount()
        {
            foreach (var message in FindAllMessages())
            {
                if (IsBurnDue(message))
                {
                    ScheduleMessageBurn(message);
                }
            }

            int count = 0;
            foreach (var message in Meta.Core.Messages.FindMostRecentMessagesByUsers())
            {
                count += Meta.Core.Messages.GetUnreadMessageCount(message.User);
            }
            if (Meta.Settings.HasGroupChat)
            {
                foreach (var room in Meta.Core.Rooms.GetRooms())
                {
                    count += Meta.Core.Rooms.GetUnreadMessageCount(room.Name);
                }
            }

            Raise(() => UnreadMessagesChanged?.Invoke(count));
        }

        public void SendReadNotification(string uid)
        {
            if (!string.IsNullOrEmpty(uid))
            {
                SendReadNotification(FindMessageEx(uid));
            }
        }

        /// <summary>
        /// Marks a received message read and tells its sender, once. A burn-after-reading message
        /// starts its burn time now.
        /// </summary>
        public void SendReadNotification(MessageBase message)
        {
            if (message == null || !message.NeedsDisplayNotification)
            {
                return;
            }

            if (message is Message plainMessage)
            {
                plainMessage.IsRead = true;
                Update(plainMessage);
                Meta.Core.XMPP.SendReadNotification(plainMessage.User, plainMessage.UID);
            }
            else if (message is RoomMessage roomMessage)
            {
                roomMessage.IsRead = true;
                Update(roomMessage);
                Meta.Core.XMPP.SendRoomReadNotification(roomMessage.RoomName, roomMessage.UID);
            }

            if (IsEphemeral(message) && message.BurnMode == MessageBurnMode.OnRead)
            {
                ScheduleMessageBurn(message);
            }

            RefreshUnreadCount();
        }

        /// <summary>
        /// Tells the room that a message arrived here (not yet read).
        /// </summary>
        public void SendReceivedNotification(RoomMessage message)
        {
            if (message != null)
            {
                Meta.Core.XMPP.SendRoomReceivedNotification(message.RoomName, message.UID);
            }
        }

        #endregion

        #region Rooms

        public void AcceptRoomInvitation(Room room)
        {
            Meta.Core.XMPP.AcceptRoomInvitation(room.Name);

            var roomName = room.Name;
            Raise(() => RoomModifiedByUser?.Invoke(roomName));
        }

        /// <summary>
        /// Declines an invitation and tells the user who sent it.
        /// </summary>
        public void DeclineRoomInvitation(Room room, string user, string community)
        {
            Meta.Core.XMPP.DeclineRoomInvitation(room.Name, new UserData(user, community));

            var roomName = room.Name;
            Raise(() => RoomModifiedByUser?.Invoke(roomName));
        }

        #endregion

        #region Burn

        /// <summary>
        /// Burns a time-sensitive message when its time is up: burn-after-sending messages count
        /// from their timestamp, burn-after-reading messages from now.
        /// </summary>
        public void ScheduleMessageBurn(MessageBase message)
        {
            if (message == null || message.State == MessageState.Deleted || !IsEphemeral(message))
            {
                return;
            }

            DateTimeOffset due = (message.BurnMode == MessageBurnMode.OnRead)
                ? DateTimeOffset.UtcNow.AddSeconds(message.BurnTime)
                : DateTimeHelper.ParseTimestamp(message.Timestamp).AddSeconds(message.BurnTime);

            lock (sync)
            {
                if (!burnTimers.ContainsKey(message.UID))
                {
                    StartBurnTimer(message.UID, due);
                }
            }
        }

        /// <summary>
        /// Whether the message's burn is scheduled, or has run (the message is burned).
        /// </summary>
        public bool IsBurnScheduled(string uid)
        {
            if (uid == null)
            {
                return false;
            }
            lock (sync)
            {
                if (burnTimers.ContainsKey(uid))
                {
                    return true;
                }
            }
            return FindMessageEx(uid)?.State == MessageState.Deleted;
        }

        // Called with the lock held
        private void StartBurnTimer(string uid, DateTimeOffset due)
        {
            var wait = due - DateTimeOffset.UtcNow;
            if (wait < TimeSpan.Zero)
            {
                wait = TimeSpan.Zero;
            }
            else if (wait > MaximumBurnWait)
            {
                wait = MaximumBurnWait;
            }

            burnTimers[uid] = new Timer(_ =>
            {
                if (DateTimeOffset.UtcNow < due)
                {
                    // Waited the longest single wait; wait for the rest
                    lock (sync)
                    {
                        if (burnTimers.TryGetValue(uid, out Timer timer))
                        {
                            timer.Dispose();
                            StartBurnTimer(uid, due);
                        }
                    }
                }
                else
                {
                    Burn(uid);
                }
            }, null, wait, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Deletes the message's contents: it stays as a burned message.
        /// </summary>
        private void Burn(string uid)
        {
            lock (sync)
            {
                if (burnTimers.TryGetValue(uid, out Timer timer))
                {
                    timer.Dispose();
                    burnTimers.Remove(uid);
                }
            }

            var message = FindMessageEx(uid);
            if (message == null || message.State == MessageState.Deleted)
            {
                return;
            }

            Meta.Log("Burning message " + uid);
            message.State = MessageState.Deleted;
            UpdateEx(message);

            if (message is RoomMessage)
            {
                // Room burns reach the 1:1 listeners too
                Raise(() => MessageModified?.Invoke());
            }
            RefreshUnreadCount();
        }

        #endregion

        #region Subscriptions

        public void SubscribeToSingleMessageUpdateNotifications(string user, string community, Action<Message> callback)
        {
            var key = $"{user}_{community}";
            lock (sync)
            {
                messageHandlers.TryGetValue(key, out var subscribers);
                subscribers += callback;
                messageHandlers[key] = subscribers;
            }
        }

        public void UnsubscribeFromSingleMessageUpdateNotifications(string user, string community, Action<Message> callback)
        {
            var key = $"{user}_{community}";
            lock (sync)
            {
                if (messageHandlers.TryGetValue(key, out var subscribers))
                {
                    subscribers -= callback;
                    messageHandlers[key] = subscribers;
                }
            }
        }

        public void SubscribeToSingleRoomMessageUpdateNotifications(string roomName, Action<RoomMessage> callback)
        {
            lock (sync)
            {
                roomMessageHandlers.TryGetValue(roomName, out var subscribers);
                subscribers += callback;
                roomMessageHandlers[roomName] = subscribers;
            }
        }

        public void UnsubscribeFromSingleRoomMessageUpdateNotifications(string roomName, Action<RoomMessage> callback)
        {
            lock (sync)
            {
                if (roomMessageHandlers.TryGetValue(roomName, out var subscribers))
                {
                    subscribers -= callback;
                    roomMessageHandlers[roomName] = subscribers;
                }
            }
        }

        private void NotifyMessageSubscribers(Message message)
        {
            Action<Message> subscribers;
            lock (sync)
            {
                messageHandlers.TryGetValue($"{message.User.URI}_{message.User.Community}", out subscribers);
            }
            if (subscribers != null)
            {
                Raise(() => subscribers(message));
            }
        }

        private void NotifyRoomMessageSubscribers(RoomMessage message)
        {
            Action<RoomMessage> subscribers;
            lock (sync)
            {
                roomMessageHandlers.TryGetValue(message.RoomName, out subscribers);
            }
            if (subscribers != null)
            {
                Raise(() => subscribers(message));
            }
        }

        private bool HasRoomSubscribers(string roomName)
        {
            lock (sync)
            {
                // The chat list follows every room it lists, so only another subscriber (an open
                // group window) counts
                return roomMessageHandlers.TryGetValue(roomName, out var subscribers) && subscribers != null
                    && subscribers.GetInvocationList().Any(d => !(d.Target is MVVM.ViewModels.ChatListViewModel));
            }
        }

        #endregion

        #region Event Handlers

        private void CoreHandler_OnIncomingMessage(Message message)
        {
            Add(ref message);
            if (message == null)
            {
                Meta.Log("Storing incoming message failed. Message might be already stored.");
                return;
            }

            if (IsEphemeral(message) && message.BurnMode == MessageBurnMode.OnSend)
            {
                ScheduleMessageBurn(message);
            }
            RefreshUnreadCount();

            var text = IsEphemeral(message) ? ArmourStrings.TimeSensitive : message.GetTextData();
            var cached = message;
            Raise(() => Meta.Notifications?.NotifyChatMessageWithReply(cached.User, cached.UID, text));
        }

        private void CoreHandler_OnRoomMessage(string roomName, string uid)
        {
            if (!Meta.Settings.HasGroupChat)
            {
                return;
            }

            RoomMessage message = Meta.Core.Rooms.FindRoomMessage(uid);
            // Messages this user sent come back through the room; they are already known. Room
            // events this user caused (such as a new subject) are not.
            if (message == null || (message.IsFromMe && !message.IsEvent))
            {
                return;
            }

            NotifyAboutCoreOriginatedMessage(roomName, message);

            if (!message.IsEvent)
            {
                if (IsEphemeral(message) && message.BurnMode == MessageBurnMode.OnSend)
                {
                    ScheduleMessageBurn(message);
                }

                // Without an open group window the message is only acknowledged as received
                if (!HasRoomSubscribers(roomName))
                {
                    SendReceivedNotification(message);
                }

                var text = IsEphemeral(message) ? ArmourStrings.TimeSensitive : message.Body;
                Raise(() => Meta.Notifications?.NotifyGroupMessageWithReply(roomName, uid, text));
            }

            RefreshUnreadCount();
        }

        private void CoreHandler_OnRoomInvitation(string roomName, UserData inviter)
        {
            if (!Meta.Settings.HasGroupChat)
            {
                return;
            }

            Raise(() =>
            {
                RoomModified?.Invoke(roomName);
                Meta.Notifications?.NotifyGroupInvite(roomName, inviter);
            });
            RefreshUnreadCount();
        }

        private void CoreHandler_OnMessageError(UserData recipient, string uid, bool isTimestampFailed)
        {
            Message message = Meta.Core.Messages.FindMessage(uid);
            if (message != null && message.State != MessageState.Deleted)
            {
                message.State = MessageState.Failed;
                Update(message);
            }

            Raise(() => Meta.Notifications?.NotifyChatMessageError(recipient, uid, isTimestampFailed));
        }

        private void CoreHandler_OnRoomCreated(string roomName)
        {
            Raise(() => RoomModified?.Invoke(roomName));
        }

        private void Connect_XMPPConnectionStateChanged(bool connected)
        {
            if (!connected)
            {
                return;
            }

            string[] uids;
            lock (sync)
            {
                uids = pendingUIDs.ToArray();
                pendingUIDs.Clear();
            }

            foreach (var uid in uids)
            {
                var message = FindMessageEx(uid);
                if (message != null && message.State == MessageState.Sending)
                {
                    Send(message);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sends a stored text message and records the result. Offline, the message waits for
        /// the connection.
        /// </summary>
        private void Send(MessageBase message)
        {
            if (!Meta.Connect.IsXMPPConnected)
            {
                lock (sync)
                {
                    if (!pendingUIDs.Contains(message.UID))
                    {
                        pendingUIDs.Add(message.UID);
                    }
                }
                return;
            }

            bool sent = false;
            if (message is Message plainMessage)
            {
                sent = Meta.Core.XMPP.SendMessage(plainMessage);
            }
            else if (message is RoomMessage roomMessage)
            {
                sent = Meta.Core.XMPP.SendRoomMessage(roomMessage);
            }

            message.State = sent ? MessageState.Sent : MessageState.Failed;
            UpdateEx(message);

            if (sent && IsEphemeral(message) && message.BurnMode == MessageBurnMode.OnSend)
            {
                ScheduleMessageBurn(message);
            }
        }

        // "Default" means no remembered setting: the message does not burn
        private static MessageBurnMode ResolveBurnMode(MessageBurnMode burnMode)
        {
            return (burnMode == MessageBurnMode.Default) ? MessageBurnMode.None : burnMode;
        }

        private static bool IsEphemeral(MessageBase message)
        {
            return message.MessageType == MessageType.Ephemeral
                && (message.BurnMode == MessageBurnMode.OnRead || message.BurnMode == MessageBurnMode.OnSend);
        }

        /// <summary>
        /// A stored message whose burn has started: burn-after-sending messages once sent or
        /// received, burn-after-reading messages once read here.
        /// </summary>
        private static bool IsBurnDue(MessageBase message)
        {
            if (message.State == MessageState.Deleted || !IsEphemeral(message))
            {
                return false;
            }
            if (message.BurnMode == MessageBurnMode.OnSend)
            {
                return message.State != MessageState.Sending && message.State != MessageState.Failed;
            }
            return !message.IsFromMe && message.IsRead;
        }

        // Every stored 1:1 and room message
        private IEnumerable<MessageBase> FindAllMessages()
        {
            var messages = new List<MessageBase>();
            foreach (var recent in Meta.Core.Messages.FindMostRecentMessagesByUsers().ToList())
            {
                messages.AddRange(Meta.Core.Messages.FindMessages(recent.User));
            }
            foreach (var room in Meta.Core.Rooms.GetRooms().ToList())
            {
                messages.AddRange(Meta.Core.Rooms.FindRoomMessages(room.Name));
            }
            return messages;
        }

        /// <summary>
        /// Removes a message's text and attachment file, and marks it read.
        /// </summary>
        private void Erase(MessageBase message)
        {
            if (!string.IsNullOrEmpty(message.RelativeFile))
            {
                FileHelper.DeleteOrEnqueueForDeletion(Path.Combine(Meta.AppFolderFiles, message.UID + ".enc"));
                message.RelativeFile = null;
            }
            message.SetTextData(string.Empty);

            if (message is Message plainMessage)
            {
                plainMessage.IsRead = true;
            }
            else if (message is RoomMessage roomMessage)
            {
                roomMessage.IsRead = true;
            }

            lock (sync)
            {
                if (burnTimers.TryGetValue(message.UID, out Timer timer))
                {
                    timer.Dispose();
                    burnTimers.Remove(message.UID);
                }
            }
        }

        /// <summary>
        /// Before a message is removed from the store: its burn timer and attachment file go too.
        /// </summary>
        private void Discard(MessageBase message)
        {
            lock (sync)
            {
                if (burnTimers.TryGetValue(message.UID, out Timer timer))
                {
                    timer.Dispose();
                    burnTimers.Remove(message.UID);
                }
                pendingUIDs.Remove(message.UID);
            }
            if (!string.IsNullOrEmpty(message.RelativeFile))
            {
                FileHelper.DeleteOrEnqueueForDeletion(Path.Combine(Meta.AppFolderFiles, message.UID + ".enc"));
            }
        }

        // Events go to the thread that ran Start
        private void Raise(Action action)
        {
            ui.Raise(action);
        }

        #endregion
    }
}
