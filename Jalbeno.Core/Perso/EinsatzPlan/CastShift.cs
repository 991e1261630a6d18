using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Perso;
using Jalbeno.Framework.Tools;

namespace Jalbeno.Perso.EinsatzPlan
{
    /// <summary>
    /// The activities a contract is cast in on a day, shown as a shift (number 0: not one of the work shifts).
    /// </summary>
    public class CastShift : IShift
    {
        public CastShift(IList<ts_DataCast> casts)
        {
            Casts = casts;
        }

        public IList<ts_DataCast> Casts { get; }

        private IEnumerable<ts_DataActivity> Activities => Casts.Select(c => c.Activity).OrderBy(a => a.Start);

        /// <summary>
        /// Each activity's times and title.
        /// </summary>
        public string DisplayString => string.Join(", ", Activities.Select(a => $"{a.Start:HH:mm}-{a.End:HH:mm} {a.Title}"));

        public int Shift => 0;
        public DateTime? End => Activities.Max(a => a.End);
        public string Note => null;
        public int WorkingMinutes => (int)Activities.Sum(a => (a.End - a.Start).TotalMinutes);
        public BackAndForeColor Colors => new BackAndForeColor(Color.Empty, Color.Empty);
    }
}
