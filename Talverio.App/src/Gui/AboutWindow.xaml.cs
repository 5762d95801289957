/*
 * Shows the about box as a single window, with its version label filled from the app's version.
 * The static Instance getter creates, shows and activates the window when none exists, and the
 * Closed handler clears the reference so the next access builds a new one. Escape closes the
 * window, and hyperlinks open in the browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

using Talverio.App.I18n;
using Talverio.App.Forms;
using Talverio.App.Util;

namespace Talverio.App.Gui
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        #region Instance holder
        private static readonly object windowMutex = new object();
        private static AboutWindow windowInstance;

        /// <summary>
        /// Show and Activate run only when the window is created here. A second access while the
        /// window is open just returns it.
        /// </summary>
        public static AboutWindow Instance
        {
            get
            {
                if (windowInstance == null)
                {
                    lock (windowMutex)
                    {
                        if (windowInstance == null)
                        {
                            windowInstance = new AboutWindow();
                        }

                        windowInstance.Show();
                        windowInstance.Activate();
                    }
                }

                return windowInstance;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Text rendering is set before InitializeComponent, and versionLabel can only be filled
        /// after InitializeComponent has created it.
        /// </summary>
        private AboutWindow()
        {
            WindowUtils.SetTextRendering(this);
            InitializeComponent();
            versionLabel.Content = String.Format(Strings.AboutWindowVersionLabel, Windroplr.Version);
        }
        #endregion

        #region Events
        private void AboutWindow_Closed(object sender, EventArgs e)
        {
            lock (windowMutex)
            {
                windowInstance = null;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            IntegrationUtil.OpenInBrowser(e.Uri.ToString());
            // Marking the event handled stops WPF from navigating the link itself.
            e.Handled = true;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        #endregion
    }
}
