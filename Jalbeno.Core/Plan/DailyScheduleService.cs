/*
 * Renders the activities of a daily schedule's period as a document stream, either as PDF or in
 * the Word template format chosen by the current compatibility mode. Activities are loaded once
 * for the whole period, sorted by start, and then grouped per day under a heading line.
 */
using System;
using System.IO;
using System.Linq;
using Jalbeno.Core.Documents;
using Jalbeno.Core.Interfaces;
using Jalbeno.Core.InversionOfControl;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Plan;
using Jalbeno.Framework.Aspose.Word.TsDocumentExporter;
using Jalbeno.Framework.Document;
using Jalbeno.Framework.Tools;
using Jalbeno.Framework.Tools.ts_FileTools;

namespace Jalbeno.Core.Interfaces
{
    /// <summary>
    /// What a daily schedule is output for: its days from Date on.
    /// </summary>
    public class DailySchedulePlanConfiguration
    {
        public ts_DataDailySchedule DailySchedule { get; set; }
        public DateTime Date { get; set; }
        public int Days { get; set; }
    }
}

namespace Jalbeno.Core.Plan
{
    public class DailyScheduleService : IDailyScheduleService
    {
        /// <summary>
        /// Lists each day with the activities of that date, in the order they start.
        /// </summary>
        public Stream CreateDocumentForTheaWeb(DailySchedulePlanConfiguration configuration, bool pdf)
        {
            var period = new Zeitraum(configuration.Date, configuration.Days);
            var activities = new ts_DataActivity_C(ts_evt.aktConnection, period).OrderBy(a => a.Start).ToList();
            var document = new TsDocument { Title = $"{configuration.DailySchedule.Name} {period}" };
            for (var day = period.Start.Date; day <= period.End.Date; day = day.AddDays(1))
            {
                // No culture is passed, so the day name and date follow the current thread
                // culture.
                document.Paragraphs.Add($"{day:dddd dd.MM.yyyy}");
                // Grouping uses the activity's Date, not its Start, and within a day the Start
                // order from loading is kept.
                document.Paragraphs.AddRange(activities.Where(a => a.Date.Date == day).Select(a => $"{a.Start:HH:mm} {a.Title}"));
            }

            // PDF is the default; only when pdf is false does the compatibility mode choose the
            // exporter and its extension.
            ITsDocumentExporter exporter = new TsDocumentToAsposeWordsPdfExporter();
            if (!pdf)
            {
                var mode = Dependency.Resolve<IDocumentOutputService>().GetCurrentCompatibilityMode();
                exporter = mode.GetExporter(FileFormat.WordDotx, mode.GetDefaultDocumentExtension(FileFormat.WordDotx));
            }

            var stream = new MemoryStream();
            exporter.Save(document, stream);
            // The stream is rewound so the caller reads the whole document from the beginning; it
            // is left open for the caller.
            stream.Position = 0;
            return stream;
        }
    }
}
