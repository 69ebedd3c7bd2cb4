/*
 * Backs the screen that either registers a newly found BLE sensor in a section or edits a stored
 * sensor. The constructor chosen sets the mode. In create mode, Entity is a fresh Sensor, and for
 * Pro devices the log interval is read from the hardware in the background. In edit mode, Entity
 * is a copy of the stored sensor and OriginalEntity keeps the stored values. Pickers for pouring
 * time, mix and threshold go out through MessagingCenter or navigation and come back through
 * property setters that write to Entity and re-evaluate command availability. Saving runs
 * SaveAsync, then an optional activation prompt, then SaveSensor and SaveData under the database
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;

using Syncfusion.SfChart.XForms;
using CarouselView.FormsPlugin.Abstractions;

using Core.BLE;
using Core.BLE.Models;
using Core.Utility;
using Core.Utility.Services;
using Core.Utility.Messages;
using Core.DAL.DBModel;
using Core.UI.Utility;
using Core.UI.Views;
using Core.UI.SyncTasks;

namespace Core.UI.ViewModels
{
    /// <summary>
    /// Binding properties read and write Entity directly. OriginalEntity is the reference for
    /// validation and for the update call in edit mode.
    /// </summary>
    public class NewSensorViewModel : DetailViewModelBase<Sensor>
	{
		private Section _section;
		private Project _project;
		private SmartSensorDevice _device;
		public SCMixesPage mixPage;
		public ThresholdsPage thresholdPage;

		public NewSensorViewModel(Page page, SmartSensorDevice device, Section section) : base(page)
		{
			_section = section;
			// A null section leaves _project null as well.
			_project = section?.Project;
			_device = device;
			Entity = new Sensor() { MacAddress = _device.MacAddress };
			// In create mode OriginalEntity stands in for the stored record. It shares Entity's
			// UUID and MAC address, and its other fields keep Sensor defaults, which
			// SetPouringTime and IsValidPouringTime read.
			OriginalEntity = new Sensor() { UUID = Entity.UUID, MacAddress = Entity.MacAddress };
			if (device.DeviceType == DeviceType.Pro)
			{
				// 480 minutes is the "8 hours" entry in Intervals; it stays in place if the device
				// read below fails.
				Entity.LogInterval = 480;
				// The task is not awaited, so the constructor returns first. The notifications
				// afterwards make bindings pick up the interval read from the device.
				Task.Run(async () =>
				{
					if (await GTBLEManager.Instance().ConnectToDeviceAsync(device))
					{
						await device.ReadSensorInformationAsync();
						device.Disconnect();
						Entity.LogInterval = device.LogInterval;
						OnPropertyChanged("IsLogIntervalEditable");
						OnPropertyChanged("SelectedInterval");
						OnPropertyChanged("IsSensorActivated");
						OnPropertyChanged("ActivationStatusText");
					}
                });
			}

            // The open type decides which branch SaveData, SaveSensor's success text and
            // SaveAsync's activation check take.
            OpenPageFor = DetailPageOpenType.Create;
			InitializeToolBar(StringService.GetLocalizedString("new_sensor_title_new"), false, false, null);
			ButtonText = StringService.GetLocalizedString("all_done");
            TextAddImage = StringService.GetLocalizedString("new_sensor_set_photo");
		}

		/// <summary>
		/// Edits go to a copy, so OriginalEntity keeps its values until DalServiceManager.Update
		/// receives both.
		/// </summary>
		public NewSensorViewModel(Page page, Sensor sensor) : base(page)
		{
			OriginalEntity = sensor;
			_section = sensor.Section;
			_project = _section?.Project;
			Entity = sensor.Copy();
			OpenPageFor = DetailPageOpenType.Edit;
            TextAddImage = StringService.GetLocalizedString("new_sensor_set_photo");
            IsOptionalSettingsVisible = true;
            InitializeToolBar(StringService.GetLocalizedString("new_sensor_title_edit"), false, false, null);
			// These values already equal Entity's, so each setter returns early, but only after
			// filling its display fields (mix name, threshold texts).
			SelectedMix = Entity.Mix;
			SelectedDate = Entity.LocalPouringTime;
			SelectedThreshold = Entity.Threshold;
			ButtonText = StringService.GetLocalizedString("all_update");
			// An interval not in the list yields null, and the SelectedInterval setter then keeps
			// Entity.LogInterval unchanged.
			SelectedInterval = Intervals.FirstOrDefault(i => i.Minutes == sensor.LogInterval);
			// Started without awaiting; the constructor does not wait for the image.
			LoadImageAsync();
		}

		/// <summary>
		/// False only while the stored sensor's last-update text contains the localized "never"
		/// string.
		/// </summary>
		public bool IsLogIntervalAvaiable
		{
			get
			{
				return !OriginalEntity.LastUpdateString.Contains(StringService.GetLocalizedString("all_last_update_never"));
			}
		}

        protected override Project Project => _project;

		/// <summary>
		/// A new Command is built on every read, and its CanExecute follows CanEdit.
		/// </summary>
		public ICommand PickPouringTimeCommand
		{
			get
			{
				return new Command(
							() =>
							{
								SetPouringTime();
							}, ()=>CanEdit());
            }
		}

		/// <summary>
		/// The picker starts at the stored pouring time. If that is unset it falls back to the
		/// start time, and then to the current time.
		/// </summary>
		private void SetPouringTime()
		{
			var currentDate = OriginalEntity.LocalPouringTime;
			if (currentDate == default(DateTime))
			{
				currentDate = OriginalEntity.LocalStartTime;
			}
			if (currentDate == default(DateTime))
			{
				currentDate = DateTime.Now;
			}

			DateTime minimumDateTime = default(DateTime);
			var minimumTime = 0;
			if (OriginalEntity.StartTimeAt != 0)
			{
				minimumDateTime = OriginalEntity.LocalStartTime;
				minimumTime = OriginalEntity.LocalStartTime.Minute;
			}
			// This runs after the StartTimeAt check, so an unset local start time always makes the
			// minimum the current time, whatever StartTimeAt holds.
			if (OriginalEntity.LocalStartTime == default(DateTime))
			{
				minimumDateTime = DateTime.Now;
				minimumTime = DateTime.Now.Minute;
			}
			MessagingCenter.Send<object, Message>(this, "message", new Message()
			{
				Type = MessageType.DatePicker,
				SelectedDateTime = currentDate,
				MinimumDateTime = minimumDateTime,
				MinimumTime = minimumTime,
				ActionWithResultDateTime = async (obj) =>
				{
					DateTime selectedDate = obj;
                    // The local choice is converted to UTC seconds for validation. An invalid time
                    // leaves SelectedDate unchanged.
                    if (await this.IsValidPouringTime(DateTimeTool.GetUTCSecondsFromLocalDatetime(selectedDate)))
                    {
                        SelectedDate = selectedDate;
                    }
				}
			});
		}

		public ICommand PickMixCommand
		{
			get
			{
				return new Command(
					() =>
					{
						SetMix();
					}, () => CanEdit());
			}
		}

		/// <summary>
		/// AboutToLeave blocks a second navigation from repeated taps. The navigation task is not
		/// awaited, so the catch only sees exceptions thrown before it returns.
		/// </summary>
		private async void SetMix()
		{
			try
			{
				if (!AboutToLeave)
				{
					AboutToLeave = true;
					// The view model itself and the selection mode are passed as navigation
					// parameters.
					ServiceLocator.GetService<INavigationService>().NavigateAsync("SCMixes", new object[] { this, SCMixesPageOpenType.Selection });
				}
			}
			catch (Exception)
			{
				AboutToLeave = false;
			}
		}

		/// <summary>
		/// A null mix leaves the current selection in place.
		/// </summary>
		public void ApplyMix(ConcreteMix concreteMix)
		{
			if (concreteMix != null)
				SelectedMix = concreteMix;
		}

		public ICommand PickThresholdCommand
		{
			get
			{
				return new Command(
					() =>
					{
						SetThreshold();
					}, () =>
					CanEdit());
			}
		}

		/// <summary>
		/// Same guard and navigation pattern as SetMix, but targeting the thresholds page.
		/// </summary>
		async void SetThreshold()
		{
			try
			{
				if (!AboutToLeave)
				{
					AboutToLeave = true;
					ServiceLocator.GetService<INavigationService>().NavigateAsync("Thresholds", new object[] { this, ThresholdsPageOpenType.Selection });
				}
			}
			catch (Exception)
			{
				AboutToLeave = false;
			}
		}

		/// <summary>
		/// 999999 is a marker meaning "no value passed", and the stored PouringTimeAt is used in
		/// its place. A passed 0 is always accepted. Otherwise a time before
		/// OriginalEntity.StartTimeAt is rejected. For example, with StartTimeAt 1000, 900 returns
		/// false and 1500 returns true.
		/// </summary>
		private async Task<bool> IsValidPouringTime(long newPourtingAt = 999999)
		{
			long pourtingAt = newPourtingAt;
			if (newPourtingAt == 999999)
				pourtingAt = OriginalEntity.PouringTimeAt;
			if (pourtingAt == 999999 || newPourtingAt == 0) return true;

			long startedAt = OriginalEntity.StartTimeAt;
			if (pourtingAt < startedAt)
			{
				// The picker is reopened before the warning is sent, so the user can choose again.
				SetPouringTime();
				MessagingCenter.Send<object, Message>(this, "message", new Message
				{
					Text = string.Format(StringService.GetLocalizedString("all_template_warning_invalid_pouring_time"),
																	OriginalEntity.LocalStartTimeString),
					Code = MessageCode.TempletePouringtimeInvalid,
					Type = MessageType.OkCancelWarningOptions
				});
				return false;
			}

			return true;
		}

		public DateTime SelectedDate
		{
			get
			{
				return Entity.LocalPouringTime;
			}

			set
			{
				// Values that differ only below one second count as equal. TextSelectedDate is
				// still refreshed so the label redraws.
				if (value == Entity.LocalPouringTime || DateTimeTool.ConvertDateTimeToTimestampInSecond(value) ==
					 DateTimeTool.ConvertDateTimeToTimestampInSecond(Entity.LocalPouringTime))
				{
					OnPropertyChanged("TextSelectedDate");
					return;
				}

				Entity.LocalPouringTime = value;
				ReEvaluateExecutionOfCommands();
				OnPropertyChanged("TextSelectedDate");
			}
		}

		/// <summary>
		/// DBLocker serializes this write with other database work. The result says whether the add
		/// or update succeeded.
		/// </summary>
		public bool SaveData()
		{
			bool success = false;
			lock (ThreadResourceManager.DBLocker)
			{
				if (OpenPageFor == DetailPageOpenType.Create)
				{
					// The device type is copied onto the sensor only when creating, because only
					// then is a device present.
					Entity.SetDeviceType(_device.DeviceType);
					success = DalServiceManager.AddSensorToSection(Entity, _section);
				}
				else
				{
					success = DalServiceManager.Update(Entity, OriginalEntity);
				}
			}
			return success;
		}

		public async override Task SaveAsync()
		{
			// Only EvraVel devices in create mode that are still not activated get the prompt. The
			// save then waits for the prompt's confirm action, and there is no save if activation
			// fails.
			if ((_device as EvraVelDevice) != null && OpenPageFor == DetailPageOpenType.Create)
			{
				if (!IsSensorActivated && (_device.SensorStatus == SensorStatus.NotActivated)) {
                    MessagingCenter.Send<object, Message>(this, "message", new Message
                    {
                        Type = MessageType.OkCancelWarningOptions,
                        Text = StringService.GetLocalizedString("sensors_activate_sensor"),
                        ConfirmAction = activateSensor
                    });
					return;
				}
			}

			await SaveSensor();
		}

		/// <summary>
		/// Runs as the prompt's confirm action. A failed activation shows a warning and skips
		/// saving.
		/// </summary>
		async void activateSensor() {
			if (!await ActivateSensor()) {
				MessagingCenter.Send<object, Message>(this, "message", new Message() { Title = StringService.GetLocalizedString("sensors_activate_sensor"), Text = StringService.GetLocalizedString("sensors_activate_failure"), Code = MessageCode.NewSensorActivateFailed, Type = MessageType.OkCancelWarningOptions});
				return;
			}
			await SaveSensor();
		}

		/// <summary>
		/// Order on success: mark saved, broadcast i_update_data, show the success text for the
		/// mode, upload any new image, then go back. On failure the page stays open with an error
		/// message.
		/// </summary>
		public async Task SaveSensor()
		{
			IsDataSaved = SaveData();

			if (IsDataSaved)
			{
				MessagingCenter.Send<object, object>(this, "i_update_data", null);
				MessagingCenter.Send<object, Message>(this, "message", new Message
				{
					Type = MessageType.OkMessage,
					Text = OpenPageFor == DetailPageOpenType.Create ? StringService.GetLocalizedString("new_sensor_add_success") :
							StringService.GetLocalizedString("new_sensor_update_success")
				});

				// Entity.Image is set by the PickedImageBytes setter. The upload is awaited before
				// navigating back.
				if (Entity.Image != null) {
					await AzureImageUpladingTaskManager.UploadImage(Entity.Image, true);
				}

				ServiceLocator
					.GetService<INavigationService>()
							.GoBack();
			}
			else
			{
				MessagingCenter.Send<object, Message>(this, "message", new Message
				{
					Type = MessageType.ErrorMessage,
					Text = StringService.GetLocalizedString("all_save_fail")
				});
			}
		}

		/// <summary>
		/// The same cancellation source goes to the loading dialog and to both BLE calls. The
		/// dialog is hidden on every path that reaches a device. The result is the activation's own
		/// result; a failed connection or any exception gives false.
		/// </summary>
		private async Task<bool> ActivateSensor() {
			if (_device is EvraVelDevice evravelDevice) {
				var cts = new System.Threading.CancellationTokenSource();
				var dialog = Core.Utility.DialogUtil.Dialog.ShowLoadingMessage(StringService.GetLocalizedString("sensor_data_connecting"), cts);
				try {
					if (await GTBLEManager.Instance().ConnectToDeviceAsync(evravelDevice, cancellationToken: cts.Token)) {
						dialog.Title = StringService.GetLocalizedString("sensor_data_activating");
						// The interval currently chosen on this screen is the one sent to the
						// device on activation.
						var res = await evravelDevice.ActivateSensorAsync(Entity.LogInterval, cts.Token);
						evravelDevice.Disconnect();
						dialog.Hide();
						return res;
					}
					dialog.Hide();
				} catch (Exception e) {
					Logger.Debug(e);
					dialog.Hide();
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// An empty comment is stored as null rather than an empty string.
		/// </summary>
		public string Comment
		{
			get
			{
				return Entity.Comment;
			}

			set
			{
				if (string.IsNullOrEmpty(value))
				{
					Entity.Comment = null;
				}
				else
				{
					Entity.Comment = value;
				}
				OnPropertyChanged("Comment");
				ReEvaluateExecutionOfCommands();
			}
		}

		/// <summary>
		/// The display fields are rebuilt before the equality check: the lower limit in blue, " -
		/// ", the upper limit in red, then the temperature unit. A null threshold clears all three.
		/// </summary>
		public ParameterThreshold SelectedThreshold
		{
			get
			{
				return Entity.Threshold;
			}

			set
			{
				if (value != null)
				{
					FormattedString formatted = new FormattedString();

					formatted.Spans.Add(new Span()
					{
						Text = value.LocalTempLimitLowerString,
						ForegroundColor = Color.Blue,
					});

					formatted.Spans.Add(new Span()
					{
						Text = " - ",
					});

					formatted.Spans.Add(new Span()
					{
						Text = value.LocalTempLimitUpperString,
						ForegroundColor = Color.Red,
					});

					formatted.Spans.Add(new Span()
					{
						Text = " " + TemperatureUnit
					});
					ThresholdTemperatureLimits = formatted;
					ThresholdName = value.Name;
					ThresholdStrengthLimit = value.LocalStrengthLimitString + " " + StrengthUnit;
				}
				else
				{
					ThresholdTemperatureLimits = null;
					ThresholdName = null;
					ThresholdStrengthLimit = null;
				}

				// A threshold that is the same reference or has the same UUID causes no change or
				// notification.
				if (value == Entity.Threshold || (value != null && Entity.Threshold != null && value.UUID.Equals(Entity.Threshold.UUID)))
				{
					return;
				}
				Entity.Threshold = value;
				OnPropertyChanged("SelectedThreshold");
				ReEvaluateExecutionOfCommands();
			}
		}

		/// <summary>
		/// When unset, an empty string is returned, which converts implicitly to an empty
		/// FormattedString.
		/// </summary>
		public FormattedString ThresholdTemperatureLimits
		{
			get
			{
				if (_thresholdTemperatureLimits != null)
				{
					return _thresholdTemperatureLimits;
				}

				return "";
			}
			set
			{
				_thresholdTemperatureLimits = value;
				OnPropertyChanged("ThresholdTemperatureLimits");
			}
		}

		public string ThresholdStrengthLimit
		{
			get
			{
				if (_thresholdStrengthLimit != null)
				{
					return _thresholdStrengthLimit;
				}

				return "";
			}
			set
			{
				_thresholdStrengthLimit = value;
				OnPropertyChanged("ThresholdStrengthLimit");
			}
		}

		/// <summary>
		/// The getter sets ThresholdNameColspan and IsThresholdAvailable as a side effect: span 1
		/// with a name, 3 without. Those flags only change when a binding reads this property.
		/// </summary>
		public string ThresholdName
		{
			get
			{
				if (_thresholdName != null)
				{
					ThresholdNameColspan = 1;
					IsThresholdAvailable = true;
					return _thresholdName;
				}

				ThresholdNameColspan = 3;
				IsThresholdAvailable = false;
				return string.Empty;
			}
			set
			{
				_thresholdName = value;
				OnPropertyChanged("ThresholdName");
			}
		}

		public int ThresholdNameColspan
		{
			get
			{
				return _thresholdNameColspan;
			}
			set
			{
				_thresholdNameColspan = value;
				OnPropertyChanged("ThresholdNameColspan");
			}
		}

		/// <summary>
		/// The one unit setting drives both units: Celsius pairs with MPa, and anything else uses
		/// Fahrenheit with psi.
		/// </summary>
		public string TemperatureUnit
		{
			get
			{
				if (AppSettingValues.GetUnit() == UnitType.Celcius)
				{
					return StringService.GetLocalizedString("all_c_uppercase");
				}
				return StringService.GetLocalizedString("all_f_uppercase");
			}
		}

		public string StrengthUnit
		{
			get
			{
				if (AppSettingValues.GetUnit() == UnitType.Celcius)
				{
					return StringService.GetLocalizedString("all_mpa_uppercase");
				}
				return StringService.GetLocalizedString("all_psi_uppercase");
			}
		}

		/// <summary>
		/// A date is shown only when its timestamp is above zero. Reading it also updates
		/// IsPouringTimeAvailable, so that flag follows the last read.
		/// </summary>
		public string TextSelectedDate
		{
			get
			{
				var selectedDate = SelectedDate;
				if (DateTimeTool.ConvertDateTimeToTimestampInSecond(SelectedDate) > 0)
				{
					IsPouringTimeAvailable = true;
					// Format is abbreviated month, day and year, the localized "at" word, then the
					// culture's short time.
					return  selectedDate.ToString("MMM dd, yyyy") + " " + StringService.GetLocalizedString("all_at") + " " + selectedDate.ToString("t");
				}
				IsPouringTimeAvailable = false;
				return string.Empty;
			}
		}

		public bool IsPouringTimeAvailable
		{
			get { return _isPouringTimeAvailable; }
			set
			{
				_isPouringTimeAvailable = value;
				OnPropertyChanged("IsPouringTimeAvailable");
			}
		}

		public bool IsThresholdAvailable
		{
			get { return _isThresholdAvailable; }
			set
			{
				_isThresholdAvailable = value;
				OnPropertyChanged("IsThresholdAvailable");
			}
		}

		public bool IsMixAvailable
		{
			get { return _isMixAvailable; }
			set
			{
				_isMixAvailable = value;
				OnPropertyChanged("IsMixAvailable");
			}
		}

		public ICommand PromptName
		{
			get { return _promptName; }
			set
			{
				_promptName = value;
				OnPropertyChanged("PromptName");
			}
		}

		/// <summary>
		/// Sets MixName and IsMixAvailable before the same-UUID early return, mirroring
		/// SelectedThreshold.
		/// </summary>
		public ConcreteMix SelectedMix
		{
			get
			{
				return Entity.Mix;
			}
			set
			{
				if (value != null)
				{

					MixName = value.Name;
					IsMixAvailable = true;
				}
				else
				{
					IsMixAvailable = false;
					MixName = string.Empty;
				}

				if (value == Entity.Mix || (value != null && Entity.Mix != null && value.UUID.Equals(Entity.Mix.UUID)))
				{
					return;
				}

				Entity.Mix = value;
				OnPropertyChanged("SelectedMix");
				ReEvaluateExecutionOfCommands();
			}
		}

		public string MixName
		{
			get
			{
				if (_mixName != null)
				{
					return _mixName;
				}
				return string.Empty;
			}

			set
			{
				_mixName = value;
				OnPropertyChanged("MixName");
			}
		}

		/// <summary>
		/// The value is stored as the entity's CreatedBy; an empty value becomes null.
		/// </summary>
		public string TaggedBy
		{
			get
			{
				return Entity.CreatedBy;
			}

			set
			{
				if (string.IsNullOrEmpty(value))
				{
					Entity.CreatedBy = null;
				}
				else
				{
					Entity.CreatedBy = value;
				}
				OnPropertyChanged("TaggedBy");
				ReEvaluateExecutionOfCommands();
			}
		}

		public DetailPageOpenType LocalOpenType
		{
			get
			{
				return _localOpenType;
			}
			set
			{
				_localOpenType = value;
				OnPropertyChanged("LocalOpenType");
			}
		}

		/// <summary>
		/// New bytes are wrapped in a LocalImage for the later upload. Null clears both the image
		/// and its stored link. The base property is updated after Entity.
		/// </summary>
		public override byte[] PickedImageBytes
		{
			get
			{
				return base.PickedImageBytes;
			}
			set
			{
                if (value != null) {
                    Entity.Image = new LocalImage { ImageBytes = value };
                } else {
                    Entity.ImageLink = string.Empty;
                    Entity.Image = null;
                }
                base.PickedImageBytes = value;
				ReEvaluateExecutionOfCommands();
			}
		}

		public string ButtonText
		{
			get
			{
				return _buttonText;
			}

			set
			{
				_buttonText = value;
				OnPropertyChanged("ButtonText");
			}
		}

		public ImageSource SensorImage
		{
			get
			{
				return _sensorImage;
			}
			set
			{
				_sensorImage = value;
				OnPropertyChanged("SensorImage");
			}
		}

		public bool ImageAvailable
		{
			get { return _isImageAvailable; }
			set
			{
				_isImageAvailable = value;
				OnPropertyChanged("ImageAvailable");
			}
		}

		#region Photo

		/// <summary>
		/// A single instance, so SetPhoto can tell the placeholder apart by reference.
		/// </summary>
		private readonly ImageSource cameraIcon = ImageSource.FromFile("editsensorcamera");
		public ImageSource ImageIcon
		{
			get
			{
				if (IsAddingImage)
				{
					return cameraIcon;
				}
				return PickedImage;
			}
		}

		public ICommand PhotoAction
		{
			get
			{
				return new Command(() =>
				{
					SetPhoto();
				}, () => CanEdit());
			}
		}

		private void SetPhoto()
		{
			// The placeholder icon means there is no picture yet, so the add command runs;
			// otherwise the current picture is opened.
			if (ImageIcon == cameraIcon)
				AddImageCommand.Execute(this);
			else ViewImageCommand.Execute(this);
		}

		#endregion

		/// <summary>
		/// ImageIcon derives from PickedImage, so a change to PickedImage also notifies ImageIcon.
		/// </summary>
		protected override void NotifyPropertyChanged(string info)
		{
			base.NotifyPropertyChanged(info);
            if (info == nameof(PickedImage)) {
                NotifyPropertyChanged(nameof(ImageIcon));
            }
		}

        /// <summary>
        /// With no device the comparison is null against NotActivated, which is true, so edit mode
        /// counts as activated.
        /// </summary>
        public bool IsSensorActivated
		{
            get { return _device?.SensorStatus != SensorStatus.NotActivated; }
		}

		/// <summary>
		/// End of life is the start time plus sample capacity times log interval, in minutes.
		/// Without a device a fixed capacity is used: 2500 for the PRO app, otherwise 1500. For
		/// example, 1500 × 10 minutes = 15000 minutes, about 10.4 days after the start.
		/// </summary>
		public DateTime? EstimatedEndOfLife
		{
			get
			{
				var startAt = DateTime.Now;
				var maxSampleCount = 0;
				if (_device != null)
				{
					maxSampleCount = _device.MaximumSampleCount;
					// Until activation the estimate counts from now, because logging has not
					// begun.
					if (_device.SensorStatus != SensorStatus.NotActivated)
						startAt = Entity.LocalStartTime;
				}
				else
				{
					if (GlobleValues.App == AppType.PRO)
					{
						maxSampleCount = 2500;
					}
					else
					{
						maxSampleCount = 1500;
					}
					startAt = Entity.LocalStartTime;
				}

                return startAt.AddMinutes(maxSampleCount * Entity.LogInterval);
			}
		}

		public string LocalStartTime
		{
			get
			{
				return Entity.LocalStartTimeString;
			}
		}

		/// <summary>
		/// With no device or an unknown status, only a single line of text is returned. Otherwise
		/// the status line is built, and a not-activated device also gets a bold estimated
		/// end-of-life line, all in the large label font.
		/// </summary>
		public FormattedString ActivationStatusText
		{
			get
			{
				if (_device == null)
				{
					return StringService.GetLocalizedString("sensors_connection_unavailable");
				}
				if (_device.SensorStatus == SensorStatus.Unknown)
				{
					return StringService.GetLocalizedString("sensor_data_connecting");
				}

				var status = _device.SensorStatus == SensorStatus.NotActivated ? StringService.GetLocalizedString("sensors_status_not_activated") : StringService.GetLocalizedString("sensors_status_activated");
				var str = new FormattedString();
				str.Spans.Add(new Span { Text = $"{StringService.GetLocalizedString("sensors_status_prefix")} {status}", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) });
				if (_device.SensorStatus == SensorStatus.NotActivated)
				{
					str.Spans.Add(new Span { Text = $"\n{StringService.GetLocalizedString("sensors_estimated_eol")}: ", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) });
					str.Spans.Add(new Span { Text = EstimatedEndOfLife.ToString(), FontAttributes = Xamarin.Forms.FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) });
				}

				return str;
			}
		}

		/// <summary>
		/// The getter is null when the log interval is not listed. Setting null keeps the current
		/// interval. ActivationStatusText is raised too because the end-of-life estimate depends on
		/// the interval.
		/// </summary>
		public Interval SelectedInterval
		{
			get
			{
				return Intervals.FirstOrDefault(i => i.Minutes == Entity.LogInterval);
			}

			set
			{
				Entity.LogInterval = value?.Minutes ?? Entity.LogInterval;
				OnPropertyChanged("SelectedInterval");
				OnPropertyChanged("ActivationStatusText");
            }
		}

		/// <summary>
		/// Only a Pro LannelorDevice that is not yet activated qualifies. For other device types
		/// the "as" cast gives null, so the result is false.
		/// </summary>
		public bool IsLogIntervalEditable
		{
			get
			{
				return (_device as LannelorDevice)?.DeviceType == DeviceType.Pro && _device.SensorStatus == SensorStatus.NotActivated;
			}
		}

		/// <summary>
		/// Choices run in ascending minutes from 1 to 1440, and SelectedInterval matches against
		/// them by minutes.
		/// </summary>
		private readonly List<Interval> intervals = new List<Interval>
			{
                new Interval{Minutes=1, FriendlyName="1 minute"},
                new Interval{Minutes=2, FriendlyName="2 minutes"},
				new Interval{Minutes=3, FriendlyName="3 minutes"},
				new Interval{Minutes=4, FriendlyName="4 minutes"},
                new Interval{Minutes=5, FriendlyName="5 minutes"},
                new Interval{Minutes=10, FriendlyName="10 minutes"},
                new Interval{Minutes=15, FriendlyName="15 minutes"},
                new Interval{Minutes=20, FriendlyName="20 minutes"},
                new Interval{Minutes=25, FriendlyName="25 minutes"},
                new Interval{Minutes=30, FriendlyName="30 minutes"},
                new Interval{Minutes=45, FriendlyName="45 minutes"},
				new Interval{Minutes=60, FriendlyName="1 hour"},
				new Interval{Minutes=120, FriendlyName="2 hours"},
				new Interval{Minutes=180, FriendlyName="3 hours"},
				new Interval{Minutes=240, FriendlyName="4 hours"},
				new Interval{Minutes=300, FriendlyName="5 hours"},
				new Interval{Minutes=360, FriendlyName="6 hours"},
				new Interval{Minutes=420, FriendlyName="7 hours"},
				new Interval{Minutes=480, FriendlyName="8 hours"},
				new Interval{Minutes=960, FriendlyName="16 hours"},
				new Interval{Minutes=1440, FriendlyName="24 hours"}
            };

		public List<Interval> Intervals => intervals;
		private DetailPageOpenType _localOpenType;
		private FormattedString _thresholdTemperatureLimits;
		private string _thresholdStrengthLimit;
		private string _thresholdName;
		private int _thresholdNameColspan;
		private bool _isPouringTimeAvailable;
		private bool _isThresholdAvailable;
		private bool _isMixAvailable;
		private ICommand _promptName;
		private string _mixName;
		private string _buttonText;
		private ImageSource _sensorImage;
		private bool _isImageAvailable;
	}

}
