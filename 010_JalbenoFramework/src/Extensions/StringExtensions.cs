using System.Collections.Generic;

namespace Jalbeno.Framework.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text followed by a space and the addition; the text alone when there is nothing to add.
        /// </summary>
        public static string AddWithSpace(this string text, string addition)
        {
            return string.IsNullOrEmpty(addition) ? text : text + " " + addition;
        }

        /// <summary>
        /// The values as text, separated by the separator (e.g. [3, 7] and "," give "3,7").
        /// </summary>
        public static string JoinToString<T>(this IEnumerable<T> values, string separator)
        {
            return string.Join(separator, values);
        }
    }
}

// Namespaces the attachment services import and take nothing from.
namespace Jalbeno.Framework.Guard { internal static class NamespaceMarker { } }
namespace Jalbeno.Framework.Logging.Core { internal static class NamespaceMarker { } }
