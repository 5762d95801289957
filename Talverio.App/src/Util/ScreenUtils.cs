/*
 * Returns the primary work-area edges and the bounds of the primary and virtual screens. Each
 * value comes either from WPF SystemParameters in device-independent units or from Windows Forms
 * in pixels.
 */
using System.Windows;
using Screen = System.Windows.Forms.Screen;

namespace Talverio.App.Util
{
    /// <summary>
    /// Screen and work-area bounds. With dip true the values are device-independent units, as WPF
    /// window positions use; with false they are device pixels, as Win32 messages carry them.
    /// </summary>
    public class ScreenUtils
    {
        public static double WorkAreaLeft(bool dip)
        {
            // Work-area edges come from the primary screen only, with the taskbar area left out.
            return dip ? SystemParameters.WorkArea.Left : Screen.PrimaryScreen.WorkingArea.Left;
        }

        public static double WorkAreaTop(bool dip)
        {
            return dip ? SystemParameters.WorkArea.Top : Screen.PrimaryScreen.WorkingArea.Top;
        }

        public static double WorkAreaRight(bool dip)
        {
            return dip ? SystemParameters.WorkArea.Right : Screen.PrimaryScreen.WorkingArea.Right;
        }

        public static double WorkAreaBottom(bool dip)
        {
            return dip ? SystemParameters.WorkArea.Bottom : Screen.PrimaryScreen.WorkingArea.Bottom;
        }

        /// <summary>
        /// The virtual screen spans all monitors, so its left and top can be negative when a
        /// monitor sits left of or above the primary one.
        /// </summary>
        public static Rect VirtualScreen(bool dip)
        {
            if (dip)
            {
                return new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                    SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            }
            var bounds = System.Windows.Forms.SystemInformation.VirtualScreen;
            return new Rect(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
        }

        public static Rect PrimaryScreen(bool dip)
        {
            if (dip)
            {
                // The primary screen's top-left is the origin, so the DIP rectangle starts at 0,0.
                // The pixel branch reads the same corner from the Screen bounds.
                return new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            }
            var bounds = Screen.PrimaryScreen.Bounds;
            return new Rect(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
        }
    }
}
