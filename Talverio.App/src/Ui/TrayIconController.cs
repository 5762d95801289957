/*
 * Runs the application's notification-area icon and its context menu, and wires both to a drop
 * target passed to AttachToDropTarget. That call builds the TaskbarIcon and subscribes to the
 * drop-creation controller's upload events. While an upload runs, a cancel item sits below the
 * recent-drops header and the icon steps through twelve progress frames on a short one-shot timer.
 * After a successful upload the new drop goes at the top of the menu, into the cache and onto the
 * clipboard. The recent-drops items load from the cache at setup and refresh from the service
 * every ten seconds while the menu is open. Handlers called from other threads re-post themselves
 * to the menu's dispatcher, and locks guard the drop list and the progress state.
 */
extern alias NotifyIconCore;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using H.NotifyIcon;
using NotifyIconCore::H.NotifyIcon.Core;
using Talverio.Api;
using Talverio.App.Util;
using Talverio.App.Hook;
using Talverio.App.Properties;
using System.Windows.Controls;
using Talverio.App.Gui;
using System.Timers;
using Icon = System.Drawing.Icon;
using Timer = System.Timers.Timer;
using System.Threading;

namespace Talverio.App.Ui
{
    public class TrayIconController
    {

        /// <summary>
        /// How frequently the recent drops list should refresh in the tray menu.
        /// </summary>
        public static readonly int RefreshInterval = 10000;


        /// <summary>
        /// Minimum time to animate one complete progress ticker cycle, in milliseconds.
        /// </summary>
        public static readonly int MinimumAnimationTime = 300;


        /// <summary>
        /// Icons used in the menus
        /// </summary>
        #region Media Icons
        private static readonly Image MenuCancelIcon = new Image
        {
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-cancel.png"))
        }; 
        /// <summary>
        /// Each static Image here is a WPF element and is set as the Icon of exactly one menu item,
        /// since an element can have only one parent.
        /// </summary>
        private static readonly Image MenuWebsiteIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-website.png")) 
        }; 
        private static readonly Image MenuComposeIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-composer.png")) 
        }; 
        private static readonly Image MenuScreenshotIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-screenshot.png")) 
        }; 
        private static readonly Image MenuClipboardIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-clipboard.png")) 
        }; 
        private static readonly Image MenuClipboardEmptyIcon = new Image {
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-clipboard-empty.png")) 
        }; 
        private static readonly Image MenuTargetIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-target.png")) 
        }; 
        private static readonly Image MenuTargetTopLeftIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-target-topleft.png")) 
        }; 
        private static readonly Image MenuTargetTopRightIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-target-topright.png")) 
        }; 
        private static readonly Image MenuTargetBottomLeftIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-target-bottomleft.png")) 
        }; 
        private static readonly Image MenuTargetBottomRightIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-target-bottomright.png")) 
        }; 
        private static readonly Image MenuAccountIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-account.png")) 
        }; 
        private static readonly Image MenuSettingsIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-settings.png")) 
        }; 
        private static readonly Image MenuAboutIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-about.png")) 
        }; 
        private static readonly Image MenuDebugIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-debug.png")) 
        }; 
        private static readonly Image MenuDebugConsoleIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-debug-console.png")) 
        }; 
        private static readonly Image MenuExitIcon = new Image { 
            Source = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-quit.png")) 
        }; 
        /// <summary>
        /// These are plain BitmapImage sources rather than Image elements, because every
        /// recent-drop item needs its own Image wrapper around a shared source.
        /// </summary>
        private static readonly BitmapImage MenuDropOpen = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-drop-open.png")); 
        private static readonly BitmapImage MenuDropCopy = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-drop-copy.png")); 
        private static readonly BitmapImage MenuDropDelete = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/menu-drop-delete.png")); 
        private static readonly BitmapImage DropLinkIcon = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/drop-link.png")); 
        private static readonly BitmapImage DropNoteIcon = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/drop-note.png")); 
        private static readonly BitmapImage DropAudioIcon = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/drop-audio.png")); 
        private static readonly BitmapImage DropVideoIcon = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/drop-video.png")); 
        private static readonly BitmapImage DropImageIcon = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/drop-image.png")); 
        private static readonly BitmapImage DropArchiveIcon = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/drop-archive.png")); 
        private static readonly BitmapImage DropFileIcon = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/drop-file.png"));
        #endregion

		/// <summary>
		/// Icons that are used in the system tray.
		/// </summary>
		private static readonly Icon IdleIcon = Talverio.App.Properties.Resources.active;
		/// <summary>
		/// The tray icon's current handle is later compared with ErrorIcon.Handle, so the error
		/// state is detected by handle identity with this static instance.
		/// </summary>
		private static readonly Icon DisabledIcon = Talverio.App.Properties.Resources.disabled;
		private static readonly Icon ErrorIcon = Talverio.App.Properties.Resources.error;
	    /// <summary>
	    /// Frame 0 is shown when an upload starts and frame 11 (Length - 1) corresponds to 100
	    /// percent in ProgressImageIndexForProgress.
	    /// </summary>
	    private static Icon[] ProgressIcons = new Icon[]
	        {
	            Properties.Resources.p1,
	            Properties.Resources.p2,
	            Properties.Resources.p3,
	            Properties.Resources.p4,
	            Properties.Resources.p5,
	            Properties.Resources.p6,
	            Properties.Resources.p7,
	            Properties.Resources.p8,
	            Properties.Resources.p9,
	            Properties.Resources.p10,
	            Properties.Resources.p11,
	            Properties.Resources.p12
	        };

		/// <summary>
		/// Menu items for recent drops that are currently inserted into ContextMenu, kept in the
		/// same top-to-bottom order as the menu, so Last is always the lowest drop item and is the
		/// one removed when trimming. Code that changes the list locks on it.
		/// </summary>
		private readonly LinkedList<MenuItem> lastDrops = new LinkedList<MenuItem>();

		private DropTarget dropTarget;

		/// <summary>
		/// True only while a ListDrops request that Execute reported as started is outstanding; it
		/// keeps the timer and the menu opening from starting a second request.
		/// </summary>
		private bool isRefreshing = false;
		/// <summary>
		/// Set by the menu's Opened handler and cleared by Closed; the refresh loop only continues
		/// while it is true.
		/// </summary>
		private bool menuIsOpen = false;
		
		private System.Timers.Timer refreshTimer;
		private System.Timers.Timer progressTimer;
		/// <summary>
		/// Guards progressTimer and the progress values, because the timer's Elapsed handler runs
		/// on a thread-pool thread while upload events arrive on the UI thread.
		/// </summary>
		private readonly object progressMutex = new object();
		
		/// <summary>
		/// Latest reported upload percentage; values above 100 tell the frame timer to finish and
		/// restore the idle icon.
		/// </summary>
		private double actualProgress;
		/// <summary>
		/// Index into ProgressIcons of the frame currently displayed; it only moves forward, one
		/// frame per timer tick.
		/// </summary>
		private int currentProgressImageIndex;
		
		/// <summary>
		/// Only in the menu while an upload runs, inserted directly below recentDrops by
		/// UploadStart and removed by OperationFinish.
		/// </summary>
		private MenuItem cancelUpload;
		private MenuItem recentDrops;

		private MenuItem talverioWebsite;
		private MenuItem composer;
		private MenuItem screenshot;
		private MenuItem clipboardUpload;
		private MenuItem resetPosition;
		private MenuItem account;
		private MenuItem settings;
		private MenuItem about;
		private MenuItem exit;
		private MenuItem debug;
		
		private TrayIconPopup trayIconPopup;

        static readonly Object mutex = new Object();
        private static TrayIconController instance = null;

        public HotkeyController HotkeyController { get; set; }
        public DropCreationController DropCreationController { get; set; }
        public TaskbarIcon TaskbarIcon { get; private set; }
        public ContextMenu ContextMenu { get; private set; }

		/// <summary>
		/// Lazily creates one shared controller with double-checked locking on mutex; the second
		/// null check stops two threads that both saw null from creating two instances.
		/// </summary>
		public static TrayIconController Default
        {
            get
            {
                if (instance == null)
                {
                    lock (mutex)
                    {
                        if (instance == null)
                        {
                            instance = new TrayIconController();
                        }
                    }
                }
                return instance;
            }
        }
        
        
        public TrayIconController()
        {

        }


        /// <summary>
        /// Must run before any other member is used, because it creates TaskbarIcon, ContextMenu
        /// and trayIconPopup. The controllers are copied first since SetupTaskbarIcon subscribes to
        /// DropCreationController, and SetupTaskbarIcon runs before SetupMenu because SetupMenu
        /// attaches the menu to TaskbarIcon.
        /// </summary>
        public void AttachToDropTarget(DropTarget dropTarget)
        {
            this.dropTarget = dropTarget;

            DropCreationController = dropTarget.DropCreationController;
            HotkeyController = dropTarget.HotkeyController;

            SetupTaskbarIcon(dropTarget);
            SetupMenu(dropTarget);
        }

        private delegate void ShowCustomBalloonDelegate(string url);

        /// <summary>
        /// When called off the icon's UI thread it re-posts itself with BeginInvoke and returns at
        /// once, so the balloon appears later on the UI thread. The text is built from the
        /// Tray_UrlCopied format with the URL, and BalloonTime, cast to int, is passed as the
        /// timeout.
        /// </summary>
        public void ShowCustomBalloon(string url)
        {
            if (!TaskbarIcon.Dispatcher.CheckAccess())
            {
                ShowCustomBalloonDelegate d = new ShowCustomBalloonDelegate(ShowCustomBalloon);
                TaskbarIcon.Dispatcher.BeginInvoke(d, url);
            }
            else
            {
                string text = String.Format(I18n.Strings.Tray_UrlCopied, url);
                CustomBalloon cb = new CustomBalloon(url, text);

                this.TaskbarIcon.ShowCustomBalloon(
                    cb, System.Windows.Controls.Primitives.PopupAnimation.Slide, (int)Settings.Default.BalloonTime);
            }
        }


        public delegate void ParameterlessDelegate();


        /// <summary>
        /// Re-posts itself to the menu's dispatcher when called from another thread, because WPF
        /// menu items may only be changed on their own thread.
        /// </summary>
        public void EnableUploadItems()
        {
            if (!ContextMenu.Dispatcher.CheckAccess())
            {
                ParameterlessDelegate d = new ParameterlessDelegate(EnableUploadItems);
                ContextMenu.Dispatcher.BeginInvoke(d);
                return;
            }
            screenshot.IsEnabled = true;
            composer.IsEnabled = true;
            clipboardUpload.IsEnabled = true;
        }


        /// <summary>
        /// Same dispatcher re-posting as EnableUploadItems; the three upload entries stay disabled
        /// until Enable runs or the menu is reopened while signed in.
        /// </summary>
        public void DisableUploadItems()
        {
            if (!ContextMenu.Dispatcher.CheckAccess())
            {
                ParameterlessDelegate d = new ParameterlessDelegate(DisableUploadItems);
                ContextMenu.Dispatcher.BeginInvoke(d);
                return;
            }
            screenshot.IsEnabled = false;
            composer.IsEnabled = false;
            clipboardUpload.IsEnabled = false;
        }


        /// <summary>
        /// Shows the error icon at once and starts a one-shot 5000 ms timer. When it fires it
        /// clears notifications and calls ResetIcon only if the error icon is still the one shown,
        /// so any icon set in between is kept. A null message leaves the popup text unchanged.
        /// </summary>
        public void SwitchToErrorIcon(string message = null)
        {
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = 5000;
            timer.AutoReset = false;
            timer.Elapsed += (sender, e) =>
            {
                // The tray's current icon handle is compared with the error icon's handle, which is
                // how the code tells that the error state is still the one being shown.
                if (TaskbarIcon.TrayIcon.Icon == ErrorIcon.Handle)
                {
                    TaskbarIcon.ClearNotifications();
                    ResetIcon();
                }
            };
            TaskbarIcon.UpdateIcon(ErrorIcon);
            if(message != null)
                trayIconPopup.UpdateText(message);
            timer.Start();
        }


        /// <summary>
        /// Unlike the error icon, this state has no timer; it stays until ResetIcon or another icon
        /// update replaces it.
        /// </summary>
        public void SwitchToDisabledIcon(string message = null)
        {
            TaskbarIcon.UpdateIcon(DisabledIcon);
            if(message != null)
                trayIconPopup.UpdateText(message);
        }


        /// <summary>
        /// Without stored credentials it shows the disabled icon with the no-account text instead
        /// of the idle one. Otherwise the popup text goes back to the app name and version.
        /// </summary>
        public void ResetIcon()
        {
            if (!Windroplr.AreUserCredentialsSet) {
                SwitchToDisabledIcon(I18n.Strings.Tray_NoAccount);
                return;
            }
            trayIconPopup.UpdateText(Windroplr.AppName + " " + Windroplr.Version);
            TaskbarIcon.UpdateIcon(IdleIcon);
        }
        

        /// <summary>
        /// Does nothing once the TaskbarIcon has been disposed.
        /// </summary>
        public void ShowInfoTip(string title, string message)
        {
            if (!TaskbarIcon.IsDisposed)
                TaskbarIcon.ShowNotification(title, message, NotificationIcon.Info);
        }

        
        /// <summary>
        /// Also switches to the error icon for five seconds and puts the message in the popup.
        /// </summary>
        public void ShowWarningTip(string title, string message)
        {
            if (!TaskbarIcon.IsDisposed)
            {
                TaskbarIcon.ShowNotification(title, message, NotificationIcon.Warning);
                SwitchToErrorIcon(message);
            }
        }

        
        public void ShowErrorTip(string title, string message)
        {
            if (!TaskbarIcon.IsDisposed)
            {
                TaskbarIcon.ShowNotification(title, message, NotificationIcon.Error);
                SwitchToErrorIcon(message);
            }
        }


        /// <summary>
        /// The icon text and idle icon are set right after ForceCreate. The upload event handlers
        /// hooked here may be raised from worker threads, which is why most of them check the
        /// dispatcher before touching the menu.
        /// </summary>
        private void SetupTaskbarIcon(DropTarget dropTarget)
        {
            TaskbarIcon = new TaskbarIcon();
            TaskbarIcon.UseLayoutRounding = true;
            
            TaskbarIcon.ToolTipText = String.Format("{0} {1}", Windroplr.AppName, Windroplr.Version);
            TaskbarIcon.ForceCreate(false);
            TaskbarIcon.UpdateIcon(IdleIcon);

            DropCreationController.UploadStart += DropCreationController_UploadStart;
            DropCreationController.UploadProgress += DropCreationController_UploadProgress;
            DropCreationController.UploadFinish += DropCreationController_UploadFinish;
            DropCreationController.OperationFinish += DropCreationController_OperationFinish;
            DropCreationController.Busy += DropCreationController_Busy;
            DropCreationController.Clear += DropCreationController_Clear;
            DropCreationController.ZipFailed += DropCreationController_ZipFailed;
            DropCreationController.UploadTooLarge += DropCreationController_UploadTooLarge;
            DropCreationController.UploadEmptyFile += DropCreationController_UploadEmptyFile;
        }


        /// <summary>
        /// Builds every menu item and the menu order, attaches the menu to TaskbarIcon, fills the
        /// recent drops from the cache and creates the popup. It relies on TaskbarIcon and
        /// DropCreationController already being set.
        /// </summary>
        private void SetupMenu(DropTarget dropTarget)
        {
            // AutoReset is false, so each tick fires once and the next one is only started by
            // ListDrops_OperationFinish while the menu is still open.
            refreshTimer = new System.Timers.Timer();
            refreshTimer.Interval = RefreshInterval;
            refreshTimer.AutoReset = false;
            refreshTimer.Elapsed += new ElapsedEventHandler(refreshTimer_Elapsed);
            
            // context menu
            ContextMenu contextMenu = new ContextMenu();
            // Display text formatting is applied only on systems other than XP, as the comment
            // below says.
            contextMenu.MinWidth = 300;
            // the XP rendering engine has trouble with TextOptions.SetTextFormattingMode
            if (!WindowsVersion.IsWindowsXP())
                TextOptions.SetTextFormattingMode(contextMenu, TextFormattingMode.Display);

            // cancel upload
            cancelUpload = new MenuItem();
            cancelUpload.Icon = MenuCancelIcon;
            // Cancelling goes through DropCreationController; the item's removal and the cancelled
            // notice then come from its OperationFinish event.
            cancelUpload.Click += (s, e) => DropCreationController.CancelCurrentUpload();
            
            // recent drops
            recentDrops = new MenuItem();
            // The header is a disabled label while signed in; contextMenu_Opened turns it into a
            // clickable sign-in entry when no credentials are set.
            recentDrops.IsEnabled = false;
            recentDrops.Header = I18n.Strings.Menu_RecentDrops;

            contextMenu.Opened += new RoutedEventHandler(contextMenu_Opened);
            // Closing stops the refresh loop by clearing menuIsOpen and stopping the timer, and
            // clears the header's own child items; the drop items next to it stay in the menu.
            contextMenu.Closed += (s, e) =>
            {
                menuIsOpen = false;
                refreshTimer.Stop();
                recentDrops.Items.Clear();
            };

            // website
            talverioWebsite = new MenuItem();
            talverioWebsite.Header = I18n.Strings.Menu_TalverioWebsite;
            talverioWebsite.Icon = MenuWebsiteIcon;
            talverioWebsite.Click += (s, e) => IntegrationUtil.OpenInBrowser(Windroplr.AppSite);

            // composer
            composer = new MenuItem();
            composer.Icon = MenuComposeIcon;
            composer.Header = I18n.Strings.Menu_ComposeNote;
            composer.Click += (s, e) => ComposerWindow.Instance.Activate();

            // screenshot
            screenshot = new MenuItem();
            screenshot.Icon = MenuScreenshotIcon;
            screenshot.Header = I18n.Strings.Menu_Screenshot;
            // The screenshot window is opened through a Background-priority dispatcher call so the
            // click finishes first; ShowScreenshotWindow keeps re-posting until the menu is
            // hidden.
            screenshot.Click += (s, e) =>
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    (Action)ShowScreenshotWindow);

            // clipboard upload
            clipboardUpload = new MenuItem();
            clipboardUpload.Header = I18n.Strings.Menu_UploadFromClipboard;
            // Reads the dropTarget field rather than the parameter, so it uses whatever target
            // AttachToDropTarget stored last.
            clipboardUpload.Click += (s, e) =>
                ClipboardHelper.UploadFromClipboard(this.dropTarget.ClipboardHook, this.DropCreationController);

            resetPosition = new MenuItem();
            resetPosition.Icon = MenuTargetIcon;
            resetPosition.Header = I18n.Strings.Menu_Position;
            // The Debug submenu is only built when debugging is enabled; debug stays null
            // otherwise, and the menu assembly below checks for that.
            if (Windroplr.DebugEnabled) {
                debug = new MenuItem();
                debug.Icon = MenuDebugIcon;
                debug.Header = "Debug";

                MenuItem debugConsole = new MenuItem();
                debugConsole.Icon = MenuDebugConsoleIcon;
                debugConsole.Header = "Console";

                debugConsole.Click += (s, e) => DebugWindow.Instance.Activate();
                debug.Items.Add(debugConsole);
            }

            MenuItem topLeft = new MenuItem();
            topLeft.Icon = MenuTargetTopLeftIcon;
            topLeft.Header = I18n.Strings.Menu_Position_TopLeft;
            // Each corner item writes -1 to both stored coordinates and then asks the drop target
            // to move to its corner; the four handlers differ only in the corner value.
            topLeft.Click += (s, e) =>
            {
                Settings.Default.DropTargetX = -1;
                Settings.Default.DropTargetY = -1;
                dropTarget.SetPosition(DropTargetPosition.TopLeft);
            };
            resetPosition.Items.Add(topLeft);

            MenuItem topRight = new MenuItem();
            topRight.Icon = MenuTargetTopRightIcon;
            topRight.Header = I18n.Strings.Menu_Position_TopRight;
            topRight.Click += (s, e) =>
            {
                Settings.Default.DropTargetX = -1;
                Settings.Default.DropTargetY = -1;
                dropTarget.SetPosition(DropTargetPosition.TopRight);
            };
            resetPosition.Items.Add(topRight);

            MenuItem bottomLeft = new MenuItem();
            bottomLeft.Icon = MenuTargetBottomLeftIcon;
            bottomLeft.Header = I18n.Strings.Menu_Position_BottomLeft;
            bottomLeft.Click += (s, e) =>
            {
                Settings.Default.DropTargetX = -1;
                Settings.Default.DropTargetY = -1;
                dropTarget.SetPosition(DropTargetPosition.BottomLeft);
            };
            resetPosition.Items.Add(bottomLeft);

            MenuItem bottomRight = new MenuItem();
            bottomRight.Icon = MenuTargetBottomRightIcon;
            bottomRight.Header = I18n.Strings.Menu_Position_BottomRight;
            bottomRight.Click += (s, e) =>
            {
                Settings.Default.DropTargetX = -1;
                Settings.Default.DropTargetY = -1;
                dropTarget.SetPosition(DropTargetPosition.BottomRight);
            };
            resetPosition.Items.Add(bottomRight);

            // show account window
            account = new MenuItem();
            account.Icon = MenuAccountIcon;
            account.Header = I18n.Strings.Tray_Account;
            account.Click += (s, e) => AccountWindow.Instance.Activate();

            // show settings window
            settings = new MenuItem();
            settings.Icon = MenuSettingsIcon;
            settings.Header = I18n.Strings.Menu_Settings;
            settings.Click += (s, e) => SettingsWindow.Instance.Activate();

            // show about
            about = new MenuItem();
            about.Icon = MenuAboutIcon;
            about.Header = I18n.Strings.Menu_About;
            about.Click += (s, e) => AboutWindow.Instance.Activate();

            // exit
            exit = new MenuItem();
            exit.Icon = MenuExitIcon;
            exit.Header = I18n.Strings.Menu_Exit;
            exit.Click += (s, e) => Application.Current.Shutdown();
                        
            // Resulting order: recent-drops header at index 0, separator, the three upload items,
            // position, account, settings, separator, website and about, optional debug,
            // separator, exit. Cancel and drop items are later inserted right after the header.
            contextMenu.Items.Add(recentDrops);
            contextMenu.Items.Add(new Separator());

            contextMenu.Items.Add(composer);
            contextMenu.Items.Add(screenshot);
            contextMenu.Items.Add(clipboardUpload);
            contextMenu.Items.Add(new Separator());

            contextMenu.Items.Add(resetPosition);

            contextMenu.Items.Add(account);
            contextMenu.Items.Add(settings);

            contextMenu.Items.Add(new Separator());

            contextMenu.Items.Add(talverioWebsite);
            contextMenu.Items.Add(about);
            if (debug != null) {
                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add(debug);
            }

            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(exit);

            TaskbarIcon.ContextMenu = contextMenu;
            ContextMenu = contextMenu;

            // Must come after ContextMenu is assigned, since the reload reads ContextMenu.Items to
            // find where to insert.
            ReloadRecentDropsFromCache();
            
            // The popup is created after the menu, so any icon method that writes popup text must
            // not run before SetupMenu has finished.
            trayIconPopup = new TrayIconPopup();
            TaskbarIcon.TrayToolTip = trayIconPopup;

            // Only an Account setting change reacts here: upload items follow whether credentials
            // are set, and the icon is reset only when no upload is busy, so a running upload
            // keeps its progress or disabled icon.
            Settings.Default.PropertyChanged += (pcs, pce) =>
            {
                if ("Account".Equals(pce.PropertyName))
                {
                    if (!Windroplr.AreUserCredentialsSet)
                        DisableUploadItems();
                    else
                        EnableUploadItems();
                    if (!DropCreationController.IsBusy)
                        ResetIcon();
                }
            };
        }


        /// <summary>
        /// Attached as the header's Click handler only in the signed-out state.
        /// </summary>
        private void RecentDrops_SigninClick(object sender, RoutedEventArgs e)
        {
            SigninWindow.Instance.Activate();
        }

        /// <summary>
        /// Runs on each opening: it sets the header and upload items for signed-in or signed-out
        /// state, marks the menu open, starts a refresh unless one is running and picks the
        /// clipboard icon from ClipboardHook.HasData.
        /// </summary>
        private void contextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (Windroplr.AreUserCredentialsSet)
            {
                recentDrops.Header = I18n.Strings.Menu_RecentDrops;
                recentDrops.IsEnabled = false;
                screenshot.IsEnabled = true;
                composer.IsEnabled = true;
                clipboardUpload.IsEnabled = true;

                lock (lastDrops)
                {
                    // Trims from the bottom if MaxRecentDrops was lowered since the items were
                    // added; for example six items with a limit of four removes the lowest two
                    // from both the menu and the list.
                    while (Settings.Default.MaxRecentDrops < lastDrops.Count)
                    {
                        ContextMenu.Items.Remove(lastDrops.Last.Value);
                        lastDrops.RemoveLast();
                    }
                }
            }
            else
            {
                recentDrops.Header = I18n.Strings.Menu_RecentDrops_Signin;
                recentDrops.IsEnabled = true;
                // Removed before it is added, so each open leaves exactly one Click handler.
                recentDrops.Click -= RecentDrops_SigninClick;
                recentDrops.Click += RecentDrops_SigninClick;

                screenshot.IsEnabled = false;
                composer.IsEnabled = false;
                clipboardUpload.IsEnabled = false;
            }
            
            menuIsOpen = true;
            // Starts the first request; later refreshes come from the timer restarted in
            // ListDrops_OperationFinish.
            if (!isRefreshing)
                RefreshRecentDrops();

            if (dropTarget.ClipboardHook.HasData)
                clipboardUpload.Icon = MenuClipboardIcon;
            else
                clipboardUpload.Icon = MenuClipboardEmptyIcon;
        }

        /// <summary>
        /// While the context menu is still visible the method re-posts itself at Background
        /// priority instead of opening the window, so the window only appears once the menu has
        /// gone.
        /// </summary>
        private void ShowScreenshotWindow()
        {
            if (!ContextMenu.IsVisible)
            {
                // wait until context menu is no longer visible
                // (like on application startup)
                ScreenshotWindow.Instance.Activate();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    (Action)ShowScreenshotWindow);
            }
        }


        /// <summary>
        /// Rebuilds the drop items from the cache: it removes the current items, then inserts
        /// cached drops below the header, or below the cancel item during an upload, in cache
        /// order, up to MaxRecentDrops.
        /// </summary>
        private void ReloadRecentDropsFromCache()
        {
            // Example: header at 0 and cancel item at 1 gives index 1, so the first drop is
            // inserted at 2 and the next at 3.
            int index = ContextMenu.Items.IndexOf(recentDrops);
            if (ContextMenu.Items.Contains(cancelUpload))
                index++;

            List<RecentDrop> drops = RecentDropCacheHelper.LoadRecentDropsFromCache();
            int limit = Settings.Default.MaxRecentDrops;
            int count = 0;
            
            // The old items are removed before the list is cleared, so no stale item stays in the
            // menu without being tracked.
            foreach (MenuItem item in lastDrops)
            {
                ContextMenu.Items.Remove(item);
            }

            lock (lastDrops)
            {
                lastDrops.Clear();
                foreach (RecentDrop drop in drops)
                {
                    MenuItem item = CreateRecentDropMenuItem(drop);

                    lastDrops.AddLast(item);

                    // Pre-incrementing places each item after the previous one, keeping menu order
                    // equal to list order.
                    ContextMenu.Items.Insert(++index, item);
                    if (++count >= limit)
                        break;
                }
            }
        }


        /// <summary>
        /// Fires on a thread-pool thread; the checks skip the refresh if the menu has closed or a
        /// request is still pending.
        /// </summary>
        private void refreshTimer_Elapsed(object sender, EventArgs e)
        {
            if (menuIsOpen && !isRefreshing)
                RefreshRecentDrops();
        }


        /// <summary>
        /// Does nothing when signed out. The operation result is handled in
        /// ListDrops_OperationFinish.
        /// </summary>
        private void RefreshRecentDrops()
        {
            if (!Windroplr.AreUserCredentialsSet)
                return;
            
            // Asks for one more drop than MaxRecentDrops, e.g. a limit of 5 requests 6, cast to
            // ushort for ListFilter.
            ushort limit = (ushort)(Settings.Default.MaxRecentDrops + 1);
            ListFilter filter
                = new ListFilter(limit);
            ListDropsOperation op
                = Windroplr.DefaultService.ListDrops(filter);
            op.OperationFinish += new OperationFinishHandler(ListDrops_OperationFinish);
            // Stores what Execute returns, so isRefreshing only turns true when Execute reports
            // the request as started.
            isRefreshing = op.Execute();
        }


        /// <summary>
        /// Re-posts itself to the menu's dispatcher with the same sender and arguments, then clears
        /// isRefreshing before checking success, so a failed request does not block later
        /// refreshes. A failed request only logs and also does not restart the timer.
        /// </summary>
        void ListDrops_OperationFinish(object sender, EventArgs e)
        {
            if (!ContextMenu.Dispatcher.CheckAccess())
            {
                OperationFinishHandler del = new OperationFinishHandler(ListDrops_OperationFinish);
                ContextMenu.Dispatcher.BeginInvoke(del, sender, e);
                return;
            }

            isRefreshing = false;

            ListDropsOperation op = (ListDropsOperation)sender;
            if (!op.IsSuccessful)
            {
                Logger.Debug("Failed to load most recent drops");
                return;
            }

            // An empty result sets the "none" header, empties the cache and removes every drop
            // item, and the timer is not restarted in this branch.
            if (op.Result.Count == 0)
            {
                recentDrops.Header = I18n.Strings.Menu_RecentDrops_None;

                RecentDropCacheHelper.ClearCache();

                lock (lastDrops)
                {
                    foreach (MenuItem item in lastDrops)
                    {
                        ContextMenu.Items.Remove(item);
                    }
                    lastDrops.Clear();
                }
            }
            else
            {
                List<RecentDrop> drops = new List<RecentDrop>(op.Result.Count);
                foreach (Drop drop in op.Result)
                {
                    RecentDrop recentDrop = RecentDrop.CreateFromDrop(drop);
                    drops.Add(recentDrop);
                }

                // The menu is only rebuilt when the cache helper reports that the new list differs
                // from what was stored, which avoids redrawing an open menu every ten seconds.
                if (RecentDropCacheHelper.ConditionalUpdateRecentDropCache(drops))
                {
                    Logger.Debug("Cache changed");
                    ReloadRecentDropsFromCache();
                }
                else
                {
                    Logger.Debug("No changes");
                }

                // rinse and repeat while the menu is still open
                if (menuIsOpen && !isRefreshing)
                    refreshTimer.Start();
            }
        }


        /// <summary>
        /// Builds one drop entry: a header with the trimmed title on the left and a rounded
        /// view-count badge on the right, an icon by drop type, and a submenu to open, copy or
        /// delete. The handlers capture drop itself.
        /// </summary>
        private MenuItem CreateRecentDropMenuItem(RecentDrop drop)
        {
            DockPanel panel = new DockPanel();
            panel.MinWidth = 240;
            panel.LastChildFill = false;
            panel.HorizontalAlignment = HorizontalAlignment.Stretch;

			// On systems other than XP the panel gets a -40 right margin; on XP the margin is 0.
			int margin = WindowsVersion.IsWindowsXP() ? 0 : -40;
			panel.Margin = new Thickness(0, 0, margin, 0);

            TextBlock title = new TextBlock();
            title.VerticalAlignment = VerticalAlignment.Center;
            title.HorizontalAlignment = HorizontalAlignment.Left;
            title.TextTrimming = TextTrimming.CharacterEllipsis;
            title.TextWrapping = TextWrapping.NoWrap;
            // The title is cut to 35 characters by TrimStringWithEllipsis, and TextTrimming is a
            // second limit for the rendered width.
            title.Text = TextUtils.TrimStringWithEllipsis(drop.Title, 35);
            DockPanel.SetDock(title, Dock.Left);
            panel.Children.Add(title);

            Border border = new Border();
            border.VerticalAlignment = VerticalAlignment.Center;
            border.HorizontalAlignment = HorizontalAlignment.Right;
            border.Margin = new Thickness(0, 0, 10, 0);
            border.CornerRadius = new CornerRadius(9);
            border.Padding = new Thickness(10, 0, 10, 0);
            border.Background = Brushes.DarkGray;
            border.Height = 18;

            TextBlock views = new TextBlock();
            views.Foreground = Brushes.White;
            views.Text = drop.Views.ToString();
            // The badge font is 2 units smaller than the default TextBlock size it starts from.
            views.FontSize = views.FontSize - 2;
            views.FontWeight = FontWeights.Bold;
            views.VerticalAlignment = VerticalAlignment.Center;
            views.HorizontalAlignment = HorizontalAlignment.Center;
            views.TextAlignment = TextAlignment.Center;
            border.Child = views;
            DockPanel.SetDock(border, Dock.Right);
            panel.Children.Add(border);

            MenuItem item = new MenuItem();
            item.Header = panel;
            item.Icon = ImageForDrop(drop);

            MenuItem viewDrop = new MenuItem();
            viewDrop.Header = I18n.Strings.Menu_Drop_View;
            viewDrop.Icon = new Image { Source = MenuDropOpen };
            viewDrop.Click += (s, e) =>  IntegrationUtil.OpenInBrowser(drop.Url);

            item.Items.Add(viewDrop);

            MenuItem copyLink = new MenuItem();
            copyLink.Header = I18n.Strings.Menu_Drop_Copy;
            copyLink.Icon = new Image { Source = MenuDropCopy } ;
            copyLink.Click += (s, e) =>
            {
                ClipboardHelper.CopyToClipboard(drop.Url);
                // Copying also shows the URL-copied balloon, as after an upload.
                ShowCustomBalloon(drop.Url);
            };
            item.Items.Add(copyLink);
            item.Items.Add(new Separator());

            MenuItem deleteDrop = new MenuItem();
            deleteDrop.Header = I18n.Strings.Menu_Drop_Delete;
            deleteDrop.Icon = new Image{ Source = MenuDropDelete };
            // The drop is removed from the cache and the menu before the delete request is sent,
            // so it disappears at once. A failed request only shows an error tip and does not put
            // the item back.
            deleteDrop.Click += (s, e) => 
            {
                RecentDropCacheHelper.RemoveFromCache(drop.Code);
                ReloadRecentDropsFromCache();

                var op = Windroplr.DefaultService.DeleteDrop(drop.Code);
                op.OperationFinish += (ds, de) =>
                {
                    if(!op.IsSuccessful)
                    {
                        ShowErrorTip(I18n.Strings.Error_Title_OperationFailed,
                            ErrorL10nHelper.Default.LocalizedError(op));
                    }
                };
                op.Execute();
            };
            item.Items.Add(deleteDrop);

            return item;
        }

        /// <summary>
        /// Raised while a drop is being prepared: the upload items are disabled and the disabled
        /// icon shows the preparing text.
        /// </summary>
        private void DropCreationController_Busy(object sender, EventArgs e)
        {
            DisableUploadItems();
            SwitchToDisabledIcon(I18n.Strings.Tray_PreparingDrop);
        }

        /// <summary>
        /// Upload items come back only when signed in, and the icon is reset unless the error icon
        /// is showing, so an error stays visible until its own five-second timer clears it.
        /// </summary>
        private void DropCreationController_Clear(object sender, EventArgs e)
        {
            if(Windroplr.AreUserCredentialsSet)
                EnableUploadItems();
            if(TaskbarIcon.TrayIcon.Icon != ErrorIcon.Handle)
                ResetIcon();
        }

        private void DropCreationController_ZipFailed(object sender, EventArgs e)
        {
            NotificationController.Default.Error(
                I18n.Strings.Error_Title_UploadAborted,
                I18n.Strings.Error_Message_ArchivingError);
        }

        /// <summary>
        /// The limit in the message is the account's MaxUploadSize or, with no stored account, 26
        /// 214 400 bytes (25 × 1024 × 1024), formatted with HumanReadableSizeInBytes.
        /// </summary>
        private void DropCreationController_UploadTooLarge(object sender, EventArgs e)
        {
            Account a = Properties.Settings.Default.Account;

            ulong maximumAllowedSize;
            if (a != null)
                maximumAllowedSize = a.MaxUploadSize;
            else
                maximumAllowedSize = 26214400ul;

            string tooLargeMessage = String.Format(I18n.Strings.Error_Message_FileTooLarge,
                TextUtils.HumanReadableSizeInBytes(maximumAllowedSize));
            NotificationController.Default.Error(
                I18n.Strings.Error_Title_UploadFailed,
                tooLargeMessage);
        }

        private void DropCreationController_UploadEmptyFile(object sender, EventArgs e)
        {
            NotificationController.Default.Error(
                I18n.Strings.Error_Title_UploadFailed,
                I18n.Strings.Error_Message_EmptyFile);
        }

        /// <summary>
        /// Inserts the cancel item at 0 percent directly below the header, creates a one-shot frame
        /// timer that is not started yet, and shows frame 0. The timer is created inside
        /// progressMutex because the Elapsed and bump paths test it for null under the same lock.
        /// </summary>
        void DropCreationController_UploadStart(object sender, ProgressEventArgs e)
        {
            if (!ContextMenu.Dispatcher.CheckAccess())
            {
                UploadStartHandler del = new UploadStartHandler(DropCreationController_UploadStart);
                ContextMenu.Dispatcher.BeginInvoke(del, sender, e);
                return;
            }

            int index = ContextMenu.Items.IndexOf(recentDrops);
            CreateDropOperation op = (CreateDropOperation)sender;
            cancelUpload.Header = "(0%) " + RecentDrop.ChopString(op.Title);
            ContextMenu.Items.Insert(++index, cancelUpload);
            
            lock (progressMutex)
            {
                progressTimer = new System.Timers.Timer();
                progressTimer.Interval = MinimumAnimationTime / ProgressIcons.Length;
                progressTimer.Elapsed += new ElapsedEventHandler(progressTimer_Elapsed);
                progressTimer.AutoReset = false;
            }
            
            actualProgress = 0;
            currentProgressImageIndex = 0;
            TaskbarIcon.UpdateIcon(ProgressIcons[0]);
        }
        
        /// <summary>
        /// Records the new percentage and starts the frame timer only when it is idle and either
        /// the target frame is ahead of the shown frame or progress is above 100. It returns
        /// without effect when no timer exists.
        /// </summary>
        private void BumpIconProgress(double progress)
        {
            int progressImageIndex;

            lock (progressMutex)
            {
                if (progressTimer == null)
                    return;

                actualProgress = progress;
                progressImageIndex = ProgressImageIndexForProgress(actualProgress);

                if (!progressTimer.Enabled && ((progressImageIndex > currentProgressImageIndex) || (actualProgress > 100)))
                {
                    // time to move along
                    progressTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Each tick advances at most one frame and re-enables itself while the shown frame is
        /// behind the target. Example: progress 50 targets frame 5, so frames 1 through 5 appear 25
        /// ms apart and the timer then idles until the next bump. Above 100 percent, once caught
        /// up, the timer is closed, nulled and the icon reset.
        /// </summary>
        private void progressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            int progressImageIndex;

            lock (progressMutex)
            {
                if (progressTimer == null)
                    return;

                progressImageIndex = ProgressImageIndexForProgress(actualProgress);

                if (progressImageIndex > currentProgressImageIndex)
                {
                    // progress is actually making headway, so update the frame
                    currentProgressImageIndex++;
                    TaskbarIcon.UpdateIcon(ProgressIcons[currentProgressImageIndex]);

                    if (!progressTimer.Enabled)
                    {
                        // time to go again
                        progressTimer.Enabled = true;
                    }
                }
                else if (actualProgress > 100)
                {
                    // progress is actually finished, so terminate the timer
                    progressTimer.Close();
                    progressTimer = null;

                    // reset the icon
                    ResetIcon();
                }
            }
        }

        /// <summary>
        /// Marshals to the UI thread, then updates the cancel item's percentage, advances the icon
        /// target and writes the upload text with percent and transfer rate into the popup.
        /// </summary>
        void DropCreationController_UploadProgress(object sender, ProgressEventArgs e)
        {
            if (!ContextMenu.Dispatcher.CheckAccess())
            {
                UploadProgressHandler del = new UploadProgressHandler(DropCreationController_UploadProgress);
                ContextMenu.Dispatcher.BeginInvoke(del, sender, e);
                return;
            }

            double progress = RequestUtils.Progress(e);
            CreateDropOperation op = (CreateDropOperation)sender;
            string rate = RequestUtils.UploadTransferRateAsString(op, e);

            // Percentages are rounded by "f0", e.g. 42.6 becomes "(43%) " followed by the chopped
            // title.
            cancelUpload.Header = String.Format("({0:f0}%) {1}", progress, RecentDrop.ChopString(op.Title));

            BumpIconProgress(progress);

            trayIconPopup.UpdateText(I18n.Strings.Tray_Uploading + " " +
                                      progress.ToString("f0") + "% - " + rate);
        }

        /// <summary>
        /// Bumping to 100 targets the last frame (index 11) but does not end the animation, since
        /// only values above 100 do.
        /// </summary>
        void DropCreationController_UploadFinish(object sender, ProgressEventArgs e)
        {
            BumpIconProgress(100);

            trayIconPopup.UpdateText(I18n.Strings.Tray_Processing);
        }

        /// <summary>
        /// Marshals to the UI thread, tears down the frame timer under the lock and removes the
        /// cancel item, then handles success, cancellation or failure.
        /// </summary>
        void DropCreationController_OperationFinish(object sender, EventArgs e)
        {
            if (!ContextMenu.Dispatcher.CheckAccess())
            {
                OperationFinishHandler del = new OperationFinishHandler(DropCreationController_OperationFinish);
                ContextMenu.Dispatcher.BeginInvoke(del, sender, e);
                return;
            }
            
            lock (progressMutex)
            {
                if (progressTimer != null)
                {
                    progressTimer.Stop();
                    progressTimer.Close();
                    progressTimer = null;
                }
            }

            ContextMenu.Items.Remove(cancelUpload);

            CreateDropOperation op = (CreateDropOperation)sender;
            if (op.IsSuccessful)
            {
                BumpIconProgress(101);
                ShowCustomBalloon(op.Result.AccessibleUrl());

                CreateDropResult result = op.Result;
                RecentDrop drop = new RecentDrop(result.Code, result.AccessibleUrl(), result.Type, result.Title, 0);

                MenuItem item = CreateRecentDropMenuItem(drop);

                recentDrops.Header = I18n.Strings.Menu_RecentDrops;
                int index = ContextMenu.Items.IndexOf(recentDrops);

                // At capacity, the lowest drop item is removed from the menu here and from the
                // list inside the lock, keeping the two in the same order with the newest first.
                if (lastDrops.Count >= Settings.Default.MaxRecentDrops)
                    ContextMenu.Items.Remove(lastDrops.Last.Value);
                ContextMenu.Items.Insert(index + 1, item);

                lock (lastDrops)
                {
                    if (lastDrops.Count >= Settings.Default.MaxRecentDrops)
                        lastDrops.RemoveLast();
                    lastDrops.AddFirst(item);
                }

                RecentDropCacheHelper.PushItemIntoCache(drop);
                
                ClipboardHelper.CopyToClipboard(result.AccessibleUrl());
            }
            else if (op.IsCancelled)
            {
                // A cancelled upload restores the normal icon and shows only an info tip, not the
                // error icon.
                ResetIcon();
                ShowInfoTip(I18n.Strings.Error_Title_UploadCancelled,
                    I18n.Strings.Error_Message_UploadCancelled);
            }
            else
            {
                // Failure logs the status and details, then the inner exception's message and
                // stack trace when there is one, otherwise the outer one's, and shows a localized
                // error tip that also switches to the error icon.
                String logError = "Upload failed: " + op.ErrorStatus + " " +
                                  op.StatusCode + " " + op.ErrorDetails;

                Logger.Error(logError);

                if (op.Error.InnerException == null)
                {
                    Logger.Error(op.Error.Message + "\n" + op.Error.StackTrace);
                }
                else
                {
                    Logger.Error(op.Error.InnerException.Message + "\n" + op.Error.InnerException.StackTrace);
                }

                ShowErrorTip(I18n.Strings.Error_Title_UploadFailed, ErrorL10nHelper.Default.LocalizedError(op));
            }
        }

        /// <summary>
        /// Maps a percentage onto the eleven frame steps with truncation and caps the result at the
        /// last index. Examples: 50 gives 5 (5.5 truncated), 100 gives 11, 150 gives 16 capped to
        /// 11.
        /// </summary>
        private int ProgressImageIndexForProgress(double progress)
        {
            int maximum = ProgressIcons.Length - 1;
            int index = (int)(progress * maximum / 100);
            if (index > maximum)
                index = maximum;
            return index;
        }

        /// <summary>
        /// Returns null for a hotkey that is not registered, otherwise its text form.
        /// </summary>
        private string GestureTextForHotkey(Hotkey hotkey)
        {
            if (!Hotkey.Registered(hotkey))
                return null;
            return hotkey.ToString();
        }


        /// <summary>
        /// A new Image is created on every call because each menu item needs its own element, while
        /// the bitmap sources are shared. File drops whose title has an archive extension get the
        /// archive icon, and unknown types fall back to the file icon.
        /// </summary>
        private System.Windows.Controls.Image ImageForDrop(RecentDrop drop)
        {
            switch (drop.Type)
            {
                case DropType.Link:
                    return new System.Windows.Controls.Image { Source = DropLinkIcon };
                case DropType.Note:
                    return new System.Windows.Controls.Image { Source = DropNoteIcon };
                case DropType.Audio:
                    return new System.Windows.Controls.Image { Source = DropAudioIcon };
                case DropType.Video:
                    return new System.Windows.Controls.Image { Source = DropVideoIcon };
                case DropType.Image:
                    return new System.Windows.Controls.Image { Source = DropImageIcon };
                case DropType.File:
                    if (HasArchiveExtension(drop.Title))
                        return new System.Windows.Controls.Image { Source = DropArchiveIcon };
                    else
                        return new System.Windows.Controls.Image { Source = DropFileIcon };
                default:
                    return new System.Windows.Controls.Image { Source = DropFileIcon };
            }
        }


        /// <summary>
        /// Only the last extension counts, compared in lower case: "Backup.TAR.GZ" gives ".gz" and
        /// matches, while a title with no extension gives an empty string and returns false.
        /// </summary>
        private bool HasArchiveExtension(string text)
        {
            switch (System.IO.Path.GetExtension(text).ToLower())
            {
                case ".zip":
                case ".rar":
                case ".bz2":
                case ".gz":
                case ".7z":
                    return true;
            }
            return false;
        }
    }
}
