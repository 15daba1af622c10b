using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;

namespace Armour
{
    /// <summary>
    /// Interaction logic for UpdateDownloadWindow.xaml
    /// </summary>
    public partial class UpdateDownloadWindow : Window
    {
        #region Constants

        /// <summary>
        /// Auto update cmd parameter
        /// </summary>
        private const string strUpdateCmd = "AUTOUPDATE=1";

        #endregion


        #region Variables
        /// <summary>
        /// Latest version of application
        /// </summary>
        private readonly Update update;

        /// <summary>
        /// Web client for download update
        /// </summary>
        private readonly WebClient web = new WebClient();

        /// <summary>
        /// Determines if file was succesfully downloaded
        /// </summary>
        private bool isDownloaded = false;

        /// <summary>
        /// Determines if downloaded file was succesfully validated
        /// </summary>
        private bool isValidated = false;

        /// <summary>
        /// Downloaded temporary filename
        /// </summary>
        private string targetFileName;

        /// <summary>
        /// Downloaded filename
        /// </summary>
        private string targetExeName;

        #endregion

        #region Constructor

        /// <summary>
        /// Create class instance
        /// </summary>
        public UpdateDownloadWindow()
        {
            InitializeComponent();
            web.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Web_DownloadProgressChanged);
            web.DownloadFileCompleted += new AsyncCompletedEventHandler(Web_DownloadFileCompleted);
        }

        /// <summary>
        /// Create class instance and set important variables
        /// </summary>
        /// <param name="newVersion">Latest update found</param>
        public UpdateDownloadWindow(Update newVersion) : this()
        {
            this.update = newVersion;
        }

        #endregion

        #region Base function overrides

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // GetTempFileName creates an empty file with a .tmp name, and the download overwrites
            // it in place.
            targetFileName = Path.GetTempFileName();
            try {
                web.Headers.Add(HttpRequestHeader.UserAgent, Meta.AppUserAgent);
                // The installer URL follows the bitness of the running process, not of the OS, so
                // a 32-bit process on 64-bit Windows gets Download32.
                web.DownloadFileAsync(new Uri(Environment.Is64BitProcess ? update.Download64 : update.Download32), targetFileName);
            }
            catch (WebException) {
                // Only a WebException is caught here; a malformed URL makes the Uri constructor
                // throw a UriFormatException instead.
                System.Windows.MessageBox.Show("Download failed!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // A running transfer is cancelled, and disposing is left to its completion callback,
            // which still needs a live client.
            web.CancelAsync();
            if (!web.IsBusy) {
                web.Dispose();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Show update progress
        /// </summary>
        private void Web_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Sizes are shown in MB with one decimal; for example 5242880 bytes gives 5.0.
            // TotalBytesToReceive is -1 when the server sends no length.
            progressLabel.Text = string.Format("Downloading: {0} of {1} MB", Math.Round(e.BytesReceived / (decimal)1048576, 1), Math.Round(e.TotalBytesToReceive / (decimal)1048576, 1));
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Handle downloaded file after completion of the process
        /// </summary>
        private void Web_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // An error without cancellation still reaches this branch, so the signature check is
            // what rejects a partial file.
            if (e.Cancelled == false && File.Exists(targetFileName)) {
                // The .exe path is the temp name with its extension replaced, in the same folder,
                // so File.Move is a rename there.
                targetExeName = Path.Combine(Path.GetDirectoryName(targetFileName), Path.GetFileNameWithoutExtension(targetFileName) + ".exe");
                // The signature is chosen by the same bitness test as the download URL, so it
                // always matches the file fetched.
                isValidated = UpdateHelper.ValidateDownload(targetFileName, Environment.Is64BitProcess ? update.Signature64 : update.Signature32);
                if (isValidated) {
                    try {
                        File.Move(targetFileName, targetExeName);
                        progressLabel.Text = "Download complete!";
                        actionButton.Content = "Install update";
                        isDownloaded = true;
                    }
                    catch (IOException) {
                        System.Windows.MessageBox.Show("Processing downloaded file failed!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                        progressLabel.Text = "Download failed!";
                        actionButton.Content = "Exit";
                        isDownloaded = false;
                    }
                }
                else {
                    System.Windows.MessageBox.Show("Validation of downloaded file failed!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                    progressLabel.Text = "Download validation failed!";
                    actionButton.Content = "Exit";
                    isDownloaded = false;
                    try {
                        File.Delete(targetFileName);
                    }
                    catch (IOException) {
                        // A file still locked by another process is left for later cleanup rather
                        // than failing the dialog.
                        Meta.Settings.EnqueueForDeletion(targetFileName);
                    }
                }
            }
            else if (e.Cancelled) {
                // Cancelled by the user or by closing the window: the partial file is removed and
                // the client is no longer needed.
                FileHelper.DeleteOrEnqueueForDeletion(targetFileName);
                web.Dispose();
            }
        }

        /// <summary>
        /// Do action based on update state
        /// </summary>
        private void Action_Click(object sender, RoutedEventArgs e)
        {
            if (isDownloaded)
            {
                // The window is closed before the installer starts so its client is disposed.
                Close();
                // AUTOUPDATE=1 is passed to the installer on its command line.
                Process.Start(targetExeName, strUpdateCmd);
                Meta.Shutdown();
                // Application shutdown is queued on the dispatcher so it runs after this click
                // handler returns.
                Dispatcher.InvokeAsync(() => { Application.Current.Shutdown(); });
            }
            else
            {
                // Cancelling also covers the post-download failure states, where nothing is
                // running and CancelAsync does nothing.
                web.CancelAsync();
                Close();
            }
        }
        #endregion
    }
}
