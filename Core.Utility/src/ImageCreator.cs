/*
 * Renders a view to an image through the delegates that the platform sets.
 * Returns null when a delegate is unset.
 */
namespace Core.Utility
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public static class ImageCreator
    {
        /// <summary>
        /// The platform assigns this delegate; until it does, CreateImageAsync returns null without
        /// calling anything. The view, width and height are passed through unchanged.
        /// </summary>
        public static Func<View, int, int, Task<ImageSource>> FuncCreateImage;
        public static Func<View, int, int, Task<Stream>> FuncCreateImageStream;

        /// <summary>
        /// Gives null in two cases: no delegate is set, or the delegate throws or its task faults.
        /// A failure is logged at debug level and not rethrown, so callers must check for null.
        /// </summary>
        public static async Task<ImageSource> CreateImageAsync(View view, int width, int height)
        {
            try
            {
                if (null == FuncCreateImage)
                {
                    return null;
                }

                return await FuncCreateImage.Invoke(view, width, height);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Same contract as CreateImageAsync, but goes through FuncCreateImageStream and gives a
        /// stream or null.
        /// </summary>
        public static async Task<Stream> CreateImageStreamAsync(View view, int width, int height)
        {
            try
            {
                if (null == FuncCreateImageStream)
                {
                    return null;
                }

                return await FuncCreateImageStream.Invoke(view, width, height);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString());
                return null;
            }
        }
    }
}
