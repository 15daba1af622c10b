using System;
using System.IO;
using System.Threading;
using Armour.CliServices;
using Armour.Services;
using Xunit;

// Meta holds the client's managers in static fields: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Armour.Tests
{
    // Sets the client going on a new engine stand-in in a temporary folder, the way Meta.Start and App do,
    // without the parts that need Windows or WPF (shell identity, tray, windows, toasts, file transfers, presence).
    internal static class Client
    {
        public const string User = "447700900001";
        public const string Community = "armour.test";

        // The engine's private path (the client's Core folder) of the last start.
        public static string Folder { get; private set; }

        public static void Start(bool provisioned = true)
        {
            // No UI thread here: the managers raise their events on the threads that report them
            SynchronizationContext.SetSynchronizationContext(null);

            Folder = Path.Combine(Path.GetTempPath(), "armour-client-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);

            Meta.Settings = new SettingsManager();
            Meta.Lookup = new ContactsLookup();
            Meta.Updates = new UpdateManager();
            Meta.Core = new Meta.CoreReferences();
            Meta.Core.Start(Folder);
            Meta.Connect = new ConnectionManager();
            Meta.Calls = new CallManager();
            Meta.Messages = new MessageManager();
            Meta.Connect.SetServices(new CliKmsService());
            Meta.Updates.SetServices(new AppInfoService());

            // First start: a new password creates the storage
            var mediator = Meta.Core.Mediator;
            Assert.Equal(Core.StorageInitialisationResult.Success, mediator.InitialiseStorage(mediator.GenerateMasterKey("secret", mediator.CreateSalt())));

            if (provisioned)
            {
                Meta.Connect.ProvideProvisioningData(Provisioning());
                Assert.True(Meta.Core.BSS.IsBootstrapCompleted());
            }
        }

        public static ConnectionManager.ProvisioningData Provisioning(string user = User)
        {
            return new ConnectionManager.ProvisioningData { BSSServer = "bss.armour.test", ActivationID = user + "@" + Community };
        }

        // Waits up to five seconds for a condition that the engine's answers make true.
        public static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }
    }
}
