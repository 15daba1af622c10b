using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Armour.Interfaces;

namespace Armour
{
    /// <summary>
    /// Reads the update feed at Meta.AppUpdateFeed and reports a newer version than the running
    /// one.
    /// </summary>
    public class UpdateManager
    {
        /// <summary>
        /// The shortest time between two background checks.
        /// </summary>
        private static readonly TimeSpan PingInterval = TimeSpan.FromDays(1);

        /// <summary>
        /// Raised by Ping on the thread that called it, when the feed holds a newer version.
        /// </summary>
        public event Action<Update> UpdateAvailable;

        private IAppInfoService appInfo = null;

        public UpdateManager()
        {
        }

        /// <summary>
        /// Host name of the update feed, for the reachability test.
        /// </summary>
        public string UpdateServer => new Uri(Meta.AppUpdateFeed).Host;

        /// <summary>
        /// True when updates are enabled and the last check is older than a day.
        /// </summary>
        public bool IsGoodTimeToPing => !Meta.Settings.DisableUpdates && DateTimeOffset.Now - Meta.Settings.LastUpdateCheck >= PingInterval;

        public void SetServices(IAppInfoService appInfoService)
        {
            this.appInfo = appInfoService;
        }

        /// <summary>
        /// Checks the feed now and returns the newest update above the running version, or null
        /// when there is none or the feed cannot be read. Blocks while the feed downloads.
        /// </summary>
        public Update CheckForUpdates()
        {
            var feed = GetUpdateFeed();
            Meta.Settings.LastUpdateCheck = DateTimeOffset.Now;
            if (feed?.Updates != null)
            {
                return feed.FindNewestUpdate(appInfo.Version);
            }
            return null;
        }

        /// <summary>
        /// Checks the feed in the background and raises UpdateAvailable when a newer version is
        /// found.
        /// </summary>
        public void Ping()
        {
            // The event goes back to the caller's thread (the UI) when it has a context
            var context = SynchronizationContext.Current;
            Task.Run(() =>
            {
                var update = CheckForUpdates();
                if (update != null)
                {
                    if (context != null)
                    {
                        context.Post(_ => UpdateAvailable?.Invoke(update), null);
                    }
                    else
                    {
                        UpdateAvailable?.Invoke(update);
                    }
                }
            });
        }

        /// <summary>
        /// Downloads and parses the feed; null when it cannot be fetched or read.
        /// </summary>
        private UpdateFeed GetUpdateFeed()
        {
            // Fetch JSON string
            UpdateFeed feed = null;

            string jsonData;
            try
            {
                using (var client = new WebClient())
                {
                    // Set user agent
                    client.Headers.Add(HttpRequestHeader.UserAgent, Meta.AppUserAgent);
                    // Fetch data as a string
                    jsonData = client.DownloadString(Meta.AppUpdateFeed);
                }
            }
            catch (WebException ex)
            {
                Meta.Log("Update feed check failed: " + ex.Message);
                jsonData = null;
            }

            // Convert object
            if (!string.IsNullOrWhiteSpace(jsonData))
            {
                try
                {
                    var serialiser = new DataContractJsonSerializer(typeof(UpdateFeed));
                    using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonData)))
                    {
                        feed = serialiser.ReadObject(ms) as UpdateFeed;
                    }
                }
                catch (System.Runtime.Serialization.SerializationException ex)
                {
                    Meta.Log("Update feed could not be read: " + ex.Message);
                    feed = null;
                }
            }

            return feed;
        }
    }
}
