namespace Armour.Interfaces
{
    /// <summary>
    /// Bootstrap details the UI uses.
    /// </summary>
    public interface IBssService
    {
        int BssVersion { get; }
    }
}
