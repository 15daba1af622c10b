// Stand-in for the core engine (Armour.Core.dll): its stores of contacts, 1:1 messages, rooms and
// calls. They keep their records in memory and hand out copies; counts and "mark read" are
// computed from the records.

using System;
using System.Collections.Generic;
using System.Linq;
using Armour.Data;

namespace Armour.Core
{
    public sealed class ContactStoreWrapper
    {
        private readonly Engine engine;
        private readonly List<Contact> contacts = new List<Contact>();

        internal ContactStoreWrapper(Engine engine)
        {
            this.engine = engine;
        }

        public Contact GetContact(UserData user)
        {
            lock (engine.Sync)
            {
                return contacts.FirstOrDefault(c => c.User == user)?.Clone();
            }
        }

        public Contact GetContact(long id)
        {
            lock (engine.Sync)
            {
                return contacts.FirstOrDefault(c => c.ID == id)?.Clone();
            }
        }

        public List<Contact> GetContacts()
        {
            lock (engine.Sync)
            {
                return contacts.Select(c => c.Clone()).ToList();
            }
        }

        public bool Exists(UserData user)
        {
            lock (engine.Sync)
            {
                return contacts.Any(c => c.User == user);
            }
        }

        /// <summary>
        /// Stores the contact and hands back the stored record. A contact for a user already
        /// stored replaces that record's fields and keeps its ID.
        /// </summary>
        public void Add(ref Contact contact)
        {
            if (contact == null)
            {
                return;
            }

            lock (engine.Sync)
            {
                var stored = contact.Clone();
                int index = contacts.FindIndex(c => c.User == stored.User);
                if (index >= 0)
                {
                    stored.ID = contacts[index].ID;
                    contacts[index] = stored;
                }
                else
                {
                    stored.ID = engine.NextID();
                    contacts.Add(stored);
                }
                contact = stored.Clone();
            }
        }

        /// <summary>
        /// Replaces the stored record with the same ID; false when there is none.
        /// </summary>
        public bool Update(Contact contact)
        {
            if (contact == null)
            {
                return false;
            }

            lock (engine.Sync)
            {
                int index = contacts.FindIndex(c => c.ID == contact.ID);
                if (index < 0)
                {
                    return false;
                }
                contacts[index] = contact.Clone();
                return true;
            }
        }

        public bool Remove(long id)
        {
            lock (engine.Sync)
            {
                return contacts.RemoveAll(c => c.ID == id) > 0;
            }
        }

        /// <summary>
        /// Removes every contact except the user's own identity.
        /// </summary>
        public void RemoveAllLocalContacts()
        {
            lock (engine.Sync)
            {
                contacts.RemoveAll(c => c.State != ContactState.SelfIdentity);
            }
        }

        /// <summary>
        /// Sets each contact's type from its community: an admin of a system community is System,
        /// "1" or "1+..." in an Internet community is a Gateway, a user of any other community
        /// is AAC, and before the bootstrap, when the KMS knows no community, a contact is Normal.
        /// </summary>
        public void UpdateContactsType()
        {
            lock (engine.Sync)
            {
                foreach (var contact in contacts)
                {
                    var community = engine.GetCommunityDetails(contact.User?.Community);
                    if (community == null)
                    {
                        contact.Type = ContactType.Normal;
                    }
                    else if (community.Type == CommunityDetails.CommunityType.System && community.Role == CommunityDetails.CommunityRole.Admin)
                    {
                        contact.Type = ContactType.System;
                    }
                    else if (community.Type == CommunityDetails.CommunityType.Internet && (contact.User.URI == "1" || contact.User.URI.StartsWith("1+", StringComparison.Ordinal)))
                    {
                        contact.Type = ContactType.Gateway;
                    }
                    else
                    {
                        contact.Type = ContactType.AAC;
                    }
                }
            }
        }

        /// <summary>
        /// Contacts with a field containing the text (case-insensitive), sorted by display name.
        /// maxResultCount below 0 means no limit; ResultCount counts all matches.
        /// </summary>
        public LookupContactResult Lookup(string searchText, int maxResultCount, int offset)
        {
            var matches = Search(GetContacts(), searchText);
            return new LookupContactResult
            {
                ResultCount = matches.Count,
                Contacts = Page(matches, maxResultCount, offset)
            };
        }

        internal static List<LookupContact> Search(IEnumerable<Contact> candidates, string searchText)
        {
            var result = new List<LookupContact>();
            foreach (var contact in candidates.OrderBy(c => c.DisplayName, StringComparer.CurrentCultureIgnoreCase))
            {
                var fields = new List<KeyValuePair<string, string>>();
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    string text = searchText.Trim();
                    AddIfMatching(fields, "user_id", contact.User?.URI, text);
                    AddIfMatching(fields, "community_id", contact.User?.Community, text);
                    AddIfMatching(fields, "name", contact.Name, text);
                    AddIfMatching(fields, "surname", contact.Surname, text);
                    AddIfMatching(fields, "preferred_name", contact.PreferredName, text);
                    AddIfMatching(fields, "org", contact.OrganizationName, text);
                    AddIfMatching(fields, "role", contact.RoleName, text);
                    if (fields.Count == 0)
                    {
                        continue;
                    }
                }
                result.Add(new LookupContact { Contact = contact, MatchingFields = fields });
            }
            return result;
        }

        internal static List<LookupContact> Page(List<LookupContact> matches, int maxResultCount, int offset)
        {
            IEnumerable<LookupContact> page = matches.Skip(Math.Max(offset, 0));
            if (maxResultCount >= 0)
            {
                page = page.Take(maxResultCount);
            }
            return page.ToList();
        }

        private static void AddIfMatching(List<KeyValuePair<string, string>> fields, string key, string value, string text)
        {
            if (!string.IsNullOrEmpty(value) && value.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                fields.Add(new KeyValuePair<string, string>(key, value));
            }
        }
    }

    public sealed class MessageStoreWrapper
    {
        private readonly Engine engine;
        private readonly List<Message> messages = new List<Message>();
        private readonly Dictionary<long, File> files = new Dictionary<long, File>();

        internal MessageStoreWrapper(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// Stores the message and sets its ID; the ID is -1 when a message with the UID is stored
        /// already.
        /// </summary>
        public void Add(ref Message message)
        {
            if (message == null)
            {
                return;
            }

            var stored = message.Clone();
            lock (engine.Sync)
            {
                if (messages.Any(m => m.UID == stored.UID))
                {
                    message.ID = -1;
                    return;
                }
                stored.ID = engine.NextID();
                messages.Add(stored);
            }
            message.ID = stored.ID;
        }

        /// <summary>
        /// Replaces the stored message with the same ID; false when there is none.
        /// </summary>
        public bool Update(Message message)
        {
            if (message == null)
            {
                return false;
            }

            lock (engine.Sync)
            {
                int index = messages.FindIndex(m => m.ID == message.ID);
                if (index < 0)
                {
                    return false;
                }
                messages[index] = message.Clone();
                return true;
            }
        }

        /// <summary>
        /// Removes the chat with the user: its messages and their file records.
        /// </summary>
        public void RemoveMessages(UserData user)
        {
            lock (engine.Sync)
            {
                foreach (var message in messages.Where(m => m.User == user))
                {
                    files.Remove(message.ID);
                }
                messages.RemoveAll(m => m.User == user);
            }
        }

        public void RemoveAllMessages()
        {
            lock (engine.Sync)
            {
                messages.Clear();
                files.Clear();
            }
        }

        public Message FindMessage(string uid)
        {
            lock (engine.Sync)
            {
                return messages.FirstOrDefault(m => m.UID == uid)?.Clone();
            }
        }

        /// <summary>
        /// The messages exchanged with the user, oldest first.
        /// </summary>
        public List<Message> FindMessages(UserData user)
        {
            lock (engine.Sync)
            {
                return messages.Where(m => m.User == user).OrderBy(m => m.Timestamp).ThenBy(m => m.ID).Select(m => m.Clone()).ToList();
            }
        }

        /// <summary>
        /// The newest message of each user.
        /// </summary>
        public List<Message> FindMostRecentMessagesByUsers()
        {
            lock (engine.Sync)
            {
                return messages
                    .GroupBy(m => m.User)
                    .Select(g => g.OrderByDescending(m => m.Timestamp).ThenByDescending(m => m.ID).First().Clone())
                    .ToList();
            }
        }

        /// <summary>
        /// Received messages from the user not read yet.
        /// </summary>
        public int GetUnreadMessageCount(UserData user)
        {
            lock (engine.Sync)
            {
                return messages.Count(m => m.User == user && m.State == MessageState.Inbox && !m.IsRead);
            }
        }

        public void MarkAllUnreadAsReadForState(UserData user, MessageState state)
        {
            lock (engine.Sync)
            {
                foreach (var message in messages.Where(m => m.User == user && m.State == state && !m.IsRead))
                {
                    message.IsRead = true;
                }
            }
        }

        public File FindFile(long messageID)
        {
            lock (engine.Sync)
            {
                return files.TryGetValue(messageID, out File file) ? file : null;
            }
        }

        /// <summary>
        /// Stores (or replaces) where the message's attachment is hosted and its crypto; false
        /// when the message is not stored.
        /// </summary>
        public bool AddFile(long messageID, string uri, CryptoData crypto)
        {
            lock (engine.Sync)
            {
                if (!messages.Any(m => m.ID == messageID))
                {
                    return false;
                }
                files[messageID] = new File { URI = uri, Crypto = crypto };
                return true;
            }
        }

        // Callers hold engine.Sync.
        internal Message FindMessageRecord(string uid)
        {
            return messages.FirstOrDefault(m => m.UID == uid);
        }
    }

    public sealed class RoomStoreWrapper
    {
        private readonly Engine engine;
        private readonly List<Room> rooms = new List<Room>();
        private readonly List<RoomMessage> messages = new List<RoomMessage>();
        private readonly List<RoomParticipant> participants = new List<RoomParticipant>();
        private readonly List<RemoteState> states = new List<RemoteState>();
        private readonly Dictionary<long, File> files = new Dictionary<long, File>();

        internal RoomStoreWrapper(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// Replaces the stored room with the same name; false when there is none.
        /// </summary>
        public bool UpdateRoom(Room room)
        {
            if (room == null)
            {
                return false;
            }

            lock (engine.Sync)
            {
                int index = rooms.FindIndex(r => r.Name == room.Name);
                if (index < 0)
                {
                    return false;
                }
                rooms[index] = room.Clone();
                return true;
            }
        }

        /// <summary>
        /// Removes the room record and its participants; its messages are removed with
        /// RemoveRoomMessages.
        /// </summary>
        public bool RemoveRoom(string roomName)
        {
            lock (engine.Sync)
            {
                participants.RemoveAll(p => p.RoomName == roomName);
                return rooms.RemoveAll(r => r.Name == roomName) > 0;
            }
        }

        /// <summary>
        /// Stores a room message and sets its ID; the ID is -1 when a message with the UID is
        /// stored already.
        /// </summary>
        public void AddRoomMessage(ref RoomMessage message)
        {
            if (message == null)
            {
                return;
            }

            var stored = message.Clone();
            lock (engine.Sync)
            {
                if (!StoreMessage(stored))
                {
                    message.ID = -1;
                    return;
                }
            }
            message.ID = stored.ID;
        }

        /// <summary>
        /// Replaces the stored room message with the same ID; false when there is none.
        /// </summary>
        public bool UpdateRoomMessage(RoomMessage message)
        {
            if (message == null)
            {
                return false;
            }

            lock (engine.Sync)
            {
                int index = messages.FindIndex(m => m.ID == message.ID);
                if (index < 0)
                {
                    return false;
                }
                messages[index] = message.Clone();
                return true;
            }
        }

        /// <summary>
        /// Removes the room's messages with their file records and delivery states.
        /// </summary>
        public void RemoveRoomMessages(string roomName)
        {
            lock (engine.Sync)
            {
                foreach (var message in messages.Where(m => m.RoomName == roomName))
                {
                    files.Remove(message.ID);
                    states.RemoveAll(s => s.MessageUID == message.UID);
                }
                messages.RemoveAll(m => m.RoomName == roomName);
            }
        }

        public void RemoveAllRoomMessages()
        {
            lock (engine.Sync)
            {
                messages.Clear();
                files.Clear();
                states.Clear();
            }
        }

        public List<Room> GetRooms()
        {
            lock (engine.Sync)
            {
                return rooms.Select(r => r.Clone()).ToList();
            }
        }

        public Room GetRoom(string roomName)
        {
            lock (engine.Sync)
            {
                return rooms.FirstOrDefault(r => r.Name == roomName)?.Clone();
            }
        }

        public RoomMessage FindRoomMessage(string uid)
        {
            lock (engine.Sync)
            {
                return messages.FirstOrDefault(m => m.UID == uid)?.Clone();
            }
        }

        public RoomMessage FindRoomMessage(long id)
        {
            lock (engine.Sync)
            {
                return messages.FirstOrDefault(m => m.ID == id)?.Clone();
            }
        }

        /// <summary>
        /// The room's messages, oldest first.
        /// </summary>
        public List<RoomMessage> FindRoomMessages(string roomName)
        {
            lock (engine.Sync)
            {
                return messages.Where(m => m.RoomName == roomName).OrderBy(m => m.Timestamp).ThenBy(m => m.ID).Select(m => m.Clone()).ToList();
            }
        }

        /// <summary>
        /// The newest message of each room.
        /// </summary>
        public List<RoomMessage> GetMostRecentMessagesByRooms()
        {
            lock (engine.Sync)
            {
                return messages
                    .GroupBy(m => m.RoomName)
                    .Select(g => g.OrderByDescending(m => m.Timestamp).ThenByDescending(m => m.ID).First().Clone())
                    .ToList();
            }
        }

        /// <summary>
        /// Messages received in the room not read yet.
        /// </summary>
        public int GetUnreadMessageCount(string roomName)
        {
            lock (engine.Sync)
            {
                return messages.Count(m => m.RoomName == roomName && m.State == MessageState.Inbox && !m.IsFromMe && !m.IsRead);
            }
        }

        public void MarkAllUnreadAsReadForRoom(string roomName)
        {
            lock (engine.Sync)
            {
                foreach (var message in messages.Where(m => m.RoomName == roomName && !m.IsFromMe && !m.IsRead))
                {
                    message.IsRead = true;
                }
            }
        }

        public File FindRoomFile(long messageID)
        {
            lock (engine.Sync)
            {
                return files.TryGetValue(messageID, out File file) ? file : null;
            }
        }

        /// <summary>
        /// Stores (or replaces) where the room message's attachment is hosted and its crypto;
        /// false when the message is not stored.
        /// </summary>
        public bool AddRoomFile(long messageID, string uri, CryptoData crypto)
        {
            lock (engine.Sync)
            {
                if (!messages.Any(m => m.ID == messageID))
                {
                    return false;
                }
                files[messageID] = new File { URI = uri, Crypto = crypto };
                return true;
            }
        }

        public List<RoomParticipant> GetRoomParticipants(string roomName)
        {
            lock (engine.Sync)
            {
                return participants.Where(p => p.RoomName == roomName).Select(p => p.Clone()).ToList();
            }
        }

        public RoomParticipant GetRoomParticipant(string roomName, UserData user)
        {
            lock (engine.Sync)
            {
                return participants.FirstOrDefault(p => p.RoomName == roomName && p.User == user)?.Clone();
            }
        }

        /// <summary>
        /// Stores the participants; one already stored for the room and user is replaced.
        /// </summary>
        public void AddRoomParticipants(List<RoomParticipant> list)
        {
            if (list == null)
            {
                return;
            }

            lock (engine.Sync)
            {
                foreach (var participant in list)
                {
                    StoreParticipant(participant.Clone());
                }
            }
        }

        /// <summary>
        /// Starts the delivery states of a sent room message: one per participant still in the
        /// room, other than the sender. States kept for the UID before are replaced.
        /// </summary>
        public void InitRoomMessageStates(string roomName, UserData sender, string uid)
        {
            lock (engine.Sync)
            {
                states.RemoveAll(s => s.MessageUID == uid);
                foreach (var participant in participants.Where(p => p.RoomName == roomName && p.User != sender && IsInRoom(p.State)))
                {
                    states.Add(new RemoteState { MessageUID = uid, Receiver = participant.User });
                }
            }
        }

        public List<RemoteState> GetRoomMessageStates(string uid)
        {
            lock (engine.Sync)
            {
                return states.Where(s => s.MessageUID == uid).Select(s => s.Clone()).ToList();
            }
        }

        // Callers hold engine.Sync.
        internal bool StoreMessage(RoomMessage message)
        {
            if (messages.Any(m => m.UID == message.UID))
            {
                return false;
            }
            message.ID = engine.NextID();
            messages.Add(message);
            return true;
        }

        internal RoomMessage FindMessageRecord(string uid)
        {
            return messages.FirstOrDefault(m => m.UID == uid);
        }

        internal Room FindRoomRecord(string roomName)
        {
            return rooms.FirstOrDefault(r => r.Name == roomName);
        }

        internal void StoreRoom(Room room)
        {
            rooms.RemoveAll(r => r.Name == room.Name);
            rooms.Add(room);
        }

        internal RoomParticipant FindParticipantRecord(string roomName, UserData user)
        {
            return participants.FirstOrDefault(p => p.RoomName == roomName && p.User == user);
        }

        internal void StoreParticipant(RoomParticipant participant)
        {
            participants.RemoveAll(p => p.RoomName == participant.RoomName && p.User == participant.User);
            participants.Add(participant);
        }

        internal IEnumerable<RoomParticipant> ParticipantRecords(string roomName)
        {
            return participants.Where(p => p.RoomName == roomName);
        }

        private static bool IsInRoom(RoomParticipant.ParticipantState state)
        {
            return state != RoomParticipant.ParticipantState.None
                && state != RoomParticipant.ParticipantState.Left
                && state != RoomParticipant.ParticipantState.Removed
                && state != RoomParticipant.ParticipantState.Declined;
        }
    }

    public sealed class CallLogWrapper
    {
        private readonly Engine engine;
        private readonly List<CallInfo> calls = new List<CallInfo>();

        internal CallLogWrapper(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// The call with the ID; null when there is none.
        /// </summary>
        public CallInfo GetCall(long id)
        {
            lock (engine.Sync)
            {
                return calls.FirstOrDefault(c => c.ID == id)?.Clone();
            }
        }

        /// <summary>
        /// All calls, newest first.
        /// </summary>
        public List<CallInfo> GetCalls()
        {
            lock (engine.Sync)
            {
                return calls.OrderByDescending(c => c.Timestamp).ThenByDescending(c => c.ID).Select(c => c.Clone()).ToList();
            }
        }

        /// <summary>
        /// Missed calls not checked yet.
        /// </summary>
        public int GetMissedCallCount()
        {
            lock (engine.Sync)
            {
                return calls.Count(c => c.IsMissed && !c.IsChecked);
            }
        }

        /// <summary>
        /// Marks a call seen (or not); false when there is no call with the ID.
        /// </summary>
        public bool SetChecked(long id, bool isChecked)
        {
            lock (engine.Sync)
            {
                var call = calls.FirstOrDefault(c => c.ID == id);
                if (call == null)
                {
                    return false;
                }
                call.IsChecked = isChecked;
                return true;
            }
        }

        public void MarkAllCallsAsChecked()
        {
            lock (engine.Sync)
            {
                foreach (var call in calls)
                {
                    call.IsChecked = true;
                }
            }
        }

        public void RemoveAllCalls()
        {
            lock (engine.Sync)
            {
                calls.Clear();
            }
        }

        public bool Remove(CallInfo call)
        {
            if (call == null)
            {
                return false;
            }

            lock (engine.Sync)
            {
                return calls.RemoveAll(c => c.ID == call.ID) > 0;
            }
        }

        // Logs a call that starts now; returns the entry's ID.
        internal long Add(UserData user, CallType type, bool isIncoming)
        {
            var call = new CallInfo { ID = engine.NextID(), User = user, Type = type, Timestamp = Engine.Now(), IsIncoming = isIncoming };
            lock (engine.Sync)
            {
                calls.Add(call);
            }
            return call.ID;
        }

        internal void Finish(long id, bool isMissed, long duration)
        {
            lock (engine.Sync)
            {
                var call = calls.FirstOrDefault(c => c.ID == id);
                if (call != null)
                {
                    call.IsMissed = isMissed;
                    call.Duration = duration;
                }
            }
        }
    }
}
