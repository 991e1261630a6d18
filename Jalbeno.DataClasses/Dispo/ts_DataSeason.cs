/*
 * Declares a season with a name and a date range, and a collection that loads every season.
 */
using System;
using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataSeason : ts_DataClass
    {
        public int SeasonId { get; set; }
        public string Name { get; set; }
        public DateTime Start { get; set; }
        public DateTime Ende { get; set; }
    }

    public partial class ts_DataSeason_C : ts_DataCollection<ts_DataSeason>
    {
        /// <summary>
        /// All seasons.
        /// </summary>
        public ts_DataSeason_C(TsDBA connection) : base(connection)
        {
            // No condition is given, so every row of the table is loaded.
            Load();
        }
    }
}
