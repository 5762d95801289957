/*
 * A settings dialog that edits the app's stored settings and the autostart registry entry. On load
 * it fills its controls from Properties.Settings and RegistryUtil. The close and advanced buttons
 * write them back through SaveValues, while Escape and the change-account button close it without
 * saving. Like ScreenshotWindow, a static Instance keeps one window and Window_Closed clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using Talverio.App.Util;

namespace Talverio.App.Gui
{
    public partial class SettingsWindow : Window
    {
        private static readonly object windowMutex = new object();
        private static SettingsWindow windowInstance;

        /// <summary>
        /// Show and Activate run only when the window is created; an existing instance is returned
        /// without being brought forward.
        /// </summary>
        public static SettingsWindow Instance
        {
            get
            {
                if (windowInstance == null)
                {
                    lock (windowMutex)
                    {
                        if (windowInstance == null)
                        {
                            windowInstance = new SettingsWindow();
                        }

                        windowInstance.Show();
                        windowInstance.Activate();
                    }
                }

                return windowInstance;
            }
        }

        private SettingsWindow()
        {
            WindowUtils.SetTextRendering(this);

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Windroplr.TranslucentActionArea)
            {
                // Makes the bottom 43 units behind windowActions translucent when the app enables
                // that.
                WindowUtils.SetTransparentBottom(this, windowActions, 43);
            }

            LoadValues();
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
                Close();
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            SaveValues();
            Close();
        }

        private void advancedButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing first clears the instance before the advanced window opens.
            SaveValues();
            Close();

            AdvancedSettingsWindow.Instance.Activate();
        }

        private void changeAccountButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without calling SaveValues, so unsaved checkbox changes are dropped; it opens
            // sign-in when no credentials are set and the account window otherwise.
            Close();

            if (!Windroplr.AreUserCredentialsSet)
            {
                SigninWindow.Instance.Activate();
            }
            else
            {
                AccountWindow.Instance.Activate();
            }
        }

        #region Helper

        private void SaveValues()
        {
            // IsChecked is a nullable bool, so .Value needs each checkbox to hold true or false,
            // as two-state checkboxes do.
            Talverio.App.Properties.Settings.Default.StartHidden = startHiddenCheckbox.IsChecked.Value;
            Talverio.App.Properties.Settings.Default.AutoHideTargetAfterDrop = autohideCheckbox.IsChecked.Value;
            Talverio.App.Properties.Settings.Default.CheckForUpdates = checkUpdatesCheckbox.IsChecked.Value;
            
            // Save also writes any other pending settings changes, such as the drop target reset
            // by ResetTargetButton_Click.
            Talverio.App.Properties.Settings.Default.Save();
            
            // The registry entry is written or removed on every save, so it always matches the
            // checkbox.
            if (autoStartup.IsChecked == true)
            {
                string appExeLocation = GetAppExeLocation();
                RegistryUtil.SetAutoStart(appExeLocation);
            }
            else
            {
                RegistryUtil.UnsetAutoStart();
            }
        }

        private void LoadValues()
        {
            startHiddenCheckbox.IsChecked = Talverio.App.Properties.Settings.Default.StartHidden;
            autohideCheckbox.IsChecked = Talverio.App.Properties.Settings.Default.AutoHideTargetAfterDrop;
            checkUpdatesCheckbox.IsChecked = Talverio.App.Properties.Settings.Default.CheckForUpdates;

            // Only ever sets the box to true; when autostart is off, the box keeps its initial
            // state.
            if (RegistryUtil.IsAutoStartEnabled())
            {
                autoStartup.IsChecked = true;
            }

            UpdateAccountLabel();
        }

        private void UpdateAccountLabel()
        {
            if (!Windroplr.AreUserCredentialsSet)
            {
                accountLoginLabel.Content = Talverio.App.I18n.Strings.SettingsWindow_Label_LoginNotConfigured;
            }
            else
            {
                accountLoginLabel.Content = Talverio.App.Properties.Settings.Default.Account.Email;
            }
        }

        private void ResetTargetButton_Click(object sender, RoutedEventArgs e)
        {
            // -1 marks the drop target position as reset; it is written to disk only when
            // SaveValues later calls Settings.Default.Save.
            Talverio.App.Properties.Settings.Default.DropTargetX = -1;
            Talverio.App.Properties.Settings.Default.DropTargetY = -1;
        }

        #endregion

        private string GetAppExeLocation()
        {
            // CodeBase is a file URI; LocalPath turns it into a plain file system path for the
            // autostart entry.
            Uri codeBaseUrl = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase);
            
            return codeBaseUrl.LocalPath;
        }
    }
}
