using System;
using System.Windows;
using System.Windows.Interop;
using Talverio.App.Native;

namespace Talverio.App.Hook
{
    /// <summary>
    /// Watches the clipboard through the window's handle and keeps its latest content.
    /// </summary>
    public class ClipboardHook : IDisposable
    {
        private readonly HwndSource source;

        public IDataObject LastData { get; private set; }

        /// <summary>
        /// True when the clipboard holds text, files or an image, the kinds that can be uploaded.
        /// </summary>
        public bool HasData
        {
            get
            {
                return LastData != null && (LastData.GetDataPresent(DataFormats.Text)
                    || LastData.GetDataPresent(DataFormats.FileDrop)
                    || LastData.GetDataPresent(DataFormats.Bitmap));
            }
        }

        public ClipboardHook(Window window)
        {
            source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            source.AddHook(WndProc);
            NativeMethods.AddClipboardFormatListener(source.Handle);
            Update();
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WM_CLIPBOARDUPDATE)
            {
                Update();
            }
            return IntPtr.Zero;
        }

        private void Update()
        {
            try
            {
                LastData = Clipboard.GetDataObject();
            }
            catch (Exception e)
            {
                // Another program may hold the clipboard open.
                Logger.Debug("Failed to read the clipboard: " + e.Message);
            }
        }

        public void Dispose()
        {
            NativeMethods.RemoveClipboardFormatListener(source.Handle);
            source.RemoveHook(WndProc);
        }
    }
}
