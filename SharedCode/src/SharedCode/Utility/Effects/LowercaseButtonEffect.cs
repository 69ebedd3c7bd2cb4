/*
 * Turns off automatic all-caps on AppCompat buttons, so their text keeps its own casing.
 */
using System;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


namespace SharedCode.Utility.Effects
{
    public class LowercaseButtonEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // Controls that are not an AppCompatButton are left unchanged, and an error while
                // setting the flag is logged with its message instead of being thrown.
                var button = Control as Android.Support.V7.Widget.AppCompatButton;

                if(button != null)
                {
                    button.SetSupportAllCaps(false);
                }
            }
            catch (Exception ex)
            {
                Core.Utility.Logger.Debug("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        protected override void OnDetached()
        {
            
        }
    }
}
