/*
 * Turns a byte array holding encoded image data into a WinUI BitmapImage. The bytes are copied
 * into an in-memory stream through a DataWriter, and the stream is rewound and handed to the
 * bitmap for decoding. Any failure during copying or decoding is logged, and null is returned
 * instead of the exception being passed on.
 */
using System;
using System.Threading.Tasks;
using Com.Galnobex.Common.Pattern;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace Com.Galnobex.Common.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Translate the byte array into a BitmapImage
        /// </summary>
        /// <param name="data">The array to convert</param>
        /// <returns>The BitmapImage</returns>
        public static async Task<BitmapImage?> GetBitmapAsync(this byte[] data)
        {
            // A null array skips stream work entirely and yields null, the same result a decode
            // failure gives.
            if (data == null)
                return null;

            try
            {
                BitmapImage bitmap = new ();
                using (InMemoryRandomAccessStream ms = new ())
                {
                    using (DataWriter dw = new (ms))
                    {
                        dw.WriteBytes(data);
                        await dw.StoreAsync();
                        await dw.FlushAsync();
                        // Detaching keeps the disposal of the writer from closing the memory
                        // stream that the bitmap still has to read.
                        dw.DetachStream();
                        // The writes leave the position at the end, so the stream is rewound so
                        // that decoding starts from the first byte.
                        ms.Seek(0);
                        await bitmap.SetSourceAsync(ms);
                        return bitmap;
                    }
                }
            }
            catch (Exception ex)
            {
                GenericLogger.Logger.ExceptionCallerLog(ex, "Exception while attempting to create a BitmapImage from an array");
            }

            return null;
        }
    }
}
