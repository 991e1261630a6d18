using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalbeno.Framework.Tools
{
    /// <summary>
    /// The days from Start to End, both included.
    /// </summary>
    public class DatePeriod
    {
        public DatePeriod(Date start, Date end)
        {
            Start = start;
            End = end;
        }

        public Date Start { get; }
        public Date End { get; }

        public int TotalDays => (End.ToDateTime() - Start.ToDateTime()).Days + 1;

        public IEnumerable<Date> Days => Enumerable.Range(0, Math.Max(0, TotalDays)).Select(d => new Date(Start.ToDateTime().AddDays(d)));

        /// <summary>
        /// The days of the two points in time and those between.
        /// </summary>
        public static DatePeriod GetDatePeriodFromDateTime(DateTime start, DateTime end) => new DatePeriod(new Date(start), new Date(end));

        public bool ContainsDate(Date date) => Start.ToDateTime() <= date.ToDateTime() && date.ToDateTime() <= End.ToDateTime();

        public bool OverlapsWith(DatePeriod other) => Start.ToDateTime() <= other.End.ToDateTime() && other.Start.ToDateTime() <= End.ToDateTime();

        public Zeitraum ToZeitraum() => new Zeitraum(Start.ToDateTime(), End.ToDateTime());
    }
}
