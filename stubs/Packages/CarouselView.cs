// Stands in for CarouselView.FormsPlugin: CarouselViewControl as a plain view holding its bindable items and position;
// a change of Position raises PositionSelected. XAML that names the plugin's own assembly finds it here too.
[assembly: Xamarin.Forms.XmlnsDefinition("clr-namespace:CarouselView.FormsPlugin.Abstractions;assembly=CarouselView.FormsPlugin.Abstractions", "CarouselView.FormsPlugin.Abstractions")]

namespace CarouselView.FormsPlugin.Abstractions
{
    using System;
    using System.Collections;
    using Xamarin.Forms;

    /// <summary>
    /// This is a plain View with no renderer, so nothing is drawn or swiped and Position changes
    /// only when set or bound. The plugin draws the pages and moves Position as the user swipes.
    /// </summary>
    public class CarouselViewControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CarouselViewControl));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl));
        public static readonly BindableProperty ShowIndicatorsProperty = BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).PositionSelected?.Invoke(b, EventArgs.Empty));

        public event EventHandler PositionSelected;

        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
    }
}
