/*
 * Checks that ProvideProvisioningData completes the bootstrap on an unprovisioned client and sets
 * the KMS user. Any later data is only raised through ProvisioningDataAvailable.
 */
using System.Collections.Generic;
using Xunit;

namespace Armour.Tests
{
    public class ProvisioningTests
    {
        [Fact]
        public void ProvisioningDataCompletesTheBootstrapOnce()
        {
            Client.Start(provisioned: false);
            var reported = new List<ConnectionManager.ProvisioningData>();
            Meta.Connect.ProvisioningDataAvailable += data => reported.Add(data);

            Meta.Connect.ProvideProvisioningData(Client.Provisioning());

            Assert.True(Meta.Core.BSS.IsBootstrapCompleted());
            Assert.Equal(Client.User, Meta.Core.KMS.User.URI);
            // The first data is applied, not reported.
            Assert.Empty(reported);

            // Already provisioned: the new data is only reported, the device keeps its user
            var again = Client.Provisioning("447700900002");
            Meta.Connect.ProvideProvisioningData(again);

            // The second call reports exactly the new data, once.
            Assert.Equal(new[] { again }, reported);
            Assert.Equal(Client.User, Meta.Core.KMS.User.URI);
        }
    }
}
