/*
 * Runs an action on each item at once, enumerating the sequence once; a null sequence throws.
 */
using System;
using System.Collections.Generic;

namespace Core.Utility.Extentions
{
    public static class IEnumerableExtension
    {
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (var item in enumerable)
                action(item);
        }
    }
}
