/*
 * Turns chat, group, call, update and connection events into Windows toast notifications through a
 * Toaster, and turns the user's clicks, replies and dismissals on those toasts back into app
 * actions. Each Notify method first runs a one-time shortcut check, then shows a toast or, for
 * messages whose window already has focus, only plays a message sound. ShowPreviews decides
 * whether names, message text and avatars appear. Each toast carries an escaped data string,
 * usually parts joined with "@@", which the matching Toaster_ handler unescapes, splits and acts
 * on through the UI dispatcher. Start connects the activation listener; Stop detaches it and then
 * stops the toaster.
 */
using System;
using System.Text;
using System.Linq;
using System.Windows;
using Armour.Core;
using Armour.Interop;

namespace Armour
{
    public class NotificationManager
    {
        /// <summary>
        /// When false, toasts show the app name and generic text instead of sender, group name,
        /// body and avatar; reply variants fall back to plain toasts, missed-call toasts and
        /// sensitive messages are skipped, and the error toast leaves out the recipient's name.
        /// </summary>
        public bool ShowPreviews { get; set; } = true;
        /// <summary>
        /// Raised with true when the user picks Update on the update toast and with false for
        /// Postpone.
        /// </summary>
        public event Action<bool> UpdateNotified;
        /// <summary>
        /// Raised by ValidateToastAvailability when the app shortcut is found in neither Start Menu
        /// programs folder.
        /// </summary>
        public event Action NotificationsUnavailable;

        private readonly Toaster toaster;
        /// <summary>
        /// True once the shortcut check has run or the user turned the warning off; Start reloads
        /// it from settings, so the check can run again after each Start.
        /// </summary>
        private bool toastConnectionChecked;

        public NotificationManager()
        {
            // The second argument is the Resources folder beside the executable, passed with a
            // trailing backslash.
            toaster = new Toaster(Meta.AppShellID, System.IO.Path.Combine(Meta.AppExecutableFolder, "Resources\\"), Meta.AppName);
            // Click, reply and dismiss events for every toast kind are wired once here; each
            // handler decodes the data string that its matching Show call embedded.
            toaster.TextToastClicked += Toaster_TextToastClicked;
            toaster.TextToastWithReplyClicked += Toaster_TextToastWithReplyClicked;
            toaster.TextToastDismissed += Toaster_TextToastDismissed;
            toaster.GroupToastClicked += Toaster_GroupToastClicked;
            toaster.GroupToastWithReplyClicked += Toaster_GroupToastWithReplyClicked;
            toaster.GroupToastDismissed += Toaster_GroupToastDismissed;
            toaster.GroupInviteToastClicked += Toaster_GroupInviteToastClicked;
            toaster.AudioCallToastClicked += Toaster_AudioCallToastClicked;
            toaster.VideoCallToastClicked += Toaster_VideoCallToastClicked;
            toaster.UpdateToastClicked += Toaster_UpdateToastClicked;
            toaster.SummaryClicked += Toaster_SummaryClicked;
            toaster.ConnectionFailureClicked += Toaster_ConnectionFailureClicked;
            toaster.MissedCallToastClicked += Toaster_MissedCallToastClicked;
            toaster.MissedCallToastDismissed += Toaster_MissedCallToastDismissed;
        }

        public void Start()
        {
            // get settings
            ShowPreviews = Meta.Settings.ShowNotificationPreviews;
            // Seeding the flag from this setting means a user who turned off the shortcut warning
            // never triggers NotificationsUnavailable.
            toastConnectionChecked = Meta.Settings.DoNotShowShortcutWarning;
            // start activation listener
            ToastActivator.Parent = toaster;
            // Parent is set before the activator starts and cleared only after it stops, so the
            // activator has a toaster for its whole running time.
            ToastActivator.Start();
        }

        public void Stop()
        {
            // stop activation listener
            ToastActivator.Stop();
            ToastActivator.Parent = null;
            // The toaster is stopped only after the activator has been detached from it.
            toaster.Stop();
        }

        public void NotifyChatMessage(UserData user, string uid, string message)
        {
            ValidateToastAvailability();
            // A toast appears only when neither the main window nor this contact's chat window is
            // active; otherwise a message sound stands in for it.
            if (!Meta.Windows.IsMainWindowActive && !Meta.Windows.IsChatWindowActive(user.URI, user.Community))
            {
                // The data string is URI, community and message uid joined by "@@" and escaped as
                // one unit; the three Toaster_TextToast handlers split it back in that order. With
                // previews on, the body passes through TrimWithEllipsis with 256 as the limit.
                toaster.ShowText(
                    caption: ShowPreviews ? "Message from " + Meta.Lookup.Resolve(user) : Meta.AppName,
                    message: ShowPreviews ? message.TrimWithEllipsis(256) : ArmourStrings.NewMessage,
                    uri: Uri.EscapeDataString(user.URI + "@@" + user.Community + "@@" + uid),
                    avatar: ShowPreviews ? Meta.Contacts.FindAvatar(user.URI, user.Community) : null
                );
            }
            else
            {
                SoundHelper.Notify(SoundHelper.SystemSounds.Message);
            }
        }

        public void NotifyChatMessageWithReply(UserData user, string uid, string message)
        {
            ValidateToastAvailability();
            // Reply toasts are used only with previews on; otherwise the plain variant shows
            // generic text with no reply box.
            if (ShowPreviews)
            {
                if (!Meta.Windows.IsMainWindowActive && !Meta.Windows.IsChatWindowActive(user.URI, user.Community))
                {
                    toaster.ShowTextWithReply(
                        caption: "Message from " + Meta.Lookup.Resolve(user),
                        message: message.TrimWithEllipsis(256),
                        data: Uri.EscapeDataString(user.URI + "@@" + user.Community + "@@" + uid),
                        avatar: Meta.Contacts.FindAvatar(user.URI, user.Community)
                    );
                }
                else
                {
                    SoundHelper.Notify(SoundHelper.SystemSounds.Message);
                }
            }
            else
            {
                // NotifyChatMessage repeats the availability check, but by then the flag is set,
                // so the second check returns at once.
                NotifyChatMessage(user, uid, message);
            }
        }

        public void NotifyChatAttachment(UserData user, string uid)
        {
            ValidateToastAvailability();
            if (!Meta.Windows.IsMainWindowActive && !Meta.Windows.IsChatWindowActive(user.URI, user.Community))
            {
                // Shows the fixed attachment text rather than any content, and keeps the chat data
                // format so a click opens the conversation.
                toaster.ShowText(
                    caption: ShowPreviews ? "Message from " + Meta.Lookup.Resolve(user) : Meta.AppName,
                    message: ShowPreviews ? ArmourStrings.Attachment : ArmourStrings.NewMessage,
                    uri: Uri.EscapeDataString(user.URI + "@@" + user.Community + "@@" + uid),
                    avatar: ShowPreviews ? Meta.Contacts.FindAvatar(user.URI, user.Community) : null
                );
            }
            else
            {
                SoundHelper.Notify(SoundHelper.SystemSounds.Message);
            }
        }

        public void NotifyChatMessageError(UserData user, string uid, bool isTimestampFailed)
        {
            // Unlike the other chat notifications, this toast is shown no matter which window is
            // active.
            ValidateToastAvailability();
            StringBuilder message = new StringBuilder();
            message.Append("A message that you sent ");
            // With previews off the name is left out, giving "A message that you sent cannot be
            // processed by the receiver."
            if (ShowPreviews)
            {
                message.Append("to " + Meta.Lookup.Resolve(user) + " ");
            }
            // The sentence reads "...sent [to name ]cannot be processed...", joining the fragments
            // in this order.
            message.Append("cannot be processed by the receiver.");
            if (isTimestampFailed)
            {
                message.Append(" This may be happening because either your or the receiver's device has the time set incorrectly.");
            }
            // Uses the same chat data format, so a click marks the uid read and opens the chat
            // through Toaster_TextToastClicked.
            toaster.ShowText(
                caption: "Message cannot be processed",
                message: message.ToString(),
                uri: Uri.EscapeDataString(user.URI + "@@" + user.Community + "@@" + uid),
                avatar: (ShowPreviews ? Meta.Contacts.FindAvatar(user.URI, user.Community) : null)
            );
        }

        public void NotifyGroupMessage(string roomName, string uid, string message)
        {
            ValidateToastAvailability();
            if (!Meta.Windows.IsMainWindowActive && !Meta.Windows.IsGroupWindowActive(roomName))
            {
                // Group data holds only room name and message uid, two parts instead of three,
                // which is why the group handlers need just two pieces. A group without a
                // description is captioned Untitled.
                toaster.ShowGroup(
                    caption: ShowPreviews ? "Message in group \"" + (Meta.Messages.FindGroupDescription(roomName) ?? "Untitled") + "\"" : Meta.AppName,
                    message: ShowPreviews ? message.TrimWithEllipsis(256) : ArmourStrings.NewMessage,
                    uri: Uri.EscapeDataString(roomName + "@@" + uid)
                );
            }
            else
            {
                SoundHelper.Notify(SoundHelper.SystemSounds.Message);
            }
        }

        public void NotifyGroupMessageWithReply(string roomName, string uid, string message)
        {
            ValidateToastAvailability();
            // Same rule as the chat reply toast: with previews off the plain group toast is shown
            // instead.
            if (ShowPreviews)
            {
                if (!Meta.Windows.IsMainWindowActive && !Meta.Windows.IsGroupWindowActive(roomName))
                {
                    toaster.ShowGroupWithReply(
                        caption: "Message in group \"" + (Meta.Messages.FindGroupDescription(roomName) ?? "Untitled") + "\"",
                        message: message.TrimWithEllipsis(256),
                        data: Uri.EscapeDataString(roomName + "@@" + uid)
                    );
                }
                else
                {
                    SoundHelper.Notify(SoundHelper.SystemSounds.Message);
                }
            }
            else
            {
                NotifyGroupMessage(roomName, uid, message);
            }
        }

        public void NotifyGroupAttachment(string roomName, string uid)
        {
            ValidateToastAvailability();
            if (!Meta.Windows.IsMainWindowActive && !Meta.Windows.IsGroupWindowActive(roomName))
            {
                // Attachment variant of the group toast; it carries the same room and uid data as
                // a text message.
                toaster.ShowGroup(
                    caption: ShowPreviews ? "Message in group \"" + (Meta.Messages.FindGroupDescription(roomName) ?? "Untitled") + "\"" : Meta.AppName,
                    message: ShowPreviews ? ArmourStrings.Attachment : ArmourStrings.NewMessage,
                    uri: Uri.EscapeDataString(roomName + "@@" + uid)
                );
            }
            else
            {
                SoundHelper.Notify(SoundHelper.SystemSounds.Message);
            }
        }

        public void NotifyGroupInvite(string roomName, UserData user)
        {
            ValidateToastAvailability();
            // do not notify if app or target group is active
            if (!Meta.Windows.IsMainWindowActive && !Meta.Windows.IsGroupWindowActive(roomName))
            {
                // The invite data is the escaped room name alone, not an "@@" list, and
                // Toaster_GroupInviteToastClicked reads it as such.
                toaster.ShowGroupInvite(
                    caption: "Group invitation",
                    message: ShowPreviews ? Meta.Lookup.Resolve(user) + " has invited you to join group \"" + (Meta.Messages.FindGroupDescription(roomName) ?? "Untitled") + "\"" : "You have an invitation to join group chat",
                    data: Uri.EscapeDataString(roomName)
                );
            }
            else
            {
                SoundHelper.Notify(SoundHelper.SystemSounds.Message);
            }
        }

        // high-level core service notifications

        public void NotifyAudioCall(int callID, UserData caller)
        {
            ValidateToastAvailability();
            // Call toasts skip the active-window test that message toasts use. The data string
            // ends with the call ID, which the call handlers parse back as an int.
            toaster.ShowAudioCall(caption: Meta.AppName,
                                  message: ShowPreviews ? "Audio call from " + Meta.Lookup.Resolve(caller) : "Audio call",
                                  uri: Uri.EscapeDataString($"{caller.URI}@@{caller.Community}@@{callID}"),
                                  avatar: ShowPreviews ? Meta.Contacts.FindAvatar(caller.URI, caller.Community) : null);
        }

        public void NotifyVideoCall(int callID, UserData caller)
        {
            ValidateToastAvailability();
            toaster.ShowVideoCall(caption: Meta.AppName,
                                  message: ShowPreviews ? "Video call from " + Meta.Lookup.Resolve(caller) : "Video call",
                                  uri: Uri.EscapeDataString($"{caller.URI}@@{caller.Community}@@{callID}"),
                                  avatar: ShowPreviews ? Meta.Contacts.FindAvatar(caller.URI, caller.Community) : null);
        }

        public void NotifyUpdate(string version)
        {
            ValidateToastAvailability();
            // The version text is shown with a "Version " prefix under a fixed headline.
            toaster.ShowUpdate(
                caption: Meta.AppName,
                message: "New app update is available!",
                version: "Version " + version
            );
        }

        public void NotifyMessage(string message, bool isSensitive = false)
        {
            ValidateToastAvailability();
            // only allow if previews are enabled for sensitive messages
            if (isSensitive && !ShowPreviews)
            {
                return;
            }
            toaster.ShowMessage(
                caption: Meta.AppName,
                message: message
            );
        }

        public void NotifyConnectionFailure(bool isOnline)
        {
            ValidateToastAvailability();
            // Online means the server itself failed, so a connection-failure toast is used, whose
            // click reports reconnectionRequested to Toaster_ConnectionFailureClicked; offline
            // gets a plain message toast.
            if (isOnline)
            {
                toaster.ShowConnectionFailure(
                    caption: Meta.AppName,
                    message: "Failed to connect to the server!"
                );
            }
            else
            {
                toaster.ShowMessage(
                    caption: Meta.AppName,
                    message: "Unable to connect to the server!\nYour computer is offline."
                );
            }
        }

        public void NotifyMissedCall(long callLogEntryID, bool isVideo, UserData caller, bool allowReply)
        {
            ValidateToastAvailability();
            // With previews off nothing is shown for a missed call, not even generic text.
            if (ShowPreviews)
            {
                // The data is the call-log entry ID alone; its characters come through
                // EscapeDataString unchanged, which lets the missed-call handlers parse data
                // without unescaping it.
                toaster.ShowMissedCall(
                    caption: Meta.AppName,
                    message: "Missed " + (isVideo ? "video" : "audio") + " call from " + Meta.Lookup.Resolve(caller),
                    uri: Uri.EscapeDataString($"{callLogEntryID}"),
                    avatar: Meta.Contacts.FindAvatar(caller.URI, caller.Community),
                    allowReply: allowReply
                );
            }
        }

        public void CancelCall()
        {
            toaster.CancelCall();
        }

        private void ValidateToastAvailability()
        {
            // Runs in full only for the first Notify call after Start.
            if (!toastConnectionChecked)
            {
                toastConnectionChecked = true;
                string shortcutFilename = Meta.AppName + ".lnk";
                // CommonPrograms is the all-users Start Menu programs folder and Programs the
                // current user's; the shortcut named after the app is looked for in both.
                bool startMenuConnectionFileExists = System.IO.File.Exists(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), shortcutFilename));
                bool desktopConnectionFileExists = System.IO.File.Exists(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), shortcutFilename));
                // NotificationsUnavailable is raised only when both are missing, and at most once,
                // because the flag was set before the checks.
                if (!startMenuConnectionFileExists && !desktopConnectionFileExists)
                {
                    NotificationsUnavailable?.Invoke();
                }
            }
        }

        // toast activator event handlers

        struct CallData
        {
            public int CallID { get; set; }
            public string Caller { get; set; }
            public string Domain { get; set; }
            public string Community { get; set; }
            public bool IsVideo { get; set; }
        }

        private void Toaster_TextToastClicked(string data)
        {
            // Example: data for URI u1, community c1 and uid m7 unescapes to u1@@c1@@m7 and splits
            // into u1, c1, m7. RemoveEmptyEntries drops empty parts, so an empty field leaves
            // fewer than three pieces and the click is ignored.
            string[] pieces = Uri.UnescapeDataString(data).Split(new[] { "@@" }, StringSplitOptions.RemoveEmptyEntries);
            if (pieces.Length >= 3)
            {
                // switch to ui thread
                App.Self.Dispatcher.Invoke(() => {
                    // Clicking marks the message read and then opens the conversation.
                    Meta.Messages.SendReadNotification(pieces[2]);
                    Meta.Windows.OpenChat(pieces[0], pieces[1]);
                });
            }
        }

        private void Toaster_TextToastWithReplyClicked(string data, string reply)
        {
            string[] pieces = Uri.UnescapeDataString(data).Split(new[] { "@@" }, StringSplitOptions.RemoveEmptyEntries);
            if (pieces.Length >= 3)
            {
                // switch to ui thread
                App.Self.Dispatcher.Invoke(() => {
                    // With no reply text the toast only opens the chat; nothing is sent or marked
                    // read.
                    if (!string.IsNullOrEmpty(reply))
                    {
                        // The reply is sent with the contact's default burn type and seconds, then
                        // the original message is marked read and the unread count refreshed.
                        var (type, seconds) = Meta.Contacts.FindBurnDefaults(pieces[0], pieces[1]);
                        Meta.Messages.Compose(pieces[0], pieces[1], reply, type, (uint)seconds);
                        Meta.Messages.SendReadNotification(pieces[2]);
                        Meta.Messages.RefreshUnreadCount();
                    }
                    else
                    {
                        Meta.Windows.OpenChat(pieces[0], pieces[1]);
                    }
                });
            }
        }

        private void Toaster_TextToastDismissed(string data)
        {
            string[] pieces = Uri.UnescapeDataString(data).Split(new[] { "@@" }, StringSplitOptions.RemoveEmptyEntries);
            if (pieces.Length >= 3)
            {
                // switch to ui thread
                App.Self.Dispatcher.Invoke(() => {
                    // Dismissing marks the message read without opening any window.
                    Meta.Messages.SendReadNotification(pieces[2]);
                });
            }
        }

        private void Toaster_GroupToastClicked(string data)
        {
            string[] pieces = Uri.UnescapeDataString(data).Split(new[] { "@@" }, StringSplitOptions.RemoveEmptyEntries);
            // Group data has two parts: room name, then message uid.
            if (pieces.Length >= 2)
            {
                // switch to ui thread
                App.Self.Dispatcher.Invoke(() => {
                    Meta.Messages.SendReadNotification(pieces[1]);
                    Meta.Windows.OpenGroupChat(pieces[0]);
                });
            }
        }

        private void Toaster_GroupToastWithReplyClicked(string data, string reply)
        {
            string[] pieces = Uri.UnescapeDataString(data).Split(new[] { "@@" }, StringSplitOptions.RemoveEmptyEntries);
            if (pieces.Length >= 2)
            {
                // switch to ui thread
                App.Self.Dispatcher.Invoke(() => {
                    if (!string.IsNullOrEmpty(reply))
                    {
                        // Group replies use the room's own burn defaults rather than a contact's.
                        var (type, seconds) = Meta.Messages.FindBurnDefaults(pieces[0]);
                        Meta.Messages.ComposeRoom(pieces[0], reply, type, (uint)seconds);
                        Meta.Messages.SendReadNotification(pieces[1]);
                        Meta.Messages.RefreshUnreadCount();
                    }
                    else
                    {
                        Meta.Windows.OpenGroupChat(pieces[0]);
                    }
                });
            }
        }

        private void Toaster_GroupToastDismissed(string data)
        {
            string[] pieces = Uri.UnescapeDataString(data).Split(new[] { "@@" }, StringSplitOptions.RemoveEmptyEntries);
            if (pieces.Length >= 2)
            {
                // switch to ui thread
                App.Self.Dispatcher.Invoke(() => {
                    Meta.Messages.SendReadNotification(pieces[1]);
                });
            }
        }

        private void Toaster_GroupInviteToastClicked(string data, Toaster.GroupInviteAction action)
        {
            // The whole data string is the room name; invites for a room the core no longer knows
            // are ignored.
            string roomName = Uri.UnescapeDataString(data);
            if (!string.IsNullOrEmpty(roomName))
            {
                Room room = Meta.Core.Rooms.GetRoom(roomName);
                if (room != null)
                {
                    switch (action)
                    {
                        case Toaster.GroupInviteAction.Accept:
                            App.Self.Dispatcher.Invoke(() => {
                                Meta.Messages.AcceptRoomInvitation(room);
                                Meta.Windows.OpenGroupChat(roomName);
                            });
                            break;
                        case Toaster.GroupInviteAction.Decline:
                            App.Self.Dispatcher.Invoke(() => {
                                // The inviter is taken from the newest Invited event in the room's
                                // messages, found by reversing the list; if none is found, empty
                                // URI and community are passed to the decline.
                                RoomMessage invitation = Meta.Core.Rooms.FindRoomMessages(roomName).AsEnumerable().Reverse().FirstOrDefault(m => m.IsEvent && m.ParseRoomEvent() == RoomEvent.Invited);
                                Meta.Messages.DeclineRoomInvitation(room, invitation?.User.URI ?? String.Empty, invitation?.User.Community ?? String.Empty);
                            });
                            break;
                    }
                    // The unread count is refreshed after either choice, and any other action
                    // value reaches only this refresh.
                    Meta.Messages.RefreshUnreadCount();
                }
            }
        }

        private void Toaster_AudioCallToastClicked(string data, Toaster.CallAction action)
        {
            string[] pieces = Uri.UnescapeDataString(data).Split(new string[] { "@@" }, StringSplitOptions.RemoveEmptyEntries);
            // The call ID is the third piece; a missing or non-numeric value drops the click.
            if (pieces.Length >= 3 && int.TryParse(pieces[2], out int callID))
            {
                // switch to ui thread
                App.Self.Dispatcher.Invoke(() => {
                    switch (action)
                    {
                        case Toaster.CallAction.Answer:
                        // For an audio call both answer buttons answer with audio.
                        case Toaster.CallAction.AnswerAsAudio:
                            Meta.Calls.AnswerAudioCall(callID, pieces[0], pieces[1]);
                            break;
                        case Toaster.CallAction.Reject:
                            Meta.Calls.RejectCall(callID);
                            break;
                    }
                });
            }
        }

        private void Toaster_VideoCallToastClicked(string data, Toaster.CallAction action)
        {
            string[] pieces = Uri.UnescapeDataString(data).Split(new string[] { "@@" }, StringSplitOptions.RemoveEmptyEntries);
            if (pieces.Length >= 3 && int.TryParse(pieces[2], out int callID))
            {
                // switch to ui thread
                App.Self.Dispatcher.Invoke(() => {
                    switch (action)
                    {
                        case Toaster.CallAction.Answer:
                            // The last argument true answers with video; the AnswerAsAudio case
                            // below passes false to answer the video call with audio only.
                            Meta.Calls.AnswerVideoCall(callID, pieces[0], pieces[1], true);
                            break;
                        case Toaster.CallAction.AnswerAsAudio:
                            Meta.Calls.AnswerVideoCall(callID, pieces[0], pieces[1], false);
                            break;
                        case Toaster.CallAction.Reject:
                            Meta.Calls.RejectCall(callID);
                            break;
                    }
                });
            }
        }

        private void Toaster_UpdateToastClicked(Toaster.UpdateAction action)
        {
            // switch to ui thread
            App.Self.Dispatcher.Invoke(() => {
                // Any other action value raises nothing.
                switch (action)
                {
                    case Toaster.UpdateAction.Update:
                        UpdateNotified?.Invoke(true);
                        break;
                    case Toaster.UpdateAction.Postpone:
                        UpdateNotified?.Invoke(false);
                        break;
                }
            });
        }

        private void Toaster_SummaryClicked()
        {
            // switch to ui thread
            App.Self.Dispatcher.Invoke(() => {
                // open and focus main window
                if (Application.Current.MainWindow is MainWindow window)
                {
                    // The main window is shown, switched to the Inbox pane and then activated to
                    // bring it forward.
                    window.Show();
                    window.OpenPane(MainWindow.Pane.Inbox);
                    window.Activate();
                }
            });
        }

        private void Toaster_ConnectionFailureClicked(bool reconnectionRequested)
        {
            // A click that does not request reconnection does nothing.
            if (reconnectionRequested)
            {
                // switch to ui thread
                App.Self.Dispatcher.Invoke(() => {
                    // reconnect from the main window
                    if (Application.Current.MainWindow is MainWindow window)
                    {
                        window.Reconnect();
                    }
                });
            }
        }

        private void Toaster_MissedCallToastClicked(string data, Toaster.MissedCallAction action)
        {
            // Entries that do not parse or are no longer in the call log are ignored.
            if (long.TryParse(data, out long logEntryID))
            {
                CallInfo info = Meta.Core.CallLog.GetCall(logEntryID);
                if (info != null)
                {
                    // switch to ui thread
                    App.Self.Dispatcher.Invoke(() => {
                        switch (action)
                        {
                            case Toaster.MissedCallAction.View:
                                Meta.Windows.OpenCall(info.ID);
                                break;
                            case Toaster.MissedCallAction.CallBack:
                                // Calling back first marks the log entry checked and refreshes the
                                // missed count, then places a call of the same kind, video when
                                // the missed call was video.
                                Meta.Calls.CheckLogEntry(info.ID, true);
                                Meta.Calls.RefreshMissedCount();
                                CallHelper.Call(info.User.URI, info.User.Community, info.Type == CallType.Video);
                                break;
                            case Toaster.MissedCallAction.Voicemail:
                                // Voicemail opens the chat in record-voicemail mode; Textback
                                // below opens the same chat normally.
                                Meta.Windows.OpenChat(info.User.URI, info.User.Community, ChatWindow.ChatLaunchAction.RecordVoicemail);
                                break;
                            case Toaster.MissedCallAction.Textback:
                                Meta.Windows.OpenChat(info.User.URI, info.User.Community);
                                break;
                        }
                    });
                }
            }
        }

        private void Toaster_MissedCallToastDismissed(string data)
        {
            if (long.TryParse(data, out long logEntryID))
            {
                CallInfo info = Meta.Core.CallLog.GetCall(logEntryID);
                if (info != null)
                {
                    // switch to ui thread
                    App.Self.Dispatcher.Invoke(() => {
                        // Dismissing marks the entry checked and refreshes the missed count, as
                        // Call back does, without placing a call.
                        Meta.Calls.CheckLogEntry(info.ID, true);
                        Meta.Calls.RefreshMissedCount();
                    });
                }
            }
        }
    }
}
