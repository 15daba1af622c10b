using System;
using System.Threading;

using Microsoft.Extensions.DependencyInjection;
using Armour.Core;
using Armour.Interfaces;

namespace Armour
{
    /// <summary>
    /// Places, answers, rejects and ends calls through the core's SIP agent, plays the call tones,
    /// shows the call notifications and keeps the call log's missed count. Core call events are
    /// handled on the UI thread once Start has run there.
    /// </summary>
    public class CallManager
    {
        /// <summary>
        /// Raised when entries of the call log were added, checked or the missed count changed.
        /// </summary>
        public event Action CallListChanged;

        /// <summary>
        /// The call in progress (placed, answered or connected); null when there is none.
        /// </summary>
        public int? CurrentCallID { get; private set; } = null;

        /// <summary>
        /// A call asked for while calls were offline; placed once SIP connects.
        /// </summary>
        private (string user, string community, bool isVideo)? queuedCall = null;

        private int missedCount = -1;
        private readonly UIThreadContext ui = new UIThreadContext();

        public CallManager()
        {
            Meta.Core.Handler.OnIncomingCall += CoreHandler_OnIncomingCall;
            Meta.Core.Handler.OnCallActive += CoreHandler_OnCallActive;
            Meta.Core.Handler.OnCallEnded += CoreHandler_OnCallEnded;
            Meta.Core.Handler.OnSIPConnectionState += CoreHandler_OnSIPConnectionState;
        }

        public void Start()
        {
            ui.Capture();

            RefreshMissedCount();
        }

        /// <summary>
        /// Places an outgoing call; false when it could not be started (a call is already in
        /// progress or the core refused it).
        /// </summary>
        public bool Call(string user, string community, bool video)
        {
            if (CurrentCallID.HasValue)
            {
                return false;
            }

            var callID = Meta.Core.SIP.Call(new UserData(user, community), video && Meta.Settings.HasVideoCalls);
            if (callID < 0)
            {
                Meta.Log("Call could not be placed");
                return false;
            }

            CurrentCallID = callID;
            PlayTone(SoundType.Calling);

            // The call log holds the new outgoing entry
            CallListChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Keeps the call until calls are connected, then places it. A later request replaces an
        /// earlier one that is still waiting.
        /// </summary>
        public void QueueCall(string user, string community, bool isVideo = false)
        {
            if (Meta.Connect.IsSIPConnected)
            {
                Call(user, community, isVideo);
            }
            else
            {
                queuedCall = (user, community, isVideo);
            }
        }

        /// <summary>
        /// Ends the call in progress, if any.
        /// </summary>
        public void HangUp()
        {
            if (CurrentCallID.HasValue)
            {
                Meta.Core.SIP.HangUp(CurrentCallID.Value);
            }
        }

        public void AnswerAudioCall(int callID, string user, string community)
        {
            Answer(callID, user, community, false);
        }

        /// <summary>
        /// Answers a video call; with withVideo false (or video calls off) it is answered with
        /// audio only.
        /// </summary>
        public void AnswerVideoCall(int callID, string user, string community, bool withVideo)
        {
            Answer(callID, user, community, withVideo && Meta.Settings.HasVideoCalls);
        }

        public void RejectCall(int callID)
        {
            StopTone(SoundType.Ringing);
            Meta.Notifications.CancelCall();
            Meta.Core.SIP.Reject(callID);
        }

        /// <summary>
        /// Marks a call log entry as seen (or not seen).
        /// </summary>
        public void CheckLogEntry(long id, bool isChecked)
        {
            if (Meta.Core.CallLog.SetChecked(id, isChecked))
            {
                CallListChanged?.Invoke();
            }
        }

        /// <summary>
        /// Counts the missed calls not seen yet; the call list is told when the count changed.
        /// </summary>
        public void RefreshMissedCount()
        {
            var count = Meta.Core.CallLog.GetMissedCallCount();
            if (count != missedCount)
            {
                missedCount = count;
                CallListChanged?.Invoke();
            }
        }

        #region Event Handlers

        private void CoreHandler_OnIncomingCall(int callID, UserData caller, bool isVideo)
        {
            Meta.Log($"Incoming {(isVideo ? "video" : "audio")} call {callID}");
            Raise(() =>
            {
                PlayTone(SoundType.Ringing);
                if (isVideo && Meta.Settings.HasVideoCalls)
                {
                    Meta.Notifications.NotifyVideoCall(callID, caller);
                }
                else
                {
                    Meta.Notifications.NotifyAudioCall(callID, caller);
                }
            });
        }

        private void CoreHandler_OnCallActive(int callID, bool hasLocalVideo, bool hasRemoteVideo, VideoRotationAngle rotation, DeviceCameraType cameraType)
        {
            Raise(() =>
            {
                CurrentCallID = callID;
                StopTone(SoundType.Calling);
                StopTone(SoundType.Ringing);
                Meta.Notifications.CancelCall();
            });
        }

        private void CoreHandler_OnCallEnded(int callID, long callLogEntryID, bool isMissed)
        {
            Meta.Log($"Call {callID} ended{(isMissed ? " (missed)" : string.Empty)}");
            Raise(() =>
            {
                if (CurrentCallID == callID)
                {
                    CurrentCallID = null;
                }
                StopTone(SoundType.Calling);
                StopTone(SoundType.Ringing);
                Meta.Notifications.CancelCall();

                if (isMissed)
                {
                    CallInfo info = Meta.Core.CallLog.GetCall(callLogEntryID);
                    if (info != null)
                    {
                        // A text back needs messaging
                        Meta.Notifications.NotifyMissedCall(callLogEntryID, info.Type == CallType.Video, info.User, Meta.Connect.IsXMPPConnected);
                    }
                    RefreshMissedCount();
                }

                CallListChanged?.Invoke();
            });
        }

        private void CoreHandler_OnSIPConnectionState(AgentConnectionState state)
        {
            if (state == AgentConnectionState.Connected && queuedCall.HasValue)
            {
                var (user, community, isVideo) = queuedCall.Value;
                queuedCall = null;
                Raise(() => Call(user, community, isVideo));
            }
        }

        #endregion

        #region Private Methods

        private void Answer(int callID, string user, string community, bool withVideo)
        {
            StopTone(SoundType.Ringing);
            Meta.Notifications.CancelCall();
            if (Meta.Core.SIP.Answer(callID, withVideo))
            {
                CurrentCallID = callID;
            }
            else
            {
                Meta.Log($"Call {callID} from {user}@{community} could not be answered");
            }
        }

        private void PlayTone(SoundType sound)
        {
            App.Self?.Services.GetService<ISoundService>()?.Play(sound);
        }

        private void StopTone(SoundType sound)
        {
            App.Self?.Services.GetService<ISoundService>()?.Stop(sound);
        }

        // Core events arrive on core threads; tones and notifications belong to the UI thread
        private void Raise(Action action)
        {
            ui.Raise(action);
        }

        #endregion
    }
}
