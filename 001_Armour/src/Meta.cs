using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Armour.Core;
using Armour.Interfaces;
using Armour.WinAPI;

namespace Armour
{
    // Application settings helper
    public static class Meta
    {
        #region Constants

        // Data folders
        // Stores everything under %LocalAppData%\Armour\Client\...
        private const string strAppData = @"Armour\Client";

        // Default URI for the update feed
        private const string strUpdateFeedURI = "https://download.vendor.example/client/desktop/windows/feed/{0}.json";

        // Notification message to expect when only single app instance is allowed
        public const string SingleInstanceMessage = "ArmourSingleInstanceNotify";

        // Email address to be used for reporting issues and feedback
        public const string FeedbackEmailAddress = "windows-support@vendor.example";

        // Application URI scheme
        public const string AppScheme = "armour";

        // Application shell ID
        private const string strAppShellID = "Armour.Desktop";

        // General ID to identify a single app instance
        private const string strSingleIID = "UQ";

        // URL for release notes for the given update channel
        private const string strReleaseNotesURI = "https://download.vendor.example/client/desktop/windows/ref/releases{0}.html";

        // Registry path for app settings
        private const string strRegistryPath = @"Software\Armour\Client";

        // Registry autostart key
        public const string WindowsAutoStartKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        // Password hints
        public const int MinimumPasswordLength = 6;

        // Screen sharing
        public const int ScreenSharingWidth = 1920;
        public const int ScreenSharingHeight = 1080;

        // General
        private const string strUnknown = "???";

        // Folders
        private const string strFolderCore = "Core";
        private const string strFolderFiles = "Files";
        private const string strFolderTemp = "Temp";
        private const string strFolderAvatars = "Tulpas";
        private const string strFolderUpload = "Uploads";

        // Embedded resources
        private const string strBSSCert1File = "bss-cert_1.crt";
        private const string strBSSCert2File = "bss-cert_2.crt";
        private const string strLoggingCertFile = "logging.crt";
        private const string strLoggerPublicKeyFile = "logger.pem";

        #endregion

        #region Runtime Control

        private static Action<string> LogWriter = null;

        public sealed class CoreReferences : IDisposable
        {
            // Access to the mediator should be provided only via this property
            public CoreMediatorWrapper Mediator => this.mediatorInternal;
            private CoreMediatorWrapper mediatorInternal = null;

            public CoreHandlerWrapper Handler => this.handlerInternal;
            private CoreHandlerWrapper handlerInternal = null;

            // Transiently retrieved each time from the Core via an instance of the mediator
            public BssWrapper BSS
            {
                get
                {
                    // This is one of the few exceptions for stored references because they are needed in logging functions, which are called from the core delegate
                    if (bssInternal == null)
                    {
                        bssInternal = this.mediatorInternal?.BSS;
                    }
                    return bssInternal;
                }
            }
            public KmsWrapper KMS
            {
                get
                {
                    if (kmsInternal == null)
                    {
                        kmsInternal = this.mediatorInternal?.KMS;
                    }
                    return kmsInternal;
                }
            }
            public SipAgent SIP
            {
                get
                {
                    if (sipInternal == null)
                    {
                        sipInternal = this.mediatorInternal?.SIP;
                    }
                    return sipInternal;
                }
            }
            public XmppAgent XMPP
            {
                get
                {
                    if (xmppInternal == null)
                    {
                        xmppInternal = this.mediatorInternal?.XMPP;
                    }
                    return xmppInternal;
                }
            }

            public CallLogWrapper CallLog
            {
                get
                {
                    if (callLogInternal == null)
                    {
                        callLogInternal = this.mediatorInternal?.CallLog;
                    }
                    return callLogInternal;
                }
            }
            public MessageStoreWrapper Messages
            {
                get
                {
                    if (msgInternal == null)
                    {
                        msgInternal = this.mediatorInternal?.Messages;
                    }
                    return msgInternal;
                }
            }
            public RoomStoreWrapper Rooms
            {
                get
                {
                    if (roomInternal == null)
                    {
                        roomInternal = this.mediatorInternal?.Rooms;
                    }
                    return roomInternal;
                }
            }
            public ContactStoreWrapper Contacts
            {
                get
                {
                    if (contactsInternal == null)
                    {
                        contactsInternal = this.mediatorInternal?.Contacts;
                    }
                    return contactsInternal;
                }
            }
            public LogWrapper Logging
            {
                get
                {
                    if (loggingInternal == null)
                    {
                        loggingInternal = this.mediatorInternal?.Logging;
                    }
                    return loggingInternal;
                }
            }
            public CmdWrapper Cmd
            {
                get
                {
                    if (cmdInternal == null)
                    {
                        cmdInternal = this.mediatorInternal?.Cmd;
                    }
                    return cmdInternal;
                }
            }
            public GddWrapper Gdd
            {
                get
                {
                    if (gddInternal == null)
                    {
                        gddInternal = this.mediatorInternal?.Gdd;
                    }
                    return gddInternal;
                }
            }
            public CoreSettings Settings
            {
                get
                {
                    if (settingsInternal == null)
                    {
                        settingsInternal = this.mediatorInternal?.Settings;
                    }
                    return settingsInternal;
                }
            }

            public int BootstrapVersion
            {
                get
                {
                    if (bootstrapVersion == null)
                    {
                        BSS.GetSettings(out BootstrapSettings settings);
                        bootstrapVersion = settings.Version;
                    }
                    return bootstrapVersion.Value;
                }
            }
            private BssWrapper bssInternal = null;
            private KmsWrapper kmsInternal = null;
            private SipAgent sipInternal = null;
            private XmppAgent xmppInternal = null;
            private CallLogWrapper callLogInternal = null;
            private MessageStoreWrapper msgInternal = null;
            private RoomStoreWrapper roomInternal = null;
            private ContactStoreWrapper contactsInternal = null;
            private LogWrapper loggingInternal = null;
            private CmdWrapper cmdInternal = null;
            private GddWrapper gddInternal = null;
            private CoreSettings settingsInternal = null;
            private int? bootstrapVersion = null;

            private bool disposed = false;

            public UserData User => this.kmsInternal.User;

            // Store the app only information
            public List<string> AvailableCommunities => this.availableCommunities;
            private readonly List<string> availableCommunities = new List<string>();

            public CoreReferences()
            {
            }

            ~CoreReferences()
            {
                this.Dispose(false);
            }

            // Called from outside to initialize the Core
            public void Start(string privatePath)
            {
                this.handlerInternal = new CoreHandlerWrapper();
                this.handlerInternal.Init(GetLoggerPublicKey());
                this.mediatorInternal = new CoreMediatorWrapper(privatePath, AssembleClientInfo(), this.handlerInternal);
            }

            // Called from outside to reset to original state to allow new init
            public void Stop()
            {
                this.settingsInternal = null;
                this.sipInternal = null;
                this.xmppInternal = null;
                this.callLogInternal = null;
                this.msgInternal = null;
                this.roomInternal = null;
                this.contactsInternal = null;
                this.loggingInternal = null;
                this.kmsInternal = null;
                this.bssInternal = null;
                this.cmdInternal = null;
                this.gddInternal = null;
                this.bootstrapVersion = null;
            }

            // Basic validation
            public bool Validate()
            {
                return this.Mediator != null && this.Handler != null && this.Settings != null && this.BSS != null && this.KMS != null;
            }

            // Check if any case-insensitive combo matches the point of origin of the Mediator
            public bool IsSelf(string number, string community)
            {
                if (string.IsNullOrEmpty(number) || string.IsNullOrEmpty(community))
                {
                    return false;
                }

                if (this.User.URI == number)
                {
                    return this.User.Community == community;
                }
                return false;
            }

            public bool IsSelf(Contact contact)
            {
                if (contact == null || string.IsNullOrEmpty(contact.User.URI) || string.IsNullOrEmpty(contact.User.Community))
                {
                    return false;
                }

                if (this.User.URI == contact.User.URI)
                {
                    return this.User.Community == contact.User.Community;
                }
                return false;
            }

            public bool IsSelf(UserData user)
            {
                if (string.IsNullOrEmpty(user.URI) || string.IsNullOrEmpty(user.Community))
                {
                    return false;
                }
                return this.User == user;
            }

            public bool CheckKeysets()
            {
                if (KMS != null)
                {
                    return KMS.HasValidKeySet(KMS.User, (uint)DateTimeOffset.Now.ToUnixTimeSeconds());
                }
                return false;
            }

            public DateTimeOffset? GetNextKeyRollover()
            {
                if (KMS != null)
                {
                    var rollover = Meta.Core.KMS.GetNextKeyRollover();
                    if (rollover.IsValid)
                    {
                        return DateTimeOffset.FromUnixTimeSeconds(rollover.TimeUTC);
                    }
                }
                return null;
            }

            public void RefreshAvailableCommunities()
            {
                this.availableCommunities.Clear();
                if (this.kmsInternal != null)
                {
                    this.availableCommunities.AddRange(this.kmsInternal.AvailableCommunities);
                }
            }

            private ClientInfo AssembleClientInfo()
            {
                (string manufacturer, string model) = RegistryHelper.FindDeviceInfo();
                var info = new ClientInfo
                {
                    ClientVersion = Shared.Data.VersionForDisplay,
                    ClientLevel = Shared.Data.VersionID,

                    OSPlatformVersion = Environment.OSVersion.Version.ToString(),
                    OSPlatformLevel = RegistryHelper.FindWindowsReleaseID() ?? "UNKN",

                    DeviceManufacturer = StringHelper.MakeSafeForHTTP(manufacturer),
                    DeviceModel = StringHelper.MakeSafeForHTTP(model),

                    ClientType = "Armour",
                    IsDebug = Meta.IsDebugBuild
                };
                return info;
            }

            // IDisposable
            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                if (!this.disposed)
                {
                    if (disposing)
                    {
                        this.mediatorInternal?.Dispose();
                        this.handlerInternal?.Dispose();
                    }
                    this.disposed = true;
                }
            }
        }

        // A singleton instance of core mediator provided to all application components
        public static Meta.CoreReferences Core = new CoreReferences();

        // Components
        public static ConnectionManager Connect = null;
        public static CallManager Calls = null;
        public static MessageManager Messages = null;
        public static WindowManager Windows = null;
        public static TrayManager Tray = null;
        public static NotificationManager Notifications = null;
        public static ContactsLookup Lookup = null;
        public static ContactsManager Contacts = null;
        public static PresenceManager Presence = null;
        public static FileManager Files = null;
        public static SettingsManager Settings = null;
        public static UpdateManager Updates = null;
        public static ActionManager Commands = null;

        public static DateTimeOffset LaunchTime { get; private set; } = DateTimeOffset.Now;
        public static bool IsAutostarted { get; private set; } = false;
        public static AppLaunchAction LaunchAction { get; private set; } = AppLaunchAction.None;
        public static Uri LaunchURI { get; private set; } = null;

        public static bool IsGdsAvailable { get; set; } = false;
        public static bool IsFreshlyActivated { get; set; } = false;

        public static AppBranding Branding = AppBranding.Armour;

        // Runtime objects
        private static Mutex singleInstance = null;
        private static string updateFeed = null;
        private static string releases = null;
        private static string userAgent = null;

        // Paths
        private static string exePath = null;
        private static string exeFolder = null;
        private static string corePath = null;
        private static string dataFolder = null;
        private static string coreFolder = null;
        private static string filesFolder = null;
        private static string tempFolder = null;
        private static string avatarFolder = null;
        private static string uploadFolder = null;

        #endregion

        #region Settings Upgrades

        private static void UpgradeEarly()
        {
        }

        private static void Upgrade()
        {
            // Nothing for now
        }

        private static void UpgradeOnDecrypt()
        {
            if (Settings.PreviousVersion is int previous)
            {
                if (previous < 4)
                {
                    UpgradeRunner runner = new UpgradeRunner();
                    switch (previous)
                    {
                        case 1:
                        case 2:
                        {
                            runner.Upgrade1_0_x_to_1_1();
                            break;
                        }
                    }
                }
            }
        }

        #endregion

        #region Versions and Build Details

        public static string AppName => Shared.Data.AppName;
        public static string AppID { get { return Shared.Data.AppNameNoSpace; } }
        public static string AppShellID { get { return strAppShellID; } }
        public static string AppRegistryPath { get { return strRegistryPath; } }

        public static string AppUpdateFeed
        {
            get
            {
                return updateFeed ?? BuildUpdateFeedURI();
            }
        }

        public static string AppUserAgent
        {
            get
            {
                return userAgent ?? BuildUserAgentString();
            }
        }

        public static string AppReleases
        {
            get
            {
                return releases ?? BuildReleaseNotesURI();
            }
        }

        public static string AppExecutablePath { get { return exePath; } }
        public static string AppExecutableFolder { get { return exeFolder; } }
        public static string AppCoreLibraryPath { get { return corePath; } }

        public static string AppFolderRoot { get { return dataFolder; } }
        public static string AppFolderCore { get { return coreFolder; } }
        public static string AppFolderFiles { get { return filesFolder; } }
        public static string AppFolderTemp { get { return tempFolder; } }
        public static string AppFolderAvatars { get { return avatarFolder; } }
        public static string AppFolderUpload { get { return uploadFolder; } }

        #endregion

        #region Single App Instance Methods and Creators

        // Assert single instance and inform user
        public static bool AssertSingleInstance()
        {
            // This method must be called once only in the client
            if (singleInstance != null)
            {
                throw new InvalidOperationException("This method cannot be called more than once during process lifetime.");
            }
            string name = string.Concat(@"Local\", "ARM_", Assembly.GetExecutingAssembly().GetName().Name, "_", Meta.strSingleIID);
            singleInstance = new Mutex(true, name, out bool isClearToRun);

            return isClearToRun;
        }

        // Notify an existing instance about launch context
        public static void NotifyPreviousInstance()
        {
            uint wMessage = User.RegisterWindowMessage(Meta.SingleInstanceMessage);

            // WPARAM: launch action
            IntPtr wParam = new IntPtr((int)Meta.LaunchAction);

            // LPARAM: atom ID for the deeplink URI (if any)
            IntPtr lParam = IntPtr.Zero;

            if (Meta.LaunchURI != null)
            {
                var payload = RegistryHelper.PutStringToRegistryExchange(Meta.LaunchURI.ToString());
                if (payload >= 0)
                {
                    lParam = new IntPtr(payload);
                }
            }

            // Loopback broadcast to all top-level windows
            _ = User.PostMessage(new IntPtr(0xFFFF), wMessage, wParam, lParam);
        }

        #endregion

        #region Build Configuration

        // Assemble and cache the update feed URI
        private static string BuildUpdateFeedURI()
        {
            if (Branding == AppBranding.Armour)
            {
                // Derive feed type from preferences, to use between the official and alternative update feeds
                string feed;
                switch (Settings.UpdateFeed)
                {
                    case SettingsManager.UpdateChannel.Production:
                    default:
                        feed = "updates";
                        break;
                    case SettingsManager.UpdateChannel.Test:
                        feed = "test";
                        break;
                    case SettingsManager.UpdateChannel.Partners:
                        feed = "partners";
                        break;
                    case SettingsManager.UpdateChannel.Sales:
                        feed = "sales";
                        break;
                    case SettingsManager.UpdateChannel.Demo:
                        feed = "demo";
                        break;

                    case SettingsManager.UpdateChannel.QA:
                        feed = "qa";
                        break;
                }

                updateFeed = string.Format(Environment.GetEnvironmentVariable("ARMOUR_UPDATE_FEED_URI") ?? Meta.strUpdateFeedURI, feed);
            }
            else
            {
                // Provide full update feed URI from the custom brand
                updateFeed = Meta.strUpdateFeedURI;
            }
            return updateFeed;
        }

        // Assemble and cache the release notes URI
        private static string BuildReleaseNotesURI()
        {
            if (Branding == AppBranding.Armour)
            {
                // Derive feed type from preferences, to use between the official and alternative update feeds
                if (Settings.UpdateFeed != SettingsManager.UpdateChannel.Production)
                {
                    string suffix;
                    switch (Settings.UpdateFeed)
                    {
                        case SettingsManager.UpdateChannel.Test:
                        default:
                            suffix = "_test";
                            break;
                        case SettingsManager.UpdateChannel.Partners:
                            suffix = "_partners";
                            break;
                        case SettingsManager.UpdateChannel.Sales:
                            suffix = "_sales";
                            break;
                        case SettingsManager.UpdateChannel.Demo:
                            suffix = "_demo";
                            break;

                        case SettingsManager.UpdateChannel.QA:
                            suffix = "_qa";
                            break;
                    }

                    releases = string.Format(Meta.strReleaseNotesURI, suffix);
                }
                else
                {
                    releases = string.Format(Meta.strReleaseNotesURI, string.Empty);
                }
            }
            else
            {
                // Provide full release note link from the custom brand
                releases = Meta.strReleaseNotesURI;
            }
            return releases;
        }

        #endregion

        #region Initialization and Lifecycle

        public static void Init(string[] args)
        {
            // Process command line data
            Meta.ProcessCommandLine(args);
        }

        /**
         * Sets up the app's core environment
         * - Tell the system about app identity
         * - Resolve path statics
         * - Create managers and start the core
         */
        public static void Start()
        {
            // Set exception handlers
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // Make sure the taskbar picks up our app for pinning
            _ = Shell.SetCurrentProcessExplicitAppUserModelID(Meta.AppShellID);

            // Setup folders
            Meta.SetupEnvironment();

            // Setup logging; it is routed to the core once the core logging starts (Load)
            Meta.SetupLogger(false);

            // Set up server managers before the core start
            Meta.Settings = new SettingsManager();
            Meta.Windows = new WindowManager();
            Meta.Tray = new TrayManager();
            Meta.Notifications = new NotificationManager();
            Meta.Lookup = new ContactsLookup();
            Meta.Updates = new UpdateManager();
            Meta.Commands = new ActionManager();

            // Early part of settings upgrade
            UpgradeEarly();

            // Config Core
            Core.Start(Meta.AppFolderCore);

            // Set up server managers after the core start
            Meta.Connect = new ConnectionManager();
            Meta.Calls = new CallManager();
            Meta.Contacts = new ContactsManager();
            Meta.Messages = new MessageManager();
            Meta.Files = new FileManager();
            Meta.Presence = new PresenceManager();

            // Clean up legacy settings and rewrite them
            Meta.Settings.CleanUp();

            // Complete upgrade
            Upgrade();
        }

        public static void InjectServices(IServiceProvider serviceProvider)
        {
            Meta.Connect.SetServices(serviceProvider.GetService<IKmsService>());
            Meta.Updates.SetServices(serviceProvider.GetService<IAppInfoService>());
        }

        /**
        * Sets up the app's runtime user environment
        * - Settings upgrade after decryption
        * - Logging subsystem
        */
        public static void Load()
        {
            // Finish upgrade
            UpgradeOnDecrypt();

            // Start logging only if local logging is enabled
            if (Meta.Settings.IsLoggingEnabled && Meta.Core.Logging != null)
            {
                Meta.Core.Logging.Start();

                // Route logging to the core
                Meta.SetupLogger();
            }
        }

        /**
         * Finalizes the setup of the app's core environment
         * - Internal event handlers
         * - Client service initialization
         */
        public static void Init()
        {
            // Initialize connection handling
            Meta.Connect.Init();

            // Activate listening services
            Meta.Activate();
        }

        /**
        * Main application event processing loop control
        */
        public static void Activate()
        {
            Meta.Connect.Start();
            Meta.Notifications.Start();
            Meta.Messages.Start();
            Meta.Files.Start();
            Meta.Calls.Start();
        }

        /**
         * Performs cleanup
         * - Stops messaging, files, notifications and connection
         * - Stops core logging
         * - Releases the core
         * - Saves settings
         */
        public static void Stop()
        {
            // Stop all activities
            Meta.Messages.Stop();
            Meta.Files.Stop();
            Meta.Notifications.Stop();
            Meta.Connect.Stop();

            if (Meta.Settings.IsLoggingEnabled)
            {
                Meta.SetupLogger(false);
                Meta.Core.Logging.Stop();
            }

            // Make sure the Core keys, user details etc. are safely removed
            Meta.Core.Stop();

            // Finally dispose core mediator
            Meta.Core.Dispose();

            // Make sure cleaned up settings are saved
            Meta.Settings.CleanUp();
            Meta.Settings.Save();
        }

        /**
        * Client termination and last minute handling
        */
        public static void Shutdown()
        {
            try
            {
                if (Meta.Core?.SIP?.IsInCall() ?? false)
                {
                    Meta.Calls?.HangUp();
                }
            }
            catch { }

            // Preliminary close actions
            App.Self?.Dispatcher?.Invoke(() =>
            {
                (App.Self?.MainWindow as MainWindow)?.OnBeforeShutdown();
            });

            // Request a closure of the main window, which will terminate the application
            App.Self?.Dispatcher?.InvokeAsync(() =>
            {
                (App.Self?.MainWindow as MainWindow)?.ExplicitClose();
            });
        }

        #endregion

        #region Logging

        // Enable external logging
        public static void SetupLogger(bool isCoreLoggerEnabled = true)
        {
            if (isCoreLoggerEnabled)
            {
                if (Meta.IsDebugBuild)
                {
                    Meta.LogWriter = LogCoreDebug;
                }
                else
                {
                    Meta.LogWriter = LogCore;
                }
            }
            else
            {
                // Custom trace logging only for debug builds
                if (Meta.IsDebugBuild)
                {
                    Meta.LogWriter = LogDebug;
                }
                else
                {
                    Meta.LogWriter = null;
                }
            }
        }

        // Core log callback target in release
        private static void LogCore(string data)
        {
            Meta.Core.Logging.Write(data + "\n");
        }

        // Logging abstraction in trace output and core log
        public static void Log(string data)
        {
            Meta.LogWriter?.Invoke(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + "armour-client" + " " + data);
            Trace.WriteLine(data);
        }

        // Core log callback target in debug
        private static void LogCoreDebug(string data)
        {
            Meta.Core.Logging.Write(data + "\n");
        }

        // Debug log target without core logging
        private static void LogDebug(string data)
        {
        }

        // Shortcut
        [Conditional("DEBUG")]
        public static void LogEx(string data)
        {
        }

        #endregion

        #region Build Detection

        // Is this a debug build of release build
        public static bool IsDebugBuild
        {
            get
            {
#if DEBUG
                return true;
#else
			    return false;
#endif
            }
        }

        // Is there a debugger attached?
        public static bool IsRunningUnderDebugger
        {
            get
            {
                return IsDebugBuild && Debugger.IsAttached;
            }
        }

        #endregion


        #region Tests

        public static void Test()
        {
        }

        #endregion


        #region Event Handlers

        // Fail graceully after termination
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Meta.Core.BSS.IsBootstrapCompleted();
        }

        #endregion

        #region Private Methods
        // Processes command line arguments passed to the main window's constructor
        private static void ProcessCommandLine(String[] args)
        {
            if (args.Length > 0)
            {
                switch (args[0])
                {
                    // Autostart by registry entry
                    case "/startmeup":
                    case "-startmeup":
                    case "--startmeup":
                        {
                            Meta.IsAutostarted = true;
                            break;
                        }

                    // Launch with particular action
                    case "/action:dial":
                    case "-action:dial":
                    case "--action:dial":
                        {
                            Meta.LaunchAction = AppLaunchAction.Dialer;
                            break;
                        }
                    case "/action:chat":
                    case "-action:chat":
                    case "--action:chat":
                        {
                            Meta.LaunchAction = AppLaunchAction.Chat;
                            break;
                        }
                    case "/action:search":
                    case "-action:search":
                    case "--action:search":
                        {
                            Meta.LaunchAction = AppLaunchAction.Search;
                            break;
                        }

                    // Launched as {armour}://
                    case "/go":
                    case "-go":
                    case "--go":
                        {
                            // This argument must have URI being second one always
                            if (args.Length > 1 && Uri.TryCreate(args[1], UriKind.Absolute, out Uri uri))
                            {
                                if (string.Equals(uri.Scheme, Meta.AppScheme, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Meta.LaunchAction = AppLaunchAction.DeepLink;
                                    Meta.LaunchURI = uri;
                                }
                            }
                            break;
                        }
                }
            }
        }

        // Setup all OS paths used by the app and affiliated commands
        private static void SetupEnvironment()
        {
            Meta.dataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strAppData);

            Meta.coreFolder = System.IO.Path.Combine(Meta.dataFolder, Meta.strFolderCore);
            FileHelper.ValidateFolder(Meta.coreFolder);

            Meta.filesFolder = System.IO.Path.Combine(Meta.dataFolder, Meta.strFolderFiles);
            FileHelper.ValidateFolder(Meta.filesFolder);

            Meta.tempFolder = System.IO.Path.Combine(Meta.dataFolder, Meta.strFolderTemp);
            FileHelper.ValidateFolder(Meta.tempFolder);

            Meta.avatarFolder = System.IO.Path.Combine(Meta.dataFolder, Meta.strFolderAvatars);
            FileHelper.ValidateFolder(Meta.avatarFolder);

            Meta.uploadFolder = System.IO.Path.Combine(Meta.dataFolder, Meta.strFolderUpload);
            FileHelper.ValidateFolder(Meta.uploadFolder);

            // Necessary certificate resources
            string bssCert1Path = System.IO.Path.Combine(Meta.coreFolder, strBSSCert1File);
            if (!System.IO.File.Exists(bssCert1Path))
            {
                var assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    using (Stream src = assembly.GetManifestResourceStream("Armour.Resources." + strBSSCert1File))
                    using (FileStream dst = new FileStream(bssCert1Path, FileMode.Create))
                    {
                        src.CopyTo(dst);
                    }
                }
            }

            string bssCert2Path = System.IO.Path.Combine(Meta.coreFolder, strBSSCert2File);
            if (!System.IO.File.Exists(bssCert2Path))
            {
                var assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    using (Stream src = assembly.GetManifestResourceStream("Armour.Resources." + strBSSCert2File))
                    using (FileStream dst = new FileStream(bssCert2Path, FileMode.Create))
                    {
                        src.CopyTo(dst);
                    }
                }
            }

            // File paths
            Meta.exePath = Assembly.GetEntryAssembly().Location;
            Meta.exeFolder = System.IO.Path.GetDirectoryName(Meta.exePath);

            // Core library path
            Meta.corePath = System.IO.Path.Combine(Meta.exeFolder, @"Armour.Core.dll");
        }
        #endregion

        public static string GetLoggerPublicKey()
        {
            string pubKey = null;
            var assembly = Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                using (var reader = new StreamReader(assembly.GetManifestResourceStream("Armour.Resources." + strLoggerPublicKeyFile)))
                {
                    pubKey = reader.ReadToEnd();
                }
            }
            return pubKey;
        }

        // Assemble and cache the user agent string
        private static string BuildUserAgentString()
        {
            var sb = new StringBuilder();
            sb.Append(Meta.AppID);
            sb.Append("/");
            sb.Append(Shared.Data.VersionForDisplay);
            sb.Append(" (");
            sb.Append(Environment.Is64BitProcess ? "x64" : "x86");
            sb.Append("; ");
#if DEBUG
            sb.Append("Development");
#else
            sb.Append("Production");
#endif
            sb.Append("; Windows ");
            sb.Append(Environment.OSVersion.Version.ToString());
            sb.Append(")");
            Meta.userAgent = sb.ToString();

            return Meta.userAgent;
        }
    }
}
