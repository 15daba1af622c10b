/*
 * Runs the application's main window. It keeps the window alive in the tray rather than closing
 * it, restores and saves its size, position and selected tab, and reacts to connection, call-list,
 * notification and update events raised by the shared Meta services. The constructor restores the
 * saved bounds and subscribes to those events. OnSourceInitialized runs once the window handle
 * exists: it hooks the window procedure, which picks up launch requests from other starts of the
 * app and power suspend/resume broadcasts. It also starts the tray, reselects the saved tab and
 * checks whether the update server is reachable. A separate call to Init then starts connecting
 * and initialises the three views. A timer keeps re-checking that server and pings for updates.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

using Armour.Data;

namespace Armour {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged {
        /// <summary>
        /// Derived only from PendingUpdate and has no change notification of its own; the
        /// PendingUpdate setter raises it.
        /// </summary>
        public bool IsUpdateAvailable => PendingUpdate != null;

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes. It is written from the
        /// reachability callbacks in OnSourceInitialized and UpdateTimer_Tick.
        /// </summary>
        public bool IsUpdaterEnabled {
            get { return updatesPossible; }
            set {
                if (updatesPossible == value) return;

                updatesPossible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUpdaterEnabled)));
            }
        }

        /// <summary>
        /// The setter raises notifications for both PendingUpdate and IsUpdateAvailable on every
        /// set, even if the value is unchanged. It is filled by Updates_UpdateAvailable and cleared
        /// by PostponeUpdate_Click.
        /// </summary>
        public Update PendingUpdate {
            get { return pendingUpdate; }
            set {
                pendingUpdate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PendingUpdate)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUpdateAvailable)));
            }
        }

        /// <summary>
        /// OpenPane maps each value to one sidebar tab item.
        /// </summary>
        public enum Pane {
            Inbox,
            Calls,
            Contacts
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts at 15 seconds in debug builds and one minute otherwise. After the first
        /// successful reachability test it is raised to one hour, and SetupUpdater starts or stops
        /// it.
        /// </summary>
        private DispatcherTimer updateTimer = new DispatcherTimer();
        /// <summary>
        /// Window_Closing hides the window instead of closing it unless ExplicitClose has set this
        /// first.
        /// </summary>
        private bool shouldClose = false;
        /// <summary>
        /// The last window state seen by Window_StateChanged, used to detect moves into and out of
        /// Minimized; it starts as the enum default, Normal.
        /// </summary>
        private WindowState oldState;

        /// <summary>
        /// Stays 0 until OnSourceInitialized registers the message; WndProc compares every incoming
        /// message against it.
        /// </summary>
        private uint singleInstanceMessageID = 0;
        private Update pendingUpdate = null;
        private bool updatesPossible = false;
        private bool firstConnectionWasMade = false;
        /// <summary>
        /// The previously selected sidebar index, so Sidebar_SelectionChanged knows which tab was
        /// just left; -1 means none yet.
        /// </summary>
        int currentTabSelection = -1;

        public MainWindow() {
            InitializeComponent();

            // Restored before the window is first shown, so the saved size and position, or
            // centring, apply on first display.
            RestoreState();

            // Notify events

            Meta.Tray.TrayIconClick += Tray_TrayIconClick;
            Meta.Tray.TrayIconDoubleClick += Tray_TrayIconDoubleClick;
            Meta.Tray.TrayIconMenuClick += Tray_TrayIconMenuClick;

            Meta.Updates.UpdateAvailable += Updates_UpdateAvailable;

            Meta.Notifications.UpdateNotified += Notifications_UpdateNotified;
            Meta.Connect.ConnectionStatusChanged += Connect_ConnectionStatusChanged;
            Meta.Connect.FailedToConnect += Connect_FailedToConnect;
            Meta.Connect.KMSError += Connect_KMSError;
            Meta.Connect.ProvisioningDataAvailable += Connect_ProvisioningDataAvailable;
            Meta.Notifications.NotificationsUnavailable += Notifications_NotificationsUnavailable;
            Meta.Calls.CallListChanged += Calls_CallListChanged;
            // Called once directly so the Calls tab header shows the missed-call count before any
            // change event arrives.
            Calls_CallListChanged();

            // Timers

            updateTimer.Tick += UpdateTimer_Tick;
            updateTimer.Interval = Meta.IsDebugBuild ? TimeSpan.FromSeconds(15) : TimeSpan.FromMinutes(1);
            updateTimer.Start();
        }

        /// <summary>
        /// The window handle first exists here, which the message hook and the tray need; tab
        /// restore and launch-action handling also wait until this point.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);

            // Launch requests arrive as this registered message. Their wParam carries the
            // AppLaunchAction value.
            singleInstanceMessageID = WinAPI.User.RegisterWindowMessage(Meta.SingleInstanceMessage);

            var helper = new WindowInteropHelper(this);
            var src = HwndSource.FromHwnd(helper.Handle);

            src.AddHook(WndProc);

            Meta.Tray.Start();

            // Setting the index raises Sidebar_SelectionChanged while currentTabSelection is still
            // -1, so no tab is treated as left and missed calls stay unseen.
            sidebar.SelectedIndex = Meta.Settings.MainWindow_SelectedTab;
            currentTabSelection = sidebar.SelectedIndex;

            // Tries a connection to port 443 on the update server; the result decides whether the
            // updates menu item can be shown.
            SocketHelper.TestAsync(Meta.Updates.UpdateServer, 443, (res) => {
                IsUpdaterEnabled = res;
            });

            // An activation in this start took the data of the launch's provisioning link already.
            if(!Meta.IsFreshlyActivated || Meta.LaunchURI?.Host != "provision") {
                ProcessLaunchAction(Meta.LaunchAction);
            }
        }

        /// <summary>
        /// Handles the single-instance launch message and WM_POWERBROADCAST, marking both as
        /// handled; every other message passes through untouched. It always returns zero.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            var wParamValue = wParam.ToInt64();

            if(msg == this.singleInstanceMessageID) {
                handled = true;
                var action = (AppLaunchAction)wParamValue;

                // A plain launch only brings this window forward; how depends on whether it is
                // collapsed (silent start), hidden, or already visible.
                if(action == AppLaunchAction.None) {
                    if(this.Visibility == Visibility.Collapsed) {
                        // The application is running but silent, we should show it
                        this.ShowActivated = true;
                        this.Show();
                        this.Activate();
                    } else if(this.Visibility == Visibility.Hidden) {
                        // This should never happen
                        this.Visibility = Visibility.Visible;
                        this.Activate();
                    } else {
                        // Just restore window

                        this.RestoreEx();

                        this.Activate();
                    }
                } else {
                    Uri launchUri = null;

                    if(action == AppLaunchAction.DeepLink) {
                        // We need to fetch the passed uri

                        string uriString = RegistryHelper.GetStringFromRegistryExchange(lParam.ToInt32());

                        if(!String.IsNullOrEmpty(uriString) && Uri.TryCreate(uriString, UriKind.Absolute, out var parsedUri)) {
                            launchUri = parsedUri;
                        }
                    }
                    this.ProcessLaunchAction(action, launchUri);
                }
            } else switch(msg) {
                    // Only suspend and automatic resume are forwarded to the connection manager;
                    // other power events are marked handled and ignored.
                    case WinAPI.Win32Consts.WM_POWERBROADCAST:
                        handled = true;

                        if(wParamValue == WinAPI.Win32Consts.PBT_APMSUSPEND) {
                            Meta.Log("Computer is being suspended");

                            Meta.Connect?.NotifyPowerStateChange(true);
                        } else if(wParamValue == WinAPI.Win32Consts.PBT_APMRESUMEAUTOMATIC) {
                            Meta.Log("Computer is being resumed");

                            Meta.Connect?.NotifyPowerStateChange(false);
                        }

                        break;
                }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Starts the connection before the views initialise. The views are refreshed again on the
        /// first Connected status.
        /// </summary>
        public void Init() {
            Meta.Connect.Connect();

            contacts.OnInit();
            calls.OnInit();
            messages.OnInit();
        }

        /// <summary>
        /// Setting shouldClose before Close lets Window_Closing allow the close rather than hiding
        /// the window.
        /// </summary>
        public void ExplicitClose() {
            shouldClose = true;

            this.Close();
        }

        /// <summary>
        /// Saves the window bounds, which only happens while the window is in the Normal state.
        /// </summary>
        public void OnBeforeShutdown() {
            PersistState();
        }

        /// <summary>
        /// Selecting the tab item raises Sidebar_SelectionChanged, so leaving the Calls tab this
        /// way also marks missed calls as seen.
        /// </summary>
        public void OpenPane(Pane pane) {
            switch(pane) {
                case Pane.Inbox:
                    sidebar.SelectedItem = inboxTab;
                    break;
                case Pane.Calls:
                    sidebar.SelectedItem = callsTab;
                    break;
                case Pane.Contacts:
                    sidebar.SelectedItem = contactsTab;
                    break;
            }
        }

        /// <summary>
        /// Dialer, Chat and DeepLink open UI on the dispatcher after the current message handling;
        /// a DeepLink without a URI uses the URI the app was launched with.
        /// </summary>
        public void ProcessLaunchAction(AppLaunchAction action, Uri deepLinkUri = null) {
            if(action == AppLaunchAction.None) {
                // A plain launch (None) only brings the window forward, which WndProc does, so it needs no deferred work here.
                return;
            }

            // We need to these asychronously as we need to pipe events and UI needs to refresh before we could open modals.

            Task.Run(() => {
                // Invoke from the pool thread queues the work on the UI thread behind whatever the
                // dispatcher is already processing, such as the WndProc call that triggered it.
                this.Dispatcher.Invoke(() => {
                    switch(action) {
                        case AppLaunchAction.Dialer:
                            ArmourCommands.LaunchDialer.Execute(null, this);
                            break;
                        case AppLaunchAction.Chat:
                            ArmourCommands.LaunchChatterBox.Execute(null, this);
                            break;
                        case AppLaunchAction.DeepLink:
                            DeepLinkHelper.Execute(deepLinkUri ?? Meta.LaunchURI);
                            break;
                        case AppLaunchAction.Search:
                            break;
                    }
                });
            });
        }

        /// <summary>
        /// Modal warning box; the caption defaults to the application name when none is given.
        /// </summary>
        public void ShowWarning(string message, string caption = null) {
            MessageBox.Show(message, caption ?? Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void ShowError(string message, string caption = null) {
            MessageBox.Show(message, caption ?? Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Passes a null sender, which makes Connect_Click skip the "nothing can connect"
        /// notification and go on to the authorisation check.
        /// </summary>
        public void Reconnect() {
            Connect_Click(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Reapplies the update settings, then makes the timer's running state match
        /// DisableUpdates; a stopped timer neither tests the server nor pings.
        /// </summary>
        public void SetupUpdater() {
            Meta.Settings.SetupUpdates();

            if(Meta.Settings.DisableUpdates) {
                if(updateTimer.IsEnabled) updateTimer.Stop();
            } else {
                if(!updateTimer.IsEnabled) updateTimer.Start();
            }
        }

        #region Handlers (Window)

        /// <summary>
        /// Minimising the main window minimises every other window of the application, and leaving
        /// Minimized restores them. Example: Minimized to Maximized restores the others, while
        /// Normal to Maximized leaves them alone.
        /// </summary>
        void Window_StateChanged(object sender, EventArgs e) {
            if(oldState != this.WindowState) {
                if(this.WindowState == WindowState.Minimized) {
                    foreach(Window window in App.Self.Windows) {
                        if(window != this) window.MinimiseEx();
                    }
                } else if(oldState == WindowState.Minimized) {
                    foreach(Window window in App.Self.Windows) {
                        if(window != this) window.RestoreEx();
                    }
                }

                oldState = this.WindowState;
            }
        }

        /// <summary>
        /// Bounds are saved on every close attempt. Unless ExplicitClose was used, the close is
        /// cancelled and the window only hides, so Escape and the close button send it to the tray.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) {
            PersistState();

            if(!shouldClose) {
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// A selected index of -1 (nothing selected) is not saved, keeping the previously stored
        /// tab.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e) {
            Meta.Tray.Stop();

            if(sidebar.SelectedIndex != -1) {
                Meta.Settings.MainWindow_SelectedTab = sidebar.SelectedIndex;
            }

            Meta.Connect.ConnectionStatusChanged -= Connect_ConnectionStatusChanged;
            Meta.Connect.FailedToConnect -= Connect_FailedToConnect;
            Meta.Connect.KMSError -= Connect_KMSError;
        }

        /// <summary>
        /// Ctrl shortcuts require Control alone: Modifiers must equal Control exactly, so
        /// Ctrl+Shift+1 is ignored. Escape goes through Close and therefore only hides the window.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            switch(e.Key) {
                case Key.Escape:
                    e.Handled = true;
                    this.Close();
                    break;
                case Key.D1:
                case Key.NumPad1:
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                        e.Handled = true;
                        sidebar.SelectedIndex = 0;
                    }

                    break;
                case Key.D2:
                case Key.NumPad2:
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                        e.Handled = true;
                        sidebar.SelectedIndex = 1;
                    }

                    break;
                case Key.D3:
                case Key.NumPad3:
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                        e.Handled = true;
                        sidebar.SelectedIndex = 2;
                    }

                    break;
                case Key.N:
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                        e.Handled = true;
                        ArmourCommands.LaunchChatterBox.Execute(null, this);
                    }

                    break;
                case Key.Q:
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                        e.Handled = true;
                        this.ExplicitClose();
                    }

                    break;
                case Key.F5:
                    e.Handled = true;

                    // Only the visible tab's view is refreshed, while the unread count is
                    // refreshed whichever tab is showing.
                    if(sidebar.SelectedItem == inboxTab) {
                        messages.Refresh();
                    } else if(sidebar.SelectedItem == callsTab) {
                        calls.Refresh();
                    } else if(sidebar.SelectedItem == contactsTab) {
                        contacts.Refresh();
                    }

                    Meta.Messages.RefreshUnreadCount();

                    break;
                case Key.F6:
                    e.Handled = true;
                    // Passes this as the sender, so Connect_Click reports a connection failure
                    // when neither messaging nor calls can connect.
                    Connect_Click(this, null);
                    break;
                case Key.F7:
                    e.Handled = true;
                    Disconnect_Click(this, null);
                    break;
            }
        }

        /// <summary>
        /// Opens the button's context menu on a normal click, anchored to the button, and fills in
        /// current statuses.
        /// </summary>
        void ConnectPopup_Click(object sender, RoutedEventArgs e) {
            if(sender is Button button) {
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
                UpdateConnectMenu();
            }
        }

        private void Connect_MenuOpening(object sender, ContextMenuEventArgs e) {
            UpdateConnectMenu();
        }

        /// <summary>
        /// For each service, connected wins over connecting, and anything else reads as offline.
        /// Example: XMPP connecting and SIP connected gives "Messaging: connecting" and "Calls:
        /// online".
        /// </summary>
        void UpdateConnectMenu() {
            string messageConStatus = null;
            string callConStatus = null;

            if(Meta.Connect.IsXMPPConnected) {
                messageConStatus = "online";
            } else if(Meta.Connect.IsXMPPConnecting) {
                messageConStatus = "connecting";
            } else {
                messageConStatus = "offline";
            }

            if(Meta.Connect.IsSIPConnected) {
                callConStatus = "online";
            } else if(Meta.Connect.IsSIPConnecting) {
                callConStatus = "connecting";
            } else {
                callConStatus = "offline";
            }

            connectMessaging.Header = "Messaging: " + messageConStatus;
            connectCalls.Header = "Calls: " + callConStatus;
            connectConnect.Visibility = Meta.Connect.AllowGlobalConnect ? Visibility.Visible : Visibility.Collapsed;
            connectDisconnect.Visibility = Meta.Connect.AllowGlobalDisconnect ? Visibility.Visible : Visibility.Collapsed;
        }

        void Connect_Click(object sender, RoutedEventArgs e) {
            // Checks run in order: nothing connectable (with a sender), then failed authorisation,
            // otherwise StayOffline is cleared and a connection starts. Example: an unauthorised
            // device with XMPP available shows the reprovisioning message and does not connect.
            if(!Meta.Connect.CanConnectToXMPP() && !Meta.Connect.CanConnectToSIP() && sender != null) {
                // Note that sender is null only when reconnecting through Reconnect().

                Meta.Notifications.NotifyConnectionFailure(false);
            } else if(Meta.Connect.Unauthorised) {
                MessageBox.Show("Authentication failed!\nPlease contact your " + Meta.AppName + " administrator as your device needs to be reprovisioned.", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            } else {
                Meta.Connect.StayOffline = false;
                Meta.Connect.Connect();
            }
        }

        /// <summary>
        /// StayOffline is set before disconnecting and is cleared only by Connect_Click.
        /// </summary>
        void Disconnect_Click(object sender, RoutedEventArgs e) {
            Meta.Connect.StayOffline = true;
            Meta.Connect.Disconnect();
        }

        void SettingsPopup_Click(object sender, RoutedEventArgs e) {
            if(sender is Button button) {
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
                Settings_MenuOpening(this, null);
            }
        }

        /// <summary>
        /// The updates item is hidden when updates are disabled in settings or the last
        /// reachability test failed.
        /// </summary>
        void Settings_MenuOpening(object sender, ContextMenuEventArgs e) {
            settingsUpdates.Visibility = Meta.Settings.DisableUpdates || !this.IsUpdaterEnabled ? Visibility.Collapsed : Visibility.Visible;
        }

        void Test_Click(object sender, RoutedEventArgs e) {
            Meta.Test();
        }

        void Self_Exit(object sender, RoutedEventArgs e) {
            this.ExplicitClose();
        }

        void CheckForUpdates_Click(object sender, RoutedEventArgs e) {
            var win = new UpdateCheckWindow() { Owner = this };
            win.ShowDialog();
        }

        /// <summary>
        /// Each tick re-tests the update server. On success the interval grows to at least one hour
        /// and a ping is sent if the update manager says it is a good time; on failure the interval
        /// is left as it was.
        /// </summary>
        void UpdateTimer_Tick(object sender, EventArgs e) {
            SocketHelper.TestAsync(Meta.Updates.UpdateServer, 443, (res) => {
                this.IsUpdaterEnabled = res;

                if(res) {
                    // Only raises the interval, so a longer interval set elsewhere is kept.
                    if(updateTimer.Interval < TimeSpan.FromHours(1)) updateTimer.Interval = TimeSpan.FromHours(1);

                    if(Meta.Updates.IsGoodTimeToPing) {
                        Meta.Updates.Ping();
                    }
                }
            });
        }

        void ReleaseNotes_Click(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start(Meta.AppReleases);
        }

        /// <summary>
        /// SelectionChanged bubbles up from selectors nested inside the tabs, so only changes
        /// raised by the sidebar itself count. Leaving index 1 marks all calls as seen.
        /// </summary>
        void Sidebar_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if(e.Source == sidebar) {
                int oldSelection = currentTabSelection;
                currentTabSelection = sidebar.SelectedIndex;

                // If we just navigated out of the call tab, mark any missed calls as seen

                if(oldSelection == 1) {
                    this.calls.MarkAllAsSeen();
                }
            }
        }

        #endregion

        #region Handlers (TrayManager)

        /// <summary>
        /// A single click only brings an already visible window forward; a hidden window stays
        /// hidden.
        /// </summary>
        void Tray_TrayIconClick() {
            if(!this.IsVisible) return;

            if(!this.IsActive) {
                this.Activate();
            }
        }

        /// <summary>
        /// A double click toggles between showing and activating the window and hiding it.
        /// </summary>
        void Tray_TrayIconDoubleClick() {
            if(!this.IsVisible) {
                this.Show();
                this.Activate();
            } else {
                this.Hide();
            }
        }

        /// <summary>
        /// App shows a hidden window or activates a visible one; Exit uses ExplicitClose, so the
        /// window really closes.
        /// </summary>
        void Tray_TrayIconMenuClick(TrayManager.TrayMenuResult action) {
            switch(action) {
                case TrayManager.TrayMenuResult.App:
                    if(!this.IsVisible) {
                        this.Show();
                    } else {
                        this.Activate();
                    }

                    break;
                case TrayManager.TrayMenuResult.Keypad:
                    ArmourCommands.LaunchDialer.Execute(null, this);
                    break;
                case TrayManager.TrayMenuResult.NewChat:
                    ArmourCommands.LaunchChatterBox.Execute(null, this);
                    break;
                case TrayManager.TrayMenuResult.Exit:
                    this.ExplicitClose();
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Handlers (ConnectionManager)

        private void Connect_ConnectionStatusChanged(ConnectionStatus newStatus) {
            // Views are refreshed once on the first Connected status only; later reconnects do not
            // refresh them.
            if(!firstConnectionWasMade) {
                if(newStatus == ConnectionStatus.Connected) {
                    firstConnectionWasMade = true;

                    contacts.Refresh();
                    calls.Refresh();
                    messages.Refresh();
                }
            }
        }

        private void Connect_FailedToConnect() {
            Meta.Notifications.NotifyConnectionFailure(true);
        }

        /// <summary>
        /// Only the SC_Blocked case includes the numeric error code in the text; the notification
        /// is passed false as its second argument.
        /// </summary>
        private void Connect_KMSError(KmsResultCode resultCode, int errorCode) {
            string message = null;

            if(resultCode == KmsResultCode.ScError_WotOutOfTime || errorCode == 6 /*CiscoScError_WotOutOfTime*/) {
                message = "Failed to connect to KMS!\n"
                            + $"{Meta.AppName} is in offline mode.\n"
                            + "\nDevice time is out of sync.\nPlease check your device time.";
            } else if(resultCode == KmsResultCode.SC_Blocked) {
                message = "Failed to connect to KMS!\n"
                            + $"{Meta.AppName} is in offline mode.\n"
                            + "\nError code:\n" + $"{errorCode}";
            } else {
                message = $"Failed to connect to KMS!\n"
                            + $"{Meta.AppName} is in offline mode.";
            }

            Meta.Notifications.NotifyMessage(message, false);
        }

        /// <summary>
        /// Provisioning data arriving while this window runs is not applied; the user is only
        /// warned.
        /// </summary>
        void Connect_ProvisioningDataAvailable(ConnectionManager.ProvisioningData data) {
            this.ShowWarning($"{Meta.AppName} is already provisioned!");
        }

        #endregion

        // The Calls tab shows the number of missed calls not seen yet
        void Calls_CallListChanged() {
            var missed = Meta.Core.CallLog.GetMissedCallCount();
            callsTab.Header = missed > 0 ? $"Calls ({missed})" : "Calls";
        }

        /// <summary>
        /// Marshalled onto the UI thread with Invoke, and skipped entirely when the user has turned
        /// this warning off.
        /// </summary>
        void Notifications_NotificationsUnavailable() {
            if(!Meta.Settings.DoNotShowShortcutWarning) {
                this.Dispatcher.Invoke(() => {
                    Meta.Windows.LaunchShortcutWarning();
                });
            }
        }

        #region Handlers (Updates)

        /// <summary>
        /// Storing the update raises IsUpdateAvailable for bindings, then a notification carrying
        /// the version string is raised.
        /// </summary>
        void Updates_UpdateAvailable(Update update) {
            this.PendingUpdate = update;
            Meta.Notifications.NotifyUpdate(update.VersionString);
        }

        /// <summary>
        /// Opens the update window only if the user chose to see it and the update has not been
        /// postponed in the meantime.
        /// </summary>
        void Notifications_UpdateNotified(bool showUpdate) {
            if(showUpdate && PendingUpdate != null) {
                // Show update notification

                UpdateWindow win = new UpdateWindow(PendingUpdate);
                win.Show();
            }
        }

        /// <summary>
        /// Opens a new update window on each click while an update is pending.
        /// </summary>
        void UpdateBanner_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if(PendingUpdate != null) {
                // Show update notification

                UpdateWindow win = new UpdateWindow(PendingUpdate);
                win.Show();
            }
        }

        /// <summary>
        /// Clearing the update makes IsUpdateAvailable false; it returns only when UpdateAvailable
        /// fires again.
        /// </summary>
        private void PostponeUpdate_Click(object sender, RoutedEventArgs e) {
            this.PendingUpdate = null;
        }

        #endregion

        #region Methods (persisting)

        /// <summary>
        /// Size and position are restored independently, each needing both of its values. Example:
        /// a saved width and height with no X position gives the saved size, centred on screen.
        /// </summary>
        private void RestoreState() {
            if( Meta.Settings.MainWindowState.Width.HasValue && Meta.Settings.MainWindowState.Height.HasValue ) {
                this.Width = Meta.Settings.MainWindowState.Width.Value;
                this.Height = Meta.Settings.MainWindowState.Height.Value;
            }

            if( Meta.Settings.MainWindowState.X.HasValue && Meta.Settings.MainWindowState.Y.HasValue ) {
                this.Top = Meta.Settings.MainWindowState.Y.Value;
                this.Left = Meta.Settings.MainWindowState.X.Value;
            } else {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private void PersistState() {
            // Bounds are not saved while maximised or minimised, so the next start uses the last
            // normal size and position. Values are truncated, e.g. 412.7 becomes 412.
            if(WindowState == WindowState.Normal) {
                Meta.Settings.MainWindowState.X = (int)this.Left;
                Meta.Settings.MainWindowState.Y = (int)this.Top;
                Meta.Settings.MainWindowState.Width = (int)this.ActualWidth;
                Meta.Settings.MainWindowState.Height = (int)this.ActualHeight;
            }
        }

        #endregion
    }
}
