namespace Armour.Interfaces
{
    /// <summary>
    /// Settings the UI services read.
    /// </summary>
    public interface ISettingsService
    {
        string AvatarFolderPath { get; }
    }
}
