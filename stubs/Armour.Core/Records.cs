// Stand-in for the core engine (Armour.Core.dll): the records its API takes and returns.
// The stores hand out copies, so a record changes in the engine only through the store's calls.

using System;
using System.Collections.Generic;

namespace Armour.Core
{
    /// <summary>
    /// A user of a community. Two users are equal when URI and community are equal.
    /// </summary>
    public sealed class UserData : IEquatable<UserData>
    {
        public string URI { get; }

        public string Community { get; }

        public UserData(string uri, string community)
        {
            URI = uri;
            Community = community;
        }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(URI) && !string.IsNullOrEmpty(Community);
        }

        public bool Equals(UserData other)
        {
            return other is not null
                && string.Equals(URI, other.URI, StringComparison.Ordinal)
                && string.Equals(Community, other.Community, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UserData);
        }

        public override int GetHashCode()
        {
            return ((URI?.GetHashCode() ?? 0) * 397) ^ (Community?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return URI + "@" + Community;
        }

        public static bool operator ==(UserData a, UserData b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(UserData a, UserData b)
        {
            return !(a == b);
        }
    }

    public class Contact
    {
        public long ID { get; internal set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public string PreferredName { get; set; }

        public UserData User { get; set; }

        public string PhotoID { get; set; }

        public string OrganizationName { get; set; }

        public string RoleName { get; set; }

        public string HonorificPrefix { get; set; }

        public string HonorificSuffix { get; set; }

        /// <summary>
        /// In seconds.
        /// </summary>
        public ulong DefaultMessageBurnTime { get; set; }

        public MessageBurnMode DefaultMessageBurnMode { get; set; }

        public bool IsFavourite { get; set; }

        public ContactPurpose Purpose { get; set; }

        public ContactState State { get; set; }

        public ContactType Type { get; set; }

        /// <summary>
        /// The preferred name, else name and surname.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(PreferredName))
                {
                    return PreferredName;
                }
                return string.Join(" ", new[] { Name, Surname }).Trim();
            }
        }

        /// <summary>
        /// Whether the contact is the user the engine is bootstrapped for.
        /// </summary>
        public bool IsSelf()
        {
            return Engine.IsSelf(User);
        }

        internal Contact Clone()
        {
            return (Contact)MemberwiseClone();
        }
    }

    /// <summary>
    /// Common part of 1:1 and room messages. Timestamps are Unix seconds (UTC).
    /// </summary>
    public abstract class MessageBase
    {
        /// <summary>
        /// The store's ID; -1 until the store accepts the message.
        /// </summary>
        public long ID { get; internal set; } = -1;

        public string UID { get; set; }

        /// <summary>
        /// 1:1 messages: the other party. Room messages: the sender.
        /// </summary>
        public UserData User { get; set; }

        public bool IsRead { get; set; }

        public string MimeType { get; set; }

        public long Timestamp { get; set; }

        public MessageState State { get; set; }

        public MediaState MediaState { get; set; }

        public string RelativeFile { get; set; }

        public MessageType MessageType { get; set; }

        public MessageBurnMode BurnMode { get; set; }

        public ulong BurnTime { get; set; }

        public abstract bool IsFromMe { get; }

        /// <summary>
        /// A received message not read yet, for which a read notification is due.
        /// </summary>
        public bool NeedsDisplayNotification => !IsFromMe && !IsRead && State != MessageState.Deleted;

        internal MessageBase CloneBase()
        {
            return (MessageBase)MemberwiseClone();
        }
    }

    public class Message : MessageBase
    {
        public string BodyBASE64 { get; set; }

        public override bool IsFromMe => State == MessageState.Sending || State == MessageState.Sent || State == MessageState.Failed;

        internal Message Clone()
        {
            return (Message)CloneBase();
        }
    }

    public class RoomMessage : MessageBase
    {
        public string RoomName { get; set; }

        public string Body { get; set; }

        /// <summary>
        /// Room events (joined, left, invited, ...) are carried as "text/info_*" MIME types.
        /// </summary>
        public bool IsEvent => MimeType != null && MimeType.StartsWith("text/info_", StringComparison.Ordinal);

        public override bool IsFromMe => Engine.IsSelf(User);

        internal RoomMessage Clone()
        {
            return (RoomMessage)CloneBase();
        }
    }

    public class Room
    {
        public string Name { get; set; }

        public string Subject { get; set; }

        public RoomStatus Status { get; set; }

        /// <summary>
        /// "uri@community" of the user who created the room.
        /// </summary>
        public string OwnerURI { get; set; }

        /// <summary>
        /// The burn mode remembered for messages sent to the room.
        /// </summary>
        public MessageBurnMode DefaultMessageBurnMode { get; set; }

        /// <summary>
        /// In seconds.
        /// </summary>
        public ulong DefaultMessageBurnTime { get; set; }

        internal Room Clone()
        {
            return (Room)MemberwiseClone();
        }
    }

    public class RoomParticipant
    {
        public enum ParticipantState
        {
            Unknown,
            None,
            Join,
            Member,
            Left,
            Removed,
            Declined
        }

        public enum ParticipantAffiliation
        {
            Unknown,
            Admin
        }

        public string RoomName { get; set; }

        public UserData User { get; set; }

        public ParticipantState State { get; set; }

        public ParticipantAffiliation Affiliation { get; set; }

        public bool IsInviteReceived { get; set; }

        public long Timestamp { get; set; }

        public bool IsSelf()
        {
            return Engine.IsSelf(User);
        }

        public bool IsRoomOwner()
        {
            return Affiliation == ParticipantAffiliation.Admin;
        }

        internal RoomParticipant Clone()
        {
            return (RoomParticipant)MemberwiseClone();
        }
    }

    /// <summary>
    /// Delivery state of a sent room message at one receiver. Times are Unix seconds (UTC), 0
    /// while the receipt is missing.
    /// </summary>
    public class RemoteState
    {
        internal string MessageUID { get; set; }

        public UserData Receiver { get; internal set; }

        public long ReceivedUTC { get; internal set; }

        public long DisplayedUTC { get; internal set; }

        public long ReceivedDate => ReceivedUTC;

        public long ReadDate => DisplayedUTC;

        internal RemoteState Clone()
        {
            return (RemoteState)MemberwiseClone();
        }
    }

    public class CallInfo
    {
        public long ID { get; internal set; }

        public UserData User { get; internal set; }

        public CallType Type { get; internal set; }

        /// <summary>
        /// Start of the call, Unix seconds (UTC).
        /// </summary>
        public long Timestamp { get; internal set; }

        public bool IsIncoming { get; internal set; }

        /// <summary>
        /// An incoming call that was not answered.
        /// </summary>
        public bool IsMissed { get; internal set; }

        /// <summary>
        /// Seconds the call was connected.
        /// </summary>
        public long Duration { get; internal set; }

        internal bool IsChecked { get; set; }

        internal CallInfo Clone()
        {
            return (CallInfo)MemberwiseClone();
        }
    }

    /// <summary>
    /// The key and nonce an attachment is encrypted with (AES-256-GCM).
    /// </summary>
    public class CryptoData
    {
        internal byte[] Key { get; set; }

        internal byte[] Nonce { get; set; }
    }

    /// <summary>
    /// Where an attachment is hosted and how it is encrypted.
    /// </summary>
    public class File
    {
        public string URI { get; internal set; }

        public CryptoData Crypto { get; internal set; }
    }

    public class FileReadyMessageIn
    {
        public UserData Sender { get; internal set; }

        /// <summary>
        /// The caption, Base64 encoded.
        /// </summary>
        public string Message { get; internal set; }

        public string MimeType { get; internal set; }

        public long Timestamp { get; internal set; }

        public string FileName { get; internal set; }

        public uint BurnTime { get; internal set; }

        public MessageBurnMode BurnMode { get; internal set; }

        public string URI { get; internal set; }

        public CryptoData CryptoDetails { get; internal set; }
    }

    public class FileReadyMessageOut
    {
        public UserData Recipient { get; set; }

        public string MessageUID { get; set; }

        public string UploadID { get; set; }

        public string GetURI { get; set; }

        /// <summary>
        /// The caption, Base64 encoded.
        /// </summary>
        public string Message { get; set; }

        public string MimeType { get; set; }

        public MessageBurnMode BurnMode { get; set; }

        public uint BurnTime { get; set; }
    }

    public class RoomFileReadyMessageIn
    {
        public UserData Sender { get; internal set; }

        public string RoomName { get; internal set; }

        public string MessageUID { get; internal set; }

        public string URI { get; internal set; }

        public CryptoData CryptoDetails { get; internal set; }

        public long Timestamp { get; internal set; }

        public string FileName { get; internal set; }
    }

    public class RoomFileReadyMessageOut
    {
        public string RoomName { get; set; }

        public string UploadID { get; set; }

        public string URI { get; set; }

        public string Message { get; set; }

        public string MimeType { get; set; }

        public MessageBurnMode BurnMode { get; set; }

        public uint BurnTime { get; set; }
    }

    /// <summary>
    /// The answer to a federated download request.
    /// </summary>
    public class DownloadRequestResult
    {
        public string Uid { get; internal set; }

        public string Room { get; internal set; }

        public DownloadResultCode ResultCode { get; internal set; }

        public string ErrorDescription { get; internal set; }
    }

    /// <summary>
    /// A requested file ready for download. ErrorCode -1 means no error.
    /// </summary>
    public class FileReadyDetails
    {
        public string Uid { get; internal set; }

        public string Uri { get; internal set; }

        public string Room { get; internal set; }

        public int ErrorCode { get; internal set; }

        public string ErrorText { get; internal set; }
    }

    public class XmppContact
    {
        public UserData User { get; internal set; }
    }

    public class CaptureDeviceInfo
    {
        public int DeviceID { get; internal set; }

        public string Name { get; internal set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ClientInfo
    {
        public string ClientVersion { get; set; }

        public string ClientLevel { get; set; }

        public string OSPlatformVersion { get; set; }

        public string OSPlatformLevel { get; set; }

        public string DeviceManufacturer { get; set; }

        public string DeviceModel { get; set; }

        public string ClientType { get; set; }

        public bool IsDebug { get; set; }
    }

    /// <summary>
    /// The settings the bootstrap (activation) gave.
    /// </summary>
    public class BootstrapSettings
    {
        public int Version { get; internal set; }

        public UserData User { get; internal set; }

        public string KmsServer { get; internal set; }

        public int KmsPort { get; internal set; }

        public string SipServer { get; internal set; }

        public int SipPort { get; internal set; }

        public string SipUser { get; internal set; }

        public string XmppServer { get; internal set; }

        public string XmppUser { get; internal set; }

        public int XmppPort { get; internal set; }

        public bool CanCall { get; internal set; }

        public bool CanSendMessages { get; internal set; }

        public bool CanVideoCall { get; internal set; }

        internal BootstrapSettings Clone()
        {
            return (BootstrapSettings)MemberwiseClone();
        }
    }

    public class LibraryDetails
    {
        public string Name { get; internal set; }

        public string Version { get; internal set; }
    }

    public class ArmourCoreLibDetails
    {
        public LibraryDetails Core { get; internal set; }

        public List<LibraryDetails> ThirdParty { get; internal set; }
    }

    /// <summary>
    /// The time the current key set ends. TimeUTC is Unix seconds; IsValid is false without a key set.
    /// </summary>
    public struct KeyRollover
    {
        public bool IsValid { get; internal set; }

        public long TimeUTC { get; internal set; }
    }

    public class CoreSettings
    {
    }
}
