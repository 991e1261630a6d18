using System.Linq;
using Jalbeno.DataClasses.Perso;

namespace Jalbeno.DataClasses.Global
{
    /// <summary>
    /// Basic master data looked up by their codes.
    /// </summary>
    public class ts_BasicCache
    {
        /// <summary>
        /// The shift type (time account) with the code (by Sort the first; null: one without a code), or null.
        /// </summary>
        public ts_DataAZTypen GetTimeAccountByChar(string code) =>
            DataMapping.Load<ts_DataAZTypen>(ts_evt.aktConnection, "code IS NOT DISTINCT FROM @p0::text", code).OrderBy(t => t.Sort).FirstOrDefault();
    }
}
