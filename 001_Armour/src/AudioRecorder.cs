using System;
using System.IO;
using System.Threading.Tasks;
using NAudio.MediaFoundation;
using NAudio.Wave;

namespace Armour
{
    /// <summary>
    /// Records one audio note from the default input device into a temporary WAV file, and saves
    /// it as AAC in an MPEG-4 file. Use: Init, Start, Stop, then Save; Dispose deletes the
    /// temporary file.
    /// </summary>
    public class AudioRecorder : IDisposable
    {
        /// <summary>
        /// The wave mapper, which records from the input device Windows has as its default.
        /// </summary>
        private const int DefaultInputDevice = -1;

        private WaveInEvent waveIn;
        private WaveFileWriter writer;
        private string recordingPath;
        private bool isRecording;
        private TaskCompletionSource<bool> stopped;

        /// <summary>
        /// False when there is no input device or the recording cannot be prepared.
        /// </summary>
        public Task<bool> Init()
        {
            try
            {
                if (WaveInEvent.DeviceCount < 1)
                {
                    return Task.FromResult(false);
                }

                recordingPath = Path.Combine(Meta.AppFolderTemp, StringHelper.GenerateUUID() + ".wav");
                FileHelper.ValidateFolderForFile(recordingPath);

                waveIn = new WaveInEvent
                {
                    DeviceNumber = DefaultInputDevice,
                    WaveFormat = new WaveFormat(44100, 16, 1)
                };
                writer = new WaveFileWriter(recordingPath, waveIn.WaveFormat);

                waveIn.DataAvailable += WaveIn_DataAvailable;
                waveIn.RecordingStopped += WaveIn_RecordingStopped;

                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Meta.Log("Failed to prepare the audio recording: " + ex.Message);
                Dispose();
                return Task.FromResult(false);
            }
        }

        public Task Start()
        {
            if (waveIn != null && !isRecording)
            {
                try
                {
                    stopped = new TaskCompletionSource<bool>();
                    waveIn.StartRecording();
                    isRecording = true;
                }
                catch (Exception ex)
                {
                    // Nothing is recorded, so a later Save fails and the note is cancelled.
                    Meta.Log("Failed to start the audio recording: " + ex.Message);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Completes once the device has handed over its last data and the file is closed. Further
        /// calls return at once.
        /// </summary>
        public Task Stop()
        {
            if (isRecording)
            {
                isRecording = false;
                waveIn.StopRecording();
                return stopped.Task;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Encodes what was recorded into the given file. Needs Stop first; false when nothing was
        /// recorded or the encoding fails.
        /// </summary>
        public Task<bool> Save(string outputPath)
        {
            if (isRecording || recordingPath == null || writer != null)
            {
                return Task.FromResult(false);
            }

            return Task.Run(() =>
            {
                try
                {
                    FileHelper.ValidateFolderForFile(outputPath);

                    MediaFoundationApi.Startup();
                    using (var reader = new WaveFileReader(recordingPath))
                    {
                        if (reader.Length == 0)
                        {
                            return false;
                        }
                        MediaFoundationEncoder.EncodeToAac(reader, outputPath);
                    }
                    return File.Exists(outputPath);
                }
                catch (Exception ex)
                {
                    Meta.Log("Failed to save the audio recording: " + ex.Message);
                    return false;
                }
            });
        }

        public void Dispose()
        {
            if (waveIn != null)
            {
                waveIn.DataAvailable -= WaveIn_DataAvailable;
                waveIn.RecordingStopped -= WaveIn_RecordingStopped;
                waveIn.Dispose();
                waveIn = null;
            }

            writer?.Dispose();
            writer = null;

            if (recordingPath != null)
            {
                FileHelper.DeleteOrEnqueueForDeletion(recordingPath);
                recordingPath = null;
            }
        }

        /// <summary>
        /// Raised on the recording thread.
        /// </summary>
        private void WaveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            writer?.Write(e.Buffer, 0, e.BytesRecorded);
        }

        /// <summary>
        /// Closing the writer completes the WAV header, so the file can be read for Save.
        /// </summary>
        private void WaveIn_RecordingStopped(object sender, StoppedEventArgs e)
        {
            writer?.Dispose();
            writer = null;

            if (e.Exception != null)
            {
                Meta.Log("Audio recording stopped with an error: " + e.Exception.Message);
            }

            stopped?.TrySetResult(e.Exception == null);
        }
    }
}
