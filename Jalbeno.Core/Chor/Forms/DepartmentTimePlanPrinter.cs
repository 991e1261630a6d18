using System.Linq;
using Jalbeno.Framework.Document;

namespace Jalbeno.Chor.Forms
{
    /// <summary>
    /// Prints a department time plan: a line per column (day and caption) and under it a line per contract cast
    /// in it, with the person's name and the roles.
    /// </summary>
    public class DepartmentTimePlanPrinter
    {
        /// <param name="title">The title; null for the department's name and the period.</param>
        public TsDocument CreateDocument(DepartmentTimePlanManager manager, string title)
        {
            var document = new TsDocument { Title = title ?? $"{manager.Department.Name} {manager.Period}" };
            foreach (var col in manager.DayCols.SelectMany(day => day.Cols))
            {
                document.Paragraphs.Add($"{col.Period.Start:d} {col.Caption}");
                foreach (var contract in manager.CastPerAuffManager.Contracts)
                {
                    var roles = string.Join(", ", manager.CastTextFunction(col, contract, false).Text.Select(t => t.Text));
                    if (roles.Length > 0)
                    {
                        var person = contract.Contract.Person;
                        document.Paragraphs.Add($"    {person.LastName}, {person.FirstName}: {roles}");
                    }
                }
            }

            return document;
        }
    }
}
