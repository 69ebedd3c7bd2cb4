/*
 * Presents the sensors of one section as a list of SensorCell rows and ties that list to Bluetooth
 * scanning. The constructor binds the section's Sensors collection as the data source. Unless the
 * project is demo, archived or read-only, it also takes the GTBLEManager singleton; when that
 * manager is absent, the BLE event hookups and the device list handed over in ReloadViewData are
 * skipped. OnPageAppearing subscribes to scan-state and discovery events and starts scanning, and
 * OnPageDisAppearing stops scanning and unsubscribes under the same condition. Row taps open the
 * sensor data page. The right-image action sheet rebuilds a shared menu per cell with edit, delete
 * and share, plus activate and reset commands over a BLE connection for EvraVel devices outside
 * production. Navigation methods share the AboutToLeave flag so a page is pushed only once per tap
 * burst.
 */
using Acr.UserDialogs;
using Core.BLE;
using Core.BLE.EventArgs;
using Core.BLE.Models;
using Core.DAL.DBModel;
using Core.UI.Models;
using Core.UI.SyncTasks;
using Core.UI.Utility;
using Core.UI.Views;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.DialogUtil;
using Core.Utility.Extentions;
using Core.Utility.Messages;
using Core.Utility.Popup;
using Core.Utility.Properties;
using Core.Utility.Services;
using Plugin.Share;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
    /// <summary>
    /// Each SensorCell wraps a DAL Sensor (DBEntity) and its BLE Device, which the methods below
    /// read for navigation, menus and BLE commands.
    /// </summary>
    public sealed class SensorsViewModel : ListViewModelBase<Core.DAL.DBModel.Sensor, SensorCell>
        , IGridCellWithLeftRightImagesAndTwoTitlesItemHost
    {
        /// <summary>
        /// Returns the project captured from the section at construction, so it does not follow
        /// later changes to section.Project.
        /// </summary>
        protected override Project Project { get { return _project; } }
        Section _section;
        Project _project;
        /// <summary>
        /// Stays null for demo, archived or read-only projects, and every BLE step below checks it
        /// before use.
        /// </summary>
        GTBLEManager gtBLEManagerInstance;
        NewSensorTestingPage sensorPage;

        public SensorsViewModel(Section section, ContentPage page, ProgressBar scanningbar = null) : base(page, scanningbar)
        {
            // On iOS the location permission check runs before any other setup.
            if (Device.RuntimePlatform == Device.iOS)
            {
                DevicePermissionManager.CheckLocationPermissions();
            }

            _section = section;
            _project = section.Project;
            // Hides the popup by casting PopupMenu to PopupDialog, so PopupMenu must hold that
            // type when this runs.
            DismissMenu = new Command(() =>
            {
                ((PopupDialog)PopupMenu).Show = false;
            });
            InitializeToolBar(section.Name);
            LoadMenuItems();
            // Set data Source
            DataList = _section.Sensors;
            ReloadViewData();

            // Returning here leaves the manager null, which switches off all BLE wiring for this
            // view model.
            if (_project.IsDemo || _project.IsArchived || _project.IsReadOnly) return;
            gtBLEManagerInstance = GTBLEManager.Instance();
        }

        /// <summary>
        /// Maps scan state to the progress bar. Any other BLEServiceState value is ignored.
        /// </summary>
        private void OnBLEServiceStateChanged(object sender, BLEServiceStateChangedEventArgs e)
        {
            switch (e.BLEServiceState)
            {
                case BLE.Services.BLEServiceState.Scanning:
                    StartScanningBar();
                    break;
                case BLE.Services.BLEServiceState.NotScanning:
                    StopScanningBar();
                    break;
            }
        }

        /// <summary>
        /// Any non-empty discovery batch makes every cell refresh its RSSI, without matching
        /// discovered devices to cells. A null or empty batch does nothing.
        /// </summary>
        private void OnBLEDeviceDiscovered(object sender, DevicesDiscoveredEventArgs e)
        {
            var discoveredDevices = e.DiscoveredDevices;
            if (discoveredDevices != null && discoveredDevices.Count > 0)
            {
                foreach (var cell in AllItems)
                {
                    cell.NotifyRSSIUpdated();
                }
            }
        }

        public override void OnPageAppearing()
        {
            base.OnPageAppearing();

            // This condition mirrors the one in OnPageDisAppearing. Keeping both the same ensures
            // each subscription made here is removed there and not added twice on the next
            // appearance.
            if (gtBLEManagerInstance != null && LoggedInAccount.AppConnectGranted)
            {
                gtBLEManagerInstance.BLEService.BLEServiceStateChanged += OnBLEServiceStateChanged;
                gtBLEManagerInstance.DeviceDiscovered += OnBLEDeviceDiscovered;
            }

            // Scanning starts only when the list has rows and the account has AppConnectGranted.
            // It goes through BLEScanningTaskManager rather than the manager field.
            if (IsListVisible && LoggedInAccount.AppConnectGranted)
            {
                StartScanning();
            }
            try
            {
                // On returning to this page, the sensor that was last selected is marked read. A
                // failure here is only logged, so the page still appears.
                if (SelectedEntity != null)
                {
                    DalServiceManager.MarkRead((Sensor)SelectedEntity);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
            }
        }

        public override void OnPageDisAppearing()
        {
            if (gtBLEManagerInstance != null && LoggedInAccount.AppConnectGranted)
            {
                // The bar is stopped directly because the state handler is detached right after
                // and may not see a NotScanning event.
                gtBLEManagerInstance.StopScanning();
                StopScanningBar();
                gtBLEManagerInstance.BLEService.BLEServiceStateChanged -= OnBLEServiceStateChanged;
                gtBLEManagerInstance.DeviceDiscovered -= OnBLEDeviceDiscovered;
            }
            base.OnPageDisAppearing();
        }

        /// <summary>
        /// Sends an analytics event first. It then opens the data page when the sensor has stored
        /// data or its device is a SmartSensorDevice with signal; otherwise it posts a no-data
        /// alert with a code the page can recognise.
        /// </summary>
        public override void OpenSelectItemPage()
        {
            MessagingCenter.Send<object, Message>(this, "message", new Message()
            {
                Type = MessageType.FireBaseAnalyticEvent,
                Text = "Sensors -> Open a sensor",
                Properties = new Dictionary<string, string> { { "uuid", _selectedItem.DBEntity.UUID }, { "name", _selectedItem.DBEntity.Name } }
            });
            // For any other device type the cast yields null. This is logged, but the flow
            // continues and null is passed to navigation when the sensor has data.
            var smartSenserDevice = _selectedItem.Device as SmartSensorDevice;
            if (smartSenserDevice == null)
            {
                Logger.Debug("Device in SensorCell is not a SmartSensor");
            }
            var sensor = _selectedItem.DBEntity;
            if (sensor.HasData || (smartSenserDevice != null && smartSenserDevice.HasSignal))
            {
                try
                {
                    // The flag is reset here only if the call throws synchronously. The returned
                    // task is not awaited, so exceptions stored in it do not reach this catch.
                    if (!AboutToLeave) // Prevent pushing the page multiple times when the button is hitten on the first time.
                    {
                        AboutToLeave = true;
                        ServiceLocator.GetService<INavigationService>().NavigateAsync("SensorData", sensor, smartSenserDevice);
                    }

                }
                catch (Exception ex)
                {
                    Logger.Debug(ex);
                    AboutToLeave = false;
                }
            }
            else
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message()
                {
                    Title = StringService.GetLocalizedString("sensor_nodata_title"),
                    Text = StringService.GetLocalizedString("sensor_nodata_message"),
                    Code = (int)OpenSelectItemMessageCode.NoData,
                    Type = MessageType.OkAlert,
                });
            }
        }

        /// <summary>
        /// An archived project blocks editing whatever the base class allows.
        /// </summary>
        public override bool CanEdit()
        {
            return !_project.IsArchived && base.CanEdit();
        }

        protected override void LoadListAndSubscribeListUpdate()
        {
            ReloadViewData();
            // Realm change notifications on the section's Sensors trigger a full reload. The
            // reload is marshalled to the UI thread because it updates bound properties. If
            // Sensors is null, no subscription is stored.
            subscriptionOnListUpdateInDB = _section.Sensors?.SubscribeForNotifications((dbsender, changes, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ReloadViewData();
                });
            });
        }

        protected override void ReloadViewData()
        {
            base.ReloadViewData();
            // After the base rebuilds the cells, IsListVisible is true when at least one cell
            // exists.
            IsListVisible = AllItems != null && AllItems.Any();
            if (gtBLEManagerInstance != null)
            {
                if (IsListVisible)
                {
                    // With rows present, the manager is given exactly the devices of this
                    // section's cells. With none, an active scan is stopped instead of left
                    // running with nothing to show.
                    gtBLEManagerInstance.SetDevicesIncludedBySection(AllItems.Select((cell) => cell.Device).ToList());
                }
                else
                {
                    if (gtBLEManagerInstance.BLEService.IsScanning)
                    {
                        gtBLEManagerInstance.StopScanning();
                    }
                }
            }
        }

        void StartScanning()
        {
            var timeout = 2000000; //clearly this is not actually forever :)
            BLEScanningTaskManager.StartScanningAsync(timeout);
        }

        /// <summary>
        /// The analytics event is sent even when IsDemoOrReadOnly blocks the navigation that
        /// follows.
        /// </summary>
        public override async void Add()
        {
            MessagingCenter.Send<object, Message>(this, "message", new Message { Type = MessageType.FireBaseAnalyticEvent, Text = "Sensors -> Create a sensor" });
            if (IsDemoOrReadOnly()) return;
            try
            {
                if (!AboutToLeave) // Prevent pushing the page multiple times when the button is hitten on the first time.
                {
                    AboutToLeave = true;
                    // Opens the scanning page with this section so a new sensor can be added to
                    // it.
                    ServiceLocator.GetService<INavigationService>().NavigateAsync("SensorsScanning", _section);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                AboutToLeave = false;
            }
        }

        /// <summary>
        /// Sets every cell's Rssi to -1000 and raises a change for AllItems. A null or empty list
        /// returns before raising anything.
        /// </summary>
        public void RestItemsSingnal()
        {
            if (AllItems == null || !AllItems.Any()) return;
            AllItems.ForEach(item => item.Rssi = -1000);
            OnPropertyChanged("AllItems");
        }

        SensorCell _selectedSensorCell;
        public SensorCell SelectedSensorCell
        {
            get
            {
                return _selectedSensorCell;
            }
            set
            {
                _selectedSensorCell = value;
                OnPropertyChanged("SelectedSensorCell");
            }
        }

        /// <summary>
        /// Builds the base menu: Edit always, Delete only with EditGranted. UpdateMenuItems inserts
        /// at fixed indices relative to this order, so Edit must stay first.
        /// </summary>
        void LoadMenuItems()
        {
            MenuItems.Add(new ImageMenuItem
            {
                Image = "all_editicon.png",
                Title = StringService.GetLocalizedString("all_edit"),
                Command = new Command(() => { Edit(); })
            });
            if (LoggedInAccount.EditGranted)
            {
                MenuItems.Add(new ImageMenuItem
                {
                    Image = "all_deleteicon.png",
                    Title = StringService.GetLocalizedString("all_delete"),
                    Command = new Command(() => { DeleteSensor(); })
                });
            }
        }

        public void OnRightImageTapped(object tappedObject)
        {
            // A tap on anything that is not a SensorCell clears the selection and shows nothing.
            SelectedSensorCell = tappedObject as SensorCell;
            if (SelectedSensorCell == null) return;
            UpdateMenuItems();
            // The menu is rebuilt for every valid tap, but the action sheet is posted only for
            // visible cells.
            if(SelectedSensorCell.IsVisible)
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message
                {
                    Type = MessageType.ActionSheet,
                    MenuItems = MenuItems,
                    Title = SelectedSensorCell.Title
                });
            }
            
        }

        /// <summary>
        /// MenuItems is shared and mutated in place across taps, so optional items are found by
        /// Code and added or removed to fit the current cell. Example with edit and share rights on
        /// a normal project: an ACR cell gives [Edit, Share, Delete]. A later EvraVel tap outside
        /// production gives [Activate, Reset, Edit, Share, Delete], because Share already exists
        /// and keeps its place. If EvraVel is tapped first, the menu is [Activate, Reset, Share,
        /// Edit, Delete].
        /// </summary>
        private void UpdateMenuItems()
        {
            var activateSensorItem = MenuItems.FirstOrDefault(item => item.Code == (int)MoreMenuCode.ActivateSensor);
            var resetSensorItem = MenuItems.FirstOrDefault(item => item.Code == (int)MoreMenuCode.ResetSensor);
            var shareProjectItem = MenuItems.FirstOrDefault(item => item.Code == (int)MoreMenuCode.ShareProject);
            // Activate and reset are offered only when the configured environment is not the exact
            // string "Production".
            if (Core.Utility.Properties.AppProperties
                .Instance().Environment != "Production")
            {
                if (SelectedSensorCell.Device?.DeviceType == DeviceType.EvraVel)
                {
                    // Both items are inserted together and only when neither is present, so they
                    // stay at indices 0 and 1.
                    if (activateSensorItem == null && resetSensorItem == null)
                    {
                        //Add Activate and Reset cammands
                        MenuItems.Insert(0, new ImageMenuItem
                        {
                            Title = StringService.GetLocalizedString("sensors_activate_sensor"),
                            Command = new Command(() => { ActivateSensorAsync(); }),
                            Code = (int)MoreMenuCode.ActivateSensor,
                        });
                        MenuItems.Insert(1, new ImageMenuItem
                        {
                            Title = StringService.GetLocalizedString("sensors_reset_sensor"),
                            Command = new Command(() => { ResetSensorAsync(); }),
                            Code = (int)MoreMenuCode.ResetSensor,
                        });
                    }
					// Share goes at index 2, after Activate and Reset. An existing Share item is
					// removed if the project has become demo or read-only.
					if(shareProjectItem == null && !_project.IsDemo && !_project.IsReadOnly)
					{
                        if (LoggedInAccount.ShareGranted && MenuItems != null && MenuItems.Count > 0)
                        {
                            //Add Share projects
                            MenuItems.Insert(2, new ImageMenuItem
                            {
                                Image = "all_shareicon.png",
                                Title = StringService.GetLocalizedString("all_share_project"),
                                Command = new Command( async() =>
                                {
                                    await ShareProject();
                                }),
                                Code = (int)MoreMenuCode.ShareProject,
                            });
                        }
					}
					else if (shareProjectItem != null && (_project.IsDemo || _project.IsReadOnly))
					{
                        MenuItems.Remove(shareProjectItem);
					}
                    // Returning here skips the default branch, which would remove the activate and
                    // reset items just added.
                    return;
                }
            }
			//Default is ACR device
            if (activateSensorItem != null) MenuItems.Remove(activateSensorItem);
            if (resetSensorItem != null) MenuItems.Remove(resetSensorItem);
            // For all other devices, Share goes at index 1, right after Edit, and is dropped for
            // demo or read-only projects.
            if (shareProjectItem == null && !_project.IsDemo && !_project.IsReadOnly)
            {
                //Add Share projects
                if (LoggedInAccount.ShareGranted && MenuItems != null && MenuItems.Count > 0)
                {
                    MenuItems.Insert(1, new ImageMenuItem
                    {
                        Image = "all_shareicon.png",
                        Title = StringService.GetLocalizedString("all_share_project"),
                        Command = new Command( async() =>
                        {
                            await ShareProject();
                        }),
                        Code = (int)MoreMenuCode.ShareProject,
                    });
                }
            }
            else if(shareProjectItem != null)
            {
                if(_project.IsDemo || _project.IsReadOnly)
                {
                    MenuItems.Remove(shareProjectItem);
                }
            }
        }


        /// <summary>
        /// Asks for a number, then connects to the selected EvraVel device behind a loading dialog
        /// and calls its activation with that number. A failed connect or a false result shows the
        /// same failure alert. Exceptions are only logged and the dialog is hidden.
        /// </summary>
        private void ActivateSensorAsync()
        {
            MessagingCenter.Send<object, Message>(this, "message", new Message
            {
                Type = MessageType.EntryAlert,
                Title = StringService.GetLocalizedString("sensors_activate_sensor"),
                Text = StringService.GetLocalizedString("sensors_invalidinput"),
                InputType = "number",
                ActionWithResultString = async (obj) =>
                {
                    int interval;
                    // Null, empty or non-numeric input ends the flow silently. For example "15"
                    // proceeds with interval 15, and "abc" does nothing.
                    if( (obj != null) && !(String.IsNullOrEmpty(obj)) && int.TryParse(obj, out interval))
                    {
                        // SelectedSensorCell is read when the input is confirmed, so it is the
                        // last cell tapped. A non-EvraVel device does nothing.
                        var sensor = SelectedSensorCell.Device as EvraVelDevice;
                        if(sensor != null)
                        {
                            // The same token source feeds the loading dialog, the connect call and
                            // the activate call.
                            var cts = new System.Threading.CancellationTokenSource();
                            IProgressDialog dialog = Core.Utility.DialogUtil.Dialog.ShowLoadingMessage(StringService.GetLocalizedString("sensor_data_connecting"), cts);

                            try
                            {
                                if (await GTBLEManager.Instance().ConnectToDeviceAsync(sensor, default(ConnectParameters), cts.Token))
                                {
                                    // The same dialog stays open and only its title changes
                                    // between the connect and activate steps.
                                    dialog.Title = StringService.GetLocalizedString("sensor_data_activating");
                                    var result = await sensor.ActivateSensorAsync(interval, cts.Token);
                                    dialog.Hide();
                                    if (result == false)
                                    {
                                        MessagingCenter.Send<object, Message>(this, "message", new Message()
                                        {
                                            Title = StringService.GetLocalizedString("sensors_msg_title_activate"),
                                            Text = StringService.GetLocalizedString("sensors_msg_activate_failed"),
                                            Code = (int)OpenSelectItemMessageCode.ActivateSensor,
                                            Type = MessageType.OkAlert,
                                        });
                                    }
                                }
                                else
                                {
                                    dialog.Hide();
                                    MessagingCenter.Send<object, Message>(this, "message", new Message()
                                    {
                                        Title = StringService.GetLocalizedString("sensors_msg_title_activate"),
                                        Text = StringService.GetLocalizedString("sensors_msg_activate_failed"),
                                        Code = (int)OpenSelectItemMessageCode.ActivateSensor,
                                        Type = MessageType.OkAlert,
                                    });
                                }
                            }catch(Exception e)
                            {
                                Logger.Debug(e);
                                dialog.Hide();
                            }
                        }
                    }
                },

            });
        }

        /// <summary>
        /// After a Yes confirmation, connects to the selected EvraVel device, resets it, then
        /// cancels the connection before hiding the dialog. A failed connect or a false result
        /// shows the reset failure alert.
        /// </summary>
        private void ResetSensorAsync()
        {
            MessagingCenter.Send<object, Message>(this, "message", new Message
            {
                Type = MessageType.OKCancelConfirm,
                Title = "Reset Sensor",
                Text = $"Are you sure? This will erase all data on the sensor and make it inactive.",
                OkText = "Yes",
                CancelText = "No",
                ConfirmAction = async () =>
                {
                    var sensor = SelectedSensorCell.Device as EvraVelDevice;
                    if (sensor != null)
                    {
						var cts = new System.Threading.CancellationTokenSource();
                        IProgressDialog dialog = Core.Utility.DialogUtil.Dialog.ShowLoadingMessage("Connecting", cts);
                        try
                        {
                            if(await GTBLEManager.Instance().ConnectToDeviceAsync(sensor, default(ConnectParameters), cts.Token))
                            {
                                dialog.Title = "Resetting";
                                var result = await sensor.ResetSensorAsync(cts.Token);
								// Runs only when the reset call returns normally. On an exception
								// the catch hides the dialog without this call.
								GTBLEManager.Instance().CancelConnectSensor();
								dialog.Hide();
								if (result == false)
								{
									MessagingCenter.Send<object, Message>(this, "message", new Message()
									{
										Title = StringService.GetLocalizedString("sensors_msg_title_reset"),
										Text = StringService.GetLocalizedString("sensors_msg_reset_failed"),
										Code = (int)OpenSelectItemMessageCode.ResetSensor,
										Type = MessageType.OkAlert,
									});
								}
                            }


                            else
                            {
                                dialog.Hide();
                                MessagingCenter.Send<object, Message>(this, "message", new Message()
                                {
                                    Title = StringService.GetLocalizedString("sensors_msg_title_reset"),
                                    Text = StringService.GetLocalizedString("sensors_msg_reset_failed"),
                                    Code = (int)OpenSelectItemMessageCode.ResetSensor,
                                    Type = MessageType.OkAlert,
                                });
                            }
                        }catch(Exception e)
                        {
                            Logger.Debug(e);
                            dialog.Hide();
                        }
                    }

                }
            });
        }

        /// <summary>
        /// Records a trace event, then exports the whole project, not just this section.
        /// </summary>
        async Task ShareProject()
        {
            TraceEvent("Sensors -> Share Project", _project);
            await ShareHelper.Export(_project);
        }

        /// <summary>
        /// Asks for confirmation with the cell title in the text, then marks the sensor deleted
        /// with the force flag. On success it broadcasts "i_update_data" with a null payload and
        /// shows a snackbar; otherwise it shows an error snackbar.
        /// </summary>
        void DeleteSensor()
        {
            MessagingCenter.Send<object, Message>(this, "message", new Message
            {
                Type = MessageType.OKCancelConfirm,
                Text = StringService.GetLocalizedString("all_delete") + "  " + SelectedSensorCell.Title,
                ConfirmAction = () =>
                {
                    // SelectedSensorCell is read when the user confirms, so it must still refer to
                    // the cell the menu was opened for.
                    TraceEvent("Sensors -> Delete a sensor", SelectedSensorCell.DBEntity);
                    // we have to use Force method, otherwise it will reposition to bottom of project list
                    if (DalServiceManager.MarkDeleted(SelectedSensorCell.DBEntity, true))
                    {
                        MessagingCenter.Send<object, object>(this, "i_update_data", null);
                        MessagingCenter.Send<object, Message>(this, "message", new Message()
                        {
                            Type = MessageType.Snack,
                            Text = StringService.GetLocalizedString("sensors_deleted"),
                        });
                    }
                    else
                    {
                        MessagingCenter.Send<object, Message>(this, "message", new Message()
                        {
                            Type = MessageType.SnackError,
                            Text = StringService.GetLocalizedString("sensors_deleted_failure"),
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Opens the NewSensor page modally with the selected cell's entity, guarded by
        /// AboutToLeave like the other navigations.
        /// </summary>
        async void Edit()
        {
            try
            {
                if (!AboutToLeave) // Prevent pushing the page multiple times when the button is hitten on the first time.
                {
                    AboutToLeave = true;
                    ServiceLocator.GetService<INavigationService>().NavigateModalAsync("NewSensor", SelectedSensorCell.DBEntity);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                AboutToLeave = false;
            }
        }

    }
}
