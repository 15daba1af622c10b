/*
 * Kinds of contact held in Contact.Type and carried over by its copy constructor.
 */
namespace Armour.Data
{
    public enum ContactType
    {
        Normal,
        System,
        AAC,
        Gateway,
        Conference,
        Device
    }
}
