/*
 * Lists connectivity levels, from None through LocalOnly and InternetRestricted to full Internet.
 */
namespace Armour.Interop
{
    public enum ConnectivityLevel
    {
        None,
        LocalOnly,
        InternetRestricted,
        Internet
    }
}
