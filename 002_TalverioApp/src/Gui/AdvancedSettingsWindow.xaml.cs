using System;
using System.Windows;

namespace Talverio.App.Gui
{
    public partial class AdvancedSettingsWindow : Window
    {
        private static readonly object windowMutex = new object();
        private static AdvancedSettingsWindow windowInstance;

        public static AdvancedSettingsWindow Instance
        {
            get
            {
                if (windowInstance == null)
                {
                    lock (windowMutex)
                    {
                        if (windowInstance == null)
                        {
                            windowInstance = new AdvancedSettingsWindow();
                        }

                        windowInstance.Show();
                        windowInstance.Activate();
                    }
                }

                return windowInstance;
            }
        }

        private AdvancedSettingsWindow()
        {
            InitializeComponent();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            lock (windowMutex)
            {
                windowInstance = null;
            }
        }
    }
}
