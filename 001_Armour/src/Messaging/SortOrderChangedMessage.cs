/*
 * Empty message type with no fields, sent purely as a notification.
 */
namespace Armour.Messaging
{
    public class SortOrderChangedMessage { }
}
