/*
 * Shows one sensor as a swipeable carousel of five views: details, temperature, maturity and
 * strength charts, and an image view. The constructor looks the sensor up by UUID and builds the
 * page, detail and chart view models. It hands them to the page view model, then builds the views
 * and binds them to the carousel. If the lookup fails, none of this happens and OnAppearing
 * navigates back. Platform checks shrink the tab buttons' fonts.
 */
using System;
using Xamarin.Forms;

using Core.BLE.Models;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.Utility;
using Core.Utility.Chart;
using Core.Utility.Services;

using Core.UI.ViewModels;
using Core.Utility.Pages;
using System.Collections.ObjectModel;
using Core.UI.ViewModels.SensorDataPageViewModels;
using Xamarin.Forms.Xaml;

namespace Core.UI.Views.SensorPages
{
    public partial class SensorDataPage : ListViewPage
    {
        /// <summary>
        /// Filled by SetCarouselView and then handed to myCarousel; it stays null when the sensor
        /// is not found.
        /// </summary>
        public ObservableCollection<View> ItemsSource {get;set;}

        private SensorDataViewModel _viewModel;
        private ChartGraphView _sensorTemperatureGraphView;
        private ChartGraphView _sensorGraph2View;
        private ChartGraphView _sensorGraph3View;
        private View _sensorDetailView;
        private View _sensorImageView;
        /// <summary>
        /// Null when no sensor matches the UUID, and OnAppearing uses that to leave the page.
        /// </summary>
        private Sensor _sensor;

        public SensorGraphViewModel SensorTemperatureGraphViewModel { get; set; }
        public SensorGraphViewModel SensorMaturityGraphViewModel { get; set; }
        public SensorGraphViewModel SensorStrengthGraphViewModel { get; set; }
        public SensorGraphViewModel SensorHumidityGraphViewModel { get; set; }
        public SensorGraphViewModel SensorTemperatureHumidityGraphViewModel { get; set; }
        public SensorDetailViewModel detailViewModel { get; set; }

        /// <summary>
        /// device may be null, as the UUID-only overload passes it, and it is handed straight to
        /// SensorDataViewModel.
        /// </summary>
        public SensorDataPage(string sensorUUID, SmartSensorDevice device)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            
            DALServiceManager dalManager = DALServiceManager.UISingleton();
            // A missing sensor leaves every view model, the toolbar item and the carousel unset.
            _sensor = dalManager.GetSensorByUUID(sensorUUID);

            if (_sensor != null)
            {
                _viewModel = new SensorDataViewModel(_sensor, this, device);
                detailViewModel = new SensorDetailViewModel(_sensor);

                // Page bindings and the toolbar command come from the page view model, while the
                // detail and chart views get their own binding contexts.
                this.BindingContext = _viewModel;

                //Set up chart info
                SensorTemperatureGraphViewModel = new SensorGraphViewModel(_sensor, ChartType.Temperature);
                SensorMaturityGraphViewModel = new SensorGraphViewModel(_sensor, ChartType.Maturity);
                SensorStrengthGraphViewModel = new SensorGraphViewModel(_sensor, ChartType.Strength);
                
                // The page view model receives the detail, temperature, maturity and strength view
                // models in this order, before the views over them are created.
                _viewModel.SetCarouselViewModels(detailViewModel, SensorTemperatureGraphViewModel, SensorMaturityGraphViewModel, SensorStrengthGraphViewModel);

                SetCarouselView();

                this.ToolbarItems.Add(new ToolbarItem()
                {
                    Icon = "all_threedotmenuwhiteicon",
                    Command = _viewModel.MoreOptionsTapCommand
                });

                // This relies on SetCarouselView having already replaced the null ItemsSource;
                // assigning it earlier would give the carousel null.
                myCarousel.ItemsSource = ItemsSource;

                // iOS uses the Small named size and Android the smaller Micro size for all five
                // tab buttons; other platforms keep their existing sizes.
                switch(Device.RuntimePlatform)
                  {
                  case Device.iOS:    
                    btnData.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
                    btnTemperature.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
                    btnMaturity.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
                    btnStrength.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
                    btnImage.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
                      break;
                  case Device.Android:
                        btnData.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));
                        btnTemperature.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));
                        btnMaturity.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));
                        btnStrength.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));
                        btnImage.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));

                      break;
                  }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // Catches the failed lookup in the constructor, which built nothing, so the user is
            // sent back instead of seeing an empty page.
            if(_sensor == null)
            {
                ServiceLocator.GetService<INavigationService>().GoBack();
            }
        }

        public SensorDataPage(string sensorUUID)
            : this(sensorUUID, null)
        {
        }

        /// <summary>
        /// Passes only sensor.UUID on, so the sensor is fetched again from the database rather than
        /// the passed object being used.
        /// </summary>
        public SensorDataPage(Sensor sensor, SmartSensorDevice device = null)
            : this(sensor.UUID, device)
        {
        }
      
        /// <summary>
        /// Builds the carousel views in display order: details, temperature, maturity, strength,
        /// image. Graph2 holds maturity and Graph3 holds strength, and temperature is shown second
        /// even though its view is created after them.
        /// </summary>
        private void SetCarouselView()
        {
            ItemsSource = new ObservableCollection<View>();

            _sensorDetailView = new SensorDetailView(detailViewModel);

            _sensorGraph2View = new ChartGraphView(SensorMaturityGraphViewModel);

            _sensorGraph3View = new ChartGraphView(SensorStrengthGraphViewModel);

            _sensorTemperatureGraphView = new ChartGraphView(SensorTemperatureGraphViewModel);

            // The image view binds to the page view model itself, not to a separate view model.
            _sensorImageView = new SensorImageView(_viewModel);

            ItemsSource.Add(_sensorDetailView);
            ItemsSource.Add(_sensorTemperatureGraphView);
            ItemsSource.Add(_sensorGraph2View);
            ItemsSource.Add(_sensorGraph3View);
            ItemsSource.Add(_sensorImageView);
        }
    }
    public class SensorDataViewSelector : DataTemplateSelector
    {
        readonly DataTemplate templateOne;
        readonly DataTemplate templateTwo;
        readonly DataTemplate templateThree;
        readonly DataTemplate templateFour;

        public SensorDataViewSelector()
        {
            templateOne = new DataTemplate(typeof(SensorDetailView));
            templateTwo = new DataTemplate(typeof(ChartGraphView));
            templateThree = new DataTemplate(typeof(ChartGraphView));
            templateFour = new DataTemplate(typeof(ChartGraphView));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return templateOne;
        }
    }
}
