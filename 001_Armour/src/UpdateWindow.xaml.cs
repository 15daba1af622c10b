using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;
using System.Windows.Input;

namespace Armour
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        #region Variables

        /// <summary>
        /// New available version of application
        /// </summary>
        private readonly Update update;

        #endregion

        /// <summary>
        /// Get current version
        /// </summary>
        public string Version { get; private set; }

        #region Constructor

        /// <summary>
        /// Create class instance
        /// </summary>
        public UpdateWindow()
        {
            InitializeComponent();
            // Version raises no change notification, so it is set before the OneWay binding reads
            // it when the window becomes its own data context.
            Version = App.Self.Services.GetService<Interfaces.IAppInfoService>().Version.ToString();
            // The XAML binds the current version label to Version, so the window must be its own
            // data context.
            DataContext = this;
        }

        /// <summary>
        /// Create class instance and set important variables
        /// </summary>
        /// <param name="newVersion">New available version</param>
        public UpdateWindow(Update newVersion) : this()
        {
            this.update = newVersion;
            // Release notes are shown only when they are an absolute URL; plain text or a relative
            // path hides the notes label and browser instead of failing.
            if (!string.IsNullOrWhiteSpace(update.ReleaseNotes) && Uri.IsWellFormedUriString(update.ReleaseNotes, UriKind.Absolute)) {
                notesBrowser.Source = new Uri(update.ReleaseNotes);
            }
            else {
                notesLabel.Visibility = Visibility.Collapsed;
                notesBrowser.Visibility = Visibility.Collapsed;
            }
            // newVersionLabel is a Run in the XAML, so its Text property sets the inline version
            // text.
            newVersionLabel.Text = update.VersionString;
        }

        #endregion

        #region Base function overrides

        /// <summary>
        /// Size buttons can only be removed once the native window handle exists, which is first
        /// guaranteed here.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.RemoveSizeButtons(this);
        }

        #endregion

        #region Events

        /// <summary>
        /// Initiate update
        /// </summary>
        private void Install_Click(object sender, RoutedEventArgs e)
        {
            // The download window owns the rest of the update; this window closes as soon as it is
            // shown.
            var UpdateWindow = new UpdateDownloadWindow(update);
            UpdateWindow.Show();
            Close();
        }

        /// <summary>
        /// Cancel update
        /// </summary>
        private void Postpone_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cancel window by esc key
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Marking the key handled stops Escape from reaching other controls after the
                // window closes.
                e.Handled = true;
                Close();
            }
        }

        #endregion
    }
}
