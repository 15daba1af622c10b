/*
 * Records a short audio note inside a user control and reports the outcome to its host through two
 * events: Ready carries the path of a saved .m4a file, and Cancelled means there is no file. Start
 * creates and starts an AudioRecorder and turns on a 250 ms dispatcher timer that shows elapsed
 * time. Stop, the send and cancel buttons, and an active call all stop that recorder. A non-null
 * recorder field is the shared sign that a recording is in progress.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Armour.Core;
using Armour.Interop;

namespace Armour
{
    public partial class AudioNote : UserControl
    {
        /// <summary>
        /// Non-null from the start of Start until Stop clears it; the button handlers and the call
        /// handler test it to tell whether a recording is live.
        /// </summary>
        private AudioRecorder recorder;
        private System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Moment recording began; null when not recording, which makes Timer_Tick blank the label.
        /// </summary>
        private DateTimeOffset? start;

        public event Action<string> Ready;
        public event Action Cancelled;

        public AudioNote()
        {
            InitializeComponent();
            Loaded += AudioNote_Loaded;
            Unloaded += AudioNote_Unloaded;
            timer = new System.Windows.Threading.DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(250),
                IsEnabled = false
            };
            timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Repeated calls while recording are ignored. If Init fails, the recorder is disposed and
        /// dropped so a later Start can try again.
        /// </summary>
        public async void Start()
        {
            if (recorder == null)
            {
                // Assigned before the first await, so a second Start arriving while Init is still
                // pending sees a recorder and returns.
                recorder = new AudioRecorder();
                if (await recorder.Init())
                {
                    await recorder.Start();
                    start = DateTimeOffset.Now;
                    timerText.Text = string.Empty;
                    timer.IsEnabled = true;
                }
                else
                {
                    recorder.Dispose();
                    recorder = null;
                }
            }
        }

        public async void Stop()
        {
            if (recorder != null)
            {
                await recorder.Stop();
                timer.IsEnabled = false;
                start = null;
                timerText.Text = string.Empty;
                recorder.Dispose();
                recorder = null;
            }
        }

        private async void Send_Click(object sender, RoutedEventArgs e)
        {
            // if in this state, allow closing to complete
            if (recorder != null)
            {
                // stop recorder and collect the file
                string outputPath = Path.Combine(Meta.AppFolderUpload, DateTimeOffset.Now.ToString("yyyy_MM_dd__HH_mm_ss") + ".m4a");
                // Stop runs before Save, which writes to the upload folder under a file name built
                // from the current local time, to the second.
                await recorder.Stop();
                if (await recorder.Save(outputPath))
                {
                    Ready?.Invoke(outputPath);
                }
                else
                {
                    Cancelled?.Invoke();
                }
            }
            else
            {
                // No recording is in progress (never started, or Init failed), so the host is
                // simply told to close via Cancelled.
                Cancelled?.Invoke();
            }
        }

        private async void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (recorder != null)
            {
                await recorder.Stop();
            }
            Cancelled?.Invoke();
        }

        private void AudioNote_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed only while loaded and removed on Unloaded, so the long-lived core handler
            // stops calling into a control that has left the visual tree.
            Meta.Core.Handler.OnCallActive += CoreHandler_OnCallActive;
        }

        private void AudioNote_Unloaded(object sender, RoutedEventArgs e)
        {
            Meta.Core.Handler.OnCallActive -= CoreHandler_OnCallActive;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (start != null)
            {
                TimeSpan duration = DateTimeOffset.Now - start.Value;
                // Under a quarter second the label stays blank; at 75 seconds elapsed it reads
                // 01:15.
                if (duration.TotalSeconds > 0.25)
                {
                    timerText.Text = duration.ToString(@"mm\:ss");
                    return;
                }
            }
            timerText.Text = string.Empty;
        }

        /// <summary>
        /// Any call becoming active ends the note as if Cancel were pressed: the recording is
        /// stopped and Cancelled raised.
        /// </summary>
        private void CoreHandler_OnCallActive(int callId, bool hasLocalVideo, bool hasRemoteVideo, VideoRotationAngle rotation, DeviceCameraType cameraType)
        {
            // switch to ui thread
            Dispatcher.Invoke(async () => {
                if (recorder != null)
                {
                    await recorder.Stop();
                }
                Cancelled?.Invoke();
            });
        }
    }
}
