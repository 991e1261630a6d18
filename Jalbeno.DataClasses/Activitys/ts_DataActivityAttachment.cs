/*
 * Links an attachment to an activity with a note, a sort order and change times, and loads the
 * links of one activity by matching activityid.
 */
using System;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Activitys
{
    /// <summary>
    /// Ties an attachment to an activity.
    /// </summary>
    public partial class ts_DataActivityAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        public int ActivityAttachmentId { get; set; }
        public int ActivityId { get; set; }
        public int AttachmentId { get; set; }
        public string Note { get; set; }
        public int Sort { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataActivityAttachment_C : ts_DataCollection<ts_DataActivityAttachment>
    {
        public ts_DataActivityAttachment_C(TsDBA connection, ts_DataActivity activity) : base(connection)
        {
            // The activity must not be null, because its ActivityId is read here and passed as
            // @p0.
            Load("activityid = @p0", activity.ActivityId);
        }
    }
}
