/*
 * Static numeric helpers. They cover finite-checked unit conversions that return null for NaN or
 * infinite input, conversions of raw sensor counts into temperature, humidity and battery values,
 * per-step maturity increments, builders that fill caller-supplied series, and two least-squares
 * fits. The class keeps no state: graph builders hand back results through ref parameters or by
 * clearing and refilling the list they are given. For a graph, CalculateLastPointTimeAt feeds
 * CalculateIndexPourtingAt. Its index then drives CalculateFloatsMaxMinData and either
 * CalculateMaturityDataTTF or CalculateMaturityDataEA, and that maturity series feeds
 * CalculateStrengthData with the same index. The graph builders return true, except
 * CalculateFloatsMaxMinData when its start index lies past the end of the data.
 */
namespace Core.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core.Utility.Extentions;

    /// <summary>
    /// Equation.
    ///
    /// </summary>
    /// <remarks>
    /// Unit of Water: mpa and psi.
    /// Unit of Temperature: celsius and fahrenheit.
    /// </remarks>
    public class Equation
    {
        #region Water

        #region NRMCA (Canada)

        /// <summary>
        /// Converts Celsius to Fahrenheit.
        /// </summary>
        /// <returns>The celsius to fahrenheit.</returns>
        /// <param name="celsius">Celsius.</param>
        public static double? ConvertCelsiusToFahrenheit(double celsius)
        {
            // Non-finite input yields null instead of a number, so NaN or infinity never
            // propagates into a result; each Convert method here uses the same guard.
            if (double.IsNaN(celsius) || double.IsInfinity(celsius))
            {
                return null;
            }

            // Example: 100 gives (900 / 5) + 32 = 212.
            var result = ((celsius * 9) / 5) + 32;

            return result;
        }

        /// <summary>
        /// Converts Fahrenheit to Celsius.
        /// </summary>
        /// <returns>The fahrenheit to celsius.</returns>
        /// <param name="fahrenheit">Fahrenheit.</param>
        public static double? ConvertFahrenheitToCelsius(double fahrenheit)
        {
            if (double.IsNaN(fahrenheit) || double.IsInfinity(fahrenheit))
            {
                return null;
            }

            // Example: 212 gives 180 * 5 / 9 = 100, the exact inverse of
            // ConvertCelsiusToFahrenheit.
            var result = (fahrenheit - 32) * 5 / 9;

            return result;
        }

        /// <summary>
        /// Gets the temperature in fahrenheit.
        /// </summary>
        /// <returns>The temperature maturity fahrenheit.</returns>
        /// <param name="c">Celsius.</param>
        public static double? ConvertMaturityCelsiusToFahrenheit(double c)
        {
            if (double.IsNaN(c) || double.IsInfinity(c))
            {
                return null;
            }

            // Only the 1.8 scale is applied, with no 32 offset, so 10 becomes 18 and 0 stays 0,
            // unlike ConvertCelsiusToFahrenheit.
            return c * 1.8;
        }

        /// <summary>
        /// Gets the temperature in celsius.
        /// </summary>
        /// <returns>The temperature maturity celsius.</returns>
        /// <param name="c">fahrenheit.</param>
        public static double? ConvertMaturityFahrenheitToCelsius(double c)
        {
            if (double.IsNaN(c) || double.IsInfinity(c))
            {
                return null;
            }

            // Divides by 1.8 with no offset, undoing ConvertMaturityCelsiusToFahrenheit: 18
            // becomes 10.
            return c / 1.8;
        }
        #endregion

        #region Water Converters

        /// <summary>
        /// Converts the mpa to psi.
        ///
        /// 1 MPa = 145.0377 psi.
        /// </summary>
        /// <returns>The MPA to psi.</returns>
        /// <param name="mpa">Mpa.</param>
        public static double? ConvertMpaToPsi(double mpa)
        {
            if (double.IsNaN(mpa) || double.IsInfinity(mpa))
            {
                return null;
            }

            // Example: 2 MPa gives 290.0754 psi.
            return mpa * 145.0377;
        }

        /// <summary>
        /// Converts the psi to mpa.
        ///
        /// 1 MPa = 145.0377 psi.
        /// </summary>
        /// <returns>The psi to mpa.</returns>
        /// <param name="psi">Psi.</param>
        public static double? ConvertPsiToMpa(double psi)
        {
            if (double.IsNaN(psi) || double.IsInfinity(psi))
            {
                return null;
            }

            // Round-trips with ConvertMpaToPsi because both use 145.0377; the A and B converters
            // below use 145.038, so mixing the two families gives slightly different values.
            return psi / 145.0377;
        }

        /// <summary>
        /// Converts the MPa to APsi.
        /// APsi = 145.038 * (MPa - BMPa x 0.255273).
        /// </summary>
        /// <returns>The M pato A psi.</returns>
        /// <param name="aMPa">A Mpa.</param>
        /// <param name="bMPa">BMpa.</param>
        public static double? ConvertAMpaToApsi(double aMPa, double bMPa)
        {
            if (double.IsNaN(aMPa) || double.IsInfinity(aMPa) || double.IsNaN(bMPa) || double.IsInfinity(bMPa))
            {
                return null;
            }

            // Example: aMPa 30 and bMPa 10 give 145.038 * (30 - 2.55273), about 3980.9.
            return 145.038 * (aMPa - (bMPa * 0.255273));
        }

        /// <summary>
        /// Converts the APsi to AMPa.
        /// AMPa = APsi/145.038 + BPsi/145.038 x 0.255273.
        /// </summary>
        /// <returns>The Apsito A MP.</returns>
        /// <param name="apsi">Apsi.</param>
        /// <param name="bpsi">Bpsi.</param>
        public static double? ConvertApsiToAMPa(double apsi, double bpsi)
        {
            if (double.IsNaN(apsi) || double.IsInfinity(apsi) || double.IsNaN(bpsi) || double.IsInfinity(bpsi))
            {
                return null;
            }

            // This inverts ConvertAMpaToApsi when bpsi comes from ConvertBMPatoBpsi: bpsi /
            // 145.038 recovers bMPa, and adding bMPa * 0.255273 back restores aMPa. For example,
            // 3980.9 with 1450.38 gives about 30.
            return (apsi / 145.038) + ((bpsi / 145.038) * 0.255273);
        }

        /// <summary>
        /// Converts the BMPa to BPsi.
        /// BPsi = 145.038*BMPa.
        /// </summary>
        /// <returns>The B Pato B psi.</returns>
        /// <param name="bMPa">B mpa.</param>
        public static double? ConvertBMPatoBpsi(double bMPa)
        {
            if (double.IsNaN(bMPa) || double.IsInfinity(bMPa))
            {
                return null;
            }

            // Example: 10 gives 1450.38.
            return 145.038 * bMPa;
        }

        /// <summary>
        /// Converts the Bpsi to BMPa.
        /// BMPa = BPsi/145.038.
        /// </summary>
        /// <returns>The Bpsito B M pa.</returns>
        /// <param name="bpsi">Bpsi.</param>
        public static double? ConvertBpsitoBMPa(double bpsi)
        {
            if (double.IsNaN(bpsi) || double.IsInfinity(bpsi))
            {
                return null;
            }

            // Inverse of ConvertBMPatoBpsi: 1450.38 gives 10.
            return bpsi / 145.038;
        }
        #endregion
        #endregion

        #region Temperature

        #region Calculation By sensor value

        /// <summary>
        /// Calculates the temperature with 16-Bit data value received from the sensor.
        /// </summary>
        /// <returns>The temperature.</returns>
        /// <param name="sv">16-Bit data value received from sensor.</param>
        public static float CalculateTemperature(int sv)
        {
            // Counts outside 1..2046 are replaced by 1, so the ratio below keeps a positive
            // numerator and denominator and the logarithm stays finite; 0, negatives and 2047 or
            // more all read as count 1.
            double sensorValue = sv > 0 && sv < 2047 ? sv : 1;

            // r is the natural log of the count over its complement to 2047: it is near 0 at
            // mid-scale and negative below it. For example, 1023 gives ln(1023/1024), about
            // -0.000977.
            double r = System.Math.Log(sensorValue / (2048 - 1 - sensorValue));
            double a = 0.00335416;
            double b = 0.000256985;
            double c = 2.62013e-06;
            double d = 6.38309e-08;

            // The reciprocal of this cubic in r is an absolute temperature, which the next line
            // shifts to Celsius by subtracting 273.15.
            double x = a + (b * r) + (c * (r * r)) + (d * (System.Math.Pow(r, 3)));

            // Example: for count 1023, x is about 0.00335391, so 1/x is about 298.16 and the
            // result about 25.0.
            float t = (float)((1 / x) - 273.15);

            return t;
        }

        /// <summary>
        /// RTDs the temperature BlueRok2.
        /// </summary>
        /// <returns>The BR 2 temperature.</returns>
        /// <param name="sv">Sv.</param>
        public static float CalculateEvraVel2Temperature(int sv)
        {
            // Maps the count linearly across the 16-bit range: 0 gives -46.85, 32768 about 41.01
            // and 65535 gives 128.87. The count is not clamped, so values outside 0..65535
            // extrapolate.
            return -46.85f + (175.72f * (sv / 65535.0f));
        }

        /// <summary>
        /// RTDs the BR 2 relative humidity.
        /// </summary>
        /// <returns>The BR 2 relative humidity.</returns>
        /// <param name="sv">Sv.</param>
        public static float CalculateEvraVel2RelativeHumidity(int sv)
        {
            // The same linear form with -6 and 125: 0 gives -6, 32768 about 56.5 and 65535 gives
            // 119, so the clamp below is what keeps the result within 0..100.
            var t = (-6.0f) + (125.0f * (sv / 65535.0f));

            if (t < 0f)
            {
                t = 0f;
            }
            else if (t > 100f)
            {
                t = 100f;
            }

            return t;
        }

        #endregion Calculation By sensor value

        #region Calculation By verison of sensor

        /// <summary>
        /// Returns the ratio sv / (2047 - sv) with no further scaling; e.g. 1023 gives about 0.999.
        /// Because 2047.0 is a double, sv = 2047 yields infinity instead of throwing, and counts
        /// above 2047 give negative ratios.
        /// </summary>
        public static double CalculateVoltage(int sv)
        {
            var ad0 = sv / (2047.0 - sv);
            return ad0;
        }

        /// <summary>
        /// V3s the calculate battery.
        /// </summary>
        /// <returns>The calculate battery.</returns>
        /// <param name="sensorData">Sensor data.</param>
        public static double CalculateBatteryV3(int sensorData)
        {
            // Count 255 maps to 2.048, so 128 gives about 1.028.
            var batteryPower = sensorData * 2.048 / 255.0; // V
            return batteryPower;
        }

        /// <summary>
        /// V4s the calculate battery.
        /// </summary>
        /// <returns>The calculate battery.</returns>
        /// <param name="sensorData">Sensor data.</param>
        public static double CalculateBatteryV4(int sensorData)
        {
            // Count 2047 maps to 3 * 2.048 = 6.144, so 1024 gives about 3.073.
            var batteryPower = ((sensorData * 2.048) * 3) / 2047.0; // V
            return batteryPower;
        }

        #endregion Calculation By verison of sensor

        #endregion Temperature

        #region Maturity

        /// <summary>
        /// Calculates the maturity index.
        /// Use as Temperature mode.
        /// </summary>
        /// <returns>The maturity index.</returns>
        /// <param name="tempLast">Temporary last.</param>
        /// <param name="tempPresent">Temporary present.</param>
        /// <param name="totalMaturity">Total maturity.</param>
        /// <param name="datum">Datum.</param>
        public static float CalculateMaturityIndex(double tempLast, double tempPresent, double totalMaturity, double datum)
        {
            // The average of the two readings less the datum is floored at 0, so a step colder
            // than the datum adds nothing instead of lowering the total.
            double temp = ((tempLast + tempPresent) / 2) - datum;
            if (temp < 0)
            {
                temp = 0;
            }

            // Each step is weighted by the fixed factor 30/60 = 0.5; the method takes no interval
            // argument.
            double x = 30.0 / 60.0;

            // Example: readings 20 and 22, datum -10 and total 100 give (21 + 10) * 0.5 + 100 =
            // 115.5. The final check only matters when totalMaturity itself is negative.
            var mi = (float)(totalMaturity + (temp * x));
            return mi < 0 ? 0 : mi;
        }

        /// <summary>
        /// Equivalents the age calculate f.
        /// </summary>
        /// <returns>The age calculate f.</returns>
        /// <param name="tempLast">Temporary last.</param>
        /// <param name="tempPresent">Temporary present.</param>
        /// <param name="totalMaturity">Total maturity.</param>
        /// <param name="TS">Reference temperature.</param>
        /// <param name="q">Q.</param>
        public static float CalculateMaturityIndexforEquivalentAge(double tempLast, double tempPresent, double totalMaturity, double TS, double q)
        {
            // Both temperatures are moved to an absolute scale by adding 273, not 273.15. TS is a
            // value parameter, so reassigning it does not affect the caller.
            double temp = (tempLast + tempPresent) / 2;
            TS = 273 + TS;
            temp = 273 + temp;
            double x = 30.0 / 1440.0;

            // Adds exp(-q * (1/T - 1/TS)) * 30/1440 to the running total. When the average equals
            // TS the factor is 1, so readings 20 and 20 with TS 20 add 0.0208333.
            var mi = (float)(Math.Exp(-q * ((1 / temp) - (1 / TS))) * x + totalMaturity);
            return mi < 0 ? 0 : mi;
        }

        /// <summary>
        /// Uses the same factor as CalculateMaturityIndexforEquivalentAge but weights it by residue
        /// / 1440 and returns it alone, with no running total. With the average equal to TS and
        /// residue 15 it returns 0.0104167.
        /// </summary>
        public static float CalculateMaturityIndexforEquivalentAgeResidue(double tempLast, double tempPresent, double residue, double TS, double q)
        {
            double temp = (tempLast + tempPresent) / 2;
            TS = 273 + TS;
            temp = 273 + temp;

            var mi = (float)(Math.Exp(-q * ((1 / temp) - (1 / TS))) * (residue / 60.0 / 24.0));
            return mi < 0 ? 0 : mi;
        }

        /// <summary>
        /// Residue counterpart of CalculateMaturityIndex: a step below the datum returns 0 at once,
        /// otherwise the excess is weighted by residue / 60 with no running total. An average of
        /// 25, datum 0 and residue 15 give 6.25.
        /// </summary>
        public static float CalculateResidueMaturityIndex(double tempLast, double tempPresent, double residue, double datum)
        {
            double temp = ((tempLast + tempPresent) / 2) - datum;
            if (temp < 0)
            {
                return 0;
            }

            var num = (float)(temp * (residue / 60.0));
            return num < 0 ? 0 : num;
        }

        #endregion Maturity

        #region Calculate Graphs

        /// <summary>
        /// Sets lastPointTimeAt to the time of the final sample, spacing samples 60 * logInterval
        /// apart from startTimeAt. For example, 5 samples, interval 15 and start 1000 give 1000 + 4
        /// * 900 = 4600. With null or empty data the ref value stays as passed in.
        /// </summary>
        public static bool CalculateLastPointTimeAt(ref long lastPointTimeAt, IList<float> data, long logInterval, long startTimeAt)
        {
            if (!(data is null) && data.Count > 0)
            {
                lastPointTimeAt = startTimeAt + ((data.Count - 1) * 60L * logInterval);
            }

            return true;
        }

        /// <summary>
        /// Converts the pouring time into a sample index. The ref value doubles as a request flag:
        /// when it arrives null nothing is computed, so callers must seed it with some value to get
        /// a result.
        /// </summary>
        public static bool CalculateIndexPourtingAt(ref int? indexPourtingAt,
                                                    IList<float> data,
                                                    long logInterval,
                                                    long startTimeAt,
                                                    long lastPointTimeAt,
                                                    long pouringTimeAt)
        {
            if (!indexPourtingAt.HasValue)
            {
                return true;
            }

            // Empty data, a non-positive start or pouring before the first sample give null. The
            // maturity and strength builders then output all zeros, and CalculateFloatsMaxMinData
            // scans the whole series.
            if (data is null || data.Count == 0 || startTimeAt <= 0 || pouringTimeAt < startTimeAt)
            {
                indexPourtingAt = null;
                return true;
            }

            // Pouring after the last sample is marked with int.MaxValue. CalculateFloatsMaxMinData
            // turns that marker into null extremes, and the maturity and strength builders into
            // all-zero series.
            if (pouringTimeAt > lastPointTimeAt)
            {
                indexPourtingAt = int.MaxValue; // Not Pouring
                return true;
            }

            // Integer division rounds down to the sample at or before pouring: start 1000,
            // interval 15 and pouring 2000 give 1000 / 900 = 1.
            indexPourtingAt = (int)((pouringTimeAt - startTimeAt) / (60L * logInterval));
            return true;
        }

        /// <summary>
        /// Finds the extremes of data from the pouring index on. The refs act as a request: if both
        /// are null nothing is computed, while if either holds a value both are overwritten.
        /// </summary>
        public static bool CalculateFloatsMaxMinData(ref float? minimumTemperature,
                                                     ref float? maximumTemperature,
                                                     IList<float> data,
                                                     int? indexStart)
        {
            if (!minimumTemperature.HasValue && !maximumTemperature.HasValue)
            {
                return true;
            }

            if (data is null || data.Count == 0 || indexStart == int.MaxValue)
            {
                minimumTemperature = null;
                maximumTemperature = null;
                return true;
            }

            // A null or negative index means no cut-off, so the whole series is scanned.
            if (!indexStart.HasValue || indexStart < 0)
            {
                minimumTemperature = data.Min();
                maximumTemperature = data.Max();
                return true;
            }

            var start = indexStart.Value;
            // An index past the end makes this count negative; the method then returns false and
            // leaves both refs as they were.
            var temporaryCount = data.Count - start;
            if (temporaryCount < 0)
            {
                return false;
            }

            // IList has no GetRange, so the data is copied into a List to slice from start to the
            // end. For example, [5, 1, 7, 3] with index 2 gives minimum 3 and maximum 7.
            var temporaryData = new List<float>(data);
            minimumTemperature = temporaryData?.GetRange(start, temporaryCount).Min();
            maximumTemperature = temporaryData?.GetRange(start, temporaryCount).Max();

            return true;
        }

        /// <summary>
        /// Builds a cumulative maturity series with one entry per data point, clearing the list
        /// first so earlier contents never mix in. Entries up to and including the pouring index
        /// are 0, the next covers the residue span after pouring, and each later one adds its step
        /// to the previous total.
        /// </summary>
        public static bool CalculateMaturityDataTTF(IList<float> maturityData,
                                                    IList<float> data,
                                                    int? indexPourtingAt,
                                                    long tResidu,
                                                    long logInterval,
                                                    float mixDatum)
        {
            maturityData.Clear();
            if (data is null || data.Count() == 0) { return true; }

            // x=1
            if (!indexPourtingAt.HasValue || indexPourtingAt == (data.Count - 1) || indexPourtingAt == int.MaxValue)
            {
                // No pouring index, pouring at the last sample or the int.MaxValue marker leave
                // nothing to accumulate, so this branch fills instead.
                maturityData.Fill(0, data.Count());
                return true;
            }
            else {
                var indexPourting = indexPourtingAt.Value;
                // i lives outside the loops because the residue entry lands at indexPourting + 1
                // and the accumulation loop then resumes right after it.
                var i = 0;

                // x<=1
                for (; i <= indexPourtingAt; i++)
                {
                    maturityData.Add(0);
                }

                // x>1
                if (tResidu == 0)
                {
                    maturityData.Add(0);
                }
                else {
                    // The residue entry averages the pouring sample and the next one, subtracts
                    // mixDatum, floors at 0 and weights by tResidu / 3600. For example, samples 10
                    // and 20, datum 0 and tResidu 900 give 15 * 900 / 3600 = 3.75.
                    var aa = ((data[indexPourting] + data[indexPourting + 1]) / 2) - mixDatum;
                    if (aa <= 0) {
                        aa = 0;
                    }

                    var bb = (aa * tResidu / 60) / 60;

                    maturityData.Add(bb);
                }

                // x=x+n
                for (i++; i < data.Count(); i++)
                {
                    // Each later step averages neighbouring samples, floors at 0 and adds temp *
                    // logInterval / 60 to the previous entry, so entries must be appended in
                    // order. Continuing the example, a next sample 30 with interval 15 gives 25 *
                    // 15 / 60 + 3.75 = 10.
                    var temp = ((data[i - 1] + data[i]) / 2) - mixDatum;
                    if (temp <= 0)
                    {
                        temp = 0;
                    }

                    var resultFloat = temp * logInterval / 60 + maturityData[i - 1];
                    maturityData.Add(resultFloat);
                }
            }

            return true;
        }

        /// <summary>
        /// Converts a maturity series into strength with one entry per maturity entry, taking the
        /// same pouring index that built the series so the zero entries line up.
        /// </summary>
        public static bool CalculateStrengthData(IList<float> strengthData,
                                                 IList<float> maturityData,
                                                 int? indexPourtingAt,
                                                 float mixA,
                                                 float mixB)
        {
            strengthData.Clear();
            if (maturityData is null || maturityData.Count() == 0) { return true; }

            // x=1
            if (!indexPourtingAt.HasValue || indexPourtingAt == (maturityData.Count - 1) || indexPourtingAt == int.MaxValue)
            {
                strengthData.Fill(0, maturityData.Count());
                return true;
            }

            var indexs = indexPourtingAt.Value;
            for (int i = 0; i < maturityData.Count; i++)
            {
                if (i <= indexs)
                {
                    strengthData.Add(0);
                    continue;
                }

                // Strength = A + (B * LOG10(Maturity))
                var temp = mixA + (float)(mixB * System.Math.Log10(maturityData[i]));
                // Negative strengths are floored at 0. A zero maturity makes Log10 negative
                // infinity, which with a positive mixB also ends at 0. Example: mixA 10, mixB 5
                // and maturity 100 give 10 + 5 * 2 = 20.
                if (temp < 0)
                {
                    temp = 0;
                }
                strengthData.Add(temp);
            }

            return true;
        }

        /// <summary>
        /// Equivalent-age counterpart of CalculateMaturityDataTTF with the same zero, residue and
        /// accumulation layout. Each step instead adds exp(-mixQ * (1/T - 1/Ts)) times a weight,
        /// with both temperatures offset by 273.
        /// </summary>
        public static bool CalculateMaturityDataEA(IList<float> maturityData,
                                                   IList<float> data,
                                                   int? indexPourtingAt,
                                                   long tResidu,
                                                   long logInterval,
                                                   float mixQ,
                                                   float mixTs)
        {
            maturityData.Clear();
            if (data is null || data.Count() == 0) { return true; }

            // x=1
            if (!indexPourtingAt.HasValue || indexPourtingAt == (data.Count - 1) || indexPourtingAt == int.MaxValue)
            {
                maturityData.Fill(0, data.Count());
                return true;
            }
            else
            {

                var indexPourting = indexPourtingAt.Value;
                var i = 0;

                // x<=1
                for (; i <= indexPourting; i++)
                {
                    maturityData.Add(0);
                }

                // x>1
                if (tResidu == 0)
                {
                    maturityData.Add(0);
                }
                else
                {
                    // The residue weight is tResidu divided by 60, 60 and 24. With the average
                    // equal to mixTs the exponential is 1, so tResidu 900 adds about 0.0104167.
                    var avg = (data[indexPourting] + data[indexPourting + 1]) / 2 + 273;
                    var d = (float)(System.Math.Exp(-mixQ * ((1 / avg) - (1 / (mixTs + 273)))) * (float)(tResidu / 60.0) / 60.0 / 24.0);

                    maturityData.Add(d);
                }

                // x=x+n
                for (i++; i < data.Count(); i++)
                {
                    var avg = (data[i - 1] + data[i]) / 2 + 273;
                    // Later steps are weighted by logInterval / 1440, so interval 15 at the
                    // reference temperature adds 0.0104167 to the previous total.
                    var aa = (float)(logInterval / (24.0 * 60));
                    var d = (float)(System.Math.Exp(-mixQ * ((1 / avg) - (1 / (mixTs + 273)))) * aa) + maturityData[i - 1];
                    maturityData.Add(d);
                }
            }

            return true;
        }

        #endregion Calculate Graphs

        public static double CalculateStrength(double a, double b, double maturity)
        {
            // Unlike CalculateStrengthData this result is not floored: maturity 0 makes Log10
            // negative infinity and negative maturity gives NaN. Example: a 10, b 5 and maturity
            // 1000 give 25.
            var strength = a + (b * (System.Math.Log10(maturity)));

            return strength;
        }

        /// <summary>
        /// Ordinary least-squares line, returned as { slope, intercept }. y needs at least x.Length
        /// entries; empty input gives NaN and identical x values make dX zero. Example: x [1, 2, 3]
        /// and y [2, 4, 6] give slope 4 / 2 = 2 and intercept 0.
        /// </summary>
        public static double[] CalculateLinearRegression(double[] x, double[] y)
        {
            var n = x.Length;

            var sum1 = 0.0;
            var sum2 = 0.0;
            var sum3 = 0.0;
            for (var i = 0; i < n; ++i)
            {
                sum1 += x[i];
                sum2 += (x[i] * x[i]);
                sum3 += y[i];
            }

            var meanX = sum1 / n;
            var meanY = sum3 / n;

            var dX = 0.0;
            var dY = 0.0;
            var aa = 0.0;
            for (var i = 0; i < n; ++i)
            {
                dX += (x[i] - meanX) * (x[i] - meanX);
                dY += (y[i] - meanY) * (y[i] - meanY);
                aa += (x[i] - meanX) * (y[i] - meanY);
            }

            var slope = aa / dX;
            var intercept = meanY - (slope * meanX);

            return new double[] { slope, intercept };
        }

        public static double[] CalculateLogarithmicRegression(double[] x, double[] y)
        {
            var n = x.Length;

            var sumLogX = 0.0;
            var sumYLogX = 0.0;
            var sumY = 0.0;
            var sumLogXSquared = 0.0;
            for (var i = 0; i < n; ++i)
            {
                sumLogX += System.Math.Log10(x[i]);
                sumYLogX += y[i] * System.Math.Log10(x[i]);
                sumY += y[i];
                sumLogXSquared += System.Math.Pow(System.Math.Log10(x[i]), 2);
            }

            // Fits y = intercept + slope * log10(x); x values must be positive for the logs to be
            // finite. Example: x [1, 10, 100] and y [5, 7, 9] give slope (75 - 63) / (15 - 9) = 2
            // and intercept (21 - 6) / 3 = 5.
            var slope = ((n * sumYLogX) - (sumY * sumLogX)) / ((n * sumLogXSquared) - (sumLogX * sumLogX));
            var intercept = (sumY - (slope * sumLogX)) / n;

            // Returned as { intercept, slope }, the opposite order to CalculateLinearRegression.
            return new double[] { intercept, slope };
        }
    }
}
