/*
 * Renders a splash page natively. When an element is first attached, it tries to decode the logo
 * bytes held in GlobleValues into a Bitmap. If that works, the splash layout is inflated, the
 * image is set and the layout is added as a child view, which OnLayout then sizes to fill the
 * renderer. Otherwise the page background is set to a layered drawable resource. Any exception
 * during this setup is logged, and the page stays as it is.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Core.Utility;
using System;
using Xamarin.Forms.Platform.Android;

namespace Core.Utility.Droid
{
    public class SplashPageRenderer : PageRenderer
    {
        /// <summary>
        /// Set only when the logo layout is inflated; it stays null on the default-background path,
        /// so OnLayout skips measuring.
        /// </summary>
        View NativeView;

        public SplashPageRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Page> e)
        {
            base.OnElementChanged(e);

            // Setup runs only for a fresh attachment, not when an old element is replaced or the
            // element is removed.
            if (e.OldElement != null || this.Element == null)
            {
                return;
            }

            try
            {
                byte[] bytes = GlobleValues.SplashScreenLogoBytes;
                Bitmap splashScreenLogo = null;

                if (bytes != null)
                {
                    // DecodeByteArray returns null for bytes it cannot decode, which sends the
                    // page to the default layout, just as missing bytes do.
                    splashScreenLogo = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                }

                if (splashScreenLogo == null)
                {
                    this.RenderDefaultLayout();
                }
                else
                {
                    this.UpdateContentView(splashScreenLogo);
                }
            }
            catch(Exception ex)
            {
                Logger.Debug(ex);
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            if (NativeView != null)
            {
                // The added child is sized here to exactly the renderer's bounds; for example l=0
                // and r=1080 give an exact width of 1080 pixels.
                int width = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                int height = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

                NativeView.Measure(width, height);
                NativeView.Layout(0, 0, r - l, b - t);
            }
        }

        private void UpdateContentView(Bitmap splashScreenLogo)
        {
            if (splashScreenLogo == null)
            {
                return;
            }

            // Requires the renderer's context to be an Activity in order to reach its
            // LayoutInflater.
            Activity activity = this.Context as Activity;
            ImageView splashScreenImageView = null;

            // Inflated with attachToRoot false and then added explicitly, so this renderer
            // supplies the layout parameters but the view joins only through AddView.
            NativeView = activity.LayoutInflater.Inflate(Resource.Layout.SplashScreenLayout, this, false);
            splashScreenImageView = NativeView.FindViewById<ImageView>(Resource.Id.SplashScreenLogoImage);
            splashScreenImageView.SetImageBitmap(splashScreenLogo);

            this.AddView(NativeView);
        }

        private void RenderDefaultLayout()
        {
            Activity activity = this.Context as Activity;
            Android.Graphics.Drawables.LayerDrawable splashScreenDrawable = null;

            // The cast requires the drawable resource to be a layer list; any other drawable type
            // throws, and the catch in OnElementChanged logs it.
            splashScreenDrawable = (Android.Graphics.Drawables.LayerDrawable)ContextCompat.GetDrawable(activity, Resource.Drawable.SplashScreenBradenoDrawable);

            this.Background = splashScreenDrawable;
        }
    }
}
