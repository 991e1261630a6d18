using System;
using Jalbeno.Framework.Tools;

namespace Jalbeno.Core.DataClassHelpers
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The earlier of the two times.
        /// </summary>
        public static DateTime Min(this DateTime dateTime, DateTime other) => ts_DateTime.Min(dateTime, other);

        /// <summary>
        /// The later of the two times.
        /// </summary>
        public static DateTime Max(this DateTime dateTime, DateTime other) => ts_DateTime.Max(dateTime, other);
    }
}
