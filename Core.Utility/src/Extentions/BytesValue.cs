/*
 * Extension methods that turn raw bytes into strings, integers and streams. The two-byte integer
 * readers return 0 instead of throwing when input is missing or too short.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Core.Utility.Extentions
{
    public static class BytesValue
    {
        /// <summary>
        /// Null gives an empty string. Otherwise BitConverter produces dash-separated uppercase
        /// pairs, e.g. {0x01, 0xAB} gives 01-AB.
        /// </summary>
        public static string ToHexString(this byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }

            return BitConverter.ToString(bytes);
        }

        /// <summary>
        /// Uses only the first two bytes, low byte first: {0x34, 0x12} gives 0x1234 = 4660. Any
        /// further bytes are ignored.
        /// </summary>
        public static int ToIntFromLittleEndian(this byte[] bytes)
        {
            if (bytes != null && bytes.Length >= 2)
            {
                return (bytes[1] * 256) + bytes[0];
            }

            return 0;
        }

        public static int ToIntFromBigEndian(this byte[] bytes)
        {
            if (bytes != null && bytes.Length >= 2)
            {
                return (bytes[0] * 256) + bytes[1];
            }

            return 0;
        }


        /// <summary>
        /// Unlike the array overload, the list must hold exactly two bytes; three bytes give 0.
        /// </summary>
        public static int ToIntFromLittleEndian(this List<byte> bytes)
        {
            if (bytes != null && bytes.Count == 2)
            {
                return (bytes[1] * 256) + bytes[0];
            }

            return 0;
        }

        public static int ToIntFromBigEndian(this List<byte> bytes)
        {
            if (bytes != null && bytes.Count == 2)
            {
                return (bytes[0] * 256) + bytes[1];
            }

            return 0;
        }

        /// <summary>
        /// Maps each byte to the char with the same code, so 0x41 becomes A. A null array throws
        /// when enumerated.
        /// </summary>
        public static string ToCharacters(this byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                char c = Convert.ToChar(b);
                builder.Append(c);
            }

            return builder.ToString();
        }

        /// <summary>
        /// No separators, unlike ToHexString: {0x01, 0xAB} gives 01AB.
        /// </summary>
        public static string ToHexDecimalString(this byte[] bytes)
        {
            var builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                builder.Append(b.ToString("X2"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Wraps the array in a MemoryStream that the caller then owns and disposes.
        /// </summary>
        public static Stream ToImageStream(this byte[] imageBytes)
        {
            if (imageBytes == null)
            {
                return null;
            }

            return new MemoryStream(imageBytes);
        }

    }
}
