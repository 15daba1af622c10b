// Stand-in for the core engine (Armour.Core.dll): the XMPP (messaging, rooms, files, presence) and
// SIP (calls) agents. There is no network. What a server would answer is answered here, on the
// engine's own threads: the stores are updated and the handler's events raised. Uploaded files are
// encrypted (AES-256-GCM) and hosted in a folder under the private path, from which downloads
// copy them. The only account this server knows is the user's own, so what is sent to the user
// comes back to the user, and requests to others stay unanswered (calls to them end as
// unavailable).

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Armour.Core
{
    /// <summary>
    /// The connection of an agent to its server, raising the agent's connection state events.
    /// </summary>
    internal sealed class AgentConnection
    {
        private readonly Engine engine;
        private readonly Action<AgentConnectionState> raise;
        private readonly Action onConnected;
        private bool isConnected;
        private bool isConnecting;

        internal AgentConnection(Engine engine, Action<AgentConnectionState> raise, Action onConnected)
        {
            this.engine = engine;
            this.raise = raise;
            this.onConnected = onConnected;
        }

        internal bool IsConnected
        {
            get
            {
                lock (engine.Sync)
                {
                    return isConnected;
                }
            }
        }

        internal bool IsConnecting
        {
            get
            {
                lock (engine.Sync)
                {
                    return isConnecting;
                }
            }
        }

        // Connecting needs the bootstrap's server; without it the connection fails.
        internal void Connect(Func<BootstrapSettings, bool> hasServer)
        {
            lock (engine.Sync)
            {
                if (isConnected || isConnecting)
                {
                    return;
                }
                if (engine.Bootstrap == null || !hasServer(engine.Bootstrap))
                {
                    Task.Run(() => raise(AgentConnectionState.Failed));
                    return;
                }
                isConnecting = true;
            }

            Task.Run(async () =>
            {
                raise(AgentConnectionState.Connecting);
                await Task.Delay(Engine.AnswerDelay);
                lock (engine.Sync)
                {
                    if (!isConnecting)
                    {
                        return;
                    }
                    isConnecting = false;
                    isConnected = true;
                }
                raise(AgentConnectionState.Connected);
                onConnected?.Invoke();
            });
        }

        // Returns false when there was no connection to end.
        internal bool Disconnect()
        {
            lock (engine.Sync)
            {
                if (!isConnected && !isConnecting)
                {
                    return false;
                }
                isConnected = false;
                isConnecting = false;
            }
            Task.Run(() => raise(AgentConnectionState.Disconnected));
            return true;
        }
    }

    public sealed class XmppAgent : IDisposable
    {
        // A recipient refuses a message whose timestamp is further than this off its clock.
        private const long TimestampTolerance = 300;
        private const int TransferChunk = 64 * 1024;

        private readonly Engine engine;
        private readonly MessageStoreWrapper messages;
        private readonly RoomStoreWrapper rooms;
        private readonly AgentConnection connection;
        private readonly string hostedFolder;

        // Roster: contact and whether the contact approved the subscription.
        private readonly Dictionary<UserData, bool> roster = new Dictionary<UserData, bool>();
        private readonly HashSet<UserData> pendingRequests = new HashSet<UserData>();

        // Running transfers by ID, and what the engine keeps of each upload.
        private readonly Dictionary<string, CancellationTokenSource> transfers = new Dictionary<string, CancellationTokenSource>();
        private readonly Dictionary<string, UploadRecord> uploads = new Dictionary<string, UploadRecord>();

        private class UploadRecord
        {
            public CryptoData Crypto;
            public string FileName;
        }

        internal XmppAgent(Engine engine, MessageStoreWrapper messages, RoomStoreWrapper rooms)
        {
            this.engine = engine;
            this.messages = messages;
            this.rooms = rooms;
            connection = new AgentConnection(engine, engine.Handler.RaiseXMPPConnectionState, OnConnected);
            hostedFolder = Path.Combine(engine.PrivatePath, "Hosted");
        }

        #region Connection

        public bool IsConnected => connection.IsConnected;

        public bool IsConnecting => connection.IsConnecting;

        /// <summary>
        /// Connects to the bootstrap's XMPP server: raises OnXMPPConnectionState Connecting, then
        /// Connected followed by the roster (OnContactList), or Failed without a bootstrap.
        /// </summary>
        public void Connect()
        {
            connection.Connect(settings => !string.IsNullOrEmpty(settings.XmppServer));
        }

        public void Disconnect()
        {
            connection.Disconnect();
        }

        // The server sends the roster, the presence of the approved own account, and a
        // subscription request to the own account made while offline.
        private void OnConnected()
        {
            var self = engine.User;
            List<XmppContact> list;
            bool selfApproved = false;
            bool selfRequested = false;
            lock (engine.Sync)
            {
                list = roster.Keys.Select(u => new XmppContact { User = u }).ToList();
                if (self != null && roster.TryGetValue(self, out bool approved))
                {
                    selfApproved = approved;
                    selfRequested = !approved && pendingRequests.Add(self);
                }
            }
            engine.Handler.RaiseContactList(list);
            if (selfApproved)
            {
                engine.Handler.RaiseContactPresence(self, true);
            }
            if (selfRequested)
            {
                engine.Handler.RaiseContactRequest(self);
            }
        }

        #endregion

        #region Messages

        /// <summary>
        /// Sends a 1:1 message; false when not connected or the recipient is not valid. A message
        /// to the user's own account comes back as OnIncomingMessage (with its own UID), or as
        /// OnMessageError when its timestamp is off the clock.
        /// </summary>
        public bool SendMessage(Message message)
        {
            if (!IsConnected || message?.User == null || !message.User.IsValid())
            {
                return false;
            }

            if (Engine.IsSelf(message.User))
            {
                var sent = message.Clone();
                Engine.Answer(() =>
                {
                    if (Math.Abs(sent.Timestamp - Engine.Now()) > TimestampTolerance)
                    {
                        engine.Handler.RaiseMessageError(sent.User, sent.UID, true);
                        return;
                    }
                    engine.Handler.RaiseIncomingMessage(new Message
                    {
                        UID = Guid.NewGuid().ToString(),
                        User = engine.User,
                        IsRead = false,
                        MimeType = sent.MimeType,
                        Timestamp = sent.Timestamp,
                        State = MessageState.Inbox,
                        MediaState = sent.MediaState,
                        BodyBASE64 = sent.BodyBASE64,
                        RelativeFile = sent.RelativeFile,
                        MessageType = sent.MessageType,
                        BurnMode = sent.BurnMode,
                        BurnTime = sent.BurnTime
                    });
                });
            }
            return true;
        }

        /// <summary>
        /// Sends a stored room message to an active room; false when not connected or the room is
        /// not active. The room passes it back to its occupants (OnRoomMessage).
        /// </summary>
        public bool SendRoomMessage(RoomMessage message)
        {
            if (!IsConnected || message == null || rooms.GetRoom(message.RoomName)?.Status != RoomStatus.Active)
            {
                return false;
            }

            Engine.Answer(() => engine.Handler.RaiseRoomMessage(message.RoomName, message.UID));
            return true;
        }

        /// <summary>
        /// Tells the sender that a 1:1 message was read; the message is marked read.
        /// </summary>
        public void SendReadNotification(UserData sender, string uid)
        {
            if (!IsConnected)
            {
                return;
            }

            lock (engine.Sync)
            {
                var message = messages.FindMessageRecord(uid);
                if (message != null && message.User == sender)
                {
                    message.IsRead = true;
                }
            }
        }

        /// <summary>
        /// Tells a room that a message was read here; the message is marked read, and the room
        /// passes the marker back (OnRoomMessageState Displayed).
        /// </summary>
        public void SendRoomReadNotification(string roomName, string uid)
        {
            SendRoomMarker(roomName, uid, RoomMessageState.Displayed);
        }

        /// <summary>
        /// Tells a room that a message arrived here; the room passes the marker back
        /// (OnRoomMessageState Received).
        /// </summary>
        public void SendRoomReceivedNotification(string roomName, string uid)
        {
            SendRoomMarker(roomName, uid, RoomMessageState.Received);
        }

        private void SendRoomMarker(string roomName, string uid, RoomMessageState state)
        {
            var self = engine.User;
            if (!IsConnected || self == null)
            {
                return;
            }

            lock (engine.Sync)
            {
                var message = rooms.FindMessageRecord(uid);
                if (message == null || message.RoomName != roomName)
                {
                    return;
                }
                if (state == RoomMessageState.Displayed)
                {
                    message.IsRead = true;
                }
            }
            string timestamp = Engine.Now().ToString();
            Engine.Answer(() => engine.Handler.RaiseRoomMessageState(self, uid, state, timestamp));
        }

        #endregion

        #region Files

        /// <summary>
        /// Whether the community is the user's own.
        /// </summary>
        public bool IsLocalCommunity(string community)
        {
            var self = engine.User;
            return self != null && community == self.Community;
        }

        /// <summary>
        /// This server answers download requests (RequestFileDownload) itself.
        /// </summary>
        public bool IsFederatedDownloadSupported()
        {
            return true;
        }

        /// <summary>
        /// Downloads a hosted file to the path; raises the download progress and finish events.
        /// </summary>
        public void StartFileDownload(string uid, string destinationPath, string uri)
        {
            var cancellation = BeginTransfer(uid);
            Task.Run(() =>
            {
                bool success = false;
                string source = ResolveHosted(uri);
                if (IsConnected && source != null)
                {
                    success = Copy(source, destinationPath, cancellation.Token, (current, total) => engine.Handler.RaiseFileDownloadProgress(uid, current, total));
                }
                EndTransfer(uid);
                engine.Handler.RaiseFileDownloadFinished(uid, success);
            });
        }

        /// <summary>
        /// The download of a file from another community's server; here the same as StartFileDownload.
        /// </summary>
        public void StartFileDownloadCompat(string uid, string destinationPath, string uri, string senderCommunity)
        {
            StartFileDownload(uid, destinationPath, uri);
        }

        /// <summary>
        /// Asks for a file to be made ready: raises OnFileDownloadRequest, then OnFileDownloadReady
        /// with the URI to download from.
        /// </summary>
        public void RequestFileDownload(string uri, string uid)
        {
            RequestDownload(uri, uid, null);
        }

        public void RequestRoomFileDownload(string uri, string uid, string roomName)
        {
            RequestDownload(uri, uid, roomName);
        }

        public void CancelFileDownload(string uid)
        {
            CancelTransfer(uid);
        }

        /// <summary>
        /// Starts encrypting and uploading a file for a 1:1 chat; returns the upload's ID, or null
        /// when not connected or the file or the recipient is not valid.
        /// </summary>
        public string StartFileUpload(string filePath, string mimeType, UserData recipient)
        {
            if (recipient == null || !recipient.IsValid())
            {
                return null;
            }
            return StartUpload(filePath, mimeType);
        }

        /// <summary>
        /// Starts encrypting and uploading a file for a room; returns the upload's ID, or null when
        /// not connected or the file or the room is not valid.
        /// </summary>
        public string StartRoomFileUpload(string filePath, string mimeType, string roomName)
        {
            if (rooms.GetRoom(roomName) == null)
            {
                return null;
            }
            return StartUpload(filePath, mimeType);
        }

        public void CancelFileUpload(string uid)
        {
            CancelTransfer(uid);
        }

        /// <summary>
        /// Tells the recipient that an uploaded file is ready; false when not connected, the
        /// upload is unknown or the recipient is not valid. The user's own account receives it
        /// (OnIncomingFile).
        /// </summary>
        public bool SendFileReadyMessage(FileReadyMessageOut message)
        {
            UploadRecord upload;
            lock (engine.Sync)
            {
                uploads.TryGetValue(message?.UploadID ?? string.Empty, out upload);
            }
            if (!IsConnected || upload == null || message.Recipient == null || !message.Recipient.IsValid())
            {
                return false;
            }

            if (Engine.IsSelf(message.Recipient))
            {
                var incoming = new FileReadyMessageIn
                {
                    Sender = engine.User,
                    Message = message.Message,
                    MimeType = message.MimeType,
                    Timestamp = Engine.Now(),
                    FileName = upload.FileName,
                    BurnTime = message.BurnTime,
                    BurnMode = message.BurnMode,
                    URI = message.GetURI,
                    CryptoDetails = upload.Crypto
                };
                Engine.Answer(() => engine.Handler.RaiseIncomingFile(Guid.NewGuid().ToString(), incoming));
            }
            return true;
        }

        /// <summary>
        /// Tells a room that an uploaded file is ready: the server confirms it (OnRoomFileSent) and
        /// passes it to the room's occupants, the user included (OnRoomIncomingFile).
        /// </summary>
        public void SendFileReadyRoomMessage(RoomFileReadyMessageOut message)
        {
            UploadRecord upload;
            lock (engine.Sync)
            {
                uploads.TryGetValue(message?.UploadID ?? string.Empty, out upload);
            }
            if (!IsConnected || upload == null || rooms.GetRoom(message.RoomName) == null)
            {
                return;
            }

            var incoming = new RoomFileReadyMessageIn
            {
                Sender = engine.User,
                RoomName = message.RoomName,
                MessageUID = message.UploadID,
                URI = message.URI,
                CryptoDetails = upload.Crypto,
                Timestamp = Engine.Now(),
                FileName = upload.FileName
            };
            Engine.Answer(() =>
            {
                engine.Handler.RaiseRoomFileSent(message.RoomName, message.UploadID);
                engine.Handler.RaiseRoomIncomingFile(incoming);
            });
        }

        /// <summary>
        /// Writes the plain contents of an attachment, encrypted with the crypto, to the output
        /// path; false when the file is missing or the crypto does not open it.
        /// </summary>
        public bool DecryptFile(string encryptedPath, string outputPath, CryptoData crypto)
        {
            if (crypto?.Key == null || crypto.Nonce == null)
            {
                return false;
            }

            try
            {
                byte[] plain = Engine.Open(crypto.Key, crypto.Nonce, System.IO.File.ReadAllBytes(encryptedPath), null);
                if (plain == null)
                {
                    return false;
                }
                System.IO.File.WriteAllBytes(outputPath, plain);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }

        private string StartUpload(string filePath, string mimeType)
        {
            if (!IsConnected || string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
            {
                return null;
            }

            string uid = Guid.NewGuid().ToString();
            var cancellation = BeginTransfer(uid);
            Engine.Answer(() => Upload(uid, filePath, mimeType, cancellation.Token));
            return uid;
        }

        // Encrypts the file next to itself, then hosts the encrypted file.
        private void Upload(string uid, string filePath, string mimeType, CancellationToken cancellation)
        {
            string encryptedPath = Path.Combine(Path.GetDirectoryName(filePath), uid + ".enc");
            var crypto = new CryptoData { Key = Engine.RandomBytes(32), Nonce = Engine.RandomBytes(12) };
            try
            {
                System.IO.File.WriteAllBytes(encryptedPath, Engine.Seal(crypto.Key, crypto.Nonce, System.IO.File.ReadAllBytes(filePath), null));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                EndTransfer(uid);
                engine.Handler.RaiseFileUploadError(uid, FileTransferError.FileError, ex.Message);
                return;
            }

            string hostedPath = Path.Combine(hostedFolder, uid);
            string getUri = new Uri(hostedPath).AbsoluteUri;
            lock (engine.Sync)
            {
                uploads[uid] = new UploadRecord { Crypto = crypto, FileName = Path.GetFileName(filePath) };
            }
            engine.Handler.RaiseFileUploadEncrypted(uid, encryptedPath, getUri, crypto);

            bool success = Copy(encryptedPath, hostedPath, cancellation, (current, total) => engine.Handler.RaiseFileUploadProgress(uid, current, total));
            EndTransfer(uid);
            if (cancellation.IsCancellationRequested)
            {
                engine.Handler.RaiseFileUploadError(uid, FileTransferError.Cancelled, "The upload was cancelled.");
            }
            else
            {
                engine.Handler.RaiseFileUploadFinished(uid, success, getUri, encryptedPath, mimeType);
            }
        }

        private void RequestDownload(string uri, string uid, string roomName)
        {
            if (!IsConnected)
            {
                return;
            }

            Engine.Answer(() =>
            {
                if (ResolveHosted(uri) == null)
                {
                    engine.Handler.RaiseFileDownloadRequest(new DownloadRequestResult { Uid = uid, Room = roomName, ResultCode = DownloadResultCode.Bad_Request, ErrorDescription = "The file is not hosted." });
                    return;
                }
                engine.Handler.RaiseFileDownloadRequest(new DownloadRequestResult { Uid = uid, Room = roomName, ResultCode = DownloadResultCode.None, ErrorDescription = string.Empty });
                engine.Handler.RaiseFileDownloadReady(new FileReadyDetails { Uid = uid, Uri = uri, Room = roomName, ErrorCode = -1, ErrorText = string.Empty });
            });
        }

        // The hosted file a URI names; null for any other URI.
        private string ResolveHosted(string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri parsed) || !parsed.IsFile)
            {
                return null;
            }
            string path = Path.GetFullPath(parsed.LocalPath);
            if (!string.Equals(Path.GetDirectoryName(path), Path.GetFullPath(hostedFolder), StringComparison.OrdinalIgnoreCase) || !System.IO.File.Exists(path))
            {
                return null;
            }
            return path;
        }

        // Copies in chunks, reporting the progress; a cancelled or failed copy leaves no target.
        private static bool Copy(string source, string target, CancellationToken cancellation, Action<int, int> progress)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (var input = System.IO.File.OpenRead(source))
                using (var output = System.IO.File.Create(target))
                {
                    int total = (int)Math.Min(input.Length, int.MaxValue);
                    int current = 0;
                    var buffer = new byte[TransferChunk];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (cancellation.IsCancellationRequested)
                        {
                            break;
                        }
                        output.Write(buffer, 0, read);
                        current += read;
                        progress(current, total);
                    }
                }
                if (!cancellation.IsCancellationRequested)
                {
                    return true;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }

            try
            {
                System.IO.File.Delete(target);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }
            return false;
        }

        private CancellationTokenSource BeginTransfer(string uid)
        {
            var cancellation = new CancellationTokenSource();
            lock (engine.Sync)
            {
                transfers[uid] = cancellation;
            }
            return cancellation;
        }

        private void EndTransfer(string uid)
        {
            lock (engine.Sync)
            {
                transfers.Remove(uid);
            }
        }

        private void CancelTransfer(string uid)
        {
            lock (engine.Sync)
            {
                if (uid != null && transfers.TryGetValue(uid, out CancellationTokenSource cancellation))
                {
                    cancellation.Cancel();
                }
            }
        }

        #endregion

        #region Rooms

        /// <summary>
        /// Joins a room, creating it with the subject when it does not exist. The server's
        /// confirmation makes the room active and the user a member, and raises OnRoomCreated.
        /// </summary>
        public void JoinRoom(string roomName, string subject)
        {
            var self = engine.User;
            if (!IsConnected || self == null || string.IsNullOrEmpty(roomName))
            {
                return;
            }

            lock (engine.Sync)
            {
                var room = rooms.FindRoomRecord(roomName);
                bool created = room == null;
                if (created)
                {
                    rooms.StoreRoom(new Room { Name = roomName, Subject = subject, Status = RoomStatus.Unknown, OwnerURI = self.ToString() });
                }
                else if (subject != null)
                {
                    room.Subject = subject;
                }

                var participant = rooms.FindParticipantRecord(roomName, self);
                if (participant == null)
                {
                    rooms.StoreParticipant(new RoomParticipant
                    {
                        RoomName = roomName,
                        User = self,
                        State = RoomParticipant.ParticipantState.Join,
                        Affiliation = created ? RoomParticipant.ParticipantAffiliation.Admin : RoomParticipant.ParticipantAffiliation.Unknown,
                        Timestamp = Engine.Now()
                    });
                }
                else
                {
                    participant.State = RoomParticipant.ParticipantState.Join;
                }
            }

            Engine.Answer(() =>
            {
                lock (engine.Sync)
                {
                    var room = rooms.FindRoomRecord(roomName);
                    var participant = rooms.FindParticipantRecord(roomName, self);
                    if (room == null || participant == null)
                    {
                        return;
                    }
                    room.Status = RoomStatus.Active;
                    participant.State = RoomParticipant.ParticipantState.Member;
                }
                engine.Handler.RaiseRoomCreated(roomName);
            });
        }

        /// <summary>
        /// Joins a room the user is invited to (see JoinRoom), stores the "joined" event message
        /// from the user and raises OnRoomMessage for it.
        /// </summary>
        public void AcceptRoomInvitation(string roomName)
        {
            var self = engine.User;
            if (!IsConnected || self == null || rooms.GetRoom(roomName)?.Status != RoomStatus.Invited)
            {
                return;
            }
            JoinRoom(roomName, null);

            var message = new RoomMessage
            {
                UID = Guid.NewGuid().ToString(),
                RoomName = roomName,
                User = self,
                IsRead = true,
                MimeType = "text/info_joined",
                Timestamp = Engine.Now(),
                State = MessageState.Sent
            };
            lock (engine.Sync)
            {
                rooms.StoreMessage(message);
            }
            Engine.Answer(() => engine.Handler.RaiseRoomMessage(roomName, message.UID));
        }

        /// <summary>
        /// Declines an invitation: the user is marked as declined, the room leaves the invitation
        /// state (Unsubscribed), and the inviter is told.
        /// </summary>
        public void DeclineRoomInvitation(string roomName, UserData inviter)
        {
            var self = engine.User;
            if (!IsConnected || self == null)
            {
                return;
            }

            lock (engine.Sync)
            {
                var room = rooms.FindRoomRecord(roomName);
                if (room == null || room.Status != RoomStatus.Invited)
                {
                    return;
                }
                room.Status = RoomStatus.Unsubscribed;
                var participant = rooms.FindParticipantRecord(roomName, self);
                if (participant != null)
                {
                    participant.State = RoomParticipant.ParticipantState.Declined;
                }
            }
        }

        /// <summary>
        /// Invites a user to a room: the invitee is a pending (Unknown) participant whose
        /// invitation the server keeps (IsInviteReceived). An invitation to the user's own account
        /// arrives back: the room waits for an answer (Invited) with an "invited" event message,
        /// and OnRoomInvitation is raised.
        /// </summary>
        public void InviteToRoom(string roomName, UserData user)
        {
            var self = engine.User;
            if (!IsConnected || self == null || user == null || !user.IsValid())
            {
                return;
            }

            RoomMessage invitation = null;
            lock (engine.Sync)
            {
                var room = rooms.FindRoomRecord(roomName);
                if (room == null)
                {
                    return;
                }
                var participant = rooms.FindParticipantRecord(roomName, user);
                if (participant == null)
                {
                    participant = new RoomParticipant { RoomName = roomName, User = user, State = RoomParticipant.ParticipantState.Unknown };
                    rooms.StoreParticipant(participant);
                }
                else if (IsOutOfRoom(participant.State))
                {
                    participant.State = RoomParticipant.ParticipantState.Unknown;
                }
                else if (Engine.IsSelf(user))
                {
                    // The user is in the room already
                    return;
                }
                participant.IsInviteReceived = true;
                participant.Timestamp = Engine.Now();

                if (Engine.IsSelf(user))
                {
                    room.Status = RoomStatus.Invited;
                    invitation = new RoomMessage
                    {
                        UID = Guid.NewGuid().ToString(),
                        RoomName = roomName,
                        User = self,
                        IsRead = false,
                        MimeType = "text/info_invited",
                        Timestamp = Engine.Now(),
                        State = MessageState.Inbox,
                        Body = room.Subject
                    };
                    rooms.StoreMessage(invitation);
                }
            }

            if (invitation != null)
            {
                Engine.Answer(() => engine.Handler.RaiseRoomInvitation(roomName, self));
            }
        }

        /// <summary>
        /// Sets a room's subject, stores the "subject changed" event message from the user and
        /// raises OnRoomMessage for it.
        /// </summary>
        public void ChangeRoomSubject(string roomName, string subject)
        {
            var self = engine.User;
            if (!IsConnected || self == null)
            {
                return;
            }

            var message = new RoomMessage
            {
                UID = Guid.NewGuid().ToString(),
                RoomName = roomName,
                User = self,
                IsRead = true,
                MimeType = "text/info_subject_changed",
                Timestamp = Engine.Now(),
                State = MessageState.Sent,
                Body = subject
            };
            lock (engine.Sync)
            {
                var room = rooms.FindRoomRecord(roomName);
                if (room == null || room.Status != RoomStatus.Active)
                {
                    return;
                }
                room.Subject = subject;
                rooms.StoreMessage(message);
            }
            Engine.Answer(() => engine.Handler.RaiseRoomMessage(roomName, message.UID));
        }

        /// <summary>
        /// Leaves a room: the user's participation ends and the room is marked as removed by the user.
        /// </summary>
        public void LeaveRoom(string roomName)
        {
            var self = engine.User;
            if (!IsConnected)
            {
                return;
            }

            lock (engine.Sync)
            {
                var room = rooms.FindRoomRecord(roomName);
                if (room == null)
                {
                    return;
                }
                room.Status = RoomStatus.ManuallyRemoved;
                var participant = rooms.FindParticipantRecord(roomName, self);
                if (participant != null)
                {
                    participant.State = RoomParticipant.ParticipantState.Left;
                }
            }
        }

        /// <summary>
        /// Closes a room for every member; only an owner may.
        /// </summary>
        public void DestroyRoom(string roomName)
        {
            var self = engine.User;
            if (!IsConnected)
            {
                return;
            }

            lock (engine.Sync)
            {
                var room = rooms.FindRoomRecord(roomName);
                var owner = rooms.FindParticipantRecord(roomName, self);
                if (room == null || owner == null || !owner.IsRoomOwner())
                {
                    return;
                }
                room.Status = RoomStatus.Deleted_Closed;
                foreach (var participant in rooms.ParticipantRecords(roomName))
                {
                    participant.State = RoomParticipant.ParticipantState.Removed;
                }
            }
        }

        private static bool IsOutOfRoom(RoomParticipant.ParticipantState state)
        {
            return state == RoomParticipant.ParticipantState.None
                || state == RoomParticipant.ParticipantState.Left
                || state == RoomParticipant.ParticipantState.Removed
                || state == RoomParticipant.ParticipantState.Declined;
        }

        #endregion

        #region Presence

        /// <summary>
        /// Adds a user to the roster and asks for a presence subscription. A request to the user's
        /// own account arrives back as OnContactRequest.
        /// </summary>
        public void AddContact(UserData user)
        {
            if (user == null || !user.IsValid())
            {
                return;
            }

            lock (engine.Sync)
            {
                if (roster.TryGetValue(user, out bool approved) && approved)
                {
                    return;
                }
                roster[user] = false;
                if (!IsConnected || !Engine.IsSelf(user) || !pendingRequests.Add(user))
                {
                    return;
                }
            }
            Engine.Answer(() => engine.Handler.RaiseContactRequest(user));
        }

        /// <summary>
        /// Removes a user from the roster; the user's own account is told (OnContactRemoved).
        /// </summary>
        public void RemoveContact(UserData user)
        {
            if (user == null)
            {
                return;
            }

            lock (engine.Sync)
            {
                if (!roster.Remove(user))
                {
                    return;
                }
                pendingRequests.Remove(user);
            }
            if (IsConnected && Engine.IsSelf(user))
            {
                Engine.Answer(() => engine.Handler.RaiseContactRemoved(user));
            }
        }

        /// <summary>
        /// Answers a subscription request. Accepting one tells the requester that it is subscribed
        /// and added, and sends the user's presence.
        /// </summary>
        public void HandleContactRequest(UserData user, bool accept)
        {
            lock (engine.Sync)
            {
                if (user == null || !pendingRequests.Remove(user))
                {
                    return;
                }
                if (accept && roster.ContainsKey(user))
                {
                    roster[user] = true;
                }
            }
            if (accept && IsConnected)
            {
                Engine.Answer(() =>
                {
                    engine.Handler.RaiseContactSubscribed(user);
                    engine.Handler.RaiseContactAdded(user);
                    engine.Handler.RaiseContactPresence(user, true);
                });
            }
        }

        /// <summary>
        /// Asks for the seconds since the user was last seen; only the user's own account answers
        /// (0: online now).
        /// </summary>
        public void RequestLastSeen(UserData user)
        {
            if (IsConnected && Engine.IsSelf(user))
            {
                Engine.Answer(() => engine.Handler.RaiseContactLastSeen(user, 0));
            }
        }

        #endregion

        public void Dispose()
        {
            connection.Disconnect();
            lock (engine.Sync)
            {
                foreach (var cancellation in transfers.Values)
                {
                    cancellation.Cancel();
                }
            }
        }
    }

    public sealed class SipAgent
    {
        private readonly Engine engine;
        private readonly CallLogWrapper callLog;
        private readonly AgentConnection connection;

        // The legs of the call in progress by call ID; a call to the user's own account has two.
        private readonly Dictionary<int, CallLeg> legs = new Dictionary<int, CallLeg>();
        private int lastCallID;

        private class CallLeg
        {
            public int ID;
            public int? PeerID;
            public long LogID;
            public bool IsIncoming;
            public bool IsVideo;
            public bool IsActive;
            public long ConnectedAt;
            public int CaptureDevice = -1;
        }

        internal SipAgent(Engine engine, CallLogWrapper callLog)
        {
            this.engine = engine;
            this.callLog = callLog;
            connection = new AgentConnection(engine, engine.Handler.RaiseSIPConnectionState, null);
        }

        public bool IsConnected => connection.IsConnected;

        public bool IsConnecting => connection.IsConnecting;

        /// <summary>
        /// Registers with the bootstrap's SIP server: raises OnSIPConnectionState Connecting, then
        /// Connected, or Failed without a bootstrap.
        /// </summary>
        public void Connect()
        {
            connection.Connect(settings => !string.IsNullOrEmpty(settings.SipServer));
        }

        /// <summary>
        /// Unregisters; a call in progress ends.
        /// </summary>
        public void Disconnect()
        {
            if (connection.Disconnect())
            {
                int[] ids;
                lock (engine.Sync)
                {
                    ids = legs.Keys.ToArray();
                }
                foreach (int id in ids)
                {
                    EndLeg(id);
                }
            }
        }

        /// <summary>
        /// The capture device for video, by DeviceID; -1 for none.
        /// </summary>
        public int CurrentCaptureDeviceIndex { get; set; } = -1;

        public bool IsInCall()
        {
            lock (engine.Sync)
            {
                return legs.Count > 0;
            }
        }

        /// <summary>
        /// The cameras this engine can capture from. It has no real ones; with includeVirtual it
        /// lists two stand-in virtual cameras (DeviceID 0 and 1).
        /// </summary>
        public List<CaptureDeviceInfo> GetCaptureDevices(bool includeVirtual)
        {
            var devices = new List<CaptureDeviceInfo>();
            for (int i = 0; includeVirtual && i < 2; i++)
            {
                devices.Add(new CaptureDeviceInfo { DeviceID = i, Name = "Virtual camera " + (i + 1) });
            }
            return devices;
        }

        /// <summary>
        /// Switches the call in progress to the current capture device.
        /// </summary>
        public void UpdateCaptureDevice(int callID)
        {
            lock (engine.Sync)
            {
                if (legs.TryGetValue(callID, out CallLeg leg))
                {
                    leg.CaptureDevice = CurrentCaptureDeviceIndex;
                }
            }
        }

        /// <summary>
        /// Places a call and logs it; returns the call ID, or -1 when not registered, in a call, or
        /// the callee is not valid. A call to the user's own account rings here (OnIncomingCall);
        /// a call to anyone else ends as unavailable (OnCallEnded).
        /// </summary>
        public int Call(UserData callee, bool isVideo)
        {
            if (!IsConnected || callee == null || !callee.IsValid())
            {
                return -1;
            }

            var type = isVideo ? CallType.Video : CallType.Audio;
            CallLeg outgoing;
            CallLeg incoming = null;
            lock (engine.Sync)
            {
                if (legs.Count > 0)
                {
                    return -1;
                }
                outgoing = new CallLeg { ID = ++lastCallID, IsVideo = isVideo, LogID = callLog.Add(callee, type, false) };
                legs[outgoing.ID] = outgoing;
                if (Engine.IsSelf(callee))
                {
                    incoming = new CallLeg { ID = ++lastCallID, PeerID = outgoing.ID, IsIncoming = true, IsVideo = isVideo, LogID = callLog.Add(engine.User, type, true) };
                    outgoing.PeerID = incoming.ID;
                    legs[incoming.ID] = incoming;
                }
            }

            if (incoming != null)
            {
                var caller = engine.User;
                Engine.Answer(() => engine.Handler.RaiseIncomingCall(incoming.ID, caller, isVideo));
            }
            else
            {
                Engine.Answer(() => EndLeg(outgoing.ID));
            }
            return outgoing.ID;
        }

        /// <summary>
        /// Answers a ringing incoming call; both ends are connected (OnCallActive). False when
        /// there is no such call ringing.
        /// </summary>
        public bool Answer(int callID, bool withVideo)
        {
            CallLeg leg;
            CallLeg peer = null;
            lock (engine.Sync)
            {
                if (!legs.TryGetValue(callID, out leg) || !leg.IsIncoming || leg.IsActive)
                {
                    return false;
                }
                long now = Engine.Now();
                leg.IsActive = true;
                leg.ConnectedAt = now;
                if (leg.PeerID.HasValue && legs.TryGetValue(leg.PeerID.Value, out peer))
                {
                    peer.IsActive = true;
                    peer.ConnectedAt = now;
                }
            }

            bool localVideo = withVideo && leg.IsVideo;
            Task.Run(() =>
            {
                if (peer != null)
                {
                    engine.Handler.RaiseCallActive(peer.ID, peer.IsVideo, localVideo);
                }
                engine.Handler.RaiseCallActive(leg.ID, localVideo, peer?.IsVideo ?? false);
            });
            return true;
        }

        /// <summary>
        /// Rejects a ringing incoming call; the caller is told. False when there is no such call
        /// ringing.
        /// </summary>
        public bool Reject(int callID)
        {
            lock (engine.Sync)
            {
                if (!legs.TryGetValue(callID, out CallLeg leg) || !leg.IsIncoming || leg.IsActive)
                {
                    return false;
                }
            }
            Task.Run(() => EndLeg(callID));
            return true;
        }

        /// <summary>
        /// Ends a call (placed, ringing or connected); the other end is told. An incoming call
        /// that ends before it was answered is missed. False when there is no such call.
        /// </summary>
        public bool HangUp(int callID)
        {
            lock (engine.Sync)
            {
                if (!legs.ContainsKey(callID))
                {
                    return false;
                }
            }
            Task.Run(() => EndLeg(callID));
            return true;
        }

        // Ends a leg and its peer, logs them and raises OnCallEnded for each. A ringing incoming
        // peer whose caller ends the call is missed; a leg ended by its own side is not.
        private void EndLeg(int callID)
        {
            var ended = new List<(CallLeg leg, bool missed)>();
            lock (engine.Sync)
            {
                if (!legs.TryGetValue(callID, out CallLeg leg))
                {
                    return;
                }
                legs.Remove(callID);
                ended.Add((leg, false));
                if (leg.PeerID.HasValue && legs.TryGetValue(leg.PeerID.Value, out CallLeg peer))
                {
                    legs.Remove(peer.ID);
                    ended.Add((peer, peer.IsIncoming && !peer.IsActive));
                }

                long now = Engine.Now();
                foreach (var (endedLeg, missed) in ended)
                {
                    callLog.Finish(endedLeg.LogID, missed, endedLeg.IsActive ? now - endedLeg.ConnectedAt : 0);
                }
            }

            foreach (var (endedLeg, missed) in ended)
            {
                engine.Handler.RaiseCallEnded(endedLeg.ID, endedLeg.LogID, missed);
            }
        }

    }
}
