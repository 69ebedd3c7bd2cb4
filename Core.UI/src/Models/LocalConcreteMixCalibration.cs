/*
 * Holds one calibration point of a mix, pairing a strength with a maturity value. Localize
 * converts metric values for display when the app setting is US, and Delocalize converts them
 * back. Strength always converts between MPa and psi. Maturity converts only when the owning mix
 * uses the time-temperature-factor method, so Mix must be set before maturity is converted. The
 * string properties give fixed two-decimal invariant text, unlike the mix's current-culture
 * strings.
 */
using Core.Authentication.Model;
using Core.DAL;
using Core.DAL.DBModel;
using Core.Utility;
using Core.Utility.Services;
using System;
using System.Globalization;

namespace Core.UI.Models
{
    public class LocalConcreteMixCalibration : IEntity
    {
        
        public string UUID { get; set; }

        public string Name { get; set; }

        public bool IsDeleted { get; set; }

        public long CreatedAt { get; set; }

        public long EditedAt { get; set; }

        public long DeletedAt { get; set; }
        public double? Strength { get; set; }
        public double? Maturity { get; set; }

        public LocalConcreteMix Mix { get; set; }

        /// <summary>
        /// The method is read from Mix on every access, so a null Mix throws here, and changing the
        /// mix's method changes how maturity converts.
        /// </summary>
        public MethodType Method
        {
            get
            {
                return Mix.MethodType;
            }
        }

        #region Localization

        public void Localize()
        {
            LocalizeStrength();
            LocalizeMaturity();
        }

        public void Delocalize()
        {
            DelocalizeStrength();
            DelocalizeMaturity();
        }

        public void LocalizeStrength()
        {
            if (!Strength.HasValue)
                return;
            // For example, a strength of 30 in US mode goes through ConvertMpaToPsi. In metric
            // mode it stays 30.
            if (AppSettingValues.GetUnit() == UnitType.UsUnit)
            {
                Strength = Equation.ConvertMpaToPsi(Strength.Value);
            }
        }

        public void LocalizeMaturity()
        {
            if (!Maturity.HasValue)
                return;
            // Equivalent-age maturity is left unchanged in both directions. Only
            // time-temperature-factor maturity goes through the Celsius/Fahrenheit maturity
            // conversion.
            if (AppSettingValues.GetUnit() == UnitType.UsUnit && Method == MethodType.TimeTemperatureFactor)
            {
                Maturity = Equation.ConvertMaturityCelsiusToFahrenheit(Maturity.Value);
            }
        }

        public void DelocalizeStrength()
        {
            if (!Strength.HasValue)
                return;
            if (AppSettingValues.GetUnit() == UnitType.UsUnit)
            {
                Strength = Equation.ConvertPsiToMpa(Strength.Value);
            }
        }

        public void DelocalizeMaturity()
        {
            if (!Maturity.HasValue)
                return;
            if (AppSettingValues.GetUnit() == UnitType.UsUnit && Method == MethodType.TimeTemperatureFactor)
            {
                Maturity = Equation.ConvertMaturityFahrenheitToCelsius(Maturity.Value);
            }
        }
        #endregion

        #region String

        public string StrengthString
        {
            get
            {
                if (Strength == null)
                    return null;
                // F2 with the invariant culture always uses a dot and two decimals: 1234.5 gives
                // "1234.50".
                return Strength.Value.ToString("F2", CultureInfo.InvariantCulture);
            }
        }

        public string MaturityString
        {
            get
            {
                if (Maturity == null)
                    return null;
                return Maturity.Value.ToString("F2", CultureInfo.InvariantCulture);
            }
        }
        #endregion

    }


}
