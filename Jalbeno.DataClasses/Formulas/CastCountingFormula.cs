using System.Collections.Generic;
using System.Drawing;
using Jalbeno.DataClasses.Perso;

namespace Jalbeno.DataClasses.Formulas
{
    /// <summary>
    /// Counts each contract's casts in a CastCountingFormulaModel. The parameter, when a number, is the most
    /// casts a contract should have: a count above it is shown red.
    /// </summary>
    public class CastCountingFormula
    {
        private readonly Dictionary<ts_DataContract, int> m_counts = new Dictionary<ts_DataContract, int>();

        public void Reset()
        {
            m_counts.Clear();
        }

        public void Calculate(CastCountingFormulaModel model, string parameter)
        {
            foreach (var contractWithCasts in model.ContractsWithCasts)
            {
                m_counts[contractWithCasts.Key] = contractWithCasts.Value.Count;
            }
        }

        public object GetValue(ts_DataContract contract)
        {
            return m_counts.TryGetValue(contract, out var count) ? count : 0;
        }

        public FormulaFormat GetFormat(ts_DataContract contract, string parameter)
        {
            var tooMany = int.TryParse(parameter, out var maximum) && (int)GetValue(contract) > maximum;
            return new FormulaFormat { ForeColor = tooMany ? Color.Red : Color.Empty };
        }
    }

    public class FormulaFormat
    {
        public Color ForeColor { get; set; }
    }
}
