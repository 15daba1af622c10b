using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

using Armour.Core;
using Armour.Data;
using Armour.Interfaces;

namespace Armour
{
    /// <summary>
    /// Keeps the messaging (XMPP) and calls (SIP) connections of the core, checks the key sets
    /// with the KMS, and hands activation data to the core's bootstrap. Its events are raised on
    /// the UI thread once Init or Start has run there.
    /// </summary>
    public class ConnectionManager
    {
        /// <summary>
        /// Activation data, as typed in the activation window or carried by a provisioning link.
        /// </summary>
        public class ProvisioningData
        {
            public string BSSServer { get; set; }
            public string ActivationID { get; set; }
            public string ServiceAuth { get; set; }
            public string PIN { get; set; }
        }

        /// <summary>
        /// The shortest and the longest wait before the key sets are checked again.
        /// </summary>
        private static readonly TimeSpan MinimumRolloverWait = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan MaximumRolloverWait = TimeSpan.FromDays(1);

        public event ConnectionStateChangedDelegate XMPPConnectionStateChanged;
        public event ConnectionStatusChangedDelegate ConnectionStatusChanged;
        public event Action FailedToConnect;
        public event KMSConnectionErrorDelegate KMSError;
        public event Action<ProvisioningData> ProvisioningDataAvailable;

        public bool IsXMPPConnected => Meta.Core.XMPP?.IsConnected ?? false;
        public bool IsXMPPConnecting => Meta.Core.XMPP?.IsConnecting ?? false;
        public bool IsSIPConnected => Meta.Core.SIP?.IsConnected ?? false;
        public bool IsSIPConnecting => Meta.Core.SIP?.IsConnecting ?? false;

        /// <summary>
        /// True while a connection is neither up nor on its way.
        /// </summary>
        public bool AllowGlobalConnect => (!IsXMPPConnected && !IsXMPPConnecting) || (!IsSIPConnected && !IsSIPConnecting);

        /// <summary>
        /// True while a connection is up or on its way.
        /// </summary>
        public bool AllowGlobalDisconnect => IsXMPPConnected || IsXMPPConnecting || IsSIPConnected || IsSIPConnecting;

        /// <summary>
        /// Set when a server refused the device's credentials; cleared by the next successful
        /// connection.
        /// </summary>
        public bool Unauthorised { get; private set; } = false;

        /// <summary>
        /// The user chose to be offline: nothing reconnects by itself until Connect is asked for.
        /// </summary>
        public bool StayOffline { get; set; } = false;

        private IKmsService kms = null;
        private readonly UIThreadContext ui = new UIThreadContext();
        private Timer rolloverTimer = null;
        private bool isKmsInitialised = false;

        // Last state raised, so repeated core reports raise nothing new
        private bool wasXMPPConnected = false;
        private ConnectionStatus status = ConnectionStatus.Disconnected;
        private readonly object statusSync = new object();

        // Connected when the computer went to sleep
        private bool wasConnectedBeforeSuspend = false;

        public ConnectionManager()
        {
            Meta.Core.Handler.OnXMPPConnectionState += CoreHandler_OnXMPPConnectionState;
            Meta.Core.Handler.OnSIPConnectionState += CoreHandler_OnSIPConnectionState;
        }

        public void SetServices(IKmsService kmsService)
        {
            this.kms = kmsService;
        }

        /// <summary>
        /// First start after an activation: opens the KMS session of the new user and caches the
        /// certificates of its communities.
        /// </summary>
        public void Init()
        {
            ui.Capture();

            Task.Run(() =>
            {
                var result = InitialiseKms();
                if (result != null && result.ResultCode == KmsResultCode.SC)
                {
                    result = kms.KmsCertCache(Meta.Core.User.URI);
                }
                ReportKmsResult("KMS initialisation", result);
            });
        }

        /// <summary>
        /// Starts connection handling; connecting itself is left to Connect.
        /// </summary>
        public void Start()
        {
            ui.Capture();

            Meta.Core.RefreshAvailableCommunities();

            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        public void Stop()
        {
            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;

            rolloverTimer?.Dispose();
            rolloverTimer = null;

            Disconnect();
        }

        /// <summary>
        /// Connects whichever of messaging and calls is neither up nor connecting and has what it
        /// needs; FailedToConnect is raised when neither can.
        /// </summary>
        public void Connect()
        {
            var started = false;

            if (IsXMPPConnected || IsXMPPConnecting)
            {
                started = true;
            }
            else if (CanConnectToXMPP())
            {
                Meta.Core.XMPP.Connect();
                started = true;
            }

            if (IsSIPConnected || IsSIPConnecting)
            {
                started = true;
            }
            else if (CanConnectToSIP())
            {
                Meta.Core.SIP.Connect();
                started = true;
            }

            if (!started)
            {
                Raise(() => FailedToConnect?.Invoke());
            }
        }

        public void Disconnect()
        {
            if (IsXMPPConnected || IsXMPPConnecting)
            {
                Meta.Core.XMPP.Disconnect();
            }

            if (IsSIPConnected || IsSIPConnecting)
            {
                Meta.Core.SIP.Disconnect();
            }
        }

        /// <summary>
        /// Messaging can connect when the computer has a network and the bootstrap names a
        /// messaging server.
        /// </summary>
        public bool CanConnectToXMPP()
        {
            var settings = GetBootstrapSettings();
            return NetworkInterface.GetIsNetworkAvailable() && Meta.Core.XMPP != null && !string.IsNullOrEmpty(settings?.XmppServer);
        }

        /// <summary>
        /// Calls can connect when the computer has a network and the bootstrap names a SIP server.
        /// </summary>
        public bool CanConnectToSIP()
        {
            var settings = GetBootstrapSettings();
            return NetworkInterface.GetIsNetworkAvailable() && Meta.Core.SIP != null && !string.IsNullOrEmpty(settings?.SipServer);
        }

        /// <summary>
        /// Going to sleep drops the connections; waking up restores them when they were up before,
        /// unless the user chose to stay offline.
        /// </summary>
        public void NotifyPowerStateChange(bool isSuspending)
        {
            if (isSuspending)
            {
                wasConnectedBeforeSuspend = IsXMPPConnected || IsSIPConnected;
                Disconnect();
            }
            else if (wasConnectedBeforeSuspend && !StayOffline)
            {
                wasConnectedBeforeSuspend = false;
                Connect();
            }
        }

        /// <summary>
        /// Hands the activation data to the core's bootstrap and returns its result. Does not touch
        /// the UI, so it may run on any thread.
        /// </summary>
        public BssResultCode Provision(ProvisioningData data)
        {
            Meta.Log($"Provisioning with server {data.BSSServer}");
            var result = Meta.Core.BSS.Bootstrap(data.BSSServer, data.ActivationID, data.ServiceAuth, data.PIN);
            Meta.Log($"Provisioning result: {CoreHelper.ExplainBssResult(result)}");
            return result;
        }

        /// <summary>
        /// Provisioning data from a link: used for the bootstrap when the device is not
        /// provisioned yet, otherwise reported through ProvisioningDataAvailable.
        /// </summary>
        public void ProvideProvisioningData(ProvisioningData data)
        {
            if (Meta.Core.BSS.IsBootstrapCompleted())
            {
                Raise(() => ProvisioningDataAvailable?.Invoke(data));
            }
            else
            {
                Provision(data);
            }
        }

        /// <summary>
        /// After an activation: starts CMD in client mode when the bootstrap data allow it.
        /// </summary>
        public void CheckCMDState(bool isFirstRun)
        {
            Meta.IsFreshlyActivated = true;

            var started = Meta.Core.Cmd?.StartClientMode(isFirstRun) ?? false;
            Meta.Log($"CMD client mode {(started ? "started" : "not available")}{(isFirstRun ? " (first run)" : string.Empty)}");
        }

        #region Event Handlers

        private void CoreHandler_OnXMPPConnectionState(AgentConnectionState state)
        {
            Meta.Log($"Messaging connection: {state}");

            HandleAgentState(state);

            var connected = state == AgentConnectionState.Connected;
            if (connected != wasXMPPConnected)
            {
                wasXMPPConnected = connected;
                Raise(() => XMPPConnectionStateChanged?.Invoke(connected));
            }

            if (connected)
            {
                // The key sets may have expired while offline
                Task.Run(() => CheckKeys());
            }
        }

        private void CoreHandler_OnSIPConnectionState(AgentConnectionState state)
        {
            Meta.Log($"Calls connection: {state}");

            HandleAgentState(state);
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable && !StayOffline && !Unauthorised)
            {
                Connect();
            }
        }

        #endregion

        #region Private Methods

        private void HandleAgentState(AgentConnectionState state)
        {
            switch (state)
            {
                case AgentConnectionState.Connected:
                    Unauthorised = false;
                    break;
                case AgentConnectionState.Unauthorised:
                    Unauthorised = true;
                    RaiseFailedWhenOffline();
                    break;
                case AgentConnectionState.Failed:
                    if (!StayOffline)
                    {
                        RaiseFailedWhenOffline();
                    }
                    break;
            }

            UpdateStatus();
        }

        // Reported once, when the last connection attempt has failed too
        private void RaiseFailedWhenOffline()
        {
            if (!IsXMPPConnected && !IsXMPPConnecting && !IsSIPConnected && !IsSIPConnecting)
            {
                Raise(() => FailedToConnect?.Invoke());
            }
        }

        // Both agents report on their own threads: one at a time, so the last report raises the
        // status that holds
        private void UpdateStatus()
        {
            lock (statusSync)
            {
                ConnectionStatus newStatus;
                if (IsXMPPConnected && IsSIPConnected)
                {
                    newStatus = ConnectionStatus.Connected;
                }
                else if (IsXMPPConnected || IsSIPConnected)
                {
                    newStatus = ConnectionStatus.Partial;
                }
                else
                {
                    newStatus = ConnectionStatus.Disconnected;
                }

                if (newStatus != status)
                {
                    status = newStatus;
                    Raise(() => ConnectionStatusChanged?.Invoke(newStatus));
                }
            }
        }

        /// <summary>
        /// Provisions new keys when the key sets are no longer valid, remembers the next key
        /// rollover and checks again when it is due.
        /// </summary>
        private void CheckKeys()
        {
            Meta.Core.RefreshAvailableCommunities();

            if (!Meta.Core.CheckKeysets() && kms != null)
            {
                var result = isKmsInitialised ? null : InitialiseKms();
                if (result == null || result.ResultCode == KmsResultCode.SC)
                {
                    result = kms.KmsKeyProv(Meta.Core.User.URI, DateTimeOffset.Now.ToUnixTimeSeconds());
                }
                if (!ReportKmsResult("KMS key provisioning", result))
                {
                    return;
                }
                Meta.Core.RefreshAvailableCommunities();
            }

            var rollover = Meta.Core.GetNextKeyRollover();
            Meta.Settings.NextKeyRolloverTime = rollover;

            if (rollover.HasValue)
            {
                var wait = rollover.Value - DateTimeOffset.Now;
                if (wait < MinimumRolloverWait)
                {
                    wait = MinimumRolloverWait;
                }
                else if (wait > MaximumRolloverWait)
                {
                    wait = MaximumRolloverWait;
                }

                rolloverTimer?.Dispose();
                rolloverTimer = new Timer(_ =>
                {
                    if (IsXMPPConnected)
                    {
                        CheckKeys();
                    }
                }, null, wait, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Opens the KMS session of the bootstrapped user; null when there is no user or service.
        /// </summary>
        private KmsResult InitialiseKms()
        {
            var user = Meta.Core.KMS?.User?.URI;
            if (user == null || kms == null)
            {
                return null;
            }

            var result = kms.KmsInit(user);
            isKmsInitialised = result?.ResultCode == KmsResultCode.SC;
            return result;
        }

        /// <summary>
        /// Raises KMSError for a failed KMS call; true when it succeeded.
        /// </summary>
        private bool ReportKmsResult(string operation, KmsResult result)
        {
            if (result == null || result.ResultCode == KmsResultCode.SC)
            {
                return true;
            }

            Meta.Log($"{operation} failed: {result.ResultCode} ({result.ErrorCode})");
            Raise(() => KMSError?.Invoke(result.ResultCode, result.ErrorCode));
            return false;
        }

        private BootstrapSettings GetBootstrapSettings()
        {
            var bss = Meta.Core.BSS;
            if (bss == null || !bss.IsBootstrapCompleted())
            {
                return null;
            }
            bss.GetSettings(out BootstrapSettings settings);
            return settings;
        }

        // Events go to the thread that ran Init or Start
        private void Raise(Action action)
        {
            ui.Raise(action);
        }

        #endregion
    }
}
