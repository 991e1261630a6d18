/*
 * Location-attachment row and a collection that loads the attachments of one location, filtered by
 * its LocationId as parameter @p0.
 */
using System;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses
{
    /// <summary>
    /// Ties an attachment to a location (stage).
    /// </summary>
    public partial class ts_DataLocationAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        /// <summary>
        /// The key is StageAttachmentId while the parent link is LocationId; the collection filters
        /// on locationid, not on the key.
        /// </summary>
        [PrimaryKey]
        public int StageAttachmentId { get; set; }
        public int LocationId { get; set; }
        public int AttachmentId { get; set; }
        public string Note { get; set; }
        public int Sort { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataLocationAttachment_C : ts_DataCollection<ts_DataLocationAttachment>
    {
        public ts_DataLocationAttachment_C(TsDBA connection, ts_DataLocation location) : base(connection)
        {
            Load("locationid = @p0", location.LocationId);
        }
    }
}
