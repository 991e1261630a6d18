using System;

namespace Jalbeno.Framework.Tools
{
    /// <summary>
    /// A period from Start to End, both included; its days are those from Start's to End's. Periods are ordered
    /// by start, then end.
    /// </summary>
    public struct Zeitraum : IComparable<Zeitraum>, IComparable
    {
        public Zeitraum(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// The period of <paramref name="numDays"/> days from <paramref name="start"/>.
        /// </summary>
        public Zeitraum(DateTime start, int numDays) : this(start, start.Date.AddDays(numDays - 1))
        {
        }

        public DateTime Start { get; }
        public DateTime End { get; }

        public int NumDays => (End.Date - Start.Date).Days + 1;

        public int CompareTo(Zeitraum other)
        {
            var byStart = Start.CompareTo(other.Start);
            return byStart != 0 ? byStart : End.CompareTo(other.End);
        }

        public int CompareTo(object obj) => CompareTo((Zeitraum)obj);

        public override string ToString() => $"{Start:d} - {End:d}";
    }
}
