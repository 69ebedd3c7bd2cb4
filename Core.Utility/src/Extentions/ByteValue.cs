/*
 * Wraps a single byte in a one-element array for sending as a command.
 */
namespace Core.Utility.Extentions
{
    public static class ByteValue
    {
        public static byte[] ToGTCommandBytes(this byte byteValue)
        {
            return new byte[] { byteValue };
        }
    }
}
