/*
 * Static helpers that change WPF windows through their native handle: text rendering, the
 * tool-window extended style, reading the desktop DPI, and extending the DWM frame up from the
 * bottom edge. Each helper that takes a Window gets its handle from WindowInteropHelper, so the
 * window must already have a native handle. The DPI read and the bottom-frame helper share the
 * same steps: clear the composition background, then ask GDI+ for the DPI.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

#endregion

namespace Talverio.App.Util
{
	/// <summary>
	/// Util class for all GUI actions.
	/// </summary>
	public class WindowUtils
	{
		#region Constructors

		/// <summary>
		/// Private so the class is used only through its static methods.
		/// </summary>
		private WindowUtils()
		{
		}

		#endregion Constructors

		#region Class Methods

		public static void SetTextRendering(UIElement element)
		{
			element.SnapsToDevicePixels = true;
			TextOptions.SetTextFormattingMode(element, TextFormattingMode.Display);
		}

		/// <summary>
		/// Reads the current extended style, ORs in the tool-window bit and writes the result back,
		/// so extended bits that are already set are kept.
		/// </summary>
		public static void ForceToolWindow(Window window)
		{
			WindowInteropHelper helper = new WindowInteropHelper(window);
			int exStyle = (int)NativeMethods.GetWindowLong(helper.Handle, (int)NativeMethods.GetWindowLongFields.GWL_EXSTYLE);
			exStyle |= (int)NativeMethods.ExtendedWindowStyles.WS_EX_TOOLWINDOW;
			NativeMethods.SetWindowLong(helper.Handle, (int)NativeMethods.GetWindowLongFields.GWL_EXSTYLE, exStyle);
		}

		// http://connect.microsoft.com/VisualStudio/feedback/details/516033/windows-forms-graphics-dpix-mis-reports-96-when-windows-is-in-120dpi-and-a-form-is-present
		public static Point GetDesktopDpi(Window window)
		{
			// Besides returning the DPI, this clears the window's composition background to fully
			// transparent.
			IntPtr hwndTopLevelWindow = new WindowInteropHelper(window).Handle;
			var hwndSource = HwndSource.FromHwnd(hwndTopLevelWindow);
			hwndSource.CompositionTarget.BackgroundColor = Color.FromArgb(0, 0, 0, 0);

			using (var myGraphics = System.Drawing.Graphics.FromHwnd(hwndTopLevelWindow))
				return new Point(myGraphics.DpiX, myGraphics.DpiY);
		}

		/// <summary>
		/// Scales a size given at 96 DPI; for example, 43 at 120 DPI gives 43 * 1.25 = 53.75.
		/// </summary>
		public static double DpiCorrectedX(double dimension, Point dpi)
		{
			return dimension * (dpi.X / 96);
		}

		public static double DpiCorrectedY(double dimension, Point dpi)
		{
			return dimension * (dpi.Y / 96);
		}

		public static void SetTransparentBottom(Window window, System.Windows.Controls.Panel panel, int height = 43)
		{
			// If DwmApi.dll cannot be loaded, the DllNotFoundException is swallowed and the window
			// is left as it was.
			try
			{
				IntPtr hwndTopLevelWindow = new WindowInteropHelper(window).Handle;
				var hwndSource = HwndSource.FromHwnd(hwndTopLevelWindow);
				hwndSource.CompositionTarget.BackgroundColor = Color.FromArgb(0, 0, 0, 0);

				float dpiX, dpiY;
				using (var myGraphics = System.Drawing.Graphics.FromHwnd(hwndTopLevelWindow))
				{
					dpiX = myGraphics.DpiX;
					dpiY = myGraphics.DpiY;
				}

				NativeMethods.MARGINS margins;
				margins.cxLeftWidth = 0;
				margins.cxRightWidth = 0;
				margins.cyTopHeight = 0;
				// The bottom height is scaled by the horizontal DPI; the default 43 at 120 DPI
				// gives 53.75, which Convert.ToInt32 rounds to 54 pixels.
				margins.cyBottomHeight = Convert.ToInt32((height) * (dpiX / 96));

				int hr = NativeMethods.DwmExtendFrameIntoClientArea(hwndSource.Handle, ref margins);

				// A non-negative HRESULT means success; only then are the window background and
				// panel margin changed, so a failed call leaves them untouched.
				if (hr >= 0)
				{
					window.Background = Brushes.Transparent;

					panel.Margin = new Thickness(5, 10, 5, 5);
				}
			}
			catch (DllNotFoundException)
			{
			}
		}

		#endregion Class Methods

		#region Child Classes

		internal class NativeMethods
		{
			#region Enums

			[Flags]
			public enum ExtendedWindowStyles
			{
				WS_EX_TOOLWINDOW = 0x00000080,
			}

			public enum GetWindowLongFields
			{
				GWL_EXSTYLE = (-20),
			}

			#endregion Enums

			#region Methods

			[DllImport("DwmApi.dll")]
			public static extern int DwmExtendFrameIntoClientArea(
				IntPtr hwnd,
				ref MARGINS pMarInset
			);

			[DllImport("user32.dll")]
			public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

			[DllImport("user32.dll")]
			public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

			[DllImport("kernel32.dll")]
			public static extern void SetLastError(int dwErrorCode);

			#endregion Methods

			#region Structs

			/// <summary>
			/// Field order follows the native MARGINS layout (left, right, top, bottom), which
			/// default sequential marshaling relies on.
			/// </summary>
			public struct MARGINS
			{
				public int cxLeftWidth;
				public int cxRightWidth;
				public int cyTopHeight;
				public int cyBottomHeight;
			}

			#endregion Structs
		}

		#endregion Child Classes
	}
}
