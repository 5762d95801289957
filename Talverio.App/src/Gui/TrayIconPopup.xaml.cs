/*
 * Shows text in a tray popup control and lets any thread change it by passing the change to the
 * thread that owns the text element.
 */
using System.Windows.Controls;

using Talverio.App.Util;

namespace Talverio.App.Gui
{
	public partial class TrayIconPopup : UserControl
	{
		#region delegates
		
		private delegate void UpdateTextDelegate(string text);
		
		#endregion
	
		public TrayIconPopup()
		{
			WindowUtils.SetTextRendering(this);
			InitializeComponent();
		}

		#region interface
		
		public void UpdateText(string text)
		{
			// From another thread, the method queues itself on that element's dispatcher and
			// returns at once, so the text changes later, not before the call ends.
			if (!this.text.Dispatcher.CheckAccess())
			{
				UpdateTextDelegate invoker = new UpdateTextDelegate(this.UpdateText);
				this.text.Dispatcher.BeginInvoke(invoker, text);	
				return;
			}
			this.text.Text = text;
		}
		
		#endregion
	}
}
