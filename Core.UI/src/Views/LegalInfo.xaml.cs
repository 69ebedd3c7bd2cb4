/*
 * The legal information (terms of use, privacy); its button accepts the terms and goes back.
 */
using Core.UI.ViewModels;
using Xamarin.Forms;

namespace Core.UI.Views
{
    public partial class LegalInfo : ContentPage
    {
        public LegalInfo()
        {
            InitializeComponent();
            BindingContext = new LegalInfoViewModel(this);
        }
    }
}
