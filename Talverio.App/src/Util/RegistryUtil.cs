/*
 * Turns start with Windows on or off by writing or deleting a value named after the app under the
 * current user's Run key, and reports whether that value exists.
 */
using Microsoft.Win32;

namespace Talverio.App.Util
{
    /// <summary>
    /// Start with Windows, through the current user's Run key.
    /// </summary>
    public class RegistryUtil
    {
        private static readonly string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static void SetAutoStart(string exePath)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                // The path is quoted so that a folder name with spaces is read as one command.
                key.SetValue(Windroplr.AppName, "\"" + exePath + "\"");
            }
        }

        public static void UnsetAutoStart()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey, true))
            {
                if (key != null)
                {
                    // Passing false makes a missing value a no-op instead of an exception.
                    key.DeleteValue(Windroplr.AppName, false);
                }
            }
        }

        public static bool IsAutoStartEnabled()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                return key != null && key.GetValue(Windroplr.AppName) != null;
            }
        }
    }
}
