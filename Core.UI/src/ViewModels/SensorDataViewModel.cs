/*
 * Runs a sensor's data page: on first appearance it treats the sensor as online only when a device
 * with signal can be reached, downloading new readings over BLE behind a progress dialog, and
 * otherwise shows stored readings, or leaves the page if there are none. Stored readings go
 * through ExecuteCalculation, and the result is pushed on the main thread into one detail view
 * model and up to four graph view models. SetCarouselViewModels must run before the page appears,
 * because the DataType setter and the Position setter dereference the detail and graph view models
 * it assigns. Pouring time, mix and image edits each lock ThreadResourceManager.DBLocker, call
 * Update, change the sensor, set EditedAt and call CommitTransaction. A successful commit
 * broadcasts "i_update_data", and a failed one shows a save-failed toast. Sensor PropertyChanged
 * events then refresh the matching views, and an EditedAt change reruns the calculation.
 */
using System;
using Core.DAL.DBModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.Generic;
using static Core.Utility.Services.StringService;
using static Core.DAL.DBServices.DALServiceManager;
using static System.String;
using static Core.UI.Utility.DBModelExtension;
using Core.Utility.Properties;
using System.Collections.ObjectModel;
using Core.Utility.Custom;
using static Xamarin.Forms.Device;
using Core.Utility.EventArgs;
using System.Globalization;
using System.IO;
using Core.UI.ViewModels.SensorDataPageViewModels;
using Xamarin.Forms;
using Core.BLE;
using Core.BLE.Models;
using Core.Utility;
using Core.Utility.Messages;
using static Core.Utility.AppType;
using static Core.Utility.UnitType;
using static Core.Utility.Equation;
using Core.UI.Utility;
using Core.UI.Views;
using static Core.UI.SyncTasks.BLEDataDowloadingTaskManager;
using static Core.UI.SyncTasks.SensorCalculationTaskManager;
using Core.UI.SyncTasks;
using static Core.Utility.AppSettingValues;
using static Core.UI.SyncTasks.SendReportTaskManager;
using static Core.UI.SyncTasks.SyncCloudTaskManager;
using static Core.UI.Utility.ShareHelper;
using Core.Utility.Custom.ImagePicker;
using static Core.Utility.DateTimeTool;
using static Core.Utility.DevicePermissionManager;
using static Xamarin.Forms.MessagingCenter;
using System.Linq;

namespace Core.UI.ViewModels
{
    public class SensorDataViewModel : AuthorizedViewModelBase
    {
        /// <summary>
        /// The sensor shown on the page. The constructor subscribes this class to its
        /// PropertyChanged, and SetCarouselViewModels subscribes each graph view model.
        /// BackButtonPressed detaches both.
        /// </summary>
        public Sensor _sensor { get; private set; }

        /// <summary>
        /// May be null, and a null device forces offline mode in OnPageAppearing. Its
        /// PropertyChanged is subscribed only in DownloadDataAsync and detached in
        /// OnPageDisAppearing.
        /// </summary>
        private SmartSensorDevice _device;

        /// <summary>
        /// Taken from the sensor's section, so it is null when the sensor has no section. A null
        /// project leaves the pouring-time and mix commands unset and makes CanUpdate false.
        /// </summary>
        private Project _project;
        private Section _section;

        /// <summary>
        /// Which graph fields get used depends on GlobleValues.App: EvraVel uses the humidity and
        /// temperature-humidity graphs, and any other app uses the maturity and strength graphs.
        /// All of them are assigned in SetCarouselViewModels.
        /// </summary>
        private SensorGraphViewModel _sensorTemperatureGraphViewModel;
        private SensorDetailViewModel _sensorDetailViewModel;
        private SensorGraphViewModel _sensorMaturityGraphViewModel;
        private SensorGraphViewModel _sensorHumidityGraphViewModel;
        private SensorGraphViewModel _sensorTemperatureHumidityGraphViewModel;
        private SensorGraphViewModel _sensorStrengthGraphViewModel;
        private NewSensorTestingPage newSensorPage;

        public ICommand DismissMenu { get; set; }
        public String MenuTitle { get; set; }
        public ObservableCollection<View> ItemsSource { get; set; }
        public ObservableCollection<ImageMenuItem> AllMenuItems { get; set; } = new ObservableCollection<ImageMenuItem>();

        /// <summary>
        /// Assigned in DownloadDataAsync. device_PropertyChanged and the download-failure check
        /// read CurrentSensor from it, not from the event sender.
        /// </summary>
        internal GTBLEManager gtBLEManagerInstance;

        /// <summary>
        /// Created anew for each online download. It stays null when the page never went online,
        /// which is why OnPageDisAppearing uses a null-conditional call on it.
        /// </summary>
        private BLEDataDowloadingViewManager bleDatadownloadingViewManager;

        /// <summary>
        /// Backing field for DataType. Writing it directly skips the display restyling done in the
        /// setter.
        /// </summary>
        internal SensorDataType _dataType;

        public SensorDataViewModel(Sensor sensor, ContentPage page, SmartSensorDevice device = null) : base(page)
        {
            // Runs before the subscription below because _sensor is assigned inside
            // InitializeCommonValues.
            InitializeCommonValues(sensor, device);
            _sensor.PropertyChanged += SensorPropertyChanged; ;
        }

        /// <summary>
        /// Besides storing the mode, the setter restyles the detail view. OffLine gives gray text,
        /// a status font of 23 and the localized offline status. OnLine gives black text and a font
        /// of 60, but leaves the status text unchanged; device_PropertyChanged later fills it with
        /// live temperature. It requires _sensorDetailViewModel to be set.
        /// </summary>
        internal SensorDataType DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                _dataType = value;
                _sensorDetailViewModel.ColorTemperatureText = _dataType == SensorDataType.OffLine ? Color.Gray : Color.Black;
                _sensorDetailViewModel.SensorStatusFontSize = _dataType == SensorDataType.OffLine ? 23 : 60;
                if (value == SensorDataType.OffLine)
                {
                    _sensorDetailViewModel.SensorStatus = GetLocalizedString("sensor_data_offline");
                    // Only the EvraVel app shows a humidity value, so only that app marks humidity
                    // as offline too.
                    if (GlobleValues.App == EvraVel)
                    {
                        _sensorDetailViewModel.RelativeHumidity = GetLocalizedString("sensor_data_offline");
                        _sensorDetailViewModel.ColorHumidityText = _dataType == SensorDataType.OffLine ? Color.Gray : Color.Black;
                    }
                }
            }
        }

        /// <summary>
        /// The picker is shared through Instance(). ImagePicked is subscribed on every appearance
        /// and removed on disappearance, so only the page currently shown handles a picked image.
        /// </summary>
        private ImagePicker _imagePickerInstance = ImagePicker.Instance();

        /// <summary>
        /// Set only after a completed first load. Later appearances just resubscribe the image
        /// handler and skip the online/offline decision and the download.
        /// </summary>
        private bool _pageLoaded = false;

        public override void OnPageAppearing()
        {
            _imagePickerInstance.ImagePicked += OnImagePicked;
            if (_pageLoaded) return;

            // All three conditions must hold to go online. For example, a device that is present
            // but has HasSignal false still gives OffLine.
            DataType = (_device == null || !_device.HasSignal || !CanConnectToSensor()) ? SensorDataType.OffLine : SensorDataType.OnLine;
            if (DataType == SensorDataType.OffLine)
            {
                if (_sensor.HasData)
                {
                    // Order matters: the pouring time is checked first, then IsDownloadingFinished
                    // is set and ChangeCanExecute is raised so the three-dot menu becomes usable,
                    // and only then are the stored readings calculated.
                    CheckValidPouringTime();
                    IsDownloadingFinished = true;
                    ((Command)MoreOptionsTapCommand).ChangeCanExecute();
                    _sensorDetailViewModel.SensorStatus = GetLocalizedString("sensor_data_offline");
                    ExecuteCalculationAndUpdateViews();
                }
                else
                {
                    // An offline sensor without stored data has nothing to show, so the page
                    // navigates back. The return also skips LoadImage and leaves _pageLoaded
                    // false.
                    BackButtonPressed(null);
                    return;
                }
            }
            else
            {
                // Not awaited: LoadImage below runs while the download continues behind its
                // progress dialog.
                DownloadDataAsync();
            }
            LoadImage();
            _pageLoaded = true;
        }

        /// <summary>
        /// Alerts about an invalid pouring time. Outside EvraVel it also opens the date picker
        /// right away so the user can correct the time.
        /// </summary>
        private void CheckValidPouringTime()
        {
            if (_sensor.HasInValidPouringTime)
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message
                {
                    Text = string.Format(GetLocalizedString("all_template_warning_invalid_pouring_time"), _sensor.LocalStartTimeString),
                    Code = MessageCode.InvalidPouringTime,
                    Type = MessageType.DisplayAlert
                });

                if (GlobleValues.App != EvraVel)
                {
                    SetPouringTime();
                }
            }
        }

        /// <summary>
        /// Undoes what appearing and downloading set up: it hides the dialog, detaches the picker,
        /// messaging and device handlers, cancels the sensor connection and switches the display to
        /// offline styling.
        /// </summary>
        public override void OnPageDisAppearing()
        {
            bleDatadownloadingViewManager?.HideProgressDialog();
            ResumeSync();
            _imagePickerInstance.ImagePicked -= OnImagePicked;
            MessagingCenter.Unsubscribe<object, object>(this, "application_sleep");
            MessagingCenter.Unsubscribe<object, object>(this, "BLEDisconnected");
            CancelConnectSensor();
            DataType = SensorDataType.OffLine;
            if (_device != null)
            {
                _device.PropertyChanged -= device_PropertyChanged;
            }
        }

        /// <summary>
        /// Builds the commands whose CanExecute is CanUpdate. PickPouringTime exists only for a
        /// project that is present, not archived and not read-only, and PickMix additionally
        /// requires a device type other than ConcreteMix. In every other case these commands stay
        /// null.
        /// </summary>
        private void InitializeCommonValues(Sensor sensor, SmartSensorDevice device)
        {
            _sensor = sensor;
            _section = _sensor.Section;
            _project = _section?.Project;
            _device = device;

            AddImageCommand = new Command(() => AddImageAsync(), CanUpdate);
            if (_project != null && !_project.IsArchived && !_project.IsReadOnly)
            {
                PickPouringTime = new Command(() => SetPouringTime(), CanUpdate);
                if (sensor.GetDeviceType() != DeviceType.ConcreteMix)
                {
                    PickMix = new Command(() => SetMix(), CanUpdate);
                }
            }

            HeaderText = _sensor.Name;
            InitializeToolBar(_sensor.Name);
            SetThreeDotOptionMenu();
        }

        /// <summary>
        /// Maps sensor property names to view refreshes. Each UI change is queued with
        /// BeginInvokeOnMainThread. EditedAt, which every edit path in this class assigns, reruns
        /// the full calculation, which does its own main-thread dispatch.
        /// </summary>
        private void SensorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Mix"))
            {
                BeginInvokeOnMainThread(() =>
                {
                    _sensorDetailViewModel.SelectedMix = _sensor.Mix;
                });
            }
            else if (e.PropertyName.Equals("PouringTimeAt"))
            {
                BeginInvokeOnMainThread(() =>
                {
                    _sensorDetailViewModel.SelectedDate = _sensor.LocalPouringTime;
                });
            }
            else if (e.PropertyName.Equals("Name"))
            {
                BeginInvokeOnMainThread(() =>
                {
                    HeaderText = _sensor.Name;
                });
            }
            else if (e.PropertyName.Equals("ImageLink")|| e.PropertyName.Equals("Image"))
            {
                BeginInvokeOnMainThread(() =>
                {
                    LoadImage();
                });
            }
            else if (e.PropertyName.Equals("EditedAt"))
            {
                ExecuteCalculationAndUpdateViews();
            }
        }

        /// <summary>
        /// Calculates from the sensor's stored readings by UUID. A null result leaves every view
        /// unchanged. Callers in this class do not await it, so the views refresh whenever the
        /// calculation completes.
        /// </summary>
        internal async Task ExecuteCalculationAndUpdateViews()
        {
            SensorCalculationTaskResult result = await ExecuteCalculation(_sensor.UUID);
            if (result == null)
            {
                return;
            }
            BeginInvokeOnMainThread(() =>
            {
                // detail data
                _sensorDetailViewModel.MinimumTemperature = result.MinimumTemperatureString;
                _sensorDetailViewModel.MaximumTemperature = result.MaximumTemperatureString;
                _sensorDetailViewModel.IsMinimumTemperatureLimitReached = result.IsMinimumTemperatureLimitReached;
                _sensorDetailViewModel.IsMaximumTemperatureLimitReached = result.IsMaximumTemperatureLimitReached;
                _sensorDetailViewModel.MinimumHumidity = result.MinimumHumidityString;
                _sensorDetailViewModel.MaximumHumidity = result.MaximumHumidityString;
                _sensorDetailViewModel.IsMinimumHumidityLimitReached = result.IsMinimumHumidityLimitReached;

                _sensorDetailViewModel.Maturity = result.MaturityString;
                _sensorDetailViewModel.Strength = result.StrengthString;
                _sensorDetailViewModel.IsStrengthLimitReached = result.IsStrengthLimitReached;

                // The temperature graph is refreshed through OnDataSet alone, while the maturity
                // and strength graphs below first receive their values and IndexPourtingAt from
                // the result.
                _sensorTemperatureGraphViewModel.OnDataSet();
                if (GlobleValues.App == EvraVel)
                {
                    _sensorHumidityGraphViewModel?.OnDataSet();
                    _sensorTemperatureHumidityGraphViewModel?.OnDataSet();
                }
                else
                {
                    if (_sensorMaturityGraphViewModel != null)
                    {
                        _sensorMaturityGraphViewModel.Maturity = result.Maturity;
                        _sensorMaturityGraphViewModel.YAxisTitleMain = _sensorMaturityGraphViewModel.YAxisTitleMaturity;
                        _sensorMaturityGraphViewModel.MainFloatPoints = result.DataMaturity;
                        _sensorMaturityGraphViewModel.IndexPourtingAt = result.IndexPourtingAt;
                        _sensorMaturityGraphViewModel.OnDataSet();
                    }

                    if (_sensorStrengthGraphViewModel != null)
                    {
                        _sensorStrengthGraphViewModel.Strength = result.Strength;
                        _sensorStrengthGraphViewModel.YAxisTitleMain = _sensorStrengthGraphViewModel.YAxisTitleStrength;
                        _sensorStrengthGraphViewModel.MainFloatPoints = result.DataStrength;
                        _sensorStrengthGraphViewModel.IndexPourtingAt = result.IndexPourtingAt;
                        _sensorStrengthGraphViewModel.OnDataSet();
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing while offline. The messaging subscriptions here are removed in
        /// OnPageDisAppearing: "application_sleep" cancels the connection and "BLEDisconnected"
        /// switches the page to offline styling.
        /// </summary>
        internal async Task DownloadDataAsync()
        {
            if (DataType == SensorDataType.OffLine)
            {
                return;
            }

            if (_device != null)
            {
                _device.PropertyChanged += device_PropertyChanged;
            }

            MessagingCenter.Subscribe<object, object>(this, "application_sleep", (senderp, args) =>
            {
                CancelConnectSensor();
            });
            MessagingCenter.Subscribe<object, object>(this, "BLEDisconnected", (senderp, args) =>
            {
                DataType = SensorDataType.OffLine;
            });

            // Counts the stored temperature readings, or gives 0 when the list is null. For
            // example, 120 stored readings give a dialog flag of true and a count of 120 passed to
            // the download.
            int sensorDataCount = _sensor.TemperaturesData?.Count ?? 0;

            gtBLEManagerInstance = GTBLEManager.Instance();
            bleDatadownloadingViewManager = new BLEDataDowloadingViewManager(ContextPage, _device, sensorDataCount > 0);

            bleDatadownloadingViewManager.ShowProgressDialog();
            // The dialog buttons work as follows. Cancel leaves the page. Offline shows stored
            // readings, just like the offline path in OnPageAppearing. Reconnect retries with the
            // count captured above, which is not recounted.
            bleDatadownloadingViewManager.OnCancellCommandExecuted += (sender, e) =>
            {
                BackButtonPressed(this);
            };
            bleDatadownloadingViewManager.OnOfflineCommandExecuted += (sender, e) =>
            {
                DataType = SensorDataType.OffLine;
                IsDownloadingFinished = true;
                ((Command)MoreOptionsTapCommand).ChangeCanExecute();
                ExecuteCalculationAndUpdateViews();
            };
            bleDatadownloadingViewManager.OnReconnectCommandExecuted += async (sender, e) =>
            {
                await DownloadDataAndSaveToBDAsync(sensorDataCount);
            };

            await DownloadDataAndSaveToBDAsync(sensorDataCount);
        }

        /// <summary>
        /// On success it hides the dialog and enables the three-dot menu. A failure leads back with
        /// a log-count alert only when neither the connection nor the read was cancelled, a current
        /// sensor exists and the device's DownloadCount is 0. Any other failure changes nothing
        /// here and leaves the dialog shown.
        /// </summary>
        private async Task DownloadDataAndSaveToBDAsync(int sensorDataCount = 0)
        {
            if(await BLEDataDowloadingTaskManager.DownloadDataAndSaveToBDAsync(_sensor.UUID, sensorDataCount, _device))
            {
                bleDatadownloadingViewManager.HideProgressDialog();
                IsDownloadingFinished = true;
                ((Command)MoreOptionsTapCommand).ChangeCanExecute();
            }
            else if(!gtBLEManagerInstance.IsCancelledConnectToDeviceAsync && gtBLEManagerInstance.CurrentSensor != null && !gtBLEManagerInstance.CurrentSensor.IsCancelledReadSensorDataAsync && _device.DownloadCount == 0)
            {
                BackButtonPressed(null);
                MessagingCenter.Send<object, Message>(this, "message", new Message
                {
                    Title = GetLocalizedString("sensor_data_warning_title_logcount_is0"),
                    Text = GetLocalizedString("sensor_data_warning_message_logcount_is0"),
                    Code = MessageCode.BLELogcountIs0,
                    Type = MessageType.DisplayAlert
                });
            }
        }

        /// <summary>
        /// Shows live readings from the current BLE sensor, formatted "0.0" with the invariant
        /// culture. For example, 21.47 °C becomes "21.5" with a dot as the separator in every
        /// locale. In Fahrenheit mode, a null conversion result leaves the status null.
        /// </summary>
        private void device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Temperature":
                    if (GetUnit() == Fahrenheit)
                    {
                        _sensorDetailViewModel.SensorStatus = ConvertCelsiusToFahrenheit(gtBLEManagerInstance.CurrentSensor.Temperature)?.ToString("0.0", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        _sensorDetailViewModel.SensorStatus = gtBLEManagerInstance.CurrentSensor.Temperature.ToString("0.0", CultureInfo.InvariantCulture);
                    }
                    break;
                case "RelativeHumidity":
                    // Only an EvraVelDevice carries relative humidity, so for any other sensor
                    // type this event changes nothing.
                    if (gtBLEManagerInstance.CurrentSensor is EvraVelDevice device)
                    {
                        _sensorDetailViewModel.RelativeHumidity = device.RelativeHumidity.ToString("0.0", CultureInfo.InvariantCulture);
                    }
                    break;
            }
        }

        /// <summary>
        /// Wires the carousel's view models to this page and collects the graphs in
        /// _graphViewModels for sensor-change subscription and later detachment. Outside EvraVel it
        /// also hands the pouring-time and mix commands, possibly null, to the detail and graph
        /// view models. The tab commands map 0 to data, 1 to temperature, 2 and 3 to the
        /// app-specific graphs and 4 to the image.
        /// </summary>
        public void SetCarouselViewModels(SensorDetailViewModel detailViewModel, SensorGraphViewModel temperatureGraphViewModel, SensorGraphViewModel graph1ViewModel, SensorGraphViewModel graph2ViewModel)
        {
            _sensorTemperatureGraphViewModel = temperatureGraphViewModel;
            _sensorDetailViewModel = detailViewModel;

            _graphViewModels = new List<SensorGraphViewModel>();
            _graphViewModels.Add(_sensorTemperatureGraphViewModel);

            if (GlobleValues.App == EvraVel)
            {
                _sensorHumidityGraphViewModel = graph1ViewModel;
                _sensorTemperatureHumidityGraphViewModel = graph2ViewModel;

                if (_sensorHumidityGraphViewModel != null) _graphViewModels.Add(_sensorHumidityGraphViewModel);
                if (_sensorTemperatureHumidityGraphViewModel != null) _graphViewModels.Add(_sensorTemperatureHumidityGraphViewModel);
            }
            else
            {
                _sensorDetailViewModel.PickPouringTime = PickPouringTime;
                _sensorDetailViewModel.PickMix = PickMix;

                _sensorMaturityGraphViewModel = graph1ViewModel;
                _sensorMaturityGraphViewModel.PickPouringTime = PickPouringTime;
                _sensorMaturityGraphViewModel.PickMix = PickMix;
                _sensorStrengthGraphViewModel = graph2ViewModel;
                _sensorStrengthGraphViewModel.PickPouringTime = PickPouringTime;
                _sensorStrengthGraphViewModel.PickMix = PickMix;

                if (_sensorMaturityGraphViewModel != null) _graphViewModels.Add(_sensorMaturityGraphViewModel);
                if (_sensorStrengthGraphViewModel != null) _graphViewModels.Add(_sensorStrengthGraphViewModel);
            }

            foreach (var graphViewModel in _graphViewModels)
            {
                _sensor.PropertyChanged += graphViewModel.SensorPropertyChanged;
            }

            // Runs after the graphs are assigned because the Position setter calls ResetZoom,
            // which dereferences them.
            ChangePosition(0);

            DataTabSelectedCommand = new Command(() =>
            {
                ChangePosition(0);
            });

            TemperatureTabSelectedCommand = new Command(() =>
            {
               ChangePosition(1);
            });

            Graph2TabSelectedCommand = new Command(() =>
            {
                ChangePosition(2);
            });

            Graph3TabSelectedCommand = new Command(() =>
            {
                ChangePosition(3);
            });

            ImageTabSelectedCommand = new Command(() =>
            {
                ChangePosition(4);
            });
        }

        private int _position;

        private List<SensorGraphViewModel> _graphViewModels;

        /// <summary>
        /// Every assignment, even of the same value, refreshes all five tab icons and resets the
        /// zoom on every graph.
        /// </summary>
        public int Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                UpdateTabImages();
                ResetZoom();
                OnPropertyChanged("Position");
            }
        }

        private void ChangePosition(int position)
        {
            Position = position;
        }

        /// <summary>
        /// The tab image getters are computed from Position, so raising their names is enough to
        /// make bindings fetch the selected or plain icon again.
        /// </summary>
        private void UpdateTabImages()
        {
            OnPropertyChanged("DataTabImage");
            OnPropertyChanged("TemperatureTabImage");
            OnPropertyChanged("Graph2TabImage");
            OnPropertyChanged("Graph3TabImage");
            OnPropertyChanged("ImageTabImage");
        }

        public void ResetZoom()
        {
            _sensorTemperatureGraphViewModel.ZoomPanGraphBehaviour?.Reset();
            if (GlobleValues.App == EvraVel)
            {
                _sensorHumidityGraphViewModel.ZoomPanGraphBehaviour?.Reset();
                _sensorTemperatureHumidityGraphViewModel.ZoomPanGraphBehaviour?.Reset();
            }
            else
            {
                _sensorMaturityGraphViewModel.ZoomPanGraphBehaviour?.Reset();
                _sensorStrengthGraphViewModel.ZoomPanGraphBehaviour?.Reset();
            }
        }

        private ICommand _dataTabSelectedCommand;
        public ICommand DataTabSelectedCommand
        {
            get
            {
                return _dataTabSelectedCommand;
            }
            set
            {
                _dataTabSelectedCommand = value;
                OnPropertyChanged("DataTabSelectedCommand");
            }
        }

        private ICommand _temperatureTabSelectedCommand;
        public ICommand TemperatureTabSelectedCommand
        {
            get
            {
                return _temperatureTabSelectedCommand;
            }
            set
            {
                _temperatureTabSelectedCommand = value;
                OnPropertyChanged("TemperatureTabSelectedCommand");
            }
        }

        private ICommand _graph2TabSelectedCommand;
        public ICommand Graph2TabSelectedCommand
        {
            get
            {
                return _graph2TabSelectedCommand;
            }
            set
            {
                _graph2TabSelectedCommand = value;
                OnPropertyChanged("Graph2TabSelectedCommand");
            }
        }

        private ICommand _graph3TabSelectedCommand;
        public ICommand Graph3TabSelectedCommand
        {
            get
            {
                return _graph3TabSelectedCommand;
            }
            set
            {
                _graph3TabSelectedCommand = value;
                OnPropertyChanged("Graph3TabSelectedCommand");
            }
        }

        private ICommand _imageTabSelectedCommand;
        public ICommand ImageTabSelectedCommand
        {
            get
            {
                return _imageTabSelectedCommand;
            }
            set
            {
                _imageTabSelectedCommand = value;
                OnPropertyChanged("ImageTabSelectedCommand");
            }
        }

        public ImageSource DataTabImage
        {
            get
            {
                return Position == 0 ? ImageSource.FromFile("sensordatapage_datatabicon_selected.png") : ImageSource.FromFile("sensordatapage_datatabicon.png");
            }
        }

        public ImageSource TemperatureTabImage
        {
            get
            {
                return Position == 1 ? ImageSource.FromFile("sensordatapage_temperaturetabicon_selected.png") : ImageSource.FromFile("sensordatapage_temperaturetabicon.png");
            }
        }

        /// <summary>
        /// The icon follows the graph assigned to slot 2: humidity for EvraVel, maturity for any
        /// other app. Graph3TabImage pairs in the same way with temperature-humidity and strength.
        /// </summary>
        public ImageSource Graph2TabImage
        {
            get
            {
                switch (GlobleValues.App)
                {
                    case EvraVel:
                        return Position == 2 ? ImageSource.FromFile("sensordatapage_humiditytabicon_selected.png") : ImageSource.FromFile("sensordatapage_humiditytabicon.png");
                    default:
                        return Position == 2 ? ImageSource.FromFile("sensordatapage_maturitytabicon_selected.png") : ImageSource.FromFile("sensordatapage_maturitytabicon.png");
                }
            }
        }

        public ImageSource Graph3TabImage
        {
            get
            {
                switch (GlobleValues.App)
                {
                    case EvraVel:
                        return Position == 3 ? ImageSource.FromFile("sensordatapage_temphumiditytabicon_selected.png") : ImageSource.FromFile("sensordatapage_temphumiditytabicon.png");
                    default:
                        return Position == 3 ? ImageSource.FromFile("sensordatapage_strengthtabicon_selected.png") : ImageSource.FromFile("sensordatapage_strengthtabicon.png");
                }
            }
        }

        public ImageSource ImageTabImage
        {
            get
            {
                return Position == 4 ? ImageSource.FromFile("sensordatapage_imagetabicon_selected.png") : ImageSource.FromFile("sensordatapage_imagetabicon.png");
            }
        }

        /// <summary>
        /// Its CanExecute reads IsDownloadingFinished. Code that sets that flag must therefore call
        /// ChangeCanExecute on this command, cast to Command, or the menu stays disabled.
        /// </summary>
        private ICommand _moreOptionsTapCommand;
        public ICommand MoreOptionsTapCommand
        {
            get
            {
                return _moreOptionsTapCommand;
            }
            set
            {
                _moreOptionsTapCommand = value;
                OnPropertyChanged("MoreOptionsTapCommand");
            }
        }

        /// <summary>
        /// Set to true after a successful download or when stored readings are shown. Nothing in
        /// this class sets it back to false.
        /// </summary>
        private bool _isDownloadingFinished;
        public bool IsDownloadingFinished
        {
            get
            {
                return _isDownloadingFinished;
            }
            set
            {
                _isDownloadingFinished = value;
                OnPropertyChanged("IsDownloadingFinished");
            }
        }

        /// <summary>
        /// Creates the menu command that is gated on the download finishing, and adds the report
        /// item with Code 0 and the edit item with Code 1. The share item with Code 2 is added
        /// later by UpdateShareMenuItem.
        /// </summary>
        private void SetThreeDotOptionMenu()
        {
            MoreOptionsTapCommand = new Command(obj =>
            {
                DisplayMoreOptionsMenu();
            }, sender =>
            {
                return IsDownloadingFinished;
            });

            MenuItems.Add(new ImageMenuItem
            {
                Image = "menu_generatereport.png",
                Title = GetLocalizedString("sensor_data_send_report"),
                Command = new Command(() => { SendReport(); }),
                Code = 0
            });

            MenuItems.Add(new ImageMenuItem
            {
                Image = "all_editicon.png",
                Title = GetLocalizedString("all_edit"),
                Command = new Command(async () => { await Edit(); }),
                Code = 1
            });
        }

        /// <summary>
        /// The share entry is re-evaluated every time, just before the action sheet is sent through
        /// MessagingCenter with the current MenuItems.
        /// </summary>
        private void DisplayMoreOptionsMenu()
        {
            if (_sensor == null)
                return;

            UpdateShareMenuItem();

            MessagingCenter.Send<object, Message>(this, "message", new Message
            {
                Type = MessageType.DisplayActionSheet,
                Title = _sensor.Name,
                MenuItems = MenuItems,
            });
        }

        /// <summary>
        /// Adds the share item when it is missing, CanShare is true and the project is not demo,
        /// read-only or archived. An existing item is removed only when CanShare is false and the
        /// project is demo or read-only. Any other combination leaves the list unchanged.
        /// </summary>
        private void UpdateShareMenuItem()
        {
            var existedMenuItem = MenuItems.FirstOrDefault(item => item.Code == 2);
            if(_project!=null)
            {
                if (existedMenuItem == null && CanShare() && !_project.IsDemo && !_project.IsReadOnly && !_project.IsArchived )
                {
                    InsertShareItem();
                }
                else if (existedMenuItem != null && !CanShare())
                {
                    if (_project.IsDemo || _project.IsReadOnly)
                    {
                        MenuItems.Remove(existedMenuItem);
                    }
                }
            }
           
        }

        /// <summary>
        /// Requires the logged-in account's ShareGranted and a non-empty menu. Inserting at index 1
        /// places share between the existing items, for example turning [report, edit] into
        /// [report, share, edit].
        /// </summary>
        private void InsertShareItem()
        {
            if (!LoggedInAccount.ShareGranted)
            {
                return;
            }

            if (MenuItems != null && MenuItems.Count > 0)
            {
                MenuItems.Insert(1, new ImageMenuItem
                {
                    Image = "all_shareicon.png",
                    Title = GetLocalizedString("all_share_project"),
                    Command = new Command(async () => { await ShareProject(); }),
                    Code = 2
                });
            }
        }

        /// <summary>
        /// On Android, a denied storage permission ends here without sending. SendSensorReportAsync
        /// is started without being awaited.
        /// </summary>
        private async void SendReport()
        {
             switch (RuntimePlatform)
             {
                 case Android:
                     if (!await CheckStoragePermissions())
                     {
                         return;
                     }
                     break;
             }
     
             if (_sensor != null)
             {
                SendSensorReportAsync(_sensor);
             }
                                    
        }

        private async Task ShareProject()
        {
            if (_sensor == null)
            {
                return;
            }

            TraceEvent($"SensorData -> Share Project", _sensor);

            if (_project == null)
            {
                return;
            }
            await Export(_project);
        }

        /// <summary>
        /// Opens the "NewSensor" page modally, with the sensor as its only navigation parameter.
        /// </summary>
        private async Task Edit()
        {
            if (_sensor == null)
            {
                return;
            }
            await ServiceLocator.GetService<Core.Utility.Services.INavigationService>().NavigateModalAsync("NewSensor", new object[] { _sensor });
        }

        /// <summary>
        /// Opens the date picker only when the sensor's pouring time is invalid.
        /// </summary>
        private void SetDetailView()
        {
            if (_sensor.HasInValidPouringTime)
            {
                SetPouringTime();
            }
        }

        public ICommand AddImageCommand { private set; get; }

        /// <summary>
        /// Only opens the picker dialog and returns. The picked image arrives later through
        /// ImagePicked, which is handled in OnImagePicked.
        /// </summary>
        private void AddImageAsync()
        {
            _imagePickerInstance.showImagePickerDialogAsync((ContentPage)ContextPage, false);
        }

        /// <summary>
        /// A null byte array is ignored. The bytes are kept before saving, so they are already
        /// available to PickedImage even if the commit fails. The link joins the UUID, a seconds
        /// timestamp and ".jpg", so UUID "abc" with timestamp 1000 gives "abc1000.jpg". Either an
        /// Update failure or a commit failure falls through to the toast.
        /// </summary>
        private void OnImagePicked(object imagePicker, ImagePickedEventArgs pickerArgs)
        {
            if (pickerArgs.ImageBytes != null)
            {
                PickedImageBytes = pickerArgs.ImageBytes;

                BeginInvokeOnMainThread(() =>
                {
                    lock (ThreadResourceManager.DBLocker)
                    {
                        if (UISingleton().Update(_sensor, false))
                        {
                            _sensor.ImageLink = _sensor.UUID + GetUTCDateTimeStampInSecond() + ".jpg";
                            _sensor.Image = new LocalImage
                            {
                                ImageBytes = PickedImageBytes
                            };
                            _sensor.EditedAt = GetUTCDateTimeStampInSecond();
                            if (UISingleton().CommitTransaction())
                            {
                                Send<object, object>(this, "i_update_data", null);
                                OnPropertyChanged("IsVisibleImage");
                                OnPropertyChanged("IsVisibleSetImage");
                                return;
                            }
                        }

                        Send<object, Message>(this, "message", new Message
                        {
                            Type = MessageType.DisplayToast,
                            Text = GetLocalizedString("all_save_fail"),
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Uses local bytes only when the sensor has a non-empty link and a stored Image. Otherwise
        /// the bytes are cleared, so PickedImage falls back to the link's remote URI, or to null
        /// when the link is empty.
        /// </summary>
        private void LoadImage()
        {
            if (_sensor.ImageLink != null && _sensor.ImageLink != Empty)
            {
                if (_sensor.Image != null)
                {
                    PickedImageBytes = _sensor.Image.ImageBytes;
                }
                else
                {
                    PickedImageBytes = null;
                }
            }
            else
            {
                PickedImageBytes = null;
            }
            OnPropertyChanged("PickedImage");
            OnPropertyChanged("IsVisibleSetImage");
            OnPropertyChanged("IsVisibleImage");
        }

        private byte[] _pickedImageBytes;
        public virtual byte[] PickedImageBytes
        {
            get
            {
                return _pickedImageBytes;
            }
            set
            {
                _pickedImageBytes = value;
                OnPropertyChanged("PickedImageBytes");
            }
        }

        /// <summary>
        /// The getter uses the first available source, in this order: an explicitly assigned
        /// source, then the in-memory bytes, then a cached UriImageSource built by
        /// PropertyGenerator from ImageLink, and finally null. The stream factory creates a new
        /// MemoryStream each time it is invoked.
        /// </summary>
        private ImageSource _pickedImage;
        public ImageSource PickedImage
        {
            get
            {
                if (_pickedImage != null) return _pickedImage;

                if (PickedImageBytes != null) return ImageSource.FromStream(() => new MemoryStream(PickedImageBytes));

                if (_sensor.ImageLink != null && _sensor.ImageLink != Empty)
                {
                    return new UriImageSource
                    {
                        CachingEnabled = true,
                        Uri = new Uri(PropertyGenerator.GetAzureImageURI(_sensor.ImageLink))
                    };
                }
              
                return null;
            }
            set
            {
                _pickedImage = value;
                OnPropertyChanged("PickedImage");
            }
        }

        /// <summary>
        /// True for a non-null, non-empty ImageLink. IsVisibleSetImage is its inverse, so exactly
        /// one of the image view and the add-image prompt is visible.
        /// </summary>
        public bool IsVisibleImage
        {
            get
            {
                if (_sensor.ImageLink != null && _sensor.ImageLink != Empty)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsVisibleSetImage
        {
            get
            {
                return !IsVisibleImage;
            }
        }

        /// <summary>
        /// Navigates back first, then detaches the sensor handlers that were added in the
        /// constructor and in SetCarouselViewModels.
        /// </summary>
        public async override void BackButtonPressed(object obj)
        {
            await ServiceLocator.GetService<Core.Utility.Services.INavigationService>().GoBack();
            _sensor.PropertyChanged -= SensorPropertyChanged;
            foreach (var graphViewMoel in _graphViewModels)
            {
                _sensor.PropertyChanged -= graphViewMoel.SensorPropertyChanged;
            }
        }

      

        /// <summary>
        /// Editing needs CanEdit and a project that is present and not demo, archived or read-only.
        /// For example, a demo project returns false even when CanEdit is true.
        /// </summary>
        public bool CanUpdate()
        {
            return CanEdit() && _project != null && !_project.IsDemo && !_project.IsArchived && !_project.IsReadOnly;
        }

        private ICommand _pickPouringTime;
        public ICommand PickPouringTime
        {
            get
            {
                return _pickPouringTime;
            }
            set
            {
                _pickPouringTime = value;
                OnPropertyChanged("PickPouringTime");
            }
        }

        /// <summary>
        /// Opens a date picker that starts at the current pouring time, or at now when none is set.
        /// The lower bound is the sensor's start time whenever StartTimeAt is nonzero. A chosen
        /// time below the bound reopens the picker and alerts, so with a start of 10:00, choosing
        /// 9:30 asks again. A valid time is saved under the database lock.
        /// </summary>
        private void SetPouringTime()
        {
            var selectedDateTime = _sensor.LocalPouringTime;
            if (_sensor.LocalPouringTime.Equals(default(DateTime)))
            {
                selectedDateTime = DateTime.Now;
            }

            // No start time: no lower bound (the date prompt takes a day off this minimum).
            DateTime minimumDateTime = DateTime.MinValue.AddDays(1);
            if(_sensor.StartTimeAt != 0)
            {
                minimumDateTime = (_sensor.LocalStartTime);
            }

            MessagingCenter.Send<object, Message>(this, "message", new Message
            {
                Type = MessageType.DisplayDatePicker,
                SelectedDateTime = selectedDateTime,
                MinimumDateTime = minimumDateTime,
                ActionWithResultDateTime = (obj) =>
                {
                    // The picker is reopened before the alert is sent. The return then skips the
                    // save, so the invalid time is never written.
                    if (obj < minimumDateTime)
                    {
                        SetPouringTime();
                        MessagingCenter.Send<object, Message>(this, "message", new Message
                        {
                            Text = string.Format(GetLocalizedString("all_template_warning_invalid_pouring_time"), _sensor.LocalStartTimeString),
                            Code = MessageCode.TempletePouringtimeInvalid,
                            Type = MessageType.DisplayAlert
                        });
          
                        return;
                    }

                    selectedDateTime = obj;
                    lock (ThreadResourceManager.DBLocker)
                    {
                        if (UISingleton().Update(_sensor, false))
                        {
                            _sensor.LocalPouringTime = selectedDateTime;
                            _sensor.EditedAt = GetUTCDateTimeStampInSecond();
                            if (UISingleton().CommitTransaction())
                            {
                                Send<object, object>(this, "i_update_data", null);
                                return;
                            }
                        }
                        Send<object, Message>(this, "message", new Message
                        {
                            Type = MessageType.DisplayToast,
                            Text =  GetLocalizedString("all_save_fail"),
                        });
                    }
                }
            });
        }

        public SCMixesPage mixPage;
        private ICommand _pickMix;
        /// <summary>
        /// Navigates to "SCMixes", passing this view model and SCMixesPageOpenType.Selection as
        /// navigation parameters.
        /// </summary>
        private async void SetMix()
        {
            await ServiceLocator.GetService<Core.Utility.Services.INavigationService>().NavigateAsync("SCMixes",new object[] {this, SCMixesPageOpenType.Selection} );
        }

        /// <summary>
        /// A null mix is ignored. Both graphs receive the mix before the save runs, so they show it
        /// even if the commit fails. It dereferences the maturity and strength graphs, which are
        /// assigned only outside EvraVel.
        /// </summary>
        public void ApplyMix(ConcreteMix mix)
        {
            if (mix != null)
            {
                _sensorMaturityGraphViewModel.SelectedMix = mix;
                _sensorStrengthGraphViewModel.SelectedMix = mix;
                lock (ThreadResourceManager.DBLocker)
                {
                    if (UISingleton().Update(_sensor, false))
                    {
                        _sensor.Mix = mix;
                        _sensor.EditedAt = GetUTCDateTimeStampInSecond();
                        if (UISingleton().CommitTransaction())
                        {
                            Send<object, object>(this, "i_update_data", null);
                            return;
                        }
                    }

                    Send<object, Message>(this, "message", new Message
                    {
                        Type = MessageType.DisplayToast,
                        Text = GetLocalizedString("all_save_fail"),
                    });
                }
            }      
        }

        /// <summary>
        /// Null unless InitializeCommonValues found an editable project and a device type other
        /// than ConcreteMix. SetCarouselViewModels passes it on to the detail and graph view
        /// models.
        /// </summary>
        public ICommand PickMix
        {
            get { return this._pickMix; }
            set
            {
                _pickMix = value;
                OnPropertyChanged("PickMix");
            }
        }
    }
}
