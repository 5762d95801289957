/*
 * Tray balloon content that shows a link text and the URL behind it. Clicking the text opens the
 * URL, clicking the share icon opens a status page with the URL appended, and clicking elsewhere
 * closes the balloon. Closing requests raised by the tray icon are marked handled, so the balloon
 * stays open until one of these clicks closes it or its storyboard finishes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Controls.Primitives;

using Talverio.App.I18n;
using Talverio.App.Util;

using H.NotifyIcon;

namespace Talverio.App.Gui
{
    public partial class CustomBalloon : UserControl
    {
        private String url;

        public CustomBalloon(String url, String text)
        {
            WindowUtils.SetTextRendering(this);
            InitializeComponent();
            // Registers OnBalloonClosing with H.NotifyIcon so the tray icon's own closing of the
            // balloon can be cancelled.
            TaskbarIcon.AddBalloonClosingHandler(this, this.OnBalloonClosing);
            this.url = url;
            link.Text = text;
            twitter.Visibility = Visibility.Visible;
        }

        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            e.Handled = true; //suppresses the popup from being closed
        }

        /// <summary>
        /// The balloon closes before the launch, so it is gone even when starting the browser
        /// fails. Any launch error is logged at debug level and shown as a localized message.
        /// </summary>
        private void twitter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();

            try
            {
                Process.Start(new ProcessStartInfo("http://twitter.com/?status=" + this.url));
            }
            catch (Exception ex)
            {
                Logger.Debug("Failed to launch the browser:" + ex.Message);
                MessageBox.Show(Strings.Error_Message_BrowserLaunchFail);
            }
        }

        private void link_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();

            try
            {
                Process.Start(new ProcessStartInfo(this.url));
            }
            catch (Exception ex)
            {
                Logger.Debug("Failed to launch the browser:" + ex.Message);
                MessageBox.Show(Strings.Error_Message_BrowserLaunchFail);
            }
        }

        /// <summary>
        /// When the fade storyboard ends, the hosting popup is closed directly. This relies on
        /// Parent being a Popup, since the cast would throw otherwise.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            Popup popup = (Popup)this.Parent;
            popup.IsOpen = false;
        }

        private void grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closing goes through the owning TaskbarIcon so it tracks the balloon's state.
        /// </summary>
        private void Close()
        {
            TaskbarIcon tray = TaskbarIcon.GetParentTaskbarIcon(this);
            tray.CloseBalloon();
        }
    }
}
