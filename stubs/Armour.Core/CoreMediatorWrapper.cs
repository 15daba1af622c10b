// Stand-in for the core engine (Armour.Core.dll): the mediator, the app's entry into the engine.
// It owns the storage key: a key-check file under the private path, created by the first key,
// lets only that key open the storage later.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Armour.Core
{
    public sealed class CoreMediatorWrapper : IDisposable
    {
        private const string KeyCheckFile = "storage.chk";
        private const int MasterKeyIterations = 100_000;
        private static readonly byte[] KeyCheckText = Encoding.UTF8.GetBytes("Armour.Core storage key check");

        private readonly Engine engine;
        private bool disposed;

        public CoreMediatorWrapper(string privatePath, ClientInfo clientInfo, CoreHandlerWrapper handler)
        {
            engine = new Engine(privatePath, clientInfo, handler);
            Engine.Current = engine;

            CallLog = new CallLogWrapper(engine);
            Messages = new MessageStoreWrapper(engine);
            Rooms = new RoomStoreWrapper(engine);
            Contacts = new ContactStoreWrapper(engine);
            BSS = new BssWrapper(engine);
            KMS = new KmsWrapper(engine);
            SIP = new SipAgent(engine, CallLog);
            XMPP = new XmppAgent(engine, Messages, Rooms);
            Logging = new LogWrapper(engine);
            Cmd = new CmdWrapper(engine);
            Gdd = new GddWrapper(engine, Contacts);
            Settings = new CoreSettings();
        }

        public BssWrapper BSS { get; }

        public KmsWrapper KMS { get; }

        public SipAgent SIP { get; }

        public XmppAgent XMPP { get; }

        public CallLogWrapper CallLog { get; }

        public MessageStoreWrapper Messages { get; }

        public RoomStoreWrapper Rooms { get; }

        public ContactStoreWrapper Contacts { get; }

        public LogWrapper Logging { get; }

        public CmdWrapper Cmd { get; }

        public GddWrapper Gdd { get; }

        public CoreSettings Settings { get; }

        /// <summary>
        /// The app's installation ID, set once the bootstrap completed.
        /// </summary>
        public string InstallationID { get; set; }

        /// <summary>
        /// This library and the third-party libraries it runs on.
        /// </summary>
        public ArmourCoreLibDetails LibraryVersions
        {
            get
            {
                var bouncyCastle = typeof(Org.BouncyCastle.Crypto.Engines.AesEngine).Assembly.GetName();
                return new ArmourCoreLibDetails
                {
                    Core = new LibraryDetails { Name = "Armour.Core", Version = typeof(CoreMediatorWrapper).Assembly.GetName().Version.ToString() },
                    ThirdParty = new List<LibraryDetails>
                    {
                        new LibraryDetails { Name = bouncyCastle.Name, Version = bouncyCastle.Version.ToString() }
                    }
                };
            }
        }

        #region Storage

        private string KeyCheckPath => Path.Combine(engine.PrivatePath, KeyCheckFile);

        /// <summary>
        /// Whether a key was ever set for the storage.
        /// </summary>
        public bool IsStorageInitialised()
        {
            return System.IO.File.Exists(KeyCheckPath);
        }

        /// <summary>
        /// A new random salt (32 bytes, Base64).
        /// </summary>
        public string CreateSalt()
        {
            return Convert.ToBase64String(Engine.RandomBytes(32));
        }

        /// <summary>
        /// The storage key for a password and salt (PBKDF2-HMAC-SHA256).
        /// </summary>
        public byte[] GenerateMasterKey(string password, string salt)
        {
            return Engine.DeriveKey(Encoding.UTF8.GetBytes(password ?? string.Empty), Encoding.UTF8.GetBytes(salt ?? string.Empty), MasterKeyIterations);
        }

        /// <summary>
        /// Whether the key opens the storage. A storage without a key yet accepts any key.
        /// </summary>
        public bool TestStorageSecurity(byte[] masterKey)
        {
            if (masterKey == null)
            {
                return false;
            }
            return !IsStorageInitialised() || OpensKeyCheck(masterKey);
        }

        /// <summary>
        /// Opens the storage with the key. The first key creates the key check; later only that key
        /// opens it.
        /// </summary>
        public StorageInitialisationResult InitialiseStorage(byte[] masterKey)
        {
            if (masterKey == null)
            {
                return StorageInitialisationResult.Failed;
            }

            try
            {
                if (!IsStorageInitialised())
                {
                    System.IO.File.WriteAllBytes(KeyCheckPath, Engine.Encrypt(masterKey, KeyCheckText, null));
                }
                else if (!OpensKeyCheck(masterKey))
                {
                    return StorageInitialisationResult.Failed;
                }

                engine.StorageKey = masterKey;
                engine.LoadBootstrap();
                return StorageInitialisationResult.Success;
            }
            catch (IOException)
            {
                return StorageInitialisationResult.Failed;
            }
            catch (UnauthorizedAccessException)
            {
                return StorageInitialisationResult.Failed;
            }
        }

        /// <summary>
        /// Moves a storage keyed before salted keys to the key derived from the password and the
        /// given salt. This engine only ever keys its storage with salted keys, so it reports a
        /// storage that the salted key opens as already moved, and fails for any other.
        /// </summary>
        public StorageInitialisationResult UpdateToNewDerivedKeys(string password, string salt)
        {
            if (IsStorageInitialised() && OpensKeyCheck(GenerateMasterKey(password, salt)))
            {
                return StorageInitialisationResult.DatabaseUpdateSaltAlreadyPresent;
            }
            return StorageInitialisationResult.Failed;
        }

        private bool OpensKeyCheck(byte[] masterKey)
        {
            byte[] plain = Engine.Decrypt(masterKey, System.IO.File.ReadAllBytes(KeyCheckPath), null);
            return plain != null && plain.SequenceEqual(KeyCheckText);
        }

        #endregion

        /// <summary>
        /// Decrypts AES-256-GCM data (ciphertext followed by the 16-byte tag) with a key derived
        /// from the password (PBKDF2-HMAC-SHA256 with the salt and iterations). Ciphertext, salt
        /// and IV are Base64; additionalData, when given, is authenticated as UTF-8. Returns the
        /// UTF-8 text, or null when the password is wrong or the data is malformed.
        /// </summary>
        public string DecryptAESGCMfromBASE64(string ciphertext, string password, string additionalData, string salt, string iv, int iterations)
        {
            byte[] data = Engine.FromBase64(ciphertext);
            byte[] nonce = Engine.FromBase64(iv);
            byte[] saltBytes = string.IsNullOrEmpty(salt) ? new byte[0] : Engine.FromBase64(salt);
            if (data == null || nonce == null || nonce.Length == 0 || saltBytes == null || password == null || iterations <= 0)
            {
                return null;
            }

            byte[] key = Engine.DeriveKey(Encoding.UTF8.GetBytes(password), saltBytes, iterations);
            byte[] plain = Engine.Open(key, nonce, data, additionalData == null ? null : Encoding.UTF8.GetBytes(additionalData));
            return plain == null ? null : Encoding.UTF8.GetString(plain);
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                XMPP.Dispose();
                SIP.Disconnect();
                Logging.Stop();
                if (Engine.Current == engine)
                {
                    Engine.Current = null;
                }
            }
        }
    }
}
