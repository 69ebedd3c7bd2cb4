/*
 * A view model for the Bluetooth scan page, with two modes. Given a section, it lists nearby
 * sensors that can be added to that section's project. Without one, it lists known sensors and
 * opens their data. The constructor clears session flags, loads active sensors and tells the
 * shared GTBLEManager which MAC addresses to exclude or which devices to include. Appearing
 * subscribes to database changes and BLE events and starts a scan; disappearing removes them and
 * stops the scan. Discovered devices are merged into AllItems by MAC address. Setting SelectedItem
 * leads to either Add or a sensor-data navigation, and AboutToLeave blocks repeated navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Core.BLE;
using Core.BLE.EventArgs;
using Core.BLE.Models;
using Core.DAL.DBModel;
using Core.UI.Models;
using Core.UI.SyncTasks;
using Core.Utility;
using Core.Utility.Extentions;
using Core.Utility.Messages;
using Core.Utility.Services;
using Realms;
using Xamarin.Forms;
using System.Threading.Tasks;
using Core.DAL.DBServices;
using Acr.UserDialogs;
using Core.UI.Utility;
using Core.UI.Views;
using System.Diagnostics;
using Core.BLE.Services;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using CarouselView.FormsPlugin.Abstractions;


namespace Core.UI.ViewModels
{
    public class SensorsScanningViewModel : ProgressBarViewModel
    {
        #region Private Field

        /// <summary>
        /// Null when no section is given. That null switches ReloadViewData and
        /// OnSelectedItemChanged into the app-wide mode.
        /// </summary>
        Project _project;
        /// <summary>
        /// Loaded in the constructor with _project as the argument. ReloadViewData and the
        /// selection handler both read it.
        /// </summary>
        IEnumerable<Sensor> _dataList;
        IDisposable _subscriptionOnListUpdateInDB;

        /// <summary>
        /// Realm delivers one notification right after subscribing. The first call only sets this
        /// flag, and later calls reload the view.
        /// </summary>
        bool Subscribed;
        #endregion

        #region Public Properties
        public Section Section { get; private set; }

        public NewSensorTestingPage sensorPage;
        #endregion

        #region Constructor

        DALServiceManager _dalServiceManager = DALServiceManager.UISingleton();
        GTBLEManager gtBLEManagerInstance = GTBLEManager.Instance();

        public SensorsScanningViewModel(ContentPage page, Section section = null, ProgressBar scanningBar = null ) : base(page, scanningBar)
        {
            // Each new scan page clears the session's BLE and location disabled or forbidden
            // flags.
            GlobleValues.BLEDisableInThisSession = false;
            GlobleValues.LocationDisableInThisSession = false;
            GlobleValues.LocationForbiddenInThisSession = false;
            Section = section;
            if (Section != null)
            {
                _project = Section.Project;
                // A section means adding sensors, so it gets the "add" title. Without one, the
                // "near sensor" title is used.
                InitializeToolBar(StringService.GetLocalizedString("scan_sensor_title_add"), false, false, null, true, LineBreakMode.TailTruncation, true);
            }
            else
            {
                InitializeToolBar(StringService.GetLocalizedString("scan_sensor_title_near_sensor"), false, false, null, true, LineBreakMode.TailTruncation, true);
            }
            gtBLEManagerInstance = GTBLEManager.Instance();
            _dataList = _dalServiceManager.GetAllActiveSensors(_project);
            ReloadViewData();
        }

        #endregion


        #region Super

        public override void OnPageAppearing()
        {
            base.OnPageAppearing();
            // The database subscription and the BLE handlers are attached before the scan starts,
            // so no early event or state change is lost.
            LoadListAndSubscribeListUpdate();
            if (gtBLEManagerInstance != null)
            {
                // Handlers are added on each appearance and removed in OnPageDisAppearing. The two
                // must stay paired, or each event would reach this object more than once.
                gtBLEManagerInstance.BLEService.BLEServiceStateChanged += OnBLEServiceStateChanged;
                gtBLEManagerInstance.DeviceDiscovered += OnBLEDeviceDiscovered;
            }

            StartScanning();
        }

        public override void OnPageDisAppearing()
        {
            base.OnPageDisAppearing();
            _subscriptionOnListUpdateInDB?.Dispose();
            gtBLEManagerInstance.BLEService.BLEServiceStateChanged -= OnBLEServiceStateChanged;
            gtBLEManagerInstance.DeviceDiscovered -= OnBLEDeviceDiscovered;
            // The scan and the progress bar both stop when the page leaves.
            gtBLEManagerInstance.StopScanning();
            
            StopScanningBar();
        }

        public override void SortList(object obj)
        {
            base.SortList(obj);
            if (gtBLEManagerInstance != null)
            {
                // The scan is stopped and not restarted here, and AllItems is then reordered by
                // signal strength.
                gtBLEManagerInstance.StopScanning();
                SortItems();
            }

        }
        #endregion

        #region Private methods

        //Mac addresses of the sensors already in the project.(these should not be displayed on the scanning page
        private void ReloadViewData()
        {
            // With a project, the sensors' MAC addresses become an exclusion list. Without one,
            // each known sensor is converted with ToSmartSensor and passed as an inclusion list.
            // Null sensors are skipped in both cases.
            if (_project != null)
            {
                IList<string> macInProject = new List<string>();
                if (_dataList != null && _dataList.Count() > 0)
                {
                    _dataList?.ForEach((sensor) => {
                        if (sensor == null){
                            return;
                        }
                        macInProject.Add(sensor.MacAddress);
                    });
                }

                gtBLEManagerInstance?.SetDevicesExcludedByProject(macInProject);
            }
            else
            {
                List<LannelorDevice> deviceInApp = new List<LannelorDevice>();
                if (_dataList != null && _dataList.Count() > 0)
                {
                    _dataList?.ForEach((sensor) => {
                        if (sensor == null)
                        {
                            return;
                        }
                        deviceInApp.Add(sensor.ToSmartSensor());
                    });
                }
                gtBLEManagerInstance?.SetDevicesIncludedByApp(deviceInApp);
            }
        }
       

        private void LoadListAndSubscribeListUpdate()
        {
            ReloadViewData();
            // This subscribes to the result of all active sensors, not to the project's own list,
            // so any sensor change triggers a reload on the main thread.
            _subscriptionOnListUpdateInDB = _dalServiceManager.GetAllActiveSensorsResult().SubscribeForNotifications((dbsender, changes, error) =>
            {
                if (!Subscribed)
                {
                    Subscribed = true;
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    ReloadViewData();
                });
            });
        }

        #endregion


        #region Scanned Items
        private ObservableCollection<BLEDeviceCell> _allItems = new ObservableCollection<BLEDeviceCell>();
        public ObservableCollection<BLEDeviceCell> AllItems
        {
            get { return _allItems; }
            set
            {
                _allItems = value;
                OnPropertyChanged();
            }
        }

        #region List Select
        /// <summary>
        /// After SelectedItem becomes a non-null cell, the selection is handled and then reset to
        /// null. That reset raises this method again, which ends at the null check, so the same row
        /// can be tapped again.
        /// </summary>
        protected async override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(SelectedItem))
            {
                if (SelectedItem != null)
                {
                    await OnSelectedItemChanged();
                    SelectedItem = null;
                }
            }
        }

        private async Task OnSelectedItemChanged()
        {
            // With a project, selecting a row means adding that sensor. Without one, the device is
            // matched to a known sensor by MAC address, ignoring case.
            if (_project != null)
            {
                Add();
            }
            else
            {
                #region for setting
                try
                {
                    if (!AboutToLeave)
                    {
                        AboutToLeave = true;
                        var device = _selectedItem.Device as SmartSensorDevice;

                        if (device == null)
                        {
                            Logger.Message("Device in selected cell is not a SmartSensor");
                            return;
                        }
                        {
                            Sensor sensor = _dataList?.Where(s => s.MacAddress.Equals(device.MacAddress, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                            // This local hides the field. It holds the project of the matched
                            // sensor's section, not the page's project.
                            Project _project = sensor?.Section?.Project;

                            // A matched sensor with signal and a writable project opens SensorData
                            // with the live device. A read-only or missing project opens stored
                            // data only, and only if the sensor has data. An unmatched sensor, or
                            // one without signal, gets the "not tag" warning.
                            if (sensor != null && device.HasSignal)
                            {
                                if ( _project != null && !_project.IsReadOnly)
                                {
                                    ServiceLocator.GetService<INavigationService>().NavigateAsync("SensorData",
                                    sensor, device);
                                }
                                else
                                {
                                    if (sensor.HasData)
                                    {
                                        ServiceLocator.GetService<INavigationService>().NavigateAsync("SensorData",
                                        sensor, null);
                                    }
                                    else
                                    {
                                        MessagingCenter.Send<object, Message>(this, "message", new Message
                                        {
                                            Title = StringService.GetLocalizedString("sensor_nodata_title"),
                                            Text = StringService.GetLocalizedString("sensor_nodata_message"),
                                            Code = MessageCode.SensorNoData,
                                            Type = MessageType.ConfirmMessage
                                        });
                                    }
                                }

                            }
                            else
                            {
                                MessagingCenter.Send<object, Message>(this, "message", new Message
                                {
                                    Title = StringService.GetLocalizedString("scan_warning_title_sensor_not_tag"),
                                    Text = StringService.GetLocalizedString("scan_warning_message_sensor_not_tag"),
                                    Code = MessageCode.SensorNoTag,
                                    Type = MessageType.ConfirmMessage
                                });
                            }                                                        
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Debug(e);
                }
                // Reached after the try finishes or an exception is logged. The early return for a
                // non-SmartSensor device leaves the method before this line.
                AboutToLeave = false;
                
                #endregion
            }
            
        }

        #endregion

        #region Set UI Data 
        /// <summary>
        /// Merges one discovery batch into AllItems by MAC address, ignoring case. For a known MAC,
        /// only that cell's RSSI notification fires. A new SmartSensorDevice gets a new cell, and
        /// other device types or entries without a MAC are skipped. Example: AllItems holds AA:01
        /// and the batch has aa:01 and BB:02, so AA:01 is notified and a cell is added for BB:02. A
        /// null or empty batch clears the list, but devices missing from a non-empty batch are
        /// kept.
        /// </summary>
        public void SetItems(IList<LannelorDevice> items)
        {
            if (AllItems == null)
            {
                return;
            }

            if (items != null && items.Any())
            {
                foreach (var item in items)
                {
                    if (item == null || item.MacAddress == null)
                    {
                        continue;
                    }
                    BLEDeviceCell cell = null;
                    if (AllItems.Count() > 0)
                    {
                        cell = AllItems.Where(it => item.MacAddress.Equals(it?.Device?.MacAddress, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    }
                    if (cell != null)
                    {
                        cell.NotifyRSSIUpdated();
                    }
                    else
                    {
                        if (item is SmartSensorDevice)
                        {
                            var nCell = new BLEDeviceCell { Device = (SmartSensorDevice)item };
                            AllItems.Add(nCell);
                        }  
                    }
                }
            }
            else
            {
                AllItems.Clear();
            }
            OnPropertyChanged(nameof(AllItems));
        }

        public void SortItems()
        {
            if (AllItems != null && AllItems.Count() > 0)
            {
                // A new collection replaces the old one, so the setter raises the change. For
                // example, RSSI values -40, -70 and -55 become -40, -55, -70.
                AllItems = new ObservableCollection<BLEDeviceCell>(AllItems.OrderByDescending(x => x.Rssi));
            }
        }
        #endregion

        public BLEDeviceCell _selectedItem;

        public BLEDeviceCell SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Setting the same cell twice raises nothing, so the selection handling does not
                // run again.
                if (value == _selectedItem)
                {
                    return;
                }
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
        #endregion

        #region Actions
        private void StartScanning()
        {
            // The list is emptied and the change raised before the new scan begins.
            AllItems.Clear();
            OnPropertyChanged(nameof(AllItems));
            BLEScanningTaskManager.StartScanningAsync(40);
        }
        public void HandleAlertCallBack()
        {
            // Flips the flag rather than setting it, so each alert callback reverses the current
            // state.
            AboutToLeave = !AboutToLeave;
        }

        /// <summary>
        /// Firmware support is checked before the NewSensor modal opens. The two app branches
        /// differ only in the text keys of their messages. In the IoT apps AboutToLeave is cleared
        /// before the check. In the other apps it stays set when a firmware message is sent and the
        /// method returns.
        /// </summary>
        public async void Add()
        {
            try
            {
                if (!AboutToLeave)
                {
                    AboutToLeave = true;
                    var device = _selectedItem.Device as SmartSensorDevice;
                    if (device == null)
                    {
                        Logger.Debug("Invalid device type");
                    }
                    if (GlobleValues.App == AppType.LannelorIoT || GlobleValues.App == AppType.LannelorIoTInt)
                    {
                        AboutToLeave = false;
                        switch (device.GetFirmwareSupportStatus())
                        {
                            case FirmwareSupportStatus.FirmwareTooOld:
                                MessagingCenter.Send<object, Message>(this, "message", new Message
                                {
                                    Text = StringService.GetLocalizedString("scan_sensor_firmware_too_old"),
                                    Code = MessageCode.SensorScanningFirewareTooOld,
                                    Type = MessageType.ConfirmMessage
                                });
                                return;
                            case FirmwareSupportStatus.FirmwareTooNew:
                                MessagingCenter.Send<object, Message>(this, "message", new Message
                                {
                                    Text = StringService.GetLocalizedString("scan_sensor_firmware_too_new"),
                                    Code = MessageCode.SensorScanningFirewareTooNew,
                                    Type = MessageType.ConfirmMessage
                                });
                                return;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        switch (device.GetFirmwareSupportStatus())
                        {
                            case FirmwareSupportStatus.FirmwareTooOld:
                                MessagingCenter.Send<object, Message>(this, "message", new Message
                                {
                                    Text = StringService.GetLocalizedString("scan_sensor_firmware_too_old_pro_app"),
                                    Code = MessageCode.SensorScanningFirewareTooOld,
                                    Type = MessageType.ConfirmMessage
                                });
                                return;
                            case FirmwareSupportStatus.FirmwareTooNew:
                                MessagingCenter.Send<object, Message>(this, "message", new Message
                                {
                                    Text = StringService.GetLocalizedString("scan_sensor_firmware_too_new_pro_app"),
                                    Code = MessageCode.SensorScanningFirewareTooNew,
                                    Type = MessageType.ConfirmMessage
                                });
                                return;
                            default:
                                break;
                        }
                    }
                // Both the device and the page's Section go to the new-sensor page, which may be
                // null in app-wide mode.
                ServiceLocator.GetService<INavigationService>().NavigateModalAsync("NewSensor", device, Section);
                
                }
            }
            catch (Exception e)
            {
                // On an exception the flag is cleared, so the user can try again.
                AboutToLeave = false;
                Logger.Debug(e);
            }
        }
        #endregion

        #region Refresh
        private bool _isRefreshing = false;

        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // A new Command is built on every read of the property. The scan is restarted and
                // then the manager's list is cleared. IsRefreshing drops back to false at once
                // because nothing here is awaited.
                return new Command(() => {
                    IsRefreshing = true;
                    if (gtBLEManagerInstance == null)
                    {
                        IsRefreshing = false;
                        return;
                    }
                    StartScanning();
                    gtBLEManagerInstance.ClearList();
                    IsRefreshing = false;
                });
            }
        }
        #endregion


        #region Bluetooth Handler

        private void OnBLEServiceStateChanged(object sender, BLEServiceStateChangedEventArgs e)
        {
            // Only the start and stop states drive the progress bar. Any other state is ignored.
            switch (e.BLEServiceState)
            {
                case BLEServiceState.StartScanning:
                    StartScanningBar();
                    break;
                case BLEServiceState.StopScanning:
                    StopScanningBar();
                    break;
            }
        }

        private void OnBLEDeviceDiscovered(object sender, DevicesDiscoveredEventArgs e)
        {
            var items = e.DiscoveredDevices;
            // Only non-empty batches reach SetItems. An empty discovery event therefore never
            // clears AllItems; only the refresh and a new scan do.
            if (items != null && items.Count > 0)
            {
                SetItems(items.Values?.ToList());
            }
        }
        #endregion

    }
}
