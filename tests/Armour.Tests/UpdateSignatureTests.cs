using System.IO;
using System.Text;
using Xunit;

namespace Armour.Tests
{
    public class UpdateSignatureTests
    {
        // A package and its signature made with the private half of the key in UpdateHelper.
        private const string Package = "Armour Desktop test package";
        private const string Signature = "N4HHSP91vmz1qhcLWwjl9gC7bGhLSwnMZVKf/j6lpnl/MkJFUjQCqXnsBUBROGXsvrcLFP8BxQ22VMRhXhXJpeW4DalyGKCRq1v2Qn8ZlR0cjMgmfmj7Jim1nj7V1I0HRFiHzwBKtkt2aKmomCJP9eokwKv8yPJLIYx/oDZ/4cdNWuW3ms8Voy1Bcz7xLPoBhe2cUOXi2PZSddH/coewJRzB83ApP2oyJk/iYkib4BrCOahNG7KhZb8YIuNWmBb/jfNDwjII0FVsHvWKnXtZXqNTQUacYAO2iH7MHwuoXbgZj+0uNoPg0ifkothqRt5c9sKwHbjKb+zMPsXzm+6WKA==";

        [Fact]
        public void OnlyTheSignedPackagePassesValidation()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, Package, new UTF8Encoding(false));
            Assert.True(UpdateHelper.ValidateDownload(file, Signature));

            Assert.False(UpdateHelper.ValidateDownload(file, Signature.Replace('N', 'M')));
            Assert.False(UpdateHelper.ValidateDownload(file, "not a signature"));
            Assert.False(UpdateHelper.ValidateDownload(file, ""));

            File.WriteAllText(file, Package + ".", new UTF8Encoding(false));
            Assert.False(UpdateHelper.ValidateDownload(file, Signature));

            File.Delete(file);
            Assert.False(UpdateHelper.ValidateDownload(file, Signature));
        }
    }
}
