namespace Armour.Interfaces
{
    /// <summary>
    /// Presence state of contacts.
    /// </summary>
    public interface IPresenceService
    {
        bool IsOnline(string user, string community);
    }
}
