/*
 * Tests that SettingsManager persists its values: each new instance reads back what an earlier one
 * saved. This includes nullable window positions and the deletion queue, which CleanUp empties in
 * a later instance.
 */
using System;
using System.IO;
using Xunit;

namespace Armour.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            var settings = new SettingsManager
            {
                UpdateFeedOverride = SettingsManager.UpdateChannel.Sales,
                DisableUpdates = true,
                HasGroupChat = true,
                InstallationID = "installation-1",
                MainWindow_SelectedTab = 2,
            };
            settings.MainWindowState.Width = 800;
            // Set to null to check that a missing position comes back as null after saving and
            // loading, not as a number.
            settings.MainWindowState.X = null;
            settings.Save();

            var loaded = new SettingsManager();

            // The override set before saving is read back through UpdateFeed.
            Assert.Equal(SettingsManager.UpdateChannel.Sales, loaded.UpdateFeed);
            Assert.True(loaded.DisableUpdates);
            Assert.True(loaded.HasGroupChat);
            Assert.Equal("installation-1", loaded.InstallationID);
            Assert.Equal(2, loaded.MainWindow_SelectedTab);
            Assert.Equal(800, loaded.MainWindowState.Width);
            Assert.Null(loaded.MainWindowState.X);
            // PreviousVersion is filled after loading although the test never set it.
            Assert.NotNull(loaded.PreviousVersion);

            // Without the override the saved channel applies again
            loaded.UpdateFeedOverride = null;
            loaded.DisableUpdates = false;
            loaded.Save();
            // Checked on a fresh instance, so the cleared override has to come through Save and
            // load.
            Assert.Equal(SettingsManager.UpdateChannel.Production, new SettingsManager().UpdateFeed);
        }

        [Fact]
        public void CleanUpDeletesWhatWasQueuedEvenAfterARestart()
        {
            string file = Path.GetTempFileName();
            string folder = Path.Combine(Path.GetTempPath(), "armour-queued-" + Guid.NewGuid().ToString("N"));
            // The nested folder checks that a queued folder is deleted together with its contents.
            Directory.CreateDirectory(Path.Combine(folder, "inner"));

            var settings = new SettingsManager();
            settings.EnqueueForDeletion(file);
            settings.EnqueueForDeletion(folder);
            settings.Save();

            // A new instance plays the part of the restart, so the queue has to come from the
            // saved settings, not from memory.
            new SettingsManager().CleanUp();

            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(folder));
        }
    }
}
