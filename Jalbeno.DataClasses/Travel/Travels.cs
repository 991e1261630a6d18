/*
 * Travel, travel-step and step-attachment rows. A travel finds its optional owner group in
 * ts_evt.DataCache, while a step finds its travel with a new query each time. The attachment
 * collection loads the attachments of one or many steps in a single query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;

namespace Jalbeno.DataClasses.Travel
{
    /// <summary>
    /// A travel, owned by an owner group.
    /// </summary>
    public partial class ts_DataTravel : ts_DataClass
    {
        public int TravelId { get; set; }
        public int? OwnerGroupId { get; set; }

        public ts_DataOwnerGroup OwnerGroup => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(OwnerGroupId);
    }

    /// <summary>
    /// A step of a travel (e.g. a flight).
    /// </summary>
    public partial class ts_DataTravelStep : ts_DataClass
    {
        public int TravelStepId { get; set; }
        public int? TravelId { get; set; }

        /// <summary>
        /// Queries on every read, on the row's own Connection or, when that is null,
        /// ts_evt.aktConnection; FirstOrDefault yields null when no travel matches.
        /// </summary>
        public ts_DataTravel Travel => DataMapping.Load<ts_DataTravel>(Connection ?? ts_evt.aktConnection, "travelid = @p0", TravelId).FirstOrDefault();
    }

    public partial class ts_DataTravelStep_C : ts_DataCollection<ts_DataTravelStep>
    {
        public ts_DataTravelStep_C(TsDBA connection, int travelStepId) : base(connection)
        {
            LoadByKey(travelStepId);
        }
    }

    /// <summary>
    /// Ties an attachment to a travel step.
    /// </summary>
    public partial class ts_DataTravelStepAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        [PrimaryKey]
        public int TravelStepAttachmentsId { get; set; }
        public int TravelStepId { get; set; }
        public int AttachmentId { get; set; }
        public string Note { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataTravelStepAttachment_C : ts_DataCollection<ts_DataTravelStepAttachment>
    {
        /// <summary>
        /// Wraps the step in a one-element array so both constructors share one query.
        /// </summary>
        public ts_DataTravelStepAttachment_C(TsDBA connection, ts_DataTravelStep travelStep) : this(connection, new[] { travelStep })
        {
        }

        public ts_DataTravelStepAttachment_C(TsDBA connection, IEnumerable<ts_DataTravelStep> travelSteps) : base(connection)
        {
            // All step ids go as one array parameter, and ANY(@p0) matches rows whose travelstepid
            // is any element: steps 4 and 9 give {4, 9} and the attachments of both. An empty
            // sequence gives an empty array, which matches no row.
            Load("travelstepid = ANY(@p0)", travelSteps.Select(s => s.TravelStepId).ToArray());
        }
    }
}
