namespace Armour.Shared
{
    /// <summary>
    /// Summary data for the currently compiled application.
    /// </summary>
    static class Data
    {
        /// <summary>
        /// The current (automatically increased) version of the app in m.M.r.b (major, minor, revision, build) format
        /// </summary>
        public const string Version = "5.6.1.0";

        /// <summary>
        /// The version for display in major.minor.revision.
        /// </summary>
        public const string VersionForDisplay = "5.6.1";

        /// <summary>
        /// The current version in m_M_r (major, minor, revision) format.
        /// </summary>
        public const string VersionID = "5_6_1";

        /// <summary>
        /// The version for display in format major.minor.r.
        /// </summary>
        public const string VersionIDForDisplay = "5.6.1";

        /// <summary>
        /// The copyright string.
        /// </summary>
        public const string Copyright = "Copyright © 2017-2024 Northwind Traders";

        /// <summary>
        /// The name of the application.
        /// </summary>
        public const string AppName = "Armour Desktop";

        /// <summary>
        /// The name of the application without spaces.
        /// </summary>
        public const string AppNameNoSpace = "ArmourDesktop";

        /// <summary>
        /// The resource ID of the application.
        /// </summary>
        public const string AppResID = "Armour";

        /// <summary>
        /// The application developer.
        /// </summary>
        public const string Company = "Northwind Traders";
    }
}
