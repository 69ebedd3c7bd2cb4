/*
 * Joins lists into delimited strings and fills collections with a repeated value. A null delimiter
 * means comma throughout.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Linq;

namespace Core.Utility.Extentions
{
    public static class ListValue
    {
        public static string ToStringValue(this int[] values, string delimiter = null)
        {
            // An empty array gives null, whereas the float overload gives an empty string.
            if (values.Length == 0)
                return null;

            return string.Join(delimiter ?? ",", values);
        }

        public static string ToStringValue(this IList<float> values, string delimiter = null)
        {
            if (!values.Any())
                return string.Empty;

            var builder = new StringBuilder();
            var separator = delimiter ?? ",";
            int n = values.Count;
            for (var i = 0; i < n; i++)
            {
                if (i != 0)
                    builder.Append((separator));
                // Uses invariant culture, matching ToFloatList, so [1.5, 2] gives 1.5,2 on any
                // device and parses back unchanged.
                builder.Append(values[i].ToString(CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        public static string ToStringValue(this List<int> values, string delimiter = null)
        {
            // An empty list gives null, as with the int array.
            if (values.Count == 0)
                return null;

            return string.Join(delimiter ?? ",", values);
        }

        public static string Join(this IList<string> values, string delimiter = null)
        {
            // An empty list gives an empty string here, not null.
            if (values.Count == 0)
                return string.Empty;
            
            if (values.Count == 1)
                return values.ElementAt(0);
            
            return string.Join(delimiter ?? ",", values);
        }

        /// <summary>
        /// Clears the collection and fills it with the default value.
        /// </summary>
        /// <typeparam name="T">Generic List Item Type</typeparam>
        /// <param name="lst">this List</param>
        /// <param name="num">Iterations</param>
        public static void Fill<T>(this ICollection<T> lst, int num)
        {
            // Delegates with default(T): 0 for numbers, null for reference types.
            Fill<T>(lst, default(T), num);
        }

        public static void Fill<T>(this ICollection<T> lst, T val, int num)
        {
            // Clears first, so the collection ends with exactly num items. A reference-type value
            // is added num times as the same object.
            lst.Clear();
            for (int i = 0; i < num; i++)
                lst.Add(val);
        }

        public static void Fill<T>(this List<T> lst, T val)
        {
            // Uses Capacity, not Count: a list created with new List<int>(5) becomes five copies
            // of val. Capacity is read before Clear runs, and Clear leaves it unchanged.
            Fill<T>(lst, val, lst.Capacity);
        }

        public static void Fill<T>(this List<T> lst)
        {
            Fill<T>(lst, default(T), lst.Capacity);
        }
    }
}
