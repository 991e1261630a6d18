using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalbeno.Framework.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The text of each item, joined by the separator.
        /// </summary>
        public static string JoinToString<T>(this IEnumerable<T> items, string separator, Func<T, string> toText) =>
            string.Join(separator, items.Select(toText));
    }
}
