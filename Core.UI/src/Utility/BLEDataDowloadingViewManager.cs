/*
 * Drives the download progress popup for one SmartSensorDevice during a BLE data download. The
 * constructor builds the popup and its view model, subscribes to the device's PropertyChanged and
 * DeviceStateChanged events, and wires the Offline, Cancel and Reconnect commands. These commands
 * cancel the sensor connection or reset the view, then raise the matching public event. Device
 * events update the status text and progress, and the handlers are removed when the owning page
 * disappears. Popup visibility changes only through ConfirmAction callbacks of "dismissPopup"
 * messages, so the receiver of those messages decides when it opens or closes.
 */
using System;
using System.ComponentModel;
using Core.BLE;
using Core.BLE.EventArgs;
using Core.BLE.Models;
using Core.UI.SyncTasks;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Messages;
using Core.Utility.Popup;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.Utility
{
    public class BLEDataDowloadingViewManager
    {
        /// <summary>
        /// The constructor subscribes to this instance, so assigning another device later leaves
        /// the handlers on the first one.
        /// </summary>
        public SmartSensorDevice _device;

        private PopupDialog _progressDialog;
        private PopupDialogDownloadingView progressView;
        private DowloadingPopupDialogViewModel progressViewModel;
        public event EventHandler OnCancellCommandExecuted;

        public event EventHandler OnOfflineCommandExecuted;

        public event EventHandler OnReconnectCommandExecuted;

        public GTBLEManager _gtBLEManagerInstance = GTBLEManager.Instance();

        /// <summary>
        /// canOffline is copied to the view model's Canffline flag. device has to be non-null,
        /// because LinkHandlerOfBLEConnection subscribes to its events without checking.
        /// </summary>
        public BLEDataDowloadingViewManager(Page page, SmartSensorDevice device, bool canOffline = false)
        {
            _device = device;

            progressView = new PopupDialogDownloadingView();
            progressViewModel = progressView.ViewModel;

            progressViewModel.Canffline = canOffline;

            LinkHandlerOfBLEConnection();

            _progressDialog = new PopupDialog(page, progressView, 300);

            // Unlinking on Disappearing stops the device from calling into this manager once the
            // page is gone. Linking happens only in this constructor, so reappearing does not
            // restore the handlers.
            page.Disappearing += (sender, e) =>
            {
                UnlinkHandlerOfBLEConnection();
            };


            progressViewModel.CommandOffline = new Command(() =>
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message()
                {
                    Type = MessageType.dismissPopup,
                    ConfirmAction = () =>
                    {
                        _progressDialog.Show = false;
                    }
                });

                // Offline and Cancel do the same work and differ only in the event they raise,
                // leaving the follow-up to subscribers.
                BLEDataDowloadingTaskManager.CancelConnectSensor();

                OnOfflineCommandExecuted?.Invoke(this, EventArgs.Empty);
            });

            progressViewModel.CommandCancel = new Command(() =>
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message()
                {
                    Type = MessageType.dismissPopup,
                    ConfirmAction = () =>
                    {
                        _progressDialog.Show = false;
                    }
                });

                BLEDataDowloadingTaskManager.CancelConnectSensor();

                OnCancellCommandExecuted?.Invoke(this, EventArgs.Empty);
            });

            progressViewModel.CommandReconnect = new Command(() =>
            {
                // Reconnect only resets the view; the actual reconnection is left to
                // OnReconnectCommandExecuted subscribers.
                progressViewModel.InitDowloadingView();

                OnReconnectCommandExecuted?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// The message is posted from the main thread, and the dialog only changes when the
        /// dismissPopup receiver runs the ConfirmAction.
        /// </summary>
        public void ShowProgressDialog()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_progressDialog != null)
                {
                    MessagingCenter.Send<object, Message>(this, "message", new Message()
                    {
                        Type = MessageType.dismissPopup,
                        ConfirmAction = () =>
                        {
                            _progressDialog.Show = true;
                        }
                    });
                }
            });
        }

        public void HideProgressDialog()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_progressDialog != null)
                {
                    MessagingCenter.Send<object, Message>(this, "message", new Message()
                    {
                        Type = MessageType.dismissPopup,
                        ConfirmAction = () =>
                        {
                            _progressDialog.Show = false;
                        }
                    });
                }
            });
        }


        private void LinkHandlerOfBLEConnection()
        {
            if (_gtBLEManagerInstance == null || progressViewModel == null)
            {
                return;
            }

            _device.PropertyChanged += CurrentSensor_PropertyChanged;
            _device.DeviceStateChanged += OnDeviceStateChanged;
        }

        private void UnlinkHandlerOfBLEConnection()
        {
            if (_gtBLEManagerInstance == null || progressViewModel == null)
            {
                return;
            }

            if (_device != null)
            {
                _device.PropertyChanged -= CurrentSensor_PropertyChanged;
                _device.DeviceStateChanged -= OnDeviceStateChanged;
            }
        }

        /// <summary>
        /// Only DownloadCount changes are handled, and each one recomputes the whole progress
        /// display.
        /// </summary>
        private void CurrentSensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DownloadCount":
                    UpdateProgress();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Most states set StatusText on the thread that raised the event. Disconnected is the
        /// exception: its failure display is posted to the main thread.
        /// </summary>
        private void OnDeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            switch (e.deviceState)
            {
                case BLE.Enum.DeviceState.Connecting:
                    Logger.Message("Connecting Device.");
                    progressViewModel.StatusText = StringService.GetLocalizedString("StatusConnecting");
                    break;

                case BLE.Enum.DeviceState.Connected:
                    Logger.Message("Device connected.");
                    progressViewModel.StatusText = StringService.GetLocalizedString("StatusConnected");
                    break;

                case BLE.Enum.DeviceState.Updating:
                    Logger.Message("Device Unlocking.");
                    progressViewModel.StatusText = StringService.GetLocalizedString("StatusUnlocking");
                    break;

                case BLE.Enum.DeviceState.Updated:
                    progressViewModel.StatusText = StringService.GetLocalizedString("StatusUnlocked");
                    break;

                case BLE.Enum.DeviceState.Disconnected:
                    OnConnectionFailed();

                    // "BLEDisconnected" is broadcast with this manager as sender and no argument,
                    // after the failure display has been queued.
                    MessagingCenter.Send<object, object>(this, "BLEDisconnected", null);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Example: LogCount 200 and DownloadCount 50 give 0.25, which displays as a whole-number
        /// percentage of 25, plus "50/200" followed by the localized data-points label. Once
        /// DownloadCount reaches LogCount, the status text is left as it was. With LogCount 0, the
        /// float division yields infinity or NaN instead of throwing.
        /// </summary>
        private void UpdateProgress()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var threshold = _device.LogCount;
                var current = _device.DownloadCount;

                progressViewModel.DownloadPercentage = (float)current / threshold;
                progressViewModel.DisplayPercentage = string.Format("{0:P0}", progressViewModel.DownloadPercentage);
                progressViewModel.DownloadLog = $"{current}/{threshold}" + " " + StringService.GetLocalizedString("sensor_data_pts");

                if (current < threshold)
                {
                    progressViewModel.StatusText = StringService.GetLocalizedString("StatusDownloading");
                }
            });
        }

        /// <summary>
        /// Shows the failure text in dark red and sets CanReconnect; this happens on every
        /// Disconnected state.
        /// </summary>
        private void OnConnectionFailed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                progressViewModel.StatusText = StringService.GetLocalizedString("all_connect_sensor_failed");
                progressViewModel.StatusTextColor = Color.DarkRed;

                progressViewModel.CanReconnect = true;
            });
        }
    }
}
