using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Armour
{
    /// <summary>
    /// Keeps the app settings. They are read from the per-user registry key under
    /// Meta.AppRegistryPath when the manager is created; changes stay in memory until Save.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// Update feeds the app can follow; each selects its own feed and release notes.
        /// </summary>
        public enum UpdateChannel
        {
            Production,
            Test,
            Partners,
            Sales,
            Demo,
            QA
        }

        /// <summary>
        /// Main window bounds; a null part means nothing is stored for it yet.
        /// </summary>
        public class WindowPlacement
        {
            public int? X { get; set; }
            public int? Y { get; set; }
            public int? Width { get; set; }
            public int? Height { get; set; }
        }

        // Major version of this build (client version 5.12.0), stored on Save so the next start knows
        // which version ran before it
        private const int CurrentVersion = 5;

        // Registry value names
        private const string strVersion = "Version";
        private const string strUpdateFeed = "UpdateFeed";
        private const string strUpdateFeedOverride = "UpdateFeedOverride";
        private const string strCrowbar = "Crowbar";
        private const string strInstallationID = "InstallationID";
        private const string strDatabaseSalt = "DatabaseSalt";
        private const string strDatabaseSaltLegacy = "DatabaseSaltLegacy";
        private const string strHasVideoCalls = "HasVideoCalls";
        private const string strHasGroupChat = "HasGroupChat";
        private const string strHasClipboardAccess = "HasClipboardAccess";
        private const string strUseSpellCheck = "UseSpellCheck";
        private const string strNextKeyRolloverTime = "NextKeyRolloverTime";
        private const string strLastUpdateCheck = "LastUpdateCheck";
        private const string strIsLoggingEnabled = "IsLoggingEnabled";
        private const string strSelectedTab = "MainWindow_SelectedTab";
        private const string strWindowX = "MainWindow_X";
        private const string strWindowY = "MainWindow_Y";
        private const string strWindowWidth = "MainWindow_Width";
        private const string strWindowHeight = "MainWindow_Height";
        private const string strDisableUpdates = "DisableUpdates";
        private const string strDoNotShowShortcutWarning = "DoNotShowShortcutWarning";
        private const string strShowNotificationPreviews = "ShowNotificationPreviews";
        private const string strPendingDeletion = "PendingDeletion";

        private readonly object sync = new object();
        private readonly List<string> pendingDeletion = new List<string>();
        private UpdateChannel updateFeed = UpdateChannel.Production;

        /// <summary>
        /// The channel that the installation follows, unless an override is set.
        /// </summary>
        public UpdateChannel UpdateFeed => UpdateFeedOverride ?? updateFeed;

        /// <summary>
        /// A channel chosen by hand (About window); null follows the installation's channel.
        /// </summary>
        public UpdateChannel? UpdateFeedOverride { get; set; }

        /// <summary>
        /// Major version of the app that saved the settings last; null on a fresh installation.
        /// </summary>
        public int? PreviousVersion { get; private set; }

        public string Crowbar { get; set; }
        public string InstallationID { get; set; }
        public string DatabaseSalt { get; set; }
        public string DatabaseSaltLegacy { get; set; }

        public bool HasVideoCalls { get; set; }
        public bool HasGroupChat { get; set; }
        public bool HasClipboardAccess { get; set; }
        public bool UseSpellCheck { get; set; }
        public bool IsLoggingEnabled { get; set; }
        public bool DisableUpdates { get; set; }
        public bool DoNotShowShortcutWarning { get; set; }
        public bool ShowNotificationPreviews { get; set; }

        public DateTimeOffset? NextKeyRolloverTime { get; set; }

        /// <summary>
        /// Time of the last update feed check; MinValue when there was none.
        /// </summary>
        public DateTimeOffset LastUpdateCheck { get; set; }

        public int MainWindow_SelectedTab { get; set; }

        public WindowPlacement MainWindowState { get; } = new WindowPlacement();

        public SettingsManager()
        {
            Load();
        }

        /// <summary>
        /// Writes every setting to the registry.
        /// </summary>
        public void Save()
        {
            lock (sync)
            {
                using (var key = OpenKey())
                {
                    if (key == null)
                    {
                        return;
                    }

                    key.SetValue(strVersion, CurrentVersion, RegistryValueKind.DWord);
                    key.SetValue(strUpdateFeed, updateFeed.ToString());
                    WriteString(key, strUpdateFeedOverride, UpdateFeedOverride?.ToString());

                    WriteString(key, strCrowbar, Crowbar);
                    WriteString(key, strInstallationID, InstallationID);
                    WriteString(key, strDatabaseSalt, DatabaseSalt);
                    WriteString(key, strDatabaseSaltLegacy, DatabaseSaltLegacy);

                    WriteBool(key, strHasVideoCalls, HasVideoCalls);
                    WriteBool(key, strHasGroupChat, HasGroupChat);
                    WriteBool(key, strHasClipboardAccess, HasClipboardAccess);
                    WriteBool(key, strUseSpellCheck, UseSpellCheck);
                    WriteBool(key, strIsLoggingEnabled, IsLoggingEnabled);
                    WriteBool(key, strDisableUpdates, DisableUpdates);
                    WriteBool(key, strDoNotShowShortcutWarning, DoNotShowShortcutWarning);
                    WriteBool(key, strShowNotificationPreviews, ShowNotificationPreviews);

                    WriteTime(key, strNextKeyRolloverTime, NextKeyRolloverTime);
                    WriteTime(key, strLastUpdateCheck, LastUpdateCheck == DateTimeOffset.MinValue ? null : LastUpdateCheck);

                    key.SetValue(strSelectedTab, MainWindow_SelectedTab, RegistryValueKind.DWord);
                    WriteInt(key, strWindowX, MainWindowState.X);
                    WriteInt(key, strWindowY, MainWindowState.Y);
                    WriteInt(key, strWindowWidth, MainWindowState.Width);
                    WriteInt(key, strWindowHeight, MainWindowState.Height);

                    WritePendingDeletion(key);
                }
            }
        }

        /// <summary>
        /// Deletes the files and folders queued by EnqueueForDeletion. Whatever still cannot be
        /// deleted stays queued for the next clean-up; the queue is written back at once.
        /// </summary>
        public void CleanUp()
        {
            lock (sync)
            {
                foreach (var path in pendingDeletion.ToArray())
                {
                    try
                    {
                        if (Directory.Exists(path))
                        {
                            Directory.Delete(path, true);
                        }
                        else if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        pendingDeletion.Remove(path);
                    }
                    catch (IOException)
                    {
                        // Still in use; kept for the next clean-up
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Still locked; kept for the next clean-up
                    }
                }

                using (var key = OpenKey())
                {
                    if (key != null)
                    {
                        WritePendingDeletion(key);
                    }
                }
            }
        }

        /// <summary>
        /// Queues a file or folder that could not be deleted now; CleanUp deletes it later.
        /// </summary>
        public void EnqueueForDeletion(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            lock (sync)
            {
                if (!pendingDeletion.Contains(path))
                {
                    pendingDeletion.Add(path);
                }
            }
        }

        /// <summary>
        /// Applies the update settings before the updater starts or stops: with updates enabled,
        /// the next check is due at once rather than after the usual interval. The settings are
        /// saved.
        /// </summary>
        public void SetupUpdates()
        {
            if (!DisableUpdates)
            {
                LastUpdateCheck = DateTimeOffset.MinValue;
            }
            Save();
        }

        #region Private Methods

        private void Load()
        {
            using (var key = OpenKey())
            {
                PreviousVersion = key?.GetValue(strVersion) is int version ? version : null;

                updateFeed = ReadChannel(key, strUpdateFeed) ?? UpdateChannel.Production;
                UpdateFeedOverride = ReadChannel(key, strUpdateFeedOverride);

                Crowbar = key?.GetValue(strCrowbar) as string;
                InstallationID = key?.GetValue(strInstallationID) as string;
                DatabaseSalt = key?.GetValue(strDatabaseSalt) as string;
                DatabaseSaltLegacy = key?.GetValue(strDatabaseSaltLegacy) as string;

                NextKeyRolloverTime = ReadTime(key, strNextKeyRolloverTime);
                LastUpdateCheck = ReadTime(key, strLastUpdateCheck) ?? DateTimeOffset.MinValue;

                MainWindow_SelectedTab = key?.GetValue(strSelectedTab) is int tab ? tab : 0;
                MainWindowState.X = key?.GetValue(strWindowX) as int?;
                MainWindowState.Y = key?.GetValue(strWindowY) as int?;
                MainWindowState.Width = key?.GetValue(strWindowWidth) as int?;
                MainWindowState.Height = key?.GetValue(strWindowHeight) as int?;

                if (key?.GetValue(strPendingDeletion) is string[] paths)
                {
                    pendingDeletion.AddRange(paths);
                }
            }

            HasVideoCalls = RegistryHelper.GetBoolFromRegistrySettings(strHasVideoCalls, true);
            HasGroupChat = RegistryHelper.GetBoolFromRegistrySettings(strHasGroupChat, true);
            HasClipboardAccess = RegistryHelper.GetBoolFromRegistrySettings(strHasClipboardAccess, true);
            UseSpellCheck = RegistryHelper.GetBoolFromRegistrySettings(strUseSpellCheck, true);
            IsLoggingEnabled = RegistryHelper.GetBoolFromRegistrySettings(strIsLoggingEnabled, false);
            DisableUpdates = RegistryHelper.GetBoolFromRegistrySettings(strDisableUpdates, false);
            DoNotShowShortcutWarning = RegistryHelper.GetBoolFromRegistrySettings(strDoNotShowShortcutWarning, false);
            ShowNotificationPreviews = RegistryHelper.GetBoolFromRegistrySettings(strShowNotificationPreviews, true);
        }

        // Null when the key cannot be opened
        private static RegistryKey OpenKey()
        {
            try
            {
                return Registry.CurrentUser.CreateSubKey(Meta.AppRegistryPath, true);
            }
            catch
            {
                return null;
            }
        }

        private static UpdateChannel? ReadChannel(RegistryKey key, string name)
        {
            if (key?.GetValue(name) is string value && Enum.TryParse(value, true, out UpdateChannel channel))
            {
                return channel;
            }
            return null;
        }

        private static DateTimeOffset? ReadTime(RegistryKey key, string name)
        {
            if (key?.GetValue(name) is long seconds)
            {
                return DateTimeOffset.FromUnixTimeSeconds(seconds);
            }
            return null;
        }

        // A null value removes the entry
        private static void WriteString(RegistryKey key, string name, string value)
        {
            if (value == null)
            {
                key.DeleteValue(name, false);
            }
            else
            {
                key.SetValue(name, value, RegistryValueKind.String);
            }
        }

        private static void WriteInt(RegistryKey key, string name, int? value)
        {
            if (value.HasValue)
            {
                key.SetValue(name, value.Value, RegistryValueKind.DWord);
            }
            else
            {
                key.DeleteValue(name, false);
            }
        }

        // Stored as 1/0, which RegistryHelper.GetBoolFromRegistrySettings reads back
        private static void WriteBool(RegistryKey key, string name, bool value)
        {
            key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
        }

        // Stored as Unix seconds
        private static void WriteTime(RegistryKey key, string name, DateTimeOffset? value)
        {
            if (value.HasValue)
            {
                key.SetValue(name, value.Value.ToUnixTimeSeconds(), RegistryValueKind.QWord);
            }
            else
            {
                key.DeleteValue(name, false);
            }
        }

        private void WritePendingDeletion(RegistryKey key)
        {
            if (pendingDeletion.Count > 0)
            {
                key.SetValue(strPendingDeletion, pendingDeletion.ToArray(), RegistryValueKind.MultiString);
            }
            else
            {
                key.DeleteValue(strPendingDeletion, false);
            }
        }

        #endregion
    }
}
