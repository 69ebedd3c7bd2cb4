/*
 * Builds the app's colour theme from the CSS held in ThemeManager.Current and pushes it into
 * Xamarin.Forms. ApplyTheme first calls UpdateTheme, which fills Current's text and background
 * colours for the normal, pressed and disabled states. It then tints native controls on iOS and
 * installs an implicit page style carrying the background colour. Current is shared static state
 * and must be assigned before ApplyTheme runs, because both methods read it without a null check.
 */
using System.Collections.Generic;
using Core.Utility.CSS;
using Core.Utility.Extentions;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.Utility
{
    /// <summary>
    /// Application theme manager
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// The current.
        /// </summary>
        public static Theme Current;

        /// <summary>
        /// Updates the theme.
        /// </summary>
        private static void UpdateTheme()
        {
            // With no CSS, all six colours start from GTColor's values, so a theme without CSS
            // still has every state set.
            if (string.IsNullOrEmpty(Current.Css))
            {
                Current.TextColor = GTColor.getToolBarTextColor();
                Current.TextColorPressed = GTColor.getButtonTextColor();
                Current.TextColorDisabled = GTColor.getButtonTextColor();

                Current.BackgroundColor = GTColor.getLannelorBaseColor();
                Current.BackgroundColorPressed = GTColor.getButtonPressedColor();
                Current.BackgroundColorDisabled = GTColor.getButtonDisabledColor();
            }

            // CSSParser is enumerated as selector and property pairs in order, so a selector or
            // property that appears twice keeps its last value. Each value goes through
            // Color.FromHex; for example, background-color #3366CC under .theme-color becomes
            // BackgroundColor.
            new CSSParser(Current.Css).ForEach(
                element =>
                    {
                        var className = element.Key;
                        var properties = element.Value;

                        // Selectors are compared ordinally and case-sensitively against the exact
                        // text. Any other selector, and any property other than background-color
                        // or color, is ignored and leaves the earlier value in place.
                        if (className.Equals(".theme-color"))
                            properties.ForEach(
                                property =>
                                    {
                                        if ("background-color".Equals(property.Key))
                                            Current.BackgroundColor = Color.FromHex(property.Value);
                                        else if ("color".Equals(property.Key))
                                            Current.TextColor = Color.FromHex(property.Value);
                                    });
                        else if (className.Equals(".theme-color:pressed"))
                            properties.ForEach(
                                property =>
                                    {
                                        if ("background-color".Equals(property.Key))
                                            Current.BackgroundColorPressed = Color.FromHex(property.Value);
                                        else if ("color".Equals(property.Key))
                                            Current.TextColorPressed = Color.FromHex(property.Value);
                                    });
                        else if (className.Equals(".theme-color-disabled"))
                            properties.ForEach(
                                property =>
                                    {
                                        if ("background-color".Equals(property.Key))
                                            Current.BackgroundColorDisabled = Color.FromHex(property.Value);
                                        else if ("color".Equals(property.Key))
                                            Current.TextColorDisabled = Color.FromHex(property.Value);
                                    });
                    });
        }

        /// <summary>
        /// Applies the theme.
        /// </summary>
        public static void ApplyTheme()
        {
            // Update the theme
            UpdateTheme();

            // The native tint is changed only on iOS, through whatever IThemeService the
            // ServiceLocator returns.
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Change the app's tint color for the native controls
                ServiceLocator.GetService<IThemeService>().ChangeTintColor(Current.BackgroundColor);
            }

            // Page background color
            var pageStyle = new Style(typeof(ContentPage)) { ApplyToDerivedTypes = true };
            // ApplyToDerivedTypes makes pages that subclass ContentPage get the background colour
            // too.
            pageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Current.BackgroundColor });

            // Resources.Add(Style) stores an implicit style under its target type's full name, so
            // the previous style is removed first. Without this, a repeated ApplyTheme call would
            // add a second entry under the same key and throw.
            if (Application.Current.Resources.ContainsKey("Xamarin.Forms.ContentPage"))
                Application.Current.Resources.Remove("Xamarin.Forms.ContentPage");
            Application.Current.Resources.Add(pageStyle);
        }
    }
}
