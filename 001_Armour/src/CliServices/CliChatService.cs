/*
 * Opens a chat window for a user and community through Meta.Windows, with no launch action.
 */
using Armour.Interfaces;

namespace Armour.CliServices
{
    public class CliChatService : IChatService
    {
        public void OpenChat(string user, string community)
        {
            Meta.Windows.OpenChat(user, community, ChatWindow.ChatLaunchAction.None);
        }
    }
}
