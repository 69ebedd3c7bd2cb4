/*
 * Android renderer for Forms entries. When an entry uses the numeric keyboard, it limits what can
 * be typed according to the ExtendedEntry flags. With decimals shown, a key listener allows only
 * digits, separators and an optional minus. Otherwise a number input type is set, signed when
 * negatives are allowed.
 */
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Android.Widget;
using global::Xamarin.Forms;
using global::Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

using SharedCode.Utility.Services.Droid;
using Core.Utility.Custom;

namespace SharedCode.Utility.Services.Droid
{
    public class ExtendedEntryRenderer : EntryRenderer
    {
        public ExtendedEntryRenderer(Context context) : base(context) {}

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // A null new element means the renderer is being detached, so there is nothing to
            // configure.
            if (e.NewElement == null)
                return;

            var extendedEntry = e.NewElement as ExtendedEntry;

            if (Element != null && Element.Keyboard == Keyboard.Numeric)
            {
                var edittext = Control;

                if (extendedEntry.IsDecimalVisible)
                {
                    // Both dot and comma are accepted as the decimal separator.
                    string maskSetting = "1234567890.,";

                    if (extendedEntry.IsNegativeSignVisible)
                    {
                        maskSetting += "-";
                    }

                    // The listener limits which characters can be typed, not how many or in what
                    // order.
                    edittext.KeyListener = DigitsKeyListener.GetInstance(maskSetting);
                }
                else
                {
                    if (extendedEntry.IsNegativeSignVisible)
                    {
                        // Without decimals, the platform number input type allows a sign only when
                        // NumberFlagSigned is set.
                        edittext.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagSigned;
                    }
                    else
                    {
                        edittext.InputType = InputTypes.ClassNumber;
                    }
                }
            }
        }
    }
}
