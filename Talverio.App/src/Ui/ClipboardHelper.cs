/*
 * Moves data between the Windows clipboard and the app. CopyToClipboard puts text on the clipboard
 * and tells the user if that fails. UploadFromClipboard takes the data last captured by a
 * ClipboardHook and, after a series of guard checks, acts on it by format. A valid link is
 * shortened and other text opens the composer. A file list or a bitmap is uploaded through the
 * given DropCreationController.
 */
using System;
using Talverio.Api.Utils;
using Talverio.App.Gui;
using Talverio.App.Hook;
using Talverio.App.I18n;
using Windows = System.Windows;

namespace Talverio.App.Ui
{
    public class ClipboardHelper
    {
        /// <summary>
        /// A private constructor; only the static methods are used.
        /// </summary>
        private ClipboardHelper() {}

        /// <summary>
        /// Any exception from the clipboard is logged and shown in an error box, so the caller
        /// never sees it.
        /// </summary>
        public static void CopyToClipboard(string text) {
            try {
                Windows.Clipboard.SetText(text);
            } catch(Exception e) {
                Logger.Debug("Failed to copy to clipboard: " + e.Message);
                Windows.MessageBox.Show(Strings.Error_Message_ClipboardCopyFail,
                    Strings.Error_Title_ClipboardCopyFail,
                    Windows.MessageBoxButton.OK,
                    Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Each guard shows a message and returns. The guards are a missing hook, an upload already
        /// running and no captured data. The busy check reads DropCreationController.Default, while
        /// the work goes to the controller passed in.
        /// </summary>
        public static void UploadFromClipboard(ClipboardHook hook, DropCreationController dropCreationController) {
            if (hook == null) {
                Windows.MessageBox.Show(Strings.Error_Message_ClipboardUploadHookFailed,
                    Strings.Error_Title_ClipboardUploadFailed,
                    Windows.MessageBoxButton.OK,
                    Windows.MessageBoxImage.Warning);
                return;
            }
            if (DropCreationController.Default.IsBusy) {
                Windows.MessageBox.Show(Strings.Error_Message_UploadInProgress,
                    Strings.Error_Title_UploadInProgress,
                    Windows.MessageBoxButton.OK,
                    Windows.MessageBoxImage.Information);
                return;
            }
            if (hook.LastData == null) {
                Windows.MessageBox.Show(Strings.Error_Message_NoDataInClipboard,
                    Strings.Error_Title_ClipboardUploadFailed,
                    Windows.MessageBoxButton.OK,
                    Windows.MessageBoxImage.Warning);
                return;
            }

            // Formats are tried in this order, so data that offers both text and files is handled
            // as text. Presence is tested as Text, but the value is read as UnicodeText. Data in
            // none of these formats is ignored without a message.
            if (hook.LastData.GetDataPresent(Windows.DataFormats.Text)) {
                String text = (string)hook.LastData.GetData(Windows.DataFormats.UnicodeText);
                if (Validations.IsValidLink(text)) {
                    dropCreationController.ShortenLink(text);
                } else {
                    ComposerWindow.Instance.ShowWithText(text);
                }
            } else if (hook.LastData.GetDataPresent(Windows.DataFormats.FileDrop)) {
                // A file drop comes back as an array of file paths, all uploaded in one call.
                String[] files = (String[])hook.LastData.GetData(System.Windows.DataFormats.FileDrop);
                dropCreationController.UploadMultipleFiles(files);
            } else if (hook.LastData.GetDataPresent(Windows.DataFormats.Bitmap)) {
                Windows.Media.Imaging.BitmapSource image = (System.Windows.Media.Imaging.BitmapSource)hook.LastData.GetData(System.Windows.DataFormats.Bitmap);
                dropCreationController.UploadImageFromBitmapSource(image);
            }
        }
    }
}
