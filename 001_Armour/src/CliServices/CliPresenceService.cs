/*
 * Answers online checks by asking Meta.Presence about the given user and community.
 */
using Armour.Interfaces;

namespace Armour.CliServices
{
    class CliPresenceService : IPresenceService
    {
        public bool IsOnline(string user, string community)
        {
            return Meta.Presence.IsOnline(user, community);
        }
    }
}
