// Stand-in for the core engine (Armour.Core.dll): bootstrap (BSS), key management (KMS),
// directory (GDD), logging and command services. There are no servers: the bootstrap takes the
// activation data it is given, and the KMS and GDD answer from that data and the stores.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Armour.Data;

namespace Armour.Core
{
    public sealed class BssWrapper
    {
        // Version of the bootstrap data this engine gives (2: with the directory service).
        private const int BootstrapVersion = 2;
        // The protocols' standard ports, used where the server given names none.
        private const int DefaultKmsPort = 443;
        private const int DefaultSipPort = 5061;
        private const int DefaultXmppPort = 5222;

        private readonly Engine engine;

        internal BssWrapper(Engine engine)
        {
            this.engine = engine;
        }

        public bool IsBootstrapCompleted()
        {
            lock (engine.Sync)
            {
                return engine.Bootstrap != null;
            }
        }

        /// <summary>
        /// Bootstraps the engine from activation data and keeps the settings in the storage, which
        /// must be open. The activation ID names the account as "URI@community"; the server
        /// ("host", "host:port" or a URL) serves KMS, SIP and XMPP. Without a server to ask, the
        /// service authentication and PIN are not checked, and no call or message service is
        /// granted (CanCall, CanSendMessages, CanVideoCall stay false).
        /// </summary>
        public BssResultCode Bootstrap(string server, string activationID, string serviceAuth, string pin)
        {
            string address = server?.Trim() ?? string.Empty;
            if (address.Length == 0 || string.IsNullOrWhiteSpace(activationID))
            {
                return BssResultCode.InvalidCredentials;
            }
            if (!Uri.TryCreate(address.Contains("://") ? address : "https://" + address, UriKind.Absolute, out Uri uri) || string.IsNullOrEmpty(uri.Host))
            {
                return BssResultCode.ServerError;
            }

            string account = activationID?.Trim() ?? string.Empty;
            int at = account.LastIndexOf('@');
            var user = new UserData(at > 0 ? account.Substring(0, at) : string.Empty, at > 0 ? account.Substring(at + 1) : string.Empty);
            if (!user.IsValid() || account.Any(char.IsWhiteSpace))
            {
                return BssResultCode.InvalidCredentials;
            }

            bool hasPort = address.Contains("://") ? !uri.IsDefaultPort : address.LastIndexOf(':') > address.LastIndexOf(']');
            var settings = new BootstrapSettings
            {
                Version = BootstrapVersion,
                User = user,
                KmsServer = uri.Host,
                KmsPort = hasPort ? uri.Port : DefaultKmsPort,
                SipServer = uri.Host,
                SipPort = DefaultSipPort,
                SipUser = user.URI,
                XmppServer = uri.Host,
                XmppUser = user.ToString(),
                XmppPort = DefaultXmppPort
            };

            lock (engine.Sync)
            {
                if (engine.StorageKey == null)
                {
                    return BssResultCode.LoadFailure;
                }
                try
                {
                    engine.SaveBootstrap(settings);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    return BssResultCode.LoadFailure;
                }
                engine.Bootstrap = settings;
            }
            return BssResultCode.Success;
        }

        /// <summary>
        /// The bootstrap settings; null before the bootstrap.
        /// </summary>
        public void GetSettings(out BootstrapSettings settings)
        {
            lock (engine.Sync)
            {
                settings = engine.Bootstrap?.Clone();
            }
        }
    }

    public sealed class KmsWrapper
    {
        // A key set is valid for 30 days from its request time.
        private const long KeySetLifetime = 30 * 24 * 3600;
        // The request time may be this far off the engine's clock.
        private const long ClockTolerance = 300;
        // The KMS's error number for a request time out of its window.
        private const int ErrorWotOutOfTime = 6;

        private readonly Engine engine;
        private bool isInitialised;
        private long keySetStart;
        private long keySetEnd;

        internal KmsWrapper(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// The user the engine is bootstrapped for; null before the bootstrap.
        /// </summary>
        public UserData User => engine.User;

        public IEnumerable<string> AvailableCommunities
        {
            get
            {
                var self = engine.User;
                return self == null ? new List<string>() : new List<string> { self.Community };
            }
        }

        /// <summary>
        /// The details of a community as the communities file lists it; an unlisted one is ordinary
        /// (Standard, User). Null before the bootstrap.
        /// </summary>
        public CommunityDetails getCommunityDetails(string community)
        {
            return engine.GetCommunityDetails(community);
        }

        /// <summary>
        /// Starts the KMS session of the bootstrapped user (given as URI or URI@community).
        /// </summary>
        public KmsResult kmsInit(string kmsUser)
        {
            lock (engine.Sync)
            {
                if (!IsKmsUser(kmsUser))
                {
                    return new KmsResult { ResultCode = KmsResultCode.ScError };
                }
                isInitialised = true;
                return new KmsResult { ResultCode = KmsResultCode.SC };
            }
        }

        /// <summary>
        /// Caches the certificates of the user's communities; needs kmsInit first.
        /// </summary>
        public KmsResult kmsCertCache(string kmsUser)
        {
            lock (engine.Sync)
            {
                if (!isInitialised || !IsKmsUser(kmsUser))
                {
                    return new KmsResult { ResultCode = KmsResultCode.ScError };
                }
                return new KmsResult { ResultCode = KmsResultCode.SC };
            }
        }

        /// <summary>
        /// Provisions the user's key set, valid from the request time (Unix seconds) for 30 days;
        /// needs kmsInit first. A request time more than 5 minutes off the clock is refused.
        /// </summary>
        public KmsResult kmsKeyProv(string kmsUser, long requestTimeInSeconds)
        {
            lock (engine.Sync)
            {
                if (!isInitialised || !IsKmsUser(kmsUser))
                {
                    return new KmsResult { ResultCode = KmsResultCode.ScError };
                }
                if (Math.Abs(requestTimeInSeconds - Engine.Now()) > ClockTolerance)
                {
                    return new KmsResult { ResultCode = KmsResultCode.ScError_WotOutOfTime, ErrorCode = ErrorWotOutOfTime };
                }
                keySetStart = requestTimeInSeconds;
                keySetEnd = requestTimeInSeconds + KeySetLifetime;
                return new KmsResult { ResultCode = KmsResultCode.SC };
            }
        }

        /// <summary>
        /// Whether the user has a provisioned key set valid at the time (Unix seconds).
        /// </summary>
        public bool HasValidKeySet(UserData user, uint time)
        {
            lock (engine.Sync)
            {
                return keySetEnd > 0 && user != null && user == engine.User && time >= keySetStart && time < keySetEnd;
            }
        }

        /// <summary>
        /// When the current key set ends; not valid before a key set is provisioned.
        /// </summary>
        public KeyRollover GetNextKeyRollover()
        {
            lock (engine.Sync)
            {
                return new KeyRollover { IsValid = keySetEnd > 0, TimeUTC = keySetEnd };
            }
        }

        private bool IsKmsUser(string kmsUser)
        {
            var self = engine.User;
            return self != null && !string.IsNullOrEmpty(kmsUser) && (kmsUser == self.URI || kmsUser == self.ToString());
        }

        /// <summary>
        /// Whether the community is a known gateway (Internet) community; isMatch tells whether
        /// the KMS answered at all (not before the bootstrap).
        /// </summary>
        public bool IsGatewayCommunity(string community, out bool isMatch)
        {
            var details = engine.GetCommunityDetails(community);
            isMatch = details != null;
            return isMatch && details.Type == CommunityDetails.CommunityType.Internet;
        }
    }

    public sealed class GddWrapper
    {
        private readonly Engine engine;
        private readonly ContactStoreWrapper contacts;

        internal GddWrapper(Engine engine, ContactStoreWrapper contacts)
        {
            this.engine = engine;
            this.contacts = contacts;
        }

        /// <summary>
        /// Searches the users the engine knows (its contacts and the user) like the contact lookup.
        /// Entries are directory entries, not stored contacts, so their ID is 0.
        /// </summary>
        public GddLookupResult lookup(string searchText, int maxResultCount, int offset)
        {
            var known = contacts.GetContacts();
            var self = lookupSelf().Contact;
            if (self != null && !known.Any(c => c.User == self.User))
            {
                known.Add(self);
            }
            foreach (var entry in known)
            {
                entry.ID = 0;
            }

            var matches = ContactStoreWrapper.Search(known, searchText);
            return new GddLookupResult
            {
                ResultCount = matches.Count,
                Contacts = ContactStoreWrapper.Page(matches, maxResultCount, offset)
            };
        }

        /// <summary>
        /// The user's own directory entry: the stored self contact, else one made from the
        /// bootstrap user.
        /// </summary>
        public GddLookupSelfResult lookupSelf()
        {
            var self = engine.User;
            Contact entry = null;
            if (self != null)
            {
                entry = contacts.GetContact(self) ?? new Contact { User = self, State = ContactState.SelfIdentity };
                entry.ID = 0;
            }
            return new GddLookupSelfResult { Contact = entry };
        }
    }

    /// <summary>
    /// The engine's log, a text file under the private path.
    /// </summary>
    public sealed class LogWrapper
    {
        private readonly Engine engine;
        private readonly object fileLock = new object();
        private bool isRunning;

        internal LogWrapper(Engine engine)
        {
            this.engine = engine;
        }

        private string LogPath => Path.Combine(engine.PrivatePath, "Logs", "armour-core.log");

        public void Start()
        {
            lock (fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                isRunning = true;
                var client = engine.ClientInfo;
                Append($"{DateTime.Now:dd/MM/yyyy HH:mm:ss.fff} armour-core Log started: {client?.ClientType} {client?.ClientVersion} ({client?.ClientLevel}), OS {client?.OSPlatformVersion} ({client?.OSPlatformLevel}){(client?.IsDebug == true ? ", debug" : string.Empty)}\n");
            }
        }

        public void Stop()
        {
            lock (fileLock)
            {
                isRunning = false;
            }
        }

        /// <summary>
        /// Appends the text as it is, while the log runs.
        /// </summary>
        public void Write(string data)
        {
            lock (fileLock)
            {
                if (isRunning)
                {
                    Append(data);
                }
            }
        }

        /// <summary>
        /// Writes the additional data followed by the log to the path; false when it cannot be
        /// written.
        /// </summary>
        public bool Export(string path, string additionalData)
        {
            lock (fileLock)
            {
                try
                {
                    using (var output = new StreamWriter(path, false, new UTF8Encoding(false)))
                    {
                        if (!string.IsNullOrEmpty(additionalData))
                        {
                            output.WriteLine(additionalData);
                        }
                        if (System.IO.File.Exists(LogPath))
                        {
                            output.Write(System.IO.File.ReadAllText(LogPath, Encoding.UTF8));
                        }
                    }
                    return true;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                {
                    return false;
                }
            }
        }

        private void Append(string data)
        {
            try
            {
                System.IO.File.AppendAllText(LogPath, data, Encoding.UTF8);
            }
            catch (IOException)
            {
                // A line that cannot be written is dropped; logging must not stop the caller.
            }
        }
    }

    /// <summary>
    /// The command (CMD) service.
    /// </summary>
    public sealed class CmdWrapper
    {
        private readonly Engine engine;
        private bool isClientMode;

        internal CmdWrapper(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// Starts the service in client mode, which needs a completed bootstrap; false (and nothing
        /// started) without one. Starting it again while it runs succeeds.
        /// </summary>
        public bool StartClientMode(bool isFirstRun)
        {
            lock (engine.Sync)
            {
                if (engine.Bootstrap == null)
                {
                    return false;
                }
                isClientMode = true;
                return isClientMode;
            }
        }
    }
}
