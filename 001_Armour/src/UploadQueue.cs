/*
 * Sends queued uploads one at a time on a background task that runs only between OnConnect and
 * OnDisconnect. Add enqueues an item and wakes the runner. The runner takes the head item without
 * removing it, starts its upload through Meta.Files, then waits for OnSent before it dequeues. The
 * queue outlives connections, so an item that is never confirmed stays at the head for the next
 * runner; the token and events are replaced on each Start.
 */
namespace Armour
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;

    public class UploadQueue : IDisposable
    {
        #region Fields

        /// <summary>
        /// Null while no runner exists; Start and Stop use it as the running flag, so a repeated
        /// OnConnect does not start a second runner.
        /// </summary>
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
            // Wakes a runner that is blocked because the queue was empty.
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
            if (this.cancellation == null)
            {
                this.cancellation = new CancellationTokenSource();
                // The new runner gets new signals, so signals left from Stop or from an earlier
                // connection cannot release it early, and a runner still waking from Stop keeps
                // its own and cannot take the new runner's.
                this.queueSentEvent = new AutoResetEvent(false);
                this.queueAddedEvent = new AutoResetEvent(false);
                var token = this.cancellation.Token;
                var sentEvent = this.queueSentEvent;
                var addedEvent = this.queueAddedEvent;
                // The runner gets copies of the token and events, so it keeps this connection's
                // set after a later Start replaces the fields.
                Task.Run(() => this.QueueRunner(token, sentEvent, addedEvent));
            }
        }

        void Stop()
        {
            if (this.cancellation != null)
            {
                this.cancellation.Cancel();
                // Setting both events releases the runner from whichever wait it is in, so it can
                // see the cancellation and exit.
                this.queueSentEvent.Set();
                this.queueAddedEvent.Set();
                this.cancellation.Dispose();
                this.cancellation = null;
            }
        }

        void QueueRunner(CancellationToken cancel, AutoResetEvent queueSentEvent, AutoResetEvent queueAddedEvent)
        {
            while (true)
            {
                if (cancel.IsCancellationRequested)
                {
                    break;
                }
                if (this.queue.Count > 0)
                {
                    // Peeking leaves the item queued until it is confirmed; if the start call
                    // returns false, the item stays at the head and is tried again on the next
                    // pass.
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
                            queueSentEvent.WaitOne();
                            // Discards any extra Set that came in after the wait returned, so one
                            // OnSent confirms only one upload.
                            queueSentEvent.Reset();
                            // When Stop caused the wake-up, the unconfirmed item is left queued
                            // instead of being dequeued.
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
                    // After waking, the loop checks cancellation and the count again.
                    queueAddedEvent.WaitOne();
                    queueAddedEvent.Reset();
                }
            }
        }

        #endregion

        #region Post data

        /// <summary>
        /// The item passed to Meta.Files; IsGroup chooses the room upload call.
        /// </summary>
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

        /// <summary>
        /// The finalizer passes false, so only the disposed flag is set and no other object is
        /// touched.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Cancels and wakes a running runner first
                    this.Stop();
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
