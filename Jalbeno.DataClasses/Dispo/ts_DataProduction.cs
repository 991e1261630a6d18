using System;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;

namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataProduction : ts_DataClass
    {
        public int ProductionId { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// True for a production in several parts, whose roles are told apart by their part's title.
        /// </summary>
        public bool IsMultiPart { get; set; }

        public int? OwnerGroupId { get; set; }

        public ts_DataOwnerGroup OwnerGroup => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(OwnerGroupId);
    }

    public partial class ts_DataProduction_C : ts_DataCollection<ts_DataProduction>
    {
        public ts_DataProduction_C(TsDBA connection, int productionId) : base(connection)
        {
            LoadByKey(productionId);
        }

        /// <summary>
        /// The productions the filter names; all of them, whoever the user is.
        /// </summary>
        public ts_DataProduction_C(TsDBA connection, ProductionFilter filter, ts_DataUser user) : base(connection)
        {
            LoadByKeys(filter.ProductionIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
        }
    }

    /// <summary>
    /// Selects productions by their ids.
    /// </summary>
    public class ProductionFilter
    {
        /// <summary>
        /// The ids, separated by commas (e.g. "3,7").
        /// </summary>
        public string ProductionIds { get; set; }
    }
}
