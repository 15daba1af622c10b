namespace Armour
{
    /// <summary>
    /// Groups the app brandings by the kind of product they ship.
    /// </summary>
    public static class ApplicationModule
    {
        public static class BrandingModes
        {
            /// <summary>
            /// The app's own branding, the one that follows the update channels (see
            /// Meta.BuildUpdateFeedURI).
            /// </summary>
            public const AppBranding Personal = AppBranding.Armour;
        }
    }
}
