namespace Armour.Interfaces
{
    /// <summary>
    /// Opens windows on behalf of view models.
    /// </summary>
    public interface IWindowService
    {
        void ShowLicensesWindow();
    }
}
