// Stand-in for ToastNotificationManager, ToastNotifier and ToastNotificationHistory of
// Windows.UI.Notifications, which have no net48 package here, with no Windows shell: the toasts
// shown are kept in memory per app id.
using System;
using System.Collections.Generic;

namespace Windows.UI.Notifications
{
    public static class ToastNotificationManager
    {
        internal static readonly object Sync = new object();

        /// <summary>
        /// The toasts shown and still in the history, per app id, oldest first.
        /// </summary>
        private static readonly Dictionary<string, List<ToastNotification>> shown = new Dictionary<string, List<ToastNotification>>();

        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier(applicationId ?? throw new ArgumentNullException(nameof(applicationId)));
        }

        public static ToastNotificationHistory History { get; } = new ToastNotificationHistory();

        /// <summary>
        /// The app's shown toasts, expired ones dropped. Called under Sync.
        /// </summary>
        internal static List<ToastNotification> ShownFor(string applicationId)
        {
            if (!shown.TryGetValue(applicationId, out var toasts))
            {
                toasts = new List<ToastNotification>();
                shown.Add(applicationId, toasts);
            }
            toasts.RemoveAll(t => t.IsExpired);
            return toasts;
        }

        /// <summary>
        /// Every app's list of shown toasts, expired ones dropped. Called under Sync.
        /// </summary>
        internal static IEnumerable<List<ToastNotification>> ShownForAll()
        {
            foreach (var applicationId in shown.Keys)
            {
                yield return ShownFor(applicationId);
            }
        }
    }

    /// <summary>
    /// Shows, hides and updates the toasts of one app id.
    /// </summary>
    public sealed class ToastNotifier
    {
        private readonly string applicationId;

        internal ToastNotifier(string applicationId)
        {
            this.applicationId = applicationId;
        }

        /// <summary>
        /// Puts the toast in the app's history; a shown toast with the same tag is replaced.
        /// </summary>
        public void Show(ToastNotification notification)
        {
            lock (ToastNotificationManager.Sync)
            {
                var toasts = ToastNotificationManager.ShownFor(applicationId);
                toasts.RemoveAll(t => t == notification || (notification.Tag.Length > 0 && t.Tag == notification.Tag));
                toasts.Add(notification);
            }
        }

        /// <summary>
        /// Takes a shown toast out of the history and raises its Dismissed with ApplicationHidden;
        /// a toast that is no longer shown is left alone.
        /// </summary>
        public void Hide(ToastNotification notification)
        {
            bool hidden;
            lock (ToastNotificationManager.Sync)
            {
                hidden = ToastNotificationManager.ShownFor(applicationId).Remove(notification);
            }

            if (hidden)
            {
                notification.RaiseDismissed(ToastDismissalReason.ApplicationHidden);
            }
        }

        /// <summary>
        /// Sets the given values in the data of the app's shown toast with this tag.
        /// </summary>
        public NotificationUpdateResult Update(NotificationData data, string tag)
        {
            lock (ToastNotificationManager.Sync)
            {
                var toast = ToastNotificationManager.ShownFor(applicationId).Find(t => t.Tag == tag);
                if (toast == null)
                {
                    return NotificationUpdateResult.NotificationNotFound;
                }

                if (toast.Data == null)
                {
                    toast.Data = new NotificationData();
                }
                foreach (var value in data.Values)
                {
                    toast.Data.Values[value.Key] = value.Value;
                }
                return NotificationUpdateResult.Succeeded;
            }
        }
    }

    /// <summary>
    /// The toasts in the history (the Action Center).
    /// </summary>
    public sealed class ToastNotificationHistory
    {
        internal ToastNotificationHistory()
        {
        }

        /// <summary>
        /// The app's toasts still shown, oldest first.
        /// </summary>
        public IReadOnlyList<ToastNotification> GetHistory(string applicationId)
        {
            lock (ToastNotificationManager.Sync)
            {
                return ToastNotificationManager.ShownFor(applicationId).ToArray();
            }
        }

        /// <summary>
        /// Takes this process's shown toasts with the tag out of the history and raises their
        /// Dismissed with ApplicationHidden.
        /// </summary>
        public void Remove(string tag)
        {
            var removed = new List<ToastNotification>();
            lock (ToastNotificationManager.Sync)
            {
                foreach (var toasts in ToastNotificationManager.ShownForAll())
                {
                    removed.AddRange(toasts.FindAll(t => t.Tag == tag));
                    toasts.RemoveAll(t => t.Tag == tag);
                }
            }

            foreach (var toast in removed)
            {
                toast.RaiseDismissed(ToastDismissalReason.ApplicationHidden);
            }
        }
    }
}
