using Jalbeno.DataClasses.Formulas;

namespace Jalbeno.DataClasses.Perso
{
    /// <summary>
    /// A formula configuration of a department; IsWeb ones are those for the web client.
    /// </summary>
    public partial class ts_DataFormulaConfiguration : ts_DataClass, IFormulaConfiguration
    {
        private CastCountingFormula m_formula;

        public int FormulaConfigurationId { get; set; }
        public int DepartmentId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string FormulaParameter { get; set; }
        public bool IsWeb { get; set; }

        int IFormulaConfiguration.Id => FormulaConfigurationId;

        public CastCountingFormula Formula => m_formula ?? (m_formula = new CastCountingFormula());
    }
}
