using Armour.Core;

namespace Armour
{
    public static class RoomExtensions
    {
        #region Extensions

        /// <summary>
        /// Checks whether the provided user object is registered as the owner of the room.
        /// </summary>
        /// <param name="r">This <see cref="Room" />.</param>
        /// <returns>A boolean value.</returns>
        public static bool IsOwner(this Room r)
        {
            // A user who is not a participant counts as not the owner.
            RoomParticipant participant = Meta.Core.Rooms.GetRoomParticipant(r.Name, Meta.Core.User);
            return participant != null && participant.IsRoomOwner();
        }

        /// <summary>
        /// Checks whether this client is in a room.
        /// </summary>
        /// <param name="r">This <see cref="Room" />.</param>
        /// <returns>A boolean value.</returns>
        public static bool IsMember(this Room r)
        {
            // Only the Member state counts; any other participant state returns false.
            RoomParticipant participant = Meta.Core.Rooms.GetRoomParticipant(r.Name, Meta.Core.User);
            if (participant != null)
                return participant.State == RoomParticipant.ParticipantState.Member;

            return false;
        }

        /// <summary>
        /// Checks whether the room has only one owner.
        /// </summary>
        /// <param name="r">This <see cref="Room" />.</param>
        /// <returns>A boolean value.</returns>
        public static bool HasSingleOwner(this Room r)
        {
            // Returns false as soon as a second owner is found. It also returns true when the room
            // has no owner at all.
            var participants = Meta.Core.Rooms.GetRoomParticipants(r.Name);
            bool hasOwner = false;
            foreach (RoomParticipant participant in participants)
            {
                // Check for owners list
                if (participant.IsRoomOwner())
                {
                    // Check previous found
                    if (hasOwner)
                        return false;

                    hasOwner = true;
                }
            }

            return true;
        }
        #endregion
    }
}
