/*
 * Shows the logger's collected statements in one reusable window. On load it replays
 * Logger.Statements, and AddLogStatement appends new statements while the window is open. Closing
 * clears the static instance, so later statements are not shown here until the window is opened
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talverio.Api;
using Talverio.App.Util;

namespace Talverio.App.Gui
{
	public partial class DebugWindow : Window
	{
		private static readonly object windowMutex = new object();
		private static DebugWindow windowInstance = null;
		public static DebugWindow Instance
		{
			get
			{
				if (null == windowInstance)
				{
					lock (windowMutex)
					{
						if (null == windowInstance)
						{
							windowInstance = new DebugWindow();
						}
						windowInstance.Show();
						windowInstance.Activate();
					}
				}
				return windowInstance;
			}
		}

		public delegate void AddLogStatementDelegate(string statement);

		private DebugWindow()
		{
			WindowUtils.SetTextRendering(this);
			InitializeComponent();
		}

		/// <summary>
		/// Does nothing when no window is open. When called off the UI thread, it queues itself
		/// with BeginInvoke and returns. The queued call checks again under the lock, because the
		/// window may have closed in the meantime.
		/// </summary>
		public static void AddLogStatement(string statement)
		{
			lock (windowMutex)
			{
				if (null == windowInstance) { return; }

				if (!windowInstance.Dispatcher.CheckAccess())
				{
					AddLogStatementDelegate d = AddLogStatement;
					windowInstance.Dispatcher.BeginInvoke(d, statement);
					return;
				}

				windowInstance.contentTextbox.AppendText(statement + "\n");
				windowInstance.contentTextbox.ScrollToEnd();
			}
		}

		private void closeButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void clearButton_Click(object sender, RoutedEventArgs e)
		{
			this.contentTextbox.Clear();
			// Also empties the logger's list, so reopening the window does not replay the cleared
			// statements.
			Logger.Statements.Clear();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			foreach (var statement in Logger.Statements)
			{
				this.contentTextbox.AppendText(statement + "\n");
				this.contentTextbox.ScrollToEnd();
			}
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			lock (windowMutex)
			{
				windowInstance = null;
			}
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				this.Close();
			}
		}
	}
}
