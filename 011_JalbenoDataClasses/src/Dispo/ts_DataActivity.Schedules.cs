using System;
using Jalbeno.DataClasses.Connection;
using Jalbeno.Framework.Tools;

namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataActivity
    {
        /// <summary>
        /// The date and time the activity starts.
        /// </summary>
        public DateTime Start { get; set; }

        public string Title { get; set; }
    }

    public partial class ts_DataActivity_C : ts_DataCollection<ts_DataActivity>
    {
        /// <summary>
        /// The activities that start on the days of the period.
        /// </summary>
        public ts_DataActivity_C(TsDBA connection, Zeitraum period) : base(connection)
        {
            Load("start >= @p0 AND start < @p1", period.Start.Date, period.End.Date.AddDays(1));
        }
    }
}
