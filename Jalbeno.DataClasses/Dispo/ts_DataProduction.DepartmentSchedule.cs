using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataProduction
    {
        public string Title { get; set; }

        /// <summary>
        /// True for a production in several parts, whose roles are told apart by their part's title.
        /// </summary>
        public bool IsMultiPart { get; set; }
    }

    public partial class ts_DataProduction_C : ts_DataCollection<ts_DataProduction>
    {
        public ts_DataProduction_C(TsDBA connection, int productionId) : base(connection)
        {
            LoadByKey(productionId);
        }
    }
}
