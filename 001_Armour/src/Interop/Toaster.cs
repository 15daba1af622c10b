/*
 * Shows Windows toast notifications for messages, group chats, invites, calls, updates, connection
 * failures and missed calls, and turns their later activations and dismissals back into typed
 * events. The Show methods load XML from ToastTemplates into a ToastNotification, subscribe its
 * Activated and Dismissed handlers, add it to the tracked list and show it through the single
 * notifier created for the app ID. Text and group toasts first pass through DoMessageCount, which
 * replaces a burst of them with one updatable summary toast. Activation arguments arrive through
 * RaiseActivation, and user dismissals go through Toast_Dismissed into RaiseDismissal; both parse
 * the launch string into type, data and action and dispatch to the matching event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;
using Windows.Foundation.Collections;
using Windows.Foundation;

namespace Armour.Interop
{
    public class Toaster
    {
        /// <summary>
        /// Shared tag for audio and video call toasts, so CancelCall can find every call toast by
        /// tag alone.
        /// </summary>
        private const String CallID = "ActiveCall";

        /// <summary>
        /// Result of a missed-call activation. An unrecognised or missing action string maps to
        /// View.
        /// </summary>
        public enum MissedCallAction
        {
            View,
            CallBack,
            Voicemail,
            Textback
        }

        /// <summary>
        /// Result of a call activation. An unrecognised action maps to Reject, and AnswerAsAudio is
        /// produced only for video calls.
        /// </summary>
        public enum CallAction
        {
            Answer,
            AnswerAsAudio,
            Reject
        }

        /// <summary>
        /// Result of a group-invite activation. Any action other than accept or decline maps to
        /// Postpone.
        /// </summary>
        public enum GroupInviteAction
        {
            Accept,
            Decline,
            Postpone
        }

        public enum UpdateAction
        {
            Update,
            Postpone
        }

        /// <summary>
        /// The events fire only from RaiseActivation and RaiseDismissal, with the data field parsed
        /// from the launch string. The string arguments after data carry the reply text, which is
        /// null when no replyInput entry was supplied.
        /// </summary>
        public event Action<string> TextToastClicked;
        public event Action<string, string> TextToastWithReplyClicked;
        public event Action<string> TextToastDismissed;

        public event Action<string> GroupToastClicked;
        public event Action<string, string> GroupToastWithReplyClicked;
        public event Action<string> GroupToastDismissed;

        public event Action<string, GroupInviteAction> GroupInviteToastClicked;

        public event Action<string, CallAction> AudioCallToastClicked;
        public event Action<string, CallAction> VideoCallToastClicked;

        public event Action<UpdateAction> UpdateToastClicked;

        public event Action SummaryClicked;

        /// <summary>
        /// True only when the action was "reconnect".
        /// </summary>
        public event Action<bool> ConnectionFailureClicked;

        public event Action<string, MissedCallAction> MissedCallToastClicked;
        public event Action<string> MissedCallToastDismissed;

        private readonly ToastNotifier notifier;
        private readonly string appID;
        private readonly string resourceURI;
        private readonly string appName;

        /// <summary>
        /// Times of the two most recent counted text or group toast requests, older first. Both
        /// start at the default DateTimeOffset, so the first two requests are always shown
        /// normally.
        /// </summary>
        private readonly DateTimeOffset[] toastTimes = new DateTimeOffset[2];
        private const string SummaryToastTag = "txSummary";
        /// <summary>
        /// Number of messages folded into the summary toast since the last summary activation.
        /// Ordinary toasts never reset it.
        /// </summary>
        private int summaryCount;

        /// <summary>
        /// Toasts shown by this instance and not yet activated or dismissed by the user; Stop and
        /// CancelCall hide them from here. Activations and dismissals change it from the
        /// notification thread, so it is used under its own lock.
        /// </summary>
        private List<ToastNotification> toasts = new List<ToastNotification>();
        /// <summary>
        /// Set by DoMessageCount after ShowMessageSummary returns, so inside ShowMessageSummary it
        /// still describes the previous counted request.
        /// </summary>
        private bool lastToastWasSummary;

        public Toaster(string appShellID, string resPath, string applicationName)
        {
            this.appID = appShellID;
            this.resourceURI = new System.Uri(resPath).AbsoluteUri;
            this.appName = applicationName;
            this.notifier = ToastNotificationManager.CreateToastNotifier(appID);
        }

        /// <summary>
        /// Hides every tracked toast and ignores a failing Hide so that the rest are still hidden.
        /// The list itself is left as it is.
        /// </summary>
        public void Stop()
        {
            if (notifier == null)
            {
                return;
            }

            lock (toasts)
            {
                foreach (ToastNotification toast in toasts)
                {
                    try
                    {
                        this.notifier.Hide(toast);
                    }
                    catch
                    {
                    }
                }
            }
        }

        #region Toasters

        /// <summary>
        /// Returns without showing anything when DoMessageCount folds this message into the
        /// summary. Otherwise the toast expires from the notification center after one hour.
        /// </summary>
        public void ShowText(string caption, string message, string uri, string avatar)
        {
            if (DoMessageCount())
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ToastTemplates.Text(caption, message, uri, avatar));

                var toast = new ToastNotification(doc) { ExpirationTime = DateTimeOffset.Now.AddHours(1) };

                toast.Activated += Toast_Activated;
                toast.Dismissed += Toast_Dismissed;
                lock (toasts) toasts.Add(toast);

                this.notifier.Show(toast);
            }
        }

        /// <summary>
        /// Same flow as ShowText. The template receives data instead of a uri, and an activation
        /// carrying a replyInput value is reported through TextToastWithReplyClicked.
        /// </summary>
        public void ShowTextWithReply(string caption, string message, string data, string avatar)
        {
            if (DoMessageCount())
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ToastTemplates.TextWithReply(caption, message, data, avatar));

                var toast = new ToastNotification(doc) { ExpirationTime = DateTimeOffset.Now.AddHours(1) };

                toast.Activated += Toast_Activated;
                toast.Dismissed += Toast_Dismissed;
                lock (toasts) toasts.Add(toast);

                this.notifier.Show(toast);
            }
        }

        /// <summary>
        /// Counted like text toasts. The avatar is always the group.png file under the resource
        /// folder.
        /// </summary>
        public void ShowGroup(string caption, string message, string uri)
        {
            if (DoMessageCount())
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ToastTemplates.Group(caption, message, uri, resourceURI + "group.png"));

                var toast = new ToastNotification(doc) { ExpirationTime = DateTimeOffset.Now.AddHours(1) };

                toast.Activated += Toast_Activated;
                toast.Dismissed += Toast_Dismissed;
                lock (toasts) toasts.Add(toast);

                this.notifier.Show(toast);
            }
        }

        public void ShowGroupWithReply(string caption, string message, string data)
        {
            if (DoMessageCount())
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ToastTemplates.GroupWithReply(caption, message, data, resourceURI + "group.png"));

                var toast = new ToastNotification(doc) { ExpirationTime = DateTimeOffset.Now.AddHours(1) };

                toast.Activated += Toast_Activated;
                toast.Dismissed += Toast_Dismissed;
                lock (toasts) toasts.Add(toast);

                this.notifier.Show(toast);
            }
        }

        /// <summary>
        /// Invites skip DoMessageCount, so they are always shown and never folded into the summary.
        /// </summary>
        public void ShowGroupInvite(string caption, string message, string data)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ToastTemplates.GroupInvite(caption, message, data));

            var toast = new ToastNotification(doc) { ExpirationTime = DateTimeOffset.Now.AddHours(1) };

            toast.Activated += Toast_Activated;
            toast.Dismissed += Toast_Dismissed;
            lock (toasts) toasts.Add(toast);

            this.notifier.Show(toast);
        }

        /// <summary>
        /// With no avatar given, preview.png from the resource folder is used. The CallID tag lets
        /// CancelCall remove this toast, and it expires after five minutes.
        /// </summary>
        public void ShowAudioCall(string caption, string message, string uri, string avatar)
        {
            if (string.IsNullOrEmpty(avatar))
                avatar = resourceURI + "preview.png";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ToastTemplates.AudioCall(caption, message, uri, resourceURI, avatar));

            var toast = new ToastNotification(doc) { Tag = CallID, ExpirationTime = DateTimeOffset.Now.AddMinutes(5) };

            toast.Activated += Toast_Activated;
            toast.Dismissed += Toast_Dismissed;
            lock (toasts) toasts.Add(toast);

            this.notifier.Show(toast);
        }

        /// <summary>
        /// Same as ShowAudioCall, but its activation can also yield AnswerAsAudio.
        /// </summary>
        public void ShowVideoCall(string caption, string message, string uri, string avatar)
        {
            if (string.IsNullOrEmpty(avatar))
                avatar = resourceURI + "preview.png";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ToastTemplates.VideoCall(caption, message, uri, resourceURI, avatar));

            var toast = new ToastNotification(doc) { Tag = CallID, ExpirationTime = DateTimeOffset.Now.AddMinutes(5) };

            toast.Activated += Toast_Activated;
            toast.Dismissed += Toast_Dismissed;
            lock (toasts) toasts.Add(toast);

            this.notifier.Show(toast);
        }

        /// <summary>
        /// Kept for one day. Its activation reports only the action, since RaiseActivation ignores
        /// the data field for updates.
        /// </summary>
        public void ShowUpdate(string caption, string message, string version)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ToastTemplates.Update(caption, message, version));

            var toast = new ToastNotification(doc) { ExpirationTime = DateTimeOffset.Now.AddDays(1) };

            toast.Activated += Toast_Activated;
            toast.Dismissed += Toast_Dismissed;
            lock (toasts) toasts.Add(toast);

            this.notifier.Show(toast);
        }

        /// <summary>
        /// The only Show method that swallows an exception from notifier.Show. The toast has
        /// already been added to the tracked list at that point and stays there.
        /// </summary>
        public void ShowMessage(string caption, string message)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ToastTemplates.Message(caption, message));

            var toast = new ToastNotification(doc) { ExpirationTime = DateTimeOffset.Now.AddHours(1) };

            toast.Activated += Toast_Activated;
            toast.Dismissed += Toast_Dismissed;
            lock (toasts) toasts.Add(toast);

            try
            {
                this.notifier.Show(toast);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the summary text from summaryCount, e.g. 1 gives "You have a new message." and 3
        /// gives "You have 3 new messages.". At the start of a burst (lastToastWasSummary false),
        /// an old summary left in the history is removed and a new toast is shown. Later in the
        /// same burst, the existing toast's "txmsg" binding is updated in place, and a new toast is
        /// shown only if that update fails.
        /// </summary>
        public void ShowMessageSummary()
        {
            var data = new NotificationData();

            if (summaryCount > 1)
                data.Values["txmsg"] = string.Format("You have {0} new messages.", summaryCount);
            else
                data.Values["txmsg"] = "You have a new message.";

            // Queries the history for this app ID, so a summary from an earlier burst is replaced
            // instead of being left beside the new one.
            if (!lastToastWasSummary && ToastNotificationManager.History.GetHistory(appID).Any(t => t.Tag == SummaryToastTag))
            {
                ToastNotificationManager.History.Remove(SummaryToastTag);
            }

            {
                // The short-circuit skips Update at the start of a burst, so a stale summary is
                // never updated there.
                if (!lastToastWasSummary || this.notifier.Update(data, SummaryToastTag) != NotificationUpdateResult.Succeeded)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(ToastTemplates.DynamicMessage(appName));

                    var toast = new ToastNotification(doc) { Data = data, Tag = SummaryToastTag, ExpirationTime = DateTimeOffset.Now.AddHours(1) };

                    toast.Activated += Toast_Activated;
                    toast.Dismissed += Toast_Dismissed;
                    lock (toasts) toasts.Add(toast);

                    this.notifier.Show(toast);
                }
            }
        }
        /// <summary>
        /// Not counted. Its activation reports whether the chosen action was "reconnect".
        /// </summary>
        public void ShowConnectionFailure(String caption, String message)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ToastTemplates.ConnectionFailure(caption, message));

            var toast = new ToastNotification(doc) { ExpirationTime = DateTimeOffset.Now.AddHours(1) };

            toast.Activated += Toast_Activated;
            toast.Dismissed += Toast_Dismissed;
            lock (toasts) toasts.Add(toast);

            this.notifier.Show(toast);
        }

        /// <summary>
        /// SuppressPopup places the toast straight into the notification center without a popup. It
        /// is kept for one day, and allowReply is passed on to the template.
        /// </summary>
        public void ShowMissedCall(string caption, string message, string uri, string avatar, bool allowReply)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ToastTemplates.MissedCall(caption, message, uri, resourceURI, avatar, allowReply));

            var toast = new ToastNotification(doc) { SuppressPopup = true, ExpirationTime = DateTimeOffset.Now.AddDays(1) };

            toast.Activated += Toast_Activated;
            toast.Dismissed += Toast_Dismissed;
            lock (toasts) toasts.Add(toast);

            this.notifier.Show(toast);
        }

        /// <summary>
        /// Iterates over a copy because the matching toasts are removed from the tracked list
        /// inside the loop. A toast the system has already removed may make Hide throw; it is
        /// still untracked and the rest are hidden.
        /// </summary>
        public void CancelCall()
        {
            // The whole scan runs under the list lock, so activation or dismissal handlers on the
            // notification thread cannot change the list mid-loop. Toasts without the CallID tag
            // are left tracked and visible.
            lock (toasts)
            {
                if (toasts.Count > 0)
                {
                    var toastsToRemove = new List<ToastNotification>(toasts);
                    foreach (var toast in toastsToRemove)
                    {
                        if (toast.Tag == CallID)
                        {
                            try
                            {
                                this.notifier.Hide(toast);
                            }
                            catch
                            {
                            }
                            toasts.Remove(toast);
                        }
                    }

                    toastsToRemove.Clear();
                }
            }
        }

        #endregion

        #region Raise / Dismissal events

        /// <summary>
        /// Does nothing for a null or empty string or for an unknown or missing type, because a
        /// null switch value matches no case. Reply text is read from the "replyInput" entry of
        /// input; when input is null or lacks that key, null is passed on.
        /// </summary>
        public void RaiseActivation(string args, Dictionary<string, string> input = null)
        {
            if (!String.IsNullOrEmpty(args))
            {
                var para = ParseLaunchString(args);

                switch (para.Item1)
                {
                    case "text":
                        DoTextToastActivation(para.Item2);
                        break;
                    case "textWithReply":
                        string replyIn;
                        if (input != null && input.TryGetValue("replyInput", out replyIn))
                            DoTextWithReplyToastActivation(para.Item2, replyIn);
                        else
                            DoTextWithReplyToastActivation(para.Item2, null);
                        break;
                    case "group":
                        DoGroupToastActivation(para.Item2);
                        break;
                    case "groupWithReply":
                        string replyIn2;
                        if (input != null && input.TryGetValue("replyInput", out replyIn2))
                            DoGroupWithReplyToastActivation(para.Item2, replyIn2);
                        else
                            DoGroupWithReplyToastActivation(para.Item2, null);
                        break;
                    case "groupInvite":
                        DoGroupInviteToastActivation(para.Item2, para.Item3);
                        break;
                    case "audioCall":
                        DoAudioCallToastActivation(para.Item2, para.Item3);
                        break;
                    case "videoCall":
                        DoVideoCallToastActivation(para.Item2, para.Item3);
                        break;
                    case "update":
                        DoUpdateToastActivation(para.Item3);
                        break;
                    case "summary":
                        DoSummaryToastActivation();
                        break;
                    case "connfail":
                        DoConnectionFailureToastActivation(para.Item3);
                        break;
                    case "missedCall":
                        DoMissedCallToastActivation(para.Item2, para.Item3);
                        break;
                    // Plain message toasts have no activation event.
                    case "message":
                        break;
                }
            }
        }

        /// <summary>
        /// Only text, group and missed-call toasts have dismissal events. The reply variants share
        /// the event of their plain kind.
        /// </summary>
        public void RaiseDismissal(string args)
        {
            if (!String.IsNullOrEmpty(args))
            {
                var para = ParseLaunchString(args);

                switch (para.Item1)
                {
                    case "text":
                    case "textWithReply":
                        DoTextToastDismissal(para.Item2);
                        break;
                    case "group":
                    case "groupWithReply":
                        DoGroupToastDismissal(para.Item2);
                        break;
                    case "missedCall":
                        DoMissedCallToastDismissal(para.Item2);
                        break;
                }
            }
        }

        #endregion

        #region Summary

        /// <summary>
        /// Returns false when this request is the third within ten seconds. Example: requests at 0
        /// s, 2 s and 4 s; at 4 s the cutoff is -6 s, both stored times pass, so summaryCount rises
        /// and the summary is shown instead. A request at 20 s then shows normally, because the
        /// stored times 2 s and 4 s are older than 10 s.
        /// </summary>
        private bool DoMessageCount()
        {
            var showMessage = true;

            var currentToastTime = DateTimeOffset.Now;
            var compareTime = currentToastTime.AddSeconds(-10);
            if (toastTimes[0] >= compareTime && toastTimes[1] >= compareTime)
            {
                // Incremented before ShowMessageSummary so the summary text already includes this
                // message.
                summaryCount += 1;
                ShowMessageSummary();
                lastToastWasSummary = true;
                showMessage = false;
            }
            else
            {
                lastToastWasSummary = false;
            }

            // Shifted on every call, including folded ones, so a continuous stream keeps producing
            // summaries.
            toastTimes[0] = toastTimes[1];
            toastTimes[1] = currentToastTime;

            return showMessage;
        }

        #endregion

        #region Toast activation

        /// <summary>
        /// Reads a form-encoded launch string. For example,
        /// "type=audioCall&amp;data=42&amp;action=answer" gives ("audioCall", "42", "answer"). A
        /// missing name leaves its value null, other names are ignored, and a repeated name keeps
        /// the last value.
        /// </summary>
        private (string Type, string Data, string Action) ParseLaunchString(string sourceData)
        {
            string type = null;
            string data = null;
            string action = null;

            if (!string.IsNullOrEmpty(sourceData))
            {
                Windows.Foundation.WwwFormUrlDecoder decoder = new Windows.Foundation.WwwFormUrlDecoder(sourceData);
                foreach (var val in decoder)
                {
                    switch (val.Name)
                    {
                        case "type":
                            type = val.Value;
                            break;
                        case "data":
                            data = val.Value;
                            break;
                        case "action":
                            action = val.Value;
                            break;
                    }
                }
            }

            return (type, data, action);
        }

        private void DoTextToastActivation(String data)
        {
            TextToastClicked?.Invoke(data);
        }

        private void DoTextWithReplyToastActivation(String data, String input)
        {
            TextToastWithReplyClicked?.Invoke(data, input);
        }

        private void DoTextToastDismissal(String data)
        {
            TextToastDismissed?.Invoke(data);
        }

        private void DoGroupToastActivation(String data)
        {
            GroupToastClicked?.Invoke(data);
        }

        private void DoGroupWithReplyToastActivation(String data, String input)
        {
            GroupToastWithReplyClicked?.Invoke(data, input);
        }

        private void DoGroupToastDismissal(String data)
        {
            GroupToastDismissed?.Invoke(data);
        }

        /// <summary>
        /// Also receives null when no action was clicked, which gives Postpone.
        /// </summary>
        private void DoGroupInviteToastActivation(String data, string actionData)
        {
            GroupInviteAction action = GroupInviteAction.Postpone;
            if (actionData == "accept")
                action = GroupInviteAction.Accept;
            else if (actionData == "decline")
                action = GroupInviteAction.Decline;

            GroupInviteToastClicked?.Invoke(data, action);
        }

        /// <summary>
        /// Only "answer" accepts the call. A plain click with no action, or any other value, is
        /// reported as Reject.
        /// </summary>
        private void DoAudioCallToastActivation(String data, string actionData)
        {
            var action = CallAction.Reject;
            if (actionData == "answer")
                action = CallAction.Answer;

            AudioCallToastClicked?.Invoke(data, action);
        }

        private void DoVideoCallToastActivation(String data, string actionData)
        {
            var action = CallAction.Reject;
            if (actionData == "answer")
                action = CallAction.Answer;
            else if (actionData == "audioOnly")
                action = CallAction.AnswerAsAudio;

            VideoCallToastClicked?.Invoke(data, action);
        }

        /// <summary>
        /// Anything other than "update", including null, is reported as Postpone.
        /// </summary>
        private void DoUpdateToastActivation(String actionData)
        {
            var action = UpdateAction.Postpone;
            if (actionData == "update")
                action = UpdateAction.Update;
            else if (actionData == "postpone")
                action = UpdateAction.Postpone;

            UpdateToastClicked?.Invoke(action);
        }

        /// <summary>
        /// The counter is reset after handlers run, so a handler still sees the folded count.
        /// </summary>
        private void DoSummaryToastActivation()
        {
            SummaryClicked?.Invoke();
            summaryCount = 0;
        }

        private void DoConnectionFailureToastActivation(String actionData)
        {
            ConnectionFailureClicked?.Invoke(actionData == "reconnect");
        }

        /// <summary>
        /// A click on the toast body carries no action and falls to default, which gives View.
        /// </summary>
        private void DoMissedCallToastActivation(String data, String actionData)
        {
            var action = MissedCallAction.View;

            switch (actionData)
            {
                case "callback":
                    action = MissedCallAction.CallBack;
                    break;
                case "voicemail":
                    action = MissedCallAction.Voicemail;
                    break;
                case "textback":
                    action = MissedCallAction.Textback;
                    break;
                default:
                    action = MissedCallAction.View;
                    break;
            }

            MissedCallToastClicked?.Invoke(data, action);
        }

        private void DoMissedCallToastDismissal(String data)
        {
            MissedCallToastDismissed?.Invoke(data);
        }

        /// <summary>
        /// Only stops tracking the toast, so Stop and CancelCall no longer hide it. No event is
        /// raised here; events come from RaiseActivation.
        /// </summary>
        private void Toast_Activated(ToastNotification sender, object args)
        {
            try
            {
                lock (toasts) toasts.Remove(sender);
            }
            catch
            {
            }
        }

        private void SummaryToast_Activated(ToastNotification sender, object args)
        {
            toasts.Remove(sender);
            summaryCount = 0;
        }

        /// <summary>
        /// Only user dismissals are reported, and they stop tracking the toast; timeouts and
        /// app-initiated hides are not.
        /// </summary>
        private void Toast_Dismissed(ToastNotification sender, ToastDismissedEventArgs args)
        {
            // The toast is untracked before the event is raised. Its own launch string is then
            // replayed through RaiseDismissal, so handlers receive the same data value as on
            // activation.
            if (args.Reason == ToastDismissalReason.UserCanceled)
            {
                lock (toasts) toasts.Remove(sender);
                RaiseDismissal(sender.ExtractLaunchString());
            }
        }

        #endregion
    }
}
