/*
 * Extension helpers over the core message types. ApplyLifetime sets BurnTime from the message's
 * direction and burn mode, and GetTextData and SetTextData read and write the body, which Message
 * stores as Base64 and RoomMessage stores as plain text. ApplyRoomEvent and ParseRoomEvent map
 * twelve RoomEvent values to "text/info_..." MIME strings and back using the same strings, so a
 * value written by one is read back by the other. A new event has to be added to both switches to
 * keep that round trip.
 */
using Armour.Core;

namespace Armour
{
    public static class MessageExtensions
    {
        /// <summary>
        /// A null message is ignored rather than raising an exception.
        /// </summary>
        public static void ApplyLifetime(this MessageBase message, ulong lifetime)
        {
            if (message == null)
            {
                return;
            }

            // Every message that is not Outgoing gets BurnTime 0, whatever its burn mode.
            if (message.MessageType == MessageType.Outgoing)
            {
                // For burn-on-read, BurnTime becomes an absolute point: a Timestamp of 1000 with a
                // lifetime of 60 gives 1060. Any other mode stores the lifetime unchanged, without
                // adding Timestamp.
                if (message.BurnMode == MessageBurnMode.BurnOnRead)
                {
                    message.BurnTime = (ulong)message.Timestamp + lifetime;
                }
                else
                {
                    message.BurnTime = lifetime;
                }
            }
            else
            {
                message.BurnTime = 0;
            }
        }

        /// <summary>
        /// Message bodies are Base64-decoded and RoomMessage bodies are returned as they are. Any
        /// other subtype, and null, yields an empty string rather than null.
        /// </summary>
        public static string GetTextData(this MessageBase message)
        {
            if (message is Message oneXMessage)
            {
                return StringHelper.DecodeBase64(oneXMessage.BodyBASE64);
            }

            if (message is RoomMessage roomMessage)
            {
                return roomMessage.Body;
            }

            return string.Empty;
        }

        /// <summary>
        /// Mirrors GetTextData: Message bodies are Base64-encoded before storing, and for any other
        /// subtype or a null message nothing is changed.
        /// </summary>
        public static void SetTextData(this MessageBase message, string newData)
        {
            if (message is Message oneXMessage)
            {
                oneXMessage.BodyBASE64 = StringHelper.EncodeBase64(newData);
            }
            else if (message is RoomMessage roomMessage)
            {
                roomMessage.Body = newData;
            }
        }

        /// <summary>
        /// An event with no case here, such as None, leaves the existing MimeType untouched.
        /// </summary>
        public static void ApplyRoomEvent(this RoomMessage message, RoomEvent eventType)
        {
            switch (eventType)
            {
                case RoomEvent.Left:
                    message.MimeType = "text/info_left";
                    break;

                case RoomEvent.Removed:
                    message.MimeType = "text/info_removed";
                    break;

                case RoomEvent.RoomDestroyed:
                    message.MimeType = "text/info_group_closed";
                    break;

                case RoomEvent.Joined:
                    message.MimeType = "text/info_joined";
                    break;

                case RoomEvent.Created:
                    message.MimeType = "text/info_created";
                    break;

                case RoomEvent.SubjectChanged:
                    message.MimeType = "text/info_subject_changed";
                    break;

                case RoomEvent.DeclinedInvite:
                    message.MimeType = "text/info_declined_invite";
                    break;

                case RoomEvent.Invited:
                    message.MimeType = "text/info_invited";
                    break;

                case RoomEvent.OwnershipGranted:
                    message.MimeType = "text/info_ownership_granted";
                    break;

                case RoomEvent.OwnershipRevoked:
                    message.MimeType = "text/info_ownership_revoked";
                    break;

                case RoomEvent.FailedRoomClosed:
                    message.MimeType = "text/info_failed_room_closed";
                    break;

                case RoomEvent.FailedTooManyUsers:
                    message.MimeType = "text/info_failed_too_many_users";
                    break;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and any unlisted or null MimeType maps to
        /// RoomEvent.None.
        /// </summary>
        public static RoomEvent ParseRoomEvent(this RoomMessage message)
        {
            switch (message.MimeType)
            {
                case "text/info_left":
                    return RoomEvent.Left;

                case "text/info_removed":
                    return RoomEvent.Removed;

                case "text/info_group_closed":
                    return RoomEvent.RoomDestroyed;

                case "text/info_joined":
                    return RoomEvent.Joined;

                case "text/info_created":
                    return RoomEvent.Created;

                case "text/info_subject_changed":
                    return RoomEvent.SubjectChanged;

                case "text/info_declined_invite":
                    return RoomEvent.DeclinedInvite;

                case "text/info_invited":
                    return RoomEvent.Invited;

                case "text/info_ownership_granted":
                    return RoomEvent.OwnershipGranted;

                case "text/info_ownership_revoked":
                    return RoomEvent.OwnershipRevoked;

                case "text/info_failed_room_closed":
                    return RoomEvent.FailedRoomClosed;

                case "text/info_failed_too_many_users":
                    return RoomEvent.FailedTooManyUsers;

                default:
                    return RoomEvent.None;
            }
        }
    }
}
