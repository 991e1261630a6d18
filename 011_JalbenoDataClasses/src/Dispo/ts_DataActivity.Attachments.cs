using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataActivity_C : ts_DataCollection<ts_DataActivity>
    {
        public ts_DataActivity_C(TsDBA connection, int activityId) : base(connection)
        {
            LoadByKey(activityId);
        }
    }
}
