using System;
using System.Security.Cryptography;
using System.Text;

namespace Armour
{
    /// <summary>
    /// Reads data protected for the current Windows user (DPAPI).
    /// </summary>
    public static class DataProtectionHelper
    {
        #region Public methods

        /// <summary>
        /// Unprotects a Base64 string that was protected for the current user.
        /// </summary>
        /// <param name="data">The protected data in Base64.</param>
        /// <param name="entropy">The additional entropy the data was protected with (the installation ID); null or empty means none.</param>
        /// <returns>The unprotected UTF-8 text, or null when the data is not valid or cannot be unprotected.</returns>
        public static string UnprotectBASE64String(string data, string entropy)
        {
            try
            {
                byte[] optionalEntropy = string.IsNullOrEmpty(entropy) ? null : Encoding.UTF8.GetBytes(entropy);
                byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(data), optionalEntropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return null;
            }
        }

        #endregion
    }
}
