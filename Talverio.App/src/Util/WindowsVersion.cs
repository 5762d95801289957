using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;


namespace Talverio.App.Util
{
    /// <summary>
    /// Helper class to find out information about the current Windows version.
    /// </summary>
    public class WindowsVersion
    {
        /// <summary>
        /// Detects whether the app is running on Windows XP.
        /// </summary>
        /// <returns></returns>
        public static bool IsWindowsXP()
        {
            OperatingSystem os = Environment.OSVersion;
            // Major version 5 also covers Windows 2000 and Server 2003, not only XP.
            return ( os.Platform == PlatformID.Win32NT && os.Version.Major == 5 );
        }
    }
}
