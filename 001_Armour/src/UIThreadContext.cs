using System;
using System.Threading;

namespace Armour
{
    /// <summary>
    /// The UI thread a manager was started on. Core events arrive on core threads; what they
    /// raise for the windows is posted to this thread.
    /// </summary>
    public class UIThreadContext
    {
        private SynchronizationContext context = null;
        private Thread thread = null;

        /// <summary>
        /// Remembers the calling thread, when it has a synchronisation context (the UI thread).
        /// </summary>
        public void Capture()
        {
            if (SynchronizationContext.Current != null)
            {
                context = SynchronizationContext.Current;
                thread = Thread.CurrentThread;
            }
        }

        /// <summary>
        /// Runs the action on the captured thread: at once when there is none or it is the
        /// current one, else posted to it.
        /// </summary>
        public void Raise(Action action)
        {
            if (context == null || Thread.CurrentThread == thread)
            {
                action();
            }
            else
            {
                context.Post(_ => action(), null);
            }
        }
    }
}
