using System;
using System.Windows.Forms;
using Talverio.App.Hook;
using Talverio.App.Native;

namespace Talverio.App.Forms
{
    /// <summary>
    /// Hidden window that receives WM_HOTKEY for the hotkeys registered on its handle.
    /// </summary>
    public class HotkeyWindow : NativeWindow
    {
        public event EventHandler<KeyPressedEventArgs> HotkeyPressed;

        public HotkeyWindow()
        {
            CreateHandle(new CreateParams());
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // lParam holds the MOD_* flags in its low word and the virtual-key code in its high word.
            if (m.Msg == NativeMethods.WM_HOTKEY && HotkeyPressed != null)
            {
                long lParam = m.LParam.ToInt64();
                HotkeyPressed(this, new KeyPressedEventArgs((ushort)(lParam & 0xFFFF), (int)((lParam >> 16) & 0xFFFF)));
            }
        }
    }
}
