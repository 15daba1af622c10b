/*
 * Creates a new licences window on each call and shows it modelessly.
 */
using Armour.Interfaces;

namespace Armour.Services
{
    public class WindowService : IWindowService
    {
        public void ShowLicensesWindow()
        {
            var licenceWindow = new LicencesWindow();
            licenceWindow.Show();
        }
    }
}
