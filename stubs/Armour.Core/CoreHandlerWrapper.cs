// Stand-in for the core engine (Armour.Core.dll): the handler through which the engine raises
// its events. The engine raises them from its own threads, never from the caller's.

using System;
using System.Collections.Generic;

namespace Armour.Core
{
    public sealed class CoreHandlerWrapper : IDisposable
    {
        // Connections
        public event Action<AgentConnectionState> OnXMPPConnectionState;
        public event Action<AgentConnectionState> OnSIPConnectionState;

        // Calls: (call ID, caller, is video); (call ID, ...) connected; (call ID, call log ID, is missed)
        public event Action<int, UserData, bool> OnIncomingCall;
        public event Action<int, bool, bool, VideoRotationAngle, DeviceCameraType> OnCallActive;
        public event Action<int, long, bool> OnCallEnded;

        // Messages: a received 1:1 message, not stored yet; (room, UID) of a stored room message;
        // (room, inviter) of a stored invitation; (recipient, UID, is timestamp failure)
        public event Action<Message> OnIncomingMessage;
        public event Action<string, string> OnRoomMessage;
        public event Action<string, UserData> OnRoomInvitation;
        public event Action<UserData, string, bool> OnMessageError;

        // Files
        public event Action<string, FileReadyMessageIn> OnIncomingFile;
        public event Action<RoomFileReadyMessageIn> OnRoomIncomingFile;
        public event Action<string, int, int> OnFileDownloadProgress;
        public event Action<string, bool> OnFileDownloadFinished;
        public event Action<DownloadRequestResult> OnFileDownloadRequest;
        public event Action<FileReadyDetails> OnFileDownloadReady;
        public event Action<string, FileTransferError, string> OnFileUploadError;
        public event Action<string, string, string, CryptoData> OnFileUploadEncrypted;
        public event Action<string, int, int> OnFileUploadProgress;
        public event Action<string, bool, string, string, string> OnFileUploadFinished;
        public event Action<string, string> OnRoomFileSent;

        // Rooms
        public event Action<string> OnRoomCreated;
        public event Action<UserData, string, RoomMessageState, string> OnRoomMessageState;

        // Contacts and presence
        public event Action<UserData> OnContactRequest;
        public event Action<UserData> OnContactAdded;
        public event Action<UserData> OnContactSubscribed;
        public event Action<UserData> OnContactRemoved;
        public event Action<UserData, bool> OnContactPresence;
        public event Action<List<XmppContact>> OnContactList;
        public event Action<UserData, int> OnContactLastSeen;

        /// <summary>
        /// The PEM public key of the log collector. This engine writes its log in plain text, so
        /// the key is only kept.
        /// </summary>
        internal string LoggerPublicKey { get; private set; }

        public void Init(string loggerPublicKey)
        {
            LoggerPublicKey = loggerPublicKey;
        }

        internal void RaiseXMPPConnectionState(AgentConnectionState state) => OnXMPPConnectionState?.Invoke(state);

        internal void RaiseSIPConnectionState(AgentConnectionState state) => OnSIPConnectionState?.Invoke(state);

        internal void RaiseIncomingCall(int callID, UserData caller, bool isVideo) => OnIncomingCall?.Invoke(callID, caller, isVideo);

        internal void RaiseCallEnded(int callID, long callLogID, bool isMissed) => OnCallEnded?.Invoke(callID, callLogID, isMissed);

        internal void RaiseIncomingMessage(Message message) => OnIncomingMessage?.Invoke(message);

        internal void RaiseRoomMessage(string roomName, string uid) => OnRoomMessage?.Invoke(roomName, uid);

        internal void RaiseRoomInvitation(string roomName, UserData inviter) => OnRoomInvitation?.Invoke(roomName, inviter);

        internal void RaiseMessageError(UserData recipient, string uid, bool isTimestampFailed) => OnMessageError?.Invoke(recipient, uid, isTimestampFailed);

        internal void RaiseCallActive(int callID, bool hasLocalVideo, bool hasRemoteVideo) => OnCallActive?.Invoke(callID, hasLocalVideo, hasRemoteVideo, VideoRotationAngle.Rotation0, DeviceCameraType.None);

        internal void RaiseIncomingFile(string id, FileReadyMessageIn message) => OnIncomingFile?.Invoke(id, message);

        internal void RaiseRoomIncomingFile(RoomFileReadyMessageIn message) => OnRoomIncomingFile?.Invoke(message);

        internal void RaiseFileDownloadProgress(string id, int current, int total) => OnFileDownloadProgress?.Invoke(id, current, total);

        internal void RaiseFileDownloadFinished(string id, bool success) => OnFileDownloadFinished?.Invoke(id, success);

        internal void RaiseFileDownloadRequest(DownloadRequestResult result) => OnFileDownloadRequest?.Invoke(result);

        internal void RaiseFileDownloadReady(FileReadyDetails details) => OnFileDownloadReady?.Invoke(details);

        internal void RaiseFileUploadError(string id, FileTransferError error, string text) => OnFileUploadError?.Invoke(id, error, text);

        internal void RaiseFileUploadEncrypted(string id, string encryptedFile, string getUri, CryptoData crypto) => OnFileUploadEncrypted?.Invoke(id, encryptedFile, getUri, crypto);

        internal void RaiseFileUploadProgress(string id, int current, int total) => OnFileUploadProgress?.Invoke(id, current, total);

        internal void RaiseFileUploadFinished(string id, bool success, string getUri, string outputFile, string mimeType) => OnFileUploadFinished?.Invoke(id, success, getUri, outputFile, mimeType);

        internal void RaiseRoomFileSent(string roomName, string messageUID) => OnRoomFileSent?.Invoke(roomName, messageUID);

        internal void RaiseRoomCreated(string roomName) => OnRoomCreated?.Invoke(roomName);

        internal void RaiseRoomMessageState(UserData user, string messageUID, RoomMessageState state, string delayedTimestamp) => OnRoomMessageState?.Invoke(user, messageUID, state, delayedTimestamp);

        internal void RaiseContactRequest(UserData user) => OnContactRequest?.Invoke(user);

        internal void RaiseContactAdded(UserData user) => OnContactAdded?.Invoke(user);

        internal void RaiseContactSubscribed(UserData user) => OnContactSubscribed?.Invoke(user);

        internal void RaiseContactRemoved(UserData user) => OnContactRemoved?.Invoke(user);

        internal void RaiseContactPresence(UserData user, bool online) => OnContactPresence?.Invoke(user, online);

        internal void RaiseContactList(List<XmppContact> list) => OnContactList?.Invoke(list);

        internal void RaiseContactLastSeen(UserData user, int seconds) => OnContactLastSeen?.Invoke(user, seconds);

        public void Dispose()
        {
            OnXMPPConnectionState = null;
            OnSIPConnectionState = null;
            OnIncomingCall = null;
            OnCallEnded = null;
            OnIncomingMessage = null;
            OnRoomMessage = null;
            OnRoomInvitation = null;
            OnMessageError = null;
            OnCallActive = null;
            OnIncomingFile = null;
            OnRoomIncomingFile = null;
            OnFileDownloadProgress = null;
            OnFileDownloadFinished = null;
            OnFileDownloadRequest = null;
            OnFileDownloadReady = null;
            OnFileUploadError = null;
            OnFileUploadEncrypted = null;
            OnFileUploadProgress = null;
            OnFileUploadFinished = null;
            OnRoomFileSent = null;
            OnRoomCreated = null;
            OnRoomMessageState = null;
            OnContactRequest = null;
            OnContactAdded = null;
            OnContactSubscribed = null;
            OnContactRemoved = null;
            OnContactPresence = null;
            OnContactList = null;
            OnContactLastSeen = null;
        }
    }
}
