/*
 * Integer codes attached to user-facing messages, grouped by area: mix input validation, template
 * access, migration, threshold validation, sensor and BLE failures, permissions, and app state.
 */
namespace Core.Utility.Messages
{
    public static class MessageCode
    {
        /// <summary>
        /// Values 0 to 11 cover mix entry checks, and each value is unique across the class, so a
        /// code identifies exactly one condition.
        /// </summary>
        public const int NewMixMaturityShouldNotNegative = 0;
        public const int NewMixStrengthShouldNotNegative = 1;
        public const int NewMixTShouldNotNegative = 2;
        public const int NewMixQShouldNotNegative = 3;
        public const int NewMixDatumEmpty = 4;
        public const int NewMixTEmpty = 5;
        public const int NewMixQEmpty = 6;
        public const int NewMixCalibrationInvalid = 7;
        public const int NewMixABInvalid = 8;
        public const int NewMixAEmpty = 9;
        public const int NewMixBEmpty = 10;
        public const int NewMixBInvalid = 11;

        public const int TempleteOnlyForView = 12;
        public const int TempleteOnlyForRead = 13;
        public const int MigrationFailed = 14;

        /// <summary>
        /// Values continue without gaps from 15 through 35, covering threshold checks, template
        /// pouring time, and sensor, BLE and location failures.
        /// </summary>
        public const int NewThresholdSetLimit = 15;
        public const int NewThresholdEmptyMininumTemperature = 16;
        public const int NewThresholdEmptyMaxmumTemperature = 17;
        public const int NewThresholdMininumTemperature = 18;
        public const int NewThresholdMaxmumTemperature = 19;
        public const int NewThresholdTemperatureLimitInvalid = 20;
        public const int NewThresholdEmptyLimit = 21;
        public const int NewThresholdStrengthInvalidMpa = 22;
        public const int NewThresholdStrengthInvalidPsi = 23;
        public const int NewThresholdHumidityInvalid = 24;
        public const int TempletePouringtimeInvalid = 25;
        public const int NewSensorActivateFailed = 26;
        public const int SensorScanningFirewareTooNew = 27;
        public const int SensorScanningFirewareTooOld = 28;
        public const int SensorNoData = 29;
        public const int SensorNoTag = 30;
        public const int SensorsResetFailed = 31;
        public const int SensorsActivateFailed = 32;
        public const int BLELogcountIs0 = 33;
        public const int LocationNoAvailable = 34;
        public const int BLENoAvailable = 35;

        /// <summary>
        /// Permission codes 36 to 40 are one general kind followed by four specific kinds.
        /// </summary>
        public const int PermissionNoGranted = 36;
        public const int StoragePermissionNoGranted = 37;
        public const int LocationPermissionNoGranted = 38;
        public const int PhotoPermissionNoGranted = 39;
        public const int CameraPermissionNoGranted = 40;

        /// <summary>
        /// The sequence ends at 42, while NoInternet and SyncFailed jump to 101 and 1000, so the
        /// codes are not dense and a lookup by array position would need 1001 slots.
        /// </summary>
        public const int InvalidPouringTime = 41;
        public const int AppIsNotUpToDated = 42;
        public const int NoInternet = 101;
        public const int SyncFailed = 1000;
    }
}
