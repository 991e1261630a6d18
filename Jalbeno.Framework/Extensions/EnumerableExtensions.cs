using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalbeno.Framework.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The values as text, separated by the separator (e.g. [3, 7] and "," give "3,7").
        /// </summary>
        public static string JoinToString<T>(this IEnumerable<T> values, string separator) => string.Join(separator, values);

        /// <summary>
        /// The text of each item, joined by the separator.
        /// </summary>
        public static string JoinToString<T>(this IEnumerable<T> items, string separator, Func<T, string> toText) =>
            string.Join(separator, items.Select(toText));
    }
}
