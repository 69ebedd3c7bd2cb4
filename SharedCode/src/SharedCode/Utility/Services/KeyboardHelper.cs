/*
 * Hides the soft keyboard for the current Forms activity and clears focus from its window; it does
 * nothing when the context is not an Activity or no input method service is returned.
 */
using Android.Content;
using Android.Views.InputMethods;
using Xamarin.Forms;
using Android.App;
using Core.Utility.Services;

namespace SharedCode.Utility.Services
{
    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            var context = Forms.Context;

            var inputMethodManager = context.GetSystemService(Context.InputMethodService) as InputMethodManager;

            if (inputMethodManager != null && context is Activity)
            {
                var activity = context as Activity;
                // The token is null when no view has focus; focus is still cleared from the decor
                // view afterwards.
                var token = activity.CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);

                activity.Window.DecorView.ClearFocus();
            }
        }
    }
}
