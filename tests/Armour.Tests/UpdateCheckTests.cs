using System;
using Xunit;

namespace Armour.Tests
{
    public class UpdateCheckTests
    {
        [Fact]
        public void CheckFindsTheNewestVersionAboveTheRunningOneOnTheChosenChannel()
        {
            using (var server = new FeedServer())
            {
                // Meta keeps the feed address once built: this is the only test that builds it
                Environment.SetEnvironmentVariable("ARMOUR_UPDATE_FEED_URI", server.BaseUri + "{0}.json");
                Client.Start();
                Meta.Settings.UpdateFeedOverride = SettingsManager.UpdateChannel.Test;
                server.SetText("test.json", FeedServer.Feed("5.11.0", "6.1.0", "5.12.0", "6.0.0"));

                Assert.Equal("6.1.0", Meta.Updates.CheckForUpdates().VersionString);
                Assert.Equal(new[] { "test.json" }, server.Requested);
                Assert.False(Meta.Updates.IsGoodTimeToPing);

                // The background check reports it too
                Update reported = null;
                Meta.Updates.UpdateAvailable += update => reported = update;
                Meta.Settings.SetupUpdates();
                Assert.True(Meta.Updates.IsGoodTimeToPing);
                Meta.Updates.Ping();
                Assert.True(Client.Eventually(() => reported != null));
                Assert.Equal("6.1.0", reported.VersionString);

                // The running version (5.12.0) and older ones are no update; nor is a feed that cannot be had
                server.SetText("test.json", FeedServer.Feed("5.12.0", "5.1.0"));
                Assert.Null(Meta.Updates.CheckForUpdates());
                server.Files.Clear();
                Assert.Null(Meta.Updates.CheckForUpdates());

                Meta.Settings.DisableUpdates = true;
                Meta.Settings.SetupUpdates();
                Assert.False(Meta.Updates.IsGoodTimeToPing);
                Meta.Settings.DisableUpdates = false;
                Meta.Settings.Save();
            }
        }
    }
}
