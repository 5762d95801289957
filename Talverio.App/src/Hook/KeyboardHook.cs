using System;
using System.ComponentModel;
using Talverio.App.Forms;
using Talverio.App.Native;

namespace Talverio.App.Hook
{
    /// <summary>
    /// Registers system-wide hotkeys through Win32 RegisterHotKey and raises KeyPressed when one is
    /// pressed.
    /// </summary>
    public class KeyboardHook
    {
        private readonly HotkeyWindow window = new HotkeyWindow();
        private int lastId;

        public event EventHandler<KeyPressedEventArgs> KeyPressed;

        public KeyboardHook()
        {
            window.HotkeyPressed += (s, e) =>
            {
                if (KeyPressed != null)
                {
                    KeyPressed(this, e);
                }
            };
        }

        /// <summary>
        /// Throws when Windows refuses the hotkey, for example because another program holds it.
        /// </summary>
        public void RegisterHotkey(Hotkey hotkey)
        {
            int id = ++lastId;
            if (!NativeMethods.RegisterHotKey(window.Handle, id, hotkey.Modifiers, (uint)hotkey.Key))
            {
                throw new Win32Exception();
            }
            hotkey.Id = id;
        }

        public void UnregisterHotkey(Hotkey hotkey)
        {
            if (Hotkey.Registered(hotkey))
            {
                NativeMethods.UnregisterHotKey(window.Handle, hotkey.Id);
                hotkey.Id = 0;
            }
        }
    }
}
