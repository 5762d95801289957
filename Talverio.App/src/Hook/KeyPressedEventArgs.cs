using System;

namespace Talverio.App.Hook
{
    /// <summary>
    /// A registered hotkey was pressed: its virtual-key code and MOD_* flags.
    /// </summary>
    public class KeyPressedEventArgs : EventArgs
    {
        public KeyPressedEventArgs(ushort modifier, int key)
        {
            Modifier = modifier;
            Key = key;
        }

        public ushort Modifier { get; private set; }
        public int Key { get; private set; }
    }
}
