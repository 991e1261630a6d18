using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataProduction_C : ts_DataCollection<ts_DataProduction>
    {
        public ts_DataProduction_C(TsDBA connection, int productionId) : base(connection)
        {
            LoadByKey(productionId);
        }
    }
}
