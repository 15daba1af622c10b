// Stand-in for the toast classes of Windows.UI.Notifications (ToastNotification, its event
// arguments, NotificationData and the ToastDismissalReason / NotificationUpdateResult enums),
// which have no net48 package here. ToastNotificationManager.cs keeps the toasts shown and raises
// their events.
using System;
using System.Collections.Generic;
using Windows.Data.Xml.Dom;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.UI.Notifications
{
    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content ?? throw new ArgumentNullException(nameof(content));
        }

        /// <summary>
        /// The toast's markup, whose root element carries the launch arguments.
        /// </summary>
        public XmlDocument Content { get; }

        /// <summary>
        /// When this time has passed the toast leaves its app's history; null keeps it until it
        /// is hidden, removed, activated or dismissed.
        /// </summary>
        public DateTimeOffset? ExpirationTime { get; set; }

        /// <summary>
        /// Names the toast within its app for Update and History.Remove; showing a toast with the
        /// tag of one still shown replaces that one.
        /// </summary>
        public string Tag { get; set; } = string.Empty;

        /// <summary>
        /// Values bound into the markup ("{name}"); ToastNotifier.Update changes them while the
        /// toast is shown.
        /// </summary>
        public NotificationData Data { get; set; }

        /// <summary>
        /// True places the toast in the history without a pop-up.
        /// </summary>
        public bool SuppressPopup { get; set; }

        /// <summary>
        /// Raised when the user clicks the toast or one of its buttons in the Windows shell, which
        /// this stand-in has not.
        /// </summary>
        public event TypedEventHandler<ToastNotification, object> Activated;

        /// <summary>
        /// Raised when the toast leaves the history without activation: here, hidden or removed by
        /// the app.
        /// </summary>
        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;

        internal void RaiseDismissed(ToastDismissalReason reason)
        {
            Dismissed?.Invoke(this, new ToastDismissedEventArgs(reason));
        }

        internal bool IsExpired => ExpirationTime.HasValue && ExpirationTime.Value <= DateTimeOffset.Now;
    }

    public sealed class ToastDismissedEventArgs
    {
        internal ToastDismissedEventArgs(ToastDismissalReason reason)
        {
            Reason = reason;
        }

        public ToastDismissalReason Reason { get; }
    }

    public enum ToastDismissalReason
    {
        UserCanceled = 0,
        ApplicationHidden = 1
    }

    /// <summary>
    /// Values for the "{name}" bindings of a toast.
    /// </summary>
    public sealed class NotificationData
    {
        public IDictionary<string, string> Values { get; } = new StringMap();
    }

    public enum NotificationUpdateResult
    {
        Succeeded = 0,
        NotificationNotFound = 2
    }
}
