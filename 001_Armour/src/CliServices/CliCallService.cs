/*
 * Places a call by forwarding the arguments to CallHelper.Call, with null as fourth argument.
 */
using Armour.Interfaces;

namespace Armour.CliServices
{
    public class CliCallService : ICallService
    {
        public bool Call(string number, string community, bool isVideo)
        {
            return CallHelper.Call(number, community, isVideo, null);
        }
    }
}
