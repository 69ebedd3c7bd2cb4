/*
 * String extensions for parsing hex, GUIDs, colours, numbers and delimited lists, for sanitising
 * file names, and for decoding base64 images. Methods that catch exceptions log them via
 * Logger.Debug and return an empty list or null. ToBytes, ToGuid and GetFileName let format errors
 * propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using Xamarin.Forms;
using System.Globalization;

namespace Core.Utility.Extentions
{
    public static class StringValue
    {

        public static string TrimWhiteSpace(this string str)
        {
            if (str == null)
            {
                return null;
            }
            // Null stays null. After these control characters are removed, the plain Trim also
            // removes spaces, so the result has no leading or trailing whitespace.
            char[] charsToTrim = { '\r', '\n', '\f', '\t', '\v' };
            return str.Trim(charsToTrim).Trim();
        }

        public static byte[] ToBytes(this string text)
        {
            // Expects hex tokens separated by spaces: 0A ff 3 gives {10, 255, 3}. Repeated spaces
            // produce empty tokens, which are skipped. A token that is not hex throws
            // FormatException, and one above FF throws OverflowException.
            return text.Split(' ')
                       .Where(token => !string.IsNullOrEmpty(token))
                       .Select(token => Convert.ToByte(token, 16))
                       .ToArray();
        }

        public static Guid ToGuid(this string idString)
        {
            // A four-character id is wrapped into the full form, as in UuidFromPartial. Any other
            // length must already be a complete hyphenated GUID, or ParseExact throws.
            if (idString.Length == 4)
            {
                idString = "0000" + idString + "-0000-1000-8000-00805f9b34fb";
            }

            return Guid.ParseExact(idString, "d");
        }

        public static System.Drawing.Color ToHex(this string hex)
        {
            // Components come back in the range 0 to 1 and are scaled to 0 to 255 with truncation,
            // so 0.5 becomes 127.
            Color color = Xamarin.Forms.Color.FromHex(hex);
            return System.Drawing.Color.FromArgb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
        }

        public static List<float> ToFloatList(this string value, string delimiter = null)
        {
            if (string.IsNullOrEmpty(value))
                return new List<float>();
            
            try
            {
                // Each character of the delimiter is a separate separator, so a delimiter of comma
                // plus space splits on both.
                delimiter = delimiter ?? ",";
                // Invariant culture fixes the decimal point: 1.5,2 gives [1.5, 2]. One bad
                // element, including the empty one in 1,,2, makes the whole result an empty list.
                return value.Split(delimiter.ToCharArray()).Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToList();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                return new List<float>();
            }
        }

        /// <summary>
        /// Convert string to List of string with distinct delimiter
        /// </summary>
        /// <returns>The string list.</returns>
        /// <param name="value">Value.</param>
        /// <param name="delimiter">If delimiter is null, default ',' will be used</param>
        public static List<string> ToStringList(this string value, string delimiter = null)
        {
            if (string.IsNullOrEmpty(value))
                return new List<string>();

            try
            {
                delimiter = delimiter ?? ",";
                // Empty entries are kept: a,,b gives three items, the middle one empty.
                return value.Split(delimiter.ToCharArray()).ToList();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                return new List<string>();
            }
        }

        // MD5
        public static string MD5(this string textToHash)
        {
            return Encryptor.MD5Encrypt(textToHash);
        }

        public static string ReplaceSpecialCharacters(this string name)
        {
            // Each character in this class, backslash included, becomes an underscore: a.b gives
            // a_b.
            var specialChars = "[#%&{}|<>*?/.$!'\":@\\\\]";
            name = Regex.Replace(name, specialChars, "_", RegexOptions.IgnoreCase);

            // Reserved device names that stand as whole words get an underscore appended, and
            // their case is kept: aux gives aux_.
            var specialWindowsChars = @"(\bCON\b|\bPRN\b|\bAUX\b|\bNUL\b|\bCOM[1-9]\b|\bLPT[1-9]\b)";
            name = Regex.Replace(name, specialWindowsChars, "$1_", RegexOptions.IgnoreCase);

            return name;
        }

        public static string GetFileName(this string path)
        {
            // The path must be an absolute URI, or the Uri constructor throws. The last segment
            // keeps any trailing slash, so a path ending in / gives its folder name with the
            // slash.
            return new Uri(path).Segments.Last(); // Get the file name using Uri.Segments
        }

        public static int? GetFirstOccurredNumber(this string text)
        {
            int value;

            // Takes the first run of digits and ignores any sign: abc-12x34 gives 12. No digits,
            // or a run too large for int, gives null.
            if (!int.TryParse(Regex.Match(text, @"\d+").Value, out value))
            {
                return null;
            }

            return value;
        }

        public static bool IsDoubleString(this string text)
        {
            double output;
            // Parses with the current culture, unlike ToFloatList, so the accepted decimal
            // separator depends on the device.
            return Double.TryParse(text, out output);
        }

        public static bool IsValidIPv4(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            string[] bytes = text.Split('.');
            if (bytes.Length != 4)
            {
                return false;
            }

            byte tempForParsing;

            return bytes.All(r => byte.TryParse(r, out tempForParsing));
        }

        public static byte[] ToImageBytes(this string text)
        {
            try
            {
                // Strips a data URI prefix before decoding. Invalid base64 is logged and gives
                // null.
                var imageBytes = Convert.FromBase64String(Regex.Replace(text, "data:image/(.*);base64,", ""));
                return imageBytes;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                return null;   
            }            
        }

        /// <summary>
        /// Removes the whitespace.
        /// </summary>
        /// <returns>The whitespace.</returns>
        /// <param name="input">Input.</param>
        public static string RemoveWhitespace(this string input)
        {
            // Drops every whitespace character anywhere in the string; null throws.
            return new string(input.ToCharArray()
                         .Where(c => !Char.IsWhiteSpace(c))
                         .ToArray());
        }

        public static ImageSource ToImageSource(this string text)
        {
            try
            {
                var base64string = Regex.Replace(text, "data:image/(.*);base64,", "");

                // The decode runs here, inside the try block. The factory wraps the decoded bytes
                // in a new stream each time the stream is requested.
                var imageBytes = Convert.FromBase64String(base64string);
                return ImageSource.FromStream(() => new MemoryStream(imageBytes));
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                return null;
            }
        }

    }
}
