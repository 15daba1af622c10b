namespace Armour.Interfaces
{
    /// <summary>
    /// Opens one-to-one chats.
    /// </summary>
    public interface IChatService
    {
        void OpenChat(string user, string community);
    }
}
