namespace Armour
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;

    public class UploadQueue : IDisposable
    {
        #region Fields

        CancellationTokenSource cancellation;
        bool disposed = false;
        ConcurrentQueue<Upload> queue = new ConcurrentQueue<Upload>();
        AutoResetEvent queueSentEvent = new AutoResetEvent(false);
        AutoResetEvent queueAddedEvent = new AutoResetEvent(false);

        #endregion

        #region Object

        public UploadQueue()
        {
        }

        ~UploadQueue()
        {
            Dispose(false);
        }

        #endregion

        #region Methods

        public void Add(Upload upload)
        {
            this.queue.Enqueue(upload);
            // Set after Enqueue so the woken runner finds the item.
            this.queueAddedEvent.Set();
        }

        public void OnConnect()
        {
            this.Start();
        }

        public void OnDisconnect()
        {
            this.Stop();
        }

        public void OnSent()
        {
            this.queueSentEvent.Set();
        }

        void Start()
        {
            // Repeated connects start only one runner.
            if (this.cancellation == null)
            {
                this.cancellation = new CancellationTokenSource();
                // Clears signals left from Stop or from an earlier connection, so they cannot
                // release the new runner early.
                this.queueSentEvent.Reset();
                this.queueAddedEvent.Reset();
                Task.Run(() => this.QueueRunner(cancellation.Token));
            }
        }

        void Stop()
        {
            if (this.cancellation != null)
            {
                this.cancellation.Cancel();
                // Both events are set so a runner blocked on either one wakes and sees the
                // cancellation.
                this.queueSentEvent.Set();
                this.queueAddedEvent.Set();
                this.cancellation.Dispose();
                this.cancellation = null;
            }
        }

        void QueueRunner(CancellationToken cancel)
        {
            while (true)
            {
                if (cancel.IsCancellationRequested)
                {
                    break;
                }
                if (this.queue.Count > 0)
                {
                    // Peek rather than dequeue, so the item stays queued until it is confirmed. If
                    // the start call returns false, the same item is tried again on the next pass.
                    if (this.queue.TryPeek(out Upload upload))
                    {
                        bool success = false;
                        if (upload.IsGroup)
                        {
                            success = Meta.Files.StartRoomUpload(upload.TempUID, upload.FilePath);
                        }
                        else
                        {
                            success = Meta.Files.StartUpload(upload.TempUID, upload.FilePath);
                        }
                        if (success)
                        {
                            // Blocks until OnSent confirms the upload or Stop wakes it, so only
                            // one upload is in flight at a time.
                            this.queueSentEvent.WaitOne();
                            this.queueSentEvent.Reset();
                            // A wake from Stop is not a confirmation, so the item is left at the
                            // head and sent again after reconnect.
                            if (cancel.IsCancellationRequested)
                            {
                                break;
                            }
                            this.queue.TryDequeue(out Upload item);
                        }
                    }
                }
                else
                {
                    this.queueAddedEvent.WaitOne();
                    this.queueAddedEvent.Reset();
                }
            }
        }

        #endregion

        #region Post data

        public class Upload
        {
            #region Properties

            public string TempUID { get; set; }
            public string FilePath { get; set; }
            public bool IsGroup { get; set; }

            #endregion
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.queueSentEvent.Dispose();
                    this.queueAddedEvent.Dispose();
                    this.cancellation?.Dispose();
                }
                this.disposed = true;
            }
        }

        #endregion
    }
}
