/*
 * Empty message type with no fields; receivers can only react to its arrival.
 */
namespace Armour.Messaging
{
    public class ContactDeletedMessage { }
}
