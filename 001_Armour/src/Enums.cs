/*
 * Declares enums and delegate types used across the app for branding, launch actions, call state,
 * connection status, sorting, file handling, read receipts and room events. Apart from RoomEvent,
 * the enums number their members from zero in declaration order, so reordering members changes
 * their numeric values and the default value each variable starts with.
 */
namespace Armour
{
    /// <summary>
    /// Specified the app branding (name, icons, etc.)
    /// </summary>
    public enum AppBranding
    {
        /// <summary>
        /// Default Armour branding
        /// </summary>
        Armour,
        /// <summary>
        /// Armour Spark Development version branding
        /// </summary>
        Development,
        /// <summary>
        /// Alreria Branding
        /// </summary>
        Alreria
    }

    public enum AppLaunchAction
    {
        None,
        Dialer,
        Chat,
        Search,
        DeepLink
    }

    public enum AppShortcutRestorationResult
    {
        Success,
        Failure,
        AlreadyExists
    }

    public enum ArmourFolder
    {
        Core,
        Files,
        Temporary
    }

    public enum CallInfoToIconConversionStyle
    {
        CallType,
        Direction,
        Missed
    }

    /// <summary>
    /// None is the zero value and so the default CallState.
    /// </summary>
    public enum CallState
    {
        None,
        Calling,
        Ringing,
        InProgress,
        OnHold,
        Terminated
    }

    public enum CallStateToBooleanConversionStyle
    {
        InProgress,
        None,
        AnyActive
    }

    public delegate void ConnectionStateChangedDelegate(bool connected);

    /// <summary>
    /// Connected is the zero value, so an unassigned ConnectionStatus reads as Connected rather
    /// than Disconnected.
    /// </summary>
    public enum ConnectionStatus
    {
        Connected,
        Partial,
        Disconnected
    }

    public delegate void ConnectionStatusChangedDelegate(ConnectionStatus newStatus);

    public enum ContactSortType
    {
        FirstLast,
        LastFirst,
        CommunityNumber,
        NumberOnly
    }

    /// <summary>
    /// The zero value is Files, not None, so an unassigned DragDropDataType reads as Files.
    /// </summary>
    public enum DragDropDataType
    {
        Files,
        Text,
        None
    }

    public enum ExportDestination
    {
        File,
        EmailAttachment,
        SecureMessage
    }

    public enum FileFormatType
    {
        Picture,
        Audio,
        Document,
        Contacts,
        SharedContacts
    }

    public enum HorizontalDirection
    {
        Left,
        Right
    }
    public enum ImageHandlingStrategy
    {
        AsIs,
        Downscale,
        Compress
    }

    /// <summary>
    /// Handlers get both the KMS result code and a separate integer error code.
    /// </summary>
    public delegate void KMSConnectionErrorDelegate(Data.KmsResultCode resultCode, int errorCode);

    /// <summary>
    /// Received is the zero value and so the default.
    /// </summary>
    public enum ParticipantReadState
    {
        /// <summary>
        /// Message has been received by the recipient.
        /// </summary>
        Received,

        /// <summary>
        /// Message has been read by every recipient
        /// </summary>
        Read,

        /// <summary>
        /// Message has been read by atleast one recipient
        /// </summary>
        ReadOne
    }

    /// <summary>
    /// Values are set explicitly, so reordering members leaves each number unchanged; they run from
    /// None at 0 to FailedTooManyUsers at 12.
    /// </summary>
    public enum RoomEvent
    {
        None = 0,
        Left = 1,
        Removed = 2,
        RoomDestroyed = 3,
        Joined = 4,
        Created = 5,
        SubjectChanged = 6,
        DeclinedInvite = 7,
        Invited = 8,
        OwnershipGranted = 9,
        OwnershipRevoked = 10,
        FailedRoomClosed = 11,
        FailedTooManyUsers = 12
    }

    public enum SearchResultValidationType
    {
        IsGateway,
        IsGroup,
        IsNotGateway,
        IsNotGroup,
        IsWhitelisted,
        IsNotWhitelisted
    }
}
