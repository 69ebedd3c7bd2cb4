/*
 * Code-behind for a list row with a title and a right-aligned switch; it exposes an IsToggled
 * bindable property of type bool that defaults to false.
 */
using System;
using Xamarin.Forms;

namespace Core.Utility.Custom
{
    public partial class SwitchCell : CustomViewCell
    {
        public SwitchCell()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
            }
        }

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }

        }

        /// <summary>
        /// Created with two-way mode, so a binding on IsToggled writes changes back to its source
        /// unless the binding sets another mode.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty
            = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(SwitchCell), default(bool), BindingMode.TwoWay);
    }
}
