namespace Jalbeno.DataClasses.Formulas
{
    /// <summary>
    /// A formula as a department shows it: its name and code, and the formula with its parameter.
    /// </summary>
    public interface IFormulaConfiguration
    {
        int Id { get; }
        string Name { get; }
        string Code { get; }
        CastCountingFormula Formula { get; }
        string FormulaParameter { get; }
    }
}
