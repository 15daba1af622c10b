/*
 * Runs ArmourUpdater.exe as a separate process under mono, with ARMOUR_UPDATE_FEED_URI pointed at
 * a FeedServer, and checks its console output and the paths it requests. The feed name argument
 * chooses which file is fetched. The cases are a newer version downloaded and its installer
 * started, a package with no signature, a feed that cannot be read, no newer version, and an
 * unknown feed name falling back to production.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Armour.Tests
{
    // The standalone updater, started under Mono as its users start it, against a feed served on 127.0.0.1.
    public class UpdaterTests
    {
        /// <summary>
        /// The updater and installer are looked up in the test assembly's base folder.
        /// </summary>
        private static string Bin(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

        // Runs the updater with one argument in a new working folder; returns its output.
        private static string RunUpdater(FeedServer server, string argument, out string workFolder)
        {
            // Each run serves ArmourInstaller.exe as package.exe, the file every feed entry points
            // to and whose signature FeedServer.Feed embeds.
            server.Files["package.exe"] = File.ReadAllBytes(Bin("ArmourInstaller.exe"));
            workFolder = Path.Combine(Path.GetTempPath(), "armour-updater-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workFolder);

            var start = new ProcessStartInfo("mono", "\"" + Bin("ArmourUpdater.exe") + "\" " + argument)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workFolder,
            };
            // The {0} placeholder takes the feed name, so the argument "test" fetches test.json.
            start.EnvironmentVariables["ARMOUR_UPDATE_FEED_URI"] = server.BaseUri + "{0}.json";
            using (var process = Process.Start(start))
            {
                // Output is read to the end before waiting, so a full output pipe cannot stall the
                // updater while the test waits for it.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000), "the updater did not finish");
                return output;
            }
        }

        [Fact]
        public void NewerVersionIsDownloadedAndTheInstallerStartedWithAutoUpdate()
        {
            using (var server = new FeedServer())
            {
                server.SetText("test.json", FeedServer.Feed("5.6.0.0", "9.9.9.9", "6.0.0.0"));

                string output = RunUpdater(server, "test", out string work);

                Assert.Contains("feed: developer test", output);
                Assert.Contains("New version found: 9.9.9.9", output);
                Assert.Contains("100%", output);
                Assert.Contains("Starting the installer...", output);
                // Only the feed and then the package are requested, in that order.
                Assert.Equal(new[] { "test.json", "package.exe" }, server.Requested);

                string log = Path.Combine(work, "installer.log");
                // The installer writes installer.log into the working folder, so it is polled for
                // up to 20 seconds (100 tries at 200 ms).
                for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(200);
                Assert.Contains("AUTOUPDATE=1", File.ReadAllText(log));
            }
        }

        [Fact]
        public void PackageWithoutItsSignatureIsNotStarted()
        {
            using (var server = new FeedServer())
            {
                // The signature fields are emptied, so the downloaded package cannot pass
                // validation.
                server.SetText("test.json", FeedServer.Feed("9.9.9.9").Replace(FeedServer.PackageSignature, ""));

                string output = RunUpdater(server, "test", out _);

                Assert.Contains("Validation of downloaded file failed!", output);
                Assert.DoesNotContain("Starting the installer...", output);
            }
        }

        [Fact]
        public void FeedThatCannotBeReadIsAFailedCheck()
        {
            using (var server = new FeedServer())
            {
                server.SetText("test.json", "<html>Bad gateway</html>");

                // Markup that is not a feed makes the check fail rather than report no updates.
                Assert.Contains("Checking for updates failed!", RunUpdater(server, "test", out _));
            }
        }

        [Fact]
        public void OlderOrEqualVersionsGiveNoUpdate()
        {
            using (var server = new FeedServer())
            {
                // Both versions are at or below the running one, so nothing is downloaded and only
                // the feed is requested.
                server.SetText("qa.json", FeedServer.Feed("5.6.1.0", "5.0.0.0"));

                string output = RunUpdater(server, "qa", out _);

                Assert.Contains("No updates found!", output);
                Assert.DoesNotContain("Starting download", output);
                Assert.Equal(new[] { "qa.json" }, server.Requested);
            }
        }

        [Fact]
        public void UnknownFeedNameIsCheckedAsProduction()
        {
            using (var server = new FeedServer())
            {
                server.SetText("updates.json", FeedServer.Feed("5.6.1.0"));

                // Feed names are matched by case: "Test" is not "test", so it falls back to
                // production and fetches updates.json.
                string output = RunUpdater(server, "Test", out _);

                Assert.Contains("feed: production", output);
                Assert.Contains("No updates found!", output);
                Assert.Equal(new[] { "updates.json" }, server.Requested);
            }
        }
    }
}
