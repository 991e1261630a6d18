using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;

namespace Jalbeno.DataClasses.Dispo
{
    /// <summary>
    /// Ties an attachment to a production; the attachment belongs to an owner group.
    /// </summary>
    public partial class ts_DataProductionAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        [PrimaryKey]
        public int ProductionAttachmentsId { get; set; }
        public int ProductionId { get; set; }
        public int AttachmentId { get; set; }
        public int? OwnerGroupId { get; set; }
        public int? ProductionAttachmentCategoryId { get; set; }
        public string Note { get; set; }
        public int Sort { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }

        public ts_DataOwnerGroup OwnerGroup => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(OwnerGroupId);
    }

    /// <summary>
    /// The attachment links of productions; all of them, whoever the user is.
    /// </summary>
    public partial class ts_DataProductionAttachment_C : ts_DataCollection<ts_DataProductionAttachment>
    {
        public ts_DataProductionAttachment_C(TsDBA connection, ts_DataUser user, ts_DataProduction production) : this(connection, user, new[] { production })
        {
        }

        public ts_DataProductionAttachment_C(TsDBA connection, ts_DataUser user, IEnumerable<ts_DataProduction> productions) : base(connection)
        {
            Load("productionid = ANY(@p0)", productions.Select(p => p.ProductionId).ToArray());
        }
    }
}
