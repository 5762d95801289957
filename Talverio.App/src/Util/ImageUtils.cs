using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Effects;

namespace Talverio.App.Util
{
    public class ImageUtils
    {
        private ImageUtils()
        {
        }

        internal class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("gdi32.dll")]
            public static extern bool DeleteObject(IntPtr hObject);
        }

        /// <summary>
        /// Encodes the image JPEG data with 100% quality
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static byte[] RawDataInJpeg(BitmapSource image) {
            using ( MemoryStream stream = new MemoryStream() ) {
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                BitmapFrame outputFrame = BitmapFrame.Create( image );
                encoder.QualityLevel = 100;
                encoder.Frames.Add( outputFrame );
                encoder.Save( stream );

                // ToArray copies only the encoded bytes, so the length is the data length.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Saves the image in GDI+ using the given ImageFormat
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static byte[] RawDataWithFormat( Bitmap image, ImageFormat format ) {
            using ( MemoryStream stream = new MemoryStream() ) {
                image.Save( stream, format );
                // As with the JPEG path, the returned array holds exactly the saved image.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Converts the input GDI+ Bitmap to a WPF BitmapSource
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static BitmapSource ConvertBitmapToBitmapSource( Bitmap image ) {
            // GetHbitmap allocates a GDI bitmap handle that the garbage collector does not track,
            // so it has to be released by hand.
            IntPtr hBitmap = image.GetHbitmap();
            try {
                return Imaging.CreateBitmapSourceFromHBitmap( hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions() );
            }
            finally {
                // Runs even when the conversion throws, so each call releases exactly one GDI
                // handle; without it every screenshot would leak a handle until the process hit
                // the GDI limit.
                NativeMethods.DeleteObject( hBitmap );
            }
        }

        /// <summary>
        /// Simplified method to convert a GDI+ image into a PNG bytearray.
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static byte[] ConvertBitmapToPngByteArray( Bitmap bitmap ) {
            return RawDataWithFormat( bitmap, System.Drawing.Imaging.ImageFormat.Png );
        }

        public delegate R ProcessBitmapDelegate<R>( Bitmap bitmap );

        /// <summary>
        /// Takes a screenshot of a given region and returns the result of processing it with the given delegate.
        /// </summary>
        /// <param name="region"></param>
        /// <param name="del"></param>
        public static R TakeScreenshot<R>( Rect region, ProcessBitmapDelegate<R> del, Double dpiX = 1, Double dpiY = 1 ) {
            // reposition according to the actual real dpi
            int x = Convert.ToInt32(region.Left * dpiX);
            // Region is multiplied by the given scale factor, so with dpiX = 1.25 a region at Left
            // 100 and Width 200 captures from pixel 125 over 250 pixels; the defaults of 1 keep it
            // as it is.
            int y = Convert.ToInt32(region.Top * dpiY);
            int width = Convert.ToInt32(region.Width * dpiX);
            int height = Convert.ToInt32(region.Height * dpiY);

            // 24 bpp has no alpha channel, so screen captures carry no transparency into the
            // processed bitmap.
            System.Drawing.Imaging.PixelFormat format = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            using ( Bitmap bitmap = new Bitmap( width, height, format ) ) {
                using ( Graphics graphics = Graphics.FromImage( bitmap ) ) {
                    graphics.CopyFromScreen( x, y, 0, 0, new System.Drawing.Size( width, height ) );
                }

                // The delegate runs inside the using block, so the bitmap is disposed as soon as
                // it returns; the result must not keep a reference to it.
                return del( bitmap );
            }
        }
    }
}
