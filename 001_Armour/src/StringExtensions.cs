namespace Armour
{
    public static class StringExtensions
    {
        /// <summary>
        /// Shortens a text to the given length, ending a shortened text with an ellipsis.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="maximumLength">The maximum length, ellipsis included.</param>
        /// <returns>The text itself when it fits (or is null), otherwise its start followed by "…".</returns>
        public static string TrimWithEllipsis(this string text, int maximumLength)
        {
            if (text == null || text.Length <= maximumLength)
                return text;

            return text.Substring(0, maximumLength - 1) + "…";
        }

        /// <summary>
        /// Converts a Windows path to the forward-slash form the core expects.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The path with every '\' replaced by '/'.</returns>
        public static string ToUnixPath(this string path)
        {
            return path?.Replace('\\', '/');
        }
    }
}
