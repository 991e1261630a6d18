using System.Collections.Generic;

namespace Jalbeno.DataClasses.Orchester
{
    /// <summary>
    /// The options of an orchestra permission (ts_DataPermission.Options, as XML): the work areas the
    /// permission gives, each readable or writable.
    /// </summary>
    public class OrchestraSecurityOptions
    {
        public List<OrchestraWorkAreaPermission> WorkAreaPermissions { get; set; }
    }

    public class OrchestraWorkAreaPermission
    {
        public int WorkAreaId { get; set; }

        public bool IsWritable { get; set; }
    }
}
