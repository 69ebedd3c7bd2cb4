/*
 * An in-memory concrete mix record. It holds the curve coefficients A and B, the temperatures
 * Datum and T, and Q, along with location, plant and producer text. Method stores "a" or "b", and
 * MethodType maps these to the two maturity methods. Localize converts stored metric values to US
 * units when the app setting is US, and Delocalize converts them back before saving; both leave
 * values unchanged in metric mode, and neither touches Q. A is converted before B in both
 * directions, so the A conversion receives B in whatever unit B holds at that moment: metric
 * during Localize and US during Delocalize. The String properties format the values for display.
 */
using Core.DAL.DBModel;
using Core.Utility;
using Core.Utility.Services;
using System;

namespace Core.UI.Models
{
    public class LocalConcreteMix : IEntity, IConcreteMix, IEntityWithImage
    {
        public string Name { get; set; }

        /// <summary>
        /// Each new instance gets a fresh random UUID unless one is assigned.
        /// </summary>
        public string UUID { get; set; } = System.Guid.NewGuid().ToString();
        public bool IsDeleted { get; set; } = false;

        public long CreatedAt { get; set; }

        public long EditedAt { get; set; }

        public long DeletedAt { get; set; }

        /// <summary>
        /// "a" reads as TimeTemperatureFactor through MethodType, so new mixes default to that
        /// method.
        /// </summary>
        public string Method { get; set; } = "a";
        public string CompanyUUID { get; set; } = "";

        public string CalibrationsString { get; set; } = "[]";

        public double? A { get; set; }

        public double? B { get; set; }

        public double? Datum { get; set; }

        public double? T { get; set; }

        public double? Q { get; set; }

        public bool IsDemo { get; set; } = false;

        public string  ImageLink { get; set; }
        public LocalImage Image { get; set; }

        public string Country { get; set; }

        public string State { get; set; }

        public string City { get; set; }

        public string Note { get; set; }

        public string Plant { get; set; }

        public string Producer { get; set; }
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;
            if (obj == null || GetType() != obj.GetType())
                return false;
            LocalConcreteMix equalObj = (LocalConcreteMix)obj;
            return string.Equals(UUID, equalObj.UUID);
        }


        /// <summary>
        /// Any Method value other than "b", for example "a" or "x", reads as TimeTemperatureFactor.
        /// The setter only ever writes "a" or "b".
        /// </summary>
        public MethodType MethodType
        {
            get
            {
                if (this.Method.Equals("b"))
                {
                    return MethodType.EquivalentAge;
                }
                else
                {
                    return MethodType.TimeTemperatureFactor;
                }
            }
            set
            {
                if (value == MethodType.EquivalentAge)
                {
                    this.Method = "b";
                }
                else
                {
                    this.Method = "a";
                }
            }
        }

        public string MethodName
        {
            get
            {
                if (MethodType == MethodType.EquivalentAge)
                {
                    return StringService.GetLocalizedString("new_mix_ea_title");
                }
                else
                {
                    return StringService.GetLocalizedString("new_mix_ttf_title");
                }
            }
        }

        public string LastUpdateString
        {
            get
            {
                // The localized label is followed by a relative time computed from EditedAt.
                return StringService.GetLocalizedString("all_lastupdated") + DateTimeTool.GetTimeDifferenceString(EditedAt);
            }
        }

        #region Localization
        public void Localize()
        {
            LocalizeA();
            LocalizeB();
            LocalizeT();
            LocalizeDatum();
        }

        public void Delocalize()
        {
            DelocalizeA();
            DelocalizeB();
            DelocalizeT();
            DelocalizeDatum();
        }

        private void LocalizeA()
        {
            // If A or B is missing or NaN, A becomes NaN, even in metric mode. For example, A = 10
            // with B null leaves A as NaN, and AString then shows the NaN text.
            if (!A.HasValue || !B.HasValue || double.IsNaN(A.Value) || double.IsNaN(B.Value))
            {
                A = double.NaN;
                return;
            }

            var a = A.Value; var b = B.Value;

            if (AppSettingValues.GetUnit() == UnitType.UsUnit)
            {
                // Under the time-temperature-factor method the A conversion also needs B. Under
                // equivalent age, A converts like a plain strength from MPa to psi.
                if (MethodType == MethodType.TimeTemperatureFactor)
                {
                    A = Equation.ConvertAMpaToApsi(a, b);
                }
                else
                {
                    A = Equation.ConvertMpaToPsi(a);
                }
            }
        }

        private void DelocalizeA()
        {
            // A missing A is left null. In metric mode A is returned unchanged.
            if (!A.HasValue)
                return;

            var a = A.Value;
            if (AppSettingValues.GetUnit() == UnitType.UsUnit)
            {
                if (MethodType == MethodType.TimeTemperatureFactor)
                {
                    // With a time-temperature-factor mix and no B, A keeps its US value.
                    if (B.HasValue)
                        A = Equation.ConvertApsiToAMPa(a, B.Value);
                }
                else
                {
                    A = Equation.ConvertPsiToMpa(a);
                }

            }

        }

        private void LocalizeB()
        {
            // As with A, a missing or NaN B becomes NaN whatever the unit setting.
            if (!B.HasValue || double.IsNaN(B.Value))
            {
                B = double.NaN;
                return;
            }
            if (AppSettingValues.GetUnit() == UnitType.UsUnit)
            {
                if (B.HasValue)
                    B = Equation.ConvertBMPatoBpsi(B.Value);
            }
        }

        private void DelocalizeB()
        {
            // B is converted back only from US units. A null B stays null.
            if (!B.HasValue || AppSettingValues.GetUnit() == UnitType.MetricUnit)
                return;
            B = Equation.ConvertBpsitoBMPa(B.Value);
        }

        public void LocalizeT()
        {
            // In metric mode T is left as it is. In US mode a present T is converted from Celsius
            // to Fahrenheit, and a null T stays null.
            if (AppSettingValues.GetUnit() == UnitType.MetricUnit)
            {
                T = T == null ? null : T;
            }
            else
            {
                if (T.HasValue)
                    T = Equation.ConvertCelsiusToFahrenheit(T.Value);
            }
        }

        public void DelocalizeT()
        {
            if (!T.HasValue || AppSettingValues.GetUnit() == UnitType.MetricUnit)
                return;
            T = Equation.ConvertFahrenheitToCelsius(T.Value);
        }

        /// <summary>
        /// Datum follows the same rule as T: unchanged in metric mode, converted from Celsius to
        /// Fahrenheit in US mode when present.
        /// </summary>
        public void LocalizeDatum()
        {
            if (AppSettingValues.GetUnit() == UnitType.MetricUnit)
            {
                Datum = Datum == null ? null : Datum;
            }
            else
            {
                if (Datum.HasValue)
                    Datum = Equation.ConvertCelsiusToFahrenheit(Datum.Value);
            }
        }

        public void DelocalizeDatum()
        {
            if (!Datum.HasValue || AppSettingValues.GetUnit() == UnitType.MetricUnit)
                return;
            Datum = Equation.ConvertFahrenheitToCelsius(Datum.Value);
        }
        #endregion

        #region Strings

        /// <summary>
        /// Null gives null. NaN or infinity gives the NaN text instead of null, so a mix that went
        /// through LocalizeA without B still shows a marker. Other values are formatted in the
        /// current culture.
        /// </summary>
        public string AString
        {
            get
            {
                if (A == null)
                    return null;
                var d = A.Value;
                if (double.IsNaN(d) || double.IsInfinity(d))
                    return double.NaN.ToString();
                return A.Value.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        public string BString
        {
            get
            {
                if (B == null)
                    return null;
                var d = B.Value;
                if (double.IsNaN(d) || double.IsInfinity(d))
                    return double.NaN.ToString();
                return B.Value.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        public string TString
        {
            get
            {
                // Unlike AString and BString, a non-finite T gives null, so nothing is shown.
                if (!T.HasValue || double.IsNaN(T.Value) || double.IsInfinity(T.Value))
                    return null;
                return T.Value.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        public string QString
        {
            // Q is never converted and has no NaN check. Only null maps to null.
            get
            {
                if (Q == null)
                    return null;
                return Q.Value.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        public string DatumString
        {
            get
            {
                if (!Datum.HasValue || double.IsNaN(Datum.Value) || double.IsInfinity(Datum.Value))
                    return null;
                return Datum.Value.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
        }
        #endregion
    }
}
