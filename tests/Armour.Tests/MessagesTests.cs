/*
 * Tests MessageManager's sending and burning on a client that sends to its own account, so each
 * sent message comes back as a received copy in the same chat. Chat lists that chat from the
 * message store, and the tests poll it with Client.Eventually because answers arrive on other
 * threads. The cases are burn on send, burn started by marking messages read, a message queued
 * offline and sent on connect, and an attachment whose burn starts once it is marked sent.
 */
using System.Linq;
using Armour.Core;
using Xunit;

namespace Armour.Tests
{
    public class MessagesTests
    {
        /// <summary>
        /// The client's own user, which is both sender and recipient in these tests.
        /// </summary>
        private static UserData Self => new UserData(Client.User, Client.Community);

        private static Message[] Chat() => Meta.Core.Messages.FindMessages(Self).ToArray();

        [Fact]
        public void MessageIsSentAndBothCopiesBurnWhenTheirTimeIsUp()
        {
            Client.Start();
            Meta.Messages.Start();
            Meta.Connect.Connect();
            Assert.True(Client.Eventually(() => Meta.Connect.IsXMPPConnected));
            int modified = 0;
            Meta.Messages.MessageModified += () => modified++;

            // Sent to the own account, the message comes back as a received one
            Meta.Messages.Compose(Client.User, Client.Community, "burn after sending", MessageBurnMode.OnSend, 2);

            // Two entries are expected, the sent copy and the received copy, and neither may still
            // be Sending.
            Assert.True(Client.Eventually(() => Chat().Length == 2 && Chat().All(m => m.State != MessageState.Sending)));
            var sent = Chat().Single(m => m.IsFromMe);
            var received = Chat().Single(m => !m.IsFromMe);
            Assert.Equal(MessageState.Sent, sent.State);
            Assert.Equal(MessageType.Ephemeral, received.MessageType);
            Assert.Equal("burn after sending", received.GetTextData());
            // With OnSend the received copy's burn is scheduled as soon as it arrives.
            Assert.True(Meta.Messages.IsBurnScheduled(received.UID));

            Assert.True(Client.Eventually(() => Chat().All(m => m.State == MessageState.Deleted)));
            // A burned message stays in the store with state Deleted and its text emptied.
            Assert.Equal(string.Empty, Meta.Core.Messages.FindMessage(received.UID).GetTextData());
            Assert.True(modified > 0);
            // Burned messages count as scheduled: the inbox no longer hides their contents
            Assert.True(Meta.Messages.IsBurnScheduled(sent.UID));
            Assert.True(Meta.Messages.IsBurnScheduled(received.UID));
        }

        [Fact]
        public void MessageMarkedReadInTheInboxStartsItsBurn()
        {
            Client.Start();
            Meta.Messages.Start();
            Meta.Connect.Connect();
            Assert.True(Client.Eventually(() => Meta.Connect.IsXMPPConnected));

            Meta.Messages.Compose(Client.User, Client.Community, "burn after reading", MessageBurnMode.OnRead, 1);
            Assert.True(Client.Eventually(() => Chat().Any(m => !m.IsFromMe)));
            var received = Chat().Single(m => !m.IsFromMe);
            // With OnRead nothing is scheduled until the message is read.
            Assert.False(Meta.Messages.IsBurnScheduled(received.UID));

            // As the inbox's "Mark all as read" does
            Meta.Core.Messages.MarkAllUnreadAsReadForState(Self, MessageState.Inbox);
            // The store is marked first and RefreshUnreadCount is called after it, the same order
            // the inbox uses; the burn then runs until the message is Deleted.
            Meta.Messages.RefreshUnreadCount();

            Assert.True(Client.Eventually(() => Meta.Core.Messages.FindMessage(received.UID).State == MessageState.Deleted));
        }

        [Fact]
        public void MessageComposedOfflineIsSentOnConnectAndChatCanBeRemoved()
        {
            Client.Start();
            Meta.Messages.Start();
            int unread = -1;
            Meta.Messages.UnreadMessagesChanged += count => unread = count;

            Meta.Messages.Compose(Client.User, Client.Community, "hello", MessageBurnMode.None, 0);
            // Without a connection the message waits in the store as Sending.
            Assert.Equal(MessageState.Sending, Chat().Single().State);

            Meta.Connect.Connect();
            Assert.True(Client.Eventually(() => Chat().Length == 2 && Chat().All(m => m.State != MessageState.Sending)));
            // Once the received copy arrives, UnreadMessagesChanged reports a count of one.
            Assert.True(Client.Eventually(() => unread == 1));
            var received = Chat().Single(m => !m.IsFromMe);
            Assert.False(Meta.Messages.IsBurnScheduled(received.UID));

            Meta.Messages.SendReadNotification(received);
            // The read notification brings the count to zero before SendReadNotification returns,
            // with no polling.
            Assert.Equal(0, unread);

            Meta.Messages.RemoveChat(Client.User, Client.Community);
            // RemoveChat takes both copies out of the store.
            Assert.Empty(Chat());
        }

        [Fact]
        public void AttachmentStartsItsBurnOnceSent()
        {
            Client.Start();

            // As FileManager stores an upload, then marks it sent when the upload is done
            var message = new Message
            {
                UID = StringHelper.GenerateUUID(),
                User = Self,
                Timestamp = DateTimeHelper.Now(),
                State = MessageState.Sending,
                MessageType = MessageType.Ephemeral,
                BurnMode = MessageBurnMode.OnSend,
                BurnTime = 60,
            };
            // Add takes the message by ref, so its UID is read afterwards from the same variable.
            Meta.Messages.Add(ref message);
            Assert.False(Meta.Messages.IsBurnScheduled(message.UID));

            message.State = MessageState.Sent;
            // Moving to Sent is what schedules the burn of an OnSend message, the way a finished
            // upload does; the Sending state scheduled nothing.
            Meta.Messages.Update(message);

            Assert.True(Meta.Messages.IsBurnScheduled(message.UID));
        }
    }
}
