/*
 * Overrides two dialogs of the Acr UserDialogs implementation. When the top activity is an
 * AppCompatActivity, it gets fragment-based dialogs. For ActionSheet this means
 * GTBottomSheetFragment when the config asks for a bottom sheet, and the library's AppCompat
 * fragment otherwise. Any other activity falls back to the library's builder-based dialog.
 */
using System;
using Acr.UserDialogs;
using Android.App;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Graphics;
using Android.Support.V4.Content;
using Core.Utility;
using Xamarin.Forms.Platform.Android;
using Splat;

namespace SharedCode.Utility.UserDialogs
{
    public class GTUserDialogsImpl : UserDialogsImpl
    {
        public GTUserDialogsImpl(Func<Activity> getTopActivity) : base(getTopActivity) { }

        public override IDisposable ActionSheet(ActionSheetConfig config)
        {
            // The activity is fetched through the constructor's function each time the method is
            // called, so the dialog attaches to whichever activity is on top at that moment.
            var activity = this.TopActivityFunc.Invoke();

            if (activity is AppCompatActivity a)
            {
                if (config.UseBottomSheet)
                {
                    return this.ShowDialog<GTBottomSheetFragment, ActionSheetConfig>(a, config);
                }

                return this.ShowDialog<Acr.UserDialogs.Fragments.ActionSheetAppCompatDialogFragment, ActionSheetConfig>(a, config);
            }

            // Activities that are not AppCompat ignore UseBottomSheet and get the classic builder
            // dialog.
            return this.Show(
            activity,
                () => new Acr.UserDialogs.Builders.ActionSheetBuilder().Build(activity, config)
            );
        }

        public override IDisposable DatePrompt(DatePromptConfig config)
        {
            var activity = this.TopActivityFunc.Invoke();

            if (activity is AppCompatActivity a)
            {
                return this.ShowDialog<Acr.UserDialogs.Fragments.DateAppCompatDialogFragment, DatePromptConfig>(a, config);
            }

            return this.Show(
                activity,
                () => Acr.UserDialogs.Builders.DatePromptBuilder.Build(activity, config)
            );
        }
    }
}
