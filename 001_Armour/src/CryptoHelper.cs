using System.Security.Cryptography;

namespace Armour
{
    public static class CryptoHelper
    {
        #region Config
        /// <summary>
        /// Calculates the hash of the provided data using SHA-256.
        /// </summary>
        /// <param name="data">The data to hash.</param>
        /// <returns>A byte array of the hash.</returns>
        public static byte[] CalculateDataHash(byte[] data)
        {
            // SHA-256
            byte[] hashed = null;
            // The hasher is created per call and disposed after use.
            using (SHA256 md = SHA256.Create())
            {
                hashed = md.ComputeHash(data);
            }

            return hashed;
        }

        /// <summary>
        /// Validates the signature of a hash using the provided public key.
        /// </summary>
        /// <param name="publicKey">The validation public key.</param>
        /// <param name="data">The data to validate.</param>
        /// <param name="signedHash">The signed hash to verify.</param>
        /// <returns>A boolean value indicating whether the signature is valid for the data.</returns>
        public static bool VerifyHash(string publicKey, byte[] data, byte[] signedHash)
        {
            // The 2048 key size is replaced by whatever key FromXmlString loads.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                // Load public signing key
                rsa.FromXmlString(publicKey);

                //Create an RSAPKCS1SignatureDeformatter object and pass it the RSACryptoServiceProvider to transfer the public key
                var deformatter = new RSAPKCS1SignatureDeformatter(rsa);

                //Set the hash algorithm to SHA-256
                deformatter.SetHashAlgorithm("SHA256");

                //Signature HashCode
                if (deformatter.VerifySignature(CalculateDataHash(data), signedHash))
                    return true;
            }

            // Any signature that does not match returns false; malformed key XML throws from
            // FromXmlString rather than returning false.
            return false;
        }
        #endregion
    }
}
