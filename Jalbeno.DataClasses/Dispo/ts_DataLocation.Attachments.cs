using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataLocation_C : ts_DataCollection<ts_DataLocation>
    {
        public ts_DataLocation_C(TsDBA connection, int locationId) : base(connection)
        {
            LoadByKey(locationId);
        }
    }
}
