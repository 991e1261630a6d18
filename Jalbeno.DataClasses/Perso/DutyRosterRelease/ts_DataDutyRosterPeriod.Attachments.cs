using System;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Perso.DutyRosterRelease
{
    /// <summary>
    /// The period's status document is an attachment that the period refers to itself.
    /// </summary>
    public partial class ts_DataDutyRosterPeriod : ts_IDataChangeTimes
    {
        public int? AttachmentId { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }
}
