/*
 * Captures the screen area described by a ScreenDetails as a WinUI BitmapImage. The physical
 * bounds are copied into a 32-bit GDI+ bitmap and encoded as JPEG in memory. The bytes are then
 * decoded by GetBitmapAsync. Failures are logged, and null is returned.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Pattern;
using Com.Galnobex.Common.Screen;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace Com.Galnobex.Common.Extensions
{
    public static class ScreenDetailsExtensions
    {

        /// <summary>
        /// Create a screen snapshot from the negotiated ScreenDetails 
        /// </summary>
        public static async Task<BitmapImage?> Capture(this ScreenDetails sc)
        {
            try
            {
                // Physical bounds are used so that the capture size matches real screen pixels.
                IntRect r = sc.PhysicalBounds;
                using (Bitmap captureBitmap = new(r.Width, r.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    using (Graphics captureGraphics = Graphics.FromImage(captureBitmap))
                    {
                        // The source corner comes from screen coordinates, and the capture is
                        // drawn at the bitmap's origin.
                        captureGraphics.CopyFromScreen(r.Left, r.Top, 0, 0, new Size(r.Width, r.Height));
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            // JPEG encoding drops the alpha channel. The encoded bytes go to
                            // GetBitmapAsync, which gives null when decoding fails.
                            captureBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                            return await memoryStream.ToArray().GetBitmapAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GenericLogger.Logger.ExceptionCallerLog(ex, "Exception while attempting Capture a screen into a BitmapImage");
            }
            return null;
        }
    }
}
