using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace Armour
{
    /// <summary>
    /// Console updater. It picks a feed, reads it, downloads the package that matches the process
    /// bitness, checks its signature and starts it as an installer.
    /// </summary>
    internal class Program
    {
        #region Constants
        /// <summary>
        /// Entire command that is passed to installer to assist with starting the app after the upgrade.
        /// </summary>
        private const string UpdateCommand = "AUTOUPDATE=1";
        #endregion

        /// <summary>
        /// Checks if the file is downloaded.
        /// </summary>
        private static bool isDownloaded = false;

        /// <summary>
        /// Checks if the download failed or was cancelled.
        /// </summary>
        private static bool isDownloadFailed = false;

        /// <summary>
        /// Checks if the update feed could not be fetched or read.
        /// </summary>
        private static bool isCheckFailed = false;

        /// <summary>
        /// To optimise console messages, this keeps log of percentages for the download process.
        /// </summary>
        private static int progress = -1;

        /// <summary>
        /// Main entry method for the updater.
        /// </summary>
        /// <param name="args">Commandline arguments.</param>
        private static void Main(string[] args)
        {
            string overrideFeed = null;
            // Set feed from parameter.
            if (args.Length > 0 && !string.IsNullOrWhiteSpace(args[0]))
            {
                // An unknown feed name falls back to the default feed and does not fail. A blank
                // or whitespace-only argument takes the else branch and gets the default too.
                overrideFeed = ParseFeed(args[0]) ?? GetDefaultFeed();
            }
            else
            {
                // Set default feed
                overrideFeed = GetDefaultFeed();
            }

            // Must be set before the first read of Meta.AppUpdateFeed, because that URI is built
            // once from this value and then cached.
            Meta.UpdateFeed = overrideFeed;

            // Show the first info
            Console.WriteLine("Armour Desktop Standalone Updater");
            Console.WriteLine();
            Console.WriteLine("Current version: " + Shared.Data.Version);
            Console.WriteLine();
            // HumaniseFeed reads Meta.UpdateFeed, so it has to run after the assignment above.
            Console.WriteLine("Checking for updates (feed: " + HumaniseFeed() + ")");
            Console.WriteLine();

            // Check for updates...
            var update = CheckForUpdates();
            // Null means either no newer version or a failed check. isCheckFailed tells the two
            // apart in the else branch.
            if (update != null)
            {
                Console.WriteLine("New version found: " + update.VersionString);
                Console.WriteLine();
                Console.WriteLine("Starting download...");
                Console.WriteLine();

                // Try to fetch the file
                var client = new WebClient();
                // Both handlers are attached before DownloadFileAsync is called, so the completion
                // event cannot be missed.
                client.DownloadProgressChanged += Web_DownloadProgressChanged;
                client.DownloadFileCompleted += Web_DownloadFileCompleted;

                // GetTempFileName creates an empty .tmp file at once, and the download then
                // overwrites it.
                string downloadFile = Path.GetTempFileName();
                // Errors raised while the request is being set up are thrown synchronously and
                // caught below. Errors during transfer arrive instead as e.Error in
                // Web_DownloadFileCompleted.
                try
                {
                    // Set user agent
                    client.Headers.Add(HttpRequestHeader.UserAgent, Meta.AppUserAgent);
                    // Fetch file
                    client.DownloadFileAsync(new Uri(Environment.Is64BitProcess ? update.Download64 : update.Download32), downloadFile);
                    // Wait until the file is downloaded.
                    while (!isDownloaded)
                    {
                        // The completion handler runs on another thread. This loop ends only once
                        // it has set isDownloaded, whether the download succeeded, failed or was
                        // cancelled.
                        Thread.Sleep(500);
                    }
                    if (isDownloadFailed)
                    {
                        Console.WriteLine("Download failed!");
                        Console.WriteLine();
                        return;
                    }
                }
                catch (WebException)
                {
                    Console.WriteLine("Download failed!");
                    Console.WriteLine();
                    return;
                }
                client.Dispose();

                // Try to rename the file
                if (File.Exists(downloadFile))
                {
                    // Only a package signed with the update key is started
                    if (!UpdateHelper.ValidateDownload(downloadFile, Environment.Is64BitProcess ? update.Signature64 : update.Signature32))
                    {
                        // The signature is picked by the same bitness test as the download URL, so
                        // each package is checked against its own signature.
                        Console.WriteLine("Validation of downloaded file failed!");
                        Console.WriteLine();
                        return;
                    }

                    // Example: Temp\tmp1A2B.tmp becomes Temp\tmp1A2B.exe. The file stays in the
                    // same folder, so the move is only a rename.
                    string tempFile = Path.Combine(Path.GetDirectoryName(downloadFile), Path.GetFileNameWithoutExtension(downloadFile) + ".exe");
                    try
                    {
                        // File.Move throws IOException if the target name already exists.
                        File.Move(downloadFile, tempFile);
                    }
                    catch (IOException)
                    {
                        Console.WriteLine("Failed to process downloaded file!");
                        Console.WriteLine();
                        return;
                    }

                    // Start the installer
                    Console.WriteLine("Starting the installer...");
                    Console.WriteLine();
                    Thread.Sleep(1000);
                    // Only UpdateCommand is passed to the installer. The updater does not wait for
                    // it and ends straight after.
                    Process.Start(tempFile, UpdateCommand);
                }
            }
            else
            {
                // No updates available, or the feed could not be had
                Console.WriteLine(isCheckFailed ? "Checking for updates failed!" : "No updates found!");
            }
        }

        #region Updates

        /// <summary>
        /// Validates the requested update feed.
        /// </summary>
        /// <returns>The feed name if it is known, otherwise null.</returns>
        private static string ParseFeed(string feedData)
        {
            // Only these exact, case-sensitive names are accepted. "QA" returns null, so the
            // caller uses the default feed.
            if (!string.IsNullOrEmpty(feedData))
            {
                if (feedData == "updates" 
                    || feedData == "test"
                    || feedData == "partners"
                    || feedData == "sales"
                    || feedData == "demo"
                    || feedData == "qa")
                {
                    return feedData;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the default update feed.
        /// </summary>
        /// <returns>The default update feed.</returns>
        private static string GetDefaultFeed()
        {
            // "updates" has no case in HumaniseFeed and is shown as "production".
            return "updates";
        }

        /// <summary>
        /// Turns the feed into a human-readable string.
        /// </summary>
        /// <returns>The human-readable feed string.</returns>
        private static string HumaniseFeed()
        {
            // Any name not listed, including the default "updates", is shown as "production".
            switch (Meta.UpdateFeed)
            {
                case "test":
                        return "developer test";
                case "partners":
                        return "partners";
                case "sales":
                        return "sales";
                case "demo":
                        return "demonstration";
                case "qa":
                        return "QA";
            }
            return "production";
        }

        /// <summary>
        /// Checks for updates.
        /// </summary>
        /// <returns>The newest update, or null if there is no new build.</returns>
        private static Update CheckForUpdates()
        {
            var feed = GetUpdateFeed();
            // A feed whose JSON has no "updates" key leaves Updates null. That is reported as no
            // updates, not as a failure.
            if (feed?.Updates != null)
                return feed.FindNewestUpdate(new Version(Shared.Data.Version));
            return null;
        }

        /// <summary>
        /// Gets an update feed data from the URI.
        /// </summary>
        /// <returns>UpdateFeed object</returns>
        /// <returns>Null if jsonData is invalid.</returns>
        private static UpdateFeed GetUpdateFeed()
        {
            // Fetch JSON string
            UpdateFeed feed = null;

            string jsonData;
            try
            {
                // A new WebClient is used here, so the user agent header is set again.
                using (var client = new WebClient())
                {
                    // Set user agent
                    client.Headers.Add(HttpRequestHeader.UserAgent, Meta.AppUserAgent);
                    // Fetch data as a string
                    jsonData = client.DownloadString(Meta.AppUpdateFeed);
                }
            }
            catch
            {
                // Any exception counts as a failed check. This includes a malformed URI built from
                // ARMOUR_UPDATE_FEED_URI.
                isCheckFailed = true;
                jsonData = null;
            }

            // Convert object
            if (!string.IsNullOrWhiteSpace(jsonData))
            {
                // An empty or whitespace body skips parsing and leaves isCheckFailed false, so it
                // ends up reported as "No updates found!".
                try
                {
                    var serialiser = new DataContractJsonSerializer(typeof(UpdateFeed));
                    using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonData)))
                    {
                        // The serialiser is built for UpdateFeed, so a JSON null gives a null feed
                        // here.
                        feed = serialiser.ReadObject(ms) as UpdateFeed;
                    }
                }
                catch (SerializationException)
                {
                    isCheckFailed = true;
                    feed = null;
                }
            }

            return feed;
        }
        #endregion

        #region Download events
        /// <summary>
        /// Handles on DownloadProgressChanged event.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Event arguments.</param>
        private static void Web_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Avoid logging the same message over and over again
            if (e.ProgressPercentage > progress)
            {
                // Only multiples of 5 are printed, but progress records every value seen. Each
                // percentage therefore prints at most once. Example: events 3, 5, 5, 7, 10 print 5
                // and 10.
                if (e.ProgressPercentage == 0 || e.ProgressPercentage == 100 || (e.ProgressPercentage % 5) == 0)
                {
                    Console.WriteLine($"{e.ProgressPercentage}%");
                }
                // progress starts at -1, so the first 0% event still passes the check above.
                progress = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Handles on DownloadFileCompleted event.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Event arguments.</param>
        private static void Web_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Console.WriteLine();
            // The failure flag is set before isDownloaded. The polling loop in Main can exit as
            // soon as isDownloaded is true, and it must already see the final failure state.
            isDownloadFailed = e.Error != null || e.Cancelled;
            isDownloaded = true;
        }
        #endregion
    }
}
