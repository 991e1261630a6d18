using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;

namespace Jalbeno.DataClasses.Personal
{
    /// <summary>
    /// A special use of a person's picture.
    /// </summary>
    public enum SpecialUsages
    {
        Foto = 1,
        Import = 2
    }

    /// <summary>
    /// Ties an attachment to a person; the attachment belongs to an owner group.
    /// </summary>
    public partial class ts_DataPersonAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        [PrimaryKey]
        public int PersonAttachmentsId { get; set; }
        public int PersonId { get; set; }
        public int AttachmentId { get; set; }
        public int? AttachmentCategoryId { get; set; }
        public SpecialUsages? Category { get; set; }
        public string Note { get; set; }
        public PublicPermission PublicPermission { get; set; }
        public int Sort { get; set; }
        public int OwnerGroupId { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }

        public ts_DataOwnerGroup OwnerGroup => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(OwnerGroupId);
    }

    /// <summary>
    /// The attachment links of persons. The user is the reader; the service applies the read rules.
    /// </summary>
    public partial class ts_DataPersonAttachment_C : ts_DataCollection<ts_DataPersonAttachment>
    {
        public ts_DataPersonAttachment_C(TsDBA connection, ts_DataUser user, ts_DataPerson person) : this(connection, user, new[] { person })
        {
        }

        public ts_DataPersonAttachment_C(TsDBA connection, ts_DataUser user, IEnumerable<ts_DataPerson> persons) : base(connection)
        {
            Load("personid = ANY(@p0)", persons.Select(p => p.PersonId).ToArray());
        }
    }
}
