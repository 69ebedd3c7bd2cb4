/*
 * Routes image resizing, squaring and PNG-to-JPEG conversion through three public static delegates
 * that nothing in this class assigns. Each wrapper returns null when its delegate is unset or
 * throws, logging the exception through Logger.Debug, so callers receive either the delegate's
 * result or null.
 */
using System;
using System.Threading.Tasks;
using System.IO;

namespace Core.Utility
{
    /// <summary>
    /// Image manipulator.
    /// Use at android.
    /// </summary>
    public static class ImageManipulator
    {
        /// <summary>
        /// These are public fields, so the last assignment wins, and a null field makes the
        /// matching wrapper return null.
        /// </summary>
        public static Func<Stream, int, int, Task<byte[]>> FuncResizeImage;
        public static Func<Stream, int, Task<byte[]>> FuncSquareImage;
        public static Func<Stream, Task<Stream>> FuncConvertPngToJpeg;

        public static async Task<byte[]> ResizeImageAsync(Stream stream, int width, int height)
        {
            try
            {
                if (null == FuncResizeImage)
                {
                    return null;
                }

                // Awaiting inside the try sends a fault from the returned task to the catch too,
                // not only an exception thrown while invoking.
                return await FuncResizeImage.Invoke(stream, width, height);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString());
            }

            return null;
        }

        public static async Task<byte[]> SquareImageAsync(Stream stream, int sideLength)
        {
            try
            {
                if (null == FuncSquareImage)
                {
                    return null;
                }

                return await FuncSquareImage.Invoke(stream, sideLength);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString());
            }

            return null;
        }

        public static async Task<Stream> ConvertPngToJpeg(Stream pngStream)
        {
            // Only this wrapper rejects a null stream itself; the other two pass their stream to
            // the delegate unchecked.
            if(null == pngStream) { return null; }
            try
            {
                if (null == FuncConvertPngToJpeg)
                {
                    return null;
                }

                return await FuncConvertPngToJpeg.Invoke(pngStream);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString());
            }

            return null;
        }
    }
}
