/*
 * Modal page for editing a sensor's settings, shown as a table whose contents are bound to
 * NewSensorViewModel. The parameterless constructor builds the table and removes cells from its
 * third section according to app type and environment. The other two constructors chain to it and
 * then create the view model, either from a device and section or from a stored sensor. The third
 * section is kept in a field so it can be detached and re-attached as optional settings are
 * toggled. Taps, the back button and leaving the page are all passed on to the view model.
 */
namespace Core.UI.Views
{
    using System;
    using Core.BLE.Models;
    using Core.DAL.DBModel;
    using Core.UI.ViewModels;
    using Core.Utility;
    using Core.Utility.Custom;
    using Core.Utility.Pages;
    using Core.Utility.Properties;
    using Core.Utility.Services;
    using Xamarin.Forms;

    public partial class NewSensorTestingPage : ModalContentPage
    {
        /// <summary>
        /// Keeps a reference to the third root section even while it is detached from the table, so
        /// Handle_Optional_Tapped can add it back and cell removals made while detached carry over.
        /// </summary>
        private TableSection optionalSettingsSection;

        public NewSensorTestingPage()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception)
            {
                throw;
            }

            // Index 2 means the XAML must declare at least three root sections.
            this.optionalSettingsSection = this.SensorTable.Root [2];

            // Calibration builds drop the mix calibration cell, and the "Production" environment
            // drops the sensor start time cell; both changes are made before any view model
            // exists.
            if (GlobleValues.App == AppType.Calibration)
                this.optionalSettingsSection.Remove(this.MixCalibrationCell);

            if (AppProperties.Instance().Environment == "Production")
                this.optionalSettingsSection.Remove(this.SensorStartTimeCell);
        }

        public NewSensorTestingPage(SmartSensorDevice device, Section section) : this()
        {
            //Set Model for Section input View
            this.ViewModel = new NewSensorViewModel(this, device, section);

            this.BindingContext = this.ViewModel;

            this.Title = this.ViewModel.HeaderText;

            // When built from a device, the optional settings start hidden until the optional row
            // is tapped; the sensor-based constructor leaves them in place.
            this.SensorTable.Root.Remove(this.optionalSettingsSection);

            if (GlobleValues.App == AppType.Calibration)
            {
                this.AddActivationStatusCell();
            }

            // Must run after ViewModel is assigned, because it reads IsLogIntervalAvaiable from
            // it.
            this.ToggleLogIntervalCellVisibility();
        }

        public NewSensorTestingPage(Sensor sensor) : this()
        {
            //Set Model for Section input View
            this.ViewModel = new NewSensorViewModel(this, sensor);

            this.BindingContext = this.ViewModel;

            this.Title = this.ViewModel.HeaderText;

            this.ToggleLogIntervalCellVisibility();
        }

        public NewSensorViewModel ViewModel { get; private set; }

        private void ToggleLogIntervalCellVisibility()
        {
            // Outside calibration builds, the log interval cell is removed when the view model
            // reports it unavailable; calibration builds always keep it.
            if (GlobleValues.App != AppType.Calibration)
            {
                if (!this.ViewModel.IsLogIntervalAvaiable)
                {
                    this.optionalSettingsSection.Remove(this.LogIntervalCell);
                }
            }
        }

        private void AddActivationStatusCell()
        {
            var textLabel = new Label
                                {
                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                    HorizontalOptions = LayoutOptions.Start,
                                };

            // Binds by property name against the BindingContext, which the calling constructor has
            // already set to the view model.
            textLabel.SetBinding(Label.FormattedTextProperty, nameof(this.ViewModel.ActivationStatusText));

            var stackLayout = new StackLayout
                                  {
                                      HorizontalOptions = LayoutOptions.Fill,
                                      VerticalOptions = LayoutOptions.Center,
                                  };

            Grid.SetColumn(stackLayout, 0);
            stackLayout.Children.Add(textLabel);

            var gridLayout = new Grid
                                 {
                                     Padding = new Thickness(16, 8),
                                     ColumnSpacing = 0,
                                 };

            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridLayout.Children.Add(stackLayout);

            var animationCell = new ViewCell
                                    {
                                        Height = 72,
                                        View = gridLayout
                                    };

            // Appends the status cell to the end of the first section.
            this.SensorTable.Root[0].Add(animationCell);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page is not popped automatically and
            // the view model decides what happens.
            this.ViewModel.BackButtonPressed(this);
            return true;
        }

        void Handle_Optional_Tapped(object sender, EventArgs e)
        {
            // The command runs first so IsOptionalSettingsVisible already holds the new state when
            // the section is added or removed below.
            this.ViewModel.OpenOptionalSettings.Execute(sender);

            if (!this.ViewModel.IsOptionalSettingsVisible)
            {
                if (this.optionalSettingsSection != null)
                    this.SensorTable.Root.Remove(this.optionalSettingsSection);
            }
            else
            {
                // The Contains check stops the same section from being added twice.
                if ((this.optionalSettingsSection != null)
                    && !this.SensorTable.Root.Contains(this.optionalSettingsSection))
                    this.SensorTable.Root.Add(this.optionalSettingsSection);
            }
        }

        void Handle_PouringTime_Tapped(object sender, EventArgs e)
        {
            // CanExecute is checked with null, while Execute receives the tapped cell.
            if (this.ViewModel.PickPouringTimeCommand.CanExecute(null))
            {
                this.ViewModel.PickPouringTimeCommand.Execute(sender);
            }
        }

        void Handle_Mix_Tapped(object sender, EventArgs e)
        {
            if (this.ViewModel.PickMixCommand.CanExecute(null))
            {
                this.ViewModel.PickMixCommand.Execute(sender);
            }
        }

        void Handle_Threshold_Tapped(object sender, EventArgs e)
        {
            if (this.ViewModel.PickThresholdCommand.CanExecute(null))
            {
                this.ViewModel.PickThresholdCommand.Execute(sender);
            }
        }

        void Handle_Photo_Tapped(object sender, EventArgs e)
        {
            this.ViewModel.PhotoAction.Execute(sender);
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // After a create whose data was saved, leaving this page also makes the navigation
            // service go back one more step.
            if (this.ViewModel.OpenPageFor == DetailPageOpenType.Create && this.ViewModel.IsDataSaved)
            {
                await ServiceLocator.GetService<INavigationService>().GoBack();
            }
        }
    }
}
