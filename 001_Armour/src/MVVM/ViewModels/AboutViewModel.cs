using Armour.Interfaces;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;
 
namespace Armour.MVVM.ViewModels
{
    /// <summary>
    /// View model for the About view.
    /// </summary>
	public class AboutViewModel
	{
		#region Fields
		private IAppInfoService infoService;
        private IWindowService windowService;
		#endregion


		#region Properties
		/// <summary>
		/// Gets the name of the application.
		/// </summary>
		public string AppName
        {
            // Read through the info service on every access, so the values follow whatever the
            // service returns and nothing is cached here.
            get { return infoService.Name; }
        }

        /// <summary>
        /// Gets the version of the application.
        /// </summary>
        public string Version
        {
            // Formatted with the version's own ToString, so the shown text has whatever component
            // count that type produces.
            get { return infoService.Version.ToString(); }
        }

        /// <summary>
        /// Gets the copyright notice of the application.
        /// </summary>
        public string Copyright
        {
            get { return infoService.Copyright; }
        }

        /// <summary>
        /// Gets a command that shows the licenses in a new window.
        /// </summary>
        public ICommand ShowLicensesCommand { get; }
        #endregion


        #region Public Methods
        /// <summary>
        /// Initializes a new instance of <see cref="AboutViewModel"/> class.
        /// </summary>
        /// <param name="infoService">The application info service module.</param>
        /// <param name="windowService">The window service module.</param>
        public AboutViewModel(IAppInfoService infoService, IWindowService windowService)
        {
            this.infoService = infoService;
            this.windowService = windowService;
            // The command has no can-execute check, so the button is always enabled while this
            // view model exists.
            ShowLicensesCommand = new RelayCommand(ShowLicenses);
        }
		#endregion


		#region Private Methods
		/// <summary>
		/// Shows the licenses of third party assemblies in a new window.
		/// </summary>
		private void ShowLicenses()
        {
            windowService.ShowLicensesWindow();
        }
        #endregion
    }
}
