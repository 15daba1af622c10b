// Stand-in for the core engine (Armour.Core.dll): the enums and result codes of its API.
// Where callers written against several versions of the engine use different names for one
// meaning, the other names are declared as aliases of one member.

namespace Armour.Core
{
    public enum StorageInitialisationResult
    {
        Success,
        DatabaseUpdateSaltAlreadyPresent,
        // The key does not open the storage, or the storage cannot be written.
        Failed
    }

    public enum AgentConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Failed,
        // The server refused the credentials.
        Unauthorised
    }

    public enum BssResultCode
    {
        Success,
        InvalidClient,
        InvalidCredentials,
        InvalidPin,
        InvalidResponse,
        InvalidUser,
        LoadFailure,
        ServerError,
        ServiceError
    }

    public enum ContactType
    {
        Normal,
        System,
        AAC,
        Gateway
    }

    public enum ContactPurpose
    {
        Colleague,
        NotColleague,
        Gateway,
        // Kept without a presence subscription.
        Sticky
    }

    public enum ContactState
    {
        // No Armour identity relation established yet, hence no presence subscription.
        NotArmour,
        None = NotArmour,
        KeyTransferPending,
        ExchangeKey,
        KeyFingerprintSend,
        KeySynchronised,
        KeyUpdateNeeded,
        KeyRevoked,
        SelfIdentity,
        // The contact has added this user (presence).
        Added,
        // The presence subscription to the contact is approved.
        Subscribed
    }

    public enum ContactsImportPreference
    {
        UpdateMissingFields,
        SkipDuplicate,
        ReplaceDuplicate
    }

    public enum MessageBurnMode
    {
        // The message never burns.
        None = 0,
        NoBurn = None,
        Off = None,

        // The burn time runs from when the recipient reads the message.
        OnRead = 1,
        BurnAfterReading = OnRead,
        BurnOnRead = OnRead,
        OnReadTime = OnRead,
        APPROVED = OnRead,

        // No contact default is set: the caller applies its own settings.
        Default = 2,

        // The burn time runs from when the message is sent.
        OnSend = 3,
        BurnBeforeLeaving = OnSend,
        Timed = OnSend,
        OnSenderTime = OnSend
    }

    public enum MessageState
    {
        // A message received from the other party.
        Inbox,
        Received = Inbox,
        Sending,
        Sent,
        Failed,
        Deleted
    }

    public enum MessageType
    {
        Unset,
        // A message with a burn time.
        Ephemeral,
        Outgoing = Ephemeral
    }

    public enum MediaState
    {
        // The message carries no attachment.
        None,
        Pending,
        Waiting,
        Done,
        Failed,
        DownloadFailed
    }

    public enum MediaType
    {
        Unknown,
        Image
    }

    public enum RoomStatus
    {
        // Not (yet) confirmed by the server.
        Unknown,
        // Joined and confirmed by the server.
        Active,
        Draft,
        // An invitation waiting for an answer.
        Invited,
        No_Response = Invited,
        Inactive,
        Unavailable,
        Unsubscribed,
        // Left by this user.
        ManuallyRemoved,
        Deleted_Unknown,
        Deleted_Closed,
        Deleted_Members_To_Be_Deleted,
        Deleted_Members_Deleted
    }

    public enum RoomMessageState
    {
        Received,
        Displayed
    }

    public enum CallType
    {
        Audio,
        Video
    }

    public enum VideoRotationAngle
    {
        Rotation0
    }

    public enum DeviceCameraType
    {
        // No camera is in use.
        None
    }

    public enum DownloadResultCode
    {
        // The request is valid; the download-ready event follows.
        None,
        Bad_Request,
        Forbidden,
        Retry,
        IncompatibleAPI_UseCompatible
    }

    public enum FileTransferError
    {
        Cancelled,
        // The file cannot be read or written.
        FileError
    }
}
