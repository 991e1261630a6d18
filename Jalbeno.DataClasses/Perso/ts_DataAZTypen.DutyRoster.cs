using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Perso
{
    public partial class ts_DataAZTypen_C : ts_DataCollection<ts_DataAZTypen>
    {
        public ts_DataAZTypen_C(TsDBA connection) : base(connection)
        {
            Load();
        }
    }
}
