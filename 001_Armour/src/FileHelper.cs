using System;
using System.IO;

namespace Armour
{
    /// <summary>
    /// A container for common file system helper methods.
    /// </summary>
    public static class FileHelper
    {
        #region Public methods

        /// <summary>
        /// Makes sure a folder exists, creating it and any missing parent folders.
        /// </summary>
        /// <param name="path">The folder path.</param>
        public static void ValidateFolder(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Makes sure the folder a file is to be written to exists.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public static void ValidateFolderForFile(string filePath)
        {
            ValidateFolder(Path.GetDirectoryName(filePath));
        }

        /// <summary>
        /// Deletes a file, or a folder with its contents. When it cannot be deleted now, for example
        /// because it is still open, it is queued for deletion at a later clean-up.
        /// </summary>
        /// <param name="path">The path of the file or folder.</param>
        public static void DeleteOrEnqueueForDeletion(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                else if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Meta.Settings.EnqueueForDeletion(path);
            }
        }

        #endregion
    }
}
