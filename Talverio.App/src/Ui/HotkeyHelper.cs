/*
 * Registers the app's global hotkeys and, if any fail, shows one warning that lists every failed
 * shortcut. Each line gives the shortcut's menu label and its key combination, taken from the
 * controller.
 */
using System;
using System.Text;
using Talverio.App.Hook;
using Talverio.App.I18n;
using Windows = System.Windows;

namespace Talverio.App.Ui
{
    public class HotkeyHelper
    {
        /// <summary>
        /// A private constructor; the class holds only a static method.
        /// </summary>
        private HotkeyHelper() {}

        public static void SetupHotkeysAndDisplayErrorsIfFailed(HotkeyController controller, EventHandler<KeyPressedEventArgs> eventHandler) {
            // One bit is set for each hotkey that could not be registered, and zero means all of
            // them succeeded.
            byte mask = controller.SetupKeyboardHooks(eventHandler);
            if (mask > 0) {
                StringBuilder errorMessageBuilder = new StringBuilder();
                errorMessageBuilder.Append(Strings.Error_Message_HotkeyRegistrationFailed);
                // Each mask constant is tested on its own, so each failure adds one line. A mask
                // with both the screenshot and composer bits set, for example, adds two lines
                // under the heading message.
                if ((mask & HotkeyController.HideShowHotkeyMask) > 0) {
                    errorMessageBuilder.Append("\n").Append(Strings.Menu_ToggleTarget).Append(" - ").Append(controller.HideShowHotkey.ToString());
                }
                if ((mask & HotkeyController.ScreenshotHotkeyMask) > 0) {
                    errorMessageBuilder.Append("\n").Append(Strings.Menu_Screenshot).Append(" - ").Append(controller.ScreenshotHotkey.ToString());
                }
                if ((mask & HotkeyController.LiveScreenshotHotkeyMask) > 0) {
                    errorMessageBuilder.Append("\n").Append(Strings.Menu_LiveScreenshot).Append(" - ").Append(controller.LiveScreenshotHotkey.ToString());
                }
                if ((mask & HotkeyController.ComposerHotkeyMask) > 0) {
                    errorMessageBuilder.Append("\n").Append(Strings.Menu_ComposeNote).Append(" - ").Append(controller.ComposerHotkey.ToString());
                }
                if ((mask & HotkeyController.ClipboardUploadHotkeyMask) > 0) {
                    errorMessageBuilder.Append("\n").Append(Strings.Menu_UploadFromClipboard).Append(" - ").Append(controller.ClipboardUploadHotkey.ToString());
                }

                // One box is shown for all failures together, not one per hotkey.
                Windows.MessageBox.Show(errorMessageBuilder.ToString(),
                    Strings.Error_Title_GlobalShortcutsFailed,
                    Windows.MessageBoxButton.OK,
                    Windows.MessageBoxImage.Exclamation);
            }
        }
    }
}
