using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Personal
{
    /// <summary>
    /// A qualification, e.g. playing an instrument; equal qualifications are equal objects.
    /// </summary>
    public partial class ts_DataQualification : ts_DataClass
    {
        public int QualificationId { get; set; }
        public string Name { get; set; }
    }

    public partial class ts_DataQualification_C : ts_DataCollection<ts_DataQualification>
    {
        public ts_DataQualification_C(TsDBA connection) : base(connection)
        {
            Load();
        }
    }

    /// <summary>
    /// A qualification of a person; with a ContractId, one the person is employed for under that contract.
    /// </summary>
    public partial class ts_DataPersonQualification : ts_DataClass
    {
        public int PersonQualificationId { get; set; }
        public int PersonId { get; set; }
        public int QualificationId { get; set; }
        public int? ContractId { get; set; }

        public ts_DataQualification Qualification =>
            ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataQualification_C, ts_DataQualification>(QualificationId);
    }
}
