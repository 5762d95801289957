using System;
using System.Windows;
using Talverio.Extensions.Outlook.Properties;

namespace Talverio.Extensions.Outlook.Gui
{
    /// <summary>
    /// Edits whether attachments are uploaded without asking and whether several are zipped into
    /// one drop.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private static readonly object windowMutex = new object();
        private static SettingsWindow windowInstance;

        /// <summary>
        /// Show and Activate run only when a new window is made. An existing one is returned
        /// untouched.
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
            InitializeComponent();

            uploadAutomaticallyCheckbox.IsChecked = Settings.Default.UploadAutomatically;
            zipMultipleCheckbox.IsChecked = Settings.Default.ZipMultiple;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            lock (windowMutex)
            {
                windowInstance = null;
            }
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.UploadAutomatically = uploadAutomaticallyCheckbox.IsChecked == true;
            Settings.Default.ZipMultiple = zipMultipleCheckbox.IsChecked == true;
            Settings.Default.Save();
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
