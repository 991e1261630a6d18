using System;

namespace Jalbeno.Framework.Tools
{
    /// <summary>
    /// The calendar week (Monday to Sunday) of a day.
    /// </summary>
    public class YearWeek
    {
        public YearWeek(DateTime day)
        {
            var monday = day.Date.AddDays(-(((int)day.DayOfWeek + 6) % 7));
            Period = new Zeitraum(monday, 7);
        }

        public Zeitraum Period { get; }

        public DatePeriod DatePeriod => DatePeriod.GetDatePeriodFromDateTime(Period.Start, Period.End);
    }
}
