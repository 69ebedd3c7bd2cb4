/*
 * Converts between a short hex identifier and a full Guid by adding a fixed prefix and suffix
 * around it.
 */
using System;

namespace Core.Utility.Extentions
{
    public static class GuidExtension
    {
        public static Guid UuidFromPartial(this int partial)
        {
            // Formats as uppercase hex padded to four digits, e.g. 42 gives 002A. For values above
            // 0xFFFF or negative values the string is not wrapped, and ParseExact throws.
            var uuidString = partial.ToString("X").PadLeft(4, '0');

            if (uuidString.Length == 4)
            {
                uuidString = "0000" + uuidString + "-0000-1000-8000-00805f9b34fb";
            }

            return Guid.ParseExact(uuidString, "d");
        }

        public static string PartialFromUuid(this Guid uuid)
        {
            // Corresponds to "partial" in UuidFromPartial
            var guid = uuid.ToString();

            // Guid.ToString always returns 36 characters, so this always takes characters 4 to 7
            // in lowercase, e.g. 0000002a-... gives 0x002a.
            if (guid.Length > 8)
                guid = guid.Substring(4, 4);

            return "0x" + guid;
        }
    }
}
