using System.Windows;
using Talverio.Extensions.Outlook.Properties;

namespace Talverio.Extensions.Outlook.Gui
{
    public partial class WelcomeWindow : Window
    {
        public WelcomeWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// "Don't show this again" turns the welcome off for later starts.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            if (noWelcomeCheckbox.IsChecked == true)
            {
                Settings.Default.ShowWelcome = false;
                Settings.Default.Save();
            }
            Close();
        }
    }
}
