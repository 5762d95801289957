/*
 * Lets the user drag out a region of the desktop, then captures that region as a PNG and uploads
 * it. The constructor takes a screenshot of the whole virtual desktop as the canvas background and
 * lays a half-transparent black path over it. Mouse down fixes an anchor, and each mouse move
 * rebuilds the selection: it resizes it, or moves it while Space is held. UpdateClippingArea then
 * cuts the selection out of the dimming overlay. Mouse up hides the window, grabs the chosen area
 * again from the screen and hands the PNG bytes to DropCreationController. The static Instance
 * reuses one window until it closes, and Window_Closed clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Talverio.App.I18n;
using Talverio.App.Ui;
using Talverio.App.Util;
using Talverio.Api;

namespace Talverio.App.Gui
{
    public partial class ScreenshotWindow : Window
    {
        public bool IsInLiveCapture { get; private set; }

        /// <summary>
        /// Anchor corner of the drag in window coordinates (device-independent units); shifted
        /// while Space is held so it follows the moved selection.
        /// </summary>
        private double initialX;
        private double initialY;

        /// <summary>
        /// Device pixels per device-independent unit, for example 1.5 at 150% scaling; used for the
        /// pixel figures in positionLabel and for both screen captures.
        /// </summary>
        private readonly double dpiFactorX;
        private readonly double dpiFactorY;

        /// <summary>
        /// Current selection in window coordinates; empty until the first drag, which leaves the
        /// whole overlay dimmed.
        /// </summary>
        private Rect rectangle;
        private readonly Rect fullDesktop;

        /// <summary>
        /// Set by Window_KeyDown and cleared by Window_KeyUp; switches Window_MouseMove from
        /// resizing to moving the selection.
        /// </summary>
        private bool spacePressed = false;

        private static readonly object windowMutex = new object();
        private static ScreenshotWindow windowInstance;

        private Path overlay;

        /// <summary>
        /// Show and Activate run only when a new window is created; an existing window is returned
        /// as it is, so callers that want it in front must activate it themselves.
        /// </summary>
        public static ScreenshotWindow Instance
        {
            get
            {
                if (windowInstance == null)
                {
                    lock (windowMutex)
                    {
                        if (windowInstance == null)
                        {
                            windowInstance = new ScreenshotWindow();
                        }
                        windowInstance.Show();
                        windowInstance.Activate();
                    }
                }

                return windowInstance;
            }
        }

        private ScreenshotWindow()
        {
            WindowUtils.SetTextRendering(this);

            InitializeComponent();

            // The scale comes from the main window's presentation source, so the main window must
            // already be shown when this runs.
            Matrix m = (PresentationSource.FromVisual(Application.Current.MainWindow)).CompositionTarget.TransformToDevice;
            dpiFactorX = m.M11;
            dpiFactorY = m.M22;

            // The window covers the whole virtual desktop, including monitors left of or above the
            // primary one.
            fullDesktop = VirtualScreen();
            Width = fullDesktop.Width;
            Height = fullDesktop.Height;
            Left = fullDesktop.Left;
            Top = fullDesktop.Top;

            WindowState = WindowState.Normal;

            rectangle = new Rect();
            rectangle.Height = 0;
            rectangle.Width = 0;
            // CenterLabel reads fullDesktop, so it has to run after fullDesktop is set.
            CenterLabel();

            ImageUtils.ProcessBitmapDelegate<BitmapSource> processBitmap = ImageUtils.ConvertBitmapToBitmapSource;
            // Taken in the constructor, before Instance shows the window, so the background image
            // does not include this overlay.
            BitmapSource image = ImageUtils.TakeScreenshot(fullDesktop, processBitmap, dpiFactorX, dpiFactorY);

            canvas.Background = new ImageBrush(image);
            // Dims the frozen desktop; UpdateClippingArea gives it a hole where the selection is,
            // so the selected area shows undimmed.
            overlay = new Path();
            overlay.Width = fullDesktop.Width;
            overlay.Height = fullDesktop.Height;
            overlay.Fill = new SolidColorBrush(Colors.Black);
            overlay.Fill.Opacity = 0.5;
            Canvas.SetLeft(overlay, 0);
            Canvas.SetTop(overlay, 0);
            canvas.Children.Add(overlay);
            UpdateClippingArea();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Panel.SetZIndex(positionLabel, 100);
            Panel.SetZIndex(cancelLabel, 90);
        }

        /// <summary>
        /// Space only sets the move flag and returns; any other key, Escape included, closes the
        /// window.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key != Key.Escape)
            {
                if (e.Key == Key.Space)
                {
                    this.spacePressed = true;
                    return;
                }
            }
            Close();
        }

        /// <summary>
        /// Losing focus ends the capture without uploading anything.
        /// </summary>
        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Space)
            {
                return;
            }
            this.spacePressed = false;
        }

        /// <summary>
        /// Clearing the instance makes the next Instance call build a fresh window with a new
        /// screenshot.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            lock (windowMutex)
            {
                windowInstance = null;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The new anchor replaces any earlier selection, so each press starts a fresh
            // rectangle.
            initialX = e.GetPosition(null).X;
            initialY = e.GetPosition(null).Y;

            AnimationUtils.FadeOut(cancelLabel, Visibility.Hidden, null);
            rectangle = new Rect(initialX, initialY, 0, 0);
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves without the left button held are ignored, so hovering changes nothing.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            
            double mouseCurrentX, mouseCurrentY, rectangleX, rectangleY, rectangleWidth, rectangleHeight;

            mouseCurrentX = e.GetPosition(null).X;
            mouseCurrentY = e.GetPosition(null).Y;

            // Normalises the drag into a rectangle whatever the direction: anchor (100,100) and
            // mouse (40,160) give origin (40,100) with size 60x60.
            rectangleX = (mouseCurrentX < initialX) ? mouseCurrentX : initialX;
            rectangleY = (mouseCurrentY < initialY) ? mouseCurrentY : initialY;

            rectangleWidth = Math.Abs(initialX - mouseCurrentX);
            rectangleHeight = Math.Abs(initialY - mouseCurrentY);

            // While Space is held, the size stays at the previous rectangle's size. The anchor and
            // the origin are both shifted by how much the drag would have grown, toward the side
            // the mouse is on, so the selection moves instead of resizing.
            if (spacePressed)
            {
                double xDifference = rectangleWidth - rectangle.Width;
                
                rectangleX += mouseCurrentX < initialX ? -xDifference : xDifference;
                initialX += mouseCurrentX < initialX ? -xDifference : xDifference;
                rectangleWidth = rectangle.Width;

                double yDifference = rectangleHeight - rectangle.Height;
                rectangleY += mouseCurrentY < initialY ? -yDifference : yDifference;
                initialY += mouseCurrentY < initialY ? -yDifference : yDifference;
                rectangleHeight = rectangle.Height;

                // In move mode, the label shows the mouse position in device pixels.
                positionLabel.Content = "(" + (int)(mouseCurrentX * dpiFactorX) + ", " + (int)(mouseCurrentY * dpiFactorY) + ")";
            }
            else
            {
                // In resize mode, the label shows the size in device pixels: 60x60 units at a
                // factor of 1.5 reads "90x90".
                positionLabel.Content = ((int)(rectangleWidth * dpiFactorX)) + "x" + ((int)(rectangleHeight * dpiFactorY));
            }

            rectangle = new Rect(rectangleX, rectangleY, rectangleWidth, rectangleHeight);

            // When dragging up and left, the label sits just above the cursor; otherwise it is
            // offset 15 units down and right so the cursor doesn't cover it.
            if (mouseCurrentX < initialX && mouseCurrentY < initialY)
            {
                Canvas.SetLeft(positionLabel, mouseCurrentX);
                Canvas.SetTop(positionLabel, mouseCurrentY - 15);
            }
            else
            {
                Canvas.SetLeft(positionLabel, mouseCurrentX + 15);
                Canvas.SetTop(positionLabel, mouseCurrentY + 15);
            }

            UpdateClippingArea();
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hiding first keeps the overlay out of the capture taken below.
            Hide();

            // A click with no drag, or a drag along one axis only, gives a zero-sized rectangle;
            // the user gets a message and nothing is captured.
            if (rectangle.Width == 0 || rectangle.Height == 0)
            {
                MessageBox.Show(Strings.Error_Message_ScreenshotSize, Strings.Error_Title_ScreenshotGrab, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Close();
                return;
            }

            Cursor = Cursors.Arrow;

            double x = rectangle.Left;
            double y = rectangle.Top;

            // Window coordinates start at the virtual screen's corner, while the capture uses
            // coordinates that start at the primary screen. With a 1920-wide monitor left of the
            // primary, virtual Left is -1920, so window x 2000 becomes 80.
            Rect virtualScreen = VirtualScreen();
            Rect primaryScreen = PrimaryScreen();
            if (virtualScreen.Left < primaryScreen.Left)
            {
                x -= Math.Abs(virtualScreen.Left - primaryScreen.Left);
            }

            if (virtualScreen.Top < primaryScreen.Top)
            {
                y -= Math.Abs(virtualScreen.Top - primaryScreen.Top);
            }

            try
            {
                Rect screenshotRectangle = new Rect(x, y, rectangle.Width, rectangle.Height);
                ImageUtils.ProcessBitmapDelegate<byte[]> processBitmap = ImageUtils.ConvertBitmapToPngByteArray;

                byte[] screenshot = ImageUtils.TakeScreenshot(screenshotRectangle, processBitmap, dpiFactorX, dpiFactorY);

                // The same timestamp names the file and is passed to the upload.
                DateTime now = DateTime.Now;
                string filename = RequestUtils.NameForDropWithDate("png", now, "Screenshot");

                DropCreationController.Default.UploadFileFromMemory(filename, screenshot, "image/png", DateTimeUtils.DateTimeToMilliseconds(now));
            }
            catch (Exception ex)
            {
                Logger.Debug("Failed to grab & upload screenshot: " + ex.Message);
                MessageBox.Show(Strings.Error_Message_ScreenshotGrab, Strings.Error_Title_ScreenshotGrab, MessageBoxButton.OK, MessageBoxImage.Warning);
            }


            this.Close();
        }

        private Rect VirtualScreen()
        {
            return ScreenUtils.VirtualScreen(true);
        }

        private Rect PrimaryScreen()
        {
            return ScreenUtils.PrimaryScreen(true);
        }

        // Just before you get your hopes up on elegant, OS-independent multi-monitor support.
        private void CenterLabel()
        {
            // Centres the cancel label horizontally on the primary screen, 10 units from its top,
            // then shifts it by the primary screen's offset inside the window. With a 1920-wide
            // primary, a 400-wide label and a 1920-wide monitor to its left, the label's Left is
            // 760 + 1920 = 2680.
            Rect primary = PrimaryScreen();

            int labelLeft = (int)(primary.Width - cancelLabel.Width) / 2;
            if (fullDesktop.Left < primary.Left)
            {
                labelLeft += (int)Math.Abs(primary.Left - fullDesktop.Left);
            }

            int labelTop = 10;
            if (fullDesktop.Top < primary.Top)
            {
                labelTop += (int)Math.Abs(primary.Top - fullDesktop.Top);
            }

            Canvas.SetLeft(cancelLabel, labelLeft);
            Canvas.SetTop(cancelLabel, labelTop);
        }

        private void UpdateClippingArea()
        {
            // Exclude subtracts Geometry2 from Geometry1, so the overlay covers the full desktop
            // minus the current selection.
            CombinedGeometry overlayAreaGeometry = new CombinedGeometry();
            overlayAreaGeometry.GeometryCombineMode = GeometryCombineMode.Exclude;
            overlayAreaGeometry.Geometry1 = new RectangleGeometry(new Rect(0, 0, fullDesktop.Width, fullDesktop.Height));
            overlayAreaGeometry.Geometry2 = new RectangleGeometry(rectangle);
            overlay.Data = overlayAreaGeometry;
        }
    }
}
