/*
 * Immutable message carrying one long ContactId, fixed by the constructor.
 */
namespace Armour.Messaging
{
    public class ContactChangedMessage
    {
        public long ContactId { get; }

        public ContactChangedMessage(long contactId)
        {
            ContactId = contactId;
        }
    }
}
