/*
 * Checks UpdateHelper.ValidateDownload against a file holding a known package text. It passes only
 * with the matching signature. It fails on a changed, malformed or empty signature, on changed
 * content and on a missing file.
 */
using System.IO;
using System.Text;
using Xunit;

namespace Armour.Tests
{
    public class UpdateSignatureTests
    {
        // A package and its signature made with the private half of the key in UpdateHelper.
        private const string Package = "Armour Desktop test package";
        private const string Signature = "IQp6lHaz8OP8LYfzna8u5wSrVgAF6E+0jEdWl+W3fTMgiRxCqMwKfTuwzV2bkp0E0nVuRfXlCf5PHb5vbLfhIRCTlGzz+NFKNPeTV29fA8VJjzbYF9bAkD3SZnJkst3qVGAC0teo7v7AbAfRsw6SkLBpH1RUuR6XuAla8wmp9ILHlS5p1WLTKP+gfs6Z1amAjM8+S+wITjr1Q3/Lz0bXOd8PVNZLOIpko5/5cENBrjhrQ1Nrk40C7Nlo/9roIyZVAtP93XME50BVba4NLqsz1J0MCUv4WbV59fyqDWvbxjkmxzDKbQFLiARG78hvoRU/eIaOAakXAIAeoo/Zx8M7pw==";

        [Fact]
        public void OnlyTheSignedPackagePassesValidation()
        {
            string file = Path.GetTempFileName();
            // Written without a byte order mark, so the file's bytes are exactly the signed text.
            File.WriteAllText(file, Package, new UTF8Encoding(false));
            Assert.True(UpdateHelper.ValidateDownload(file, Signature));

            Assert.False(UpdateHelper.ValidateDownload(file, Signature.Replace('N', 'M')));
            Assert.False(UpdateHelper.ValidateDownload(file, "not a signature"));
            Assert.False(UpdateHelper.ValidateDownload(file, ""));

            File.WriteAllText(file, Package + ".", new UTF8Encoding(false));
            // One extra character makes the content differ from what was signed.
            Assert.False(UpdateHelper.ValidateDownload(file, Signature));

            File.Delete(file);
            // A missing file gives false rather than an exception.
            Assert.False(UpdateHelper.ValidateDownload(file, Signature));
        }
    }
}
