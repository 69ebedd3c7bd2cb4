/*
 * Threshold row whose subtitle is a coloured FormattedString. It shows the lower temperature
 * limit, a dash, the upper limit and the temperature unit, followed by either the strength limit
 * or the lower humidity limit with its unit. The app type decides which second value appears, and
 * the C/F setting decides the unit labels.
 */
using Core.DAL.DBModel;
using Core.Utility;
using System;
using Xamarin.Forms;

namespace Core.UI.Models
{
    public class ParameterThresholdCell : ImpEntityCellBase<ParameterThreshold>
    {
        public override void SetValues()
        {
            base.SetValues();

            // A new FormattedString is built on each call, so repeated SetValues runs do not
            // append duplicate spans.
            Subtitle = new FormattedString();
            Subtitle.Spans.Add(new Span()
            {
                Text = DBEntity.LocalTempLimitLowerString,
                ForegroundColor = Color.FromHex("#2196F3")
            });

            Subtitle.Spans.Add(new Span()
            {
                Text = " - ",
                ForegroundColor = Color.Black
            });

            Subtitle.Spans.Add(new Span()
            {
                Text = DBEntity.LocalTempLimitUpperString,
                ForegroundColor = Color.Red
            });

            // The unit label is skipped when the upper limit reads "n/a". Lower 10 and upper 30
            // give "10 - 30" plus the unit, while a missing upper limit gives "10 - n/a".
            if (!"n/a".Equals(DBEntity.LocalTempLimitUpperString))
            {
                Subtitle.Spans.Add(new Span()
                {
                    Text = AppSettingValues.GetUnit() == UnitType.C ? " " + Core.Utility.Services.StringService.GetLocalizedString("all_c_uppercase") : " " + Core.Utility.Services.StringService.GetLocalizedString("all_f_uppercase"),
                    ForegroundColor = Color.Gray
                });
            }

            // Four spaces separate the temperature range from the second value.
            Subtitle.Spans.Add(new Span()
            {
                Text = "    " + ((GlobleValues.App == AppType.Lannelor || GlobleValues.App == AppType.Pelvenia) ? DBEntity.LocalStrengthLimitString : DBEntity.HumidityLimitLowerString),
                ForegroundColor = Color.Gray
            });


            if (GlobleValues.App == AppType.Lannelor || GlobleValues.App == AppType.Pelvenia)
            {
                if (!"n/a".Equals(DBEntity.LocalStrengthLimitString))
                {
                    // The strength unit follows the temperature setting: Celsius pairs with the
                    // MPa label, anything else with psi.
                    Subtitle.Spans.Add(new Span()
                    {
                        Text = AppSettingValues.GetUnit() == UnitType.C ? " " + Core.Utility.Services.StringService.GetLocalizedString("all_mpa_uppercase") : " " + Core.Utility.Services.StringService.GetLocalizedString("all_psi_uppercase"),
                        ForegroundColor = Color.Gray
                    });
                }

            }
            else
            {
                // The percent sign is added only when a lower humidity limit exists.
                if (!"n/a".Equals(DBEntity.HumidityLimitLowerString))
                {
                    Subtitle.Spans.Add(new Span()
                    {
                        Text = " %",
                        ForegroundColor = Color.Gray
                    });
                }
            }


            LeftImage = ResourceManager.GetIconOfThreshold();
            RightImage = ResourceManager.GetIconOf3dotMenu();
            AspectRatio = Aspect.AspectFill; //fills the view and keeps aspect ratio, clipping what does not fit
        }

    }
}
