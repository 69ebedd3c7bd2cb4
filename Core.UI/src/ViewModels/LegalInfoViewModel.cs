/*
 * View model of the legal information page: it loads an HTML document embedded in the assembly
 * into a web view source and lets the user accept the terms, which records acceptance in
 * AppProperties and navigates back. The button shows an OK label once the terms were accepted,
 * otherwise an accept label.
 */
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Core.Utility.Services;
using Core.Utility;
using Core.Utility.Properties;

namespace Core.UI.ViewModels
{
    public class LegalInfoViewModel : NavigationPageBase
    {
        public HtmlWebViewSource legalText { get; set; }
        public string LegalInfoButtonText { get; set; }

        public LegalInfoViewModel(ContentPage page) : base(page)
        {
            this.legalText = new HtmlWebViewSource();
            this.legalText.Html = LegalInfoViewModel.GetHtml();

            if (AppProperties.Instance().IsTermAndConditionAccepted == true)
            {
                LegalInfoButtonText = StringService.GetLocalizedString("all_ok_uppercase");
            }
            else
            {
                LegalInfoButtonText = StringService.GetLocalizedString("tnc_accept");
            }

			this.InitializeToolBar(StringService.GetLocalizedString("all_legal_info"), false, false, null, false, LineBreakMode.TailTruncation
	                   , false);
		}

        /// <summary>
        /// Reads the embedded resource under this fixed manifest name; if it is absent,
        /// GetManifestResourceStream returns null and the StreamReader constructor throws.
        /// </summary>
        public static string GetHtml()
        {
            string content = "";
            content = string.Format("LanviNo.Resources.legal_info.html");

            string htmlContent;
            var assembly = typeof(LegalInfoViewModel).GetTypeInfo().Assembly;
            using (System.IO.StreamReader reader = new System.IO.StreamReader(assembly.GetManifestResourceStream(content)))
            {
                htmlContent = reader.ReadToEnd();
            }

            return htmlContent;
        }

        /// <summary>
        /// A new Command is created on every read.
        /// </summary>
        public ICommand CommandAccept
        {
            get
            {
                return new Command(() => this.TermAndConditionAccepted());
            }
        }

        /// <summary>
        /// Only ever sets the flag to true, then goes back whether or not it had already been set.
        /// </summary>
        private void TermAndConditionAccepted()
        {
            if (AppProperties.Instance().IsTermAndConditionAccepted == false)
            {
                AppProperties.Instance().IsTermAndConditionAccepted = true;
            }

            ServiceLocator.GetService<INavigationService>().GoBack();
        }
	}
}
