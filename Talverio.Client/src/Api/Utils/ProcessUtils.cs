/*
 * Reads the Talverio executable path from the Windows registry and starts it if it is installed
 * and no process named Talverio is running. "Installed" means the registry Path value is non-empty
 * and names an existing file.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace Talverio.Api.Utils
{
    public class ProcessUtils
    {
        public static readonly string TalverioProcessName = "Talverio";

        // Registry key for Talverio path
        public static readonly string RegistryKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Talverio\\Talverio for Windows";

        public static void LaunchTalverio()
        {
            if ( IsTalverioInstalled() && !IsTalverioRunning() )
            {
                // The work item blocks a pool thread in WaitForExit until the launched program
                // exits, so LaunchTalverio itself returns immediately.
                System.Threading.ThreadPool.QueueUserWorkItem(data =>
                {
                    Process process = Process.Start(GetTalverioPath());
                    process.WaitForExit();
                });
            }
        }

        public static bool IsTalverioRunning()
        {
            return Process.GetProcessesByName(TalverioProcessName).Length > 0;
        }

        public static bool IsTalverioInstalled()
        {
            string talverioPath = GetTalverioPath();
            return !string.IsNullOrEmpty(talverioPath) && System.IO.File.Exists(talverioPath);
        }

        public static string GetTalverioPath()
        {
            try
            {
                // Registry.GetValue returns null when the key is absent and "" when Path is
                // missing. A non-string value, or an access exception, is caught and yields null.
                return (string)Registry.GetValue(RegistryKey, "Path", "");
            }
            catch (System.Exception)
            {
            }

            return null;
        }
    }
}
