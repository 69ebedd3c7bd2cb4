/*
 * Page registered for the "NewMaturityCalibration" key. Nothing navigates to it and no view model
 * exists for it, so it is an empty page with its title.
 */
namespace Core.UI.Views
{
    using Core.Utility.Services;
    using Xamarin.Forms;

    public class NewMixPage : ContentPage
    {
        public NewMixPage()
        {
            Title = StringService.GetLocalizedString("new_mix_title_new");
        }
    }
}
