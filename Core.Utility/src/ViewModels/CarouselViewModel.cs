/*
 * Supplies a carousel with four views of the same type, each bound to a different page title
 * string, starting at position 0. Neither property raises change notifications, so replacing them
 * after binding does not update the view.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Core.Utility.Chart;
using Core.Utility.Pages.CarouselViews;
using Xamarin.Forms;

namespace Core.Utility.ViewModels
{
    public class CarouselViewModel
    {

        public CarouselViewModel()
        {
            Position = 0;
            ItemsSource = new ObservableCollection<View>
            {
                new MyFirstView { BindingContext = "Data Page" },
                new MyFirstView { BindingContext = "Temp Page" },
                new MyFirstView { BindingContext = "Maturity Page" },
                new MyFirstView { BindingContext = "Strength Page" }
            };
        }

        public int Position { get; set; }
        public ObservableCollection<View> ItemsSource { get; set; }

    }
}
