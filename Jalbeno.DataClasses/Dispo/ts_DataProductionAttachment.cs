/*
 * Loads the attachment links of productions. With no user, it loads every link of the given
 * productions. With a user, it loads only links whose owner group appears in one of that user's
 * DocumentOwner permissions, where the write permission is not NoPermission.
 */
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

        /// <summary>
        /// Resolved from the data cache by OwnerGroupId on each read; nothing is stored on the
        /// object.
        /// </summary>
        public ts_DataOwnerGroup OwnerGroup => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(OwnerGroupId);
    }

    /// <summary>
    /// The attachment links of productions; with a user, those of the owner groups the user has a permission on
    /// in the DocumentOwner area.
    /// </summary>
    public partial class ts_DataProductionAttachment_C : ts_DataCollection<ts_DataProductionAttachment>
    {
        public ts_DataProductionAttachment_C(TsDBA connection, ts_DataUser user, ts_DataProduction production) : this(connection, user, new[] { production })
        {
        }

        public ts_DataProductionAttachment_C(TsDBA connection, ts_DataUser user, IEnumerable<ts_DataProduction> productions) : base(connection)
        {
            // The ids are gathered into one array so the sequence is enumerated once and bound as
            // a single parameter for ANY(@p0); no productions give an empty array, which matches
            // no row.
            var productionIds = productions.Select(p => p.ProductionId).ToArray();
            if (user == null)
            {
                Load("productionid = ANY(@p0)", productionIds);
            }
            else
            {
                // A link whose ownergroupid is NULL never satisfies IN, so such links load only
                // when no user is given.
                Load("productionid = ANY(@p0) AND ownergroupid IN (SELECT ownergroupid FROM ts_datapermission WHERE userid = @p1 AND permissionarea = @p2 AND haswritepermission <> @p3)",
                    productionIds, user.UserID, (int)ts_DataPermission.ts_PermissionArea.DocumentOwner, (int)GroupRight.NoPermission);
            }
        }
    }
}
