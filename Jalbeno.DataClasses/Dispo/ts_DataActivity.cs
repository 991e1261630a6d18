/*
 * Represents an activity on a day with its time span, title and optional ids of related records,
 * and loads activities by key or by the days of a period. The related production, season, type and
 * status come from the shared data cache by id, while Cast reads from the database.
 */
using System;
using System.Collections.Generic;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.Framework.Tools;

namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataActivity : ts_DataClass
    {
        public int ActivityId { get; set; }

        /// <summary>
        /// The day of the activity.
        /// </summary>
        public DateTime Date { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Title { get; set; }
        public int? LocationId { get; set; }
        public int? ProductionId { get; set; }
        public int? SeasonId { get; set; }
        public int? ActivityTypeId { get; set; }
        public int? ActivityStatusId { get; set; }

        /// <summary>
        /// Computed from Date and read-only, so DataMapping maps no column for it, nor for the
        /// lookups below.
        /// </summary>
        public Date Date2 => new Date(Date);

        /// <summary>
        /// Each read looks the id up in the shared cache again, and nothing is kept on the
        /// activity.
        /// </summary>
        public ts_DataProduction Production => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataProduction_C, ts_DataProduction>(ProductionId);

        public ts_DataSeason Season => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataSeason_C, ts_DataSeason>(SeasonId);

        public ts_DataActivityType ActivityType => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataActivityType_C, ts_DataActivityType>(ActivityTypeId);

        public ts_DataActivityStatus ActivityStatus => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataActivityStatus_C, ts_DataActivityStatus>(ActivityStatusId);

        /// <summary>
        /// All casts of the activity, cancelled ones too.
        /// </summary>
        public List<ts_DataCast> Cast => DataMapping.Load<ts_DataCast>(ts_evt.aktConnection, "activityid = @p0", ActivityId);
    }

    public partial class ts_DataActivity_C : ts_DataCollection<ts_DataActivity>
    {
        public ts_DataActivity_C(TsDBA connection, int activityId) : base(connection)
        {
            LoadByKey(activityId);
        }

        /// <summary>
        /// The activities on the days of the period.
        /// </summary>
        public ts_DataActivity_C(TsDBA connection, Zeitraum period) : base(connection)
        {
            // The cast to date drops the time of day, and BETWEEN includes both ends, so the
            // period's first and last days are both loaded.
            Load("date::date BETWEEN @p0 AND @p1", period.Start.Date, period.End.Date);
        }
    }
}
