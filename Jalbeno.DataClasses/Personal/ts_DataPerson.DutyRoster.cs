using System.Collections.Generic;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso;

namespace Jalbeno.DataClasses.Personal
{
    public partial class ts_DataPerson
    {
        public List<ts_DataContract> Contracts => DataMapping.Load<ts_DataContract>(ts_evt.aktConnection, "personid = @p0", PersonId);
    }
}
