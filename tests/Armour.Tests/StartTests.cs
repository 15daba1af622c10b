/*
 * Tests how Meta.Init reads the command line into LaunchAction, LaunchURI and IsAutostarted. It
 * also checks that Meta.Log lines reach the diagnostic log once logging is on and Meta.Load has
 * run.
 */
using System;
using System.IO;
using Xunit;

namespace Armour.Tests
{
    public class StartTests
    {
        [Fact]
        public void CommandLineChoosesTheLaunchAction()
        {
            // "--go" followed by an armour: URI gives a deep link, and the URI's host names its
            // target.
            Meta.Init(new[] { "--go", "armour://chat/1?user=447700900001&community=armour.test" });
            Assert.Equal(AppLaunchAction.DeepLink, Meta.LaunchAction);
            Assert.Equal("chat", Meta.LaunchURI.Host);

            Meta.Init(new[] { "-action:dial" });
            Assert.Equal(AppLaunchAction.Dialer, Meta.LaunchAction);

            // Another scheme, a switch in other case or an unknown one change nothing
            Meta.Init(new[] { "/go", "https://armour.test/chat/1" });
            Meta.Init(new[] { "/ACTION:CHAT" });
            Meta.Init(new[] { "/STARTMEUP" });
            Assert.Equal(AppLaunchAction.Dialer, Meta.LaunchAction);
            // Each ignored call leaves the earlier result in place, so Init keeps state between
            // calls.
            Assert.False(Meta.IsAutostarted);

            Meta.Init(new[] { "/startmeup" });
            Assert.True(Meta.IsAutostarted);
        }

        [Fact]
        public void DiagnosticLogIsWrittenWhenLoggingIsOn()
        {
            Client.Start();
            Meta.Settings.IsLoggingEnabled = true;

            Meta.Load();
            Meta.Log("diagnostic line");

            string export = Path.GetTempFileName();
            // The export starts with the additional data and holds the logged line after it.
            Assert.True(Meta.Core.Logging.Export(export, "additional data"));
            string log = File.ReadAllText(export);
            Assert.StartsWith("additional data", log);
            Assert.Contains("diagnostic line", log);

            // Logging is turned off and stopped so the logger started here does not run on into
            // later tests.
            Meta.SetupLogger(false);
            Meta.Core.Logging.Stop();
        }
    }
}
