using System.Collections.Generic;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Perso;
using Jalbeno.Framework.Tools;

namespace Jalbeno.DataClasses.Formulas
{
    /// <summary>
    /// What cast counting formulas count: the casts of each contract of a department in a period.
    /// </summary>
    public class CastCountingFormulaModel
    {
        public Zeitraum Period { get; set; }
        public Dictionary<ts_DataContract, List<ts_DataCast>> ContractsWithCasts { get; set; }
        public ts_DataDepartment Department { get; set; }
    }
}
