/*
 * Exposes a bootstrap version read once from Meta.Core when the service is constructed.
 */
using Armour.Interfaces;

namespace Armour.CliServices
{
    public class CliBssService : IBssService
    {
        private int bssVersion;
        public int BssVersion => bssVersion;

        public CliBssService()
        {
            bssVersion = Meta.Core.BootstrapVersion;
        }
    }
}
