/*
 * Supplies translated text to XAML. Text is used as a key into the AppStringResources resource
 * set, with the culture taken from ILocalize on iOS and Android. A null Text yields an empty
 * string, and a key with no entry is returned unchanged.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Core.Utility.Resx;
using Core.Utility.Services;


namespace Core.Utility.Localization
{
    /// <summary>
    /// Reference: https://thinkvitamin.com/development/cross-platform-localization-with-xamarin-forms/
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// Stays null on other platforms, and ResourceManager.GetString then uses the current UI
        /// culture.
        /// </summary>
        readonly CultureInfo ci;

        const string ResourceId = "Core.Utility.Resx.AppStringResources";
        /// <summary>
        /// Lazy creates one ResourceManager on first lookup, shared by all instances.
        /// </summary>
        static readonly Lazy<System.Resources.ResourceManager> ResMgr = new Lazy<System.Resources.ResourceManager>(() => new System.Resources.ResourceManager(ResourceId,typeof(AppStringResources).GetTypeInfo().Assembly));

        public TranslateExtension()
        {
            // The culture is fetched once per instance, so each XAML use queries ILocalize.
            if (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android )
            {
                ci = Xamarin.Forms.DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            string translation = ResMgr.Value.GetString(Text, ci);
            if (translation == null)
            {
                translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
            }
            return translation;
        }
    }
}
