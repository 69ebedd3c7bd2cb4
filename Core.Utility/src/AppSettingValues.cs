/*
 * Persists two user settings, the unit and the scanning type, as integers in LocalStorage and
 * casts them back to their enums on read. Each setter commits right after saving, so the value is
 * written at once.
 */
namespace Core.Utility
{
    public static class AppSettingValues
    {
        private const string UnitKey = "Core.Utility.AppSettingValues.Unit";
        private const string LegacyScanningKey = "Core.Utility.AppSettingValues.LegacyScanning";

        public static UnitType GetUnit()
        {
            // Whatever integer is stored is cast unchecked, so a number with no matching enum
            // member comes back as that raw value.
            var settingValue = LocalStorage.GetInt(UnitKey);
            return (UnitType)settingValue;
        }

        public static void SetUnit(UnitType unit)
        {
            LocalStorage.Save(UnitKey, (int)unit);
            LocalStorage.Commit();
        }

        public static ScanningType GetScanningType()
        {
            var settingValue = LocalStorage.GetInt(LegacyScanningKey);
            return (ScanningType)settingValue;
        }

        public static void SetScanningType(ScanningType scanningType)
        {
            LocalStorage.Save(LegacyScanningKey, (int)scanningType);
            LocalStorage.Commit();
        }
    }
}
