/*
 * Declares directory lookup by search text with paging, plus a lookup of the current user.
 */
using Armour.Data;

namespace Armour.Interfaces
{
    public interface IGddService
    {
        GddLookupResult Lookup(string searchText, int maxResultCount = 100, int offset = 0);

        GddLookupSelfResult LookupSelf();
    }
}
