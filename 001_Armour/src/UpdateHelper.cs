using System;
using System.IO;

namespace Armour
{
    /// <summary>
    /// A container for update helper methods.
    /// </summary>
    public static class UpdateHelper
    {
        #region Config

        /// <summary>
        /// The public key that update packages are signed with (RSA, SHA-256, PKCS #1), in the XML
        /// form <see cref="CryptoHelper.VerifyHash" /> loads.
        /// </summary>
        private const string UpdateSigningPublicKey = "<RSAKeyValue><Modulus>yWKgj26DqhyBjMad9Du2SCz4Ki1QDYOlOTpB1AKU0gnGelOhiTCj/4Z3YCXgC8JE3HVXfAxD7FM7fMaIwf42f+0wDe2RV6ipMokrxCDicYNeACFUgzV+m0uXkEHLi25xc9fdS8qW9s6QFxnmFjzhnVQBA8NSO/c/A/Gi/o1UgvMi/Z9U9uzwHk5aqQP25k73rsN4F52IuaLAVl3M9uwX0sMPfaTxgCVMi2KyA5aHAS6Jc7hUS1U/di4sJtm9UnnROIcFAk/eJMLs4AiBph2Ra/hZZUGbknWsWNIKeVVXDfcdpn0souIS/+KTyAxhwAY2EIyxu1Z7loZ8z32sQYJLOw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        #endregion

        #region Public methods

        /// <summary>
        /// Validates a downloaded update package against the signature given in the update feed.
        /// </summary>
        /// <param name="filePath">The downloaded file.</param>
        /// <param name="signature">The Base64 signature of the file from the feed.</param>
        /// <returns>A boolean value; false also when the file is missing or the signature is empty or not Base64.</returns>
        public static bool ValidateDownload(string filePath, string signature)
        {
            if (string.IsNullOrWhiteSpace(signature) || !File.Exists(filePath))
                return false;

            byte[] signedHash;
            try
            {
                signedHash = Convert.FromBase64String(signature);
            }
            catch (FormatException)
            {
                return false;
            }

            return CryptoHelper.VerifyHash(UpdateSigningPublicKey, File.ReadAllBytes(filePath), signedHash);
        }

        #endregion
    }
}
