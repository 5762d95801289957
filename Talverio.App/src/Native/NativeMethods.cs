/*
 * Declares the user32 imports and message numbers that HotkeyWindow and ClipboardHook rely on.
 */
using System;
using System.Runtime.InteropServices;

namespace Talverio.App.Native
{
    /// <summary>
    /// Win32 calls behind the system-wide hotkeys and the clipboard watch.
    /// </summary>
    internal static class NativeMethods
    {
        public const int WM_HOTKEY = 0x0312;
        public const int WM_CLIPBOARDUPDATE = 0x031D;

        /// <summary>
        /// SetLastError keeps the Win32 error code, which the parameterless Win32Exception thrown
        /// by KeyboardHook reads when registration fails.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RemoveClipboardFormatListener(IntPtr hwnd);
    }
}
