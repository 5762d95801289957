/*
 * Registers the app's global hotkeys from user settings and reports which of them failed.
 * SetupKeyboardHooks creates a fresh KeyboardHook and subscribes the caller's handler to its
 * KeyPressed event. Then, for each of five hotkeys enabled in Settings, it builds a Hotkey from
 * the stored key and modifiers and registers it. When registration throws, it sets that hotkey's
 * mask bit in the returned byte. RegisterHotkey and UnregisterHotkey forward to the same hook, so
 * SetupKeyboardHooks has to run first.
 */
using System;
using System.Windows.Threading;
using log4net;

using Talverio.Api;
using Talverio.App.Hook;
using Talverio.App.Gui;
using Talverio.App.I18n;
using Talverio.App.Properties;


namespace Talverio.App.Ui
{
    public partial class HotkeyController
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HotkeyController));

        #region Constants
        /// <summary>
        /// Each hotkey has its own bit, so the result of SetupKeyboardHooks can report several
        /// failures at once.
        /// </summary>
        public static readonly byte HideShowHotkeyMask = 1;
        public static readonly byte ComposerHotkeyMask = 2;
        public static readonly byte ScreenshotHotkeyMask = 4;
        public static readonly byte LiveScreenshotHotkeyMask = 8;
        public static readonly byte ClipboardUploadHotkeyMask = 16;
        #endregion

        #region Instance holder
        private static readonly object mutex = new object();

        /// <summary>
        /// Lazily created shared instance. The lock and the second null check stop two threads from
        /// each creating one. The constructor is public, so other instances can still be made
        /// directly.
        /// </summary>
        public static HotkeyController Default
        {
            get
            {
                if (instance == null)
                {
                    lock (mutex)
                    {
                        if (instance == null)
                        {
                            instance = new HotkeyController();
                        }
                    }
                }
                return instance;
            }
        }
        private static HotkeyController instance;
        #endregion

        #region Properties

        /// <summary>
        /// Each property holds the hotkey last built from settings and is set even if registering
        /// it failed. A hotkey that is disabled in settings leaves its property as it was.
        /// </summary>
        public Hotkey HideShowHotkey { get; set; }
        public Hotkey ComposerHotkey { get; set; }
        public Hotkey ScreenshotHotkey { get; set; }
        public Hotkey LiveScreenshotHotkey { get; set; }
        public Hotkey ClipboardUploadHotkey { get; set; }
        /// <summary>
        /// Null until SetupKeyboardHooks runs, and each call to it replaces this with a new hook.
        /// </summary>
        public KeyboardHook HotkeyHook { get; private set; }
        #endregion

        #region Constructor
        public HotkeyController() { }
        #endregion

        #region Methods
        public byte SetupKeyboardHooks(EventHandler<KeyPressedEventArgs> eventHandler)
        {
            // Zero means every enabled hotkey registered. For example, if the composer and
            // screenshot registrations throw, the result is 2 | 4 = 6.
            byte result = 0x0;

            HotkeyHook = new KeyboardHook();

            // The handler is attached before any hotkey is registered.
            HotkeyHook.KeyPressed += eventHandler;

            // Hide/Show
            if (Settings.Default.HideShowHotkey > -1)
            {
                // Reached only when the stored key is 0 or more, so -1 or below turns this hotkey
                // off. The modifiers setting is narrowed to ushort for the Hotkey constructor.
                this.HideShowHotkey = new Hotkey((ushort)Settings.Default.HideShowHotkeyModifiers, Settings.Default.HideShowHotkey);
                try
                {
                    // Failures are caught one hotkey at a time, so a combination that cannot be
                    // registered does not stop the remaining ones from being tried.
                    this.HotkeyHook.RegisterHotkey(this.HideShowHotkey);
                }
                catch (Exception e)
                {
                    result = (byte)(result | HideShowHotkeyMask);
                    HotkeyController.Logger.Debug("Failed to register hotkey for hide/show: " + e.Message);
                }
            }

            // Composer
            if (Settings.Default.ComposerHotkey > -1)
            {
                this.ComposerHotkey = new Hotkey((ushort)Settings.Default.ComposerHotkeyModifiers, Settings.Default.ComposerHotkey);
                try
                {
                    this.HotkeyHook.RegisterHotkey(this.ComposerHotkey);
                }
                catch (Exception e)
                {
                    result = (byte)(result | ComposerHotkeyMask);
                    HotkeyController.Logger.Debug("Failed to register global hotkey for composer: " + e.Message);
                }
            }

            // Screenshot
            if (Settings.Default.ScreenshotHotkey > -1)
            {
                this.ScreenshotHotkey = new Hotkey((ushort)Settings.Default.ScreenshotHotkeyModifiers, Settings.Default.ScreenshotHotkey);
                try
                {
                    this.HotkeyHook.RegisterHotkey(this.ScreenshotHotkey);
                }
                catch (Exception e)
                {
                    result = (byte)(result | ScreenshotHotkeyMask);
                    HotkeyController.Logger.Debug("Failed to register global hotkey for screenshots: " + e.Message);
                }
            }

            // Multi-Region (Live) Screenshot
            if (Settings.Default.LiveScreenshotHotkey > -1)
            {
                this.LiveScreenshotHotkey = new Hotkey((ushort)Settings.Default.LiveScreenshotHotkeyModifiers, Settings.Default.LiveScreenshotHotkey);
                try
                {
                    this.HotkeyHook.RegisterHotkey(this.LiveScreenshotHotkey);
                }
                catch (Exception e)
                {
                    result = (byte)(result | LiveScreenshotHotkeyMask);
                    HotkeyController.Logger.Debug("Failed to register global hotkey for live screenshots: " + e.Message);
                }
            }

            // Clipboard select upload
            if (Settings.Default.ClipboardUploadHotkey > -1)
            {
                this.ClipboardUploadHotkey = new Hotkey((ushort)Settings.Default.ClipboardUploadHotkeyModifiers, Settings.Default.ClipboardUploadHotkey);
                try
                {
                    this.HotkeyHook.RegisterHotkey(this.ClipboardUploadHotkey);
                }
                catch (Exception e)
                {
                    result = (byte)(result | ClipboardUploadHotkeyMask);
                    HotkeyController.Logger.Debug("Failed to register global hotkey for upload from clipboard: " + e.Message);
                }
            }

            // Failures are logged only at Debug level, so the caller learns of them through these
            // bits.
            return result;
        }

        public void RegisterHotkey(Hotkey hotkey)
        {
            // Throws NullReferenceException if SetupKeyboardHooks has not yet created the hook;
            // UnregisterHotkey has the same requirement.
            this.HotkeyHook.RegisterHotkey(hotkey);
        }

        public void UnregisterHotkey(Hotkey hotkey)
        {
            this.HotkeyHook.UnregisterHotkey(hotkey);
        }
        #endregion
    }
}
