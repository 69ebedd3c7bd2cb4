/*
 * Backs a create-or-edit form for a ParameterThreshold with two optional limit groups: a
 * temperature range, and a single strength or humidity limit chosen by GlobleValues.App. The
 * constructor fills Entity and the input texts, then InitOptions sets each group's checkbox state.
 * Those checkbox setters and the text setters write parsed numbers into Entity or clear its
 * fields. SaveAsync clears inactive groups, runs IsDataReady's checks on the raw input texts and
 * entity values, persists through SaveData under the database lock, then broadcasts the update and
 * navigates back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Core.DAL.DBModel;
using Core.Utility;
using Core.Utility.Services;
using Xamarin.Forms;
using Core.Utility.Messages;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Core.UI.ViewModels
{
    public class NewThresholdViewModel : DetailViewModelBase<ParameterThreshold>
    {
        /// <summary>
        /// Optional link to the list view model; SaveAsync applies the saved Entity to a sensor
        /// through it only when it is non-null.
        /// </summary>
        public ThresholdsViewModel ThresholdsVM { get; set; }
        private string _optionTemperatureTitle;
        private ICommand _optionTemperatureCheckCommand;
        private Color _minTempTextColor;
        private Color _maxTempTextColor;
        /// <summary>
        /// NaN marks a bound with no stored value; InitOptionTemperature overwrites it only when
        /// the stored threshold has that bound.
        /// </summary>
        private double _minimumTemperature = Double.NaN;
        /// <summary>
        /// Raw text exactly as typed, kept even when it does not parse; IsDataReady re-parses this
        /// text rather than relying on Entity alone.
        /// </summary>
        private string _minimumTemperatureInput = string.Empty;
        private double _maximumTemperature = Double.NaN;
        private string _maximumTemperatureInput = string.Empty;

        
        private string _optionStrengthTitle;
        /// <summary>
        /// Stays NaN unless InitOptionStrength finds a stored strength or humidity value to copy
        /// in.
        /// </summary>
        public double _strengthOrHumidity=Double.NaN;
        private string _strengthOrHumidityInput = string.Empty;
        private ICommand _optionStrengthCheckCommand;
        private bool _isOptionTemperatureActive;
        private bool _isOptionStrengthActive;
        private string _buttonText;

        /// <summary>
        /// Passing a threshold opens edit mode and passing null opens create mode. SetAllHeaders
        /// and InitOptions run last because InitOptions reads OriginalEntity, which both branches
        /// assign first.
        /// </summary>
        public NewThresholdViewModel(ParameterThreshold threshold, Page page): base(page)
        {
            if (threshold != null)
            {
                OriginalEntity = threshold;
                // Copies primitive fields from the stored threshold into the editable Entity,
                // leaving OriginalEntity as it was for the later Update call.
                VersusTool<ParameterThreshold, ParameterThreshold >.CopyPrimitiveFields(OriginalEntity,Entity);

                OpenPageFor = DetailPageOpenType.Edit;

                // Assigning through the property setters fills the text boxes and also re-parses
                // the text into Entity; text that parses to the value already held leaves Entity
                // unchanged.
                MinimumTemperature = Entity.LocalTempLimitLowerString;
                MaximumTemperature = Entity.LocalTempLimitUpperString;
                // Engineer and Test apps edit a strength limit; every other app type edits the
                // lower humidity limit through the same text box.
                StrengthOrHumidity =  GlobleValues.App == AppType.Enginner || GlobleValues.App == AppType.Test ? Entity.LocalStrengthLimitString : Entity.HumidityLimitLowerString;



                InitializeToolBar(StringService.GetLocalizedString("new_threshold_title_edit"), false, false, null, false, LineBreakMode.TailTruncation);

                ButtonText = StringService.GetLocalizedString("all_update");
            }
            else
            {
                // The new original shares Entity's UUID, and UUID is the only property set on it
                // here.
                OriginalEntity = new ParameterThreshold
                {
                    UUID = Entity.UUID
                };

                OpenPageFor = DetailPageOpenType.Create;

                InitializeToolBar(StringService.GetLocalizedString("new_threshold_title_new"), false, false, null, false, LineBreakMode.TailTruncation);

                ButtonText = StringService.GetLocalizedString("all_done");
            }
            SetAllHeaders();
            InitOptions();
        }

        /// <summary>
        /// Only an existing demo record is blocked: it posts a view-only toast naming the record
        /// and returns true. Create mode and non-demo records return false.
        /// </summary>
        protected override bool IsDemoOrReadOnly()
        {
            if (OpenPageFor == DetailPageOpenType.Edit && Entity.IsDemo)
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message()
                {
                    Text = string.Format(StringService.GetLocalizedString("all_template_msg_only_for_view"), Entity.Name),
                    Code = MessageCode.TempleteOnlyForView,
                    Type = MessageType.Toast,
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// The strength title defaults to humidity. Engineer and Test apps replace it with an MPa
        /// title under Celsius and a psi title under any other unit, so the unit setting also picks
        /// the strength unit.
        /// </summary>
        private void SetAllHeaders()
        {
            OptionStrengthTitle = StringService.GetLocalizedString("all_humidity_capital");
            if (AppSettingValues.GetUnit() == UnitType.C)
            {
                OptionTemperatureTitle = StringService.GetLocalizedString("all_temperature_c_capital");
                if (GlobleValues.App == AppType.Enginner || GlobleValues.App == AppType.Test)
                {
                    OptionStrengthTitle = StringService.GetLocalizedString("all_strength_mpa_capital");
                    
                }
            }
            else
            {
                OptionTemperatureTitle = StringService.GetLocalizedString("all_temperature_f_capital");
                
                if (GlobleValues.App == AppType.Enginner || GlobleValues.App == AppType.Test)
                {
                    OptionStrengthTitle = StringService.GetLocalizedString("all_strength_psi_capital");
                    
                }
            
            }
        }

        private void InitOptions()
        {
            InitOptionTemperature();
            InitOptionStrength();

            // Temperature is switched on when either stored bound exists; otherwise its flag is
            // not assigned here and keeps its default of false.
            if ((OriginalEntity.LocalTempLimitLower.HasValue) || (OriginalEntity.LocalTempLimitUpper.HasValue))
            {
                IsOptionTemperatureActive = true;
            }

            // The strength flag is always assigned, so a false value runs its setter and nulls the
            // matching Entity field even in create mode.
            if (GlobleValues.App == AppType.Enginner || GlobleValues.App == AppType.Test)
            {
                IsOptionStrengthActive = OriginalEntity.LocalStrengthLimit.HasValue;
            }
            else
            {
                IsOptionStrengthActive = OriginalEntity.HumidityLimitLower.HasValue;
            }
        }

        private void InitOptionTemperature()
        {
            // The checkbox toggles only while CanEdit holds, so a demo record's checkbox state
            // cannot be changed.
            OptionTemperatureCheckCommand = new Command(() => ToggleTemperatureCheck(), () => CanEdit());
            MinTempTextColor = Color.Blue;
            MaxTempTextColor = Color.Red;

            // Copies stored bounds into the NaN-initialised backing fields; an absent bound leaves
            // its field at NaN.
            if (OriginalEntity.TempLimitUpper.HasValue)
            {
                _maximumTemperature= (double)OriginalEntity.LocalTempLimitUpper.Value;
                
            }
            if (OriginalEntity.TempLimitLower.HasValue)
            {
                _minimumTemperature = (double)OriginalEntity.LocalTempLimitLower.Value;
            }

        }
        private void ToggleTemperatureCheck()
        {
            IsOptionTemperatureActive = !IsOptionTemperatureActive;
        }

        public string OptionTemperatureTitle
        {
            get { return _optionTemperatureTitle; }
            set
            {
                _optionTemperatureTitle = value;
                OnPropertyChanged("OptionTemperatureTitle");
            }
        }

        public ICommand OptionTemperatureCheckCommand
        {
            get { return _optionTemperatureCheckCommand; }
            set
            {
                _optionTemperatureCheckCommand = value;
                OnPropertyChanged("OptionTemperatureCheckCommand");
            }
        }

        /// <summary>
        /// Derived from IsOptionTemperatureActive; that setter raises change notifications for this
        /// image and the opacity, so neither needs a setter.
        /// </summary>
        public ImageSource OptionTemperatureCheckImage => IsOptionTemperatureActive ? ImageSource.FromFile("all_checkboxcheckedwhiteicon.png") : ImageSource.FromFile("all_checkboxuncheckedwhiteicon.png");

        public double OptionTemperatureOpacity => IsOptionTemperatureActive ? 1 : 0.5;


        public Color MinTempTextColor
        {
            get { return _minTempTextColor; }
            set
            {
                _minTempTextColor = value;
                OnPropertyChanged("MinTempTextColor");
            }
        }

        public Color MaxTempTextColor
        {
            get { return _maxTempTextColor; }
            set
            {
                _maxTempTextColor = value;
                OnPropertyChanged("MaxTempTextColor");
            }
        }

        /// <summary>
        /// Always keeps the typed text. Only when it parses (invariant culture, any number style)
        /// to a value different from LocalTempLimitLower does the setter write Entity, replace the
        /// text with Entity's formatted string and re-evaluate commands. Example: typing "5" while
        /// the bound is null stores 5 and shows LocalTempLimitLowerString; typing "abc" keeps "abc"
        /// and leaves Entity as it was. The change notification fires in every case.
        /// </summary>
        public string MinimumTemperature
        {
            get { return _minimumTemperatureInput; }
            set
            {
                _minimumTemperatureInput = value;
                double temperature = 0;
                if ((value != null) && double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out temperature))
                {
                    if (!Entity.LocalTempLimitLower.Equals(temperature))
                    {
                        Entity.LocalTempLimitLower = temperature;
                        _minimumTemperatureInput = Entity.LocalTempLimitLowerString;
                        ReEvaluateExecutionOfCommands();
                    }
                }

                OnPropertyChanged("MinimumTemperature");
            }
        }

        /// <summary>
        /// Same parse-and-write flow as MinimumTemperature, targeting the upper bound.
        /// </summary>
        public string MaximumTemperature
        {
            get { return _maximumTemperatureInput; }
            set
            {
                _maximumTemperatureInput = value;
                double temperature = 0;
                if ((value != null) && double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out temperature))
                {
                    if (!Entity.LocalTempLimitUpper.Equals(temperature))
                    {
                        Entity.LocalTempLimitUpper = temperature;
                        _maximumTemperatureInput = Entity.LocalTempLimitUpperString;
                        ReEvaluateExecutionOfCommands();
                    }
                }

                OnPropertyChanged("MaximumTemperature");
            }
        }

        /// <summary>
        /// Same parse-and-write flow as the temperature setters, targeting LocalStrengthLimit in
        /// Engineer and Test apps and HumidityLimitLower elsewhere. Unlike those setters, commands
        /// are re-evaluated after any successful parse, even when the value is unchanged.
        /// </summary>
        public string StrengthOrHumidity
        {
            get { return _strengthOrHumidityInput; }
            set
            {
                _strengthOrHumidityInput = value;
                double strengthOrHumidity = 0;
                if (value!=null && double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out strengthOrHumidity))
                {
                    if (GlobleValues.App == AppType.Enginner || GlobleValues.App == AppType.Test)
                    {
                        if (!Entity.LocalStrengthLimit.Equals(strengthOrHumidity))
                        {
                            Entity.LocalStrengthLimit = strengthOrHumidity;
                            _strengthOrHumidityInput = Entity.LocalStrengthLimitString;
                        }

                    }
                    else
                    {
                        if (!Entity.HumidityLimitLower.Equals(strengthOrHumidity))
                        {
                            Entity.HumidityLimitLower = strengthOrHumidity;
                            _strengthOrHumidityInput = Entity.HumidityLimitLowerString;
                        }
                    }
                    ReEvaluateExecutionOfCommands();
                }
                OnPropertyChanged("StrengthOrHumidity");
            }
        }

        /// <summary>
        /// The toggle is guarded by CanEdit like the temperature one. The backing field takes the
        /// stored strength or humidity value when one exists and otherwise stays NaN.
        /// </summary>
        private void InitOptionStrength()
        {
            OptionStrengthCheckCommand = new Command(() => IsOptionStrengthActive = !IsOptionStrengthActive, () => CanEdit());
                if (GlobleValues.App == AppType.Enginner || GlobleValues.App == AppType.Test)
                {
                    if (OriginalEntity.StrengthLimit.HasValue)
                    {
                        _strengthOrHumidity = (double)OriginalEntity.LocalStrengthLimit.Value;
                        
                    }

                }
                else
                {
                    if (OriginalEntity.HumidityLimitLower.HasValue)
                    {
                        _strengthOrHumidity = (double) OriginalEntity.HumidityLimitLower.Value;
                    
                    }

                    
                }

        }


        public string OptionStrengthTitle
        {
            get { return _optionStrengthTitle; }
            set
            {
                _optionStrengthTitle = value;
                OnPropertyChanged("OptionStrengthTitle");
            }
        }

        public ICommand OptionStrengthCheckCommand
        {
            get { return _optionStrengthCheckCommand; }
            set
            {
                _optionStrengthCheckCommand = value;
                OnPropertyChanged("OptionStrengthCheckCommand");
            }
        }
        /// <summary>
        /// Turning the group off nulls both stored temperature bounds. Turning it on re-runs the
        /// text setters on the current input so that valid text is written back into Entity, then
        /// blanks any box whose Local bound is still null. Example: input "abc" with no stored
        /// lower bound becomes an empty box on enabling. The image and opacity notifications keep
        /// the checkbox icon and dimming in step.
        /// </summary>
        public bool IsOptionTemperatureActive
        {
            get { return _isOptionTemperatureActive; }
            set
            {
                _isOptionTemperatureActive = value;
                OnPropertyChanged(nameof(IsOptionTemperatureActive));
                OnPropertyChanged(nameof(OptionTemperatureCheckImage));
                OnPropertyChanged(nameof(OptionTemperatureOpacity));
                if (!value)
                {
                    Entity.TempLimitUpper = null;
                    Entity.TempLimitLower = null;
                }
                else
                {
                   
                    MinimumTemperature = _minimumTemperatureInput;
                    MaximumTemperature = _maximumTemperatureInput;
                    if (Entity.LocalTempLimitLower==null)
                    {
                        MinimumTemperature = string.Empty;
                    }
                    if (Entity.LocalTempLimitUpper == null)
                    {
                        MaximumTemperature = string.Empty;
                    }
                    
                }
                ReEvaluateExecutionOfCommands();
            }
        }
        /// <summary>
        /// Mirrors the temperature flag for the single limit. Off nulls StrengthLimit in Engineer
        /// and Test apps or HumidityLimitLower elsewhere; on re-parses the current text and blanks
        /// it when the matching field is still null.
        /// </summary>
        public bool IsOptionStrengthActive
        {
            get { return _isOptionStrengthActive; }
            set
            {
                _isOptionStrengthActive = value;
                OnPropertyChanged(nameof(IsOptionStrengthActive));
                OnPropertyChanged(nameof(OptionStrengthCheckImage));
                OnPropertyChanged(nameof(OptionStrengthOpacity));
                if (!value)
                {
                    if (GlobleValues.App == AppType.Enginner || GlobleValues.App == AppType.Test)
                    {
                        Entity.StrengthLimit = null;
                    }
                    else
                    {
                        Entity.HumidityLimitLower = null;
                    }
                }
                else
                {
                    StrengthOrHumidity = _strengthOrHumidityInput;
                    if (GlobleValues.App == AppType.Enginner || GlobleValues.App == AppType.Test)
                    {
                        if (Entity.LocalStrengthLimit == null)
                        {
                            StrengthOrHumidity = string.Empty;
                        }
                    }
                    else
                    {
                        if (Entity.HumidityLimitLower == null)
                        {
                            StrengthOrHumidity = string.Empty;
                        }
                    }
                    
                }
                ReEvaluateExecutionOfCommands();
            }
        }

        /// <summary>
        /// Derived like the temperature checkbox image; IsOptionStrengthActive's setter raises its
        /// change notification.
        /// </summary>
        public ImageSource OptionStrengthCheckImage => IsOptionStrengthActive ? ImageSource.FromFile("all_checkboxcheckedwhiteicon.png") : ImageSource.FromFile("all_checkboxuncheckedwhiteicon.png");

        public double OptionStrengthOpacity => IsOptionStrengthActive ? 1 : 0.5;

        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                OnPropertyChanged("ButtonText");
            }
        }
        
        /// <summary>
        /// Demo records are never editable, whatever the base class allows; both checkbox commands
        /// use this as their can-execute test.
        /// </summary>
        public override bool CanEdit()
        {
            return (!Entity.IsDemo) && base.CanEdit();
        }
        /// <summary>
        /// Hides the keyboard first. For an editable record with changes it asks for confirmation
        /// before leaving; confirming sets OpenPageFor to View and navigates back without saving.
        /// Otherwise the base class handles back navigation.
        /// </summary>
        public override async void BackButtonPressed(object obj)
        {
            
                ServiceLocator.GetService<IKeyboardHelper>().HideKeyboard();
            if ((!Entity.IsDemo) && CanEdit() && IsEntityValuesChanged())
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message()
                {
                    Type = MessageType.AskAlert,
                    Text = StringService.GetLocalizedString("all_msg_unsaved"),
                    ConfirmAction = async () =>
                    {
                        OpenPageFor = DetailPageOpenType.View;
                        ServiceLocator.GetService<INavigationService>().GoBack();

                    }
                });
            }
            else
            {
                base.BackButtonPressed(obj);
            }
        }
        /// <summary>
        /// Create mode inserts Entity; every other mode updates it against OriginalEntity. The DAL
        /// call runs inside ThreadResourceManager.DBLocker so it never overlaps other code holding
        /// that lock, and its boolean result is returned as is.
        /// </summary>
        public bool SaveData()
        {
            var result = false;

            lock (ThreadResourceManager.DBLocker)
            {
                if (OpenPageFor == DetailPageOpenType.Create)
                {
                    result = DalServiceManager.Add(Entity);
                }
                else result = DalServiceManager.Update(Entity,OriginalEntity);
            }

            return result;
        }

        /// <summary>
        /// Inactive groups are cleared before validation so their values are not saved. Here only
        /// StrengthLimit is cleared for Engineer and Test apps; for humidity, the checkbox setter
        /// is what nulls HumidityLimitLower.
        /// </summary>
        public override async Task SaveAsync()
        {
            
            if (!IsOptionTemperatureActive)
            {
                Entity.TempLimitLower = null;
                Entity.TempLimitUpper = null;
            }

            if (!IsOptionStrengthActive && (GlobleValues.App == AppType.Enginner || GlobleValues.App == AppType.Test))
            {
                Entity.StrengthLimit = null;

            }
            // Each validation failure posts its own toast, so this just returns and the page stays
            // open.
            if (! await IsDataReady())
            {
                return;
            }
            // On success it broadcasts "i_update_data" with a null payload and shows an add or
            // update message by mode. It then applies the threshold to a sensor when ThresholdsVM
            // is set and navigates back. On failure it shows a save error and stays on the page.
            if (SaveData())
            {
                MessagingCenter.Send<object, object>(this, "i_update_data", null);
                if (OpenPageFor == DetailPageOpenType.Create)
                {
                    MessagingCenter.Send<object, Message>(this, "message", new Message()
                    {
                        Type = MessageType.Info,
                        Text = StringService.GetLocalizedString("new_threshold_add_success"),
                    });
                }
                else
                {
                    MessagingCenter.Send<object, Message>(this, "message", new Message()
                    {
                        Type = MessageType.Info,
                        Text = StringService.GetLocalizedString("new_threshold_update_success"),
                    });
                }
                if (OpenPageFor != DetailPageOpenType.View && ThresholdsVM!=null)
                {
                    ThresholdsVM.ApplyThresholdToSensor(Entity);
                }
                ServiceLocator.GetService<INavigationService>().GoBack();
            }
            else
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message()
                {
                    Type = MessageType.Error,
                    Text = StringService.GetLocalizedString("all_save_fail"),
                });
            }
        }

        public override void OnPageDisAppearing()
        {
            base.OnPageDisAppearing();
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, each posting its own toast:
        /// at least one group is active; both temperature texts parse; the stored lower bound is
        /// above -40; the stored upper bound is at most 80; lower is below upper; then the strength
        /// or humidity text parses and falls in range. Example: a lower bound of -40 fails and
        /// -39.9 passes; lower 20 with upper 20 fails the ordering check.
        /// </summary>
        private async Task<bool> IsDataReady()
        {
            
            if (!(IsOptionTemperatureActive) && !IsOptionStrengthActive)
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message()
                {
                    Text = StringService.GetLocalizedString("new_threshold_warn_set_limit"),
                    Code = MessageCode.NewThresholdSetLimit,
                    Type = MessageType.Toast
                });
                    return false;
            }

            

            string msg = null;

            if (IsOptionTemperatureActive)
            {
                if (!double.TryParse(_minimumTemperatureInput, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
                {
                    MessagingCenter.Send<object, Message>(this, "message", new Message()
                    {
                        Text = StringService.GetLocalizedString("new_threshold_warn_empty_minimumtemp"),
                        Code = MessageCode.NewThresholdEmptyMininumTemperature,
                        Type = MessageType.Toast
                    });

                    return false;

                }
                if (!double.TryParse(_maximumTemperatureInput, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
                {
                    MessagingCenter.Send<object, Message>(this, "message", new Message()
                    {
                        Text = StringService.GetLocalizedString("new_threshold_warn_empty_maximumtemp"),
                        Code = MessageCode.NewThresholdEmptyMaxmumTemperature,
                        Type = MessageType.Toast
                    });

                    return false;

                }
                // These compare the stored TempLimitLower and TempLimitUpper. A null bound makes
                // each lifted comparison false, so a null bound passes all three checks.
                if (Entity.TempLimitLower <= -40)
                {
                    msg = AppSettingValues.GetUnit() == UnitType.C ?
                        StringService.GetLocalizedString("new_threshold_warn_Minimum_temperature_c") :
                    StringService.GetLocalizedString("new_threshold_warn_Minimum_temperature_f");
                    MessagingCenter.Send<object, Message>(this, "message", new Message()
                    {
                        Text = msg,
                        Code = MessageCode.NewThresholdMininumTemperature,
                        Type = MessageType.Toast
                    });

                    return false;

                }

                if (Entity.TempLimitUpper > 80)
                {
                    msg = AppSettingValues.GetUnit() == UnitType.C ?
                        StringService.GetLocalizedString("new_threshold_warn_Maximum_temperature_c") :
                    StringService.GetLocalizedString("new_threshold_warn_Maximum_temperature_f");
                    MessagingCenter.Send<object, Message>(this, "message", new Message()
                    {
                        Text = msg,
                        Code = MessageCode.NewThresholdMaxmumTemperature,
                        Type = MessageType.Toast
                    });
                    return false;

                }

                if (Entity.TempLimitLower >= Entity.TempLimitUpper)
                {
                    MessagingCenter.Send<object, Message>(this, "message", new Message() { Text = StringService.GetLocalizedString("new_threshold_warn_Maximum_lessOrequal_Minimum_temperature_c"), Code = MessageCode.NewThresholdTemperatureLimitInvalid, Type = MessageType.Toast });
                    return false;

                }

            }

            if (IsOptionStrengthActive)
            {
                // The message is picked before the parse check because that one empty-input check
                // serves both app types.
                msg = GlobleValues.App == AppType.Enginner || GlobleValues.App == AppType.Test ? StringService.GetLocalizedString("new_threshold_warn_empty_strength") : StringService.GetLocalizedString("new_threshold_warn_empty_humidity");
                if (!double.TryParse(_strengthOrHumidityInput, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
                {
                    MessagingCenter.Send<object, Message>(this, "message", new Message()
                    {
                        Text = msg,
                        Code = MessageCode.NewThresholdEmptyLimit,
                        Type = MessageType.Toast
                    });
                    return false;

                }
                if (GlobleValues.App == AppType.Enginner || GlobleValues.App == AppType.Test)
                {
                    // The Celsius setting checks strength in MPa, 0 to 100 after Math.Round, which
                    // rounds halves to even: 100.5 rounds to 100 and passes, while 100.6 rounds to
                    // 101 and fails. A unit that is neither C nor F gets no range check.
                    if (AppSettingValues.GetUnit() == UnitType.C)
                    {
                        double strength = (double)Entity.LocalStrengthLimit.Value;
                        if (strength < 0 || Math.Round(strength) > 100)
                        {
                            msg = StringService.GetLocalizedString("new_threshold_warn_strength_invalid_mpa");
                             MessagingCenter.Send<object, Message>(this, "message", new Message()
                            {
                                Text = msg,
                                Code = MessageCode.NewThresholdStrengthInvalidMpa,
                                Type = MessageType.Toast,
                            });
                            return false;
                        }
                    }
                    else if (AppSettingValues.GetUnit() == UnitType.F)
                    {
                        // The psi range compares the unrounded value with 0 and 14504, both bounds
                        // inclusive.
                        if (Entity.LocalStrengthLimit < 0 || Entity.LocalStrengthLimit > 14504)
                        {

                            msg = StringService.GetLocalizedString("new_threshold_warn_strength_invalid_psi");
                            MessagingCenter.Send<object, Message>(this, "message", new Message()
                            {
                                Text = msg,
                                Code = MessageCode.NewThresholdStrengthInvalidPsi,
                                Type = MessageType.Toast,
                            });
                            return false;
                        }
                    }
                }
                else
                {
                    // Humidity uses the same rounded 0 to 100 rule as strength in MPa.
                    double humidity = (double)Entity.HumidityLimitLower.Value;
                    if ((humidity < 0) || (Math.Round(humidity) > 100))
                    {
                         msg = StringService.GetLocalizedString("new_threshold_warn_humidity_invalid");
                        MessagingCenter.Send<object, Message>(this, "message", new Message()
                        {
                            Text = msg,
                            Code = MessageCode.NewThresholdHumidityInvalid,
                            Type = MessageType.Toast
                        });
                        return false;
                    }
                }
                
            }

            return true;
        }
    }
}
