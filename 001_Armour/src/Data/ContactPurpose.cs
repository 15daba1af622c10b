/*
 * Classifies a contact as a colleague or not, stored in Contact.Purpose.
 */
namespace Armour.Data
{
    public enum ContactPurpose
    {
        Colleague,
        NotColleague
    }
}
