/*
 * Forwards directory lookups to Meta.Core.Gdd and returns its results unchanged; by default Lookup
 * asks for 100 results from offset 0.
 */
using Armour.Data;
using Armour.Interfaces;

namespace Armour.CliServices
{
    public class CliGddService : IGddService
    {
        public GddLookupResult Lookup(string searchText, int maxResultCount = 100, int offset = 0)
        {
            return Meta.Core.Gdd.lookup(searchText, maxResultCount, offset);
        }

        public GddLookupSelfResult LookupSelf()
        {
            return Meta.Core.Gdd.lookupSelf();
        }
    }
}
