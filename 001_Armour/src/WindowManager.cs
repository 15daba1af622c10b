using System;
using System.Linq;
using System.Windows;

namespace Armour
{
    /// <summary>
    /// Opens the application's windows: one per chat, group chat and call, and one of each tool
    /// window. A window that is already open is brought forward instead of opened twice.
    /// Meta.Start creates this before the application object exists, so windows are only
    /// touched inside the methods, always on the application's dispatcher thread.
    /// </summary>
    public class WindowManager
    {
        #region Properties

        /// <summary>
        /// True when the main window is the foreground window.
        /// </summary>
        public bool IsMainWindowActive
        {
            get { return OnDispatcher(() => Application.Current.MainWindow?.IsActive ?? false); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// True when the chat window with this user is open and in the foreground, or still
        /// opening.
        /// </summary>
        public bool IsChatWindowActive(string user, string community)
        {
            return OnDispatcher(() =>
            {
                var window = FindWindow<ChatWindow>(w => (w.User == user) && (w.Community == community));

                return (window != null) && IsActive(window);
            });
        }

        /// <summary>
        /// True when the window of this group chat is open and in the foreground, or still
        /// opening.
        /// </summary>
        public bool IsGroupWindowActive(string roomName)
        {
            return OnDispatcher(() =>
            {
                var window = FindWindow<GroupChatWindow>(w => w.Room.Name == roomName);

                return (window != null) && IsActive(window);
            });
        }

        /// <summary>
        /// Opens the chat with the given user, or brings it forward. The launch action is carried
        /// out in either case.
        /// </summary>
        public void OpenChat(string user, string community, ChatWindow.ChatLaunchAction action = ChatWindow.ChatLaunchAction.None)
        {
            OnDispatcher(() =>
            {
                var window = FindWindow<ChatWindow>(w => (w.User == user) && (w.Community == community));
                if (window != null)
                {
                    BringForward(window);
                    window.ApplyLaunchAction(action);
                }
                else
                {
                    window = new ChatWindow(user, community, action);
                    window.Show();
                }
            });
        }

        /// <summary>
        /// Opens the chat of the given group, or brings it forward.
        /// </summary>
        public void OpenGroupChat(string roomName)
        {
            OnDispatcher(() =>
            {
                var window = FindWindow<GroupChatWindow>(w => w.Room.Name == roomName);
                if (window != null)
                {
                    BringForward(window);
                }
                else
                {
                    window = new GroupChatWindow(roomName);
                    window.Show();
                }
            });
        }

        /// <summary>
        /// Opens the details of a call log entry, or brings them forward. An entry that is no
        /// longer in the log opens nothing.
        /// </summary>
        public void OpenCall(long callID)
        {
            OnDispatcher(() =>
            {
                var window = FindWindow<CallInfoWindow>(w => w.Call.ID == callID);
                if (window != null)
                {
                    BringForward(window);
                }
                else
                {
                    var call = Meta.Core.CallLog.GetCall(callID);
                    if (call != null)
                    {
                        window = new CallInfoWindow(call);
                        window.Show();
                    }
                }
            });
        }

        /// <summary>
        /// Opens the keypad, or brings it forward. A user or community given fills in the target.
        /// </summary>
        public void LaunchDialer(string user, string community)
        {
            OnDispatcher(() =>
            {
                var window = Launch(() => new DialerWindow(), false);

                if (user != null)
                {
                    window.Number = user;
                }
                if (community != null)
                {
                    window.Community = community;
                }
            });
        }

        /// <summary>
        /// Opens the new chat launcher, or brings it forward.
        /// </summary>
        public void LaunchChatterBox()
        {
            OnDispatcher(() => Launch(() => new ChatterBoxWindow(), false));
        }

        public void LaunchAbout()
        {
            OnDispatcher(() => Launch(() => new AboutWindow(), true));
        }

        public void LaunchLicences()
        {
            OnDispatcher(() => Launch(() => new LicencesWindow(), true));
        }

        public void LaunchShortcutWarning()
        {
            OnDispatcher(() => Launch(() => new ShortcutWindow(), true));
        }

        /// <summary>
        /// Shows the number and community this device is registered with.
        /// </summary>
        public void LaunchAboutUser()
        {
            OnDispatcher(() =>
            {
                var user = Meta.Core.User;

                MessageBox.Show($"Number: {user.URI}\nCommunity: {user.Community}", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        /// <summary>
        /// Shows the keyboard shortcuts and where to get support.
        /// </summary>
        public void LaunchHelp()
        {
            OnDispatcher(() =>
            {
                MessageBox.Show(
                    "Keyboard shortcuts:\n" +
                    "Ctrl+1, Ctrl+2, Ctrl+3 - Contacts, Calls, Inbox\n" +
                    "Ctrl+N - New chat\n" +
                    "F5 - Refresh\n" +
                    "F6, F7 - Connect, Disconnect\n" +
                    "Esc - Hide the window\n" +
                    "Ctrl+Q - Exit\n" +
                    "\n" +
                    $"For support, please e-mail {Meta.FeedbackEmailAddress}.",
                    Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        /// <summary>
        /// Closes every open window the predicate picks.
        /// </summary>
        public void CloseWindows(Func<Window, bool> predicate)
        {
            OnDispatcher(() =>
            {
                // A copy, since closing a window removes it from the application's list.
                foreach (var window in Application.Current.Windows.Cast<Window>().ToList())
                {
                    if (predicate(window))
                    {
                        window.Close();
                    }
                }
            });
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Brings forward the open window of this type, or creates and shows one. Tool windows
        /// are owned by the main window while it is shown, so they stay in front of it and close
        /// with it.
        /// </summary>
        private static T Launch<T>(Func<T> create, bool isOwnedByMainWindow) where T : Window
        {
            var window = FindWindow<T>(w => true);
            if (window != null)
            {
                BringForward(window);
            }
            else
            {
                window = create();

                var mainWindow = Application.Current.MainWindow;
                if (isOwnedByMainWindow && (mainWindow != null) && (mainWindow != window) && mainWindow.IsVisible)
                {
                    window.Owner = mainWindow;
                }

                window.Show();
            }
            return window;
        }

        private static T FindWindow<T>(Func<T, bool> predicate) where T : Window
        {
            return Application.Current.Windows.OfType<T>().FirstOrDefault(predicate);
        }

        private static void BringForward(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Show();
            window.Activate();
        }

        /// <summary>
        /// Chat windows count as active while they are still opening, so a message arriving
        /// meanwhile raises no notification.
        /// </summary>
        private static bool IsActive(Window window)
        {
            return (window is ArmourChatWindowBase chatWindow) ? chatWindow.IsActiveOrOpening : window.IsActive;
        }

        /// <summary>
        /// Runs the window work on the application's dispatcher thread, waiting for it when
        /// called from another thread. Without an application there is no window, and the
        /// default result is returned.
        /// </summary>
        private static T OnDispatcher<T>(Func<T> work)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return default(T);
            }
            return dispatcher.CheckAccess() ? work() : dispatcher.Invoke(work);
        }

        private static void OnDispatcher(Action work)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }
            if (dispatcher.CheckAccess())
            {
                work();
            }
            else
            {
                dispatcher.Invoke(work);
            }
        }

        #endregion
    }
}
