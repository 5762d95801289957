/*
 * The program's entry point and WPF application. Main configures logging, clears rolled-over log
 * files and, through SingleInstance, either launches the app or hands its arguments to the
 * instance already running. Launch reads flags and locale, builds the shared DefaultService with
 * app credentials, proxy and stored user credentials, and shows the drop target window. It then
 * starts update checks, acts on the arguments, listens for later instances and extension requests,
 * and runs the message loop until exit. Arguments from either source go through ParseAndExecute,
 * which turns them into uploads, shortened links or notes.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Globalization;
using System.Threading;
using System.Net;
using System.Runtime.InteropServices;
using System.Linq;
using System.Timers;
using log4net;
using log4net.Config;
using System.Collections.Generic;

using Talverio.App.Classes.AddOns;
using Talverio.App.Classes.Util;
using Talverio.App.Forms;
using Talverio.App.Gui;
using Talverio.App.I18n;
using Talverio.App.Internal;
using Talverio.App.Properties;
using Talverio.App.Ui;
using Talverio.App.Util;
using Talverio.App.Version;
using Talverio.Api;
using Talverio.Api.Utils;


namespace Talverio.App
{
    class Windroplr : System.Windows.Application, IApplicationUpdateEventListener
    {
        /// <summary>
        /// Used at launch to bound the process's working set. GetCurrentProcess returns a
        /// pseudo-handle for this process.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetProcessWorkingSetSize(IntPtr handle, IntPtr min, IntPtr max);
        [DllImport("kernel32.dll")]
        static extern IntPtr GetCurrentProcess();

        #region Constants
        public static readonly String AppName = "Talverio";
        public static readonly String AppSite = "http://www.filedrop.example/";
        public static readonly String ForgotSite = AppSite + "forgot";

        public static readonly AppVersion Version = new AppVersion(Assembly.GetEntryAssembly().GetName().Version);

        /// <summary>
        /// Maps the server environment chosen by the /dev flag to its app key, secret and API
        /// endpoint.
        /// </summary>
        private static readonly Dictionary<ServerEnvironment, EnvironmentInfo> ServerEnvs = new Dictionary<ServerEnvironment, EnvironmentInfo>()
        {
            { ServerEnvironment.Production, new EnvironmentInfo("YOUR_APP_KEY", "YOUR_APP_SECRET", "https://api.filedrop.example/") },
            { ServerEnvironment.Development, new EnvironmentInfo("app_2_publickey", "app_2_privatekey", "http://sandbox.filedrop.example:8069/") }
        };

        private static readonly string ExtensionsPipeId = "TalverioES_NamedPipe";

        private static string LoggerConfigFile = "log4net-config.xml";
        private static ILog Logger = LogManager.GetLogger("Windroplr");
        #endregion

        #region Properties
        private System.Timers.Timer updateTimer;
        private UpdateChecker updateChecker;

        public static bool TranslucentActionArea { get; private set; }
        public static bool DebugEnabled { get; private set; }

        public static ITalverioService DefaultService { get; private set; }
        /// <summary>
        /// True whenever an account is stored in settings. ParseAndExecute refuses to act on any
        /// argument without one.
        /// </summary>
        public static bool AreUserCredentialsSet { get { return Settings.Default.Account != null; } }
        #endregion

        #region Constructor
        private Windroplr() { }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a UserCrendentials instance with the credentials stored in the user settings and
        /// sets the DefaultUserCredentials property of the default service instance.
        /// </summary>
        public static void UpdateServiceUserCredentialsFromSettings()
        {
            Account a = Settings.Default.Account;
            if (a == null)
            {
                DefaultService.DefaultUserCredentials = null;
            }
            else
            {
                // The stored value is read as Base64 of bytes protected with Windows DPAPI for the
                // current user, which are unprotected and decoded as UTF-8. If the value is null,
                // not Base64 or cannot be unprotected, the catch keeps the raw setting, null
                // included.
                string hashedPassword = Settings.Default.HashedPassword;
                try
                {
                    hashedPassword = System.Text.Encoding.UTF8.GetString(System.Security.Cryptography.ProtectedData.Unprotect(
                        Convert.FromBase64String(hashedPassword), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
                }
                catch (Exception)
                {
                    // A hash stored unprotected by an earlier version is used as it is.
                }
                // Dereferences DefaultService, so it can only run once Launch has created the
                // service.
                DefaultService.DefaultUserCredentials = new UserCredentials(a.Email, hashedPassword);
            }
        }

        public static void Launch(SingleInstance instance, string[] args)
        {
            string locale = null;
            bool devFlag = false;

            // DebugEnabled is reset on each launch, while TranslucentActionArea is only ever set
            // to true here.
            DebugEnabled = false;

            // Flag names match case-insensitively, but the /locale= prefix is case-sensitive. A
            // later /locale= overrides an earlier one. All other arguments are left for
            // ParseAndExecute.
            foreach (var arg in args)
            {
                if ("/debug".Equals(arg, StringComparison.OrdinalIgnoreCase))
                {
                    DebugEnabled = true;
                }
                else if ("/translucent".Equals(arg, StringComparison.OrdinalIgnoreCase))
                {
                    TranslucentActionArea = true;
                }
                else if ("/dev".Equals(arg, StringComparison.OrdinalIgnoreCase))
                {
                    devFlag = true;
                }
                else if (arg.StartsWith("/locale="))
                {
                    // 8 is the length of "/locale=", so "/locale=de-DE" yields "de-DE".
                    locale = arg.Substring(8);
                }
            }

            // "/locale=" wins over a stored ForceLocale; with neither, the system's locale stays.
            if (locale == null && !string.IsNullOrEmpty(Settings.Default.ForceLocale))
            {
                locale = Settings.Default.ForceLocale;
            }

            if (locale != null)
            {
                Logger.DebugFormat("Setting locale to: {0}.", locale);
                try
                {
                    // CurrentUICulture decides which translated resources load, and CurrentCulture
                    // decides how numbers and dates are formatted. Both are set on the startup
                    // thread only.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(locale);
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(locale);
                }
                catch (CultureNotFoundException)
                {
                    // An unknown locale leaves the system's.
                    Logger.ErrorFormat("Unknown locale: {0}.", locale);
                }
            }
            else
            {
                Logger.DebugFormat("Assuming default locale: {0}.", Thread.CurrentThread.CurrentUICulture);
            }

            ServerEnvironment env = devFlag ? ServerEnvironment.Development : ServerEnvironment.Production;

            EnvironmentInfo envInfo = Windroplr.ServerEnvs[env];
            AppCredentials appCredentials = new AppCredentials(envInfo.AppKey, envInfo.AppSecret);
            // The agent string is windroplr/ followed by Version.ToString().
            string userAgent = string.Format("windroplr/{1}", AppName, Version.ToString());
            // DefaultService must exist before SetupProxy and
            // UpdateServiceUserCredentialsFromSettings run, because both write to it.
            Windroplr.DefaultService = new DefaultTalverioService(userAgent, appCredentials, envInfo.Endpoint);

            Windroplr.SetupProxy();

            // After each successful drop, the stored account's drop count goes up by one and its
            // used space by the drop's size. Failed operations change nothing. Settings are saved
            // even when no account is stored.
            DropCreationController.Default.OperationFinish += (s, e) =>
            {
                var op = (CreateDropOperation)s;
                if (!op.IsSuccessful)
                {
                    return;
                }
                var acc = Settings.Default.Account;

                if (acc != null)
                {
                    acc.DropCount += 1UL;
                    acc.UsedSpace += op.Result.Size;
                }

                Settings.Default.Account = acc;
                Settings.Default.Save();
            };

            Windroplr.UpdateServiceUserCredentialsFromSettings();

            var launcher = new Windroplr();

            launcher.MainWindow = DropTarget.Instance;
            if (!DropTarget.Instance.IsSetup)
            {
                DropTarget.Instance.Setup();
            }
            launcher.MainWindow.Show();

            if (Settings.Default.CheckForUpdates)
            {
                // Checks for updates in intervals of 10 minutes
                launcher.updateTimer = new System.Timers.Timer(10 * 60000);
                // AutoReset keeps the timer firing every 600000 ms until UpdateAvailable stops it.
                // Elapsed runs on a thread-pool thread.
                launcher.updateTimer.AutoReset = true;
                launcher.updateChecker = new UpdateChecker(Windroplr.Version, launcher);
                launcher.updateTimer.Elapsed += (sender, e) =>
                {
                    launcher.updateChecker.CheckForUpdates();
                };

                launcher.updateTimer.Start();
                // One check runs right away instead of waiting for the first tick.
                launcher.updateChecker.CheckForUpdates();
            }


            // The startup arguments are handled before the app listens to other instances, through
            // the same path as forwarded arguments.
            ParseAndExecute(args);

            // Setup to listen to further requests from other instances
            instance.PipeServer.RequestReceived += HandleArgumentsReceived;
            instance.ListenForArgumentsFromOtherInstances();

            // Serves the extensions, such as the Outlook add-in, that upload through the app.
            var extensionsServer = new ExtensionsServer(ExtensionsPipeId);
            extensionsServer.Start();

            // Asks Windows to keep the working set between 10 MiB (10485760 bytes) and 80 MiB
            // (83886080 bytes). A false return is only logged, and launch continues.
            bool workingSetResult = SetProcessWorkingSetSize(GetCurrentProcess(), new IntPtr(10 * 1024 * 1024), new IntPtr(80 * 1024 * 1024));
            if (!workingSetResult)
            {
                Logger.Error("Failed to set working set size.");
            }
            else
            {
                Logger.Info("Set working set size.");
            }

            // Run blocks until the application shuts down. Only then is the extensions server
            // stopped and the service cleaned up.
            launcher.Run();

            extensionsServer.Stop();
            Windroplr.DefaultService.Cleanup();
        }

        /// <summary>
        /// Reads the proxy settings into DefaultService, so it can be called again after they
        /// change. A non-blank host sets a WebProxy on ProxyPort, with credentials added only when
        /// both user name and password are non-blank. A blank host clears any proxy.
        /// </summary>
        public static void SetupProxy()
        {
            if (!String.IsNullOrWhiteSpace(Settings.Default.ProxyHost))
            {
                Windroplr.DefaultService.Proxy = new WebProxy(Settings.Default.ProxyHost, (int)Settings.Default.ProxyPort);

                if (!String.IsNullOrWhiteSpace(Settings.Default.ProxyUsername)
                    && !String.IsNullOrWhiteSpace(Settings.Default.ProxyPassword))
                {
                    Windroplr.DefaultService.Proxy.Credentials = new NetworkCredential(
                        Settings.Default.ProxyUsername,
                        Settings.Default.ProxyPassword);
                }
            }
            else
            {
                Windroplr.DefaultService.Proxy = null;
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Called by UpdateChecker through IApplicationUpdateEventListener. It stops and closes the
        /// timer so no further checks run, then offers to open the download page.
        /// </summary>
        public void UpdateAvailable(AppVersion version)
        {
            // Stop further update checks
            this.updateTimer.Stop();
            this.updateTimer.Close();
            this.updateChecker = null;

            string msg = string.Format("A new version {0} is available.\nDo you want to upgrade?", version);
            string title = String.Format("{0} update available", Windroplr.AppName);

            var result = MessageBox.Show(msg, title, MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                IntegrationUtil.OpenInBrowser(Windroplr.AppSite + "windows/download");
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Deletes rolled-over logs in the Log folder under CommonApplicationData. Only paths
        /// containing ".log." are removed, such as app.log.1, while app.log itself stays. A file
        /// that cannot be deleted is logged and skipped.
        /// </summary>
        private static void DeleteLogFiles()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var logDir = Path.Combine(path, AppName, "Log");
            if (Directory.Exists(logDir))
            {
                var files = Directory.GetFiles(logDir);
                foreach (string logFile in files)
                {
                    if (logFile.Contains(".log."))
                    {
                        try
                        {
                            File.Delete(logFile);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(String.Format("Error deleting the log file[{0}]", logFile), e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raised by the pipe server when a later instance passes its arguments. They are logged
        /// one by one, then handled exactly as if they had been given at launch.
        /// </summary>
        private static void HandleArgumentsReceived(object sender, ArgumentsReceivedEventArgs e)
        {
            Logger.Debug("Received args from other instance...");

            foreach(string s in e.Args)
            {
                Logger.Debug(s);
            }

            ParseAndExecute(e.Args);
        }

        /// <summary>
        /// Null or empty args do nothing. With no stored account, the user sees an error and no
        /// argument is acted on.
        /// </summary>
        private static void ParseAndExecute(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return;
            }

            // Check for credentials
            if (!AreUserCredentialsSet)
            {
                NotificationController.Default.Error(Strings.Error_Title_AccountNotConfigured, Strings.Error_Message_AccountNotConfigured);
                return;
            }

            // Handle direct uploads
            IList<string> rawFiles = new List<string>();
            string[] files;
            // Loose file paths are collected and uploaded after the loop, whereas -upload= and URL
            // arguments are dispatched as they are met.
            foreach (var arg in args)
            {
                if (arg.StartsWith("-upload="))
                {
					// Each -upload= kind carries Base64 text after its semicolon, and the
					// Substring offset is the prefix length: 13 for "-upload=link;" and
					// "-upload=file;", 14 for "-upload=files;". "-upload=files;" has 's' where
					// "-upload=file;" has ';', so the two never match each other. A failed decode
					// is logged, and only that argument is skipped.
					if (arg.StartsWith("-upload=link;"))
					{
						try
						{
							DropCreationController.Default.ShortenLink(TextUtils.Base64Decode(arg.Substring(13)));
						}
						catch (Exception e)
						{
							Logger.Debug("Failed to parse upload link argument '" + arg + "': " + e.Message);
						}
					} 
					else if (arg.StartsWith("-upload=file;"))
					{
						try
						{
							DropCreationController.Default.UploadFile(TextUtils.Base64Decode(arg.Substring(13)));
						}
						catch (Exception e)
						{
							Logger.Debug("Failed to parse upload file argument '" + arg + "': " + e.Message);
						}
					}
					else if (arg.StartsWith("-upload=files;"))
					{
						try
						{
							// The decoded text is split on commas, so "C:\a.txt,C:\b.txt" gives
							// two paths sent as one multi-file upload.
							files = TextUtils.Base64Decode(arg.Substring(14)).Split(',');
						} 
						catch (Exception e)
						{
							Logger.Debug("Failed to parse upload files argument '" + arg + "': " + e.Message);
							// Only this argument is skipped; the rest are still parsed.
							continue;
						}

						DropCreationController.Default.UploadMultipleFiles(files);
					}
					else if (arg.StartsWith("-upload=note-"))
					{
						try
						{
							// Offsets 19, 18 and 22 are the lengths of the plain, code and
							// markdown prefixes. Any other note- kind is logged and ignored.
							if (arg.StartsWith("-upload=note-plain;"))
							{
						 		DropCreationController.Default.ComposeNote(TextUtils.Base64Decode(arg.Substring(19)), DropNoteType.Plain);
							}
							else if (arg.StartsWith("-upload=note-code;"))
							{
								DropCreationController.Default.ComposeNote(TextUtils.Base64Decode(arg.Substring(18)), DropNoteType.Code);
							}
							else if (arg.StartsWith("-upload=note-markdown;"))
							{
								DropCreationController.Default.ComposeNote(TextUtils.Base64Decode(arg.Substring(22)), DropNoteType.Markdown);
							}
							else
							{
								Logger.Debug("Ignored invalid argument: " + arg);
							}
						} 
						catch (Exception e)
						{
							Logger.Debug("Failed to parse upload note argument '" + arg + "': " + e.Message);
						}
					}

                    // Every -upload= argument ends here, even one of an unknown kind, so it is
                    // never taken as a URL or a file path.
                    continue;
                }

				// Handle URLs
				if (arg.StartsWith("http://") || arg.StartsWith("https://"))
				{
					DropCreationController.Default.ShortenLink(arg);
					continue;
				}

                // Centralizes only existing files, and ignore commands
                if (!arg.StartsWith("-") && FileUtils.FileExists(arg))
                {
                    rawFiles.Add(arg);
                }
            }

            // A single file is uploaded by itself. Two or more go up together in one multi-file
            // call.
            if (rawFiles.Count == 1)
            {
                DropCreationController.Default.UploadFile(rawFiles[0]);
            }
            else if (rawFiles.Count > 1)
            {
                DropCreationController.Default.UploadMultipleFiles(rawFiles.ToArray());
            }
        }
        #endregion

        #region Main
        /// <summary>
        /// WPF needs the main thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The SingleInstance is disposed only after Launch returns, when the message loop has
            // ended, or right after the arguments are forwarded.
            using (SingleInstance instance = new SingleInstance())
            {
                // Configures the Logger subsystem. 
                XmlConfigurator.Configure(new System.IO.FileInfo(Path.Combine(Utils.AssemblyDirectory, LoggerConfigFile)));

                // Runs on every start, including one that only forwards its arguments, and only
                // after logging is configured.
                Windroplr.DeleteLogFiles();

                if (instance.IsFirstInstance)
                {
                    // Start the application
                    Windroplr.Launch(instance, args);
                }
                else
                {
                    instance.PassArgumentsToFirstInstance(args);
                }
            }
        }
        #endregion
    }
}
