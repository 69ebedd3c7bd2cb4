/*
 * Splits a ushort low byte first, so 0x1234 gives {0x34, 0x12}, the reverse of
 * ToIntFromLittleEndian.
 */
namespace Core.Utility.Extentions
{
    public static class UShortValue
    {
        public static byte[] ToLittleEndianBytes(this ushort value)
        {
            return new byte[]{ (byte) (value & 0x00FF), (byte) ((value & 0xFF00) >> 8) };
        }
    }
}
