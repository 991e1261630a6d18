/*
 * Earlier or later of two DateTime values; on a tie, x is returned.
 */
using System;

namespace Jalbeno.Framework.Tools
{
    public static class ts_DateTime
    {
        public static DateTime Min(DateTime x, DateTime y) => x <= y ? x : y;

        public static DateTime Max(DateTime x, DateTime y) => x >= y ? x : y;
    }
}
