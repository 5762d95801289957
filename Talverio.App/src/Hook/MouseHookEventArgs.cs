using System;

using System.Windows.Forms;

using Talverio.App.Native;
using Talverio.App.Properties;
using Talverio.App.Gui;
using Talverio.App.Util;
using System.Windows;

namespace Talverio.App.Hook
{
	/// <summary>
	/// Carries one hooked mouse event to handlers; Handled starts out false.
	/// </summary>
	public class MouseHookEventArgs : EventArgs
	{
		//
		// Summary:
		//     Gets which mouse button was pressed.
		//
		// Returns:
		//     One of the System.Windows.Forms.MouseButtons values.
		public MouseButtons Button { get; set; }
		//
		// Summary:
		//     Gets the number of times the mouse button was pressed and released.
		//
		// Returns:
		//     An System.Int32 containing the number of times the mouse button was pressed.
		public int ClickCount { get; set; }
		//
		// Summary:
		//     Gets the x-coordinate of a mouse click.
		//
		// Returns:
		//     An System.Int32 that contains the x-coordinate of a mouse click, in pixels.
		public int X { get; set; }
		//
		// Summary:
		//     Gets the y-coordinate of a mouse click.
		//
		// Returns:
		//     An System.Int32 that contains the y-coordinate of a mouse click, in pixels.
		public int Y { get; set; }
		/// <summary>
		/// Indicator if this event was handled by the <code>MouseHook</code>.
		/// Set this to true if you don't want the event to be propagated.  
		/// </summary>
		public bool Handled { get; set; }
		
		
		/// <summary>
		/// Internal, so only code in this assembly can create these arguments; the setters stay
		/// public for handlers.
		/// </summary>
		internal MouseHookEventArgs(MouseButtons button, int clickCount,  int x, int y)
			: base()
		{
			Button = button;
			ClickCount = clickCount;
			X = x;
			Y = y;
		}
	}
	
}
