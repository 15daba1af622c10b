namespace Armour
{
    #region BrandingHelper

    /// <summary>
    /// A container for customizing the application's colour scheme.
    /// </summary>
    public static class BrandingHelper
    {
        #region Public methods

        /// <summary>
        /// Sets up the custom colour scheme.
        /// </summary>
        public static void Setup()
        {
        }
        #endregion
    }
    #endregion
}
