// Stands in for Syncfusion.SfChart.XForms: the chart, its axes, series, strip lines and behaviours as plain Xamarin.Forms
// objects that hold their (bindable) data; nothing is drawn, so an image of a chart is a blank PNG of its size. The XmlnsDefinition lets XAML that names
// "assembly=Syncfusion.SfChart.XForms" find these types in this assembly.
[assembly: Xamarin.Forms.XmlnsDefinition("clr-namespace:Syncfusion.SfChart.XForms;assembly=Syncfusion.SfChart.XForms", "Syncfusion.SfChart.XForms")]

namespace Syncfusion.SfChart.XForms
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Xamarin.Forms;

    /// <summary>
    /// Only Minutes exists here; the library's interval type also has Auto, Seconds, Hours, Days,
    /// Months and Years, among others.
    /// </summary>
    public enum DateTimeIntervalType { Minutes }

    public enum DateTimeComponent { Minutes }

    public enum ChartLabelAlignment { Center }

    /// <summary>
    /// Only Fit exists here; the library also offers Shift, Hide and Center for edge labels.
    /// </summary>
    public enum EdgeLabelsDrawingMode { Fit }

    /// <summary>
    /// Only FloatAllPoints exists here; the library also has NearestPoint and GroupAllPoints.
    /// </summary>
    public enum TrackballLabelDisplayMode { FloatAllPoints }

    /// <summary>
    /// Only X exists here; the library can also zoom along Y or along both axes.
    /// </summary>
    public enum ZoomMode { X }

    /// <summary>Base of the chart's parts: makes bindable properties and hands the binding context on to sub-parts.</summary>
    public abstract class ChartBindableObject : BindableObject
    {
        protected static BindableProperty Property<T>(string name, Type owner, T defaultValue = default)
        {
            return BindableProperty.Create(name, typeof(T), owner, defaultValue);
        }

        protected static BindableProperty NewProperty<T>(string name, Type owner) where T : new()
        {
            return BindableProperty.Create(name, typeof(T), owner, defaultValueCreator: b => new T());
        }

        protected virtual IEnumerable<object> Parts => new object[0];

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Inherit(BindingContext, Parts);
        }

        internal static void Inherit(object context, IEnumerable<object> parts)
        {
            foreach (var part in parts)
            {
                if (part is BindableObject bindable)
                {
                    SetInheritedBindingContext(bindable, context);
                }
                else if (part is IEnumerable items)
                {
                    foreach (var item in items)
                    {
                        if (item is BindableObject child)
                        {
                            SetInheritedBindingContext(child, context);
                        }
                    }
                }
            }
        }
    }

    public class ChartLabelStyle : ChartBindableObject
    {
        public static readonly BindableProperty TextColorProperty = Property(nameof(TextColor), typeof(ChartLabelStyle), Color.Default);
        public static readonly BindableProperty FontAttributesProperty = Property(nameof(FontAttributes), typeof(ChartLabelStyle), FontAttributes.None);

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public double FontSize { get; set; }
        public Font Font { get; set; }
        public string LabelFormat { get; set; }
    }

    public class ChartAxisTitle : ChartBindableObject
    {
        public static readonly BindableProperty TextProperty = Property<string>(nameof(Text), typeof(ChartAxisTitle));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get; set; } = Color.Default;
    }

    public class ChartLineStyle
    {
        public double StrokeWidth { get; set; }
        public Color Stroke { get; set; } = Color.Default;
    }

    public class ChartAxisMinorTickStyle : ChartLineStyle
    {
        public double Length { get; set; }
    }

    public class ChartAxisLabelEventArgs : EventArgs
    {
        public string LabelContent { get; set; }
    }

    public abstract class ChartAxis : ChartBindableObject
    {
        /// <summary>
        /// This event is never raised here, as no labels are made; the library raises it for each
        /// label it creates, so handlers can change LabelContent.
        /// </summary>
        public event EventHandler<ChartAxisLabelEventArgs> LabelCreated;

        public string Name { get; set; }
        public ChartAxisTitle Title { get; set; } = new ChartAxisTitle();
        public ChartLabelStyle LabelStyle { get; set; } = new ChartLabelStyle();
        public ChartLineStyle MajorGridLineStyle { get; } = new ChartLineStyle();
        public ChartAxisMinorTickStyle MinorTickStyle { get; set; } = new ChartAxisMinorTickStyle();
        public bool OpposedPosition { get; set; }
        public bool ShowMajorGridLines { get; set; } = true;
        public bool ShowMinorGridLines { get; set; }
        public double PlotOffset { get; set; }
        public double LabelRotationAngle { get; set; }
        public EdgeLabelsDrawingMode EdgeLabelsDrawingMode { get; set; }
        public int DesiredIntervals { get; set; }

        protected override IEnumerable<object> Parts => new object[] { Title, LabelStyle };
    }

    public class ChartStripLineLabelStyle
    {
        public ChartLabelAlignment VerticalAlignment { get; set; }
    }

    public abstract class ChartStripLine : ChartBindableObject
    {
        public static readonly BindableProperty WidthProperty = Property(nameof(Width), typeof(ChartStripLine), 0.0);

        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public string Text { get; set; }
        public Color FillColor { get; set; } = Color.Default;
        public Color StrokeColor { get; set; } = Color.Default;
        public double StrokeWidth { get; set; }
        public ChartStripLineLabelStyle LabelStyle { get; } = new ChartStripLineLabelStyle();
    }

    public class DateTimeStripLine : ChartStripLine
    {
        public static readonly BindableProperty StartProperty = Property<DateTime?>(nameof(Start), typeof(DateTimeStripLine));

        public DateTime? Start { get => (DateTime?)GetValue(StartProperty); set => SetValue(StartProperty, value); }
        public DateTimeComponent WidthType { get; set; }
    }

    public class NumericalStripLine : ChartStripLine
    {
        public static readonly BindableProperty StartProperty = Property(nameof(Start), typeof(NumericalStripLine), 0.0);

        public double Start { get => (double)GetValue(StartProperty); set => SetValue(StartProperty, value); }
    }

    public class DateTimeStripLineCollection : ObservableCollection<DateTimeStripLine>
    {
    }

    public class NumericalStripLineCollection : ObservableCollection<NumericalStripLine>
    {
    }

    public class DateTimeAxis : ChartAxis
    {
        public static readonly BindableProperty IntervalProperty = Property(nameof(Interval), typeof(DateTimeAxis), 0.0);
        public static readonly BindableProperty LabelFormatProperty = Property<string>(nameof(LabelFormat), typeof(DateTimeAxis));
        public static readonly BindableProperty MinimumProperty = Property<DateTime?>(nameof(Minimum), typeof(DateTimeAxis));
        public static readonly BindableProperty MaximumProperty = Property<DateTime?>(nameof(Maximum), typeof(DateTimeAxis));
        public static readonly BindableProperty StripLinesProperty = NewProperty<DateTimeStripLineCollection>(nameof(StripLines), typeof(DateTimeAxis));

        public double Interval { get => (double)GetValue(IntervalProperty); set => SetValue(IntervalProperty, value); }
        public string LabelFormat { get => (string)GetValue(LabelFormatProperty); set => SetValue(LabelFormatProperty, value); }
        public DateTime? Minimum { get => (DateTime?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public DateTime? Maximum { get => (DateTime?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public DateTimeStripLineCollection StripLines { get => (DateTimeStripLineCollection)GetValue(StripLinesProperty); set => SetValue(StripLinesProperty, value); }
        public DateTimeIntervalType IntervalType { get; set; }
        public double MinorTicksPerInterval { get; set; }

        protected override IEnumerable<object> Parts => new object[] { Title, LabelStyle, StripLines };
    }

    public class NumericalAxis : ChartAxis
    {
        public static readonly BindableProperty StripLinesProperty = NewProperty<NumericalStripLineCollection>(nameof(StripLines), typeof(NumericalAxis));
        public static readonly BindableProperty PlotBandsProperty = Property<IList>(nameof(PlotBands), typeof(NumericalAxis));

        public NumericalStripLineCollection StripLines { get => (NumericalStripLineCollection)GetValue(StripLinesProperty); set => SetValue(StripLinesProperty, value); }
        public IList PlotBands { get => (IList)GetValue(PlotBandsProperty); set => SetValue(PlotBandsProperty, value); }
        /// <summary>
        /// These are plain properties here, so they cannot take a binding, unlike the library's
        /// bindable Minimum and Maximum.
        /// </summary>
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }

        protected override IEnumerable<object> Parts => new object[] { Title, LabelStyle, StripLines };
    }

    public abstract class ChartSeries : ChartBindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = Property<IEnumerable>(nameof(ItemsSource), typeof(ChartSeries));
        public static readonly BindableProperty IsVisibleProperty = Property(nameof(IsVisible), typeof(ChartSeries), true);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public Color Color { get; set; } = Color.Default;
        public bool EnableTooltip { get; set; }
        public DataTemplate TooltipTemplate { get; set; }
    }

    public class LineSeries : ChartSeries
    {
        public double StrokeWidth { get; set; }
        public DataTemplate TrackballLabelTemplate { get; set; }
        public NumericalAxis YAxis { get; set; }

        protected override IEnumerable<object> Parts => new object[] { YAxis };
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    /// <summary>Chart behaviours go into the chart's own (VisualElement) Behaviors list, as the XAML puts them there.</summary>
    public abstract class ChartBehavior : Behavior<SfChart>
    {
    }

    /// <summary>
    /// Its settings are only held; no trackball is ever shown here.
    /// </summary>
    public class ChartTrackballBehavior : ChartBehavior
    {
        public bool ShowLine { get; set; }
        public bool ShowLabel { get; set; }
        public TrackballLabelDisplayMode LabelDisplayMode { get; set; }
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public ZoomMode ZoomMode { get; set; }
        public bool EnablePanning { get; set; }
        public bool EnableZooming { get; set; }
        public bool EnableMouseWheelZooming { get; set; }
        public bool EnableDoubleTap { get; set; }

        /// <summary>Nothing is zoomed here, so there is nothing to reset.</summary>
        public void Reset()
        {
        }
    }

    public class SfChart : View
    {
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }
        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();
        public IList<ChartAxis> XAxes { get; } = new List<ChartAxis>();
        public IList<ChartAxis> YAxes { get; } = new List<ChartAxis>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ChartBindableObject.Inherit(BindingContext, new object[] { PrimaryAxis, SecondaryAxis, Series, XAxes, YAxes });
        }

        public System.IO.Stream GetStream()
        {
            // Without size requests the image is 500 by 300, and fractional sizes are cut off; the
            // library captures the chart as it was rendered.
            var width = (int)(WidthRequest > 0 ? WidthRequest : 500);
            var height = (int)(HeightRequest > 0 ? HeightRequest : 300);
            StandIns.Say.Record("SfChart.GetStream", width + "x" + height);
            var stream = new System.IO.MemoryStream();
            using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(width, height, new SixLabors.ImageSharp.PixelFormats.Rgba32(255, 255, 255)))
            {
                SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, stream);
            }
            stream.Position = 0;
            return stream;
        }
    }
}
