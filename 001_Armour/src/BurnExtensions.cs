using Armour.Core;

namespace Armour
{
    /// <summary>
    /// Maps burn modes to display strings; modes outside the three handled cases yield an empty
    /// string rather than throwing.
    /// </summary>
    public static class BurnExtensions
    {
        #region Message burn strings

        /// <summary>
        /// Token strings for each <see cref="MessageBurnMode"/>.
        /// </summary>
        private const string OnReadTimeDescription = "After reading";
        private const string OnSenderTimeDescription = "After sending";
        private const string NoneDescription = "Never";

        /// <summary>
        /// Lower-case token strings for each <see cref="MessageBurnMode"/>, suitable for use in human-readable strings.
        /// </summary>
        private const string OnReadTimeDescriptionLC = "after reading";
        private const string OnSenderTimeDescriptionLC = "after sending";
        /// <summary>
        /// Unlike the other lower-case tokens this one keeps its capital, so callers embedding it
        /// mid-sentence get "Never" capitalised.
        /// </summary>
        private const string NoneDescriptionLC = "Never";

        #endregion

        /// <summary>
        /// Translates a <see cref="MessageBurnMode"/> into a standardised token string.
        /// </summary>
        /// <param name="mode">The burn mode.</param>
        /// <returns>A token string.</returns>
        public static string ToDescription(this MessageBurnMode mode)
        {
            switch (mode)
            {
                case MessageBurnMode.OnReadTime: return OnReadTimeDescription;
                case MessageBurnMode.OnSenderTime: return OnSenderTimeDescription;
                case MessageBurnMode.None: return NoneDescription;
            }

            // Reached only for enum values not listed above, such as a value cast from an unknown
            // integer.
            return string.Empty;
        }

        /// <summary>
        /// Translates a <see cref="MessageBurnMode"/> into a lower-case token string, suitable for use in human-readable strings.
        /// </summary>
        /// <param name="mode">The burn mode.</param>
        /// <returns>A token string.</returns>
        public static string ToDescriptionLC(this MessageBurnMode mode)
        {
            switch (mode)
            {
                case MessageBurnMode.OnReadTime: return OnReadTimeDescriptionLC;
                case MessageBurnMode.OnSenderTime: return OnSenderTimeDescriptionLC;
                case MessageBurnMode.None: return NoneDescriptionLC;
            }

            // As with ToDescription, any unlisted mode falls through to an empty string.
            return string.Empty;
        }
    }
}
