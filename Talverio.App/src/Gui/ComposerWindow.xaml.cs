/*
 * Keeps one note composer window open at a time. The typed text and a chosen note type go to the
 * shared DropCreationController, and the window then closes itself. The upload button follows the
 * controller's Busy and Clear events, which may arrive off the UI thread, so the handlers re-post
 * themselves through the dispatcher. Closing the window unsubscribes those handlers and clears the
 * static instance, so the next read of Instance builds a fresh window. An empty submission is
 * refused by painting the text box border red until the text changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Talverio.Api.Utils;
using Talverio.Api;
using Talverio.App.I18n;
using Talverio.App.Ui;
using Talverio.App.Util;
using Talverio.App.Properties;

namespace Talverio.App.Gui
{
    /// <summary>
    /// Interaction logic for ComposerWindow.xaml
    /// </summary>
    public partial class ComposerWindow : Window
    {
        /// <summary>
        /// Static lock shared by the Instance getter and the Closed handler, so creating and
        /// clearing windowInstance cannot interleave.
        /// </summary>
        private static readonly Object windowMutex = new Object();

        private Thickness originalTextThickness;
        /// <summary>
        /// The brush is captured after InitializeComponent so ContentTextbox_TextChanged can undo
        /// the red error border.
        /// </summary>
        private Brush originalTextBrush;

        private DropCreationController dropCreationController;
        public DropCreationController DropCreationController
        {
            get
            {
                return dropCreationController;
            }
            // Subscribes this window's handlers before storing the controller, so the value must
            // not be null; subscriptions on a previously assigned controller are left in place
            // here.
            set
            {
                value.Busy += this.UploadGateway_Busy;
                value.Clear += this.UploadGateway_Clear;
                dropCreationController = value;
            }
        }

        private static ComposerWindow windowInstance;
        /// <summary>
        /// Double-checked creation under windowMutex. Show and Activate run only on the call that
        /// finds no instance, and later calls just return the open window. That is why callers such
        /// as DropTarget call Activate or ShowWithText themselves.
        /// </summary>
        public static ComposerWindow Instance
        {
            get
            {
                if (windowInstance == null)
                {
                    lock (windowMutex)
                    {
                        if (windowInstance == null)
                        {
                            windowInstance = new ComposerWindow();
                        }
                        windowInstance.Show();
                        windowInstance.Activate();
                    }
                }
                return windowInstance;
            }
        }

        /// <summary>
        /// Private, so windows are created only through Instance.
        /// </summary>
        private ComposerWindow()
        {

            WindowUtils.SetTextRendering(this);

            InitializeComponent();

            // Assigned through the property rather than the field so the Busy and Clear handlers
            // are attached.
            DropCreationController = DropCreationController.Default;
            originalTextThickness = contentTextbox.BorderThickness;
            originalTextBrush = contentTextbox.BorderBrush;
        }

        /// <summary>
        /// A null or empty text leaves any text already typed untouched. The write goes through the
        /// static windowInstance, which is this window when it was reached through Instance.
        /// </summary>
        public void ShowWithText(String text)
        {
            if (!String.IsNullOrEmpty(text))
            {
                ComposerWindow.windowInstance.contentTextbox.Text = text;
            }
            this.Activate();
        }

        /// <summary>
        /// When Busy is raised on another thread, the method queues itself on the button's
        /// dispatcher with the same arguments and returns without waiting. The queued call then
        /// passes CheckAccess and disables the button.
        /// </summary>
        public void UploadGateway_Busy(object sender, EventArgs e)
        {
            if(uploadButton.Dispatcher.CheckAccess()) {
                uploadButton.IsEnabled = false;
            }
            else
            {
                UploadGatewayBusyHandler handler = new UploadGatewayBusyHandler(UploadGateway_Busy);
                uploadButton.Dispatcher.BeginInvoke(handler, new object[] { sender, e } );
            }
        }

        /// <summary>
        /// Mirrors UploadGateway_Busy: re-posts itself to the UI thread if needed, then re-enables
        /// the upload button.
        /// </summary>
        public void UploadGateway_Clear(object sender, EventArgs e)
        {
            if (uploadButton.Dispatcher.CheckAccess())
            {
                uploadButton.IsEnabled = true;
            }
            else
            {
                UploadGatewayClearHandler handler = new UploadGatewayClearHandler(UploadGateway_Clear);
                uploadButton.Dispatcher.BeginInvoke(handler, new object[] { sender, e });
            }
        }

        private void UploadTextWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes the bottom action strip translucent when the application setting asks for it.
            if (Windroplr.TranslucentActionArea)
            {
                WindowUtils.SetTransparentBottom(this, windowActions, 43);
            }
            contentTextbox.Focus();

            // A Busy event raised before this window subscribed would be missed, so the
            // controller's current state is checked on load.
            if (DropCreationController.Default.IsBusy)
            {
                uploadButton.IsEnabled = false;
            }
        }

        private void UploadButton_Click(object sender, RoutedEventArgs e)
        {
            // Empty text keeps the window open and marks the border red. The next edit restores
            // the original brush in ContentTextbox_TextChanged.
            if (string.IsNullOrEmpty(contentTextbox.Text))
            {
                contentTextbox.BorderBrush = Brushes.Red;
                return;
            }

            DropNoteType noteType;
            // The combo indices must match the order of the items in ComposerWindow.xaml: 0 is
            // Plain text, 1 Code, 2 Markdown, 3 Textile. An unknown index falls back to plain
            // text.
            switch (typeCombo.SelectedIndex)
            {
                case 1: noteType = DropNoteType.Code;
                        break;
                case 2: noteType = DropNoteType.Markdown;
                        break;
                case 3: noteType = DropNoteType.Textile;
                        break;
                case 0:
                default: noteType = DropNoteType.Plain;
                         break;
            }

            // The window closes right after handing off the text, without waiting for the upload's
            // outcome.
            DropCreationController.ComposeNote(contentTextbox.Text, noteType);
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ContentTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            contentTextbox.BorderBrush = originalTextBrush;
        }

        private void UploadTextWindow_Closed(object sender, EventArgs e)
        {
            // The shared controller outlives the window, so its handlers are removed here.
            dropCreationController.Busy -= this.UploadGateway_Busy;
            dropCreationController.Clear -= this.UploadGateway_Clear;
            // Clearing the instance lets the next Instance call build a new window, since WPF
            // cannot show a window again after it has closed.
            lock (windowMutex)
            {
                windowInstance = null;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape behaves like the Cancel button.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
