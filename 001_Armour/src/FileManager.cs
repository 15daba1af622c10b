/*
 * Carries file attachments through upload and download for one-to-one and room chats, sitting
 * between the UI and the core messaging layer. Uploads are copied or re-encoded into a fresh temp
 * folder and stored as a Sending message, then handed to the upload queue. StartUpload or
 * StartRoomUpload later records the UID core returns in pendingUploadUIDs. Core's encrypted, error
 * and finished events then rename the message to that UID, attach the file record and send the
 * file-ready message. Downloads start directly, through a compatibility call, or via a
 * request/ready exchange whose federated URI is held until the download finishes. UI callbacks are
 * kept per transfer or conversation ID and run through App.Self.Dispatcher.
 */
using Armour.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using File = System.IO.File;

namespace Armour
{
	public class FileManager
	{
		/// <summary>
		/// Receives the message UID. Keys are sender URI + "_" + community for one-to-one chats, or
		/// the room name for rooms.
		/// </summary>
		public delegate void IncomingFileDelegate(string id);
		/// <summary>
		/// Receives current and total exactly as core reports them, for both upload and download
		/// progress.
		/// </summary>
		public delegate void FileOperationProgressDelegate(int current, int total);
		/// <summary>
		/// fileName is the files-folder path "&lt;id&gt;.enc" on success and null on failure.
		/// </summary>
		public delegate void FileDownloadedDelegate(bool success, string fileName);
		public delegate void FileUploadErrorDelegate(FileTransferError error, string errorStr);
		public delegate void FileUploadEncryptedDelegate(string encryptedFilename);
		/// <summary>
		/// outputFileName receives the files-folder path "&lt;id&gt;.enc", not core's output path,
		/// even when success is false.
		/// </summary>
		public delegate void FileUploadedDelegate(bool success, string getUri, string outputFileName, string mimeType);

		// Defines the maximum width AND height of an image. Images with size exceeding this are downscaled or compressed dependent on settings.
		private const int MaximumImageUploadSize = 2048;

		/// <summary>
		/// Last connection state passed to the queue. Repeated events with the same state are
		/// ignored, so OnConnect and OnDisconnect only fire on a real transition.
		/// </summary>
		private bool wasConnected = false;

		/// <summary>
		/// Orders outgoing uploads. It is told about connects and disconnects, and gets OnSent
		/// after every upload that finishes or fails with a matching message.
		/// </summary>
		private UploadQueue queue = new UploadQueue();

		/// <summary>
		/// Maps the UID core returns from a started upload to the local temp UID of its message.
		/// The entry is removed by the first encrypted or error event for that UID, when the
		/// message is renamed to core's UID.
		/// </summary>
		private Dictionary<string, string> pendingUploadUIDs = new Dictionary<string, string>();

		// used by federated file download and contains the federated file URIs associated with a message - map message ID to uri
		private readonly Dictionary<long, string> federatedDownloadURIs = new Dictionary<long, string>();

		/// <summary>
		/// Keyed by conversation ID (see IncomingFileDelegate), not by transfer UID.
		/// </summary>
		private Dictionary<string, IncomingFileDelegate> incomingHandlers = new Dictionary<string, IncomingFileDelegate>();

		/// <summary>
		/// This and the following handler dictionaries are keyed by transfer UID. Each value is a
		/// multicast delegate built up by the Subscribe methods and can be left null after
		/// unsubscribing.
		/// </summary>
		private Dictionary<string, FileOperationProgressDelegate> downloadProgressHandlers = new Dictionary<string, FileOperationProgressDelegate>();
		private Dictionary<string, FileDownloadedDelegate> downloadedHandlers = new Dictionary<string, FileDownloadedDelegate>();

		/// <summary>
		/// Upload handlers are looked up by core's UID, so subscribers must register with the UID
		/// that StartUpload obtained, not the temp message UID.
		/// </summary>
		private Dictionary<string, FileUploadErrorDelegate> uploadErrorHandlers = new Dictionary<string, FileUploadErrorDelegate>();
		private Dictionary<string, FileUploadEncryptedDelegate> uploadEncryptedHandlers = new Dictionary<string, FileUploadEncryptedDelegate>();
		private Dictionary<string, FileOperationProgressDelegate> uploadProgressHandlers = new Dictionary<string, FileOperationProgressDelegate>();
		private Dictionary<string, FileUploadedDelegate> uploadedHandlers = new Dictionary<string, FileUploadedDelegate>();

		/// <summary>
		/// Subscribes once to every core file event and to the XMPP connection-state change.
		/// Handlers hand subscriber callbacks to App.Self.Dispatcher rather than calling them on
		/// the raising thread.
		/// </summary>
		public FileManager()
		{
			Meta.Core.Handler.OnIncomingFile += CoreHandler_OnIncomingFile;
			Meta.Core.Handler.OnRoomIncomingFile += CoreHandler_OnRoomIncomingFile;

			Meta.Core.Handler.OnFileDownloadProgress += CoreHandler_OnFileDownloadProgress;
			Meta.Core.Handler.OnFileDownloadFinished += CoreHandler_OnFileDownloadFinished;
			Meta.Core.Handler.OnFileDownloadRequest += CoreHandler_OnFileDownloadRequest;
			Meta.Core.Handler.OnFileDownloadReady += CoreHandler_OnFileDownloadReady;

			Meta.Core.Handler.OnFileUploadError += CoreHandler_OnFileUploadError;
			Meta.Core.Handler.OnFileUploadEncrypted += CoreHandler_OnFileUploadEncrypted;
			Meta.Core.Handler.OnFileUploadProgress += CoreHandler_OnFileUploadProgress;
			Meta.Core.Handler.OnFileUploadFinished += CoreHandler_OnFileUploadFinished;
			Meta.Core.Handler.OnRoomFileSent += CoreHandler_OnRoomFileSent;


			Meta.Connect.XMPPConnectionStateChanged += Connect_XMPPConnectionStateChanged;
		}

		public void Start()
		{ }

		/// <summary>
		/// Stopping is reported to the queue the same way as a lost connection.
		/// </summary>
		public void Stop()
		{
			queue.OnDisconnect();
		}

		/// <summary>
		/// A missing source file returns without creating a message. Otherwise the file is prepared
		/// under AppFolderTemp/&lt;new UUID&gt;/&lt;name&gt;, a Sending/Pending message is stored,
		/// and the queue receives the message's local UID as TempUID.
		/// </summary>
		public void EnqueueUpload(string filePath, string user, string community, MessageBurnMode burnMode = MessageBurnMode.NoBurn, uint? burnTime = null, string caption = null, ImageHandlingStrategy imageSetup = ImageHandlingStrategy.AsIs, string fileNameOverride = null)
		{
			if (!File.Exists(filePath))
			{
				return;
			}

			// A fresh UUID folder per upload keeps files with the same name apart. destPath keeps
			// the original name even if PrepareUpload re-encodes the file and renames relativePath
			// to .jpg.
			string destPath = Path.Combine(Meta.AppFolderTemp, StringHelper.GenerateUUID(), fileNameOverride ?? Path.GetFileName(filePath));
			string relativePath = fileNameOverride ?? Path.GetFileName(filePath);
			FileHelper.ValidateFolderForFile(destPath);
			// Example: photo.png at 4000x3000 with Downscale becomes JPEG bytes at destPath, and
			// relativePath changes to "photo.jpg".
			PrepareUpload(filePath, destPath, imageSetup, ref relativePath);
			
			// The MIME type comes from relativePath, so a re-encoded image gets the type for .jpg,
			// not for the source extension.
			string mime = FileFormatHelper.GetMimeTypeForFileExtension(relativePath);

			// The message is only created when the prepared copy actually exists.
			if (File.Exists(destPath))
			{
				// The caption is stored base64-encoded, with null becoming an empty string. Any
				// burn mode other than NoBurn makes the message Ephemeral, and a null burnTime is
				// stored as 0.
				Message msg = new Message
				{
					UID = StringHelper.GenerateUUID(),
					User = new UserData(user, community),
					IsRead = false,
					MimeType = mime,
					Timestamp = DateTimeHelper.Now(),
					State = MessageState.Sending,
					MediaState = MediaState.Pending,
					BodyBASE64 = StringHelper.EncodeBase64(caption ?? string.Empty),
					RelativeFile = relativePath,
					MessageType = (burnMode == MessageBurnMode.NoBurn) ? MessageType.Unset : MessageType.Ephemeral,
					BurnMode = burnMode,
					BurnTime = burnTime ?? 0
				};
				// Add takes the message by ref and may leave it null. A null means nothing was
				// stored, and then nothing is queued.
				Meta.Messages.Add(ref msg);
				if (msg != null)
				{
					// IsGroup false marks a one-to-one upload. The room variants set true.
					queue.Add(new UploadQueue.Upload
					{
						TempUID = msg.UID,
						FilePath = destPath,
						IsGroup = false
					});
				}
			}
		}

		/// <summary>
		/// Writes data as UTF-8 text to a new temp file named fileName, with no image handling and
		/// an empty caption. fileName supplies both the display name and the MIME type.
		/// </summary>
		public void EnqueueUploadFromData(string fileName, string data, string user, string community, MessageBurnMode burnMode = MessageBurnMode.NoBurn, uint? burnTime = null)
		{
			string destPath = Path.Combine(Meta.AppFolderTemp, StringHelper.GenerateUUID(), fileName);
			FileHelper.ValidateFolderForFile(destPath);
			File.WriteAllText(destPath, data, Encoding.UTF8);
			string mime = FileFormatHelper.GetMimeTypeForFileExtension(fileName);

			if (File.Exists(destPath))
			{
				Message msg = new Message
				{
					UID = StringHelper.GenerateUUID(),
					User = new UserData(user, community),
					IsRead = false,
					MimeType = mime,
					Timestamp = DateTimeHelper.Now(),
					State = MessageState.Sending,
					MediaState = MediaState.Pending,
					BodyBASE64 = StringHelper.EncodeBase64(string.Empty),
					RelativeFile = fileName,
					MessageType = (burnMode == MessageBurnMode.NoBurn) ? MessageType.Unset : MessageType.Ephemeral,
					BurnMode = burnMode,
					BurnTime = burnTime ?? 0
				};
				Meta.Messages.Add(ref msg);
				if (msg != null)
				{
					queue.Add(new UploadQueue.Upload { TempUID = msg.UID, FilePath = destPath, IsGroup = false });
				}
			}
		}

		/// <summary>
		/// Mirrors EnqueueUpload for rooms. The sender is Meta.Core.User, the caption goes
		/// unencoded into Body (null allowed), and the queued upload has IsGroup true.
		/// </summary>
		public void EnqueueRoomUpload(string filePath, string roomName, MessageBurnMode burnMode = MessageBurnMode.NoBurn, uint? burnTime = null, string caption = null, ImageHandlingStrategy imageSetup = ImageHandlingStrategy.AsIs, string fileNameOverride = null)
		{
			if (!File.Exists(filePath))
			{
				return;
			}

			string destPath = Path.Combine(Meta.AppFolderTemp, StringHelper.GenerateUUID(), fileNameOverride ?? Path.GetFileName(filePath));
			string relativePath = fileNameOverride ?? Path.GetFileName(filePath);
			FileHelper.ValidateFolderForFile(destPath);
			PrepareUpload(filePath, destPath, imageSetup, ref relativePath);

			string mime = FileFormatHelper.GetMimeTypeForFileExtension(relativePath);

			if (File.Exists(destPath))
			{
				RoomMessage msg = new RoomMessage
				{
					UID = StringHelper.GenerateUUID(),
					RoomName = roomName,
					User = Meta.Core.User,
					IsRead = false,
					MimeType = mime,
					Timestamp = DateTimeHelper.Now(),
					State = MessageState.Sending,
					MediaState = MediaState.Pending,
					Body = caption,
					RelativeFile = relativePath,
					MessageType = (burnMode == MessageBurnMode.NoBurn) ? MessageType.Unset : MessageType.Ephemeral,
					BurnMode = burnMode,
					BurnTime = burnTime ?? 0
				};
				Meta.Messages.Add(ref msg);
				if (msg != null)
				{
					queue.Add(new UploadQueue.Upload
					{
						TempUID = msg.UID,
						FilePath = destPath,
						IsGroup = true
					});
				}
			}
		}

		/// <summary>
		/// Room counterpart of EnqueueUploadFromData, with an empty Body and IsGroup true.
		/// </summary>
		public void EnqueueRoomUploadFromData(string fileName, string data, string roomName, MessageBurnMode burnMode = MessageBurnMode.NoBurn, uint? burnTime = null)
		{
			string destPath = Path.Combine(Meta.AppFolderTemp, StringHelper.GenerateUUID(), fileName);
			FileHelper.ValidateFolderForFile(destPath);
			File.WriteAllText(destPath, data, Encoding.UTF8);
			string mime = FileFormatHelper.GetMimeTypeForFileExtension(fileName);

			if (File.Exists(destPath))
			{
				RoomMessage msg = new RoomMessage
				{
					UID = StringHelper.GenerateUUID(),
					RoomName = roomName,
					User = Meta.Core.User,
					IsRead = false,
					MimeType = mime,
					Timestamp = DateTimeHelper.Now(),
					State = MessageState.Sending,
					MediaState = MediaState.Pending,
					Body = string.Empty,
					RelativeFile = fileName,
					MessageType = (burnMode == MessageBurnMode.NoBurn) ? MessageType.Unset : MessageType.Ephemeral,
					BurnMode = burnMode,
					BurnTime = burnTime ?? 0
				};
				Meta.Messages.Add(ref msg);
				if (msg != null)
				{
					queue.Add(new UploadQueue.Upload
					{
						TempUID = msg.UID,
						FilePath = destPath,
						IsGroup = true
					});
				}
			}
		}

		/// <summary>
		/// Chooses among three download paths. Local community senders download directly. Other
		/// senders use the compatibility call when core lacks federated download. Otherwise only a
		/// request is sent, and the transfer begins later in CoreHandler_OnFileDownloadReady or is
		/// reported as failed in CoreHandler_OnFileDownloadRequest.
		/// </summary>
		public void StartFileDownload(string uid, string uri, string senderCommunity)
		{
			// skip entire process by default if the sender is local community
			if (Meta.Core.XMPP.IsLocalCommunity(senderCommunity))
			{
				Meta.Log("Starting local community file download where uid is " + uid);
				// The target AppFolderTemp/<uid>.temp must match the path
				// CoreHandler_OnFileDownloadFinished moves from.
				Meta.Core.XMPP.StartFileDownload(uid, Path.Combine(Meta.AppFolderTemp, uid + ".temp"), uri);
            }
			else
			{
				// federated file transfer is not supported for backward compatibility
				if (!Meta.Core.XMPP.IsFederatedDownloadSupported())
				{
					Meta.Log("Federated download not supported. Using backwards compatible API to start file download where uid is " + uid);
					Meta.Core.XMPP.StartFileDownloadCompat(uid, Path.Combine(Meta.AppFolderTemp, uid + ".temp"), uri, senderCommunity);
				}
				else
				{
					Meta.Log("Federated download supported. Requesting file download where uid is " + uid);
					// No file is written yet. Core answers with download-request and
					// download-ready events carrying this uid.
					Meta.Core.XMPP.RequestFileDownload(uri, uid);
				}
			}
		}

		/// <summary>
		/// Same choice as StartFileDownload, except the federated request also carries the room
		/// name.
		/// </summary>
		public void StartRoomFileDownload(string uid, string roomName, string uri, string senderCommunity)
		{
			// skip entire process by default if the sender is from local community
			if (Meta.Core.XMPP.IsLocalCommunity(senderCommunity))
			{
				Meta.Log("Starting local community file download where uid is " + uid);
				Meta.Core.XMPP.StartFileDownload(uid, Path.Combine(Meta.AppFolderTemp, uid + ".temp"), uri);
            }
			else
			{
				// federated file transfer is not supported for backward compatibility
				if (!Meta.Core.XMPP.IsFederatedDownloadSupported())
				{
					Meta.Log("Federated download not supported. Using backwards compatible API to start file download where uid is " + uid);
					Meta.Core.XMPP.StartFileDownloadCompat(uid, Path.Combine(Meta.AppFolderTemp, uid + ".temp"), uri, senderCommunity);
                }
				else
				{
					Meta.Log("Federated download supported. Requesting file download where uid is " + uid);
					Meta.Core.XMPP.RequestRoomFileDownload(uri, uid, roomName);
                }
			}
		}

		/// <summary>
		/// Only handles one-to-one messages, since it uses FindMessage and FindFile. Returns false
		/// for an empty UID, an unknown message or a message without a stored file record. On
		/// success the message is set back to Waiting and saved before the download restarts.
		/// </summary>
		public bool RedownloadFile(string uid)
		{
			if (!string.IsNullOrEmpty(uid))
			{
				Message msg = Meta.Core.Messages.FindMessage(uid);
				if (msg != null)
				{
					Core.File file = Meta.Core.Messages.FindFile(msg.ID);
					if (file != null)
					{
						msg.MediaState = MediaState.Waiting;
						Meta.Messages.Update(msg);
						Meta.Files.StartFileDownload(msg.UID, file.URI, msg.User.Community);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Empty or null UIDs are ignored. Anything else goes straight to core.
		/// </summary>
		public void CancelDownload(string uid)
		{
			if (!string.IsNullOrEmpty(uid))
			{
				Meta.Core.XMPP.CancelFileDownload(uid);
			}
		}

		/// <summary>
		/// Stores a new Received/Waiting message and its file record, starts the download in the
		/// background, and then notifies the sender's conversation subscribers.
		/// </summary>
		private void CoreHandler_OnIncomingFile(string id, FileReadyMessageIn message)
		{
			IncomingFileDelegate subscribers;

			// Contact-directory payloads (compared after trimming) are dropped before any message
			// is stored.
			if (message.MimeType.Trim() == "application/x-ContactsDirectory")
			{
				return;
			}

			// Ephemeral is chosen here by BurnTime > 0, not by burn mode. Example: BurnTime 30
			// gives Ephemeral, BurnTime 0 gives Unset.
			Message msg = new Message { UID = id, User = message.Sender, IsRead = false, BodyBASE64 = message.Message, MimeType = message.MimeType, Timestamp = message.Timestamp, State = MessageState.Received, MediaState = MediaState.Waiting, RelativeFile = message.FileName, MessageType = (message.BurnTime > 0) ? MessageType.Ephemeral : MessageType.Unset, BurnMode = message.BurnMode };
			msg.BurnTime = message.BurnTime;
			Meta.Messages.Add(ref msg);
			// A null message or ID -1 means the store did not take the message, for example a
			// repeat of one already stored. Nothing further happens then.
			if (msg == null || msg.ID == -1)
			{
				Meta.Log("Storing incoming message failed. Message might be already stored.");
				return;
			}

			// Without the file record there is no URI or crypto data, so the download is not
			// started.
			if (!Meta.Core.Messages.AddFile(msg.ID, message.URI, message.CryptoDetails))
			{
				Meta.Log("Saving file failed, ID may already exist.");
				return;
			}

			// Runs on the thread pool so the event handler returns without waiting for the
			// download call.
			Task.Run(() =>
			{
				StartFileDownload(msg.UID, message.URI, msg.User.Community);
			});

			// Example key: sender URI "u1" and community "c1" give "u1_c1".
			if (incomingHandlers.TryGetValue(message.Sender.URI + "_" + message.Sender.Community, out subscribers))
			{
				App.Self.Dispatcher.InvokeAsync(() =>
					{
						subscribers?.Invoke(id);
					});
			}
		}

		/// <summary>
		/// Ignored when group chat is off or the sender is the current user. It only acts when the
		/// room message with MessageUID is already stored; no new message is created here.
		/// </summary>
		private void CoreHandler_OnRoomIncomingFile(RoomFileReadyMessageIn message)
		{
			if (!Meta.Settings.HasGroupChat)
			{
				return;
			}

			if (Meta.Core.IsSelf(message.Sender))
			{
				return;
			}

			RoomMessage msg = Meta.Core.Rooms.FindRoomMessage(message.MessageUID);
			if (msg != null)
			{
				if (!Meta.Core.Rooms.AddRoomFile(msg.ID, message.URI, message.CryptoDetails))
				{
					Meta.Log("Saving file failed, ID may already exist.");
					return;
				}

				// Timestamp, file name and Waiting state come from the event and are saved before
				// the core-originated notification goes out.
				msg.Timestamp = message.Timestamp;
				msg.RelativeFile = message.FileName;
				msg.MediaState = MediaState.Waiting;
				Meta.Messages.Update(msg);
				Meta.Messages.NotifyAboutCoreOriginatedMessage(message.RoomName, msg);

				Task.Run(() =>
				{
					StartRoomFileDownload(message.MessageUID, message.RoomName, message.URI, message.Sender.Community);
				});

				IncomingFileDelegate subscribers;
				// The cached copy is what the dispatcher callbacks capture and use.
				var cached = msg;
				// The null and invocation-count checks matter because unsubscribing the last
				// callback leaves a null entry under the room name. Rooms with no live subscriber
				// get a received notification instead.
				if (incomingHandlers.TryGetValue(message.RoomName, out subscribers) && subscribers != null && subscribers.GetInvocationList().Length > 0)
				{
					App.Self.Dispatcher.InvokeAsync(() =>
					{
						subscribers.Invoke(cached.UID);
					});
				}
				else
				{
					App.Self.Dispatcher.InvokeAsync(() =>
					{
						Meta.Messages.SendReceivedNotification(cached);
					});
				}
			}
		}

		/// <summary>
		/// Progress is forwarded only when someone subscribed for this UID.
		/// </summary>
		private void CoreHandler_OnFileDownloadProgress(string id, int current, int total)
		{
			FileOperationProgressDelegate subscribers;
			if (downloadProgressHandlers.TryGetValue(id, out subscribers))
			{
				App.Self.Dispatcher.InvokeAsync(() =>
					{
						subscribers?.Invoke(current, total);
					});
			}
		}

		/// <summary>
		/// On success, moves AppFolderTemp/&lt;id&gt;.temp to AppFolderFiles/&lt;id&gt;.enc,
		/// replacing any existing file. If the move throws, it logs and returns before updating
		/// state or calling subscribers. It then applies a pending federated URI, sets the media
		/// state, notifies, and schedules timed burns.
		/// </summary>
		private void CoreHandler_OnFileDownloadFinished(string id, bool success)
		{
			FileDownloadedDelegate subscribers;
			string finalPath = null;
			if (success)
			{
				finalPath = Path.Combine(Meta.AppFolderFiles, id + ".enc");
				try
				{
					if (File.Exists(finalPath))
					{
						File.Delete(finalPath);
					}

					// move received temp file to final storage
					File.Move(Path.Combine(Meta.AppFolderTemp, id + ".temp"), finalPath);
				}
				catch
				{
					Meta.Log("Error moving file to " + finalPath + ".");
					return;
				}
			}

			// find the message whose file matches the UID
			// there is a chance that core regenerated the file UID after uploading so we need to make
			// sure to store the download URI under the correct file ID
			// this is used for federated download compatibility so the files can still be served for
			// hosting even after they're downloaded
			bool room = false;
			MessageBase message = Meta.Core.Messages.FindMessage(id);
			if (message == null)
			{
				// find the room message
				message = Meta.Core.Rooms.FindRoomMessage(id);
				if (message != null)
				{
					room = true;
				}
			}

			if (message == null)
			{
				Meta.Log("Unable to find message with uid " + id);
				return;
			}

			// An entry only exists when the download went through the federated request/ready
			// path. It is removed even if no file record is found, so it is applied at most once.
			if (federatedDownloadURIs.ContainsKey(message.ID))
			{
				Meta.Log(string.Format(@"Updating download URI for message {0}", message.ID));
				string uri = federatedDownloadURIs[message.ID];
                // The file record is written again with the federated URI but its existing crypto
                // data.
                Core.File file = (room ? Meta.Core.Rooms.FindRoomFile(message.ID) : Meta.Core.Messages.FindFile(message.ID));
				if (file != null)
				{
					if (room)
						Meta.Core.Rooms.AddRoomFile(message.ID, uri, file.Crypto);
					else
						Meta.Core.Messages.AddFile(message.ID, uri, file.Crypto);
				}
				federatedDownloadURIs.Remove(message.ID);
			}

			// Deleted messages keep their state, but the completion callback and burn scheduling
			// below still run.
			if (message.State != MessageState.Deleted)
			{
				
				message.MediaState = success ? MediaState.Done : MediaState.DownloadFailed;

				// The concrete type decides which attachment notification is raised: chat by user,
				// or group by room name.
				Message plainMessage = message as Message;
				if (plainMessage != null)
				{
					Meta.Messages.Update(plainMessage);
					App.Self.Dispatcher.InvokeAsync(() =>
					{
						Meta.Notifications.NotifyChatAttachment(plainMessage.User, plainMessage.UID);
					});
				}
				else
				{
					RoomMessage roomMessage = message as RoomMessage;
					if (roomMessage != null)
					{
						Meta.Messages.Update(roomMessage);
						App.Self.Dispatcher.InvokeAsync(() =>
						{
							Meta.Notifications.NotifyGroupAttachment(roomMessage.RoomName, roomMessage.UID);
						});
					}
				}
			}

			// Subscribers get the files-folder path on success and null on failure.
			if (downloadedHandlers.TryGetValue(id, out subscribers))
			{
				App.Self.Dispatcher.InvokeAsync(() =>
					{
						subscribers?.Invoke(success, finalPath);
					});
			}

			// Timed burning starts only once a download succeeds, not when the message arrives.
			if (success && message.MessageType == MessageType.Ephemeral && message.BurnMode == MessageBurnMode.Timed)
			{
				Meta.Messages.ScheduleMessageBurn(message);
			}
		}

		/// <summary>
		/// Second step of the federated path: a clean reply carries the URI from which the file can
		/// actually be fetched.
		/// </summary>
		private void CoreHandler_OnFileDownloadReady(FileReadyDetails details)
		{
			Meta.Log(string.Format("onFileDownloadReady received with the following details - uid: {0}; uri: {1}; room: {2}; errorCode: {3}; errorText: {4}", details.Uid, details.Uri, details.Room, details.ErrorCode, details.ErrorText));

			// we only want to proceed if we have no errors flagged
			if (details.ErrorCode != -1)
			{
				return;
			}

			// find the message associated with the UID so we can start the file download
			MessageBase msg = Meta.Core.Messages.FindMessage(details.Uid);
			// Looked up first among one-to-one messages, then among room messages, since the event
			// carries only a UID.
			if (msg == null)
			{
				// this may be a room message
				msg = Meta.Core.Rooms.FindRoomMessage(details.Uid);
			}

			if (msg == null)
			{
				Meta.Log("Unable to find message with UID " + details.Uid + ".");
				return;
			}

			// update the federated URI as it is not the same as the normal URI - PK-1043
			if (federatedDownloadURIs.ContainsKey(msg.ID))
			{
				federatedDownloadURIs.Remove(msg.ID);
			}

			// store the federated link in the dictionary - CoreHandler_OnFileDownloadFinished will add the entries to sqlite
			federatedDownloadURIs.Add(msg.ID, details.Uri);

			// start the XMPP file download process
			Meta.Core.XMPP.StartFileDownload(details.Uid, Path.Combine(Meta.AppFolderTemp, details.Uid + ".temp"), details.Uri);
		}

		/// <summary>
		/// Core's reply to RequestFileDownload or RequestRoomFileDownload. ResultCode None means
		/// success and the ready event follows. Any other code marks the message DownloadFailed and
		/// notifies the UI.
		/// </summary>
		private void CoreHandler_OnFileDownloadRequest(DownloadRequestResult result)
		{
			Meta.Log(string.Format("onFileDownloadRequest received with the following details - uid: {0}; room: {1}; resultCode: {2}; errorErrorDescription: {3}", result.Uid, result.Room, result.ResultCode, result.ErrorDescription));

			// if result code none then no errors were encountered
			if (result.ResultCode == DownloadResultCode.None)
			{
				Meta.Log("File download request valid - no error processing necessary. Awaiting file download ready message...");
				return;
			}

			// find the message to update its state
			MessageBase msg = Meta.Core.Messages.FindMessage(result.Uid);
			if (msg == null)
			{
				// message might be a room message
				msg = Meta.Core.Rooms.FindRoomMessage(result.Uid);
			}

			if (msg == null)
			{
				Meta.Log("Could not retrieve transactable from entries to action error result. Stopping further processing...");
				return;
			}

			// update file transfer state
			msg.MediaState = MediaState.DownloadFailed;

			// notify the user of the download failure
			switch (result.ResultCode)
			{
				case DownloadResultCode.Bad_Request:
				case DownloadResultCode.Forbidden:
					Meta.Log("Critical error - cannot download file");
					break;

				case DownloadResultCode.Retry:
					Meta.Log("Server may not yet be ready to handle the download request");
					break;

				case DownloadResultCode.IncompatibleAPI_UseCompatible:
					Meta.Log("Unexpected requestFileDownload API usage. Federated transfer not supported by server");
					break;

				default:
					Meta.Log("Unknown/unhandled result code");
					break;
			}

			// send the state update back to the UI
			Message plainMessage = msg as Message;
			if (plainMessage != null)
			{
				Meta.Messages.Update(plainMessage);
				App.Self.Dispatcher.InvokeAsync(() =>
				{
					Meta.Notifications.NotifyChatAttachment(plainMessage.User, plainMessage.UID);
				});
			}
			else
			{
				RoomMessage roomMessage = msg as RoomMessage;
				if (roomMessage != null)
				{
					Meta.Messages.Update(roomMessage);
					App.Self.Dispatcher.InvokeAsync(() =>
					{
						Meta.Notifications.NotifyGroupAttachment(roomMessage.RoomName, roomMessage.UID);
					});
				}
			}
		}

		/// <summary>
		/// Looks up the one-to-one temp message and starts the core upload with a Unix-style path.
		/// It returns false if the message is unknown or core returns no UID. Later core events for
		/// this upload use the new UID, which the mapping translates back.
		/// </summary>
		public bool StartUpload(string tempUID, string tempFilePath)
		{
			Message msg = Meta.Core.Messages.FindMessage(tempUID);
			if (msg != null)
			{
				string newUID = Meta.Core.XMPP.StartFileUpload(tempFilePath.ToUnixPath(), msg.MimeType, msg.User);
				if (!string.IsNullOrEmpty(newUID))
				{
					pendingUploadUIDs[newUID] = msg.UID;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Room counterpart of StartUpload, keyed by room name instead of recipient.
		/// </summary>
		public bool StartRoomUpload(string tempUID, string tempFilePath)
		{
			RoomMessage msg = Meta.Core.Rooms.FindRoomMessage(tempUID);
			if (msg != null)
			{
				string newUID = Meta.Core.XMPP.StartRoomFileUpload(tempFilePath.ToUnixPath(), msg.MimeType, msg.RoomName);
				if (!string.IsNullOrEmpty(newUID))
				{
					pendingUploadUIDs[newUID] = msg.UID;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Writes the upload copy to tempPath. Only images with a strategy other than AsIs are
		/// considered, and only when width or height exceeds 2048. Compress keeps the size at JPEG
		/// quality 50; Downscale resizes and then encodes at quality 90. Example: 3000x1000 with
		/// Compress gives a 3000x1000 JPEG at quality 50, while 2048x2048 is copied unchanged.
		/// Everything else is copied byte for byte, overwriting any existing file.
		/// </summary>
		private void PrepareUpload(string sourcePath, string tempPath, ImageHandlingStrategy imageSetup, ref string relativeFile)
		{
			bool custom = false;
			if (FileFormatHelper.Deduce(sourcePath) == MediaType.Image && imageSetup != ImageHandlingStrategy.AsIs)
			{
				BitmapSource img = null;
				try
				{
					// A decode failure is swallowed, so unreadable images fall back to a plain
					// copy.
					img = new BitmapImage(new Uri(sourcePath));
				}
				catch
				{
					img = null;
				}
				if (img != null)
				{
					if (img.PixelWidth > MaximumImageUploadSize || img.PixelHeight > MaximumImageUploadSize)
					{
						if (imageSetup == ImageHandlingStrategy.Downscale)
						{
							img = ImageHelper.Resize(img, MaximumImageUploadSize);
						}
						ImageHelper.EncodeJPEG(img, tempPath, imageSetup == ImageHandlingStrategy.Compress ? 50 : 90);
						relativeFile = Path.GetFileNameWithoutExtension(sourcePath) + ".jpg";
						custom = true;
					}
				}
			}
			if (!custom)
			{
				File.Copy(sourcePath, tempPath, true);
			}
		}

		/// <summary>
		/// Only room messages need work after a rename: their per-member states are initialised
		/// under the new UID.
		/// </summary>
		private void FinaliseMessageAfterUIDChange(MessageBase message)
		{
			RoomMessage roomMessage = message as RoomMessage;
			if (roomMessage != null)
			{
				Meta.Core.Rooms.InitRoomMessageStates(roomMessage.RoomName, roomMessage.User, roomMessage.UID);
			}
		}

		/// <summary>
		/// Stores the file record in the store that matches the message's runtime type. Returns
		/// false for any other type.
		/// </summary>
		public bool AddFileEx(MessageBase parentMessage, string getUri, Core.CryptoData crypto)
		{
			if (parentMessage is Message)
			{
				return Meta.Core.Messages.AddFile(parentMessage.ID, getUri, crypto);
			}
			if (parentMessage is RoomMessage)
			{
				return Meta.Core.Rooms.AddRoomFile(parentMessage.ID, getUri, crypto);
			}
			return false;
		}

		/// <summary>
		/// Empty or null UIDs are ignored.
		/// </summary>
		public void CancelUpload(string uid)
		{
			if (!string.IsNullOrEmpty(uid))
			{
				Meta.Core.XMPP.CancelFileUpload(uid);
			}
		}

		/// <summary>
		/// The event ID is either core's new UID still waiting in pendingUploadUIDs or a UID the
		/// message already carries. In the pending case the message is renamed to core's UID before
		/// being marked failed, so it matches later lookups. The queue is advanced and subscribers
		/// are called only when a message was found.
		/// </summary>
		private void CoreHandler_OnFileUploadError(string id, FileTransferError error, string errorStr)
		{
			FileUploadErrorDelegate subscribers;
			MessageBase msg = null;
			bool fixUID = false;
			string tempUID;
			if (pendingUploadUIDs.TryGetValue(id, out tempUID))
			{
				fixUID = true;
				pendingUploadUIDs.Remove(id);
				msg = Meta.Messages.FindMessageEx(tempUID);
			}

			if (msg == null)
			{
				// When the mapped message is missing, the lookup retries with the raw ID. No
				// rename happens in that case.
				fixUID = false;
				msg = Meta.Messages.FindMessageEx(id);
			}

			if (msg != null)
			{
				if (fixUID)
				{
					msg.UID = id;
				}
				msg.State = MessageState.Failed;
				msg.MediaState = MediaState.Failed;
				Meta.Messages.UpdateEx(msg);
				if (fixUID)
				{
					FinaliseMessageAfterUIDChange(msg);
				}
				queue.OnSent();
				if (uploadErrorHandlers.TryGetValue(id, out subscribers))
				{
					App.Self.Dispatcher.InvokeAsync(() =>
						{
							subscribers?.Invoke(error, errorStr);
						});
				}
			}
		}

		/// <summary>
		/// Fires once core has encrypted the upload. It renames the temp message to core's UID and
		/// saves it, initialises room states, and stores the file record with getUri and crypto. It
		/// then hands the copy named RelativeFile in the encrypted file's folder to
		/// DeleteOrEnqueueForDeletion. IDs without a pending mapping are ignored.
		/// </summary>
		private void CoreHandler_OnFileUploadEncrypted(string id, string encryptedFilename, string getUri, Core.CryptoData cryptoDetails)
		{
			FileUploadEncryptedDelegate subscribers;
			string tempUID;
			if (pendingUploadUIDs.TryGetValue(id, out tempUID))
			{
				pendingUploadUIDs.Remove(id);
				MessageBase msg = Meta.Messages.FindMessageEx(tempUID);
				if (msg != null)
				{
					// CoreHandler_OnFileUploadFinished finds messages only by core's UID, so it
					// depends on this rename having happened first.
					msg.UID = id;
					Meta.Messages.UpdateEx(msg);
					FinaliseMessageAfterUIDChange(msg);
					AddFileEx(msg, getUri, cryptoDetails);
					FileHelper.DeleteOrEnqueueForDeletion(Path.Combine(Path.GetDirectoryName(encryptedFilename), msg.RelativeFile));
					if (uploadEncryptedHandlers.TryGetValue(id, out subscribers))
					{
						App.Self.Dispatcher.InvokeAsync(() =>
							{
								subscribers?.Invoke(encryptedFilename);
							});
					}
				}
			}
		}

		private void CoreHandler_OnFileUploadProgress(string id, int current, int total)
		{
			FileOperationProgressDelegate subscribers;
			if (uploadProgressHandlers.TryGetValue(id, out subscribers))
			{
				App.Self.Dispatcher.InvokeAsync(() =>
					{
						subscribers?.Invoke(current, total);
					});
			}
		}

		/// <summary>
		/// Looks up the message by core's UID, first among one-to-one messages, then among rooms.
		/// On success it copies core's output to AppFolderFiles/&lt;id&gt;.enc, marks the message
		/// Sent and sends the file-ready message in the background. On failure both states become
		/// Failed. Either way it cleans up core's output folder, saves the message and advances the
		/// queue. Completion subscribers are called even when no message matched.
		/// </summary>
		private void CoreHandler_OnFileUploadFinished(string id, bool success, string getUri, string outputFileName, string mimeType)
		{
			FileUploadedDelegate subscribers;
			string finalPath = Path.Combine(Meta.AppFolderFiles, id + ".enc");

			Message msg = Meta.Core.Messages.FindMessage(id);
			if (msg != null)
			{
				if (success)
				{
					// File.Copy without overwrite throws if <id>.enc already exists.
					File.Copy(outputFileName, finalPath);
					// The path in the message's text data is deleted only when it is a non-blank
					// path to an existing file under AppFolderUpload.
					string filePath = msg.GetTextData();
					if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath) && filePath.StartsWith(Meta.AppFolderUpload))
					{
						FileHelper.DeleteOrEnqueueForDeletion(filePath);
					}
					msg.MediaState = MediaState.Done;
					FileReadyMessageOut fileMessage = new FileReadyMessageOut
					{
						Recipient = msg.User,
						MessageUID = msg.UID,
						UploadID = id,
						GetURI = getUri,
						Message = msg.BodyBASE64,
						MimeType = mimeType,
						BurnMode = msg.BurnMode,
						BurnTime = (uint)msg.BurnTime
					};
					// Sending runs on the thread pool, and the state is set to Sent without
					// waiting for it.
					Task.Run(() => Meta.Core.XMPP.SendFileReadyMessage(fileMessage));
					msg.State = MessageState.Sent;
				}
				else
				{
					msg.MediaState = MediaState.Failed;
					msg.State = MessageState.Failed;
				}
				// Removes the whole folder of core's output file, not just the file.
				FileHelper.DeleteOrEnqueueForDeletion(Path.GetDirectoryName(outputFileName));
				Meta.Messages.Update(msg);
				queue.OnSent();
			}
			else
			{
				RoomMessage roomMsg = Meta.Core.Rooms.FindRoomMessage(id);
				if (roomMsg != null)
				{
					if (success)
					{
						// Unlike the one-to-one branch, no upload-folder file is removed here, and
						// Body is sent as stored rather than base64.
						File.Copy(outputFileName, finalPath);
						roomMsg.MediaState = MediaState.Done;
						roomMsg.State = MessageState.Sent;
						RoomFileReadyMessageOut fileMessage = new RoomFileReadyMessageOut
						{
							RoomName = roomMsg.RoomName,
							UploadID = id,
							URI = getUri,
							Message = roomMsg.Body,
							MimeType = mimeType,
							BurnMode = roomMsg.BurnMode,
							BurnTime = (uint)roomMsg.BurnTime
						};
						Task.Run(() =>
						{
							Meta.Core.XMPP.SendFileReadyRoomMessage(fileMessage);
						});
					}
					else
					{
						roomMsg.MediaState = MediaState.Failed;
						roomMsg.State = MessageState.Failed;
					}
					FileHelper.DeleteOrEnqueueForDeletion(Path.GetDirectoryName(outputFileName));
					Meta.Messages.Update(roomMsg);
					queue.OnSent();
				}
			}

			if (uploadedHandlers.TryGetValue(id, out subscribers))
			{
				App.Self.Dispatcher.InvokeAsync(() =>
					{
						subscribers?.Invoke(success, getUri, finalPath, mimeType);
					});
			}
		}

		private void CoreHandler_OnRoomFileSent(string roomName, string msgUid)
		{
			if (!Meta.Settings.HasGroupChat)
			{
				return;
			}
		}

		/// <summary>
		/// Only real transitions reach the queue. For example, two false events in a row call
		/// OnDisconnect once.
		/// </summary>
		private void Connect_XMPPConnectionStateChanged(bool connected)
		{
			if (wasConnected != connected)
			{
				wasConnected = connected;
				if (connected)
				{
					queue.OnConnect();
				}
				else
				{
					queue.OnDisconnect();
				}
			}
		}

		/// <summary>
		/// TryGetValue leaves subscribers null when the key is missing, and adding to null yields
		/// just the callback. Delegates are immutable, so the combined delegate must be stored
		/// back. Adding the same callback twice makes it run twice.
		/// </summary>
		public void SubscribeToIncomingFileNotifications(string conversationID, IncomingFileDelegate callback)
		{
			IncomingFileDelegate subscribers;
			incomingHandlers.TryGetValue(conversationID, out subscribers);
			subscribers += callback;
			incomingHandlers[conversationID] = subscribers;
		}

		/// <summary>
		/// Same combine-and-store pattern as SubscribeToIncomingFileNotifications.
		/// </summary>
		public void SubscribeToDownloadProgressNotifications(string id, FileOperationProgressDelegate callback)
		{
			FileOperationProgressDelegate subscribers;
			downloadProgressHandlers.TryGetValue(id, out subscribers);
			subscribers += callback;
			downloadProgressHandlers[id] = subscribers;
		}

		public void SubscribeToDownloadCompletionNotifications(string id, FileDownloadedDelegate callback)
		{
			FileDownloadedDelegate subscribers;
			downloadedHandlers.TryGetValue(id, out subscribers);
			subscribers += callback;
			downloadedHandlers[id] = subscribers;
		}

		public void SubscribeToUploadErrorNotifications(string id, FileUploadErrorDelegate callback)
		{
			FileUploadErrorDelegate subscribers;
			uploadErrorHandlers.TryGetValue(id, out subscribers);
			subscribers += callback;
			uploadErrorHandlers[id] = subscribers;
		}

		public void SubscribeToUploadEncryptedNotifications(string id, FileUploadEncryptedDelegate callback)
		{
			FileUploadEncryptedDelegate subscribers;
			uploadEncryptedHandlers.TryGetValue(id, out subscribers);
			subscribers += callback;
			uploadEncryptedHandlers[id] = subscribers;
		}

		public void SubscribeToUploadProgressNotifications(string id, FileOperationProgressDelegate callback)
		{
			FileOperationProgressDelegate subscribers;
			uploadProgressHandlers.TryGetValue(id, out subscribers);
			subscribers += callback;
			uploadProgressHandlers[id] = subscribers;
		}

		/// <summary>
		/// Register under core's upload UID, since CoreHandler_OnFileUploadFinished looks handlers
		/// up by that ID.
		/// </summary>
		public void SubscribeToUploadCompletionNotifications(string id, FileUploadedDelegate callback)
		{
			FileUploadedDelegate subscribers;
			uploadedHandlers.TryGetValue(id, out subscribers);
			subscribers += callback;
			uploadedHandlers[id] = subscribers;
		}

		/// <summary>
		/// Removes the last matching callback. Removing the only one stores null under the key
		/// rather than deleting the entry.
		/// </summary>
		public void UnsubscribeFromIncomingFileNotifications(string conversationID, IncomingFileDelegate callback)
		{
			IncomingFileDelegate subscribers;
			if (incomingHandlers.TryGetValue(conversationID, out subscribers))
			{
				subscribers -= callback;
				incomingHandlers[conversationID] = subscribers;
			}
		}

		/// <summary>
		/// Unsubscribe counterpart, with the same null-leaving behaviour. Unknown IDs are ignored.
		/// </summary>
		public void UnsubscribeFromDownloadProgressNotifications(string id, FileOperationProgressDelegate callback)
		{
			FileOperationProgressDelegate subscribers;
			if (downloadProgressHandlers.TryGetValue(id, out subscribers))
			{
				subscribers -= callback;
				downloadProgressHandlers[id] = subscribers;
			}
		}

		public void UnsubscribeFromDownloadCompletionNotifications(string id, FileDownloadedDelegate callback)
		{
			FileDownloadedDelegate subscribers;
			if (downloadedHandlers.TryGetValue(id, out subscribers))
			{
				subscribers -= callback;
				downloadedHandlers[id] = subscribers;
			}
		}

		public void UnsubscribeFromUploadErrorNotifications(string id, FileUploadErrorDelegate callback)
		{
			FileUploadErrorDelegate subscribers;
			if (uploadErrorHandlers.TryGetValue(id, out subscribers))
			{
				subscribers -= callback;
				uploadErrorHandlers[id] = subscribers;
			}
		}

		public void UnsubscribeFromUploadEncryptedNotifications(string id, FileUploadEncryptedDelegate callback)
		{
			FileUploadEncryptedDelegate subscribers;
			if (uploadEncryptedHandlers.TryGetValue(id, out subscribers))
			{
				subscribers -= callback;
				uploadEncryptedHandlers[id] = subscribers;
			}
		}

		public void UnsubscribeFromUploadProgressNotifications(string id, FileOperationProgressDelegate callback)
		{
			FileOperationProgressDelegate subscribers;
			if (uploadProgressHandlers.TryGetValue(id, out subscribers))
			{
				subscribers -= callback;
				uploadProgressHandlers[id] = subscribers;
			}
		}

		public void UnsubscribeFromUploadCompletionNotifications(string id, FileUploadedDelegate callback)
		{
			FileUploadedDelegate subscribers;
			if (uploadedHandlers.TryGetValue(id, out subscribers))
			{
				subscribers -= callback;
				uploadedHandlers[id] = subscribers;
			}
		}
	}
}
