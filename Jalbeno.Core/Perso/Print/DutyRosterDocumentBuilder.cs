/*
 * Builds a text document of a duty roster over a number of weeks, cut off at an optional last
 * date. For each configured department it loads the contract departments of the department's work
 * areas in that period and has a DienstplanManager load the roster data. It then walks the days,
 * adding a heading for each day and one line for each contract that covers the day and has a
 * roster entry. Each line gives the person's name and the text of all the entry's shifts.
 */
using System;
using System.Globalization;
using System.Linq;
using Jalbeno.Core.Documents;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso;
using Jalbeno.Framework.Document;
using Jalbeno.Framework.Tools;
using Jalbeno.Perso.EinsatzPlan;

namespace Jalbeno.Perso.Print
{
    /// <summary>
    /// Writes a duty roster as a text document: per department and day a line for each contract with an entry,
    /// with its shifts.
    /// </summary>
    public class DutyRosterDocumentBuilder
    {
        /// <param name="documentOutputService">The output of documents; the text document has one format only.</param>
        public DutyRosterDocumentBuilder(IDocumentOutputService documentOutputService)
        {
        }

        public TsDocument CreateDocument(RosterDocumentBuilderConfiguration configuration)
        {
            var start = configuration.StartDate.Date;
            // The end is inclusive, so two weeks end on the start plus 13 days; zero weeks give an
            // end before the start, and the day loop then adds nothing.
            var end = start.AddDays(7 * configuration.LengthInWeeks - 1);
            if (configuration.MaxDate.HasValue && configuration.MaxDate.Value.Date < end)
            {
                end = configuration.MaxDate.Value.Date;
            }

            var period = new Zeitraum(start, end);
            var document = new TsDocument { Title = "Duty roster " + Format(start) + " - " + Format(end) };
            foreach (var department in configuration.Departments)
            {
                var contractDepartments = new ts_DataContractDepartment_C(ts_evt.aktConnection, department.Arbeitsbereiche, period)
                    .OrderBy(c => c.WorkArea.Sort).ThenBy(c => c.SortKey).ToList();
                var manager = DienstplanManager.GetManager(department, null);
                manager.LoadData(period, configuration.EintragArt, start, null, contractDepartments, null, null);
                for (var day = start; day <= end; day = day.AddDays(1))
                {
                    // Parsed as day == start || (flag && Monday): the department name opens its
                    // block and, with PrintFullHeaderOnEachPage set, repeats before every later
                    // Monday.
                    if (day == start || configuration.PrintFullHeaderOnEachPage && day.DayOfWeek == DayOfWeek.Monday)
                    {
                        document.Paragraphs.Add(department.Name);
                    }

                    document.Paragraphs.Add(day.ToString("ddd", CultureInfo.InvariantCulture) + " " + Format(day));
                    // Both contract bounds are compared by date and are inclusive; contracts whose
                    // span misses the day are skipped.
                    foreach (var contractDepartment in contractDepartments.Where(c => c.Start.Date <= day && day <= c.End.Date))
                    {
                        var entry = manager.GetDienstplanEintrag(contractDepartment.Contract, day);
                        // A day without an entry for the contract adds no line.
                        if (entry != null)
                        {
                            var person = contractDepartment.Contract.Person;
                            document.Paragraphs.Add($"  {person.LastName}, {person.FirstName}: " + string.Join("; ", entry.AllShifts().Select(ShiftText)));
                        }
                    }
                }
            }

            return document;
        }

        /// <summary>
        /// A WorkShift shows its start and end times and its type name, trimmed when the type is
        /// null; any other IShift is cast to CastShift, so a shift of another type throws
        /// InvalidCastException.
        /// </summary>
        private static string ShiftText(IShift shift) => shift is WorkShift workShift
            ? $"{workShift.Start:HH:mm}-{workShift.End:HH:mm} {workShift.ShiftType?.Name}".Trim()
            : ((CastShift)shift).DisplayString;

        private static string Format(DateTime day) => day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
