using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework.Tools;

namespace Jalbeno.DataClasses.Perso
{
    public partial class ts_DataContract
    {
        public int? OwnerGroupId { get; set; }

        /// <summary>
        /// On a day that several contracts of a person cover, the primary one counts.
        /// </summary>
        public bool IsPrimaryContract { get; set; }

        public ts_DataOwnerGroup OwnerGroup => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(OwnerGroupId);

        public DatePeriod DatePeriod => DatePeriod.GetDatePeriodFromDateTime(Start, End);

        public ts_DataContractDepartment GetContractDepartment(DatePeriod period) => GetContractDepartment(period.ToZeitraum());
    }
}
