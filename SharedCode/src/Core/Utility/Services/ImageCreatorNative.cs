/*
 * Renders a Xamarin.Forms view off-screen into a JPEG image. ConvertFormsToNative creates a
 * platform renderer for the view, then sizes and lays out both the Forms element and its native
 * ViewGroup. ConvertViewGroupToBitmap draws that ViewGroup onto an ARGB bitmap of its laid-out
 * size. The two public methods compress the bitmap at quality 100, return the bytes as a stream or
 * as an ImageSource, and dispose the native view afterwards.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Core.Utility.Extentions;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Core.Utility.Services
{
    public static class ImageCreatorNative
    {
        public static Stream CreateImageStreamFromView(Xamarin.Forms.View view, float width, float height)
        {
            ViewGroup native = ConvertFormsToNative(view, new Xamarin.Forms.Rectangle { Width = width, Height = height });

            try
            {
                using (var returnedBitmap = ConvertViewGroupToBitmap(native))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    returnedBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, memoryStream);
                    byte[] imageBytes = memoryStream.ToArray();

                    // A new stream over the copied bytes is returned because the stream written to
                    // is disposed when the using block ends; the new one starts at position 0 for
                    // the reader.
                    return new MemoryStream(imageBytes);
                }
            }
            finally
            {
                native?.Dispose();
            }
        }

        public static ImageSource CreateImageSourceFromView(Xamarin.Forms.View view, float width, float height)
        {
            ViewGroup native = ConvertFormsToNative(view, new Xamarin.Forms.Rectangle { Width = width, Height = height });

            try
            {
                using (var returnedBitmap = ConvertViewGroupToBitmap(native))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    returnedBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, memoryStream);

                    var imageBytes = memoryStream.ToArray();

                    // The factory builds a new stream over the captured bytes on each call, so the
                    // ImageSource can be read more than once after the writing stream is gone.
                    return ImageSource.FromStream(() => new MemoryStream(imageBytes));
                }
            }
            finally
            {
                native?.Dispose();
            }
        }

        private static Bitmap ConvertViewGroupToBitmap(ViewGroup view)
        {
            // Uses the pixel size set by the native Layout call in ConvertFormsToNative; a zero
            // width or height makes CreateBitmap throw.
            int width = view.Width;
            int height = view.Height;

            Bitmap bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);

            Canvas canvas = new Canvas(bitmap);

            view.Draw(canvas);

            return bitmap;
        }

        public static ViewGroup ConvertFormsToNative(Xamarin.Forms.View view, Xamarin.Forms.Rectangle size)
        {
            var renderer = Xamarin.Forms.Platform.Android.Platform.CreateRenderer(view);

            var nativeView = renderer.ViewGroup;

            renderer.Tracker.UpdateLayout();

            // The requested size is truncated to ints, so a width of 120.7 becomes 120.
            var layoutparams = new ViewGroup.LayoutParams((int)size.Width, (int)size.Height);
            nativeView.LayoutParameters = layoutparams;

            view.Layout(size);

            // A positive WidthRequest or HeightRequest takes precedence over the requested size;
            // for example WidthRequest 200 with width 300 lays the view out 200 pixels wide.
            nativeView.Layout(0, 0, (int)(view.WidthRequest > 0 ? view.WidthRequest : size.Width), (int)(view.HeightRequest > 0 ? view.HeightRequest : size.Height));

            return nativeView;
        }
    }
}
