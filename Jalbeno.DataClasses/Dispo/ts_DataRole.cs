using System.Collections.Generic;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Personal;

namespace Jalbeno.DataClasses.Dispo
{
    /// <summary>
    /// A role (or part) of a production for a module, to be played by someone of a work area with all of the
    /// role's qualifications. A role without a season is one of every season.
    /// </summary>
    public partial class ts_DataRole : ts_DataClass
    {
        public int RoleId { get; set; }
        public string Name { get; set; }
        public int ProductionId { get; set; }
        public int? SeasonId { get; set; }
        public ts_Module Modul { get; set; }
        public int? WorkAreaId { get; set; }

        public ts_DataProduction Production => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataProduction_C, ts_DataProduction>(ProductionId);

        /// <summary>
        /// The qualifications the role needs (table ts_datarolequalification).
        /// </summary>
        public HashSet<ts_DataQualification> QualificationSet => new HashSet<ts_DataQualification>(
            DataMapping.Load<ts_DataQualification>(ts_evt.aktConnection,
                "qualificationid IN (SELECT qualificationid FROM ts_datarolequalification WHERE roleid = @p0)", RoleId));

        /// <summary>
        /// The owner group whose users may work with the role's job steps.
        /// </summary>
        public int OwnerGroupId { get; set; }
    }

    public class RoleFilter
    {
        public ts_DataProduction Production { get; set; }
        public ts_DataSeason Season { get; set; }
        public ts_Module Modul { get; set; }
    }

    public partial class ts_DataRole_C : ts_DataCollection<ts_DataRole>
    {
        public ts_DataRole_C(TsDBA connection, int roleId) : base(connection)
        {
            LoadByKey(roleId);
        }

        /// <summary>
        /// The roles of the filter's production and module in its season; none without a production.
        /// </summary>
        public ts_DataRole_C(TsDBA connection, RoleFilter filter) : base(connection)
        {
            Load("productionid = @p0 AND (seasonid IS NULL OR seasonid = @p1) AND modul = @p2",
                filter.Production?.ProductionId, filter.Season?.SeasonId, filter.Modul);
        }
    }
}
