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
        private const string UpdateSigningPublicKey = "<RSAKeyValue><Modulus>vFmd8xwHsuhvTXnrIjf2W1znha4fjIcExtvd9eJz73QMtBaBjkxYZ14OCS2PZgbz/DHFRamRYrGj6bmJKDVSraLpuZj43pF3HOJgcF9/ac5UpmlAgvJZrzpusjQummCN7vQ4Mrah1GitjMC8GUN4Li2HQigs6/CtETYSWkGirAsGY4F44yMjgeYjsczwdyX56OKA7YyLL2Ke/QEitxNKUIrdwGxAICKCjS0r0/ozC5gbe3JlkylrOLWLNnO4vpRmjiItZeSDK/byR6OBADIhcl3RpRqkvb+x2Ii5wvJYmXg+TvNkm1/7Mdx9wo+HuP+4g7Xj27Z3wbY0CcGGydKipw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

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
