/*
 * Sets the toolbar title for the more-info page and picks the FAQ address that FAQLink exposes,
 * based on the running app type.
 */
using Core.UI.ViewModels;
using Core.UI.ViewModels.Tutorials;
using Core.Utility;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.ViewModels.Tutorials
{
    public class MoreInfoViewModel : NavigationPageBase
    {
        private string _faqLink;

        public MoreInfoViewModel(ContentPage page) : base(page)
        {
            InitializeToolBar(StringService.GetLocalizedString("tutorial_more_info"), false, false, null, false,
                LineBreakMode.TailTruncation, true);

            // An app type with no case here leaves FAQLink null.
            switch (GlobleValues.App)
            {
                case AppType.ITS_EvraVel:
                    FAQLink = "https://www.product-support.example/evravel2/support/";
                    break;
                case AppType.ITS_SmartRock:
                    FAQLink = "https://www.product-support.example/smartrock2/support/";
                    break;
                case AppType.LanneLor_LanviNo:
                    FAQLink = "https://www.product-support.example/lanvino/support/";
                    break;
            }
        }

        public string FAQLink
        {
            get => _faqLink;

            // Raising the notification lets a bound view pick up an address assigned after
            // construction.
            set
            {
                _faqLink = value;
                OnPropertyChanged(nameof(FAQLink));
            }
        }
    }
}
