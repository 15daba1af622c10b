using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Armour.Core;
 
namespace Armour.MVVM.ViewModels
{
	/// <summary>
	/// One row in the chat list, built from a direct message, a room message, or a room that has no
	/// messages yet.
	/// </summary>
	public class ChatViewModel : ObservableObject
	{
        #region Properties
        public bool IsRoom { get; private set; }

        public string Caption { get; private set; }

        public string ContentPreview { get; private set; }

        public string Date { get; private set; }

        public MessageBase Message { get; private set; }

        public string Number { get; private set; }

        public string Community { get; private set; }

        public Contact Contact { get; private set; }

        public Room Room { get; private set; }

        public int Unread { get; private set; }

        public int UnreadForDisplay { get; private set; }

        public bool ShowMarkAsRead { get => Unread > 0; }

        public bool ShowMarkAsUnread { get => Unread == 0 && HasMessages; }

        public long SortingTimestamp { get; private set; }

        public bool IsRoomInvite { get; private set; }

        public bool HasMessages { get; private set; }
        #endregion



        #region Constructors
        /// <summary>
        /// Constructor for the object based on a plain message.
        /// </summary>        
        public ChatViewModel(Message message)
		{
            IsRoom = false;
            // The caption is the resolved display name for the user, not the raw URI.
            Caption = Meta.Lookup.Resolve(message.User);

            // Decide what content preview to show depending on the type of message and its context
            if (message.BurnMode == MessageBurnMode.APPROVED && message.IsFromMe == false && !Meta.Messages.IsBurnScheduled(message.UID))
            {
                // Time sensitive, was never acknowledged and isn't burned yet because it wasn't sent by us and we didn't schedule it yet
                // So it must be received by us but was either not read or not burned yet.
                ContentPreview = ArmourStrings.TimeSensitive;
            }
            else if (!String.IsNullOrWhiteSpace(message.RelativeFile))
            {
                // Attachments show the relative file name instead of the body.
                ContentPreview = $"Attachment: {message.RelativeFile}";
            }
            else
            {
                // Direct message bodies are stored as Base64 and decoded before the first line is
                // taken.
                ContentPreview = StringHelper.ExtractFirstLine(StringHelper.DecodeBase64(message.BodyBASE64));
            }

            // Parse the timestamp and decide its precision based on the date it's representing
            DateTimeOffset timestampTime = DateTimeHelper.ParseTimestamp(message.Timestamp);
            // Today's messages show only the short time, and older ones show the short date and
            // time. For example, a message from 9:05 today shows the time alone.
            Date = (timestampTime.Date == DateTime.Today) ? timestampTime.ToString("t") : timestampTime.ToString("g");

            Message = message;
            Number = message.User.URI;
            Community = message.User.Community;

            Contact = Meta.Core.Contacts.GetContact(message.User);
            Room = null;

            Unread = Meta.Core.Messages.GetUnreadMessageCount(message.User);
            UnreadForDisplay = Unread;

            // The raw message timestamp drives the list order; the formatted Date is never used
            // for sorting.
            SortingTimestamp = message.Timestamp;

            HasMessages = true;
        }


        /// <summary>
        /// Constructor for the object based on a room message.
        /// </summary>
        public ChatViewModel(RoomMessage message, Room room)
        {
            IsRoom = true;
            // Rooms without a subject fall back to the fixed "Group chat" caption.
            Caption = room.Subject ?? "Group chat";

            // Decide what content preview to show depending on the type of message and its context
            if (message.BurnMode == MessageBurnMode.APPROVED && message.IsFromMe == false && !Meta.Messages.IsBurnScheduled(message.UID))
            {
                // Time sensitive, was never acknowledged and isn't burned yet because it wasn't sent by us and we didn't schedule it yet
                // So it must be received by us but was either not read or not burned yet.
                ContentPreview = ArmourStrings.TimeSensitive;
            }
            else if (!String.IsNullOrWhiteSpace(message.RelativeFile))
            {
                ContentPreview = $"Attachment: {message.RelativeFile}";
            }
            else if (message.IsEvent)
            {
                // Event messages show generated event text instead of a body.
                ContentPreview = message.GetEventPreviewText();
            }
            else
            {
                // Room message bodies are used as they are, with no Base64 decoding, unlike direct
                // messages.
                ContentPreview = StringHelper.ExtractFirstLine(message.Body);
            }

            // Parse the timestamp and decide its precision based on the date it's representing
            DateTimeOffset timestampTime = DateTimeHelper.ParseTimestamp(message.Timestamp);
            Date = (timestampTime.Date == DateTime.Today) ? timestampTime.ToString("t") : timestampTime.ToString("g");

            Message = message;
            Number = message.User.URI;
            Community = message.User.Community;
            
            // Rooms have no single contact, so Contact stays null.
            Contact = null;
            Room = room;
            Unread = Meta.Core.Rooms.GetUnreadMessageCount(room.Name);
            if (room.Status == RoomStatus.Invited)
            {
                // A pending invitation adds one to the displayed badge without changing Unread, so
                // mark-as-read depends only on real unread messages. For example, 2 unread plus an
                // invite shows 3.
                UnreadForDisplay = Unread + 1;
            }
            else
            {
                UnreadForDisplay = Unread;
            }
           

            SortingTimestamp = message.Timestamp;

            HasMessages = true;

            if(message.IsEvent)
            {
                // Only event messages are checked; for any other message IsRoomInvite stays false.
                IsRoomInvite = message.ParseRoomEvent() == RoomEvent.Invited;
            }
        }


        /// <summary>
        /// Constructor for the object based on room data.
        /// </summary>
        /// <remarks>
        /// Used only for group chats that don't have any messages yet.
        /// </remarks>
        public ChatViewModel(Room room)
        {
            IsRoom = true;
            Caption = room.Subject ?? "Group chat";
			ContentPreview = string.Empty;
            Date = string.Empty;

            Message = null;

            // Derive the URI and community
            Number = string.Empty;
            Community = string.Empty;
            if (!string.IsNullOrEmpty(room.OwnerURI))
            {
                // The owner URI is split only when it has exactly one '@'; otherwise Number and
                // Community stay empty.
                var parts = room.OwnerURI.Split('@');
                if (parts.Length == 2)
                {
                    Number = parts[0];
                    Community = parts[1];
                }
            }


            Contact = null;
            Room = room;
            Unread = Meta.Core.Rooms.GetUnreadMessageCount(room.Name);
            if (room.Status == RoomStatus.Invited)
            {
                UnreadForDisplay = Unread + 1;
            }
            else
            {
                UnreadForDisplay = Unread;
            }
            
            // Evaluates to 0, which places message-less rooms after every chat with messages.
            SortingTimestamp = DateTimeOffset.FromUnixTimeSeconds(0).ToUnixTimeSeconds();

            // With no messages, ShowMarkAsUnread is false even when nothing is unread.
            HasMessages = false;
        }
		#endregion
	}
}
