/*
 * Lets the user pick a log file path, exports the logs there together with a diagnostic report,
 * and on success opens a FeedbackWindow on that file. Send asks for the path, builds the report
 * through CompileAdditionalData, and hands both to Meta.Core.Logging.Export, whose boolean result
 * chooses between the window and an error box. CompileAdditionalData reads static state from Meta,
 * Meta.Settings, Meta.Core, the app's service provider and Environment. It writes that state as
 * banner-delimited sections and leaves out the sections whose source is null or empty.
 */
using Armour.Core;
using Armour.Interfaces;
using Armour.Interop;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Text;
using System.Windows;

namespace Armour
{
    public static class FeedbackHelper
    {
        /// <summary>
        /// A null or empty connectivityData leaves the connectivity section out of the report, and
        /// a null parentWindow makes the application's main window the owner of the review window.
        /// </summary>
        public static void Send(Window parentWindow, string connectivityData = null)
        {
            // Prompt user to save log file

            var dlg = new SaveFileDialog()
            {
                Title = "Save logs",
                Filter = "Armour logs|*.log",
                FileName = string.Format("armour_{0:yyyy_MM_dd_HHmm}.log", DateTimeOffset.Now),
                DefaultExt = ".log",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                CheckPathExists = true,
            };

            // Cancelling the save dialog ends the call here, with no export and no window shown.
            if (dlg.ShowDialog() == true)
            {
                // The report is built only after a path is chosen, so its timestamps reflect the
                // moment of export rather than the moment the dialog opened.
                string additionalData = CompileAdditionalData(connectivityData);

                // Export signals failure by returning false rather than by throwing, and that
                // result alone selects the review window or the error message.
                if (Meta.Core.Logging.Export(dlg.FileName, additionalData))
                {
                    // Review your feedback before sharing it

                    new FeedbackWindow(dlg.FileName)
                    {
                        // The review window is modal and owned, so it stays above the chosen owner
                        // until the user closes it.
                        Owner = parentWindow ?? App.Self.MainWindow,
                    }
                    .ShowDialog();
                }
                else
                {
                    MessageBox.Show("Failed to export feedback logs!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Builds the report text in a fixed section order: software versions, settings, system
        /// information, optional connectivity, permissions and optional bootstrap settings. The
        /// result uses LF line endings throughout and begins with a blank line.
        /// </summary>
        public static string CompileAdditionalData(string connectivityData = null)
        {
            var data = new StringBuilder();

            // Skip a line

            data.AppendLine();

            // Header

            data.AppendLine("############ ADDITIONAL INFORMATION ############");
            data.AppendLine();
            // The "s" pattern with the invariant culture gives a sortable date-time with no
            // offset, so the local offset is visible only by comparing this line with the UTC line
            // below.
            data.AppendLine("Now: " + DateTimeOffset.Now.ToString("s", CultureInfo.InvariantCulture));
            data.AppendLine("UTC: " + DateTimeOffset.UtcNow.ToString("s", CultureInfo.InvariantCulture));
            data.AppendLine();

            // Software versions

            data.AppendLine("============ SOFTWARE VERSIONS ============");

            data.AppendLine();

            data.AppendLine(Meta.AppName);
            // The version comes from the IAppInfoService registered in App.Self.Services, not from
            // Meta.
            data.AppendLine(string.Format("Version: {0}", App.Self.Services.GetService<IAppInfoService>().Version));
            data.AppendLine("Version as displayed: 5.12.0");
            data.AppendLine(string.Format("Is debug build: {0}", Meta.IsDebugBuild));

            // If Core or Mediator is null, libVersions becomes null and the library lines are
            // skipped, but the closing banner below is still written.
            ArmourCoreLibDetails libVersions = Meta.Core?.Mediator?.LibraryVersions;
            if (libVersions != null)
            {
                data.AppendLine();

                data.AppendLine("Client Core version: " + libVersions.Core.Version);
                // Third-party libraries are listed only when at least one exists, one per line as
                // name, a space and the version.
                if (libVersions.ThirdParty.Count > 0)
                {
                    data.AppendLine();

                    foreach (LibraryDetails lib in libVersions.ThirdParty)
                    {
                        data.AppendLine(lib.Name + " " + lib.Version);
                    }
                }
            }

            data.AppendLine("============ END OF SOFTWARE VERSIONS ============");

            data.AppendLine();

            // Client settings

            data.AppendLine("============ SETTINGS ============");

            data.AppendLine();

            data.AppendLine("UUID: " + Meta.Settings.InstallationID);
            // Only the presence of Crowbar data is written, as True or False, never its contents;
            // an empty string counts as absent.
            data.AppendLine(string.Format("Has autologin data: {0}", !string.IsNullOrEmpty(Meta.Settings.Crowbar)));

            data.AppendLine(string.Format("Has video calls: {0}", Meta.Settings.HasVideoCalls));
            data.AppendLine(string.Format("Has group chat: {0}", Meta.Settings.HasGroupChat));
            data.AppendLine(string.Format("Has clipboard access: {0}", Meta.Settings.HasClipboardAccess));
            data.AppendLine(string.Format("Spell check enabled: {0}", Meta.Settings.UseSpellCheck));

            data.AppendLine(string.Format("Last KMS rollover time: {0}", Meta.Settings.NextKeyRolloverTime));
            // LastUpdateCheck uses the same invariant "s" format as the timestamps in the header,
            // so all dates in the report parse the same way.
            data.AppendLine("Last update check: " + Meta.Settings.LastUpdateCheck.ToString("s", CultureInfo.InvariantCulture));

            data.AppendLine(string.Format("Is logging enabled: {0}", Meta.Settings.IsLoggingEnabled));

            data.AppendLine();

            data.AppendLine(string.Format("Integrated video window: {0}", true));
            data.AppendLine(string.Format("Screen sharing: {0}", false));

            data.AppendLine();

            data.AppendLine(string.Format("Is 64 bit: {0}", Environment.Is64BitProcess));
            data.AppendLine(string.Format("Is autostarted: {0}", Meta.IsAutostarted));
            data.AppendLine("Command line: " + Environment.CommandLine);

            data.AppendLine();

            data.AppendLine("Update feed: " + Meta.AppUpdateFeed);
            data.AppendLine("User agent: " + Meta.AppUserAgent);

            data.AppendLine();

            data.AppendLine("============ END OF SETTINGS ============");

            data.AppendLine();

            // System information

            data.AppendLine("============ SYSTEM INFORMATION ============");

            data.AppendLine();

            data.AppendLine(string.Format("Windows version: {0} ({1})", Environment.OSVersion.Version, Environment.OSVersion.VersionString));
            data.AppendLine(string.Format("Is 64 bit Windows: {0}", Environment.Is64BitOperatingSystem));
            data.AppendLine(string.Format("Processors: {0}", Environment.ProcessorCount));
            data.AppendLine(string.Format("Is Windows shutting down: {0}", Environment.HasShutdownStarted));

            data.AppendLine();

            data.AppendLine("Machine name: " + Environment.MachineName);
            data.AppendLine("User: " + Environment.UserName);
            data.AppendLine("Domain: " + Environment.UserDomainName);
            data.AppendLine(string.Format("Is user interactive: {0}", Environment.UserInteractive));

            data.AppendLine();

            data.AppendLine(string.Format(".NET CLR version: {0}", Environment.Version));

            data.AppendLine();

            data.AppendLine("============ END OF SYSTEM INFORMATION ============");

            // Connectivity

            if (!string.IsNullOrEmpty(connectivityData))
            {
                data.AppendLine();

                data.AppendLine("============ CONNECTIVITY ============");

                data.AppendLine();

                // Append rather than AppendLine inserts the caller's text exactly as given; the
                // following AppendLine ends its last line, or adds a blank line if the text
                // already ended with a newline.
                data.Append(connectivityData);

                data.AppendLine();

                data.AppendLine("============ END OF CONNECTIVITY ============");
            }

            // This blank line is written whether or not the connectivity section appeared, so the
            // permissions banner is always separated from the section before it.
            data.AppendLine();

            // Permissions

            data.AppendLine("============ PERMISSIONS ============");

            data.AppendLine();

            // Permission states come from PermissionHelper at the time the report is built, not
            // from stored settings.
            data.AppendLine(string.Format("Microphone: {0}", PermissionHelper.HasAudio()));
            data.AppendLine(string.Format("Camera: {0}", PermissionHelper.HasCamera()));

            data.AppendLine();

            data.AppendLine("============ END OF PERMISSIONS ============");

            // Bootstrap settings

            BootstrapSettings bs = null;
            // GetSettings can leave bs null, and there is no BSS before the core is initialised; in
            // either case the bootstrap section is omitted.
            Meta.Core?.BSS?.GetSettings(out bs);
            if (bs != null)
            {
                data.AppendLine();

                data.AppendLine("============ BOOTSTRAP SETTINGS ============");

                data.AppendLine();

                data.AppendLine("URI: " + bs.User.URI);
                data.AppendLine("Community: " + bs.User.Community);

                data.AppendLine();

                data.AppendLine("KMS server: " + bs.KmsServer);
                data.AppendLine(string.Format("KMS port: {0}", bs.KmsPort));

                data.AppendLine();

                data.AppendLine("SIP server: " + bs.SipServer);
                data.AppendLine(string.Format("SIP port: {0}", bs.SipPort));
                data.AppendLine("SIP user: " + bs.SipUser);

                data.AppendLine();

                data.AppendLine("XMPP server: " + bs.XmppServer);
                data.AppendLine("XMPP user: " + bs.XmppUser);
                data.AppendLine(string.Format("XMPP port: {0}", bs.XmppPort));

                data.AppendLine();

                data.AppendLine(string.Format("Can make calls: {0}", bs.CanCall));
                data.AppendLine(string.Format("Can send messages: {0}", bs.CanSendMessages));
                data.AppendLine(string.Format("Can make video calls: {0}", bs.CanVideoCall));

                data.AppendLine();

                data.AppendLine("============ END OF BOOTSTRAP SETTINGS ============");
            }

            // AppendLine ends lines with Environment.NewLine, which is CRLF on Windows, so this
            // converts every CRLF to LF, including any inside connectivityData. A lone CR is left
            // as it is.
            data.Replace("\r\n", "\n");

            return data.ToString();
        }
    }
}
