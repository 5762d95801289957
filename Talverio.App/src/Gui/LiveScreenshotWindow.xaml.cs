/*
 * Shows an overlay window covering the whole virtual desktop, on which the user drags out a
 * rectangle. On mouse release, the covered screen area is captured as PNG and passed to
 * DropCreationController for upload, then the overlay closes. One instance is kept in a static
 * field guarded by a lock, and it is cleared when the window closes. Mouse-down fixes an anchor
 * corner. Mouse-move then resizes the rectangle from that anchor or, while Space is held, moves it
 * at its current size. Mouse-up converts canvas coordinates to primary-screen coordinates before
 * the capture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using Talverio.Api;
using Talverio.App.I18n;
using Talverio.App.Util;
using Talverio.App.Properties;
using Talverio.App.Ui;

namespace Talverio.App.Gui
{
    public partial class LiveScreenshotWindow
    {
        #region Static

        /// <summary>
        /// Lock used both when the shared instance is created and when it is cleared.
        /// </summary>
        private static readonly object windowMutex = new object();

        /// <summary>
        /// The open overlay, or null when none is open; Window_Closed resets it so that the next
        /// Instance access builds a fresh window.
        /// </summary>
        private static LiveScreenshotWindow windowInstance;

        /// <summary>
        /// Creates the overlay on first access and shows and activates it. An instance that already
        /// exists is returned as is, without being shown or activated again. The second null check
        /// inside the lock stops two threads that both saw null from each creating a window.
        /// </summary>
        public static LiveScreenshotWindow Instance
        {
            get
            {
                if (windowInstance == null)
                {
                    lock (windowMutex)
                    {
                        if (windowInstance == null)
                        {
                            windowInstance = new LiveScreenshotWindow();
                        }
                        windowInstance.Show();
                        windowInstance.Activate();
                    }
                }

                return windowInstance;
            }
        }

        #endregion

        #region Local Variables

        /// <summary>
        /// Anchor corner of the drag in window units; in move mode it is shifted along with the
        /// rectangle.
        /// </summary>
        private double initialX;
        private double initialY;
        /// <summary>
        /// Scale from device-independent units to device pixels, read from the main window; used
        /// for the displayed numbers and passed to the capture.
        /// </summary>
        private double dpiFactorX;
        private double dpiFactorY;
        private Rectangle rectangle;
        /// <summary>
        /// Virtual screen bounds, read once at construction; the window is laid over exactly this
        /// area, and CenterLabel measures against it.
        /// </summary>
        private Rect fullDesktop;
        /// <summary>
        /// True while Space is held, which switches MouseMove from resizing to moving.
        /// </summary>
        private bool spacePressed = false;

        #endregion

        #region Constructor

        private LiveScreenshotWindow()
        {
            WindowUtils.SetTextRendering(this);
            InitializeComponent();

            // The main window must already have a presentation source, that is, it must have been
            // shown, for this transform to be read.
            Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            dpiFactorX = m.M11;
            dpiFactorY = m.M22;

            // The window covers every monitor, so the canvas origin sits at the virtual screen's
            // top-left corner.
            fullDesktop = VirtualScreen();
            Width = fullDesktop.Width;
            Height = fullDesktop.Height;
            Left = fullDesktop.Left;
            Top = fullDesktop.Top;
            WindowState = WindowState.Normal;

            // Add rectangle as a child to canvas
            rectangle = new Rectangle();
            // Starts with zero size; a width or height still at zero on release is rejected.
            rectangle.Height = 0;
            rectangle.Width = 0;
            canvas.Children.Add(rectangle);

            CenterLabel();
        }

        #endregion

        #region Window events

        /// <summary>
        /// Window loaded event
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The labels are drawn above the selection rectangle, which keeps the default z-order
            // of zero, and the position label stays above the cancel label.
            Panel.SetZIndex(positionLabel, 100);
            Panel.SetZIndex(cancelLabel, 90);
        }

        /// <summary>
        /// Window key down event
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Space only switches into move mode; Escape and every other key end the selection
            // without a capture.
            switch (e.Key)
            {
                case Key.Escape:
                    Close();
                    break;
                case Key.Space:
                    spacePressed = true;
                    break;
                default:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Window lost focus event
        /// </summary>
        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clicking away from the overlay abandons it.
            Close();
        }

        /// <summary>
        /// Window key up event
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Space:
                    spacePressed = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Window closed event
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            lock (windowMutex)
            {
                // Cleared under the same lock as creation, so Instance never returns a closed
                // window.
                windowInstance = null;
            }
        }

        /// <summary>
        /// mouse down event
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            initialX = e.GetPosition(null).X;
            initialY = e.GetPosition(null).Y;

            rectangle.Stroke = Brushes.DodgerBlue;
            rectangle.StrokeThickness = 1;
            rectangle.Fill = Brushes.LightGray;

            // The cancel hint fades out once drawing starts.
            AnimationUtils.FadeOut(cancelLabel, Visibility.Hidden);
            
            Canvas.SetLeft(rectangle, initialX);
            Canvas.SetTop(rectangle, initialY);
        }

        /// <summary>
        /// mouse move event
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Acts only while the left button is down, so hovering does nothing.
            if (e.LeftButton != MouseButtonState.Pressed) return;

            double currentX = e.GetPosition(null).X;
            double currentY = e.GetPosition(null).Y;

            // Left and top are the smaller of anchor and cursor, and the size is their absolute
            // distance, so dragging up or left also works.
            double left = currentX < initialX ? currentX : initialX;
            double top = currentY < initialY ? currentY : initialY;
            double width = Math.Abs(initialX - currentX);
            double height = Math.Abs(initialY - currentY);

            // Move mode keeps the current size and shifts left and the anchor by however much the
            // drag would have grown the rectangle. Example: anchor X 100, width 50, cursor moves
            // from 150 to 160; the difference is 10, so left and anchor become 110 and the
            // rectangle spans 110 to 160.
            if (spacePressed)
            {
                double widthDifference = width - rectangle.Width;
                left = currentX < initialX ? left - widthDifference : left + widthDifference;
                initialX = currentX < initialX ? initialX - widthDifference : initialX + widthDifference;
                width = rectangle.Width;

                double heightDifference = height - rectangle.Height;
                top = currentY < initialY ? top - heightDifference : top + heightDifference;
                initialY = currentY < initialY ? initialY - heightDifference : initialY + heightDifference;
                height = rectangle.Height;

                // In move mode the label shows the cursor in device pixels. Otherwise it shows the
                // size, so a 200 by 100 drag at factor 1.5 reads 300x150.
                positionLabel.Content = "(" + (int)(currentX * dpiFactorX) + ", " + (int)(currentY * dpiFactorY) + ")";
            }
            else
            {
                rectangle.Width = width;
                rectangle.Height = height;
                positionLabel.Content = (int)(width * dpiFactorX) + "x" + (int)(height * dpiFactorY);
            }

            Canvas.SetLeft(rectangle, left);
            Canvas.SetTop(rectangle, top);

            // When dragging up and left, the label sits 15 units above the cursor; otherwise it
            // sits 15 units below and right of it.
            if (currentX < initialX && currentY < initialY)
            {
                Canvas.SetLeft(positionLabel, currentX);
                Canvas.SetTop(positionLabel, currentY - 15);
            }
            else
            {
                Canvas.SetLeft(positionLabel, currentX + 15);
                Canvas.SetTop(positionLabel, currentY + 15);
            }
        }

        /// <summary>
        /// mouse up event
        /// </summary>
        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hidden first, so the overlay is off screen when the area is grabbed below.
            Hide();

            // A click without a drag, or a drag along one axis only, ends with a message instead
            // of a capture.
            if (rectangle.Width == 0 || rectangle.Height == 0)
            {
                MessageBox.Show(Strings.Error_Message_ScreenshotSize, Strings.Error_Title_ScreenshotGrab, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Close();
                return;
            }
            
            Cursor = Cursors.Arrow;
            
            double left = Canvas.GetLeft(rectangle);
            double top = Canvas.GetTop(rectangle);

            Rect virtualScreen = VirtualScreen();
            Rect primaryScreen = PrimaryScreen();

            // When monitors extend left of or above the primary screen, that overhang is
            // subtracted so the coordinates are relative to the primary origin. Example: virtual
            // left -1920 and primary left 0 turn canvas left 2000 into 80.
            if (virtualScreen.Left < primaryScreen.Left)
                left -= Math.Abs(virtualScreen.Left - primaryScreen.Left);

            if (virtualScreen.Top < primaryScreen.Top)
                top -= Math.Abs(virtualScreen.Top - primaryScreen.Top);

            try
            {
                Rect selectedAreaRect = new Rect(left, top, rectangle.Width, rectangle.Height);
                ImageUtils.ProcessBitmapDelegate<byte[]> bitmapToPng = new ImageUtils.ProcessBitmapDelegate<byte[]>(ImageUtils.ConvertBitmapToPngByteArray);
                byte[] imageData = ImageUtils.TakeScreenshot(selectedAreaRect, bitmapToPng, dpiFactorX, dpiFactorY);
                // One time value feeds both the file name and the millisecond timestamp, so the
                // two agree.
                DateTime nowTime = DateTime.Now;
                string filename = RequestUtils.NameForDropWithDate("png", nowTime, "Screenshot");
                long timestamp = DateTimeUtils.DateTimeToMilliseconds(nowTime);
                DropCreationController.Default.UploadFileFromMemory(filename, imageData, "image/png", timestamp);
            }
            catch (Exception ex)
            {
                // Any failure in capture or upload is logged and reported, and the window still
                // closes below.
                Logger.Debug("Failed to grab & upload screenshot: " + ex.Message);
                MessageBox.Show(Strings.Error_Message_ScreenshotGrab, Strings.Error_Title_ScreenshotGrab, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            Close();
        }

        #endregion

        private Rect VirtualScreen()
        {
            return ScreenUtils.VirtualScreen(true);
        }

        private Rect PrimaryScreen()
        {
            return ScreenUtils.PrimaryScreen(true);
        }

        /// <summary>
        /// Centers the live screenshot label
        /// </summary>
        private void CenterLabel()
        {
            Rect primaryScreen = PrimaryScreen();
            // Centres the cancel label over the primary screen, then adds how far the desktop
            // reaches left of it, because canvas x counts from the desktop's left edge. Example:
            // primary width 1920 and label width 400 give 760; with the desktop starting 1280
            // further left, the result is 2040.
            int left = ((int)(primaryScreen.Width - cancelLabel.Width)) / 2;
            if (fullDesktop.Left < primaryScreen.Left)
                left += (int)Math.Abs(primaryScreen.Left - fullDesktop.Left);

            // Places the label 10 units below the primary screen's top, with the same overhang
            // correction.
            int top = 10;
            if (fullDesktop.Top < primaryScreen.Top)
                top += (int)Math.Abs(primaryScreen.Top - fullDesktop.Top);

            Canvas.SetLeft(cancelLabel, left);
            Canvas.SetTop(cancelLabel, top);
        }
    }
}
