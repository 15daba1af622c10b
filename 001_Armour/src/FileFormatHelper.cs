using System.Web;
using Armour.Core;

namespace Armour
{
    /// <summary>
    /// A container for file format helper methods.
    /// </summary>
    public static class FileFormatHelper
    {
        #region Public methods

        /// <summary>
        /// Finds the MIME type of a file from its extension.
        /// </summary>
        /// <param name="fileName">The file name or path.</param>
        /// <returns>The MIME type, e.g. "image/jpeg"; "application/octet-stream" for unknown extensions.</returns>
        public static string GetMimeTypeForFileExtension(string fileName)
        {
            return MimeMapping.GetMimeMapping(fileName);
        }

        /// <summary>
        /// Deduces the kind of media a file holds from its extension.
        /// </summary>
        /// <param name="fileName">The file name or path.</param>
        /// <returns>Image for image files, Unknown otherwise.</returns>
        public static MediaType Deduce(string fileName)
        {
            return GetMimeTypeForFileExtension(fileName).StartsWith("image/") ? MediaType.Image : MediaType.Unknown;
        }

        #endregion
    }
}
