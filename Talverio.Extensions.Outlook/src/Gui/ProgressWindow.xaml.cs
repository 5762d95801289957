using System;
using System.Windows;
using Talverio.Extensions.Outlook.I18n;

namespace Talverio.Extensions.Outlook.Gui
{
    /// <summary>
    /// Shows the upload of a mail's attachments. The updates come from the pipe's reader thread and
    /// are moved onto the window's own thread.
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
            UpdateProgress(0);
        }

        public void UpdateAttachmentName(string name)
        {
            Dispatcher.BeginInvoke(new Action(() => attachmentLabel.Content = name));
        }

        /// <summary>
        /// The last response of an upload reports more than 100; the bar stops at 100.
        /// </summary>
        public void UpdateProgress(int progress)
        {
            int shown = Math.Max(0, Math.Min(100, progress));
            Dispatcher.BeginInvoke(new Action(() =>
            {
                progressBar.Value = shown;
                percentageLabel.Content = shown + Strings.ProgressWindow_Label_Percentage;
            }));
        }
    }
}
