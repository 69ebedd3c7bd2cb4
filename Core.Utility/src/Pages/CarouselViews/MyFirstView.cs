/*
 * Carousel views: a view that shows its binding context as text, and the template selector of
 * carousels whose items are views.
 */
namespace Core.Utility.Pages.CarouselViews
{
    using Xamarin.Forms;

    public class MyFirstView : ContentView
    {
        public MyFirstView()
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, ".");
            Content = label;
        }
    }

    public class ViewSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return new DataTemplate(() => item as View);
        }
    }
}
