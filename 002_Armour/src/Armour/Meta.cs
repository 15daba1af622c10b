using System;
using System.Text;

namespace Armour
{
    /// <summary>
    /// General application metadata
    /// </summary>
    public static class Meta
    {
        #region General
        /// <summary>
        /// AppData folder name
        /// </summary>
        private const string strAppData = "Armour\\Client";
        #endregion

        #region Update
        /// <summary>
        /// Update feed (update.json) URI
        /// </summary>
        private const string strUpdateFeedURI = "https://download.northwind.example/client/desktop/windows/feed/{0}.json";

        /// <summary>
        /// Windows application auto-start registry key path
        /// </summary>
        public const string WindowsAutoStartKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        #endregion

        #region Security Policy
        /// <summary>
        /// Minimum length of an Armour password.
        /// </summary>
        public const int MinimumPasswordLength = 6;
        #endregion

        #region Screen Sharing
        /// <summary>
        /// The maximum width of captured screen.
        /// </summary>
        public const int ScreenSharingWidth = 1920;

        /// <summary>
        /// The maximum height of captured screen.
        /// </summary>
        public const int ScreenSharingHeight = 1080;
        #endregion

        #region Internal
        /// <summary>
        /// A string used when a value is (not yet) known.
        /// </summary>
        private const string strUnknown = "???";
        #endregion

        #region Folders
        /// <summary>
        /// Stored: Core
        /// </summary>
        private const string strFolderCore = "Core";

        /// <summary>
        /// Stored: Files
        /// </summary>
        private const string strFolderFiles = "Files";

        /// <summary>
        /// Stored: Temp
        /// </summary>
        private const string strFolderTemp = "Temp";

        /// <summary>
        /// Stored: Tulpas
        /// </summary>
        private const string strFolderAvatars = "Tulpas";

        /// <summary>
        /// Stored: Uploads
        /// </summary>
        private const string strFolderUpload = "Uploads";
        #endregion

        #region Certificates
        /// <summary>
        /// BSS certificate
        /// </summary>
        private const string strBSSCertFile = "bss-cert.crt";

        /// <summary>
        /// Logging certificate
        /// </summary>
        private const string strLoggingCertFile = "logging.crt";

        /// <summary>
        /// Public key of the Armour Logger
        /// </summary>
        private const string strLoggerPublicKeyFile = "logger.pem";
        #endregion

        #region Computed strings
        /// <summary>
        /// Stores a fully computed string value for AppUpdateFeed...
        /// </summary>
        private static string updateFeed;

        /// <summary>
        /// Stores a fully computed string value for AppUserAgent...
        /// </summary>
        private static string userAgent;
        #endregion

        #region Computed Properties
        /// <summary>
        /// Gets the AppData folder name.
        /// </summary>
        public static string AppData { get { return strAppData; } }

        /// <summary>
        /// Gets the URI to application's update feed.
        /// </summary>
        public static string AppUpdateFeed { get { return updateFeed ?? BuildUpdateFeedURI(); } }

        /// <summary>
        /// Gets the default user agent strings used by Armour.
        /// </summary>
        public static string AppUserAgent { get { return userAgent ?? BuildUserAgentString(); } }

        /// <summary>
        /// Gets or sets the feed that should be used to check for updates.
        /// </summary>
        public static string UpdateFeed { get; set; }

        #endregion

        #region User Agent
        /// <summary>
        /// Builds a string of a default user agent used by Armour.
        /// </summary>
        /// <returns>Entire user agent string.</returns>
        private static string BuildUserAgentString()
        {
            // Compute now
            var agent = new StringBuilder();
            // Example with the current data: "ArmourDesktop/5.6.1 (x64; Production; Windows "
            // followed by the OS version and ")".
            agent.Append(Shared.Data.AppNameNoSpace);
            agent.Append("/");
            agent.Append(Shared.Data.VersionForDisplay);
            agent.Append(" (");
            // This reports the process bitness, not the OS. A 32-bit process on 64-bit Windows
            // reports "x86".
            agent.Append(Environment.Is64BitProcess ? "x64" : "x86");
            agent.Append("; ");
            agent.Append("Production");
            agent.Append("; Windows ");
            agent.Append(Environment.OSVersion.Version.ToString());
            agent.Append(")");

            // Store for later
            userAgent = agent.ToString();
            // Cached after the first build. If two threads build it at the same moment, both
            // compute the same string.
            return userAgent;
        }
        #endregion

        #region Update URI
        /// <summary>
        /// Builds a string of a default app's update feed.
        /// </summary>
        /// <returns>Entire URI.</returns>
        private static string BuildUpdateFeedURI()
        {
            // ARMOUR_UPDATE_FEED_URI replaces the whole template, not just the feed name. The
            // template needs a {0} placeholder to receive UpdateFeed, and any other brace makes
            // string.Format throw. Example: UpdateFeed "qa" gives ".../feed/qa.json". The result
            // is cached, so UpdateFeed must be set before the first read.
            updateFeed = string.Format(Environment.GetEnvironmentVariable("ARMOUR_UPDATE_FEED_URI") ?? strUpdateFeedURI, UpdateFeed);

            // Store for later
            return updateFeed;
        }
        #endregion
    }
}
