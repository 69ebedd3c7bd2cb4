/*
 * Gives the attached native control the theme's selectable-item background, which provides touch
 * feedback without a button frame; any failure is swallowed silently.
 */
using Android.App;
using Android.Util;
using System;
using Xamarin.Forms.Platform.Android;

namespace SharedCode.Utility.Effects
{
    public class BorderlessButtonEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                TypedValue value = new TypedValue();
                // Resolves the attribute through the application context's theme with reference
                // resolution on, so ResourceId holds the final drawable resource.
                Android.App.Application.Context.Theme.ResolveAttribute(Android.Resource.Attribute.SelectableItemBackground, value, true);

                this.Control.SetBackgroundResource(value.ResourceId);
            }
            catch (Exception)
            {

            }
        }

        protected override void OnDetached()
        {
        }
    }
}
