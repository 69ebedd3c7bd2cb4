/*
 * Builds a custom bottom-sheet action sheet from an ActionSheetConfig. CreateDialog stacks, from
 * top to bottom, an optional coloured title bar, one row per option, then the destructive and
 * cancel rows when they are present. A single divider comes before the destructive row if there is
 * one, and before the cancel row otherwise. CreateRow builds each row from an optional icon made
 * by GetIcon and the text, and a tap runs the option's action and then dismisses the sheet.
 * Because the dialog is not cancelable, back presses and outside touches do not close it.
 */
using Acr.UserDialogs;
using Acr.UserDialogs.Fragments;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.Util;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Core.Utility;
using Splat;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


namespace SharedCode.Utility.UserDialogs
{
    public class GTBottomSheetFragment : BottomSheetDialogFragment
    {
        protected override Dialog CreateDialog(ActionSheetConfig config)
        {
            var d = new BottomSheetDialog(this.Activity);
            var rootContainer = new LinearLayout(this.Activity) { Orientation = Android.Widget.Orientation.Vertical };

            // title
            if (!String.IsNullOrWhiteSpace(config.Title))
            {
                // The title bar is skipped for null, empty or whitespace-only titles; otherwise
                // its text is drawn in white on the GTColor base colour.
                var titleContainer = new LinearLayout(this.Activity) { Orientation = Android.Widget.Orientation.Horizontal };

                titleContainer.SetBackgroundColor(GTColor.getLannelorBaseColor().ToAndroid());

                var tv = GetHeaderText(config.Title);

                tv.SetTextColor(Android.Graphics.Color.White);

                titleContainer.AddView(tv);

                rootContainer.AddView(titleContainer);
            }

            foreach (var option in config.Options)
            {
                rootContainer.AddView(CreateRow(option));
            }

            if (config.Destructive != null)
            {
                rootContainer.AddView(CreateDivider());
                // Only the destructive row passes true for isDestructive to GetText.
                rootContainer.AddView(CreateRow(config.Destructive, true));
            }

            if (config.Cancel != null)
            {
                if (config.Destructive == null)
                {
                    // Keeps exactly one divider between the options and the trailing rows.
                    rootContainer.AddView(CreateDivider());
                }

                rootContainer.AddView(CreateRow(config.Cancel));
            }

            d.SetContentView(rootContainer);
            d.SetCancelable(false);

            return d;
        }

        protected override ImageView GetIcon(Splat.IBitmap icon)
        {
            // Builds a 24dp square icon with 8dp top and bottom margins and 16dp side margins,
            // each value passed through DpToPixels.
            var layoutParamsIcon = new LinearLayout.LayoutParams(this.DpToPixels(24), this.DpToPixels(24))
            {
                TopMargin = DpToPixels(8),
                BottomMargin = DpToPixels(8),
                LeftMargin = DpToPixels(16),
                RightMargin = DpToPixels(16)
            };
            layoutParamsIcon.Gravity = GravityFlags.Center;

            var imageView = new ImageView(this.Activity) { LayoutParameters = layoutParamsIcon };

            // With no icon, an empty ImageView is still returned, although CreateRow asks for an
            // icon only when ItemIcon is set.
            if (icon != null)
            {
                imageView.SetImageDrawable(icon.ToNative());
            }
            return imageView;
        }

        protected override Android.Views.View CreateRow(ActionSheetOption action, bool isDestructive = false)
        {
            // Each row fills the width and is 48dp tall, and it is Clickable so the selectable
            // background shows touch feedback.
            var root = new LinearLayout(this.Activity)
            {
                Clickable = true,
                Orientation = Android.Widget.Orientation.Horizontal,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, this.DpToPixels(48))
            };
            var val = new TypedValue();
            this.Activity.Theme.ResolveAttribute(Android.Resource.Attribute.SelectableItemBackground, val, true);
            root.SetBackgroundResource(val.ResourceId);
            if (action.ItemIcon != null)
            {
                root.AddView(GetIcon(action.ItemIcon));
            }
            root.AddView(this.GetText(action.Text, isDestructive));
            root.Click += (sender, args) =>
            {
                // The option's action runs before Dismiss; when Action is null, the sheet is still
                // dismissed.
                action.Action?.Invoke();
                this.Dismiss();
            };

            return root;
        }
    }
}
