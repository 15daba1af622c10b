/*
 * Checks how ConnectionManager brings messaging (XMPP) and calls (SIP) up and down on a freshly
 * started client. It records each ConnectionStatus raised, and also checks that connecting without
 * provisioning fails at once. Each test starts its own client through Client.Start, so no
 * connection state carries over between tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace Armour.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectBringsMessagingAndCallsOnlineWithFreshKeysAndDisconnectTakesThemDown()
        {
            Client.Start();
            Meta.Connect.Start();
            var statuses = new List<ConnectionStatus>();
            // Subscribed before Connect so that the first status raised is recorded too.
            Meta.Connect.ConnectionStatusChanged += status => statuses.Add(status);

            Meta.Connect.Connect();

            // Both connections report on their own threads; the status that holds comes last
            Assert.True(Client.Eventually(() => Meta.Connect.IsXMPPConnected && Meta.Connect.IsSIPConnected));
            // The half-second pause lets a late status from the second connection arrive before
            // the last recorded one is checked.
            Thread.Sleep(500);
            Assert.Equal(ConnectionStatus.Connected, statuses.Last());
            // While both connections are up AllowGlobalConnect is false; after Disconnect it turns
            // true again.
            Assert.False(Meta.Connect.AllowGlobalConnect);
            // Once messaging is up the key sets are provisioned and their rollover remembered
            Assert.True(Client.Eventually(() => Meta.Settings.NextKeyRolloverTime != null));
            Assert.True(Meta.Core.CheckKeysets());

            Meta.Connect.Disconnect();

            Assert.True(Client.Eventually(() => !Meta.Connect.IsXMPPConnected && !Meta.Connect.IsSIPConnected));
            Thread.Sleep(500);
            Assert.Equal(ConnectionStatus.Disconnected, statuses.Last());
            Assert.True(Meta.Connect.AllowGlobalConnect);
        }

        [Fact]
        public void WithoutProvisioningNothingConnectsAndTheFailureIsReported()
        {
            Client.Start(provisioned: false);
            bool failed = false;
            Meta.Connect.FailedToConnect += () => failed = true;

            Meta.Connect.Connect();

            // Checked right after Connect returns with no polling, so the failure is raised before
            // Connect returns.
            Assert.True(failed);
            Assert.False(Meta.Connect.IsXMPPConnecting || Meta.Connect.IsSIPConnecting);
        }
    }
}
