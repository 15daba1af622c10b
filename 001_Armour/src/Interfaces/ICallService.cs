namespace Armour.Interfaces
{
    /// <summary>
    /// Places outgoing calls; returns false when the call could not be placed.
    /// </summary>
    public interface ICallService
    {
        bool Call(string number, string community, bool isVideo);
    }
}
