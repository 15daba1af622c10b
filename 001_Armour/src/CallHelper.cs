using System.Windows;
using Armour.Core;

namespace Armour
{
    /// <summary>
    /// A container for call helper methods.
    /// </summary>
    public static class CallHelper
    {
        #region Public methods

        /// <summary>
        /// Places an outgoing call through the call manager and tells the user when it cannot be placed.
        /// </summary>
        /// <param name="user">The number to call.</param>
        /// <param name="community">The community of the number.</param>
        /// <param name="video">True for a video call, false for a voice call.</param>
        /// <param name="host">The window that owns the messages shown; the main window when null.</param>
        /// <returns>A boolean value indicating whether the call was placed.</returns>
        public static bool Call(string user, string community, bool video = false, Window host = null)
        {
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(community))
            {
                return false;
            }

            if (!Meta.Connect.IsSIPConnected)
            {
                MessageBox.Show(host ?? App.Self.MainWindow, "You need to be online to make a call!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (!Meta.Calls.Call(user, community, video))
            {
                MessageBox.Show(host ?? App.Self.MainWindow, "Failed to place the call!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tells a call log entry's kind, as in "Missed video call" or "Outgoing audio call".
        /// </summary>
        public static string Describe(CallInfo call)
        {
            var type = call.Type == CallType.Video ? "video call" : "audio call";
            return (call.IsMissed ? "Missed " : call.IsIncoming ? "Incoming " : "Outgoing ") + type;
        }

        #endregion
    }
}
