/*
 * A single borderless drop zone that routes dropped content to the DropCreationController: links
 * are shortened, other text opens the composer, and file paths are uploaded. The window also wires
 * up the tray icon, global hotkeys and a clipboard hook. It fades in and out on a timer when
 * toggled. Its position is stored in settings, clamped to the work area at load, and snapped to
 * screen edges during moves by a Win32 message hook. Setup creates the fade timer, so it must run
 * before ToggleVisibility; Window_Loaded calls Setup when needed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using Talverio.Api;
using Talverio.Api.Utils;
using Talverio.App.Hook;
using Talverio.App.I18n;
using Talverio.App.Ui;
using Talverio.App.Util;
using Talverio.App.Properties;

namespace Talverio.App.Gui
{
    /// <summary>
    /// Interaction logic for DropTarget.xaml
    /// </summary>
    public partial class DropTarget : Window
    {
        #region Constructors

		/// <summary>
		/// Opacity change per fade tick. With the 50 ms timer interval, a fade from 0 to 1.0 takes
		/// about five ticks, roughly 250 ms.
		/// </summary>
		private static readonly float FadeRatio = 0.2f;
        private static readonly BitmapImage EnabledBackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/dropzone.png"));
        private static readonly BitmapImage DisabledBackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Talverio;component/Resources/dropzone.png"));

        private static readonly ImageBrush EnabledBackground = new ImageBrush(EnabledBackgroundImage);
        // The same art, dimmed, shows that uploads are disabled.
        private static readonly ImageBrush DisabledBackground = new ImageBrush(DisabledBackgroundImage) { Opacity = 0.5 };

        /// <summary>
        /// Created lazily without a lock. Unlike ComposerWindow, nothing in this class clears it
        /// once the window closes.
        /// </summary>
        private static DropTarget windowInstance = null;
        public static DropTarget Instance {
            get {
                if (windowInstance == null) {
                    windowInstance = new DropTarget();
                }
                return windowInstance;
            }
        }

        public HotkeyController HotkeyController { get; set; }
        public TrayIconController TrayIconController { get; set; }
        public NotificationController NotificationController { get; set; }
        public DropCreationController DropCreationController { get; set; }
        /// <summary>
        /// Set once Setup has run, so repeated calls do not add duplicate tray or hotkey
        /// subscriptions.
        /// </summary>
        public Boolean IsSetup { get; private set; }
        public ClipboardHook ClipboardHook { get; set; }

        /// <summary>
        /// Only default controllers are assigned here, so the public properties can still be
        /// replaced before Setup and Loaded use them.
        /// </summary>
        private DropTarget()
        {

            InitializeComponent();
            this.Background = EnabledBackground;

            TrayIconController = TrayIconController.Default;
            NotificationController = NotificationController.Default;
            HotkeyController = HotkeyController.Default;
            DropCreationController = DropCreationController.Default;
        }

        /// <summary>
        /// Idempotent. It attaches the tray icon, shares its context menu with this window, toggles
        /// visibility on a tray left click, and registers the hotkeys with KeyboardHook_KeyPressed.
        /// </summary>
        public void Setup()
        {
            if (IsSetup)
            {
                return;
            }

            TrayIconController.AttachToDropTarget(this);
            this.ContextMenu = TrayIconController.ContextMenu;
            TrayIconController.TaskbarIcon.TrayLeftMouseUp += (sender, e) => ToggleVisibility();

            HotkeyHelper.SetupHotkeysAndDisplayErrorsIfFailed(HotkeyController, KeyboardHook_KeyPressed);

            // A Windows Forms timer, created stopped. ToggleVisibility starts it, and
            // FadeTimerTick stops it once the target opacity is reached.
            fadeTimer = new System.Windows.Forms.Timer();
            fadeTimer.Tick += new EventHandler(FadeTimerTick);
            fadeTimer.Interval = 50;

            IsSetup = true;
        }

        #endregion

        #region Location and appearance
        /// <summary>
        /// A stored coordinate of -1 means no saved position. In that case the window is placed at
        /// the requested corner and the position is saved. For example, with a work area right edge
        /// of 1920 and a width of 200, BottomRight gives X = 1720. Otherwise each saved axis is
        /// pulled back inside the work area, and settings are saved only when a value changes.
        /// </summary>
        public void SetPosition(DropTargetPosition location=DropTargetPosition.BottomRight)
        {
            if (Settings.Default.DropTargetX == -1 || Settings.Default.DropTargetY == -1)
            {
                switch (location)
                {
                    case DropTargetPosition.TopLeft:
                        Settings.Default.DropTargetX = 0;
                        Settings.Default.DropTargetY = 0;
                        break;
                    case DropTargetPosition.TopRight:
                        Settings.Default.DropTargetX = ScreenUtils.WorkAreaRight(true) - this.Width;
                        Settings.Default.DropTargetY = 0;
                        break;
                    case DropTargetPosition.BottomLeft:
                        Settings.Default.DropTargetX = 0;
                        Settings.Default.DropTargetY = ScreenUtils.WorkAreaBottom(true) - this.Height;
                        break;
                    case DropTargetPosition.BottomRight:
                    default:
                        Settings.Default.DropTargetX = ScreenUtils.WorkAreaRight(true) - this.Width;
                        Settings.Default.DropTargetY = ScreenUtils.WorkAreaBottom(true) - this.Height;
                        break;
                }
                Settings.Default.Save();
            }
            else
            {
                // Example: a saved X of -50 with a work area left edge of 0 becomes 0. The left
                // check runs first, so a window wider than the work area ends up aligned left.
                if (Settings.Default.DropTargetX < ScreenUtils.WorkAreaLeft(true))
                {
                    Settings.Default.DropTargetX = ScreenUtils.WorkAreaLeft(true);
                    Settings.Default.Save();
                }
                else if (Settings.Default.DropTargetX + this.Width > ScreenUtils.WorkAreaRight(true))
                {
                    Settings.Default.DropTargetX = ScreenUtils.WorkAreaRight(true) - this.Width;
                    Settings.Default.Save();
                }

                if (Settings.Default.DropTargetY < ScreenUtils.WorkAreaTop(true))
                {
                    Settings.Default.DropTargetY = ScreenUtils.WorkAreaTop(true);
                    Settings.Default.Save();
                }
                else if (Settings.Default.DropTargetY + this.Height > ScreenUtils.WorkAreaBottom(true))
                {
                    Settings.Default.DropTargetY = ScreenUtils.WorkAreaBottom(true) - this.Height;
                    Settings.Default.Save();
                }
            }

            this.Left = Settings.Default.DropTargetX;
            this.Top = Settings.Default.DropTargetY;
        }

        /// <summary>
        /// Applies only while the window is visible, so a settings change does not reveal a hidden
        /// drop target.
        /// </summary>
        public void UpdateDropTargetOpacity(double opacity)
        {
            if (this.Opacity > 0)
            {
                this.Opacity = opacity;
            }
        }

        private System.Windows.Forms.Timer fadeTimer;
        /// <summary>
        /// The direction of the most recent toggle, not whether a fade is running. Window_Loaded
        /// and ShowSigninWindow set it false with opacity 0 so that the next toggle fades in.
        /// </summary>
        private bool fadingIn;

        /// <summary>
        /// Flips the fade direction and starts the timer. A call in the middle of a fade reverses
        /// it from the current opacity. Throws if Setup has not created fadeTimer yet.
        /// </summary>
        public void ToggleVisibility()
        {
            this.Topmost = true;
            this.Activate();
            if (fadingIn)
            {
                fadingIn = false;
                fadeTimer.Enabled = true;
            }
            else
            {
                fadingIn = true;
                fadeTimer.Enabled = true;
            }
        }


        #endregion

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Ensures the tray, hotkey and timer wiring exist before anything below uses them.
            if (!IsSetup)
            {
                Setup();
            }

            ClipboardHook = new ClipboardHook(this);

            WindowUtils.ForceToolWindow(this);
            TrayIconController.ResetIcon();
            SetPosition(DropTargetPosition.BottomRight);

            if (Windroplr.AreUserCredentialsSet)
            {
                // Starts fully transparent with fadingIn false, so ToggleVisibility fades in
                // unless StartHidden is set.
                this.Opacity = 0.0f;
                fadingIn = false;
                if (Settings.Default.ShowStartupPopup)
                {
                    ShowStartupNotification();
                }

                if (!Settings.Default.StartHidden)
                {
                    ToggleVisibility();
                }

                // Enables or disables dropping whenever the Account setting changes, based on
                // whether credentials are now set.
                Settings.Default.PropertyChanged += (pcs, pce) =>
                {
                    if("Account".Equals(pce.PropertyName))
                    {
                        if (!Windroplr.AreUserCredentialsSet)
                        {
                            DisableUpload();
                        }
                        else
                        {
                            EnableUpload();
                        }
                    }
                };

                // These events may come from worker threads; EnableUpload and DisableUpload
                // marshal themselves to the dispatcher.
                DropCreationController.Busy += (ds, de) => DisableUpload();
                DropCreationController.Clear += (ds, de) => EnableUpload();
            }
            else
            {
                // In this branch, the settings and controller subscriptions above are not made.
                ShowSigninWindow();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Releases the tray icon, the clipboard hook and the fade timer. fadeTimer exists only
            // after Setup, hence its null check.
            TrayIconController.TaskbarIcon.Dispose();
            ClipboardHook.Dispose();
            if (fadeTimer != null)
            {
                fadeTimer.Dispose();
            }
        }

        private void Window_DragOver(object sender, DragEventArgs e)
        {
            // Only text or file drops show an accepting cursor. Handled stops WPF's default
            // handling from replacing the chosen effect.
            if (e.Data.GetDataPresent(DataFormats.StringFormat) || e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.All;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
        }

        private void Window_DragDrop(object sender, DragEventArgs e)
        {
            // Without credentials, nothing dropped is processed, and the user is told the account
            // is not configured.
            if (!Windroplr.AreUserCredentialsSet)
            {
                NotificationController.Error(Strings.Error_Title_AccountNotConfigured, Strings.Error_Message_AccountNotConfigured);
                return;
            }

            if(Settings.Default.AutoHideTargetAfterDrop) {
                // Toggling here fades the target out, on the assumption that it was visible to
                // receive the drop.
                ToggleVisibility();
            }

            if (e.Data.GetDataPresent(DataFormats.UnicodeText))
            {
                String text = e.Data.GetData(DataFormats.UnicodeText).ToString();
                // Text that passes the link check is sent for shortening; any other text prefills
                // the composer.
                if(Validations.IsValidLink(text)) {
                    DropCreationController.ShortenLink(text);
                }
                else {
                    ComposerWindow.Instance.ShowWithText(text);
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // All dropped paths go to the controller in a single call.
                String[] drops = (String[]) e.Data.GetData(DataFormats.FileDrop);
                DropCreationController.UploadMultipleFiles(drops);
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
            // The drag loop generally swallows the mouse-up, so the position is saved once DragMove
            // returns.
            Window_MouseLeftButtonUp(sender, e);
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Persists the new position so SetPosition restores it on the next start.
            Settings.Default.DropTargetX = this.Left;
            Settings.Default.DropTargetY = this.Top;
            Settings.Default.Save();
        }

        /// <summary>
        /// Compares the pressed key against each configured hotkey in turn, and the first match
        /// wins. Every action except hide/show first requires credentials and otherwise shows the
        /// account error.
        /// </summary>
        private void KeyboardHook_KeyPressed(object sender, KeyPressedEventArgs e)
        {
            if (Hotkey.SameKeyAndModifier(HotkeyController.HideShowHotkey, e.Key, e.Modifier))
            {
                ToggleVisibility();
            }
            else if (Hotkey.SameKeyAndModifier(HotkeyController.ComposerHotkey, e.Key, e.Modifier))
            {
                if (!Windroplr.AreUserCredentialsSet)
                {
                    NotificationController.Error(Strings.Error_Title_AccountNotConfigured, Strings.Error_Message_AccountNotConfigured);
                }
                else
                {
                    // Instance shows a window only when it creates one, so Activate brings an
                    // already open composer forward.
                    ComposerWindow.Instance.Activate();
                }
            }
            else if (Hotkey.SameKeyAndModifier(HotkeyController.ScreenshotHotkey, e.Key, e.Modifier))
            {
                if (!Windroplr.AreUserCredentialsSet)
                {
                    NotificationController.Error(Strings.Error_Title_AccountNotConfigured, Strings.Error_Message_AccountNotConfigured);
                }
                else
                {
                    ScreenshotWindow.Instance.Activate();
                }
            }
            else if (Hotkey.SameKeyAndModifier(HotkeyController.LiveScreenshotHotkey, e.Key, e.Modifier))
            {
                if (!Windroplr.AreUserCredentialsSet)
                {
                    NotificationController.Error(Strings.Error_Title_AccountNotConfigured, Strings.Error_Message_AccountNotConfigured);
                }
                else
                {
                    LiveScreenshotWindow.Instance.Activate();
                }
            }
            else if (Hotkey.SameKeyAndModifier(HotkeyController.ClipboardUploadHotkey, e.Key, e.Modifier))
            {
                if (!Windroplr.AreUserCredentialsSet)
                {
                    NotificationController.Error(Strings.Error_Title_AccountNotConfigured, Strings.Error_Message_AccountNotConfigured);
                }
                else
                {
                    ClipboardHelper.UploadFromClipboard(ClipboardHook, DropCreationController);
                }
            }
        }
        #endregion

        #region Upload control
        
        /// <summary>
        /// When called off the UI thread, the method re-posts itself to the dispatcher. On the UI
        /// thread it restores dropping and the normal background.
        /// </summary>
        private void EnableUpload()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                ParameterlessDelegate handler = this.EnableUpload;
                this.Dispatcher.BeginInvoke(handler);
            }
            else
            {
                this.AllowDrop = true;
                this.Background = EnabledBackground;
            }
        }

        /// <summary>
        /// Turning off AllowDrop stops the window from accepting drags, and the dimmed background
        /// shows that uploads are paused.
        /// </summary>
        private void DisableUpload()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                ParameterlessDelegate handler = this.DisableUpload;
                this.Dispatcher.BeginInvoke(handler);
            }
            else
            {
                this.AllowDrop = false;
                this.Background = DisabledBackground;
            }
        }

        #endregion

        /// <summary>
        /// Fading in adds FadeRatio each tick and stops once opacity reaches MaxOpacity, clamping
        /// any overshoot. With MaxOpacity 0.9 the values run 0.2, 0.4, 0.6, 0.8, then about 1.0,
        /// which is clamped to 0.9 with the timer stopped. Fading out stops once opacity is no
        /// longer above zero.
        /// </summary>
        private void FadeTimerTick(object sender, EventArgs e)
        {
            if (fadingIn)
            {
                this.Opacity += FadeRatio;
                fadeTimer.Enabled = this.Opacity < Settings.Default.MaxOpacity;
                if (this.Opacity > Settings.Default.MaxOpacity)
                {
                    this.Opacity = Settings.Default.MaxOpacity;
                }

            }
            else
            {
                this.Opacity -= FadeRatio;
                fadeTimer.Enabled = this.Opacity > 0;
            }
        }

        /// <summary>
        /// Hides the target the same way Window_Loaded does, so a later toggle fades in. Closing
        /// the sign-in window reports either the missing account or the startup notification.
        /// </summary>
        private void ShowSigninWindow()
        {
            this.Opacity = 0.0f;
            fadingIn = false;

            SigninWindow signinWindow = SigninWindow.Instance;
            signinWindow.Closed += (s, e) => {
                if (!Windroplr.AreUserCredentialsSet)
                {
                    NotificationController.Error(Strings.Error_Title_AccountNotConfigured, Strings.Error_Message_AccountNotConfigured);
                }
                else
                {
                    ShowStartupNotification();
                }
            };
            signinWindow.Activate();
        }

        private void HandleFirstRun()
        {
            this.ToggleVisibility();
        }

        private delegate void ParameterlessDelegate();

        /// <summary>
        /// Names the hide/show hotkey in the startup message when one is configured, and otherwise
        /// shows a generic sharing hint.
        /// </summary>
        private void ShowStartupNotification()
        {
            if(HotkeyController.HideShowHotkey == null) {
                NotificationController.Info(Strings.Info_Title_StartNotification, Strings.Info_Message_StartSharing);
            } else {
                NotificationController.Info(Strings.Info_Title_StartNotification, String.Format(Strings.Info_Message_StartNotification, HotkeyController.HideShowHotkey));
            }
        }

        /// <summary>
        /// Win32 WM_WINDOWPOSCHANGING message id, sent before a window is moved or resized.
        /// </summary>
        internal enum WM : int
        {
            WINDOWPOSCHANGING = 0x0046,
        }

        /// <summary>
        /// Win32 SWP_NOMOVE flag, meaning the pending change does not move the window.
        /// </summary>
        internal enum SWP : int
        {
            NOMOVE = 0x0002,
        }

        /// <summary>
        /// Mirrors the Win32 WINDOWPOS structure field for field, in native order, so it can be
        /// read from and written back to lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int flags;
        }

        /// <summary>
        /// SourceInitialized is the first point at which the window handle exists, so the message
        /// hook is added here.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            HwndSource hwndSource = (HwndSource)PresentationSource.FromVisual((Window)sender);
            hwndSource.AddHook(DragHook);
        }

        /// <summary>
        /// Snaps the window to the screen edges while it moves. A left or top edge within 20 pixels
        /// goes to 0. A right or bottom edge within 20 pixels of the work area edge is placed flush
        /// with it. Example: right edge 1920, cx 200, x 1705 gives 1905 &gt;= 1900, so x becomes
        /// 1720. Messages that are not moves pass through untouched.
        /// </summary>
        private static IntPtr DragHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == (int) WM.WINDOWPOSCHANGING)
            {
                WINDOWPOS pos = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                if ((pos.flags & (int)SWP.NOMOVE) != 0)
                {
                    return IntPtr.Zero;
                }

                // Leaves the message alone when the handle has no root visual.
                Window wnd = (Window)HwndSource.FromHwnd(hwnd).RootVisual;
                if (wnd == null)
                    return IntPtr.Zero;

                bool changedPos = true;

                if (pos.x <= 20)
                {
                    pos.x = 0;
                }
                else if (pos.x + pos.cx >= ScreenUtils.WorkAreaRight(false) - 20)
                {
                    pos.x = (int) ScreenUtils.WorkAreaRight(false) - pos.cx;
                }

                if (pos.y <= 20)
                {
                    pos.y = 0;
                }
                else if (pos.y + pos.cy >= ScreenUtils.WorkAreaBottom(false) - 20)
                {
                    pos.y = (int) ScreenUtils.WorkAreaBottom(false) - pos.cy;
                }

                if (!changedPos)
                    return IntPtr.Zero;

                // Writes the adjusted position back into the message so Windows applies the
                // snapped coordinates.
                Marshal.StructureToPtr(pos, lParam, true);
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
