/*
 * Converts ints into byte arrays for commands.
 */
using System;
using System.Linq;
using System.Text;

namespace Core.Utility.Extentions
{
    public static class IntValue
    {
        public static byte[] ToBytes(this int intValue)
        {
            var bytes = BitConverter.GetBytes(intValue);

            // Reverses the bytes on little-endian hosts, so the result is always big-endian: 258
            // gives {0, 0, 1, 2}.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return bytes;
        }


        public static byte[] ToGTCommandBytes(this int intValue)
        {
            // Keeps only the low byte: 300 gives 44.
            return new byte[] { (byte)intValue };
        }
    }
}
