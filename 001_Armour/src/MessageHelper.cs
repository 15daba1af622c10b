using Armour.Core;

namespace Armour
{
    /// <summary>
    /// A container for message helper methods.
    /// </summary>
    public static class MessageHelper
    {
        #region Public methods

        /// <summary>
        /// Describes a group event message for display, e.g. "Ann left the group".
        /// </summary>
        /// <param name="message">The event message; its user is the one the event is about.</param>
        /// <returns>The event text, or an empty string for no message or a message that is not an event.</returns>
        public static string GetEventPreviewText(this RoomMessage message)
        {
            if (message == null)
                return string.Empty;

            bool isSelf = Meta.Core.IsSelf(message.User);
            string name = isSelf ? "You" : Meta.Lookup.Resolve(message.User);

            switch (message.ParseRoomEvent())
            {
                case RoomEvent.Left: return $"{name} left the group";
                case RoomEvent.Removed: return isSelf ? "You were removed from the group" : $"{name} was removed from the group";
                case RoomEvent.RoomDestroyed: return "The group was closed";
                case RoomEvent.Joined: return $"{name} joined the group";
                case RoomEvent.Created: return $"{name} created the group";
                case RoomEvent.SubjectChanged: return $"{name} renamed the group";
                case RoomEvent.DeclinedInvite: return $"{name} declined the invitation";
                case RoomEvent.Invited: return isSelf ? "You sent an invitation" : $"{name} invited you to the group";
                case RoomEvent.OwnershipGranted: return isSelf ? "You are now an owner of the group" : $"{name} is now an owner of the group";
                case RoomEvent.OwnershipRevoked: return isSelf ? "You are no longer an owner of the group" : $"{name} is no longer an owner of the group";
                case RoomEvent.FailedRoomClosed: return "Failed: the group is closed";
                case RoomEvent.FailedTooManyUsers: return "Failed: the group has too many members";
            }

            return string.Empty;
        }

        #endregion
    }
}
