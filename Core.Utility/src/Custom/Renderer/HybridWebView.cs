/*
 * View that holds a Uri and a single callback. Message text passed to InvokeAction goes to the
 * callback registered last, and Cleanup drops that callback.
 */
using System;
using Xamarin.Forms;

namespace Core.Utility.Custom.Renderer
{
    public class HybridWebView : View
    {
        Action<string> action;

        public static readonly BindableProperty UriProperty =
           BindableProperty.Create(propertyName: "Uri", returnType: typeof(string),
               declaringType: typeof(HybridWebView), defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            // Does nothing when no callback is registered, including after Cleanup, or when the
            // data is null.
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }
    }

}
