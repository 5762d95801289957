using System.Text;

namespace Talverio.App.Hook
{
    /// <summary>
    /// A system-wide hotkey: a virtual-key code with MOD_* flags, as the settings store them
    /// (67 with 8 is Win+C).
    /// </summary>
    public class Hotkey
    {
        public const ushort ModAlt = 1;
        public const ushort ModControl = 2;
        public const ushort ModShift = 4;
        public const ushort ModWin = 8;

        public ushort Modifiers { get; private set; }
        public int Key { get; private set; }

        /// <summary>
        /// Registration id; 0 while the hotkey is not registered.
        /// </summary>
        public int Id { get; internal set; }

        public Hotkey(ushort modifiers, int key)
        {
            Modifiers = modifiers;
            Key = key;
        }

        public static bool Registered(Hotkey hotkey)
        {
            return hotkey != null && hotkey.Id > 0;
        }

        /// <summary>
        /// A disabled hotkey is null and matches nothing.
        /// </summary>
        public static bool SameKeyAndModifier(Hotkey hotkey, int key, ushort modifier)
        {
            return hotkey != null && hotkey.Key == key && hotkey.Modifiers == modifier;
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            if ((Modifiers & ModControl) != 0) text.Append("Ctrl+");
            if ((Modifiers & ModAlt) != 0) text.Append("Alt+");
            if ((Modifiers & ModShift) != 0) text.Append("Shift+");
            if ((Modifiers & ModWin) != 0) text.Append("Win+");
            return text.Append((System.Windows.Forms.Keys)Key).ToString();
        }
    }
}
