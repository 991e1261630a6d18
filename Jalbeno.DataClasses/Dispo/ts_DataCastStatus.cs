using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Dispo
{
    /// <summary>
    /// A status of casts, of one of the types; ForeColor (ARGB) shows it.
    /// </summary>
    public partial class ts_DataCastStatus : ts_DataClass
    {
        /// <summary>
        /// The same names and values as the service contract's CastStatusTypeSubType, which it is converted to.
        /// </summary>
        public enum CastStatusTyp
        {
            Free = 0,
            NotCast = 1,
            SureCast = 2
        }

        public int CastStatusId { get; set; }
        public string Name { get; set; }
        public string NameShort { get; set; }
        public int Sort { get; set; }
        public int ForeColor { get; set; }
        public CastStatusTyp CastStatus { get; set; }
    }

    public partial class ts_DataCastStatus_C : ts_DataCollection<ts_DataCastStatus>
    {
        public ts_DataCastStatus_C(TsDBA connection) : base(connection)
        {
            Load();
        }
    }
}
