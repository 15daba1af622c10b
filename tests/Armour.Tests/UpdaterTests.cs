using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Armour.Tests
{
    // The standalone updater, started under Mono as its users start it, against a feed served on 127.0.0.1.
    public class UpdaterTests
    {
        private static string Feed(params string[] versions)
        {
            var entries = new List<string>();
            foreach (var version in versions)
            {
                entries.Add("{\"version\":\"" + version + "\",\"package32\":\"{base}package.exe\",\"package64\":\"{base}package.exe\"}");
            }
            return "{\"updates\":[" + string.Join(",", entries) + "]}";
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Runs the updater with one argument; returns its output, the paths it asked for and its working folder.
        private static string RunUpdater(string argument, Dictionary<string, string> feeds, List<string> requested, out string workFolder)
        {
            int port = FreePort();
            string baseUri = "http://127.0.0.1:" + port + "/";
            byte[] package = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ArmourInstaller.exe"));

            var http = new HttpListener();
            http.Prefixes.Add(baseUri);
            http.Start();
            var server = new Thread(() =>
            {
                try
                {
                    while (http.IsListening)
                    {
                        var context = http.GetContext();
                        string path = context.Request.Url.AbsolutePath.TrimStart('/');
                        lock (requested) requested.Add(path);
                        byte[] body = null;
                        if (path == "package.exe") body = package;
                        else if (feeds.TryGetValue(path, out string json)) body = Encoding.UTF8.GetBytes(json.Replace("{base}", baseUri));
                        context.Response.StatusCode = body == null ? 404 : 200;
                        if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            server.Start();

            workFolder = Path.Combine(Path.GetTempPath(), "armour-updater-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workFolder);
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ArmourUpdater.exe") + "\" " + argument)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workFolder,
            };
            start.EnvironmentVariables["ARMOUR_UPDATE_FEED_URI"] = baseUri + "{0}.json";
            try
            {
                using (var process = Process.Start(start))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(60000), "the updater did not finish");
                    return output;
                }
            }
            finally
            {
                http.Stop();
            }
        }

        [Fact]
        public void NewerVersionIsDownloadedAndTheInstallerStartedWithAutoUpdate()
        {
            var requested = new List<string>();
            var feeds = new Dictionary<string, string> { ["test.json"] = Feed("5.6.0.0", "9.9.9.9", "6.0.0.0") };

            string output = RunUpdater("test", feeds, requested, out string work);

            Assert.Contains("feed: developer test", output);
            Assert.Contains("New version found: 9.9.9.9", output);
            Assert.Contains("100%", output);
            Assert.Contains("Starting the installer...", output);
            Assert.Equal(new[] { "test.json", "package.exe" }, requested);

            string log = Path.Combine(work, "installer.log");
            for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(200);
            Assert.Contains("AUTOUPDATE=1", File.ReadAllText(log));
        }

        [Fact]
        public void OlderOrEqualVersionsGiveNoUpdate()
        {
            var requested = new List<string>();
            var feeds = new Dictionary<string, string> { ["qa.json"] = Feed("5.6.1.0", "5.0.0.0") };

            string output = RunUpdater("qa", feeds, requested, out _);

            Assert.Contains("No updates found!", output);
            Assert.DoesNotContain("Starting download", output);
            Assert.Equal(new[] { "qa.json" }, requested);
        }

        [Fact]
        public void UnknownFeedNameIsCheckedAsProduction()
        {
            var requested = new List<string>();
            var feeds = new Dictionary<string, string> { ["updates.json"] = Feed("5.6.1.0") };

            string output = RunUpdater("Test", feeds, requested, out _);

            Assert.Contains("feed: production", output);
            Assert.Contains("No updates found!", output);
            Assert.Equal(new[] { "updates.json" }, requested);
        }
    }
}
