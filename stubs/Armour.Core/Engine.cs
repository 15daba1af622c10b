// Stand-in for the core engine (Armour.Core.dll): the state its wrappers share, and its crypto.
// There is no network: the stores live in memory, and only the storage key check, the
// bootstrap data (encrypted with the storage key) and the KMS's communities (plain text) are kept
// in files under the private path.

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Armour.Data;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Armour.Core
{
    internal sealed class Engine
    {
        private const string BootstrapFile = "bootstrap.dat";

        private const string CommunitiesFile = "communities.txt";

        // The engine of the running mediator, for the records that ask whether a user is the user
        // the engine runs for.
        internal static Engine Current;

        // Guards every store and the state below.
        internal readonly object Sync = new object();

        internal readonly string PrivatePath;

        internal readonly CoreHandlerWrapper Handler;

        // Set once the storage is open.
        internal byte[] StorageKey;

        // Set once the bootstrap completed.
        internal BootstrapSettings Bootstrap;

        private long lastID;

        internal readonly ClientInfo ClientInfo;

        internal Engine(string privatePath, ClientInfo clientInfo, CoreHandlerWrapper handler)
        {
            PrivatePath = privatePath;
            ClientInfo = clientInfo;
            Handler = handler;
            Directory.CreateDirectory(privatePath);
        }

        internal UserData User
        {
            get
            {
                lock (Sync)
                {
                    return Bootstrap?.User;
                }
            }
        }

        internal static bool IsSelf(UserData user)
        {
            var self = Current?.User;
            return self != null && user != null && self == user;
        }

        // Once bootstrapped, the KMS answers for any community from the communities file, read on
        // each call: a line "<community> <type> <role>" each (case-insensitive). A community it
        // does not list, the empty one included, is an ordinary one, where the user is no admin.
        internal CommunityDetails GetCommunityDetails(string community)
        {
            if (User == null)
            {
                return null;
            }
            string path = Path.Combine(PrivatePath, CommunitiesFile);
            if (!string.IsNullOrEmpty(community) && System.IO.File.Exists(path))
            {
                foreach (string line in System.IO.File.ReadAllLines(path))
                {
                    string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length == 3 && string.Equals(fields[0], community, StringComparison.OrdinalIgnoreCase)
                        && Enum.TryParse(fields[1], true, out CommunityDetails.CommunityType type)
                        && Enum.TryParse(fields[2], true, out CommunityDetails.CommunityRole role))
                    {
                        return new CommunityDetails { Type = type, Role = role };
                    }
                }
            }
            return new CommunityDetails { Type = CommunityDetails.CommunityType.Standard, Role = CommunityDetails.CommunityRole.User };
        }

        // IDs are unique across messages, room messages, contacts and calls.
        internal long NextID()
        {
            return Interlocked.Increment(ref lastID);
        }

        // A server answers after the call returned: the caller may still record what the call
        // returned, or finish its own part of the operation, in this time.
        internal const int AnswerDelay = 200;

        // Runs a server's answer on the engine's own thread, after the answer delay.
        internal static void Answer(Action action)
        {
            Task.Run(async () =>
            {
                await Task.Delay(AnswerDelay);
                action();
            });
        }

        internal static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        #region Bootstrap data

        internal void LoadBootstrap()
        {
            string path = Path.Combine(PrivatePath, BootstrapFile);
            if (!System.IO.File.Exists(path))
            {
                return;
            }

            byte[] plain = Decrypt(StorageKey, System.IO.File.ReadAllBytes(path), null);
            if (plain == null)
            {
                return;
            }

            using (var reader = new BinaryReader(new MemoryStream(plain), Encoding.UTF8))
            {
                var settings = new BootstrapSettings
                {
                    Version = reader.ReadInt32(),
                    User = new UserData(reader.ReadString(), reader.ReadString()),
                    KmsServer = reader.ReadString(),
                    KmsPort = reader.ReadInt32(),
                    SipServer = reader.ReadString(),
                    SipPort = reader.ReadInt32(),
                    SipUser = reader.ReadString(),
                    XmppServer = reader.ReadString(),
                    XmppUser = reader.ReadString(),
                    XmppPort = reader.ReadInt32(),
                    CanCall = reader.ReadBoolean(),
                    CanSendMessages = reader.ReadBoolean(),
                    CanVideoCall = reader.ReadBoolean()
                };
                lock (Sync)
                {
                    Bootstrap = settings;
                }
            }
        }

        internal void SaveBootstrap(BootstrapSettings settings)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(settings.Version);
                writer.Write(settings.User.URI);
                writer.Write(settings.User.Community);
                writer.Write(settings.KmsServer);
                writer.Write(settings.KmsPort);
                writer.Write(settings.SipServer);
                writer.Write(settings.SipPort);
                writer.Write(settings.SipUser);
                writer.Write(settings.XmppServer);
                writer.Write(settings.XmppUser);
                writer.Write(settings.XmppPort);
                writer.Write(settings.CanCall);
                writer.Write(settings.CanSendMessages);
                writer.Write(settings.CanVideoCall);
            }
            System.IO.File.WriteAllBytes(Path.Combine(PrivatePath, BootstrapFile), Encrypt(StorageKey, stream.ToArray(), null));
        }

        #endregion

        #region Crypto

        internal static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }

        // PBKDF2 with HMAC-SHA256, giving a 256-bit key.
        internal static byte[] DeriveKey(byte[] password, byte[] salt, int iterations)
        {
            var generator = new Pkcs5S2ParametersGenerator(new Sha256Digest());
            generator.Init(password, salt ?? new byte[0], iterations);
            return ((KeyParameter)generator.GenerateDerivedMacParameters(256)).GetKey();
        }

        // AES-256-GCM: the output is a 12-byte nonce followed by the ciphertext and the 16-byte tag.
        internal static byte[] Encrypt(byte[] key, byte[] plain, byte[] associatedData)
        {
            byte[] nonce = RandomBytes(12);
            byte[] sealedData = Seal(key, nonce, plain, associatedData);
            var output = new byte[nonce.Length + sealedData.Length];
            Buffer.BlockCopy(nonce, 0, output, 0, nonce.Length);
            Buffer.BlockCopy(sealedData, 0, output, nonce.Length, sealedData.Length);
            return output;
        }

        // Opens the output of Encrypt; null when the key is wrong or the data was changed.
        internal static byte[] Decrypt(byte[] key, byte[] data, byte[] associatedData)
        {
            if (key == null || data == null || data.Length < 12 + 16)
            {
                return null;
            }
            var nonce = new byte[12];
            Buffer.BlockCopy(data, 0, nonce, 0, nonce.Length);
            var sealedData = new byte[data.Length - nonce.Length];
            Buffer.BlockCopy(data, nonce.Length, sealedData, 0, sealedData.Length);
            return Open(key, nonce, sealedData, associatedData);
        }

        // AES-GCM encryption; the ciphertext is followed by the 16-byte tag.
        internal static byte[] Seal(byte[] key, byte[] nonce, byte[] plain, byte[] associatedData)
        {
            var cipher = new GcmBlockCipher(new AesEngine());
            cipher.Init(true, new AeadParameters(new KeyParameter(key), 128, nonce, associatedData));
            var output = new byte[cipher.GetOutputSize(plain.Length)];
            int length = cipher.ProcessBytes(plain, 0, plain.Length, output, 0);
            cipher.DoFinal(output, length);
            return output;
        }

        // AES-GCM decryption of ciphertext followed by the tag; null when authentication fails.
        internal static byte[] Open(byte[] key, byte[] nonce, byte[] sealedData, byte[] associatedData)
        {
            try
            {
                var cipher = new GcmBlockCipher(new AesEngine());
                cipher.Init(false, new AeadParameters(new KeyParameter(key), 128, nonce, associatedData));
                var output = new byte[cipher.GetOutputSize(sealedData.Length)];
                int length = cipher.ProcessBytes(sealedData, 0, sealedData.Length, output, 0);
                length += cipher.DoFinal(output, length);
                if (length != output.Length)
                {
                    Array.Resize(ref output, length);
                }
                return output;
            }
            catch (Exception ex) when (ex is InvalidCipherTextException || ex is ArgumentException)
            {
                return null;
            }
        }

        // Accepts standard and URL-safe Base64, with or without padding, and a '+' that a query
        // string decoder turned into a space.
        internal static byte[] FromBase64(string text)
        {
            if (text == null)
            {
                return null;
            }
            string normalised = text.Trim().Replace(' ', '+').Replace('-', '+').Replace('_', '/');
            switch (normalised.Length % 4)
            {
                case 2: normalised += "=="; break;
                case 3: normalised += "="; break;
            }
            try
            {
                return Convert.FromBase64String(normalised);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        #endregion
    }
}
