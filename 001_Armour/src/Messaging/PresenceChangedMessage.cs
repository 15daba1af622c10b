/*
 * Immutable message holding a user id, a community string and an online flag, each set once by the
 * constructor.
 */
namespace Armour.Messaging
{
    public class PresenceChangedMessage
    {
        public string UId { get; }
        public string Community { get; }
        public bool IsOnline { get; }
        
        public PresenceChangedMessage(string uId, string community, bool isOnline)
        {
            UId = uId;
            Community = community;
            IsOnline = isOnline;
        }
    }
}
